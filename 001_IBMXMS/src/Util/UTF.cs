/*
 * Converts between chars and a modified UTF-8 in which char 0 is written as the two bytes C0 80
 * and each char takes one to three bytes, surrogate halves included. The decoders write into a
 * caller's char array and throw IOException on a malformed sequence. The wrappers size that array
 * at one char per input byte, the most the input can produce. The encoders check no lengths
 * themselves, so a caller sizes the byte array first with LengthUTF, whose branches match
 * CharsToUTF's one for one.
 */
using System;
using System.IO;
using System.Text;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Conversion between characters and modified UTF-8, where the null character
    /// takes two bytes and no character takes more than three.
    /// </summary>
    public sealed class UTF
    {
        public static string UTFToString(byte[] source, int fromBegin, int numBytes)
        {
            // Each char takes at least one byte, so numBytes chars is always enough; the returned
            // count trims the unused tail.
            char[] chars = new char[numBytes];
            int count = UTFToChars(source, fromBegin, chars, 0, numBytes);
            return new string(chars, 0, count);
        }

        public static StringBuilder UTFToStringBuffer(byte[] source, int fromBegin, int numBytes)
        {
            char[] chars = new char[numBytes];
            int count = UTFToChars(source, fromBegin, chars, 0, numBytes);
            return new StringBuilder(count).Append(chars, 0, count);
        }

        /// <summary>
        /// Decodes numBytes bytes into target and returns the index after the last character written.
        /// </summary>
        public static int UTFToChars(byte[] source, int fromBegin, char[] target, int toBegin, int numBytes)
        {
            int end = fromBegin + numBytes;
            while (fromBegin < end)
            {
                int first = source[fromBegin++];
                // Bytes below 0x80 decode as themselves, a zero byte included, even though the
                // encoder never writes one.
                if (first < 0x80)
                {
                    // single byte
                    target[toBegin++] = (char)first;
                }
                else if ((first & 0xE0) == 0xC0 && fromBegin < end)
                {
                    // two bytes
                    int second = source[fromBegin++];
                    // A continuation byte must have the form 10xxxxxx.
                    if ((second & 0xC0) != 0x80)
                    {
                        throw new IOException();
                    }
                    // e.g. C3 A9 gives (0x03 << 6) | 0x29 = 0xE9.
                    target[toBegin++] = (char)(((first & 0x1F) << 6) | (second & 0x3F));
                }
                else if ((first & 0xF0) == 0xE0 && fromBegin + 1 < end)
                {
                    // three bytes
                    int second = source[fromBegin++];
                    int third = source[fromBegin++];
                    if ((second & 0xC0) != 0x80 || (third & 0xC0) != 0x80)
                    {
                        throw new IOException();
                    }
                    // e.g. E2 82 AC gives 0x2000 | 0x80 | 0x2C = 0x20AC.
                    target[toBegin++] = (char)(((first & 0x0F) << 12) | ((second & 0x3F) << 6) | (third & 0x3F));
                }
                else
                {
                    // Reached for a stray continuation byte (0x80 to 0xBF), a lead byte of 0xF0 or
                    // more, or a sequence cut off by the end of the range. Characters decoded
                    // before the error are already in target.
                    throw new IOException();
                }
            }
            return toBegin;
        }

        public static void StringToUTF(string source, byte[] target, int toBegin)
        {
            CharsToUTF(source.ToCharArray(), 0, target, toBegin, source.Length);
        }

        public static void StringBufferToUTF(StringBuilder source, byte[] target, int toBegin)
        {
            char[] chars = new char[source.Length];
            source.CopyTo(0, chars, 0, source.Length);
            CharsToUTF(chars, 0, target, toBegin, chars.Length);
        }

        /// <summary>
        /// Writes LengthUTF(source, fromBegin, numChars) bytes starting at toBegin and returns
        /// nothing, so a caller that needs the end position adds that length itself.
        /// </summary>
        public static void CharsToUTF(char[] source, int fromBegin, byte[] target, int toBegin, int numChars)
        {
            int end = fromBegin + numChars;
            while (fromBegin < end)
            {
                int c = source[fromBegin++];
                // Char 0 is left out of this range, so it takes the two-byte branch and the output
                // never holds a zero byte.
                if (c >= 0x01 && c <= 0x7F)
                {
                    target[toBegin++] = (byte)c;
                }
                else if (c > 0x7FF)
                {
                    // Chars above 0x7FF take three bytes each, surrogate halves included, so a
                    // supplementary character costs six.
                    target[toBegin++] = (byte)(0xE0 | ((c >> 12) & 0x0F));
                    target[toBegin++] = (byte)(0x80 | ((c >> 6) & 0x3F));
                    target[toBegin++] = (byte)(0x80 | (c & 0x3F));
                }
                else
                {
                    // Covers 0x80 to 0x7FF and char 0; e.g. 0xE9 becomes C3 A9.
                    target[toBegin++] = (byte)(0xC0 | ((c >> 6) & 0x1F));
                    target[toBegin++] = (byte)(0x80 | (c & 0x3F));
                }
            }
        }

        public static int LengthUTF(string source)
        {
            return LengthUTF(source.ToCharArray(), 0, source.Length);
        }

        public static int LengthUTF(StringBuilder source)
        {
            char[] chars = new char[source.Length];
            source.CopyTo(0, chars, 0, source.Length);
            return LengthUTF(chars, 0, chars.Length);
        }

        /// <summary>
        /// Number of bytes the given characters take when encoded.
        /// </summary>
        public static int LengthUTF(char[] source, int fromBegin, int numChars)
        {
            // Counts with the same three branches as CharsToUTF, so the result is exactly what it
            // writes; e.g. 'a', char 0 and 0x20AC give 1 + 2 + 3 = 6.
            int end = fromBegin + numChars;
            int length = 0;
            while (fromBegin < end)
            {
                int c = source[fromBegin++];
                if (c >= 0x01 && c <= 0x7F)
                {
                    length++;
                }
                else if (c > 0x7FF)
                {
                    length += 3;
                }
                else
                {
                    length += 2;
                }
            }
            return length;
        }
    }
}
