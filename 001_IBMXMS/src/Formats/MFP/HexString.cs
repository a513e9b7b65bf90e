/*
 * Converts between bytes and lowercase hex text. BinToHex appends two digits per byte to the
 * caller's StringBuilder, and HexToBin parses pairs back in either case, rejecting bad input with
 * a localised ArgumentException.
 */
using System;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  public sealed class HexString
  {
    private static NLSHelper nls =
      new NLSHelper("amqmxmsstd.NLS.CWSIFMessages");

    private static readonly char[] BIN2HEX =
      {
        '0', '1', '2', '3', '4', '5', '6', '7',
        '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'
      };

    public static void BinToHex(byte[] bin, int start, int length, StringBuilder hex)
    {
      int b;
      int end = start + length;

      for (int i = start; i < end; i++)
      {
        b = bin[i];
        // The high nibble comes first, then the low one: byte 0xA7 (167) gives 167/16 = 10, which
        // is 'a', then 167%16 = 7, which is '7'.
        hex.Append(BIN2HEX[b / 16]);
        hex.Append(BIN2HEX[b % 16]);
      }
    }

    private static int HexCharToInt(char c)
    {
      if (!char.IsDigit(c))
      {
        // Convert uppercase to lowercase
        c = char.ToLower(c);
      }

      for (int i = 0; i < 16; i++)
      {
        if (c == BIN2HEX[i])
          return i;
      }

      return -1;
    }

    public static byte[] HexToBin(string hex, int start)
    {
      int b1, b2;
      int length = hex.Length - start;

      if (length == 0)
        return new byte[0];

      // A start past the end makes length negative and is rejected, just as an odd count such as 3
      // remaining characters is.
      if (length < 0 || length % 2 != 0)
        throw new ArgumentException(nls.FormatResString("BAD_HEX_STRING_CWSIF0200", hex));

      length /= 2;
      byte[] bin = new byte[length];

      for (int i = 0; i < length; i++)
      {
        // For "0A", '0' gives 0<<4 = 0 and 'A' is lowered to 'a' = 10, so the byte is 10; any
        // non-hex character gives -1 and throws below.
        b1 = HexCharToInt(hex[2 * i + start]) << 4;
        b2 = HexCharToInt(hex[2 * i + start + 1]);

        if (b1 < 0 || b2 < 0)
          throw new ArgumentException(nls.FormatResString("BAD_HEX_STRING_CWSIF0200", hex));

        bin[i] = (byte) (b1 + b2);
      }

      return bin;
    }
  }
}
