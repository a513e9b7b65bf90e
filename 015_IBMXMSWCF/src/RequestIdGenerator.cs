using System;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// Builds 24-byte ids: a 16-byte per-instance GUID root followed by an 8-byte request counter.
    /// </summary>
    public class RequestIdGenerator
    {
        static readonly TraceHelper trace_ = new TraceHelper(typeof(RequestIdGenerator));

        public RequestIdGenerator()
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>RequestIdGenerator()");

            // Build and cache a 16 byte array that is a root for
            // all future ids.
            root_ = Guid.NewGuid().ToByteArray();

            // Write FFST if not 16 bytes long.
            if (root_ == null || root_.Length != 16) FFDCHelper.WriteFFST("<init>RequestIdGenerator", "WCF002002", this, new object[] { root_ });

            // Remember it a hex version as well.
            rootStr_ = Bin2Hex(root_);

            if (trace_.EntryEnabled) trace_.Exit("<init>RequestIdGenerator()");
        }

        // Length of the "ID:" preamble, i.e. the offset of the first hex digit
        const int offsetForRoot = 0x3;

        // The total string length needed for the 16 byte 'root',
        // and the 8 byte 'request' portion.
        // This is comprised of a 3 character preamble ("ID:"),
        // plus 2 characters for each byte being expressed
        // as a hex value.
        const int Hex2BinRawIdStrLen = offsetForRoot + ((16 + 8) * 2);

        // 16-byte Root as a String
        public String Root => rootStr_;


        public byte[] GetNewId()
        {
            if (trace_.EntryEnabled) trace_.Entry("GetNewId()");

            ulong request;

            // Request is incremented in a thread safe manner.
            lock (this)
            {
                // Post-increment, so the first id carries counter 0; the ulong wraps after 2^64
                // ids.
                request = request_++;
            }

            byte[] retVal = new byte[24];
            root_.CopyTo(retVal, 0);
            // BitConverter uses machine byte order, little-endian on the usual platforms, so
            // counter 1 becomes 01 00 00 00 00 00 00 00.
            BitConverter.GetBytes(request).CopyTo(retVal, 16);

            if (trace_.EntryEnabled) trace_.Exit("GetNewId()", retVal);
            return retVal;
        }


        public String GetNewIdAsString()
        {
            return Bin2Hex(GetNewId());
        }

        // 2-hex digits per byte

        public static String Bin2Hex(byte[] id)
        {
            String retVal = null;

            if (id != null)
            {
                byte tmp;
                char[] chars = new char[id.Length * 2];

                // For each byte convert to hex

                for (int i = 0; i < id.Length; ++i)
                {
                    // top 4 bits
                    tmp = (byte)(id[i] >> 4);
                    // Lower-case hex; for example byte 0xA3 becomes "a3".
                    chars[i * 2] = (char)((tmp > 9) ? ('a' + (tmp - 10)) : ('0' + tmp));

                    // bottom 4 bits
                    tmp = (byte)(id[i] & 15);
                    chars[i * 2 + 1] = (char)((tmp > 9) ? ('a' + (tmp - 10)) : ('0' + tmp));
                }
                retVal = "ID:" + new String(chars);

            }

            return retVal;
        }

        // 2-hex digits per byte

        public static byte[] Hex2Bin(String hex)
        {
            // Null or empty input gives 24 zero bytes instead of an error.
            if (hex == null || hex.Length == 0) return new byte[24];

            // The string is expected to be "ID:" followed by 48 hex digits:
            // 32 for the 16-byte root and 16 for the 8-byte request number.
            if (Hex2BinRawIdStrLen != hex.Length || hex.Substring(0, 3) != "ID:")
            {
                Exception e = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "BAD_MSGID_WCFCH0319", new object[] { hex }, trace_, null);
                if (trace_.EntryEnabled) trace_.throwBlock("Hex2Bin(String)", e, 1);
                throw e;
            }

            // (51 - 3) / 2 = 24 bytes.
            int bytesLength = (hex.Length - offsetForRoot) / 2;
            byte[] bytes = new byte[bytesLength];
            try
            {
                for (int i = 0; i < bytesLength; i++)
                {
                    String tmp = hex.Substring((2 * i) + offsetForRoot, 2);
                    // Non-hex digits throw here and are rethrown as a CommunicationException.
                    bytes[i] = Convert.ToByte(tmp, 16);
                }
            }
            catch (Exception caughtException)
            {
                Exception e = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "BAD_MSGID_WCFCH0319", new object[] { hex }, trace_, null, caughtException);
                if (trace_.EntryEnabled) trace_.throwBlock("Hex2Bin(String)", e, 2);
                throw e;
            }

            return bytes;
        }

        // 16-byte root
        private byte[] root_;  // read only.
        private String rootStr_;
        private ulong request_;
    }
}
