/*
 * Keeps the header state of a WMQI message in the WmqiMsgObject jmo_ and exposes it through SIB
 * and JMS message properties, while subclasses supply property storage, correlation id and format.
 * Setters check their input before writing into jmo_: discriminator syntax, priority and
 * time-to-live ranges, and the "ID:" prefix of string ids. Getters derive JMS views from stored
 * fields, such as the destination without its topic prefix, reply-to only when its choice is
 * present, and expiry from timestamp plus time-to-live. The message id is stored as one long and
 * widened into a SIB-length byte array, and the hex string id is built from that array.
 */
using System;
using System.Text;
using System.Diagnostics;


using IBM.XMS;
using IBM;

using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.SIB;
using IBM.XMS.Formats.MFP;
using MFP = IBM.XMS.Formats.MFP;

namespace IBM.XMS.Formats.MFP.WMQI
{
    internal abstract class WmqiNormalMessageImpl : WmqiMessageImpl, IWmqiNormalMessage, IJsApiMessage, IBM.XMS.Formats.MFP.IJsMessage, IBM.XMS.Core.ISIBusMessage, ICommonMessageHeaders
    {
        private const long serialVersionUID = 1L;
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiNormalMessageImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
        protected static readonly NLSHelper nls = tc.NLSHelper;

        /// <summary>
        /// Prefix that ApiMessageId writes before the hex digits and requires again when parsing a
        /// string id.
        /// </summary>
        protected const String ID_STRING = "ID:";
        /// <summary>
        /// UTF-8 without a byte order mark that throws on invalid characters instead of
        /// substituting them, so an unpaired surrogate in a destination or reply-to name raises an
        /// exception rather than being silently replaced.
        /// </summary>
        protected static UTF8Encoding utf8Encoder_ = new UTF8Encoding(false, true);

        public abstract object GetMessageProperty(String name);
        public abstract void SetMessageProperty(String name, object item);
        public abstract void DeleteMessageProperty(String name);

        public abstract object GetUserProperty(String name);
        public abstract void SetUserProperty(String name, object item);
        public abstract bool UserPropertyExists(String name);

        public abstract String CorrelationId { get; set; }
        public abstract String Format { get; set; }

        public abstract override void ClearMessagePayload();

        internal WmqiNormalMessageImpl() : base() { }
        /// <summary>
        /// Builds a new outbound message. It marks the message as produced through the API, stores
        /// 0 as the message id (read back as null) and clears the user id. It then sets the
        /// application section present and its reply type, reply-to, correlation id and tid choices
        /// absent, so on a fresh message JmsReplyTo returns null and Tid returns -1.
        /// </summary>
        internal WmqiNormalMessageImpl(Int32 flag) : base(flag)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "<init>");

            ProducerType = ProducerType.API;
            this.JsMessageType = MessageType.API;
            ApiMessageIdAsBytes = null;
            UserId = null;
            jmo_.SetChoiceField(WmqiMsgObject.JSAPPFIELD, WmqiMsgObject.JSAPPFIELD_PRESENT);
            jmo_.SetChoiceField(WmqiMsgObject.JSAPPREPLYTYPEFIELD, WmqiMsgObject.JSAPPREPLYTYPEFIELD_ABSENT);
            jmo_.SetChoiceField(WmqiMsgObject.JSAPPREPLYTOFIELD, WmqiMsgObject.JSAPPREPLYTOFIELD_ABSENT);
            jmo_.SetChoiceField(WmqiMsgObject.JSAPPCORRELIDFIELD, WmqiMsgObject.JSAPPCORRELIDFIELD_ABSENT);
            jmo_.SetChoiceField(WmqiMsgObject.JSAPPTIDFIELD, WmqiMsgObject.JSAPPTIDFIELD_ABSENT);
        }

        /// <summary>
        /// Wraps a received message object as it is; no field or choice is reset, so ids and
        /// choices come from the inbound data.
        /// </summary>
        internal WmqiNormalMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "<init>, inbound jmo_ ");
        }

        protected override int GuessApproxLength
        {
            // Adds a fixed 100 to the base class's length estimate.
            get { return base.GuessApproxLength + 100; }
        }

        private byte[] FlattenMapObject(object item)
        {
            throw new InvalidOperationException();
        }


        private object RestoreMapObject(byte[] mapItemArray)
        {
            throw new InvalidOperationException();
        }

        public override string Discriminator
        {
            get { return base.Discriminator; }
            // Null is stored without validation. Any other value must pass IsValidDiscriminator,
            // or an ArgumentException carrying the rejected text is thrown. The finally block
            // traces exit on both paths.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Discriminator.set_()");
                try
                {
                    if (value == null || this.IsValidDiscriminator(value))
                    {
                        this.jmo_.SetField(WmqiMsgObject.DISCRIMINATOR, value);
                    }
                    else
                    {
                        throw new ArgumentException(value);
                    }

                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Discriminator.set_()");
                }
            }
        }

        public sealed override int Priority
        {
            get { return base.Priority; }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Priority.set_()");

                try
                {
                    // Accepts only the inclusive range Priority.LOWEST to Priority.HIGHEST and
                    // stores it in jmo_ as a single byte; anything else throws ArgumentException
                    // with the number as its message.
                    if (value >= MFP.Priority.LOWEST && value <= MFP.Priority.HIGHEST)
                    {
                        this.jmo_.SetField(WmqiMsgObject.PRIORITY, (Byte)((int)value));
                    }
                    else
                    {
                        throw new ArgumentException(value.ToString());
                    }

                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Priority.set_()");
                }
            }
        }

        //Interface : ISIBusMessage

        public sealed override Reliability Reliability
        {
            get { return base.Reliability; }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Reliability.set_()");
                try
                {
                    base.Reliability = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Reliability.set_()");
                }
            }
        }

        public sealed override long TimeToLive
        {
            get
            {
                return base.TimeToLive;
            }

            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.set_()");
                if (tc.DebugEnabled) Tr.Debug(tc, "TimeToLive.set_(): value = " + value);
                try
                {
                    // Rejects negative values and anything above the fixed upper bound. Zero is
                    // allowed, and DerivedJmsExpiration treats it as no expiry.
                    if (value >= 0 && value <= 9191815209357175807L)
                    {
                        base.TimeToLive = value;
                    }
                    else
                    {
                        throw new ArgumentException(value.ToString());
                    }

                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.set_()");
                }
            }
        }

        //Interface : JSApiMessage        
        public virtual String ApiMessageId
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ApiMessageId.get_()");
                String returnValue = null;
                byte[] byteArrayMessageId = ApiMessageIdAsBytes;
                // A null byte id, meaning the stored long is 0, yields a null string; otherwise
                // the result is "ID:" followed by the hex of every byte.
                if (byteArrayMessageId != null)
                {
                    StringBuilder hexIdBuffer = new StringBuilder();
                    HexString.BinToHex(byteArrayMessageId, 0, byteArrayMessageId.Length, hexIdBuffer);
                    returnValue = ID_STRING + hexIdBuffer.ToString();
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "ApiMessageId.get_(): Returns: " + returnValue);
                if (tc.EntryEnabled) Tr.Exit(tc, "ApiMessageId.get_()");
                return returnValue;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ApiMessageId.set_()");
                if (tc.DebugEnabled) Tr.Debug(tc, "ApiMessageId.set_(): value = " + value);

                try
                {
                    // Only "ID:"-prefixed strings are accepted, and the hex after the prefix is
                    // parsed into bytes. ApiMessageIdAsBytes keeps only the last eight of those
                    // bytes, so a longer id reads back with its leading bytes as zero.
                    if (value.StartsWith(ID_STRING))
                    {
                        byte[] binaryValue = HexString.HexToBin(value, ID_STRING.Length);
                        ApiMessageIdAsBytes = binaryValue;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }

                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ApiMessageId.set_()");
                }
            }
        }

        public override byte[] ApiMessageIdAsBytes
        {
            get
            {
                // Get Long from JMO
                long longId = jmo_.GetLongField(WmqiMsgObject.JSAPPIDFIELD);
                // Convert long to 8 bytes to return as MessageId
                // If the long is 0, we need to return null
                if (longId == 0)
                    return null;

                // Only the last eight bytes are written, high 32 bits first and then the low 32
                // bits; all earlier bytes stay zero.
                byte[] b = new byte[IBM.XMS.Formats.MFP.Constants.SIB_MESSAGE_ID_BYTE_LENGTH];

                // We need to start from the end, because we have to put the value back from the
                // same position where we took it. When sending messages to old clients after we
                // have read the message from SIB, it overwrites the first 16 bytes, leaving the
                // last 8 bytes white
                ArrayUtil.WriteInt(b, IBM.XMS.Formats.MFP.Constants.SIB_MESSAGE_ID_BYTE_LENGTH - 8, (Int32)((longId >> 32) & 0xFFFFFFFF));
                ArrayUtil.WriteInt(b, IBM.XMS.Formats.MFP.Constants.SIB_MESSAGE_ID_BYTE_LENGTH - 4, (Int32)(longId & 0xFFFFFFFF));

                return b;
            }
            set
            {
                long ltmpguid = 0x00L;
                if (value != null)
                {
                    int low, high;

                    // We need to start from the end because when sending to old clients we overwrite
                    // the first 16 bytes leaving the last 8 bytes white and we want to return the
                    // values to the same place.
                    low = Constants.SIB_MESSAGE_ID_BYTE_LENGTH - 4 + (value.Length - Constants.SIB_MESSAGE_ID_BYTE_LENGTH);
                    high = Constants.SIB_MESSAGE_ID_BYTE_LENGTH - 8 + (value.Length - Constants.SIB_MESSAGE_ID_BYTE_LENGTH);
                    UInt32 uLo = 0;
                    UInt32 uHigh = 0;
                    if (low <= value.Length - 4)
                        uLo = ArrayUtil.ReadUInt(value, low);
                    if (high <= value.Length - 4)
                        uHigh = ArrayUtil.ReadUInt(value, high);
                    // uHigh is widened to 64 bits before the shift so it fills the upper half, and
                    // because uLo is unsigned it cannot sign-extend into those upper bits.
                    ltmpguid = (long)(((ulong)uHigh << 32) | uLo);
                }
                // A null value stores 0, which the getter reports as null.
                jmo_.SetField(WmqiMsgObject.JSAPPIDFIELD, ltmpguid);
            }
        }

        public override IBM.XMS.Util.SIBUuid12 ConnectionUuid
        {
            get { return null; }
            set { }
        }

        // Interface: XMSMessage

        public override String ApiUserId
        {
            get { return UserId; }

            set { UserId = value; }
        }

        public virtual PersistenceType JmsDeliveryMode
        {
            get
            {
                // The PERSISTENCE field is unboxed as bool, so it must hold a boolean; true maps
                // to Persistent and false to NonPersistent.
                if ((bool)jmo_.GetField(WmqiMsgObject.PERSISTENCE))
                {
                    return PersistenceType.Persistent;
                }
                return PersistenceType.NonPersistent;
            }

            set { }
        }

        public virtual byte[] JmsDestination
        {
            get
            {

                String destination = (String)jmo_.GetField(WmqiMsgObject.DISCRIMINATOR);

                // The wmqiDiscriminator can be prefixed with $SYS.TOPIC. So
                // remove the prefix to get the actual topic name.
                if (destination != null && PrefixedTopicFormat)
                {
                    destination = destination.Remove(0, WmqiHdrsImpl.TOPIC_PREFIX.Length);
                }

                // A missing discriminator gives null; otherwise the name is returned as strict
                // UTF-8 bytes.
                if (destination == null) return null;
                else return utf8Encoder_.GetBytes(destination);
            }

            set { }
        }

        public virtual byte[] JmsReplyTo
        {
            get
            {
                // Reply-to is reported only when its choice field is PRESENT. The outbound
                // constructor sets that choice ABSENT, so a new message gives null here.
                if (jmo_.GetChoiceField(WmqiMsgObject.JSAPPREPLYTOFIELD) == WmqiMsgObject.JSAPPREPLYTOFIELD_PRESENT)
                {
                    String srcName = (String)jmo_.GetField(WmqiMsgObject.JSAPPREPLYTO);
                    return utf8Encoder_.GetBytes(srcName);
                }

                return null;
            }

            set { }
        }

        internal long DerivedJmsExpiration
        {
            get
            {
                long derivedExpiration;
                long timeStamp = Timestamp;
                // Expiry is 0, meaning none, when the message has not been timestamped yet or
                // TimeToLive is 0. Otherwise it is timestamp plus time-to-live; for example, 1000
                // + 500 = 1500.
                if (timeStamp == Constants.TIMESTAMP_BEFORE_ACCEPT || TimeToLive == 0)
                {
                    derivedExpiration = 0;
                }
                else
                {
                    derivedExpiration = timeStamp + TimeToLive;
                }
                return derivedExpiration;
            }
        }

        internal string DerivedJmsType
        {
            get
            {
                return (this.Format);
            }
        }

        public int OldTrack
        {
            get
            {
                int oldTrack = -1;
                if (jmo_.GetChoiceField(WmqiMsgObject.JSAPPCORRELIDFIELD) == WmqiMsgObject.JSAPPCORRELIDFIELD_PRESENT)
                {
                    oldTrack = (int)jmo_.GetIntField(WmqiMsgObject.JSTIDFIELD);
                }

                return oldTrack;
            }
            set { jmo_.SetIntField(WmqiMsgObject.JSTIDFIELD, value); }
        }

        public int Tid
        {
            // Return the Tid if it exists, -1 if not.
            get
            {
                int tid = -1;
                // Reports -1 unless the JSAPPTIDFIELD choice is PRESENT. The setter writes only
                // JSAPPTID and leaves that choice as it is.
                if (jmo_.GetChoiceField(WmqiMsgObject.JSAPPTIDFIELD) == WmqiMsgObject.JSAPPTIDFIELD_PRESENT)
                {
                    tid = (int)jmo_.GetIntField(WmqiMsgObject.JSAPPTID);
                }

                return tid;
            }

            // Sets the Tid.
            set
            {
                jmo_.SetIntField(WmqiMsgObject.JSAPPTID, value);
            }
        }



        /// <summary>
        /// Checks discriminator syntax. ':' and '*' are banned anywhere, the name may not start
        /// with '/' or '.', and every '/' must be followed by a character that is neither '/' nor
        /// '.'. An empty string passes. "a/b" and "a.b" pass, while "a/", "a//b" and "a/.b" fail.
        /// </summary>
        private bool IsValidDiscriminator(String s)
        {
            Int32 length;

            // It must not contain ':' not '*'
            if (s.IndexOf(':') != -1 ||
                s.IndexOf('*') != -1)
            {
                return false;
            }

            length = s.Length;

            if (length > 0)
            {
                // We don't allow a leading '/' or '.'
                if (s[0] == '/' || s[0] == '.')
                {
                    return false;
                }
            }

            // Check for '/' or '.' characters at invalid positions
            Int32 pos = s.IndexOf('/');
            // pos++ compares the old index with -1 and then moves pos to the character after the
            // slash, so pos == length means a trailing '/'. For "a/b", pos goes from 1 to 2, s[2]
            // is 'b', and the next IndexOf returns -1, which ends the loop.
            while (pos++ != -1)
            {
                if (pos == length || s[pos] == '/' || s[pos] == '.')
                {
                    return false;
                }

                pos = s.IndexOf('/', pos);
            }

            return true;
        }


        public override void ClearReplyFields()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearReplyFields");
            if (tc.EntryEnabled) Tr.Exit(tc, "ClearReplyFields");
        }
    }
}
