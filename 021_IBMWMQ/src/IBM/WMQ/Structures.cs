/*
 * Defines the managed forms of the MQI structures that callers fill and MQI calls read:
 * descriptors, option blocks, channel and security definitions, and a dead-letter header.
 * Constructors set the defaults a fresh structure carries, such as blank-padded character fields
 * and zeroed identifiers in the message descriptor. Several classes keep a private plain struct
 * image whose getter copies selected properties into it on each read, so an image reflects the
 * properties only as they stood when it was fetched. MQMessageDescriptor and MQDLH turn themselves
 * into byte layouts through shared PutInt, PutBytes and PutText helpers, and
 * MQMessageDescriptor.ReadStruct parses its layout back in the same field order.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using IBM.WMQ.Nmqi;

namespace IBM.WMQ
{
    /// <summary>A variable-length string of a structure (MQOD/MQSD object string, selection string, ...).</summary>
    public class MQCHARV
    {
        public string VSString { get; set; }
        public int VSCCSID { get; set; }
        public int VSBufSize { get; set; }
    }

    /// <summary>Message descriptor (MQMD): the character fields are blank-padded byte arrays.</summary>
    public class MQMessageDescriptor
    {
        /// <summary>
        /// Holds only version, CCSID and encoding; the StructMQMD getter refreshes them from the
        /// properties before returning a copy.
        /// </summary>
        private structMQMD structMQMD;

        public MQMessageDescriptor()
        {
            // Version 2 is the default, so GetLength gives 364 and WriteStruct includes the group
            // fields.
            Version = MQC.MQMD_VERSION_2;
            Report = MQC.MQRO_NONE;
            MsgType = MQC.MQMT_DATAGRAM;
            Expiry = MQC.MQEI_UNLIMITED;
            Feedback = MQC.MQFB_NONE;
            Encoding = MQC.MQENC_NATIVE;
            CodedCharacterSetId = MQC.MQCCSI_Q_MGR;
            // Character fields start as spaces, while identifiers and the accounting token start
            // as zero bytes.
            Format = Blank(MQC.MQ_FORMAT_LENGTH);
            Priority = MQC.MQPRI_PRIORITY_AS_Q_DEF;
            Persistence = MQC.MQPER_PERSISTENCE_AS_Q_DEF;
            MsgId = new byte[MQC.MQ_MSG_ID_LENGTH];
            CorrelId = new byte[MQC.MQ_CORREL_ID_LENGTH];
            ReplyToQueue = Blank(MQC.MQ_Q_NAME_LENGTH);
            ReplyToQueueMgr = Blank(MQC.MQ_Q_MGR_NAME_LENGTH);
            UserID = Blank(MQC.MQ_USER_ID_LENGTH);
            AccountingToken = new byte[MQC.MQ_ACCOUNTING_TOKEN_LENGTH];
            ApplIdentityData = Blank(MQC.MQ_APPL_IDENTITY_DATA_LENGTH);
            PutApplName = Blank(MQC.MQ_PUT_APPL_NAME_LENGTH);
            PutDate = Blank(MQC.MQ_PUT_DATE_LENGTH);
            PutTime = Blank(MQC.MQ_PUT_TIME_LENGTH);
            ApplOriginData = Blank(MQC.MQ_APPL_ORIGIN_DATA_LENGTH);
            GroupID = new byte[MQC.MQ_GROUP_ID_LENGTH];
            MsgSequenceNumber = 1;
            // OriginalLength starts at -1 and MsgSequenceNumber at 1; every other numeric field
            // not set here starts at 0.
            OriginalLength = -1;
        }

        /// <summary>
        /// For example, Blank(4) is four space bytes. MQChannelDefinition uses this helper too.
        /// </summary>
        internal static byte[] Blank(int length)
        {
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++) b[i] = (byte)' ';
            return b;
        }

        public int Version { get; set; }
        public int Report { get; set; }
        public int MsgType { get; set; }
        public int Expiry { get; set; }
        public int Feedback { get; set; }
        public int Encoding { get; set; }
        public int CodedCharacterSetId { get; set; }
        /// <summary>
        /// Another name for CodedCharacterSetId, sharing the same storage.
        /// </summary>
        public int Ccsid { get { return CodedCharacterSetId; } set { CodedCharacterSetId = value; } }
        public byte[] Format { get; set; }
        public int Priority { get; set; }
        public int Persistence { get; set; }
        public byte[] MsgId { get; set; }
        public byte[] CorrelId { get; set; }
        public int BackoutCount { get; set; }
        public byte[] ReplyToQueue { get; set; }
        public byte[] ReplyToQueueMgr { get; set; }
        public byte[] UserID { get; set; }
        public byte[] AccountingToken { get; set; }
        public byte[] ApplIdentityData { get; set; }
        public int PutApplType { get; set; }
        public byte[] PutApplName { get; set; }
        public byte[] PutDate { get; set; }
        public byte[] PutTime { get; set; }
        public byte[] ApplOriginData { get; set; }
        public byte[] GroupID { get; set; }
        public int MsgSequenceNumber { get; set; }
        public int Offset { get; set; }
        public int MsgFlags { get; set; }
        public int OriginalLength { get; set; }

        public structMQMD StructMQMD
        {
            get
            {
                // The getter writes the current properties into the image and returns a struct
                // copy; edits to that copy only take effect if it is assigned back through the
                // setter.
                structMQMD.Version = Version;
                structMQMD.CodedCharacterSetId = CodedCharacterSetId;
                structMQMD.Encoding = Encoding;
                return structMQMD;
            }
            set
            {
                // The setter keeps the whole image and copies its three fields out into the
                // properties.
                structMQMD = value;
                Version = value.Version;
                CodedCharacterSetId = value.CodedCharacterSetId;
                Encoding = value.Encoding;
            }
        }

        /// <summary>
        /// The copy is shallow: the byte arrays are shared, so changing bytes inside the clone's
        /// MsgId changes the original's too.
        /// </summary>
        internal object Clone() { return MemberwiseClone(); }

        /// <summary>The length of the descriptor as WriteStruct writes it.</summary>
        public int GetLength()
        {
            // The version 1 fields total 324 bytes (4 struc id, 7 ints, then the text and id
            // fields); version 2 adds 24 for GroupID and 16 for four ints, giving 364.
            return Version >= MQC.MQMD_VERSION_2 ? 364 : 324;
        }

        /// <summary>Writes the descriptor's fields in order (integers in native order, text fields padded).</summary>
        public int WriteStruct(byte[] buffer, int offset)
        {
            // The buffer needs GetLength bytes free from offset. The return value is the count
            // written, which equals GetLength.
            int p = offset;
            p = PutText(buffer, p, "MD  ", 4); p = PutInt(buffer, p, Version); p = PutInt(buffer, p, Report); p = PutInt(buffer, p, MsgType);
            p = PutInt(buffer, p, Expiry); p = PutInt(buffer, p, Feedback); p = PutInt(buffer, p, Encoding); p = PutInt(buffer, p, CodedCharacterSetId);
            // PutBytes pads with zeros, not blanks: a 3-byte Format is written as those 3 bytes
            // and 5 zero bytes, and longer arrays are cut to the field width.
            p = PutBytes(buffer, p, Format, 8); p = PutInt(buffer, p, Priority); p = PutInt(buffer, p, Persistence);
            p = PutBytes(buffer, p, MsgId, 24); p = PutBytes(buffer, p, CorrelId, 24); p = PutInt(buffer, p, BackoutCount);
            p = PutBytes(buffer, p, ReplyToQueue, 48); p = PutBytes(buffer, p, ReplyToQueueMgr, 48); p = PutBytes(buffer, p, UserID, 12);
            p = PutBytes(buffer, p, AccountingToken, 32); p = PutBytes(buffer, p, ApplIdentityData, 32); p = PutInt(buffer, p, PutApplType);
            p = PutBytes(buffer, p, PutApplName, 28); p = PutBytes(buffer, p, PutDate, 8); p = PutBytes(buffer, p, PutTime, 8);
            p = PutBytes(buffer, p, ApplOriginData, 4);
            // The group fields depend on the Version property, so a version 1 descriptor writes
            // just 324 bytes.
            if (Version >= MQC.MQMD_VERSION_2)
            {
                p = PutBytes(buffer, p, GroupID, 24); p = PutInt(buffer, p, MsgSequenceNumber); p = PutInt(buffer, p, Offset);
                p = PutInt(buffer, p, MsgFlags); p = PutInt(buffer, p, OriginalLength);
            }
            return p - offset;
        }

        /// <summary>Reads the fields that WriteStruct wrote, in the same order.</summary>
        public int ReadStruct(byte[] buffer, int offset)
        {
            // Skips the 4-byte struc id without checking it.
            int p = offset + 4;
            // Version is read first so the version 2 test below uses the incoming value, not the
            // previous one.
            Version = GetInt(buffer, ref p); Report = GetInt(buffer, ref p); MsgType = GetInt(buffer, ref p);
            Expiry = GetInt(buffer, ref p); Feedback = GetInt(buffer, ref p); Encoding = GetInt(buffer, ref p); CodedCharacterSetId = GetInt(buffer, ref p);
            Format = GetBytes(buffer, ref p, 8); Priority = GetInt(buffer, ref p); Persistence = GetInt(buffer, ref p);
            MsgId = GetBytes(buffer, ref p, 24); CorrelId = GetBytes(buffer, ref p, 24); BackoutCount = GetInt(buffer, ref p);
            ReplyToQueue = GetBytes(buffer, ref p, 48); ReplyToQueueMgr = GetBytes(buffer, ref p, 48); UserID = GetBytes(buffer, ref p, 12);
            AccountingToken = GetBytes(buffer, ref p, 32); ApplIdentityData = GetBytes(buffer, ref p, 32); PutApplType = GetInt(buffer, ref p);
            PutApplName = GetBytes(buffer, ref p, 28); PutDate = GetBytes(buffer, ref p, 8); PutTime = GetBytes(buffer, ref p, 8);
            ApplOriginData = GetBytes(buffer, ref p, 4);
            if (Version >= MQC.MQMD_VERSION_2)
            {
                GroupID = GetBytes(buffer, ref p, 24); MsgSequenceNumber = GetInt(buffer, ref p); Offset = GetInt(buffer, ref p);
                MsgFlags = GetInt(buffer, ref p); OriginalLength = GetInt(buffer, ref p);
            }
            // Returns the bytes consumed, 324 or 364 depending on the version just read.
            return p - offset;
        }

        /// <summary>
        /// Advances the cursor, then reads the four bytes just passed. BitConverter uses the
        /// machine's byte order, which matches PutInt.
        /// </summary>
        private static int GetInt(byte[] b, ref int p)
        {
            p += 4;
            return BitConverter.ToInt32(b, p - 4);
        }

        /// <summary>
        /// Copies into a new array, so a field read here does not alias the buffer.
        /// </summary>
        private static byte[] GetBytes(byte[] b, ref int p, int len)
        {
            byte[] v = new byte[len];
            Array.Copy(b, p, v, 0, len);
            p += len;
            return v;
        }

        internal static int PutInt(byte[] b, int p, int v)
        {
            BitConverter.GetBytes(v).CopyTo(b, p);
            return p + 4;
        }

        internal static int PutBytes(byte[] b, int p, byte[] v, int len)
        {
            // A null or short source is padded with zeros, and a longer one is truncated to len.
            for (int i = 0; i < len; i++) b[p + i] = (v != null && i < v.Length) ? v[i] : (byte)0;
            return p + len;
        }

        internal static int PutText(byte[] b, int p, string s, int len)
        {
            // Keeps the low 8 bits of each char and pads with spaces: "AB" at length 4 becomes
            // 'A', 'B', ' ', ' '. Null writes all spaces.
            for (int i = 0; i < len; i++) b[p + i] = (byte)(s != null && i < s.Length ? s[i] : ' ');
            return p + len;
        }
    }

    /// <summary>Object descriptor (MQOD).</summary>
    public class MQObjectDescriptor
    {
        public MQObjectDescriptor()
        {
            // Version 1 and object type queue are the defaults, and the dynamic-name pattern
            // starts as "AMQ.*".
            Version = MQC.MQOD_VERSION_1;
            ObjectType = MQC.MQOT_Q;
            DynamicQName = "AMQ.*";
            // The three variable-length strings start as empty objects, never null.
            ObjectString = new MQCHARV();
            SelectionString = new MQCHARV();
            ResObjectString = new MQCHARV();
        }

        public int Version { get; set; }
        public int ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string ObjectQMgrName { get; set; }
        public string DynamicQName { get; set; }
        public string AlternateUserId { get; set; }
        public string ResolvedQName { get; set; }
        public string ResolvedQMgrName { get; set; }
        public MQCHARV ObjectString { get; set; }
        public MQCHARV SelectionString { get; set; }
        public MQCHARV ResObjectString { get; set; }
    }

    /// <summary>Get message options (MQGMO), also the options object of MQQueue.Get.</summary>
    public class MQGetMessageOptions
    {
        public MQGetMessageOptions()
        {
            Version = MQC.MQGMO_VERSION_1;
            // Defaults to no wait, a zero wait interval and matching on both message id and
            // correlation id; MsgToken is zero bytes.
            Options = MQC.MQGMO_NO_WAIT;
            WaitInterval = 0;
            MatchOptions = MQC.MQMO_MATCH_MSG_ID | MQC.MQMO_MATCH_CORREL_ID;
            MsgToken = new byte[MQC.MQ_MSG_TOKEN_LENGTH];
        }

        public int Version { get; set; }
        public int Options { get; set; }
        public int WaitInterval { get; set; }
        public int MatchOptions { get; set; }
        public byte[] MsgToken { get; set; }
        public string ResolvedQueueName { get; set; }
        public int ReturnedLength { get; set; }
    }

    /// <summary>Put message options (MQPMO), also the options object of MQQueue.Put.</summary>
    public class MQPutMessageOptions
    {
        public MQPutMessageOptions()
        {
            Version = MQC.MQPMO_VERSION_1;
            // Version 1 and no options; Context starts at 0 and ContextReference stays null.
            Options = MQC.MQPMO_NONE;
        }

        public int Version { get; set; }
        public int Options { get; set; }
        public int Context { get; set; }
        public MQQueue ContextReference { get; set; }
        public string ResolvedQueueName { get; set; }
        public string ResolvedQueueManagerName { get; set; }
    }

    /// <summary>Subscription descriptor (MQSD).</summary>
    public class MQSubscriptionDescriptor
    {
        public MQSubscriptionDescriptor()
        {
            // Version and Options are left at 0; only the four variable-length strings get
            // objects.
            ObjectString = new MQCHARV();
            SubName = new MQCHARV();
            SelectionString = new MQCHARV();
            ResObjectString = new MQCHARV();
        }

        public int Version { get; set; }
        public int Options { get; set; }
        public string ObjectName { get; set; }
        public MQCHARV ObjectString { get; set; }
        public MQCHARV SubName { get; set; }
        public MQCHARV SelectionString { get; set; }
        public MQCHARV ResObjectString { get; set; }
    }

    /// <summary>The service-provider part of a subscription: how the destination is opened, the subscription id.</summary>
    public class LpiSD
    {
        public int Options { get; set; }
        public int DestOpenOptions { get; set; }
        public byte[] SubId { get; set; }
        /// <summary>
        /// An auto-property of struct type returns a copy, so changing a field of the returned
        /// value leaves the stored props unchanged; assign a whole struct instead.
        /// </summary>
        public structLPISDSUBPROPS LpiSubProps { get; set; }
    }

    public class LpiSDSubProps
    {
        private structLPISDSUBPROPS props;
        /// <summary>
        /// Reads and writes the field inside the stored struct directly, which the LpiSD property
        /// above cannot do.
        /// </summary>
        public int PSPropertyStyle { get { return props.PSPropertyStyle; } set { props.PSPropertyStyle = value; } }
        public structLPISDSUBPROPS StructLpiSDSubProps { get { return props; } set { props = value; } }
    }

    /// <summary>Open options of SpiOpen; PropertyControl comes back from the open.</summary>
    public class SpiOpenOptions
    {
        public int Options { get; set; }
        public int LpiOpts { get; set; }
        public int PropertyControl { get; set; }
    }

    /// <summary>What spiNotify tells a connection (reason 2107 ends its waits).</summary>
    public class LpiNotifyDetails
    {
        public int Version { get; set; }
        public int Reason { get; set; }
        public byte[] ConnectionId { get; set; }
    }

    /// <summary>The callback an MQCB registration calls.</summary>
    public interface MQConsumer
    {
        void Consumer(Phconn hconn, MQMessageDescriptor mqmd, MQGetMessageOptions mqgmo, byte[] pBuffer, MQCBC mqcbc);
    }

    /// <summary>Callback descriptor (MQCBD).</summary>
    public class MQCBD
    {
        public MQCBD()
        {
            // Defaults to a message-consumer callback with MaxMsgLength -1.
            CallbackType = MQC.MQCBT_MESSAGE_CONSUMER;
            MaxMsgLength = -1;
        }

        public int CallbackType { get; set; }
        public int Options { get; set; }
        public int MaxMsgLength { get; set; }
        public object CallbackArea { get; set; }
        public MQConsumer mqConsumer { get; set; }
    }

    /// <summary>Callback context (MQCBC) handed to a consumer.</summary>
    public class MQCBC
    {
        public int CallType { get; set; }
        public Hobj Hobj { get; set; }
        public object CallbackArea { get; set; }
        public int CompCode { get; set; }
        public int Reason { get; set; }
        public int State { get; set; }
        public int DataLength { get; set; }
        public int BufferLength { get; set; }
        public int Flags { get; set; }
    }

    /// <summary>Control options (MQCTLO).</summary>
    public class MQCTLO
    {
        public int Options { get; set; }
        public int ConnectionArea { get; set; }
    }

    /// <summary>Asynchronous put status (MQSTS).</summary>
    public class MQAsyncStatus
    {
        public int CompCode { get; set; }
        public int Reason { get; set; }
        public int PutSuccessCount { get; set; }
        public int PutWarningCount { get; set; }
        public int PutFailureCount { get; set; }
        public int ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string ObjectQMgrName { get; set; }
        public string ResolvedObjectName { get; set; }
        public string ResolvedObjectQMgrName { get; set; }
    }

    /// <summary>Client channel definition (MQCD).</summary>
    public class MQChannelDefinition
    {
        private MQBase.MQCD structMQCD;

        public MQChannelDefinition()
        {
            // Defaults: version 7, a channel name of "SYSTEM.DEF.SVRCONN", a connection name of
            // "localhost(1414)", a 4194304-byte (4 MiB) message limit, sharing-conversations 10
            // and blank-padded name and credential fields.
            Version = MQC.MQCD_VERSION_7;
            ChannelName = "SYSTEM.DEF.SVRCONN";
            ConnectionName = "localhost(1414)";
            QMgrName = MQMessageDescriptor.Blank(MQC.MQ_Q_MGR_NAME_LENGTH);
            RemoteUserIdentifier = MQMessageDescriptor.Blank(MQC.MQ_USER_ID_LENGTH);
            RemotePassword = MQMessageDescriptor.Blank(MQC.MQ_USER_ID_LENGTH);
            MaxMessageLength = 4194304;
            SharingConversations = 10;
            HdrCompList = new ArrayList();
            MsgCompList = new ArrayList();
        }

        public int Version { get; set; }
        public string ChannelName { get; set; }
        public string ConnectionName { get; set; }
        public string LocalAddress { get; set; }
        public byte[] QMgrName { get; set; }
        public byte[] RemoteUserIdentifier { get; set; }
        public byte[] RemotePassword { get; set; }
        public int MaxMessageLength { get; set; }
        public int SharingConversations { get; set; }
        public string SecurityExit { get; set; }
        public string SecurityUserData { get; set; }
        public string SendExit { get; set; }
        public string[] SendUserDatas { get; set; }
        public string ReceiveExit { get; set; }
        public string[] ReceiveUserDatas { get; set; }
        public string SSLCipherSpec { get; set; }
        public string SSLPeerName { get; set; }
        public IntPtr SSLPeerNamePtr { get; set; }
        public ArrayList HdrCompList { get; set; }
        public ArrayList MsgCompList { get; set; }

        public MQBase.MQCD StructMQCD
        {
            get
            {
                // Only these five fields are refreshed; the rest of the image keeps whatever the
                // setter last stored. The length counts characters of SSLPeerName, so "CN=QM1"
                // gives 6, and null gives 0.
                structMQCD.Version = Version;
                structMQCD.MaxMsgLength = MaxMessageLength;
                structMQCD.SharingConversations = SharingConversations;
                structMQCD.SSLPeerNamePtr = SSLPeerNamePtr;
                structMQCD.SSLPeerNameLength = SSLPeerName == null ? 0 : SSLPeerName.Length;
                return structMQCD;
            }
            // The setter does not update the properties, so the next get overwrites the five
            // refreshed fields with the property values.
            set { structMQCD = value; }
        }

        public MQChannelDefinition Clone()
        {
            // Copies the three byte arrays and both lists so that edits to the clone's bytes or
            // list membership do not reach this object. The list elements, the user-data string
            // arrays and the image stay shared or copied shallowly.
            MQChannelDefinition c = (MQChannelDefinition)MemberwiseClone();
            c.QMgrName = (byte[])QMgrName.Clone();
            c.RemoteUserIdentifier = (byte[])RemoteUserIdentifier.Clone();
            c.RemotePassword = (byte[])RemotePassword.Clone();
            c.HdrCompList = new ArrayList(HdrCompList);
            c.MsgCompList = new ArrayList(MsgCompList);
            return c;
        }
    }

    /// <summary>Connect options (MQCNO). The connection id comes back in StructMQCNO.connectionId.</summary>
    public class MQConnectOptions
    {
        private structMQCNO structMQCNO;

        public MQConnectOptions()
        {
            // Version 1 with no options; the other properties start as null or IntPtr.Zero.
            Version = MQC.MQCNO_VERSION_1;
            Options = MQC.MQCNO_NONE;
        }

        public int Version { get; set; }
        public int Options { get; set; }
        public string ApplName { get; set; }
        public byte[] ConnTag { get; set; }
        public byte[] ConnectionId { get; set; }
        public MQChannelDefinition ClientConn { get; set; }
        public IntPtr ClientConnPtr { get; set; }
        public MQConnectionSecurityParameters SecurityParms { get; set; }
        public IntPtr SecurityParmsPtr { get; set; }
        public MQSSLConfigOptions SslConfigOptions { get; set; }
        public IntPtr SSLConfigPtr { get; set; }
        public MQBalanceOptions MQBalanceConfigOptions { get; set; }
        public IntPtr BalanceParmsPtr { get; set; }

        public structMQCNO StructMQCNO
        {
            get
            {
                // The getter copies the ConnectionId reference into the image, not its bytes.
                structMQCNO.Version = Version;
                structMQCNO.Options = Options;
                structMQCNO.connectionId = ConnectionId;
                return structMQCNO;
            }
            // Assigning an image pulls its connectionId back into ConnectionId, while Version and
            // Options are not copied back.
            set { structMQCNO = value; ConnectionId = value.connectionId; }
        }
    }

    /// <summary>Connection security parameters (MQCSP).</summary>
    public class MQConnectionSecurityParameters
    {
        private MQBase.MQCSP structMQCSP;

        public int Version { get; set; }
        public int AuthenticationType { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string InitialKey { get; set; }
        public IntPtr CSPUserIdPtr { get; set; }
        public int CSPUserIdLength { get; set; }
        public IntPtr CSPPasswordPtr { get; set; }
        public int CSPPasswordLength { get; set; }
        public IntPtr InitialKeyPtr { get; set; }
        public int InitialKeyLength { get; set; }

        public MQBase.MQCSP StructMQCSP
        {
            get
            {
                // All eight fields are refreshed from the properties on every read; the string
                // UserId, Password and InitialKey are not part of the image.
                structMQCSP.Version = Version;
                structMQCSP.AuthenticationType = AuthenticationType;
                structMQCSP.CSPUserIdPtr = CSPUserIdPtr;
                structMQCSP.CSPUserIdLength = CSPUserIdLength;
                structMQCSP.CSPPasswordPtr = CSPPasswordPtr;
                structMQCSP.CSPPasswordLength = CSPPasswordLength;
                structMQCSP.InitialKeyPtr = InitialKeyPtr;
                structMQCSP.InitialKeyLength = InitialKeyLength;
                return structMQCSP;
            }
            // As with the other images, the setter leaves the properties unchanged.
            set { structMQCSP = value; }
        }
    }

    /// <summary>TLS configuration options (MQSCO).</summary>
    public class MQSSLConfigOptions
    {
        private MQBase.MQSCO structMQSCO;

        public string KeyRepository { get; set; }
        public string KeyRepoPassword { get; set; }
        public IntPtr KeyRepoPasswordPtr { get; set; }
        public int KeyRepoPasswordLength { get; set; }
        public string CryptoHardware { get; set; }
        public int KeyResetCount { get; set; }
        public int FipsRequired { get; set; }
        public int CertificateValPolicy { get; set; }
        public ArrayList EncryptionPolicySuiteB { get; set; }
        public byte[] CertificateLabel { get; set; }
        /// <summary>
        /// Another name for CertificateLabel; both read and write the same array.
        /// </summary>
        public byte[] CerfificateLabel { get { return CertificateLabel; } set { CertificateLabel = value; } }

        public MQBase.MQSCO StructMQSCO
        {
            get
            {
                // Only these five fields are refreshed; KeyRepository, CryptoHardware, the label
                // and the suite-B list have no place in the image.
                structMQSCO.KeyResetCount = KeyResetCount;
                structMQSCO.FipsRequired = FipsRequired;
                structMQSCO.CertificateValPolicy = CertificateValPolicy;
                structMQSCO.KeyRepoPasswordPtr = KeyRepoPasswordPtr;
                structMQSCO.KeyRepoPasswordLength = KeyRepoPasswordLength;
                return structMQSCO;
            }
            set { structMQSCO = value; }
        }
    }

    /// <summary>Balancing options (MQBNO).</summary>
    public class MQBalanceOptions
    {
        private MQBase.MQBO structMQBO;

        public int Type { get; set; }
        public int BalanceOptions { get; set; }
        public int Timeout { get; set; }

        public MQBase.MQBO StructMQBO
        {
            get
            {
                // The image always takes all three properties on read.
                structMQBO.Type = Type;
                structMQBO.BalanceOptions = BalanceOptions;
                structMQBO.Timeout = Timeout;
                return structMQBO;
            }
            set { structMQBO = value; }
        }
    }

    /// <summary>Authentication information record (MQAIR).</summary>
    public class MQAuthenticationInformationRecord
    {
        private MQBase.MQAIR structMQAIR;

        public int AuthInfoType { get; set; }
        public string AuthInfoConnName { get; set; }
        public string LDAPUserName { get; set; }
        public string LDAPPassword { get; set; }

        public MQBase.MQAIR StructMQAIR
        {
            // Only AuthInfoType is carried into the image; the connection name and LDAP fields are
            // not.
            get { structMQAIR.AuthInfoType = AuthInfoType; return structMQAIR; }
            set { structMQAIR = value; }
        }
    }

    /// <summary>
    /// Plain structure images the unmanaged path marshals, and constants some callers name through this class.
    /// </summary>
    public class MQBase
    {
        /// <summary>
        /// Each constant has the value of the MQC constant of the same name.
        /// </summary>
        public const int MQOO_INPUT_AS_Q_DEF = MQC.MQOO_INPUT_AS_Q_DEF;
        public const int MQOO_INQUIRE = MQC.MQOO_INQUIRE;
        public const int MQOO_FAIL_IF_QUIESCING = MQC.MQOO_FAIL_IF_QUIESCING;
        public const int MQOO_READ_AHEAD = MQC.MQOO_READ_AHEAD;
        public const int MQOO_NO_READ_AHEAD = MQC.MQOO_NO_READ_AHEAD;
        public const int MQRC_NO_MSG_AVAILABLE = MQC.MQRC_NO_MSG_AVAILABLE;
        public const int MQMO_MATCH_MSG_ID = MQC.MQMO_MATCH_MSG_ID;
        public const int MQMO_MATCH_CORREL_ID = MQC.MQMO_MATCH_CORREL_ID;
        public const int MQGMO_CONVERT = MQC.MQGMO_CONVERT;

        /// <summary>
        /// Sequential layout keeps the declared field order when these structs are marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MQCD { public int Version; public int MaxMsgLength; public int SharingConversations; public IntPtr SSLPeerNamePtr; public int SSLPeerNameLength; }

        [StructLayout(LayoutKind.Sequential)]
        public struct MQCSP
        {
            public int Version; public int AuthenticationType; public IntPtr CSPUserIdPtr; public int CSPUserIdLength;
            public IntPtr CSPPasswordPtr; public int CSPPasswordLength; public IntPtr InitialKeyPtr; public int InitialKeyLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MQSCO
        {
            public int KeyResetCount; public int FipsRequired; public int CertificateValPolicy; public IntPtr KeyRepoPasswordPtr; public int KeyRepoPasswordLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MQAIR { public int AuthInfoType; }

        [StructLayout(LayoutKind.Sequential)]
        public struct MQBO { public int Type; public int BalanceOptions; public int Timeout; }
    }

    /// <summary>An object handle made from a number (0: none, -1: unusable).</summary>
    public class HobjAdapter : Hobj
    {
        /// <summary>
        /// Any int is accepted as given; the handle can be changed later through the setter.
        /// </summary>
        public HobjAdapter(int handle) { Handle = handle; }
        public int Handle { get; set; }
    }

    /// <summary>Dead-letter header (MQDLH), 172 bytes in the order 016 writes it by hand.</summary>
    public class MQDLH
    {
        public MQDLH()
        {
            // Reason, CodedCharSetId and PutApplType start at 0, Format at MQFMT_NONE and the
            // string fields at "".
            Version = MQC.MQDLH_VERSION_1;
            Encoding = MQC.MQENC_NATIVE;
            Format = MQC.MQFMT_NONE;
            // PutText writes blanks for both "" and null, so these empty defaults become fully
            // blank fields.
            DestQName = "";
            DestQMgrName = "";
            PutApplName = "";
            PutDate = "";
            PutTime = "";
        }

        public int Version { get; set; }
        public int Reason { get; set; }
        public string DestQName { get; set; }
        public string DestQMgrName { get; set; }
        public int Encoding { get; set; }
        public int CodedCharSetId { get; set; }
        public string Format { get; set; }
        public int PutApplType { get; set; }
        public string PutApplName { get; set; }
        public string PutDate { get; set; }
        public string PutTime { get; set; }

        /// <summary>
        /// Returns the MQC constant; it is not derived from what WriteStruct writes.
        /// </summary>
        public int GetLength() { return MQC.MQDLH_LENGTH_1; }

        /// <summary>Sets PutDate "yyyyMMdd" and PutTime "HHmmsshh" (hundredths from the milliseconds).</summary>
        public void SetPutDateTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            // Each part is zero-padded: month 3 becomes "03", and hour 9, minute 5, second 7,
            // millisecond 987 give PutTime "09050798". The division truncates, so 5 ms becomes
            // "00".
            PutDate = year.ToString("D4") + month.ToString("D2") + day.ToString("D2");
            PutTime = hour.ToString("D2") + minute.ToString("D2") + second.ToString("D2") + (millisecond / 10).ToString("D2");
        }

        public int WriteStruct(byte[] buffer, int offset)
        {
            // Text fields go through PutText, which blank-pads short values and cuts long ones to
            // the field width, while integers are written in machine byte order. Returns the
            // number of bytes written.
            int p = offset;
            p = MQMessageDescriptor.PutText(buffer, p, MQC.MQDLH_STRUC_ID, 4);
            p = MQMessageDescriptor.PutInt(buffer, p, Version);
            p = MQMessageDescriptor.PutInt(buffer, p, Reason);
            p = MQMessageDescriptor.PutText(buffer, p, DestQName, MQC.MQ_Q_NAME_LENGTH);
            p = MQMessageDescriptor.PutText(buffer, p, DestQMgrName, MQC.MQ_Q_MGR_NAME_LENGTH);
            p = MQMessageDescriptor.PutInt(buffer, p, Encoding);
            p = MQMessageDescriptor.PutInt(buffer, p, CodedCharSetId);
            p = MQMessageDescriptor.PutText(buffer, p, Format, MQC.MQ_FORMAT_LENGTH);
            p = MQMessageDescriptor.PutInt(buffer, p, PutApplType);
            p = MQMessageDescriptor.PutText(buffer, p, PutApplName, MQC.MQ_PUT_APPL_NAME_LENGTH);
            p = MQMessageDescriptor.PutText(buffer, p, PutDate, MQC.MQ_PUT_DATE_LENGTH);
            p = MQMessageDescriptor.PutText(buffer, p, PutTime, MQC.MQ_PUT_TIME_LENGTH);
            return p - offset;
        }
    }
}
