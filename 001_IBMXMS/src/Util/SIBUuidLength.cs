using System;
using System.Text;

namespace IBM.XMS.Util
{
    /// <summary>
    /// SIBUuidLength is the base class for SIBUuid8 and SIBUuid12.
    /// It holds a byte array of variable length determined by
    /// the sub-class.
    /// </summary>
    public abstract class SIBUuidLength
    {
        // the unsigned bytes that represent the UUID of the object.
        private readonly byte[] uuid;

        // private variable to record the hash code once it has been calculated
        private int hashcode = 0;

        // private variable to record the length of the string when it has been
        // converted once.
        private int stringLength = 0;

        // private variable to record the string when it has been
        // converted once.
        private String str = null;

        // hex digits used when converting to a string.
        private static readonly char[] Nibble = {
            '0', '1', '2', '3', '4', '5', '6', '7',
            '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
        };

        #region CONSTRUCTORS
        /// <summary>
        /// Constructor do not use directly, use SIBUuid8 or SIBUuid12 instead
        /// Constructor creates a new SIBUuid with a new, random ID (repeatable).
        /// </summary>
        protected SIBUuidLength(int length)
        {
            uuid = new byte[length];

            byte[] guid_Bytes;

            // The loop repeats while the result equals a new array.
            do {
                guid_Bytes = Guid.NewGuid().ToByteArray();

                DataHash.Hash(guid_Bytes, uuid);
            } while (object.Equals(uuid, new byte[length]));
        }

        protected SIBUuidLength(int length, byte[] bytes)
        {
            if (bytes == null) {
                throw new ArgumentNullException("bytes");
            }

            uuid = new byte[length];
            // Shorter input leaves the trailing bytes zero, and longer input is truncated to the
            // length.
            Array.Copy(bytes, 0,
                    uuid, 0,
                    Math.Min(uuid.Length, bytes.Length));
        }

        protected SIBUuidLength(int length, string uuidString)
        {
            if (uuidString == null) {
                throw new ArgumentNullException("uuidString");
            }

            uuid = new byte[length];
            StringBuilder str = new StringBuilder(uuidString.Length, uuidString.Length);
            for (int x = 0; x < uuidString.Length; x++) {
                char ch = uuidString[x];
                // Dashes are stripped before the hex pairs are parsed.
                if (ch != '-') {
                    str.Append(ch);
                }
            }

            String uuidStrig = str.ToString();

            int uuidloop = 0;

            // Extra characters beyond the length are ignored, and short input leaves the trailing
            // bytes zero.
            for (int i = 0; ((i < uuidStrig.Length) && (uuidloop < uuid.Length)); i=i+2) {
                str = new StringBuilder();
                str.Append(uuidStrig.Substring(i, 1));

                if ((i+1) < uuidStrig.Length) {
                  str.Append(uuidStrig.Substring(i+1, 1));
                } else {
                  // An odd final digit is padded on the right, so "A" parses as 0xA0.
                  str.Append("0");
                }
                // Convert.ToByte throws FormatException on a character that is not a hex digit.
                uuid[uuidloop++] = Convert.ToByte(str.ToString(), 16);
            }
        }
        #endregion


        #region FUNCTIONS
        /// <summary>
        /// Converts this SIBUuid to a byte array
        ///
        /// @return Returns the byte[] representing this UUID.
        /// </summary>
        public byte[] ToByteArray()
        {
            // The internal array itself is returned, so a caller's changes also alter this id,
            // while the cached hash and string stay unchanged.
            return uuid;
        }

        /// <summary>
        /// Compares this object for equality with another. The object can
        /// be the string representation of a id or another id object.
        ///
        /// @param id This is the object to compare this to.
        /// @return Returns true if the object are equal based on their UUID.
        /// </summary>
        public override bool Equals(object obj)
        {
          bool equals = false;
          if (this == obj)
            equals = true;
          else if (obj != null && obj.GetType() == GetType())
            // It must be one of the object ids
            equals = uuid.AsSpan().SequenceEqual(((SIBUuidLength)obj).uuid);
          return equals;
        }

        /// <summary>
        /// Calculates the hash code represented, this is the sum of
        /// all the bytes making up this UUID, cached the first
        /// time its called
        ///
        /// @return Hash code of this SIBUuid object.
        /// </summary>
        public override int GetHashCode()
        {
            // A byte sum of zero is never cached and is recomputed on each call; the sum cannot
            // overflow given the byte lengths.
            if (hashcode == 0) {
                int hash = 0;

                for (int i = 0; i < uuid.Length; i++) {
                    hash = hash + uuid[i];
                }

                hashcode = hash;
            }

            return hashcode;
        }

        /// <summary>
        /// SIBUuid String Length.
        /// </summary>
        public int StringLength
        {
            get {
                if (stringLength == 0) {
                  stringLength = uuid.Length * 2;
                }

                return stringLength;
            }
        }

        /// <summary>
        /// Convert this object to a string representation
        ///
        /// @return An string representation of the SIBUuid object.
        /// </summary>
        public override string ToString()
        {
          if (str == null) {
            // Each byte gives two uppercase hex characters; for example 0x3C becomes "3C".
            char[] chars = new char[StringLength];

            for (int i = 0, j = 0; i < chars.Length; i++) {
                // i advances twice per pass, once here and once in the loop header.
                chars[i++] = Nibble[(uuid[j] & 0xF0) >> 4];
                chars[i] = Nibble[uuid[j++] & 0x0F];
            }

            str = new string(chars);
          }
          return str;
        }
        #endregion
    }
}
