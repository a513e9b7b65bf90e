/*
 * Formats binary data as uppercase hexadecimal, two digits per byte with the high nibble first.
 * Integer arrays are split into four bytes each, most significant first, and then go through the
 * same byte formatter. DumpString builds a multi-line dump with offsets, grouping and an optional
 * printable-character column.
 */
using System;
using System.Text;

namespace IBM.XMS.Util
{
  public sealed class Hex
  {
    private static readonly char[] digits = "0123456789ABCDEF".ToCharArray();

    private Hex()
    {
    }

    public static string ToString(int[] frame)
    {
      return ToString(frame, 0, frame.Length);
    }

    public static string ToString(int[] frame, int offset, int length)
    {
      // Each int becomes four bytes big-endian, so 0x12345678 renders as "12345678" and -1 as
      // "FFFFFFFF"; the byte cast keeps only the low eight bits of each shift.
      byte[] frame2 = new byte[length * 4];
      int pos1, pos2;
      pos1 = pos2 = 0;
      while (pos1 < length)
      {
        frame2[pos2] = (byte)(int)SupportClass.URShift(frame[pos1], 24);
        frame2[pos2 + 1] = (byte)(int)SupportClass.URShift(frame[pos1], 16);
        frame2[pos2 + 2] = (byte)(int)SupportClass.URShift(frame[pos1], 8);
        frame2[pos2 + 3] = (byte)frame[pos1];
        pos1++;
        pos2 += 4;
      }
      return ToString(frame2, 0, length * 4);
    }

    public static string ToString(byte[] frame, int offset, int length)
    {
      if (frame == null) return null;
      StringBuilder sb = new StringBuilder();
      int end = offset + length;
      while (offset < end)
      {
        // The high nibble is shifted down and masked before the low nibble, so byte 0xAB appends
        // 'A' then 'B'; offset advances once per byte.
        sb.Append(digits[(SupportClass.URShift((int)frame[offset], 4)) & 0xf]);
        sb.Append(digits[frame[offset++] & 0xf]);
      }
      return sb.ToString();
    }
      
    public static string ToString(Byte[] array)
    {
      return Hex.ToString(array, 0, array.Length);
    }

    public static string DumpString(byte[] frame, int offset, int length)
    {
      return DumpString(frame, offset, length, false);
    }

    public static string DumpString(byte[] frame, int offset, int len, bool ascii)
    {
      if (frame == null || len == 0) return null;
      StringBuilder sb = new StringBuilder();
      StringBuilder sbascii = new StringBuilder();
      sb.Append("Length=").Append(len);
      for (int count = 0; count < len; ++count)
      {
        // Every 32 bytes a new line starts, labelled with the absolute offset, after any pending
        // character column is flushed; two spaces split 16-byte halves and one space each 4-byte
        // group.
        if ((count % 32) == 0)
        {
          if (ascii)
          {
            sb.Append(sbascii);
            sbascii.Length = 0;
            sbascii.Append("\n").Append(Pad(0)).Append("   ");
          }
          sb.Append("\n").Append(Pad(offset + count)).Append(offset + count).Append(": ");
        }
        else if ((count % 16) == 0)
        {
          sb.Append("  ");
          if (ascii) sbascii.Append("  ");
        }
        else if ((count % 4) == 0)
        {
          sb.Append(" ");
          if (ascii) sbascii.Append(" ");
        }
        sb.Append(digits[(SupportClass.URShift((int)frame[offset + count], 4)) & 0xf]);
        sb.Append(digits[frame[offset + count] & 0xf]);
        if (ascii)
        {
          // Only codes 32 through 126 are shown as characters; anything else prints as a dot.
          if (frame[offset + count] >= ' ' && frame[offset + count] < 127)
            sbascii.Append(' ').Append((char)frame[offset + count]);
          else
            sbascii.Append(" .");
        }
      }
      if (ascii) sb.Append(sbascii);
      return sb.ToString();
    }

    /// <summary>
    /// Right-aligns offsets to four columns: 5 gets three spaces, 42 two, 100 one, and 1000 or more
    /// none.
    /// </summary>
    internal static string Pad(int i)
    {
      if (i > 999) return "";
      if (i > 99) return " ";
      if (i > 9) return "  ";
      return "   ";
    }

    [STAThread]
    public static void Main(String[] args)
    {
      Console.Error.WriteLine(ToString(new int[] { Int32.Parse(args[0]) }));
    }
  }
}
