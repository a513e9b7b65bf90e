/*
 * Declares the handle, holder and verb contracts of the MQI layer, plus the environment that hands
 * out its structures and implementation. A caller gets an NmqiEnvironment from NmqiFactory, asks
 * it for an MQI through GetMQI, and passes Phconn and Phobj holders into verbs such as MQCONNX and
 * MQOPEN; their settable HConn and HOBJ properties carry the handles back out. Later verbs take
 * the Hconn and Hobj read from those holders. Completion code and reason return through out or ref
 * parameters, and NmqiException carries the same pair when a failure is thrown instead. Every
 * environment shares one static ManagedNmqiMQ, so whatever state it keeps is common to all of
 * them.
 */
using System;
using System.Collections;

namespace IBM.WMQ.Nmqi
{
    /// <summary>A connection handle.</summary>
    public interface Hconn
    {
        string Name { get; }
        string Uid { get; }
        int Ccsid { get; }
        int CmdLevel { get; }
        int SharingConversations { get; }
        int FapLevel { get; }
        int Platform { get; }
        byte[] ConnTag { get; }
        byte[] ConnectionId { get; }
        int Value { get; }
    }

    /// <summary>An object handle.</summary>
    public interface Hobj
    {
        int Handle { get; set; }
    }

    /// <summary>Holder of a connection handle (the out parameter of connect).</summary>
    public class Phconn
    {
        /// <summary>
        /// Both constructors leave HConn null until a connect call assigns it; the environment
        /// argument is not stored.
        /// </summary>
        public Phconn() { }
        public Phconn(NmqiEnvironment env) { }
        public Hconn HConn { get; set; }
    }

    /// <summary>Holder of an object handle (the out parameter of open and subscribe).</summary>
    public class Phobj
    {
        /// <summary>
        /// As with Phconn, HOBJ stays null until an open or subscribe call sets it.
        /// </summary>
        public Phobj() { }
        public Phobj(NmqiEnvironment env) { }
        public Hobj HOBJ { get; set; }
    }

    /// <summary>Connection properties a caller hands to the environment (001's WmqPropertyHandler).</summary>
    public interface NmqiPropertyHandler
    {
        string GetProperty(string name);
        string GetStringProperty(string name);
        bool GetBooleanProperty(string name);
    }

    /// <summary>The MQI verbs.</summary>
    public interface NmqiMQ
    {
        /// <summary>
        /// Connection-level verbs take the Phconn holder; object-level verbs take the Hconn read
        /// from it afterwards.
        /// </summary>
        void MQCONNX(string qMgrName, MQConnectOptions connectOptions, Phconn phconn, out int compCode, out int reason);
        void MQDISC(Phconn phconn, out int compCode, out int reason);
        /// <summary>
        /// The object descriptor is passed by ref, so the verb can replace the caller's descriptor
        /// reference as well as fill in its fields.
        /// </summary>
        void MQOPEN(Hconn hconn, ref MQObjectDescriptor mqod, int options, Phobj phobj, out int compCode, out int reason);
        void MQCLOSE(Hconn hconn, Phobj phobj, int options, out int compCode, out int reason);
        /// <summary>
        /// compCode and reason are ref here and in MQPUT1, MQGET, MQCMIT, MQBACK and MQSTAT, unlike
        /// the out parameters of MQCONNX or MQOPEN, so a caller must assign both before these
        /// calls.
        /// </summary>
        void MQPUT(Hconn hconn, Hobj hobj, MQMessageDescriptor mqmd, MQPutMessageOptions pmo, int bufferLength, byte[] buffer, ref int compCode, ref int reason);
        void MQPUT1(Hconn hconn, MQObjectDescriptor mqod, MQMessageDescriptor mqmd, MQPutMessageOptions pmo, int bufferLength, byte[] buffer, ref int compCode, ref int reason);
        void MQGET(Hconn hconn, Hobj hobj, MQMessageDescriptor mqmd, MQGetMessageOptions gmo, int bufferLength, byte[] buffer, ref int dataLength, ref int compCode, ref int reason);
        /// <summary>
        /// The three counts describe the arrays that follow: selectorCount entries of selectors,
        /// intAttrCount slots in intAttrs and charAttrLength bytes in charAttrs.
        /// </summary>
        void MQINQ(Hconn hconn, Hobj hobj, int selectorCount, int[] selectors, int intAttrCount, int[] intAttrs, int charAttrLength, byte[] charAttrs, out int compCode, out int reason);
        void MQSET(Hconn hconn, Hobj hobj, int selectorCount, int[] selectors, int intAttrCount, int[] intAttrs, int charAttrLength, byte[] charAttrs, out int compCode, out int reason);
        void MQCMIT(Hconn hconn, ref int compCode, ref int reason);
        void MQBACK(Hconn hconn, ref int compCode, ref int reason);
        void MQCB(Hconn hconn, int operation, MQCBD cbd, Hobj hobj, MQMessageDescriptor mqmd, MQGetMessageOptions gmo, out int compCode, out int reason);
        void MQCTL(Hconn hconn, int operation, MQCTLO ctlo, out int compCode, out int reason);
        void MQSTAT(Hconn hconn, int type, MQAsyncStatus status, ref int compCode, ref int reason);
    }

    /// <summary>The MQI verbs plus the service-provider ones XMS and WCF use.</summary>
    public interface NmqiSP : NmqiMQ
    {
        /// <summary>
        /// The connect variant that adds NmqiConnectOptions and a parent connection to the plain
        /// MQCNO of MQCONNX.
        /// </summary>
        void NmqiConnect(string qMgrName, NmqiConnectOptions nmqiConnectOptions, MQConnectOptions connectOptions, Hconn parentHconn, Phconn phconn, out int compCode, out int reason);
        void CheckCmdLevel(Hconn hconn);
        void SpiOpen(Hconn hconn, ref MQObjectDescriptor mqod, ref SpiOpenOptions options, Phobj phobj, ref int compCode, ref int reason);
        void spiSubscribe(Hconn hconn, LpiSD spiSD, MQSubscriptionDescriptor mqsd, Phobj hobj, Phobj hsub, out int compCode, out int reason);
        void spiNotify(Hconn hconn, ref int options, LpiNotifyDetails notifyDetails, out int compCode, out int reason);
        /// <summary>
        /// Overloads that take a whole MQMessage in place of a separate descriptor, buffer and
        /// length.
        /// </summary>
        void MQPUT(Hconn hconn, Hobj hobj, MQMessage message, MQPutMessageOptions pmo, out int compCode, out int reason);
        void MQGET(Hconn hconn, Hobj hobj, MQGetMessageOptions gmo, ref MQMessage message, out int compCode, out int reason);
    }

    /// <summary>An MQI call that failed.</summary>
    public class NmqiException : Exception
    {
        /// <summary>
        /// Chains to the three-argument constructor with no inner exception.
        /// </summary>
        public NmqiException(int compCode, int reason) : this(compCode, reason, null) { }

        /// <summary>
        /// The message text embeds both numbers; compCode 2 and reason 1234, for example, give "MQ
        /// call failed: completion code 2, reason 1234".
        /// </summary>
        public NmqiException(int compCode, int reason, Exception inner)
            : base("MQ call failed: completion code " + compCode + ", reason " + reason, inner)
        {
            CompCode = compCode;
            Reason = reason;
        }

        public int CompCode { get; private set; }
        public int Reason { get; private set; }
        /// <summary>
        /// Another name for Reason, backed by the same value.
        /// </summary>
        public int ReasonCode { get { return Reason; } }
    }

    /// <summary>Options of NmqiConnect beyond the MQCNO.</summary>
    public class NmqiConnectOptions
    {
        public string CCDTUrl { get; set; }
        public string ExternalProductIdentifier { get; set; }
        public bool IsWasReconnectQmgr { get; set; }
        public string UserIdentifier { get; set; }
        public string Password { get; set; }
        public int QueueManagerCCSID { get; set; }
        public string ReconnectionQmId { get; set; }
        public int ReconnectionTimeout { get; set; }
        public bool SSLCertRevocationCheck { get; set; }
        public int SharingConversations { get; set; }
    }

    public static class NmqiTools
    {
        /// <summary>The queue manager's text in bytes [offset, offset+length), blank padding trimmed.</summary>
        public static string QmgrBytesToString(Hconn hconn, byte[] bytes, int offset, int length)
        {
            // A null array yields null rather than an empty string.
            if (bytes == null) return null;
            // Clips the count to the bytes that remain after offset: with 10 bytes, offset 4 and
            // length 12, it decodes 6 bytes.
            length = Math.Min(length, bytes.Length - offset);
            // Decodes as UTF-8 and drops trailing blanks and NULs, so a blank-padded "QM1" comes
            // back as "QM1". Math.Max keeps the count from going negative.
            return System.Text.Encoding.UTF8.GetString(bytes, offset, Math.Max(0, length)).TrimEnd(' ', '\0');
        }
    }

    /// <summary>Makes the environment of a caller.</summary>
    public static class NmqiFactory
    {
        public static NmqiEnvironment GetInstance(NmqiPropertyHandler propertyHandler)
        {
            // Builds a new environment on every call; nothing is cached between callers.
            return new NmqiEnvironment(propertyHandler);
        }
    }

    /// <summary>
    /// The environment of an MQI user: its configuration, the structures it makes and the MQI
    /// implementation. Every connection model reaches the queue manager through the managed client
    /// (bindings mode included: the stand-in is reached on loopback).
    /// </summary>
    public class NmqiEnvironment
    {
        /// <summary>
        /// One instance for the whole process, returned by GetMQI of every environment.
        /// </summary>
        private static readonly ManagedNmqiMQ managedMqi = new ManagedNmqiMQ();

        public NmqiEnvironment(NmqiPropertyHandler propertyHandler)
        {
            PropertyHandler = propertyHandler;
            // Starts from MQClientCfg.Instance; the Cfg setter can replace it for this environment
            // only.
            Cfg = MQClientCfg.Instance;
            // 1208 is also the CCSID that PCFMessage writes beside its UTF-8 strings.
            CCSID = 1208;
        }

        public NmqiPropertyHandler PropertyHandler { get; private set; }
        public MQClientCfg Cfg { get; set; }
        public Exception LastException { get; set; }
        public int CCSID { get; set; }
        public string SslKeyRepositoryPassword { get; set; }
        public string EncryptionKey { get; set; }
        public string MQOutboundSNI { get; set; }

        /// <summary>The MQI of a connection model (0 bindings, 1 unmanaged client, 2 managed client).</summary>
        public NmqiMQ GetMQI(int model)
        {
            // The model value does not affect the result: each model, and any value outside 0 to
            // 2, gets the shared managed implementation.
            return managedMqi;
        }

        /// <summary>
        /// Each factory method returns a new default-constructed object on every call. Phconn and
        /// Phobj receive this environment as their constructor argument.
        /// </summary>
        public Phconn NewPhconn() { return new Phconn(this); }
        public Phobj NewPhobj() { return new Phobj(this); }
        public MQObjectDescriptor NewMQOD() { return new MQObjectDescriptor(); }
        public MQMessageDescriptor NewMQMD() { return new MQMessageDescriptor(); }
        public MQGetMessageOptions NewMQGMO() { return new MQGetMessageOptions(); }
        public MQPutMessageOptions NewMQPMO() { return new MQPutMessageOptions(); }
        public MQCBD NewMQCBD() { return new MQCBD(); }
        public MQCTLO NewMQCTLO() { return new MQCTLO(); }
        public MQSubscriptionDescriptor NewMQSD() { return new MQSubscriptionDescriptor(); }
        public LpiSD NewSpiSD() { return new LpiSD(); }
        public SpiOpenOptions NewSpiOpenOptions() { return new SpiOpenOptions(); }
        public MQConnectOptions NewMQCNO() { return new MQConnectOptions(); }
        public MQChannelDefinition NewMQCD() { return new MQChannelDefinition(); }
        public MQSSLConfigOptions NewMQSCO() { return new MQSSLConfigOptions(); }
        public MQConnectionSecurityParameters NewMQCSP() { return new MQConnectionSecurityParameters(); }
        public MQBalanceOptions NewMQBNO() { return new MQBalanceOptions(); }
        public MQDLH NewMQDLH() { return new MQDLH(); }
        public MQAsyncStatus NewMQSTS() { return new MQAsyncStatus(); }
        public LpiNotifyDetails NewLpiND() { return new LpiNotifyDetails(); }
        /// <summary>
        /// Same result as NewLpiND, under a second name.
        /// </summary>
        public LpiNotifyDetails NewLpiNotifyDetails() { return new LpiNotifyDetails(); }
        public NmqiConnectOptions NewNmqiConnectOptions() { return new NmqiConnectOptions(); }
    }

    // Plain-data images of the structures (used where the callers marshal them).
    public struct structMQMD { public int Version; public int CodedCharacterSetId; public int Encoding; }
    /// <summary>
    /// connectionId holds an array reference; MQConnectOptions copies it into and out of this
    /// image.
    /// </summary>
    public struct structMQCNO { public int Version; public int Options; public byte[] connectionId; }
    public struct structLPISDSUBPROPS { public int PSPropertyStyle; public byte[] DestinationQName; }
}
