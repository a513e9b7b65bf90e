namespace IBM.XMS.Util
{
    /// <summary>
    /// A 12 byte SIB ID.
    /// </summary>
    public sealed class SIBUuid12 : SIBUuidLength
    {
        private static readonly int LENGTH = 12;

        /// <summary>
        /// This runs at type initialization, so it needs LENGTH to be initialized first; static
        /// fields initialize in textual order, and LENGTH comes first.
        /// </summary>
        private static readonly string zeroString_ = new SIBUuid12(new byte[LENGTH]).ToString();

        /// <summary>
        /// Constructor creates a new, random 12 byte SIB ID (repeatable)
        /// </summary>
        public SIBUuid12() : base(LENGTH)
        {
        }

        /// <summary>
        /// Constructor to return a SIBUuid12 based on a previously obtained byte array with
        /// a valid 12-byte SIB ID
        ///
        /// @param bytes the byte array to copy into this object.
        /// </summary>
        public SIBUuid12(byte[] bytes) : base(LENGTH, bytes)
        {
        }

        /// <summary>
        /// Constructor to return a SIBUuid12 based on a previously obtained string value of a
        /// valid 12-byte SIB ID
        ///
        /// @param uuidString the string to parse into the 12 characters.
        /// </summary>
        public SIBUuid12(string uuid) : base(LENGTH, uuid)
        {
        }

        /// <summary>
        /// Sibuuid12 zero string.
        /// </summary>
        public static string ZeroString
        {
            get {
                return zeroString_;
            }
        }
    }
}
