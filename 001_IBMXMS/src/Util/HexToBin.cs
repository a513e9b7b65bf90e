/*
 * Converts a hex string, read from a given start index, into bytes at two characters per byte,
 * with entry, exit and debug tracing.
 */
using System;

using IBM.XMS;

namespace IBM.XMS.Util
{
  public sealed class HexToBin
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(HexToBin), "XmsUtil", "amqmxmsstd.NLS.CWSIUMessages");

    private HexToBin()
    {
    }

    public static byte[] Convert(string hex, int start)
    {
      int strLenOfHexVal = hex.Length - start;
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Convert()");
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "Convert(): Params: hex = " + hex);
        Tr.Debug(tc, "Convert(): start = " + start.ToString());
      }

      if (strLenOfHexVal == 0)
        return new byte[0];

      // A start past the end gives a negative length and an odd count leaves half a byte; both are
      // rejected.
      if (strLenOfHexVal < 0 || strLenOfHexVal % 2 != 0)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Convert(): Bad hex string: " + hex);
        }
        throw new Exception("Bad hex string.");
      }

      strLenOfHexVal /= 2;
      byte[] array = new byte[strLenOfHexVal];
      try
      {
        for (int i = 0; i < strLenOfHexVal; i++)
        {
          // Parses each two-character pair in base 16: "0A1F" from start 0 yields 0x0A and 0x1F.
          // Any non-hex character lands in the catch, which throws a generic exception instead.
          string anOctetOfHexVal = hex.Substring(2 * i + start, 2);
          array[i] = System.Convert.ToByte(anOctetOfHexVal, 16);
        }
      }
      catch (Exception)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "Convert(): Invalid hex string " + hex.Substring(start));
        throw new Exception("Invalid hex string conversion.");
      }
      if (tc.EntryEnabled)
        Tr.Exit(tc, "Convert()");
      return array;
    }
  }
}
