/*
 * Builds OPUS file images in memory for the tests. Param and Params lay out a block's parameter
 * list, closed by an END entry, and File puts the header and block directory in front of the
 * blocks. Spectrum joins four such blocks into one file, and Read hands the bytes to
 * OPUSDataFile.ProcessHeader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FormatHelper.Tests
{
  // writes OPUS bytes in the layout of ../shared/JOBS.md
  internal static class OpusBytes
  {
    // a 4-byte name, 4 type bytes that the reader skips, then the value, in (width - 1) * 4 bytes
    public static byte[] Param(string name, int width, byte[] value)
    {
      // The name goes at byte 0 padded with zero bytes, so "LWN" reads back as "LWN\0". The value
      // goes at byte 8 and must fit in width * 4 - 8 bytes, so width 4 holds one double.
      var p = new byte[width * 4];
      Encoding.ASCII.GetBytes(name).CopyTo(p, 0);
      value.CopyTo(p, 8);
      return p;
    }

    public static byte[] Params(params byte[][] ps)
    {
      return ps.Append(Param("END", 2, new byte[0])).SelectMany(p => p).ToArray();
    }

    public static byte[] File(params (uint id, byte[] data)[] blocks)
    {
      // The header is 20 zero bytes, then the block count at byte 20, then 12 bytes per block: its
      // id, its size in 4-byte words, and its offset.
      var head = new List<byte>(new byte[20]);
      var data = new List<byte>();
      head.AddRange(BitConverter.GetBytes((uint)blocks.Length));
      foreach (var b in blocks)
      {
        head.AddRange(BitConverter.GetBytes(b.id));
        head.AddRange(BitConverter.GetBytes((uint)b.data.Length / 4));
        // data.Count still covers only the earlier blocks. With four blocks the directory ends at
        // 24 + 48 = 72, so the first block starts at 72.
        head.AddRange(BitConverter.GetBytes((uint)(24 + 12 * blocks.Length + data.Count)));
        data.AddRange(b.data);
      }
      return head.Concat(data).ToArray();
    }

    public static readonly (uint, byte[]) Instrument = (0x20, Params(Param("LWN", 4, BitConverter.GetBytes(15798.5))));

    public static (uint, byte[]) Acquisition(string aqm)
    {
      return (0x30, Params(Param("AQM", 3, Encoding.ASCII.GetBytes(aqm)), Param("RES", 4, BitConverter.GetBytes(4.0))));
    }

    // NPT values from FXV 4000 to LXV 3000
    public static byte[] AbParams(int npt)
    {
      return Params(Param("NPT", 3, BitConverter.GetBytes(npt)), Param("FXV", 4, BitConverter.GetBytes(4000.0)),
        Param("LXV", 4, BitConverter.GetBytes(3000.0)));
    }

    public static byte[] Spectrum(string aqm, params float[] values)
    {
      // NPT is set to the number of values given, so the values block holds exactly NPT floats.
      return File((0x100F, values.SelectMany(BitConverter.GetBytes).ToArray()), Instrument, Acquisition(aqm), (0x101F, AbParams(values.Length)));
    }

    // a culture whose decimal separator is a comma
    public static CultureInfo CommaCulture()
    {
      // InvariantCulture is read-only, so only a clone can take the new separator.
      var c = (CultureInfo)CultureInfo.InvariantCulture.Clone();
      c.NumberFormat.NumberDecimalSeparator = ",";
      return c;
    }

    public static OPUSDataFile Read(string name, byte[] bytes)
    {
      var of = new OPUSDataFile();
      of.ProcessHeader(name, bytes);
      return of;
    }
  }
}
