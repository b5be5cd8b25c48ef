/*
 * Decodes a binary file made of tagged blocks and renders parts of it as text. ProcessHeader must
 * run first: it stores the buffer and reads the block directory into an ordered array and a
 * dictionary keyed by raw id, then calls ProcessBlockData. ProcessBlockData decodes parameter and
 * header blocks before value blocks, because each value block looks up its parameter block at raw
 * id + 0x10. The output methods (WriteBlock, GenerateCode1, ReportBlocks, DumpValues and the
 * tracking methods) read that shared state and add nothing to the directory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using Nemerle;
using Nemerle.Collections;

using System.Diagnostics;
using System.Globalization;



namespace FormatHelper  {
	public class OPUSDataFile
	{
		/// <summary>
		/// Both are set by ProcessHeader; later reads index opus_data by absolute byte offsets
		/// taken from the directory.
		/// </summary>
		private string filename;
		private byte[] opus_data;

		/// <summary>
		/// blocks keeps directory order; dictBlocks maps raw id to block, so a repeated raw id
		/// leaves both entries in the array but only the later one in the dictionary.
		/// </summary>
		private Block[] blocks;
		private Dictionary<uint, Block> dictBlocks;
		


		public OPUSDataFile()
		{
		}

		/// <summary>
		/// Each value id and its parameter id differ by 0x10, e.g. 0x407 and 0x417, which
		/// WriteBlock and ProcessValues rely on. Fixed kinds return shared singletons, but Values
		/// and ValueParams are built fresh on each call, so callers match them by type rather than
		/// by reference. Any other id yields Unknown.
		/// </summary>
		public BlockID IdentifyBlockID(uint raw_id)
		{
			if( raw_id == 0x20 )
				return BlockID.Instrument.Instance;
			else if( raw_id == 0x30 )
				return BlockID.Acquisition.Instance;
			else if( raw_id == 0x40 )
				return BlockID.FT.Instance;
			else if( raw_id == 0x60 )
				return BlockID.Optic.Instance;
			else if( raw_id == 0xA0 )
				return BlockID.Sample.Instance;
			else if( raw_id == 0x407 )
				return new BlockID.Values(ValueID.ScSm.Instance);
			else if( raw_id == 0x417 )
				return new BlockID.ValueParams(ValueID.ScSm.Instance);
			else if( raw_id == 0x40B )
				return new BlockID.Values(ValueID.ScRf.Instance);
			else if( raw_id == 0x41B )
				return new BlockID.ValueParams(ValueID.ScRf.Instance);
			else if( raw_id == 0x807 )
				return new BlockID.Values(ValueID.IgSm.Instance);
			else if( raw_id == 0x817 )
				return new BlockID.ValueParams(ValueID.IgSm.Instance);
			else if( raw_id == 0x80B )
				return new BlockID.Values(ValueID.IgRf.Instance);
			else if( raw_id == 0x81B )
				return new BlockID.ValueParams(ValueID.IgRf.Instance);
			else if( raw_id == 0xC07 )
				return new BlockID.Values(ValueID.PhSm.Instance);
			else if( raw_id == 0xC17 )
				return new BlockID.ValueParams(ValueID.PhSm.Instance);
			else if( raw_id == 0x100F )
				return new BlockID.Values(ValueID.AB.Instance);
			else if( raw_id == 0x101F )
				return new BlockID.ValueParams(ValueID.AB.Instance);
			else
				return BlockID.Unknown.Instance;
		}
		
		
		
		//*****************************
		public void WriteBlock(TextWriter tw, Block b)
		{
			// Dividing the x range by num_pts - scaleX puts the last x exactly on last_data_x:
			// first 0, last 10, 11 points gives a step of 1 and x values 0 through 10.
			int scaleX = 1;
			// The parameter block is found at raw_id + 0x10; a missing one makes the indexer throw
			// KeyNotFoundException.
			Block bparams = dictBlocks[b.raw_id + 0x10];
			double first_data_x=0.0;
			double last_data_x=0.0;
			
			uint data_num_pts=0;
			
			switch(bparams.data)
			{
				case BlockData.ValueParams p:
				{
					first_data_x = p.vp.first_pt;
					last_data_x = p.vp.last_pt;
					data_num_pts = p.vp.num_pts;
					break;
				}
				default:
				{
					throw new Exception("WriteBlock error: no ValueParam block assoicated with param block");
				}
			}

			float[] val_col;
			switch(b.data)
			{
				case BlockData.Values v:
				{
					val_col = v.v;
					break;
				}
				default:
				{
					throw new Exception("WriteBlock error: block is not a Values block ");
				}
			}
				// The point count from the parameter block must equal the number of decoded
				// floats; the step and the actual length are printed before throwing.
				if(data_num_pts != val_col.Length)
				{
					Console.WriteLine("{0} {1}", (last_data_x - first_data_x)/data_num_pts, val_col.Length);
					throw new Exception("WriteBlock error: first column length does not match values column length");
				}
			
			// x is accumulated in decimal so that repeated adding of the step does not build up
			// binary rounding error. With exactly one point the divisor is zero and decimal
			// division throws DivideByZeroException.
			decimal x_dec = (decimal)first_data_x;
			decimal x_datadec = ((decimal)last_data_x - (decimal)first_data_x) / ((decimal)data_num_pts - scaleX);
			//Process data
			foreach(var val in val_col)
			{
				// Invariant culture keeps "." as the decimal separator, and "\n" is written
				// whatever the platform's newline is.
				tw.Write(x_dec.ToString(CultureInfo.InvariantCulture) + " " + val.ToString(CultureInfo.InvariantCulture) + "\n");
				x_dec += x_datadec;
			}
		}
		
		
		public void ProcessHeader(string fn, byte[] d)
		{
			filename = fn;
			opus_data = d;
			
			// The block count is a 32-bit value at byte 20, read in the machine's byte order.
			// Directory entries follow from byte 24, 12 bytes each: raw id, size, offset.
			uint number_of_blocks = BitConverter.ToUInt32(d, 20);
			
			// Rejects counts whose entries would not fit in the buffer; a 60-byte buffer allows at
			// most (60 - 24) / 12 = 3 entries.
			if(number_of_blocks > (uint)((d.Length - 24) / 12))
				throw new Exception("Block directory extends past end of file: " + fn);
			
			blocks = new Block[number_of_blocks];
			
			dictBlocks = new Dictionary <uint, Block>();
			
			for(int i = 0; i < number_of_blocks; i++)
			{
				blocks[i] = new Block();
				blocks[i].raw_id = BitConverter.ToUInt32(d, 24+(i * 12));
				blocks[i].size =  BitConverter.ToUInt32(d, 24+(i * 12)+4);
				blocks[i].offset =  BitConverter.ToUInt32(d, 24+(i * 12) + 8);
				blocks[i].id = IdentifyBlockID(blocks[i].raw_id);
				
				dictBlocks[blocks[i].raw_id] = blocks[i];
			}
			
			// Block contents are decoded straight away, so a successful ProcessHeader leaves
			// parameter and value data ready.
			ProcessBlockData();
		}
		
		/// <summary>
		/// Two passes are needed because ProcessValues reads the parameter block's point count,
		/// which only exists after ProcessHash has run on it. Blocks whose id ProcessHash does not
		/// handle (Optic, FT, Sample, Unknown) keep null data.
		/// </summary>
		public void ProcessBlockData()
		{
			foreach(Block b in blocks)
			{
				switch(b.id){
					case BlockID.Values x:
					{
						break;
					}
					default:
					{
						ProcessHash(b);
						break;
					}
				}
			}
			
			foreach(Block b in blocks)
			{
				switch(b.id){
					case BlockID.Values x:
					{
						ProcessValues(b);
						break;
					}
					default:
					{
						break;
					}
				}	
			}
		}

		/// <summary>
		/// Only ValueParams, Acquisition and Instrument blocks are parsed; any other id returns
		/// with b.data untouched. Each entry is a 4-byte name followed by (f - 1) * 4 payload
		/// bytes, where f is the word count listed for that name. Entries are read until the name
		/// END is reached.
		/// </summary>
		public void ProcessHash(Block b)
		{
			// below function will read a single OPUS block
				
			Dictionary<string,byte[]> h = new Dictionary<string, byte[]>();
			ValueParamData vp = new ValueParamData();
			switch(b.id)
			{
				case BlockID.ValueParams v:
				{
					ProcessFormat(new[] {
					Tuple.Create("CSF", 4), Tuple.Create("MXY", 4), Tuple.Create("MNY", 4), 
					Tuple.Create("DAT", 5), Tuple.Create("TIM", 5),
					Tuple.Create("DXU", 3), Tuple.Create("DPF", 3), Tuple.Create("NPT", 3), 
					Tuple.Create("FXV", 4), Tuple.Create("LXV", 4), ////////////////values that need to passed downstream
					Tuple.Create("QS1", 3), Tuple.Create("SMO", 3), Tuple.Create("QS0", 3),
					Tuple.Create("SN1", 4), Tuple.Create("SN2", 4), Tuple.Create("SN3", 4), 
					Tuple.Create("SN4", 4), Tuple.Create("NF1", 4), Tuple.Create("NF2", 4), Tuple.Create("END", 2)
					});
					// Numbers sit at payload offset 4, after its first four bytes: NPT (3 words)
					// has an 8-byte payload holding a uint at bytes 4–7, and FXV (4 words) has a
					// 12-byte payload holding a double at bytes 4–11.
					vp.num_pts = BitConverter.ToUInt32(h["NPT"], 4);
					vp.first_pt = BitConverter.ToDouble(h["FXV"], 4);
					vp.last_pt = BitConverter.ToDouble(h["LXV"], 4);
					b.data = new BlockData.ValueParams(h, vp);
					break;
				}
				// Acquisition and Instrument are singletons, so the reference comparison in the
				// guard identifies them.
				case BlockID idAcq when idAcq == BlockID.Acquisition.Instance:
				{
					ProcessFormat(new[] {
					Tuple.Create("AQM", 3), Tuple.Create("COR", 3), Tuple.Create("DEL", 3), Tuple.Create("DLY", 3),
					Tuple.Create("HFW", 4), Tuple.Create("LFW", 4), Tuple.Create("NSS", 3), Tuple.Create("PLF", 3), Tuple.Create("RES", 4), Tuple.Create("TDL", 3), Tuple.Create("END", 2)
					});
					b.data = new BlockData.Hash(h);
					break;
				}
				case BlockID idIns when idIns == BlockID.Instrument.Instance:
				{
						
					ProcessFormat(new[] {

					Tuple.Create("HFL", 4), Tuple.Create("LFL", 4), Tuple.Create("LWN", 4),
					Tuple.Create("ABP", 3), Tuple.Create("SSP", 3), Tuple.Create("ARG", 3), Tuple.Create("ASG", 3), Tuple.Create("SGP", 3),
					Tuple.Create("SGW", 3), Tuple.Create("DUR", 4), Tuple.Create("PKA", 3), Tuple.Create("PKL", 3), Tuple.Create("GFW", 3), 
					Tuple.Create("BFW", 3), Tuple.Create("PRA", 3), Tuple.Create("PRL", 3), Tuple.Create("GBW", 3), Tuple.Create("BBW", 3), 
					Tuple.Create("INS", 5), Tuple.Create("ASS", 3), Tuple.Create("ARS", 3), Tuple.Create("RSN", 3), Tuple.Create("END", 2)
					});
					b.data = new BlockData.Hash(h);
					break;
				}

			}

			
				// A local function that captures h, b, opus_data and filename from the enclosing
				// method, and fills h as it walks entries from the block's offset.
				void ProcessFormat(Tuple<string, int>[] tuples)
				{

					int cur_point = 0;
					bool read_end = false;
					Dictionary<string, int> format_hash = new Dictionary <string, int>();
					
					foreach(var t in tuples) { format_hash[t.Item1] = t.Item2; }
					
					
					
					int f;
					while(!read_end)
					{
					
						// Block size is counted in 4-byte words, so the limit on the byte cursor
						// is size * 4.
						if(cur_point > b.size*4)
						{Console.WriteLine(cur_point); Console.WriteLine(b.size);throw new Exception("Read past data block end and didnt find end block....Quitting");}
						
						// The sum is done in long so that a large offset cannot overflow int
						// before the comparison.
						if((long)b.offset + cur_point + 4 > opus_data.Length)
							throw new Exception("Read past end of file while reading block: " + filename);
						
						string s = new ASCIIEncoding().GetString(opus_data, (int) b.offset + cur_point, 4);
						
						// Names shorter than four characters are zero-padded in the file;
						// stripping the trailing zero bytes turns "END\0" into "END" so it matches
						// the table.
						while(s.Length > 0 && s[s.Length-1] == 0x00)
							s = s.Remove(s.Length-1);
								 
						if(!format_hash.TryGetValue(s, out f))
							{Console.WriteLine(s); throw new Exception("The hash name was not in the valid set of names: " + filename);}
						
							
	
						// END has a word count of 2, so it carries a 4-byte payload like any other
						// entry.
						if((long)b.offset + cur_point + 4 + (long)(f-1)*4 > opus_data.Length)
							throw new Exception("Read past end of file while reading block: " + filename);
	
						byte[] temp = new Byte[(f-1)*4];
						Array.Copy(opus_data, b.offset + cur_point + 4, temp, 0, temp.Length);
						cur_point += (temp.Length + 4);
						
						// A name that occurs twice keeps only the later payload.
						h[s] = temp; //create dictionary entry	

						// Parsing stops right after END; any bytes that follow within the block
						// are not read.
						if(s == "END")
							read_end = true;
					}
					
					
				}
		}

		/// <summary>
		/// Decoded x range and point count of a value block, taken from the FXV, LXV and NPT
		/// entries.
		/// </summary>
		public class ValueParamData
		{
			public double first_pt;
			public double last_pt;
			public uint num_pts;
		}
		
		
		/// <summary>
		/// A closed set of value kinds, each a single shared instance, used to tag Values and
		/// ValueParams ids.
		/// </summary>
		public abstract class ValueID
		{
			protected ValueID() {}

			public sealed class ScSm : ValueID { public static readonly ScSm Instance = new ScSm(); private ScSm() {} }
			public sealed class ScRf : ValueID { public static readonly ScRf Instance = new ScRf(); private ScRf() {} }
			public sealed class IgSm : ValueID { public static readonly IgSm Instance = new IgSm(); private IgSm() {} }
			public sealed class IgRf : ValueID { public static readonly IgRf Instance = new IgRf(); private IgRf() {} }
			public sealed class PhSm : ValueID { public static readonly PhSm Instance = new PhSm(); private PhSm() {} }
			public sealed class AB : ValueID { public static readonly AB Instance = new AB(); private AB() {} }
		}
		
		public abstract class BlockID
		{
			protected BlockID() {}

			public sealed class Optic : BlockID { public static readonly Optic Instance = new Optic(); private Optic() {} }
			public sealed class Instrument : BlockID { public static readonly Instrument Instance = new Instrument(); private Instrument() {} }
			public sealed class FT : BlockID { public static readonly FT Instance = new FT(); private FT() {} }
			public sealed class Acquisition : BlockID { public static readonly Acquisition Instance = new Acquisition(); private Acquisition() {} }
			public sealed class Sample : BlockID { public static readonly Sample Instance = new Sample(); private Sample() {} }
			public sealed class Values : BlockID
			{
				public readonly ValueID id;
				public Values(ValueID id) { this.id = id; }
			}
			public sealed class ValueParams : BlockID
			{
				public readonly ValueID id;
				public ValueParams(ValueID id) { this.id = id; }
			}
			public sealed class Unknown : BlockID { public static readonly Unknown Instance = new Unknown(); private Unknown() {} }
		}
		
		/// <summary>
		/// Decoded contents of a block: Hash holds named payloads, ValueParams adds the extracted
		/// range and count, and Values holds the floats read by ProcessValues.
		/// </summary>
		internal abstract class BlockData
		{
			protected BlockData() {}

			public sealed class Hash : BlockData
			{
				public readonly Dictionary<string, byte[]> h;
				public Hash(Dictionary<string, byte[]> h) { this.h = h; }
			}
			public sealed class ValueParams : BlockData
			{
				public readonly Dictionary<string, byte[]> h;
				public readonly ValueParamData vp;
				public ValueParams(Dictionary<string, byte[]> h, ValueParamData vp) { this.h = h; this.vp = vp; }
			}
			public sealed class Values : BlockData
			{
				public readonly float[] v;
				public Values(float[] v) { this.v = v; }
			}
		}
		
		/// <summary>
		/// offset is an absolute byte position in the buffer and size is a count of 4-byte words;
		/// data stays null until the block is decoded.
		/// </summary>
		public class Block
		{
			public uint raw_id;
			public uint size;	
			public uint offset;
			public BlockID id;
			//reference to meta data (blockID)

			//reference to data
			internal BlockData data;
		}
		
		public string Filename
		{
			get{return filename;}
		}
		
		/// <summary>
		/// Returns the live dictionary, so changes made by a caller affect later lookups.
		/// </summary>
		public Dictionary<uint, Block> DictBlocks
		{
			get{return dictBlocks;}
		}

		/// <summary>
		/// Folds from the right over the raw ids. If every id is present the result is true with
		/// blocks in the same order as the ids, e.g. [0x20, 0x30] handles 0x30 first, then conses
		/// 0x20's block in front. One missing id gives false with an empty list.
		/// </summary>
		public Nemerle.Builtins.Tuple<bool, Nemerle.Core.list<Block>> AllExists(Nemerle.Core.list<uint> values)
		{
			return values.FoldRight(
				new Nemerle.Builtins.Tuple<bool, Nemerle.Core.list<Block>>(true, Nemerle.Core.list<Block>.Nil._N_constant_object),
				new AllExistsFolder(this));
		}

		private sealed class AllExistsFolder : Nemerle.Builtins.Function<uint, Nemerle.Builtins.Tuple<bool, Nemerle.Core.list<Block>>, Nemerle.Builtins.Tuple<bool, Nemerle.Core.list<Block>>>
		{
			private readonly OPUSDataFile owner;

			public AllExistsFolder(OPUSDataFile owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Once the accumulator is false it is passed through unchanged, so ids to the left of
			/// a missing one are never looked up.
			/// </summary>
			public override Nemerle.Builtins.Tuple<bool, Nemerle.Core.list<Block>> apply(uint b, Nemerle.Builtins.Tuple<bool, Nemerle.Core.list<Block>> acc)
			{
				if(!acc.Field0)
					return acc;

				Block b1;
				if(!owner.DictBlocks.TryGetValue(b, out b1))
					return new Nemerle.Builtins.Tuple<bool, Nemerle.Core.list<Block>>(false, Nemerle.Core.list<Block>.Nil._N_constant_object);
				else
					return new Nemerle.Builtins.Tuple<bool, Nemerle.Core.list<Block>>(true, new Nemerle.Core.list<Block>.Cons(b1, acc.Field1));
			}
		}

		
		
		/// <summary>
		/// Writes nothing unless both block 0x20 and block 0x30 exist. AQM is taken as two ASCII
		/// characters and RES and LWN as doubles, each at payload offset 4. Data that is not a Hash
		/// throws, and a missing entry makes the dictionary indexer throw.
		/// </summary>
		public void GenerateCode1(TextWriter tw)
		{	
			Block instrument;
			Block acquisition;
			
			if(DictBlocks.TryGetValue(0x20, out instrument))
				{
				
					if(DictBlocks.TryGetValue(0x30, out acquisition))
					{
						
						switch(acquisition.data)
						{
							case BlockData.Hash hash1:
							{
								Dictionary<string, byte[]> h1 = hash1.h;
								switch(instrument.data)
								{
									case BlockData.Hash hash2:
									{	
										Dictionary<string, byte[]> h2 = hash2.h;
										string aqm = new ASCIIEncoding().GetString(h1["AQM"], 4, 2);
										double res = BitConverter.ToDouble(h1["RES"], 4);
										
										double lwn = BitConverter.ToDouble(h2["LWN"], 4);
										
										// Only the file name without its directory is written,
										// with backslashes and quotes escaped so it stays one
										// quoted string.
										tw.Write("filename <- \"" + Path.GetFileName(filename).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" + Environment.NewLine);
										tw.Write("aqm <- \"" + aqm + "\"" + Environment.NewLine);
										tw.Write("res <- " + Convert.ToString(res, CultureInfo.InvariantCulture) + Environment.NewLine);
										tw.Write("lwn <- " + Convert.ToString(lwn, CultureInfo.InvariantCulture) + Environment.NewLine);
										tw.Write("ig.process.from.nemerle()\n");
										break;
									}
									default :
									{
										throw new Exception("GenerateCode1 failed - 2");
									}
								}
								break;
							}
							default:
							{
								throw new Exception("GenerateCode1 failed - 1");
							}
						}
					}
					
				}
			
		}
		
		//**********************************
		
		


		public void PeekFloats(TextWriter tw)
		{
		// For each block, prints its first four 4-byte values read as floats, formatted in the
		// current culture.
		tw.Write("Filename:" + filename + "\n");
			foreach(Block b in blocks)
			{

tw.Write(b.raw_id.ToString() + " " + BitConverter.ToSingle(opus_data, (int)b.offset) + "\n");
tw.Write(b.raw_id.ToString() + " " +BitConverter.ToSingle(opus_data, (int)b.offset+4) + "\n");
tw.Write(b.raw_id.ToString() + " " +BitConverter.ToSingle(opus_data, (int)b.offset+8) + "\n");
tw.Write(b.raw_id.ToString() + " " +BitConverter.ToSingle(opus_data, (int)b.offset+12) + "\n");

			}
			
		}

		
		/// <summary>
		/// Records the first 64 bytes under keys "header0" to "header63"; a shorter buffer makes
		/// the index throw.
		/// </summary>
		public void TrackHeaders(ValueTracker<string, byte> vt)
		{
		
			for(int i = 0; i < 64; i++)
			{
				vt.AddObservation("header" + i, opus_data[i]);
			}
		}
		
		/// <summary>
		/// The first four bytes of each block are recorded twice, once keyed by raw id and once by
		/// size; each block gets a fresh array.
		/// </summary>
		public void TrackBlockInitialData(ValueTracker<uint, byte[]> vt1, ValueTracker<uint, byte[]> vt2)
		{
		
			foreach(Block b in blocks)
			{
				byte[] d = new byte[4];
				Array.Copy(opus_data, b.offset, d, 0, 4);
				vt1.AddObservation(b.raw_id, d);
				vt2.AddObservation(b.size, d);
			}
		}
		
		/// <summary>
		/// The named entry must exist in a Hash block; other data kinds throw.
		/// </summary>
		public void TrackHash(string s, ValueTracker<string, byte[]> vt, Block b)
		{
			switch(b.data)
			{
				case BlockData.Hash hd: vt.AddObservation(s, hd.h[s]); break;
				default: throw new Exception("Hash Value not given");
			}
		}
		
		/// <summary>
		/// Prints each block's byte range in 8-digit hex: offset 0x100 with size 4 gives
		/// "00000100-00000110".
		/// </summary>
		public void ReportBlocks(TextWriter tw)
		{

				tw.Write("Filename:" + filename + "\n");
				tw.Write("Blocks: \n");
				foreach(Block b in blocks)
				{
					string s1 = System.Convert.ToString(b.offset, 16).PadLeft(8, '0');
					string s2 = System.Convert.ToString(b.offset + b.size*4, 16).PadLeft(8, '0');
					
					tw.Write(s1 + "-" + s2 + ": "+ b.raw_id + " " + b.size + "\n");
				}
				return;
			
		}
		
		

		
		/// <summary>
		/// Value blocks have their floats printed; every other block is parsed again by
		/// ProcessHash, which writes nothing to tw but replaces its data.
		/// </summary>
		public void DumpValues(TextWriter tw)
		{
			tw.Write("Filename:" + filename + "\n");
			tw.Write("Blocks: \n");
			foreach(Block b in blocks)
			{
				tw.Write(b.raw_id + "====================================================================================================\n");
				switch(b.data)
				{
					case BlockData.Values v:
					{
						foreach(var va in v.v)
							tw.Write( va.ToString() + "\n");
						break;
					}
					default: ProcessHash(b); break;
				}
			}
			return;
			
		}
		
		
		/// <summary>
		/// Reads as many 32-bit floats from the block's offset as its parameter block's NPT entry
		/// gives: offset 0x200 with 3 points reads bytes 0x200, 0x204 and 0x208.
		/// </summary>
		public void ProcessValues(Block b)
		{
			Block bparam = dictBlocks[b.raw_id + 0x10];
			uint values_expected;
			
			switch(bparam.data)
			{
				case BlockData.ValueParams v:
				{
					values_expected = v.vp.num_pts;
					break;
				}
				default: throw new Exception("Invalid block given in ProcessValues, no associated parameter data");
			}		
			
			// The bound is checked in ulong so that offset plus byte count cannot wrap around
			// before the comparison.
			if((ulong)b.offset + (ulong)values_expected * 4 > (ulong)opus_data.Length)
				throw new Exception("Values block extends past end of file: " + filename);
			
			float[] yvals = new float[values_expected];
		
			int y_offset = 0;
			
			uint end_of_data = b.offset + (values_expected * 4);
			// The loop ends on equality, which works because end_of_data is an exact multiple of 4
			// bytes past the start.
			for(uint i = b.offset; i != end_of_data; i+= 4)
			{
				yvals[y_offset] = BitConverter.ToSingle(opus_data, (int) i);
				y_offset++;
			}
			
			b.data = new BlockData.Values(yvals);
		}
	}
	

	
}
