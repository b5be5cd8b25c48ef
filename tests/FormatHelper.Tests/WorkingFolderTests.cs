/*
 * Runs Driver end to end inside a fresh temporary folder, which each test makes its working
 * directory so the C:\ paths resolve beneath it. The constructor builds the input and output
 * folders, and Dispose restores the directory and deletes the folder. The tests check the
 * converted .ab files, the report files and a failure.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Nemerle.Collections;
using Xunit;

namespace FormatHelper.Tests
{
  // The program reads and writes C:\... paths, relative to the working directory on Linux; only this class changes it.
  public class WorkingFolderTests : IDisposable
  {
    private readonly string previous = Directory.GetCurrentDirectory();
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public WorkingFolderTests()
    {
      // On Linux "C:\opus" is a single relative folder name that contains a backslash. The tests
      // put input there and read output from C:\opus-out.
      Directory.CreateDirectory(Path.Combine(folder, @"C:\opus", "sub"));
      Directory.CreateDirectory(Path.Combine(folder, @"C:\opus-out"));
      Directory.SetCurrentDirectory(folder);
    }

    public void Dispose()
    {
      // The old directory is restored first, so the folder is no longer the working directory when
      // it is deleted.
      Directory.SetCurrentDirectory(previous);
      Directory.Delete(folder, true);
    }

    private static void Put(string name, byte[] bytes)
    {
      File.WriteAllBytes(Path.Combine(@"C:\opus", name), bytes);
    }

    private static Nemerle.Core.list<OPUSDataFile> Files(params byte[][] files)
    {
      // Files are named f0, f1 and so on by position, and the reports show these names.
      return NList.ToList(files.Select((bytes, i) => OpusBytes.Read("f" + i, bytes)).ToList());
    }

    [Fact]
    public void MainConvertsEachAbSpectrumAndSkipsTheRest()
    {
      Put("a.0", OpusBytes.Spectrum("DD", 0.1f, 0.2f, 0.3f));
      // A file in a subfolder is found too, and its output lands directly in C:\opus-out as
      // b.0.ab.
      Put(Path.Combine("sub", "b.0"), OpusBytes.Spectrum("DD", 1.5f, 2.5f));
      // c.0 has no values blocks, so it yields no output, which the count of 2 below checks.
      Put("c.0", OpusBytes.File(OpusBytes.Instrument, OpusBytes.Acquisition("DD")));

      // the text keeps its decimal point under a comma culture
      CultureInfo.CurrentCulture = OpusBytes.CommaCulture();
      Driver.Main();

      // Three points from 4000 to 3000 are 500 apart, and two points are just 4000 and 3000.
      Assert.Equal(new[] { "4000 0.1", "3500 0.2", "3000 0.3" }, File.ReadAllLines(Path.Combine(@"C:\opus-out", "a.0.ab")));
      Assert.Equal(new[] { "4000 1.5", "3000 2.5" }, File.ReadAllLines(Path.Combine(@"C:\opus-out", "b.0.ab")));
      Assert.Equal(2, Directory.GetFiles(@"C:\opus-out").Length);
    }

    [Fact]
    public void MainStopsOnABlockDirectoryPastTheEndOfAFile()
    {
      // The header announces four blocks, whose directory ends at byte 72, but the first 40 bytes
      // hold only one full entry.
      Put("a.0", OpusBytes.Spectrum("DD", 0.1f).Take(40).ToArray());

      var e = Assert.Throws<Exception>(() => Driver.Main());
      Assert.StartsWith("Block directory extends past end of file", e.Message);
    }

    [Fact]
    public void GenerateFormatInfoWritesTheFiveReports()
    {
      Driver._GenerateFormatInfo(Files(OpusBytes.Spectrum("DD", 0.1f, 0.2f), OpusBytes.Spectrum("SN", 0.5f)));

      // 4111 is the values block id 0x100F in decimal, just as 32 below is 0x20.
      Assert.Contains("4111====", File.ReadAllText(@"C:\vals.txt"));
      Assert.Contains("0.2\n", File.ReadAllText(@"C:\vals.txt"));
      Assert.Contains("Filename:f1\nBlocks: \n", File.ReadAllText(@"C:\blocks.txt"));
      Assert.Contains("4111 0.5\n", File.ReadAllText(@"C:\floats.txt"));
      Assert.Contains("32:\nLWN\0 \n", File.ReadAllText(@"C:\raw_id.txt"));
      // 6 is the Instrument block's size in words: 16 bytes for LWN plus 8 for END.
      Assert.Contains("6:\nLWN\0 \n", File.ReadAllText(@"C:\size.txt"));
    }

    [Fact]
    public void ValueCensusCountsEachDistinctValueOnce()
    {
      var files = Files(OpusBytes.Spectrum("DD", 0.1f), OpusBytes.Spectrum("SN", 0.1f), OpusBytes.Spectrum("DD", 0.2f));
      Driver._HashInfo(files);
      var report = File.ReadAllText(@"C:\hashinfo.txt");
      Assert.StartsWith("ValueTracker report:\nAQM:\n", report);
      // Two files hold DD, yet the split gives one extra part only if DD appears once.
      Assert.Single(report.Split("DD").Skip(1));
      Assert.Single(report.Split("SN").Skip(1));

      var vt = new ValueTracker<string, byte>();
      files.Head.TrackHeaders(vt);
      OpusBytes.Read("g", OpusBytes.File(OpusBytes.Instrument, OpusBytes.Acquisition("DD"))).TrackHeaders(vt);
      Assert.Equal(64, vt.blocks.Count);
      // Byte 20 is the low byte of the block count: 4 in the spectrum and 2 in the second file.
      Assert.True(vt.blocks["header20"].SetEquals(new byte[] { 4, 2 }));

      // Each byte becomes two lowercase hex digits, keeping the leading zero.
      Assert.Equal("01ab10", ValueTracker<object, object>.HexBytes(new byte[] { 1, 0xAB, 0x10 }));
    }
  }
}
