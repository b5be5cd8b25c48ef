/*
 * Checks OPUSDataFile on bytes built by OpusBytes: the R snippet from GenerateCode1, block lookup
 * with AllExists, how IdentifyBlockID maps ids, the messages ProcessHeader throws for malformed
 * blocks, and element-by-element equality in ListComparator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Nemerle.Collections;
using Xunit;

namespace FormatHelper.Tests
{
  public class OpusDataFileTests
  {
    [Fact]
    public void GenerateCode1WritesTheRSnippet()
    {
      var tw = new StringWriter();
      OpusBytes.Read(Path.Combine("dir", "a.0"), OpusBytes.Spectrum("DD", 0.1f)).GenerateCode1(tw);

      var nl = Environment.NewLine;
      // Only the file name of the path reaches the output. The last line ends in "\n" whatever
      // Environment.NewLine is.
      Assert.Equal("filename <- \"a.0\"" + nl + "aqm <- \"DD\"" + nl + "res <- 4" + nl + "lwn <- 15798.5" + nl + "ig.process.from.nemerle()\n", tw.ToString());

      // a quote in the name stays inside the string, and numbers keep their point under a comma culture
      CultureInfo.CurrentCulture = OpusBytes.CommaCulture();
      tw = new StringWriter();
      OpusBytes.Read("my \"best\" run.0", OpusBytes.Spectrum("DD", 0.1f)).GenerateCode1(tw);
      Assert.StartsWith("filename <- \"my \\\"best\\\" run.0\"" + nl + "aqm <- \"DD\"" + nl + "res <- 4" + nl + "lwn <- 15798.5" + nl, tw.ToString());
    }

    [Fact]
    public void AllExistsGivesTheBlocksInOrderOrNothing()
    {
      var of = OpusBytes.Read("a.0", OpusBytes.Spectrum("DD", 0.1f));

      // The blocks come back in the order of the requested ids, not in file order.
      var found = of.AllExists(NList.ToList(new List<uint> { 0x30, 0x100F, 0x20 }));
      Assert.True(found.Field0);
      Assert.Equal(new[] { of.DictBlocks[0x30], of.DictBlocks[0x100F], of.DictBlocks[0x20] }, found.Field1);

      // A single missing id, 0x40, gives false and no blocks at all, not even the ones that were
      // found.
      var missing = of.AllExists(NList.ToList(new List<uint> { 0x30, 0x40, 0x20 }));
      Assert.False(missing.Field0);
      Assert.Empty(missing.Field1);
    }

    [Fact]
    public void IdentifyBlockIDNamesValuesAndTheirParameters()
    {
      var of = new OPUSDataFile();
      // Assert.Same demands the very same objects, so these cases must be single shared instances.
      Assert.Same(OPUSDataFile.BlockID.Instrument.Instance, of.IdentifyBlockID(0x20));
      Assert.Same(OPUSDataFile.BlockID.Acquisition.Instance, of.IdentifyBlockID(0x30));
      Assert.Same(OPUSDataFile.ValueID.AB.Instance, Assert.IsType<OPUSDataFile.BlockID.Values>(of.IdentifyBlockID(0x100F)).id);
      Assert.Same(OPUSDataFile.ValueID.AB.Instance, Assert.IsType<OPUSDataFile.BlockID.ValueParams>(of.IdentifyBlockID(0x101F)).id);
      Assert.Same(OPUSDataFile.ValueID.ScSm.Instance, Assert.IsType<OPUSDataFile.BlockID.Values>(of.IdentifyBlockID(0x407)).id);
      Assert.Same(OPUSDataFile.BlockID.Unknown.Instance, of.IdentifyBlockID(0x1007));
    }

    [Fact]
    public void ProcessHeaderRejectsBrokenBlocks()
    {
      // Assert.Throws passes only for exactly Exception, not a derived type, and only the start of
      // the message is compared.
      void Fails(string message, byte[] bytes)
      {
        Assert.StartsWith(message, Assert.Throws<Exception>(() => OpusBytes.Read("a.0", bytes)).Message);
      }

      var lwn = OpusBytes.Param("LWN", 4, BitConverter.GetBytes(1.0));
      Fails("The hash name was not in the valid set of names", OpusBytes.File((0x20, OpusBytes.Params(OpusBytes.Param("XYZ", 3, new byte[0])))));

      // The block is two LWN entries plus END, 40 bytes or 10 words; the edit below shrinks it to
      // 4 bytes, which is less than one entry.
      var noEnd = OpusBytes.File((0x20, OpusBytes.Params(lwn, lwn)));
      noEnd[28] = 1; // the block's size: one word
      Fails("Read past data block end", noEnd);

      var cut = OpusBytes.File(OpusBytes.Instrument);
      // The Instrument block is LWN (16 bytes) and then END (8 bytes), so cutting 8 bytes drops
      // END.
      Fails("Read past end of file while reading block", cut.Take(cut.Length - 8).ToArray());

      // NPT asks for 5 floats, 20 bytes, but the values block is only the last 8 bytes of the
      // file.
      Fails("Values block extends past end of file", OpusBytes.File((0x101F, OpusBytes.AbParams(5)), (0x100F, new byte[8])));
    }

    [Fact]
    public void ListComparatorComparesElementByElement()
    {
      var cmp = new ListComparator<byte[], byte>();
      Assert.True(cmp.Equals(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
      Assert.True(cmp.Equals(new byte[0], new byte[0]));
      Assert.False(cmp.Equals(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
      // Lengths count too, so a prefix does not equal the longer list.
      Assert.False(cmp.Equals(new byte[] { 1, 2 }, new byte[] { 1 }));
    }
  }
}
