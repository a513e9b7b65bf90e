using System;
using System.Collections;
using System.Diagnostics;
using System.Security;
using System.Text;
using IBM.WMQ;
using IBM.WMQ.PCF;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Match;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    /// <summary>
    /// This class contains some utility methods for the XMS layer, using XMS objects. This class must not start using
    /// v5 objects
    /// </summary>
    internal sealed class WmqV6XMSUtil
    {
        /// <summary> Standard v5 trace </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqV6XMSUtil), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary> Length of 10 minutes, in ticks, in a long </summary>
        internal const long tenMinutesInTicks = 6000000000L;

        /// <summary>
        /// Creates a thread in the v5 layer.
        /// </summary>
        /// <param name="r"> the runnable object to use as the thread contents </param>
        /// <param name="name"> the name of the thread to be created - This can be null, in which case a name is
        /// assigned </param>
        /// <param name="daemon"> true if the thread is to be a daemon thread, false otherwise </param>
        /// <returns> The created thread object </returns>
        public static WmqThread CreateThread(IThreadRunnable r, string name, bool daemon)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateThread()");
            try
            {
                // The daemon flag is not passed on, so every thread is created the same way
                // whatever the caller asks for.
                return new WmqThread(r.Run, name);
               }
            catch (SecurityException se)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateThread()");
                    Tr.Exception(tc, se);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateThread()");
            }
        }

        /// <summary>
        /// Method listMatchingQueues. This is a local handrolled method for what should be in the MQ extensions class.
        /// </summary>
        /// <param name="qm"> </param>
        /// <param name="filter"> </param>
        /// <returns> </returns>
        public static string[] listMatchingQueues(MQQueueManager qm, string filter)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "listMatchingQueues(qm, filter)");
            try
            {
                // Opening the model queue creates a dynamic reply queue with a name starting
                // JMS.UTILS.TEMP., opened exclusively so only this call reads the command server's
                // reply.
                MQQueue replyQ = qm.AccessQueue("SYSTEM.DEFAULT.MODEL.QUEUE", MQC.MQOO_INPUT_EXCLUSIVE | MQC.MQOO_FAIL_IF_QUIESCING, null, "JMS.UTILS.TEMP.*", null);
                var result = listMatchingQueues(qm, replyQ, filter);
                // Delete-purge on close removes the temporary queue and any late reply in it; if
                // the inner call throws instead of returning null, this is skipped and the queue
                // is left behind.
                replyQ.CloseOptions = MQC.MQCO_DELETE_PURGE;
                replyQ.Close();
                return result;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "listMatchingQueues(qm, filter) : Exception caught. Returning null.");
                    Tr.Exception(tc, e);
                }
                // Every failure, including failure to create the reply queue, is reported to the
                // caller only as null.
                return null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "listMatchingQueues(qm, filter)");
            }
        }

        /// <summary>
        /// Method listMatchingQueues.This is a local handrolled method for what should be in the MQ extensions class.
        /// </summary>
        /// <param name="qm"> </param>
        /// <param name="replyQ"> </param>
        /// <param name="filter"> </param>
        /// <returns> </returns>
        public static string[] listMatchingQueues(MQQueueManager qm, MQQueue replyQ, string filter)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "listMatchingQueues(qm, replyQ, filter)");
            string[] result = null;
            try
            {
                MQQueue commandQ = qm.AccessQueue("SYSTEM.ADMIN.COMMAND.QUEUE", MQC.MQOO_OUTPUT | MQC.MQOO_FAIL_IF_QUIESCING);
                PCFMessage pcf = new PCFMessage(MQC.MQCMD_INQUIRE_Q_NAMES);
                // The filter is passed as the queue name parameter, so it can hold a generic name
                // such as a prefix followed by an asterisk.
                pcf.AddParameter(MQC.MQCA_Q_NAME, filter);
                pcf.AddParameter(MQC.MQIA_Q_TYPE, MQC.MQQT_LOCAL);
                MQMessage pcfMess = new MQMessage();
                pcfMess.ReplyToQueueName = replyQ.Name;
                // Expiry is in tenths of a second, so 5000 lets an unread request live for 500
                // seconds.
                pcfMess.Expiry = 5000;
                pcf.Write(pcfMess);
                commandQ.Put(pcfMess, new MQPutMessageOptions());
                commandQ.Close();
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "listMatchingQueues(qm, replyQ, filter) : Message put to commandQueue");

                MQGetMessageOptions gmo = new MQGetMessageOptions();
                gmo.Options = MQC.MQGMO_WAIT | MQC.MQGMO_FAIL_IF_QUIESCING;
                // The wait is in milliseconds, so the reply must arrive within 5 seconds or Get
                // throws and null is returned.
                gmo.WaitInterval = 5000;
                // The command server copies the request message id into the reply correlation id,
                // so matching on it picks this reply and not an older one on the same queue.
                pcfMess.CorrelationId = pcfMess.MessageId;
                // The message id must be cleared, otherwise Get would also require the reply to
                // carry the request's message id and would never match.
                pcfMess.MessageId = MQC.MQMI_NONE;
                replyQ.Get(pcfMess, gmo);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "listMatchingQueues(qm, replyQ, filter) : Message read from replyQ");

                if (pcfMess != null)
                {
                    PCFMessage pcfResp = new PCFMessage(pcfMess);
                    // Only a reply with exactly one parameter is read; any other reply leaves the
                    // result null.
                    if (pcfResp.GetParameterCount() == 1)
                    {
                        result = pcfResp.GetStringListParameterValue(MQC.MQCACF_Q_NAMES);
                    }
                }
                return result;
            }
            catch (MQException mqe)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "listMatchingQueues(qm, replyQ, filter) : MQException caught. Returning null.");
                    Tr.Exception(tc, mqe);
                }
                return null;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "listMatchingQueues(qm, replyQ, filter) : Exception caught. Returning null.");
                    Tr.Exception(tc, e);
                }
                return null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "listMatchingQueues(qm, replyQ, filter)");
            }
        }

        /// <summary>
        /// Pads (or truncates) the given string to the given length using spaces. If the string is null it is set to
        /// the empty string.
        /// </summary>
        /// <param name="str"> The string to pad </param>
        /// <param name="len"> The required length </param>
        /// <returns> The padded string </returns>
        internal static string PadString(string str, int len)
        {
            // Zero or negative lengths return the input unchanged, so a null string stays null in
            // that case.
            if (len > 0)
            {
                if (str == null)
                    str = "";
                int strLen = str.Length;
                if (strLen > len)
                {
                    str = str.Substring(0, len);
                }
                else if (strLen < len)
                {
                    // Padding is appended in chunks of at most 48 spaces; for example a 5
                    // character string padded to 100 gains 48, 47 and then nothing more.
                    for (int left = len - strLen; left > 0; left = len - str.Length)
                        str += BLANK48.Substring(0, (left < 48 ? left : 48));
                }
            }
            return str;
        }

        // 48 spaces, for padding
        private const string BLANK48 = "                                                ";

        /// <summary>
        /// This method converts a string holding hex data, formatted as ('xx')*, into an array of bytes.
        /// </summary>
        /// <param name="hex"> The hex data string </param>
        /// <returns> The byte array </returns>
        internal static byte[] hexToBytes(string hex)
        {
            int len;
            byte[] res = null;

            if (hex != null)
            {
                len = hex.Length;
                // An odd length cannot be split into two character pairs, so it is rejected before
                // any byte is built.
                if (len % 2 != 0)
                    throw XMSErrUtils.NewException(typeof(IllegalStateException), "MSG_CANNOT_BE_READ_CWSMQ0125",
                        new object[0], null, null, null, null);
                len = len / 2;
                res = new byte[len];
                int pos = 0;
                for (int i = 0; i < len; i++)
                {
                    String substr = hex.Substring(pos, 2);
                    // A pair that is not valid hex makes Convert.ToByte throw its own
                    // FormatException, not the exception used for odd lengths.
                    res[i] = Convert.ToByte(substr, 16);
                    pos += 2;
                }
            }
            return res;
        }

        /// <summary>
        /// This method converts a byte array into a string holding hex data, formatted as ('xx')*.
        /// </summary>
        /// <param name="id"> The byte array </param>
        /// <returns> The hex data string </returns>
        internal static string BytesToHex(byte[] id)
        {
            if (id == null)
                return null;

            int len = id.Length;
            StringBuilder idStr = new StringBuilder();

            for (int i = 0; i < len; i++)
            {
                int onebyte = id[i];
                // A byte is never negative in C#, so this adjustment never runs; values are
                // already 0 to 255.
                if (onebyte < 0)
                    onebyte = onebyte + 256;
                // Values below 16 give one hex digit, so a leading zero keeps every byte at
                // exactly two characters, for example 10 becomes 0A.
                if (onebyte < 16)
                {
                    idStr.Append('0');
                }
                idStr.Append(Convert.ToString(onebyte, 16).ToUpper());
            }

            return idStr.ToString();
        }

        /// <summary>
        /// Converts a hex string in binary
        /// </summary>
        /// <param name="hex"> The hex string </param>
        /// <param name="start"> offset of first character in the hex string </param>
        /// <returns> The corresponding binary array </returns>
        /// <exception cref="XMSException"> </exception>
        internal static byte[] HexToBin(string hex, int start)
        {
            // A start past the end gives a negative length, which is reported with the same error
            // as an odd length.
            int idLen = hex.Length - start;
            if (idLen == 0)
                return new byte[0];

            if (idLen < 0 || idLen % 2 != 0)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_HEX_STRING_CWSMQ0250", new object[] { hex },
                    null, null, tc, null);
            }

            idLen = idLen / 2;
            byte[] idbin = new byte[idLen];
            try
            {
                for (int i = 0; i < idLen; i++)
                {
                    String substr = hex.Substring((2 * i) + start, 2);
                    idbin[i] = Convert.ToByte(substr, 16);
                }
            }
            catch (Exception)
            {
                // Any conversion failure, including a non-hex pair, is reported as one invalid
                // conversion error carrying the whole string.
                throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_HEX_CONVERT_CWSMQ0251", new object[] { hex },
                    null, null, tc, null);
            }
            return idbin;
        }

        /// <summary>
        /// Inserts a string into a byte array
        /// </summary>
        /// <param name="src"> The string to insert </param>
        /// <param name="dstLen"> The structure currently extends to (used to decide how much padding to use) </param>
        /// <param name="dst"> The destination byte array </param>
        /// <param name="offset"> The offset to write the string at </param>
        /// <param name="ccsid"> The ccsid to use for the conversion </param>
        /// <param name="enc"> The encoding to use for the conversion (irrelevant as all v6 conversions are the same
        /// encoding) </param>
        internal static void InsertStrIntoByteArray(string src, int dstLen, byte[] dst, long offset, int ccsid, int enc)
        {
            try
            {
                // - default is UTF-8 - but surely we need to keep the user ID in its original CCSID if possible ? Do we
                // have a way to convert *TO* a CCSID as well as from it ? Is there some data conversion issue here ?
                Encoding e = WmqCcsid.GetDotnetEncoding(ccsid);

                // A CCSID with no matching .NET encoding falls back to UTF-8.
                if(e == null)
                {
                    e = Encoding.UTF8;
                }

                int srcLen = 0;
                if (src != null)
                {
                    byte[] b = e.GetBytes(src);
                    // The encoded bytes are copied in full, so a string longer than dstLen
                    // overruns the field, and one longer than the array throws.
                    Array.Copy(b, 0, dst, offset, b.Length);
                    srcLen = b.Length;
                }
                else
                {
                    srcLen = 0;
                }

                // Padding fills from the end of the encoded bytes up to dstLen with the first byte
                // of a space in the chosen encoding.
                if (dstLen > srcLen)
                {
                    // Pad out as required
                    byte[] padding = e.GetBytes(" ");
                    for (int i = srcLen; i < dstLen; i++)
                        dst[offset + i] = padding[0];
                }
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "InsertStrIntoByteArray: Exception caught:" + e);
                    Tr.Exception(tc, e);
                }
                throw;
            }
        }

        /// <summary>
        /// Insert an integer into a byte array
        /// </summary>
        /// <param name="i"> The integer </param>
        /// <param name="array"> The destination byte array </param>
        /// <param name="off"> The offset to write the integer at </param>
        /// <param name="encoding"> The encoding to use </param>
        internal static void InsertIntIntoByteArray(int i, byte[] array, int off, int encoding)
        {
            // Only the low four bits of the encoding choose the byte order; values 0 and 1 give
            // big endian, 2 gives little endian.
            switch (encoding & 0x0F)
            {
                case 0x00:
                case 0x01:
                {
                    // Big endian
                    array[off] = (byte) ((SupportClass.URShift(i, 24)) & 0xff);
                    array[off + 1] = (byte) ((SupportClass.URShift(i, 16)) & 0xff);
                    array[off + 2] = (byte) ((SupportClass.URShift(i, 8)) & 0xff);
                    array[off + 3] = (byte) ((SupportClass.URShift(i, 0)) & 0xff);
                    break;
                }
                // Any other low nibble matches no case, so the array is left unchanged without
                // error.
                case 0x02:
                {
                    // Little endian
                    array[off + 3] = (byte) ((SupportClass.URShift(i, 24)) & 0xff);
                    array[off + 2] = (byte) ((SupportClass.URShift(i, 16)) & 0xff);
                    array[off + 1] = (byte) ((SupportClass.URShift(i, 8)) & 0xff);
                    array[off + 0] = (byte) ((SupportClass.URShift(i, 0)) & 0xff);
                    break;
                }
            }
        }

        /// <summary>
        /// Class Tokenizer. Note this class does not currently implement the full capability of the v5 version.
        /// </summary>
        internal sealed class Tokenizer : IEnumerator
        {
            private readonly static TraceComponent tc = Tr.Register(typeof(Tokenizer), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

            private long currentPos = 0;
            private String delimiters = " \t\n\r\f";
            private bool includeDelims = false;
            private char[] chars;

            public Tokenizer(String source)
            {
                chars = source.ToCharArray();
            }

            public Tokenizer(String source, String delimiters) : this(source)
            {
                this.delimiters = delimiters;
            }

            public Tokenizer(String source, String delimiters, bool includeDelims) : this(source, delimiters)
            {
                this.includeDelims = includeDelims;
            }

            public string NextToken()
            {
                return NextToken(delimiters);
            }

            public string NextToken(string delimiters)
            {
                // The delimiters passed here replace the stored set, so later calls without
                // arguments keep using them.
                this.delimiters = delimiters;
                if (currentPos == chars.Length)
                    throw new ArgumentOutOfRangeException();
                // With includeDelims set, a delimiter at the current position is returned on its
                // own as a one character token.
                if (0 <= Array.IndexOf(delimiters.ToCharArray(), chars[currentPos]) && includeDelims)
                {
                    return chars[currentPos++].ToString();
                }
                else
                    return NextToken(delimiters.ToCharArray());
            }

            private String NextToken(char[] delimiters)
            {
                String str = "";
                long oldPos = currentPos;

                // Leading delimiters are skipped; if only delimiters remain, the position is
                // restored and the exception marks that no token is left.
                while (0 <= Array.IndexOf(delimiters, chars[currentPos]))
                {
                    currentPos++;
                    if (currentPos == chars.Length)
                    {
                        currentPos = oldPos;
                        throw new ArgumentOutOfRangeException();
                    }
                }

                // The token runs until the next delimiter or the end of the input; the delimiter
                // that stops it is not consumed.
                while (0 > Array.IndexOf(delimiters, chars[currentPos]))
                {
                    str += chars[currentPos].ToString();
                    currentPos++;
                    if (currentPos == chars.Length)
                    {
                        break;
                    }
                }
                return str;
            }

            public bool HasMoreTokens()
            {
                // Detecting a further token means reading it, so the position is always put back
                // afterwards.
                long oldPos = currentPos;
                try
                {
                    NextToken();
                }
                catch (ArgumentOutOfRangeException)
                {
                    return false;
                }
                finally
                {
                    currentPos = oldPos;
                }
                return true;
            }

            public int Count
            {
                get
                {
                    // Counting reads tokens until the end is reached and then restores the
                    // position, so it does not consume anything.
                    long oldPos = currentPos;
                    int nTokens = 0;

                    try
                    {
                        while (true)
                        {
                            NextToken();
                            nTokens++;
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        currentPos = oldPos;
                        return nTokens;
                    }
                }
            }

            public Object Current
            {
                get
                {
                    // Reading Current advances the tokenizer each time, unlike a normal
                    // enumerator, so it should be read once per MoveNext.
                    return NextToken();
                }
            }

            public bool MoveNext()
            {
                return HasMoreTokens();
            }

            /// <summary>
            /// Reset does nothing, so the tokenizer cannot be rewound.
            /// </summary>
            public void Reset()
            {
            }
        }

        /// <summary>
        /// This method converts an id (a byte array) to the JMSMessageID format
        /// </summary>
        /// <param name="id"> The id </param>
        /// <returns> The JMSMessageID format string </returns>
        internal static String IdToString(byte[] id)
        {
            if (id == null)
                return null;

            char[] chars = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
            int len = id.Length;
            // Three characters for the ID: prefix plus two hex digits per byte; a 24 byte id gives
            // 51 characters.
            char[] charBuf = new char[3 + (2 * len)];

            // prefix ID: - good enough for this version, since we are creating these ids
			charBuf[0] = 'I';
			charBuf[1] = 'D';
			charBuf[2] = ':';
		
			int sum = 0;
			for( int i = 0; i<len; i++)
			{
				int b = id[i];
				if( b < 0 ) b+= 256;
				sum += b;

                // Lowercase digits are used here, unlike BytesToHex, which writes uppercase.
                charBuf[2 * i + 3] = chars[(b / 16)];
                charBuf[2 * i + 4] = chars[(b % 16)];
            }

            // If sum of id is zero, there is no valid id: return null
            if (sum == 0)
                return null;

            return new String(charBuf);
        }

        /// <summary>
        /// This method compares two strings
        /// </summary>
        /// <param name="a"> A string or null </param>
        /// <param name="b"> A string or null </param>
        /// <returns> true if both strings are non-null and equal, false otherwise </returns>
        internal static bool TwoStringsEqual(String a, String b)
        {
            try
            {
                if (a == null || b == null)
                    return false;
                // With both strings non-null, Equals does an ordinal, case-sensitive comparison.
                return a.Equals(b);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
