/*
 * Reads every file under a directory tree into memory, parses each one's header into an
 * OPUSDataFile, and writes the block stored under key 0x100F to a ".ab" text file when that file
 * also has blocks under 0x20 and 0x30. Main loads all file bytes first, then parses them in a
 * second pass, pairing files[i] with filedata[i] by index, and hands the result to Write. Two
 * other routines dump values, block reports, floats and tracked block data or hashes to fixed text
 * files; Main doesn't call them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Nemerle.Collections;

namespace FormatHelper
{
  internal static class Driver
  {
    /// <summary>
    /// Wraps ValueTracker's ASCIIBytes as a Nemerle function object, so trackers keyed on byte
    /// arrays can print them; the private constructor leaves Instance as the only copy.
    /// </summary>
    private sealed class AsciiPrinter : Nemerle.Builtins.Function<byte[], string>
    {
      public static readonly AsciiPrinter Instance = new AsciiPrinter();

      private AsciiPrinter()
      {
      }

      public override string apply(byte[] b)
      {
        return ValueTracker<object, object>.ASCIIBytes(b);
      }
    }

    /// <summary>
    /// Sizes the buffer from s.Length and reads until Read returns 0, moving offset forward and
    /// shrinking count. For a length of 10 read as 6, then 4, then 0, count ends at 0 and the
    /// buffer is returned. A stream that ends early leaves count above 0 and throws, and a length
    /// over int.MaxValue fails the checked cast.
    /// </summary>
    public static byte[] ReadAll(Stream s)
    {
      var buf = new byte[checked((int)s.Length)];
      int offset = 0;
      int count = buf.Length;
      int read = 1;
      while (read > 0)
      {
        read = s.Read(buf, offset, count);
        offset = checked(offset + read);
        count = checked(count - read);
      }
      if (count > 0) throw new Exception("Couldn't read entire data in ReadAll");
      return buf;
    }

    public static void _GenerateFormatInfo(Nemerle.Core.list<OPUSDataFile> opusfile)
    {
      using (var sw = new StreamWriter(new FileStream(@"C:\vals.txt", FileMode.Create)))
      {
        // Only the list's first file has its values dumped.
        opusfile.Head.DumpValues(sw);
        sw.Flush();
      }

      using (var sw = new StreamWriter(new FileStream(@"C:\blocks.txt", FileMode.Create)))
      {
        foreach (var of in opusfile)
          of.ReportBlocks(sw);
        sw.Flush();
      }

      using (var sw = new StreamWriter(new FileStream(@"C:\floats.txt", FileMode.Create)))
      {
        foreach (var of in opusfile)
          of.PeekFloats(sw);
        sw.Flush();
      }

      // block type vs array size
      var vt1 = new ValueTracker<uint, byte[]>(new ListComparator<byte[], byte>());
      var vt2 = new ValueTracker<uint, byte[]>(new ListComparator<byte[], byte>());
      vt1.ElementPrinter = AsciiPrinter.Instance;
      vt2.ElementPrinter = AsciiPrinter.Instance;
      // Both trackers collect data from every file before either report is written.
      foreach (var of in opusfile)
        of.TrackBlockInitialData(vt1, vt2);

      using (var sw = new StreamWriter(new FileStream(@"C:\raw_id.txt", FileMode.Create)))
      {
        vt1.Report(sw);
        sw.Flush();
      }

      using (var sw = new StreamWriter(new FileStream(@"C:\size.txt", FileMode.Create)))
      {
        vt2.Report(sw);
        sw.Flush();
      }
    }


    public static void _HashInfo(Nemerle.Core.list<OPUSDataFile> opusfile)
    {
      var vt = new ValueTracker<string, byte[]>(new ListComparator<byte[], byte>());
      vt.ElementPrinter = AsciiPrinter.Instance;

      foreach (var of in opusfile)
      {
        OPUSDataFile.Block acquisition;
        // Files with no block under 0x30 add nothing to the tracker.
        if (of.DictBlocks.TryGetValue(0x30u, out acquisition))
        {
          of.TrackHash("AQM", vt, acquisition);
        }
      }

      using (var sw = new StreamWriter(new FileStream(@"C:\hashinfo.txt", FileMode.Create)))
      {
        vt.Report(sw);
        sw.Flush();
      }
    }

    public static void Write(Nemerle.Core.list<OPUSDataFile> opusfile)
    {
      foreach (var of in opusfile)
      {
        var outDirectory = @"C:\opus-out";
        OPUSDataFile.Block absorbance;
        OPUSDataFile.Block acquisition;
        OPUSDataFile.Block instrument;

        if (of.DictBlocks.TryGetValue(0x100Fu, out absorbance))
        {
          // Output is written only when all three blocks exist, though only the 0x100F block goes
          // into it.
          if (of.DictBlocks.TryGetValue(0x20u, out instrument) && of.DictBlocks.TryGetValue(0x30u, out acquisition))
          {
            // The output name keeps only the input's file name, so the subdirectory path under the
            // input root is dropped.
            using (var sw = new StreamWriter(Path.Combine(outDirectory, Path.GetFileName(of.Filename)) + ".ab"))
            {
              of.WriteBlock(sw, absorbance);
              sw.Flush();
              sw.Close();
            }
          }
        }
      }
    }

    public static void Main()
    {
      var files = Directory.GetFiles(@"C:\opus", "*", SearchOption.AllDirectories);
      var filedata = new List<byte[]>();
      foreach (var x in files)
        filedata.Add(ReadAll(File.OpenRead(x)));

      var opusfile = new List<OPUSDataFile>();
      // This index pairing holds because filedata was filled in the same order as files.
      for (int i = 0; i < files.Length; i++)
      {
        var of = new OPUSDataFile();
        of.ProcessHeader(files[i], filedata[i]);
        opusfile.Add(of);
      }

      // Write takes a Nemerle list, so the parsed List is converted first.
      Write(NList.ToList<OPUSDataFile>(opusfile));
    }
  }
}
