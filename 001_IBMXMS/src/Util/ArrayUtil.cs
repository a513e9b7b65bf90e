using System;

namespace IBM.XMS.Util
{
  /// <summary>
  /// This class provides utility functions that the library uses internally, 
  /// and which are also of use to end users.
  /// </summary>
  public sealed class ArrayUtil
  {
    /// <summary>
    /// The number of bytes that a byte value requires.
    /// </summary>
    public const int BYTE_SIZE = 1;
    /// <summary>
    /// The number of bytes that a char value requires.
    /// </summary>
    public const int CHAR_SIZE = 2;
    /// <summary>
    /// The number of bytes that a short requires.
    /// </summary>
    public const int SHORT_SIZE = 2;
    /// <summary>
    /// The number of bytes that an int requires.
    /// </summary>
    public const int INT_SIZE = 4;
    /// <summary>
    /// The number of bytes that a long requires.
    /// </summary>
    public const int LONG_SIZE = 8;

    /// <summary>
    /// The number of bytes that a float requires.
    /// </summary>
    public const int FLOAT_SIZE = 4;

    /// <summary>
    /// The number of bytes that a double requires.
    /// </summary>
    public const int DOUBLE_SIZE = 8;




    /// <summary>
    /// Class is not to be created
    /// </summary>
    private ArrayUtil() {}

    /// <summary>
    /// Read an 8-byte long from the specified array starting at offset, returning
    /// the equivalent .NET long.
    /// </summary>
    public static long ReadLong(byte[] b, int offset)
    {
      // Big-endian. The first byte is not masked, but because byte is unsigned this makes no
      // difference here. The low three terms are int and are widened as non-negative values.
      return (((long)b[offset++] << 56) +
        ((long)(b[offset++] & 0xFF) << 48) +
        ((long)(b[offset++] & 0xFF) << 40) +
        ((long)(b[offset++] & 0xFF) << 32) +
        ((long)(b[offset++] & 0xFF) << 24) +
        ((b[offset++] & 0xFF) << 16) +
        ((b[offset++] & 0xFF) << 8) +
        ((b[offset] & 0xFF) << 0));
    }

    /// <summary>
    /// Write the given long to the array starting at offset.
    /// </summary>
    public static void WriteLong(byte[] b, int offset, long value)
    {
      b[offset++] = (byte)(value >> 56);
      b[offset++] = (byte)(value >> 48);
      b[offset++] = (byte)(value >> 40);
      b[offset++] = (byte)(value >> 32);
      b[offset++] = (byte)(value >> 24);
      b[offset++] = (byte)(value >> 16);
      b[offset++] = (byte)(value >> 8);
      b[offset] = (byte)(value >> 0);
    }

    /// <summary>
    /// Read a 4-byte int from the specified array starting at offset, returning
    /// the equivalent .NET Int32.
    /// <p/>
    /// Equivalent to ReadInt(b, offset, 4)
    /// </summary>
    public static int ReadInt(byte[] b, int offset)
    {
      // Big-endian. The top byte is shifted into the sign bit, so bytes 80 00 00 00 read as
      // int.MinValue.
      return ((b[offset++] << 24) +
        ((b[offset++] & 0xFF) << 16) +
        ((b[offset++] & 0xFF) << 8) +
        ((b[offset] & 0xFF) << 0));
    }


    /// <summary>
    /// Read an integer of the given length at the given offset. The length
    /// of the integer be up to 4 bytes - valid lengths are 1, 2, 3 and 4.
    /// </summary>
    public static int ReadInt(byte[] b, int offset, int length)
    {
      // Sign-extends from the first byte. For length 2, bytes FF FE read as -2. Any length other
      // than 1 to 4 returns 0 without reading.
      switch (length)
      {
        case 1:
          return (sbyte)b[offset];
        case 2:
          return ((sbyte)b[offset++] << 8) +
            (b[offset++] & 0xFF);
        case 3:
          return ((sbyte)b[offset++] << 16) +
            ((b[offset++] & 0xFF) << 8) +
            ((b[offset] & 0xFF) << 0);
        case 4:
          return ((sbyte)b[offset++] << 24) +
            ((b[offset++] & 0xFF) << 16) +
            ((b[offset++] & 0xFF) << 8) +
            ((b[offset] & 0xFF) << 0);
        default:
          return 0;
      }
    }

    /// <summary>
    /// Write the given int to the array starting at offset.
    /// </summary>
    public static void WriteInt(byte[] b, int offset, int value)
    {
      b[offset++] = (byte)(value >> 24);
      b[offset++] = (byte)(value >> 16);
      b[offset++] = (byte)(value >> 8);
      b[offset] = (byte)(value >> 0);
    }

    /// <summary>
    /// Read a 4-byte unsigned int from the specified array starting at offset, returning
    /// the equivalent .NET UInt32.
    /// <p/>
    /// Equivalent to ReadUInt(b, offset, 4)
    /// </summary>
    public static UInt32 ReadUInt(byte[] b, int offset)
    {
      return (UInt32)(((b[offset++] << 24) +
        ((b[offset++] & 0xFF) << 16) +
        ((b[offset++] & 0xFF) << 8) +
        ((b[offset] & 0xFF) << 0)));
    }


    /// <summary>
    /// Read an unsigned integer of the given length at the given offset. The length
    /// of the integer be up to 4 bytes - valid lengths are 1, 2, 3 and 4.
    /// </summary>
    public static UInt32 ReadUInt(byte[] b, int offset, int length)
    {
      // Zero-extends. Any length other than 1 to 4 returns 0.
      switch (length)
      {
        case 1:
          return b[offset];
        case 2:
          return (UInt32)(((b[offset++] << 8) +
            ((b[offset++] & 0xFF))));
        case 3:
          return (UInt32)(((b[offset++] << 16) +
            ((b[offset++] & 0xFF) << 8) +
            ((b[offset] & 0xFF) << 0)));
        case 4:
          return (UInt32)(((b[offset++] << 24) +
            ((b[offset++] & 0xFF) << 16) +
            ((b[offset++] & 0xFF) << 8) +
            ((b[offset] & 0xFF) << 0)));
        default:
          return 0;
      }
    }

    /// <summary>
    /// Write the given unsigned int to the array starting at offset.
    /// </summary>
    public static void WriteUInt(byte[] b, int offset, UInt32 value)
    {
      b[offset++] = (byte)(value >> 24);
      b[offset++] = (byte)(value >> 16);
      b[offset++] = (byte)(value >> 8);
      b[offset] = (byte)(value >> 0);
    }

    /// <summary>
    /// Read a 2-byte short from the specified array starting at offset, returning
    /// the equivalent .NET short.
    /// </summary>
    public static Int16 ReadShort(byte[] b, int offset)
    {
      // The sbyte cast on the low byte is undone by the 0xFF mask; FF FE gives -2.
      return (Int16)(((sbyte)b[offset++] << 8) +
                      ((sbyte)b[offset] & 0xFF));
    }


    /// <summary>
    /// Write the given short to the array starting at offset.
    /// </summary>
    public static void WriteShort(byte[] b, int offset, Int16 value)
    {
      b[offset++] = (byte)(value >> 8);
      b[offset] = (byte)(value >> 0);
   
    }

    /// <summary>
    /// Read a 2-byte big-endian char from the specified array starting at offset.
    /// </summary>
    public static char ReadChar(byte[] b, int offset)
    {
      return (char)((b[offset] << 8) | b[offset + 1]);
    }

    /// <summary>
    /// Write the given char to the array starting at offset, big-endian.
    /// </summary>
    public static void WriteChar(byte[] b, int offset, char value)
    {
      b[offset++] = (byte)(value >> 8);
      b[offset] = (byte)value;
    }

    /// <summary>
    /// Read a 2-byte unsigned short from the specified array starting at offset, 
    /// returning the equivalent .NET UInt16.
    /// </summary>
    public static UInt16 ReadUShort(byte[] b, int offset)
    {
      return (UInt16)((b[offset++] << 8) +
        (b[offset] & 0xFF));
    }


    /// <summary>
    /// Write the given unsigned short to the array starting at offset.
    /// </summary>
    public static void WriteUShort(byte[] b, int offset, UInt16 value)
    {
      b[offset++] = (byte)(value >> 8);
      b[offset] = (byte)(value >> 0);
    }


    /// <summary>
    /// Read some opaque data of the given length from the given array, starting
    /// at offset.
    /// </summary>
    public static byte[] ReadBytes(byte[] b, int offset, int length)
    {
      // Throws when offset+length exceeds the source array, and a negative length throws as well.
      byte[] arr = new byte[length];
      Array.Copy(b, offset, arr, 0, length);
      return arr;
    }


    /// <summary>
    /// Write the given opaque data to the given array starting at offset.
    /// </summary>
    public static void WriteBytes(byte[] b, int offset, byte[] value)
    {
      Array.Copy(value, 0, b, offset, value.Length);
    }

    /// <summary>
    /// Reverse the order of the elements in the given array over the given index
    /// and length.
    /// </summary>
    /// <param name="array">The array to reverse</param>
    /// <param name="index">The soffset of the start of the array</param>
    /// <param name="length">The number of elements to reverse</param>
    public static void Reverse(Array array, long index, long length)
    {
      if (array == null) 
        throw new ArgumentNullException("array");
      if (index < array.GetLowerBound(0)) 
        throw new ArgumentOutOfRangeException("index");
      if (length < 0) 
        throw new ArgumentOutOfRangeException("length");
      // This bounds check runs before the rank check, so a multi-dimensional array may report a
      // bounds error first.
      if ((array.Length - (index - array.GetLowerBound(0)) < length)) 
        throw new ArgumentException("index");
      if (array.Rank != 1)
        throw new RankException();

      // avoid unnecessary virtual calls
      long i = index;
      long j = index + length - 1;
      // Only reference-type arrays take the fast path. Arrays of value types go through GetValue
      // and SetValue, which box each element.
      Object[] objArray = array as object[];
      if (objArray != null)
      {
        while (i < j)
        {
          Object obj = objArray[i];
          objArray[i] = objArray[j];
          objArray[j] = obj;
          ++i; --j;
        }
      }
      else
      {
        while (i < j)
        {
          Object obj = array.GetValue(i);
          array.SetValue(array.GetValue(j), i);
          array.SetValue(obj, j);
          ++i; --j;
        }
      }
    }

    /// <summary>
    /// Returns true if the given arrays are equal.
    /// <p/>
    /// This equality means that the arrays reference the same object or that the
    /// arrays are of the same length, and that all the elements are equal, as
    /// tested by calling the <c>Equals</c> method on each element in one array
    /// with the corresponding element in the other array.
    /// </summary>
    /// <param name="array1">The first array</param>
    /// <param name="array2">The second array</param>
    /// <returns>True if the arrays are equal, otherwise false</returns>
    public static bool Equals(Array array1, Array array2)
    {
      bool equals = false;

      // Two null arrays count as equal, while null against non-null counts as unequal.
      if (array1 == null && array2 == null)
        equals = true;
      else if (array1 != null && array2 != null
        && array1.Length == array2.Length)
      {
        int len = array1.Length;
        equals = true;
        for (int i = 0; i < len; i++)
        {
          // This throws NullReferenceException if an element of array1 is null.
          if (!array1.GetValue(i).Equals(array2.GetValue(i)))
          {
            equals = false;
            break;
          }
        }
      }

      return equals;
    }
  }
}
