namespace IBM.XMS.Util
{
    /// <summary>
    /// An 8 byte SIB ID.
    /// </summary>
    public sealed class SIBUuid8 : SIBUuidLength
    {
        private static readonly int LENGTH = 8;

        /// <summary>
        /// This is built from an all-zero array and depends on LENGTH being declared above it.
        /// </summary>
        private static readonly string zeroString_ = new SIBUuid8(new byte[LENGTH]).ToString();

        /// <summary>
        /// Constructor creates a new, random 8 byte SIB ID (repeatable)
        /// </summary>
        public SIBUuid8() : base(LENGTH)
        {
        }

        /// <summary>
        /// Constructor to return a SIBUuid8 based on a previously obtained byte array with
        /// a valid 8-byte SIB ID.
        /// <param name="bytes">the byte array to copy into this object.</param>
        /// </summary>
        public SIBUuid8(byte[] bytes) : base(LENGTH, bytes)
        {
        }

        /// <summary>
        /// Constructor to return a SIBUuid8 based on a previously obtained string value of a
        /// valid 8-byte SIB ID.
        /// <param name="uuid">the string to parse into the 8 characters.</param>
        /// </summary>
        public SIBUuid8(string uuid) : base(LENGTH, uuid)
        {
        }

        /// <summary>
        /// Sibuuid8 zero SIB ID string.
        /// </summary>
        public static string ZeroString
        {
            get {
                return zeroString_;
            }
        }
    }
}
