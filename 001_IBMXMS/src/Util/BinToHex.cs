namespace IBM.XMS.Util
{
    using System;

    /// <summary>
    /// Utility class is used to convert bytes to Hex
    /// </summary>
    public sealed class BinToHex
    {
        private BinToHex()
        { }

        private static readonly char[] BIN2HEX = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

        /// <summary>
        /// Converts a byte array to hex
        /// </summary>
        /// <param name="bin">byte array to convert</param>
        /// <param name="start">Start position</param>
        /// <param name="length">length to convert</param>
        /// <param name="hex">StringBuilder to which converted bytes are appended</param>
        public static int Convert(byte[] bin, int start, int length, System.Text.StringBuilder hex)
        {
            int sum = 0;
            for (int k = start, lim = start + length; k < lim; ++k)
            {
                byte temp = bin[k];
                sum += temp;
                hex.Append(BIN2HEX[temp / 16]);
                hex.Append(BIN2HEX[temp % 16]);
            }
            return sum;
        }
    }
}
