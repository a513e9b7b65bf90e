/*
 * Opens and owns one queue manager connection for the XMS layer and routes its errors to an XMS
 * exception listener. The constructor turns the property context into NMQI and MQ connect options,
 * connects through NmqiSP.NmqiConnect and checks the command level. It then publishes the resolved
 * queue manager name, connection tag and queue manager id as properties and builds a hex
 * connection id. Temporary queues and the MQCB event handler use the same phconn handle, and
 * events come back through Consumer, which drives the listener. Async consumer counting,
 * start/stop and the close counter go to a WmqConsumerOwnerShadow made at the end of the
 * constructor. Close and IDisposable.Dispose both end in Dispose(bool), which issues MQDISC.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using IBM.WMQ;
using IBM.WMQ.PCF;
using IBM.XMS;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Factories;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.WMQ.Nmqi;
using MQException = IBM.WMQ.MQException;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// WMQ connection class,
    /// Provides access to a queue manager connection
    /// </summary>
    public class WmqConnection : WmqPropertyContext, ProviderConnection, WmqCommonConnection, WmqConsumerOwner, IDisposable, MQConsumer
    {
        /// <summary>
        /// Trace component
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof (WmqConnection), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary> Name of the factory property holding the persistence from MD setting </summary>
        private static string persistenceFromMDProperty = "XMSC_WMQ_PERSISTENCEFROMMD";

        /// <summary> Unique product id for all XMS clients with version 7 and greater </summary>
        private const string IBM_WMQ_XMS_PRODID_FOR_V7LEG = "MQXN";
        /// <summary> Product id for XMS v6 </summary>
        private const string IBM_WMQ_XMS_PRODID_FOR_V6LEG = "MQXM";
        /// <summary> Lenmgth of product id </summary>
        private const int    IBM_WMQ_PRODID_LENGTH       = 12;
        
        /// <summary> Default value for sharing conversations</summary>
        public const int SHARING_CONVERSATION_UNDEFINED = -1;
        /// <summary> Default value for fap level </summary>
        public const int FAP_LEVEL_UNDEFINED = -1;

        ///<summary> Whether the persistence should be taken from MQMD </summary>
        private bool persistenceFromMD;

        /// <summary> Model queue name </summary>
        protected String temporaryModelQ = null;
        /// <summary> Temporary queue prefix </summary>
        protected String tempQPrefix = null;

        /// <summary>
        /// Text form of connectionIdBytes, produced by BinToHex in the constructor once the connect
        /// has filled the MQCNO connection id.
        /// </summary>
        private String connectionId;
        /// <summary>
        /// Raw connection id copied by reference from the MQCNO after a successful connect; it
        /// stays null if the constructor throws before that point.
        /// </summary>
        private byte[] connectionIdBytes = null;
        /// <summary>
        /// The MQCNO built by GetConnectOptions(false) for the first connect. The constructor's
        /// finally block clones its ClientConn into connectionCd and then sets ClientConn to null.
        /// </summary>
        private MQConnectOptions connectOptions;
        /// <summary>
        /// A null value means no MQCB event handler is registered. The ExceptionListener setter
        /// changes this field only after MQCB registration or deregistration succeeds, so the field
        /// and the registration stay in step.
        /// </summary>
        private ProviderExceptionListener exceptionListener;
        /// <summary>
        /// Shadow that keeps the async consumer count, start/stop state, close counter and Hconn
        /// lock. It is created at the end of a successful constructor with the final queue manager
        /// name, and many members of this class simply forward to it.
        /// </summary>
        private WmqConsumerOwnerShadow helper;
        /// <summary>
        /// Built once by GetNmqiConnectOptions and then reused. SetReconnectOptions writes
        /// ReconnectionTimeout into this object, so it must exist before GetConnectOptions runs for
        /// a client transport.
        /// </summary>
        private NmqiConnectOptions nmqiConnectOptions;
        /// <summary>
        /// Environment supplied by the factory. It creates every MQ structure and handle here, and
        /// its LastException is linked into errors where it is set.
        /// </summary>
        private NmqiEnvironment nmqiEnvironment;
        private NmqiMQ nmqiMq;
        private WmqMetaData metaData;
        /// <summary>
        /// Handle holder made in the constructor and filled by NmqiConnect. Every MQ verb in this
        /// class (MQOPEN, MQCLOSE, MQCB, MQDISC) passes it or its HConn.
        /// </summary>
        private Phconn phconn;

        /// <summary>
        /// Starts as the configured XMSC_WMQ_QUEUE_MANAGER value. After connect it is replaced by
        /// the resolved name when the configured value is empty, "*" or null.
        /// </summary>
        private String queueManagerName;
        /// <summary>
        /// First queue manager name seen by GetQueueManagerName. It decides whether later calls
        /// return the configured wildcard or the resolved name.
        /// </summary>
        private string originalQmgrName;
        /// <summary>
        /// Clone of the channel definition used by the first connect. GetConnectOptions(true)
        /// clones it again, so a session connection reuses the same channel choice without
        /// rebuilding it.
        /// </summary>
        private MQChannelDefinition connectionCd = null;

        /// <summary> Hashtable of Temporary Queues created on this connection</summary>
        protected System.Collections.Hashtable temporaryQueues = new Hashtable();
        private Object tempDestLocker = new Object();
        /// <summary>
        /// Suffix counter for temporary topic names. It starts at 1 and is post-incremented per
        /// topic, so two temporary topics from one connection never share a suffix.
        /// </summary>
        private long temporaryDestinationNumber = 1;

        ///<summary> Holder of SSL Configuration pointer </summary>
        private IntPtr sslConfigPtr = IntPtr.Zero;
        /// <summary>
        /// Creates WMQ connections, WmqConnection is only created via WmqConnectionFactory
        /// </summary>
        /// <param name="nmqiEnv"></param>
        /// <param name="nmqiMQ"></param>
        /// <param name="connectProps"></param>
        public WmqConnection(NmqiEnvironment nmqiEnv, NmqiMQ nmqiMQ, XmsPropertyContext connectProps)
            : base(connectProps)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqConnection_ctor()");

            this.nmqiEnvironment = nmqiEnv;
            this.nmqiMq = nmqiMQ;
            // NmqiConnect fills this handle's HConn; every later call reads the connection through
            // it.
            phconn = nmqiEnvironment.NewPhconn();
            // The same MQ object is used through its NmqiSP interface for NmqiConnect and
            // CheckCmdLevel, and through NmqiMQ for the other verbs.
            NmqiSP nmqiSP = (NmqiSP)nmqiMq;

            // Called for its side effects: it loads queueManagerName from XMSC_WMQ_QUEUE_MANAGER
            // and records originalQmgrName. The return value is discarded.
            GetQueueManagerName();

            // Must run before GetConnectOptions. For client transports that method calls
            // SetReconnectOptions, which writes into the nmqiConnectOptions field and would
            // dereference null without this step.
            GetNmqiConnectOptions();
            // With false and no explicit client channel, GetConnectOptions passes an empty
            // definition with MQCNO_CD_FOR_OUTPUT_ONLY. The connect then reports the channel it
            // used, and the finally block clones it into connectionCd.
            this.connectOptions = GetConnectOptions(false);

            try
            {
                int reason, comp;
                // MQ failures come back in comp and reason rather than as exceptions, so the
                // result is checked by hand below.
                nmqiSP.NmqiConnect(this.queueManagerName, this.nmqiConnectOptions, this.connectOptions, null, this.phconn, out comp, out reason);
                // The unmanaged MQSCO block that GetConnectOptions allocates with AllocCoTaskMem
                // for non-CLIENT transports is released right after the connect call, whether the
                // connect worked or not.
                if (connectOptions.SSLConfigPtr != (IntPtr)0)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(connectOptions.SSLConfigPtr);
                }
                int discReason, discComp;
                // now check the result code from MQCONN
                if (comp == MQC.MQCC_FAILED)
                {
                    //8914 - disconnect if we actually did connect in the MQCONN scenario
                    this.nmqiMq.MQDISC(this.phconn, out discComp, out discReason);
                }
                else if (comp == MQC.MQCC_OK)
                {
                    // check the capability of the QMgr here
                    try
                    {
                        // Command level check on the new connection. If it throws NmqiException,
                        // the connection is disconnected and the same exception propagates out of
                        // the constructor.
                        Hconn hconn = GetHconn();
                        nmqiSP.CheckCmdLevel(hconn);
                    }
                    catch (NmqiException e)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, e);

                        comp = e.CompCode;
                        reason = e.Reason;

                        // closed the opened Mq connection
                        nmqiMq.MQDISC(phconn, out discComp, out discReason);
                        throw;
                    }
                }

                // Any completion code other than MQCC_OK aborts the constructor. A warning is
                // included, so for example comp = MQCC_WARNING with any reason still ends in a
                // throw.
                if (comp != MQC.MQCC_OK)
                {
                    // Unexpected reason codes also write an FFST carrying the codes, the queue
                    // manager name and both option objects before the throw.
                    if (WmqReason.IsImpossibleReason(comp, reason))
                    {
                        Hashtable ht = new Hashtable();
                        ht.Add("rc", reason);
                        ht.Add("cc", comp);
                        ht.Add("queuemanager", queueManagerName);
                        ht.Add("nmqiConnOpts", nmqiConnectOptions);
                        ht.Add("connOpts", connectOptions);
                        FFDCFilter.WriteFFST("WmqConnection(NmqiEnvironment,NmqiMQ,XmsPropertyContext)_ctor",
                            "XN001001", null, new object[] { ht });
                    }
                    // The environment's recorded exception is rethrown in preference to a fresh
                    // MQException built from the codes.
                    if (nmqiEnv.LastException != null)
                    {
                        throw nmqiEnv.LastException;
                    }
                    throw new MQException(comp, reason);
                }
                try
                {
                    // HConn.Name is the queue manager actually reached. Trim removes surrounding
                    // blanks before it is stored as XMSC_WMQ_RESOLVED_QUEUE_MANAGER.
                    string resolvedQMName = GetHconn().Name;
                    if (resolvedQMName != null)
                    {
                        resolvedQMName = resolvedQMName.Trim();
                    }
                    SetStringProperty(WmqConstants.XMSC_WMQ_RESOLVED_QUEUE_MANAGER, resolvedQMName);

                    if (tc.DebugEnabled) Tr.Debug(tc, "XMSQSG28122011");

                    // The configured name is read again. A wildcard or blank value is replaced by
                    // the resolved one, so for example configured "*" with a resolved name "QM1"
                    // leaves queueManagerName as "QM1".
                    queueManagerName = GetStringProperty(WmqConstants.XMSC_WMQ_QUEUE_MANAGER);
                    if (queueManagerName == "" || queueManagerName == "*" || queueManagerName == null)
                    {
                        queueManagerName = resolvedQMName;
                    }

                    // The connection tag bytes, when present, are exposed as an ASCII string
                    // property.
                    byte[] connTag = (byte[])GetHconn().ConnTag;
                    if (connTag != null)
                    {
                        SetStringProperty(WmqConstants.XMSC_WMQ_RESOLVED_CONNECTION_TAG, Encoding.ASCII.GetString(connTag)); ;
                    }
                }
                catch (NmqiException e)
                {
                    if (tc.DebugEnabled) Tr.Exception(tc, e);
                    // Override this exception since we still want the connect to succeed
                    // Something appears to be wrong with the function but we want to continue
                    Hashtable ht = new Hashtable();
                    ht.Add("reason", e.Reason);
                    ht.Add("compcode", e.CompCode);
                    ht.Add("hconn", phconn.HConn);
                    FFDCFilter.WriteFFST("WmqConnection_ctor()", "XN00100C", null, new Object[] { ht });
                }

                // The connection id comes from the MQCNO structure filled by the connect; the hex
                // string is built from those bytes.
                connectionIdBytes = (byte[])connectOptions.StructMQCNO.connectionId;
                StringBuilder connectionIdBuff = new StringBuilder();
                BinToHex.Convert(connectionIdBytes, 0, connectionIdBytes.Length, connectionIdBuff);
                connectionId = connectionIdBuff.ToString();

                SetStringProperty(WmqConstants.XMSC_WMQ_RESOLVED_QUEUE_MANAGER_ID,
                                  GetHconn().Uid);

                // The shadow receives queueManagerName after the wildcard substitution above, not
                // the raw configured value.
                helper = new WmqConsumerOwnerShadow(this, queueManagerName);

                // Set the persistence from MD property based on factory based value
                string factValue = WmqConnectionFactory.propertyStore.GetStringProperty(persistenceFromMDProperty);
                // Read from the factory's static property store rather than this connection's
                // properties. Only the exact, case-sensitive "ON" enables it, so null, "on" or
                // "OFF" all give false.
                if (factValue != null && factValue.Equals("ON"))
                {
                    persistenceFromMD = true;
                }
                else
                {
                    persistenceFromMD = false;
                }

            }
            finally
            {
                // Set the Client Channel connection options to null so that every create 
                // session will not create the new client coonnection channel.
                // 11306 - keep a clone for creating session-level connections
                try
                {
                    // This runs even after a failed connect. Clone throws NullReferenceException
                    // when ClientConn is null; that case is swallowed and connectionCd stays null,
                    // which GetQueueManagerName and GetConnectOptions(true) then treat as no
                    // client definition.
                    connectionCd = (MQChannelDefinition)connectOptions.ClientConn.Clone();
                    // With ClientConn cleared, later uses of connectOptions do not carry a client
                    // channel definition; sessions get connectionCd through
                    // GetConnectOptions(true) instead.
                    connectOptions.ClientConn = null;
                    if (tc.DebugEnabled) Tr.Info(tc, "Channel name - " + connectionCd.ChannelName);
                }
                catch (NullReferenceException)
                { } // ignore -- not using client connection

                if (tc.EntryEnabled) Tr.Exit(tc, "WmqConnection_ctor()");
            }
        }//END OF Constructor



        

        /// <summary> Get wmq acknowledge mode</summary>
        public AcknowledgeMode AcknowledgeMode
        {
            // Fixed at AutoAcknowledge for the connection, whatever mode a session is created
            // with.
            get { return AcknowledgeMode.AutoAcknowledge; }
        }        

        /// <summary> Get the user identifier under which this connection is operating</summary>
        public String Uid
        {
            get
            {
                // Read from HConn on each access rather than cached, like CmdLevel,
                // SharingConversations, FapLevel and Platform below.
                return phconn.HConn.Uid;
            }
        }

        /// <summary>command level of the queue manager to which the application is connected. </summary>
        public int CMDLevel
        {
            get
            {
                return phconn.HConn.CmdLevel;
            }
        }

        /// <summary> Returns the sharing conversation setting.</summary>	
        public int SharingConversations
        {
            get
            {
                // Returns the value held on HConn, not the 999999999 written into the connect
                // options.
                return phconn.HConn.SharingConversations;
            }
        }

        /// <summary>Return AMQP FAP Level for client connection to queue manager</summary>
        public int FAPLevel
        {// Return the channel FAP level for this connection. FAP Levels start at 1.
            get
            {
                return phconn.HConn.FapLevel;
            }
        }

        /// <summary>Sets the connection's exception listener</summary>	
        public ProviderExceptionListener ExceptionListener
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ExceptionListener.set()");
                // Four cases: old and new both non-null swap the listener; old null and new
                // non-null register an MQCB event handler; old non-null and new null deregister
                // it; both null do nothing.
                ProviderExceptionListener tmpListener = value;
                try
                {
                    if ((this.exceptionListener != null) && (tmpListener != null))
                    {
                        // Both non null: the callback is already registered, just swap the listener
                        if (tc.DebugEnabled) Tr.Debug(tc, "ExceptionListener.set() exceptionListener and listener bothe are non null");
                        // MQCB is already registered with this object as consumer, and Consumer
                        // reads the field on each event, so later events reach the new listener
                        // without another MQCB call.
                        this.exceptionListener = tmpListener;

                    }
                    else if ((this.exceptionListener != null) || (tmpListener != null))
                    {
                        // Setting of a non null value OR Setting back to null, both okay
                        if (tmpListener != null)
                        { // Setting of a non null callback
                            // Setup MQCB options

                            //First set up MQCBC to handle the exception listener (call back into this class with the output data.
                            MQCBD mqcbd = nmqiEnvironment.NewMQCBD();
                            // This object is the MQConsumer, so connection events arrive in
                            // Consumer. FAIL_IF_QUIESCING lets the registration fail when the
                            // queue manager is quiescing.
                            mqcbd.mqConsumer = this;
                            mqcbd.CallbackType = MQC.MQCBT_EVENT_HANDLER;
                            mqcbd.Options = MQC.MQCBDO_EVENT_CALL | MQC.MQCBDO_FAIL_IF_QUIESCING;

                            // Drain the current notifications before setting this new handler
                            SuspendAsyncService();

                            // Now set up the listener.
                            Phobj phobj = nmqiEnvironment.NewPhobj();
                            int completionCode, reason;
                            MQMessageDescriptor mqmd = nmqiEnvironment.NewMQMD();
                            MQGetMessageOptions mqgmo = nmqiEnvironment.NewMQGMO();

                            //Invoke mqcb to set up the callback interest for connection error events
                            if (tc.DebugEnabled) Tr.Debug(tc, "ExceptionListener.set() Invoking nmqiMq.MQCB() with MQOP_REGISTER");

                            nmqiMq.MQCB(phconn.HConn, MQC.MQOP_REGISTER, mqcbd, phobj.HOBJ, mqmd, mqgmo, out completionCode, out reason);
                            
                            if (tc.DebugEnabled) Tr.Debug(tc, "ExceptionListener.set() nmqiMq.MQCB() returned with rc " + reason + ", cc ", completionCode);

                            // Either a non-NONE reason or a non-OK completion code counts as
                            // failure; a warning with reason NONE still throws.
                            if ((reason != MQC.MQRC_NONE) || (completionCode != MQC.MQCC_OK))
                            {
                                Hashtable ht = new Hashtable();
                                ht.Add("messageid", "XMSWMQ2016");
                                ht.Add("connection", this);
                                ht.Add("reason", reason);
                                ht.Add("compcode", completionCode);
                                ht.Add("hconn", phconn.HConn);

                                if (WmqReason.IsImpossibleReason(completionCode, reason))
                                    FFDCFilter.WriteFFST("WmqConnection_SetExceptionListener", "XN00100A", null, new object[] { ht });

                                // Error in setting the connection broken listener
                                MQException mqe = new MQException(completionCode, reason);

                                // Registration failures surface as XMSWMQ2016 with the MQException
                                // linked; the listener field keeps its old value because the
                                // assignment below is skipped.
                                XMSException xmse = (XMSException)(XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ2016", null, null, null));
                                xmse.LinkedException = mqe;

                                if (tc.DebugEnabled) Tr.Debug(tc, "ExceptionListener.set() throwing exception ", xmse.ToString());
                                throw xmse;
                            }

                            // Start the notification service again now that we've added the listener
                            ResumeAsyncService();
                        }
                        else
                        { // Unregister the call back 
                            // The same suspend, MQCB, resume order is used for deregistration as
                            // for registration.
                            SuspendAsyncService();

                            // Invoke mqcb to de register the call back for connection broken
                            MQCBD mqcbd = nmqiEnvironment.NewMQCBD();
                            mqcbd.CallbackType = MQC.MQCBT_EVENT_HANDLER;
                            MQGetMessageOptions mqgmo = nmqiEnvironment.NewMQGMO();
                            MQMessageDescriptor mqmd = nmqiEnvironment.NewMQMD();
                            Phobj phobj = nmqiEnvironment.NewPhobj();

                            if (tc.DebugEnabled) Tr.Debug(tc, "ExceptionListener.set() Invoking nmqiMq.MQCB() with MQOP_DEREGISTER");

                            int completionCode, reason;
                            nmqiMq.MQCB(phconn.HConn, MQC.MQOP_DEREGISTER, mqcbd, phobj.HOBJ, mqmd, mqgmo, out completionCode, out reason);

                            if (tc.DebugEnabled) Tr.Debug(tc, "ExceptionListener.set() nmqiMq.MQCB() returned with rc " + reason + ", cc ", completionCode);

                            if ((reason != MQC.MQRC_NONE) || (completionCode != MQC.MQCC_OK))
                            {

                                Hashtable ht = new Hashtable();
                                ht.Add("messageid", "XMSWMQ2017");
                                ht.Add("connection", this);
                                ht.Add("reason", reason);
                                ht.Add("compcode", completionCode);
                                ht.Add("hconn", phconn.HConn);

                                if (WmqReason.IsImpossibleReason(completionCode, reason))
                                    FFDCFilter.WriteFFST("WmqConnection_SetExceptionListener", "XN00100B", null, new object[] { ht });

                                // Unlike the register path, the deregister error links the
                                // environment's LastException when one is recorded.
                                MQException mqe = null;
                                if (nmqiEnvironment.LastException != null)
                                {
                                    mqe = new MQException(completionCode, reason, nmqiEnvironment.LastException);
                                }
                                else
                                {

                                    mqe = new MQException(completionCode, reason);
                                }
                                XMSException xmse = (XMSException)(XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ2017", null, null, null));
                                xmse.LinkedException = mqe;

                                throw xmse;
                            }

                            ResumeAsyncService();
                        }
                        // Reached only after a successful MQCB, so the field reflects the
                        // registration actually in place.
                        this.exceptionListener = tmpListener;
                    }
                    // else both were null, so nothing to do.
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ExceptionListener.set()");
                }
            }
        }

        /// <summary>Get ConnectionId</summary>
        public String ConnectionId
        {
            get
            {
                return connectionId;
            }
        }

        /// <summary>get Connection Id Bytes.</summary>	
        public byte[] ConnectionIdBytes
        {
            get
            {
                // Returns the field itself, so a caller that changes the array changes this
                // connection's copy.
                return connectionIdBytes;
            }
        }

        ///<summary>Return the NMQI environment of WMQ connection.</summary>
        public NmqiEnvironment GetNmqiEnvironment
        {
            get
            {
                return nmqiEnvironment;
            }
        }

        ///<summary>Return the NMQIMQ of WMQ connection.</summary>
        public NmqiMQ GetNmqiMq
        {
            get
            {
                return nmqiMq;
            }
        }

        /// <summary>Get the platform</summary>
        public int Platform
        {
            get
            {
                return phconn.HConn.Platform;
            }
        }

        ///<summary>Get metadata.</summary>
        public ProviderMetaData MetaData
        {
            get
            {   
                // Built on first access from XMSC_WMQ_PROVIDER_VERSION and cached, so a later
                // change to that property is not reflected.
                if (metaData == null)
                {
                    string providerVersion = GetStringProperty(WmqConstants.XMSC_WMQ_PROVIDER_VERSION);

                    metaData = new WmqMetaData(providerVersion);
                }
                return metaData;
            }
        }

        /// <summary>
        /// Returns the close counter for this connection.
        /// <p> For special use within the "child" objects of this connection.
        /// </summary>
        public int CloseCounter
        {
            get
            {
                // Passed through to the shadow, which owns the counter; IncrementCloseCounter and
                // DecrementCloseCounter change it.
                return helper.CloseCounter;
            }
        }

        /// <summary>
        /// Returns the SSL Configuration pointer.
        /// </summary>
        public IntPtr SSLConfigPtr
        {
            get
            {
                return sslConfigPtr;
            }
        }

        /// <summary>
        /// Returns the lock object used to synchronise code which manipulates the Hconn.
        /// </summary>
        public object HconnLock
        {
            get
            {
                return helper.HconnLock; //just passed through to the shadow
            }
        }




        /// <summary>
        /// Access the temporary Model Queue to create a new dynamic queue
        /// </summary>
        /// <param name="phobj">The handle for the dynamic queue</param>
        /// <returns>the name of the temporary queue just created</returns>
        private String AccessTemporaryQueue(Phobj phobj)
        {
            // Opening the model queue with MQOO_OUTPUT makes the queue manager create a dynamic
            // queue. On success phobj holds the open handle, and the generated queue name comes
            // back in mqod.ObjectName.
            if (tc.EntryEnabled) Tr.Entry(tc, "AccessTemporaryQueue(Phobj)");

            String tempQName = null;

            try
            {
                // The prefix and model name are cached in fields on first use, so property changes
                // after the first temporary queue have no effect on this connection.
                if (tempQPrefix == null)
                {
                    tempQPrefix = GetStringProperty(WmqConstants.XMSC_WMQ_TEMP_Q_PREFIX);
                }
                if (temporaryModelQ == null)
                {
                    temporaryModelQ = GetStringProperty(WmqConstants.XMSC_WMQ_TEMPORARY_MODEL);
                }

                MQObjectDescriptor mqod = nmqiEnvironment.NewMQOD();
                int options = MQC.MQOO_OUTPUT;

                // A null or empty model name leaves the ObjectName that NewMQOD supplied.
                if (temporaryModelQ != null && temporaryModelQ.Length > 0)
                {
                    mqod.ObjectName = temporaryModelQ;
                }

                // The open is aimed at the resolved queue manager name stored by the constructor,
                // not the configured wildcard.
                string qmgrname = GetStringProperty(WmqConstants.XMSC_WMQ_RESOLVED_QUEUE_MANAGER);
                if (qmgrname != null && qmgrname.Length > 0)
                {
                    mqod.ObjectQMgrName = qmgrname;
                }

                // DynamicQName carries the prefix the queue manager uses to build the dynamic
                // queue name.
                if (tempQPrefix != null && tempQPrefix.Length > 0)
                {
                    mqod.DynamicQName = tempQPrefix;
                }

                // The fail-if-quiescing bit is set or cleared explicitly. For example, with the
                // property equal to WMQ_FIQ_YES, options become MQOO_OUTPUT |
                // MQOO_FAIL_IF_QUIESCING.
                if ((GetIntProperty("failIfQuiesce")) == WmqConstants.WMQ_FIQ_YES)
                {
                    options = options | MQC.MQOO_FAIL_IF_QUIESCING;
                }
                else
                {
                    options = options & ~(MQC.MQOO_FAIL_IF_QUIESCING);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "AccessTemporaryQueue(PHobj) - ", "queue = " + mqod.ObjectQMgrName + "\nqueue manager = " + mqod.ObjectQMgrName +
                    "\ndynamic queue name = " + mqod.DynamicQName + "\nalternate user id = " + mqod.AlternateUserId + "\noptions = " + options.ToString());
                int completionCode, reason;
                nmqiMq.MQOPEN(phconn.HConn, ref mqod, options, phobj, out completionCode, out reason);

                if ((completionCode != MQC.MQCC_OK) && (reason != MQC.MQRC_NONE))
                {
                    if (WmqReason.IsImpossibleReason(completionCode, reason))
                    {
                        Hashtable ht = new Hashtable();
                        ht.Add("pHConn", phconn);
                        ht.Add("MQOD", mqod);
                        ht.Add("openOptions", options);
                        ht.Add("reason", reason);
                        ht.Add("compcode", completionCode);
                        ht.Add("hconn", phconn.HConn);
                        FFDCFilter.WriteFFST("WmqConnection_AccessTemporaryQueue", "XN001003", null, new Object[] { ht });
                    }

                    MQException mqex = null;
                    if (nmqiEnvironment.LastException != null)
                    {
                        mqex = new MQException(completionCode, reason, nmqiEnvironment.LastException);
                    }
                    else
                    {
                        mqex = new MQException(completionCode, reason);
                    }


                    // A connection-broken reason also drives the exception listener with
                    // isConnectionBroken true before the open failure is thrown to the caller.
                    if (WmqReason.IsConnectionBroken(reason))
                    {
                        XMSException linked = (XMSException)(XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1107", null, null, null));
                        linked.LinkedException = mqex;

                        DriveExceptionListener(linked, true);
                    }

                    // The thrown error names the model queue, with the MQ detail kept as the
                    // linked exception.
                    XMSException xmse = (XMSException)(XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ2008", new object[] { temporaryModelQ }, null, null));
                    //The Exception linkages give more information for those who will look,
                    //but don't present it as the explicit reason that the open of the temporary queue failed
                    xmse.LinkedException = mqex;
                    if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                    throw xmse;
                }

                // The returned name is the one the queue manager generated, trimmed of surrounding
                // blanks.
                tempQName = mqod.ObjectName.Trim();
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "AccessTemporaryQueue(Phobj), queueName = ", tempQName);
            }
            return tempQName;

        } // private String AccessTemporaryQueue() 


        // ----------------------------------------------------------------------
        // Implementation of ProviderConnection interface
        // ----------------------------------------------------------------------

        /// <summary> Close the connection</summary>
        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

            // The same path as IDisposable.Dispose: MQDISC, then an XMSWMQ0019 exception if the
            // reason is not MQRC_NONE.
            Dispose(true);

            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }


        /// <summary> Create WMQ session</summary>
        /// <param name="properties"></param>
        /// <param name="ackMode"></param>
        /// <returns> WMQ session wrapped as ProviderSession</returns>
        public XMS.Provider.ProviderSession CreateSession(XmsPropertyContext properties, AcknowledgeMode ackMode)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateSession(XmsPropertyContext, AcknowledgeMode), AcknowledgeMode = ", ackMode);
            ThrowIfClosed();
            // The session receives this connection and uses its handle and options.
            ProviderSession sess = new WmqSession(this, ackMode, properties);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateSession(XmsPropertyContext, AcknowledgeMode)");
            return sess;
        }


        // ----------------------------------------------------------------------
        // WMQ Connection interface
        // ----------------------------------------------------------------------

        /// <summary>
        /// Create a temporary destination, Create and store the TemporaryQueue objects, since they must be closed with the conenction,
        /// No need to cache the WmqTemporaryTopic objects, because they are not cached at the queue manager
        /// </summary>
        /// <param name="destType">the destination type</param>
        /// <param name="propContext">the propertyContext</param>
        /// <returns>the temporary destination</returns>
        public WmqDestination CreateTemporaryDestination(int destType, XmsPropertyContext propContext)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateTemporaryDestination(int,XmsPropertyContext)");

            WmqDestination dest = null;

            // destType 1 makes a temporary queue and 2 a temporary topic; any other value returns
            // null without error.
            if (destType == 1) // queue
            {
                Phobj phobj = nmqiEnvironment.NewPhobj();
                // AccessTemporaryQueue opens the dynamic queue first, so a failed open throws
                // before anything is recorded.
                dest = new WmqTemporaryQueue(AccessTemporaryQueue(phobj), this, propContext);
                // add the temporary destination to the temp queue hashtable
                temporaryQueues.Add(dest, phobj);
            }
            else if (destType == 2) // topic
            {
                // setup the temporary topic name
                String systemName;
                bool retVal = true;

                systemName = GetStringProperty(WmqConstants.XMSC_WMQ_TEMP_TOPIC_PREFIX);

                // A null or empty prefix gives a name without the extra separator; null is also
                // turned into "" so Append adds nothing.
                if ((systemName == null) || (systemName.Equals("")))
                {
                    // no prefix, and no topic provided in properties, use the JMS default
                    retVal = false;
                    if (systemName == null)
                    {
                        systemName = "";
                    }
                }

                // Example: prefix "APP", hash code 12345 and counter 1 give "TEMP/APP/123451";
                // with no prefix the name is "TEMP/123451". The counter follows the hash code with
                // no separator.
                StringBuilder nameBuffer = new StringBuilder("TEMP/");
                nameBuffer.Append(systemName);
                if (retVal)
                {
                    nameBuffer.Append('/');
                }
                nameBuffer.Append(GetHashCode());
                nameBuffer.Append(temporaryDestinationNumber++);

                // Temporary topics are not put in temporaryQueues, so DeleteTemporaryDestination
                // finds no handle for them and returns without closing anything.
                dest = new WmqTemporaryTopic(nameBuffer.ToString(), this, propContext);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateTemporaryDestination(int,XmsPropertyContext)");

            return dest;
        }

        /// <summary> Delete a temporary destination.</summary>
        /// <param name="dest"></param>
        public void DeleteTemporaryDestination(XMS.Client.WMQ.Common.WmqDestination dest)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteTemporaryDestination(WmqDestination)");

            // The Hashtable indexer returns null for an unknown key, which leads to the
            // log-and-return branch below instead of an exception.
            Phobj phobj = (Phobj)temporaryQueues[dest];

            if (phobj == null)
            {
                // don't throw an exception. This queue will be removed when the connection closes
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "DeleteTemporaryDestination(WmqDestination dest),Failed to find temporary queue in Hashtable", dest);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "DeleteTemporaryDestination(WmqDestination)");

                return;
            }

            try
            {
                if (tc.DebugEnabled)
                {
                    if (phconn != null && phconn.HConn != null)
                        Tr.Debug(tc, "DeleteTemporaryDestination(WmqDestination dest),Hconn value = " + phconn.HConn.Value.ToString());
                    else
                        Tr.Debug(tc, "DeleteTemporaryDestination(WmqDestination dest),Hconn value is null ");
                }
                int closeOptions = MQC.MQCO_NONE;
                // Standard close the open temporary queue

                int completionCode, reason;
                // MQCO_NONE asks for a plain close of the handle obtained when the temporary queue
                // was created.
                nmqiMq.MQCLOSE(phconn.HConn, phobj, closeOptions, out completionCode, out reason);

                // Either a non-NONE reason or a non-OK completion code is treated as a failed
                // close.
                if ((reason != MQC.MQRC_NONE) || (completionCode != MQC.MQCC_OK))
                {
                    Hashtable ht = new Hashtable();
                    ht.Add("pHConn", phconn);
                    ht.Add("pHobj", phobj);
                    ht.Add("closeOptions", closeOptions);
                    ht.Add("reason", reason);
                    ht.Add("compcode", completionCode);

                    if (WmqReason.IsImpossibleReason(completionCode, reason))
                    {
                        FFDCFilter.WriteFFST("WmqConnection_DeleteTemporaryDestination", "XN001008", null, new Object[] { ht });
                    }
                    MQException mqex = null;
                    if (nmqiEnvironment.LastException != null)
                    {
                        mqex = new MQException(completionCode, reason, NmqiEnvironment.LastException);
                    }
                    else
                    {
                        mqex = new MQException(completionCode, reason);
                    }
                    // A connection-broken reason also notifies the listener with
                    // isConnectionBroken true before the delete failure is thrown.
                    if (WmqReason.IsConnectionBroken(reason))
                    {
                        XMSException linked = (XMSException)(XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1107", null, null, null));
                        linked.LinkedException = mqex;
                        DriveExceptionListener(linked, true);
                    }

                    // The thrown error names the destination, with the MQ detail kept as the
                    // linked exception.
                    XMSException xmse = (XMSException)(XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ2000", new object[] { dest.Name }, null, null));
                    //the Exception linkages give more information for those who will look,
                    //but don't present it as the reason that the close of the temporary queue failed
                    xmse.LinkedException = mqex;
                    if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                    throw xmse;
                }

                // The entry is removed only after a successful close, so after a failure the
                // handle stays in the table.
                temporaryQueues.Remove(dest);
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "DeleteTemporaryDestination(WmqDestination)");
            }
        } // public void DeleteTemporaryDestination(WmqDestination dest)

        /// <summary> Drive the exception listeners</summary>
        /// <param name="e"></param>
        /// <param name="isConnectionBroken"></param>
        public void DriveExceptionListener(XMSException e, bool isConnectionBroken)
        {
            if (tc.EntryEnabled)
                Tr.Entry(
                    tc,
                    "DriveExceptionListener(XMSException,bool), exception, connectionBroken ",
                    new Object[] { e, isConnectionBroken });

            // The listener runs synchronously on the caller's thread, so anything it throws
            // propagates to the caller; Consumer catches XMSException from this call. With no
            // listener the exception is only traced.
            if (this.exceptionListener != null)
            {
                this.exceptionListener.OnException(e, isConnectionBroken);
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "DriveExceptionListener(XMSException, Boolean) - No listener, Exception ignored", new Object[] { e });
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "DriveExceptionListener(XMSException,bool)");
        }


        /// <summary>Get HConn.</summary>
        public Hconn GetHconn()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetHconn()");
            // Returns the HConn that NmqiConnect filled in; before the connect it holds whatever
            // NewPhconn supplied.
            Hconn hconn = (Hconn)phconn.HConn;
            if (tc.EntryEnabled) Tr.Exit(tc, "GetHconn()");
            return hconn;
        }

        /// <summary>Get the WmqConnection.</summary>
        public WmqConnection GetConnection()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetConnection.get()");
            if (tc.EntryEnabled) Tr.Exit(tc, "GetConnection.get()");
            return this;
        }

        /// <summary>persistence from MQ Message Descriptor</summary>
        /// <returns>persistenceFromMD parameter</returns>
        public bool GetPersistenceFromMD()
        {
            return this.persistenceFromMD;
        }

        /// <summary> Get queue manager name or resolved queue manager name </summary>
        /// <returns> Queue mananger name or resolved name</returns>
        public String GetQueueManagerName()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetQueueManagerName()");

            string qmname = null;
            // Loaded lazily from the property on the first call, which the constructor makes
            // before connecting.
            if (queueManagerName == null)
            {
                queueManagerName = GetStringProperty(WmqConstants.XMSC_WMQ_QUEUE_MANAGER);
            }
            // First call records the configured name. If that name is null, originalQmgrName stays
            // null and the next call takes this branch again.
            if (originalQmgrName == null)
            {
                originalQmgrName = queueManagerName;
                qmname = queueManagerName;
            }
            else if (originalQmgrName == "" || originalQmgrName == "*" || originalQmgrName == null)
            {
                // For an original "" or "*", a client connection (connectionCd set) returns the
                // original wildcard, while a connection without one returns the resolved name.
                // Example: configured "*" resolved to "QM1" returns "*" with a client channel and
                // "QM1" otherwise.
                if (connectionCd == null)
                {
                    qmname = queueManagerName;
                }
                else
                {
                    qmname = originalQmgrName;
                }
            }
            else
            {
                // With an explicit configured name, queueManagerName is returned; after connect it
                // still holds that name because no substitution took place.
                qmname = queueManagerName;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetQueueManagerName(), returning queue manager name " + qmname);
            return qmname;
        }

        /// <summary> Get the connection name</summary>
        /// <returns></returns>
        public String ConnectionName
        {
            get
            {
                // Null-checked at each level, so this returns null rather than throwing when the
                // handle or name is missing; otherwise the name is trimmed.
                if ((phconn != null) && (phconn.HConn != null) && (phconn.HConn.Name != null))
                {
                    return phconn.HConn.Name.Trim();
                }
                return null;
            }
        }

        /// <summary> Get the connection UId</summary>
        /// <returns></returns>
        public String ConnectionUId
        {
            get
            {
                if ((phconn != null) && (phconn.HConn != null))
                {
                    return phconn.HConn.Uid;
                }
                return null;
            }
        }

        /// <summary> Get the NmqiConnectOptions </summary>
        /// <returns> NmqiConnectOptions </returns>
        public NmqiConnectOptions GetNmqiConnectOptions()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetNmqiConnectOptions()");

            try
            {

                // Built once and cached; later calls return the same object even if the properties
                // have changed since.
                if (nmqiConnectOptions == null)
                {
                    nmqiConnectOptions = nmqiEnvironment.NewNmqiConnectOptions();

                    String userid = GetStringProperty(XMSC.USERID);
                    nmqiConnectOptions.UserIdentifier = userid;

                    String password = GetStringProperty(XMSC.PASSWORD);
                    nmqiConnectOptions.Password = password;

                    // Always enable sharing, this will be overridden if the user specifies otherwise.
                    nmqiConnectOptions.SharingConversations = 999999999;

                    string CCDTurl = GetStringProperty(WmqConstants.XMSC_WMQ_CCDTURL);
                    // An empty CCDT URL is stored as null, so only a non-empty value reaches the
                    // options.
                    if (CCDTurl != null && CCDTurl.Equals(string.Empty))
                        CCDTurl = null;

                    nmqiConnectOptions.CCDTUrl = CCDTurl;

                    // Set the Qmgr CCSID
                    int qmgrccsid = GetIntProperty(WmqConstants.XMSC_WMQ_QMGR_CCSID);
                    nmqiConnectOptions.QueueManagerCCSID = qmgrccsid;

                    string requiredQmId = GetStringProperty(WmqConstants.XMSC_WMQ_REQUIRED_QUEUE_MANAGER_ID);
                    // A non-empty required queue manager id marks the options as a reconnect that
                    // must reach that specific queue manager.
                    if (!String.IsNullOrEmpty(requiredQmId))
                    {
                        nmqiConnectOptions.IsWasReconnectQmgr = true;
                        nmqiConnectOptions.ReconnectionQmId = requiredQmId;
                    }

                    String productIdentifier = GetProductIdentifier();
                    // Only client connection modes produce an identifier; for other modes the
                    // options keep their default.
                    if (productIdentifier != null)
                    {
                       nmqiConnectOptions.ExternalProductIdentifier = productIdentifier;
                    }

                    bool SSLCertRevoCheck = GetBooleanProperty(WmqConstants.XMSC_WMQ_SSL_CERT_REVOCATION_CHECK);
                    nmqiConnectOptions.SSLCertRevocationCheck = SSLCertRevoCheck;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetNmqiConnectOptions()");
            }

            return nmqiConnectOptions;
        }

        /// <summary> Get MQConnectOptions</summary>
        /// <returns> MQConnOptions</returns>
        public MQConnectOptions GetConnectOptions(bool fromSession)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetConnectOptions()");

            try
            {
                // A fresh MQCNO is built on each call. The constructor passes fromSession false,
                // and true reuses connectionCd near the end of this method.
                MQConnectOptions mqConnectOptions = nmqiEnvironment.NewMQCNO();

                MQSSLConfigOptions sslConfigOptions = null;

                MQChannelDefinition clientConn = null;

                MQBalanceOptions mqBalanceOptions = null;

                String userid = GetStringProperty(WmqConstants.XMSC_USERID);

                String password = GetStringProperty(WmqConstants.XMSC_PASSWORD);

                String appname = GetStringProperty(WmqConstants.XMSC_WMQ_APPNAME);

                String initialkey = GetStringProperty(WmqConstants.XMSC_INITIAL_KEY);

                // SSL related parameters 
                bool fipsRequired = GetBooleanProperty(WmqConstants.XMSC_WMQ_SSL_FIPS_REQUIRED);

                // SSL parameters specific to our managed SSL.
                String cryptoHardware = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_CRYPTO_HW);

                String sslKeyRepo = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_KEY_REPOSITORY);

                String sslKeyRepoPassword = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_KEY_REPOSITORY_PASSWORD);

                int keyResetCount = GetIntProperty(WmqConstants.XMSC_WMQ_SSL_KEY_RESETCOUNT);

                String sslCipherSpec = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_CIPHER_SPEC);

                String sslCipherSuite = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_CIPHER_SUITE);

                String encryptionKey = GetStringProperty(WmqConstants.XMSC_WMQ_ENCRYPTION_KEY);

                // These values are written onto the shared environment, not onto the options
                // object, so they also apply to anything else using this environment.
                if (sslKeyRepoPassword != null)
                    nmqiEnvironment.SslKeyRepositoryPassword = sslKeyRepoPassword;

                nmqiEnvironment.EncryptionKey = encryptionKey;

                // Code to set Outbound SNI information
                var outboundSNI = GetStringProperty(WmqConstants.XMSC_WMQ_OUTBOUND_SNI);
                if (!String.IsNullOrEmpty(outboundSNI))
                {
                    nmqiEnvironment.MQOutboundSNI = outboundSNI;

                }

                // the default cipher suite should null|""
                if (sslCipherSuite != null && sslCipherSuite.Length == 0)
                    sslCipherSuite = null;

                // translate the CipherSuite property into a CipherSpec,
                // this should NOT be set anywhere else.
                if (sslCipherSpec == null && sslCipherSuite != null)
                {
                    // Suite names map to spec names only when no spec was given. Example:
                    // "SSL_RSA_WITH_3DES_EDE_CBC_SHA" becomes "TLS_RSA_WITH_3DES_EDE_CBC_SHA" with
                    // FIPS required and "TRIPLE_DES_SHA_US" without; other suites go through
                    // SupportClass.GetCipherSpecValue.
                    if (sslCipherSuite == "SSL_RSA_WITH_3DES_EDE_CBC_SHA")
                    {
                        if (fipsRequired)
                            sslCipherSpec = "TLS_RSA_WITH_3DES_EDE_CBC_SHA";
                        else
                            sslCipherSpec = "TRIPLE_DES_SHA_US";
                    }
                    else if (sslCipherSuite == "SSL_RSA_WITH_DES_CBC_SHA")
                    {
                        if (fipsRequired)
                            sslCipherSpec = "TLS_RSA_WITH_DES_CBC_SHA";
                        else
                            sslCipherSpec = "DES_SHA_EXPORT";
                    }
                    else
                    {
                        sslCipherSpec = SupportClass.GetCipherSpecValue(sslCipherSuite);
                    }
                }

                int connOption = 0;

                // Share conversions
                int shareAllowed = GetIntProperty(WmqConstants.XMSC_WMQ_SHARE_CONV_ALLOWED);
                // Only WMQ_SHARE_CONV_ALLOWED_NO changes the options, by adding
                // MQCNO_NO_CONV_SHARING; YES and any other value leave them as they are.
                switch (shareAllowed)
                {
                    case WmqConstants.WMQ_SHARE_CONV_ALLOWED_NO:
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "GetConnectOptions(), setting options MQCNO_NO_CONV_SHARING");
                        {
                            connOption |= MQC.MQCNO_NO_CONV_SHARING;
                        }
                        break;
                    case WmqConstants.WMQ_SHARE_CONV_ALLOWED_YES:
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "GetConnectOptions(), WMQ_SHARE_CONV_ALLOWED_YES used. Not changing options");
                        break;
                }

                String hostConnection = GetStringProperty(WmqConstants.XMSC_WMQ_CONNECTION_NAME_LIST);

                int transportType = GetIntProperty(WmqConstants.XMSC_WMQ_CONNECTION_MODE);
                // Reconnect flags are added only for managed or unmanaged client modes. Any
                // exception from SetReconnectOptions is rewrapped as CWSMQ0049 with the original
                // as its cause.
                if ((transportType == WmqConstants.WMQ_CM_CLIENT) || (transportType == WmqConstants.WMQ_CM_UNMANAGED_CLIENT))
                {
                    try
                    {
                        connOption |= SetReconnectOptions();
                    }
                    catch (Exception e)
                    {
                        XMSException ex;
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Trying to use Client Reconnect feature on not supported WMQ Client version. Throwing exception");
                        ex = (XMSException)(XMSErrUtils.NewException(typeof(XMSException), "CWSMQ0049", null, e, null));
                        if (tc.DebugEnabled) Tr.Exception(tc, ex);
                        throw ex;
                    }
                }

                // Sharing-related bits are stripped from the user's connect options, so the
                // property cannot set them directly.
                int forbiddenMask = MQC.MQCNO_ALL_CONVS_SHARE | MQC.MQCNO_NO_CONV_SHARING |
                    MQC.MQCNO_HANDLE_SHARE_NONE | MQC.MQCNO_HANDLE_SHARE_BLOCK | MQC.MQCNO_HANDLE_SHARE_NO_BLOCK;

                // Example: if the property holds only MQCNO_HANDLE_SHARE_NO_BLOCK, masking leaves
                // 0 and the check below adds MQCNO_HANDLE_SHARE_BLOCK instead. The zero test looks
                // only at the masked user value, so BLOCK is added even when connOption already
                // has other flags.
                int options = (GetIntProperty(WmqConstants.XMSC_WMQ_CONNECT_OPTIONS)) & (~forbiddenMask);

                // Request blocking handle sharing if no other option has been requested
                if (options == 0)
                    options |= MQC.MQCNO_HANDLE_SHARE_BLOCK;

                connOption |= options;

                mqConnectOptions.Options = connOption;

                // Check if we should be using the default channel configuration or to use Client connection
                // Use client connectioon config if the user specified any of the properties separately.
                bool useClientConnection = false;
                // useBindings is true for every transport except WMQ_CM_BINDINGS, and it gates the
                // client-definition checks below.
                bool useBindings = transportType != WmqConstants.WMQ_CM_BINDINGS;
                if (useBindings)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetConnectOptions(), transport type not bindings, transport = " + transportType);

                    string hostName = GetStringProperty(WmqConstants.XMSC_WMQ_HOST_NAME);
                    string channel = GetStringProperty(WmqConstants.XMSC_WMQ_CHANNEL);
                    int port = GetIntProperty(WmqConstants.XMSC_WMQ_PORT);

                    // Check each property separately to see if we should be using the client conn defn
                    if (!"localhost".Equals(hostName) ||
                        !"SYSTEM.DEF.SVRCONN".Equals(channel) ||
                        XMSC.WMQ_DEFAULT_CLIENT_PORT != port ||
                       !"localhost(1414)".Equals(hostConnection))
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "GetConnectOptions(), Default options are not used. Using ClientConnDefn");
                        useClientConnection = true;
                    }
                }

                
                String ccdt = GetStringProperty(WmqConstants.XMSC_WMQ_CCDTURL);
                // An empty CCDT URL is treated as not set.
                if (ccdt != null && ccdt.Length == 0)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetConnectOptions(), CCDT url not set");
                    ccdt = null;
                }


                // With all defaults and no CCDT, the MQSERVER and then MQCHLLIB environment
                // settings are consulted. Only when both are absent is a client definition built
                // from the default values anyway.
                if ((ccdt == null) && useBindings && !useClientConnection)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetConnectOptions(), url null, transport non bindgs and client connDefn not set");

                    ccdt = nmqiEnvironment.Cfg.GetStringValue(MQClientCfg.ENV_MQSERVER);
                    if (ccdt == null)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "GetConnectOptions(), MQSERVER not set on environment");
                        ccdt = nmqiEnvironment.Cfg.GetStringValue(MQClientCfg.ENV_MQCHLLIB);

                        if (ccdt == null)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "GetConnectOptions(), MQCHLLIB not set on environment. setting Client conn defination to true");
                            useClientConnection = true;
                        }
                    }
                }


                if (useClientConnection)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetConnectOptions(), Using client conn defination");
                    ccdt = null;
                    // The explicit client channel definition is populated from properties in the
                    // steps below.
                    clientConn = nmqiEnvironment.NewMQCD();

                    String queueManager = GetStringProperty(WmqConstants.XMSC_WMQ_QUEUE_MANAGER);
                    // copy over the queue manager name
                    if (queueManager != null && queueManager != "")
                    {
                        // The name is ASCII-encoded into the fixed QMgrName buffer and padded with
                        // NULs. Because the byte count is the buffer length, for a buffer of n
                        // bytes a longer name is cut to its first n characters, and "QM1" becomes
                        // three letters followed by n - 3 zero bytes.
                        System.Text.Encoding.ASCII.GetBytes(queueManager.PadRight(clientConn.QMgrName.Length, '\u0000'), 0, clientConn.QMgrName.Length, clientConn.QMgrName, 0);
                    }


                    String localAddress = GetStringProperty(WmqConstants.XMSC_WMQ_LOCAL_ADDRESS);
                    // Setting a local address also raises the definition to MQCD version 7.
                    if (localAddress != null && !localAddress.Equals(""))
                    {
                        clientConn.LocalAddress = localAddress;
                        clientConn.Version = MQC.MQCD_VERSION_7;
                    }

                    // The user id and password use the same NUL-padded, length-capped ASCII copy
                    // as the queue manager name.
                    if (userid != null && userid != "")
                    {
                        System.Text.Encoding.ASCII.GetBytes(userid.PadRight(clientConn.RemoteUserIdentifier.Length, '\u0000'), 0, clientConn.RemoteUserIdentifier.Length, clientConn.RemoteUserIdentifier, 0);
                    }
                    if (password != null && password != "")
                    {
                        System.Text.Encoding.ASCII.GetBytes(password.PadRight(clientConn.RemotePassword.Length, '\u0000'), 0, clientConn.RemotePassword.Length, clientConn.RemotePassword, 0);
                    }

                    // The compression lists are copied into new ArrayLists rather than shared with
                    // the property value.
                    ICollection headerCompList = (ICollection)GetObjectProperty(WmqConstants.XMSC_WMQ_HEADER_COMP);
                    if (headerCompList != null)
                    {
                        clientConn.HdrCompList = new ArrayList(headerCompList);
                    }

                    ICollection msgCompList = (ICollection)GetObjectProperty(WmqConstants.XMSC_WMQ_MSG_COMP);
                    if (msgCompList != null)
                    {
                        clientConn.MsgCompList = new ArrayList(msgCompList);
                    }

                    // Setup the channel connection names
                    //WMQ Client Reconnection
                    // Set the connectioname from Reconnect options property and not XMSC_WMQ_HOSTNAME and XMSC_WMQ_PORT properties
                    // MQ Client will try all the possible combination of host(port) names specified in the Reconnect options string
                    // during client reconnection.
                    if (hostConnection != "localhost(1414)")
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Reconnection Enabled, so setting the connection name from the WMQ_CONNECTION_NAME_LIST", hostConnection);

                        if (hostConnection != null && !hostConnection.Equals(""))
                        {
                            clientConn.ConnectionName = hostConnection.Trim();
                        }
                        else if (tc.DebugEnabled)
                        {
                            Tr.Warning(tc, "connectioname should not be null, connection cannot be establised. Something gone wrong while setting connectioname", hostConnection);
                        }
                    }
                    else
                    {
                        // Otherwise the name is built as host(port); for example host "hostA" and
                        // port 1415 give "hostA(1415)".
                        StringBuilder connectionNameBuilder = new StringBuilder();
                        connectionNameBuilder.Append(GetStringProperty(WmqConstants.XMSC_WMQ_HOST_NAME));
                        connectionNameBuilder.Append('(');
                        connectionNameBuilder.Append(GetStringProperty(WmqConstants.XMSC_WMQ_PORT));
                        connectionNameBuilder.Append(')');
                        clientConn.ConnectionName = connectionNameBuilder.ToString();
                    }

                    clientConn.ChannelName = GetStringProperty(WmqConstants.XMSC_WMQ_CHANNEL);

                    // The maximum message length is fixed at 100 * 1024 * 1024 = 104857600 bytes,
                    // and sharing is requested at 999999999 as in the NMQI options.
                    clientConn.MaxMessageLength = 100 * 1024 * 1024;
                    clientConn.SharingConversations = 999999999;

                    // Security, receive and send exits are copied from properties; see SetExits.
                    SetExits(clientConn);

                    if (sslCipherSpec != null)
                    {
                        clientConn.SSLCipherSpec = sslCipherSpec;
                    }
                    String sslPeerName = GetStringProperty("XMSC_WMQ_SSL_PEER_NAME");
                    if (sslPeerName != null && sslPeerName.Length > 0)
                    {
                        clientConn.SSLPeerName = sslPeerName;
                    }
                    mqConnectOptions.ClientConn = clientConn;

                    //Setup the connection tag.
                    byte[] connTag = GetBytesProperty(WmqConstants.XMSC_WMQ_CONNECTION_TAG);
                    mqConnectOptions.ConnTag = connTag;
                }

                // setup SSLConfigOptions
                if ((cryptoHardware != null && cryptoHardware.Length > 0) ||
                    (sslKeyRepo != null && sslKeyRepo.Length > 0) ||
                    (keyResetCount != 0) ||
                    fipsRequired)
                {

                    sslConfigOptions = nmqiEnvironment.NewMQSCO();
                    if ((cryptoHardware != null) && (cryptoHardware.Length > 0))
                    {
                        sslConfigOptions.CryptoHardware = cryptoHardware;
                    }
                    if ((sslKeyRepo != null) && (sslKeyRepo.Length > 0))
                    {
                        sslConfigOptions.KeyRepository = sslKeyRepo;
                    }
                    if ((sslKeyRepoPassword != null) && (sslKeyRepoPassword.Length > 0))
                    {
                        sslConfigOptions.KeyRepoPassword = sslKeyRepoPassword;
                    }
                    sslConfigOptions.KeyResetCount = keyResetCount;

                    // FIPS is passed as an integer flag: 1 when required, 0 otherwise.
                    int fipsOption = ((fipsRequired == false) ? 0 : 1);
                    sslConfigOptions.FipsRequired = fipsOption;

                    //Client certificate label setup
                    String certLabel = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_CLIENT_CERT_LABEL);
                    if (certLabel != null)
                    {
                        // The label is ASCII-encoded into a new buffer the size of
                        // CertificateLabel and padded with NULs; longer labels are cut to that
                        // size.
                        Byte[] byteCertLabel = new Byte[sslConfigOptions.CertificateLabel.Length];
                        System.Text.Encoding.ASCII.GetBytes(certLabel.PadRight(sslConfigOptions.CertificateLabel.Length, '\u0000'), 0, byteCertLabel.Length, byteCertLabel, 0);
                        sslConfigOptions.CertificateLabel = byteCertLabel;
                    }

                    // Setup SSL CipherSuite configuration only if using TCP, when using Client Channel Definition
                    // or it has been specified through the properties
                    if ((!useClientConnection) || ((clientConn!= null) && (clientConn.SSLCipherSpec != null) && (clientConn.SSLCipherSpec.Length > 0)
                        && useClientConnection)
                        || (sslKeyRepo!=null && (!useClientConnection)))
                    {
                        if (sslKeyRepo == null)
                        {
                            sslConfigOptions.KeyRepository = sslKeyRepo = "*SYSTEM";
                        }

                        // The managed client gets the MQSCO object directly. Other transports get
                        // an unmanaged copy whose pointer is kept in sslConfigPtr, and the
                        // constructor frees it after connecting.
                        if (transportType == WmqConstants.WMQ_CM_CLIENT)
                        {
                            mqConnectOptions.SslConfigOptions = sslConfigOptions;
                        }
                        else
                        {
                            int size = System.Runtime.InteropServices.Marshal.SizeOf(sslConfigOptions.StructMQSCO);
                            this.sslConfigPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(size);
                            System.Runtime.InteropServices.Marshal.StructureToPtr(sslConfigOptions.StructMQSCO, this.sslConfigPtr, true);

                            mqConnectOptions.SSLConfigPtr = this.sslConfigPtr;
                        }
                    }
                }

                // Without an explicit client definition, a session reuses the first connection's
                // channel with MQCNO_USE_CD_SELECTION. The first connect instead passes an empty
                // definition flagged output-only, which the connect fills in for the constructor
                // to clone.
                if (!useClientConnection)
                {
                    // in the case of connection pass the pre-configured client connection definition to reduce the repeat work cycle
                    if (fromSession)
                    {
                        if (connectionCd != null)
                        {
                            mqConnectOptions.ClientConn = connectionCd.Clone();
                        }                        
                        mqConnectOptions.Options |= MQC.MQCNO_USE_CD_SELECTION;
                    }
                    else
                    {
                        // Pass an empty client connection definition, used for output only
                        MQChannelDefinition emptyClientConn = new MQChannelDefinition();
                        mqConnectOptions.ClientConn = emptyClientConn;

                        mqConnectOptions.Options |= MQC.MQCNO_CD_FOR_OUTPUT_ONLY;
                    }
                }

                // Security parameters are sent when the user id is non-blank or an initial key is
                // set; otherwise SecurityParms is cleared to null.
                if ((userid != null && userid.Trim().Length > 0)   ||
                    (initialkey != null && initialkey.Length > 0))
                {
                    MQConnectionSecurityParameters mqConnSecParms = nmqiEnvironment.NewMQCSP();

                    mqConnSecParms.Version = MQC.MQCSP_VERSION_3;

                    if (userid != null && userid.Trim().Length > 0)
                    {
                        if (tc.DebugEnabled)Tr.Debug(tc, "Userid that is set to MQ ConnectionSecurityParams", XMSC.USERID, userid);
                        string pwd = null;
                        if (password != null)
                        {
                            // The trace gets a string of 'x' characters as long as the password
                            // instead of the password itself.
                            StringBuilder xString = new StringBuilder();
                            for (int ic = 0; ic < password.Length; ic++)
                            {
                                xString.Append("x");
                            }
                            pwd = xString.ToString();
                        }
                        if (tc.DebugEnabled) Tr.Debug(tc, "Password that is set to MQ ConnectionSecurityParams", XMSC.PASSWORD, pwd);
                        // The user id is trimmed, while the password is passed exactly as given.
                        mqConnSecParms.UserId = userid.Trim();
                        mqConnSecParms.Password = password;
                        mqConnSecParms.AuthenticationType = MQC.MQCSP_AUTH_USER_ID_AND_PWD;
                    }
                    

                    if (initialkey != null && initialkey.Length > 0)
                    {
                        mqConnSecParms.InitialKey = initialkey;
                    }

                    // Copy the handle to the connect options
                    mqConnectOptions.SecurityParms = mqConnSecParms;
                }
                else
                {
                    mqConnectOptions.SecurityParms = null;
                }

                // The options start at version 5 and move to version 7 only when an application
                // name is supplied.
                mqConnectOptions.Version = MQC.MQCNO_VERSION_5;
                if (appname != null)
                {
                    mqConnectOptions.ApplName = appname;
                    mqConnectOptions.Version = MQC.MQCNO_VERSION_7;
                }
                else
                    mqConnectOptions.ApplName = null;

                int balappType = GetIntProperty(WmqConstants.XMSC_BALANCE_APPLICATION_TYPE);
                int balancingTimeout = GetIntProperty(WmqConstants.XMSC_BALANCING_TIMEOUT);
                int balSecurityOptions = GetIntProperty(WmqConstants.XMSC_WMQ_BALANCING_OPTIONS);

                // Balancing options are built only when a value differs from its default (type 0,
                // options 0, timeout -1); for example, a timeout of 30 alone is enough.
                if ((balappType != 0) ||
                    (balSecurityOptions != 0) ||
                    (balancingTimeout != -1))
                {
                    mqBalanceOptions = nmqiEnvironment.NewMQBNO();
                    mqBalanceOptions.Type = balappType;
                    mqBalanceOptions.Timeout = balancingTimeout;
                    mqBalanceOptions.BalanceOptions = balSecurityOptions;

                    if (transportType == WmqConstants.WMQ_CM_CLIENT)
                    {
                        mqConnectOptions.MQBalanceConfigOptions = mqBalanceOptions;
                    }
                    else
                    {
                        // For non-CLIENT transports the balancing options are marshalled into a
                        // new unmanaged block whose pointer is passed through BalanceParmsPtr.
                        IntPtr balancingParmsPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(mqBalanceOptions.StructMQBO));
                        System.Runtime.InteropServices.Marshal.StructureToPtr(mqBalanceOptions.StructMQBO, balancingParmsPtr, false);

                        mqConnectOptions.BalanceParmsPtr = balancingParmsPtr;
                    }

                    if (tc.DebugEnabled) Tr.Debug(tc, "Resolved Balance Options", new object[] { mqBalanceOptions.Type, mqBalanceOptions.Timeout, mqBalanceOptions.BalanceOptions });
                }

                return mqConnectOptions;

            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetConnectOptions()");
            }
        }

        /// <summary>
        /// to set the client reconnect options to support advanced functions
        /// </summary>
        public int SetReconnectOptions()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetReconnectOptions()");

            // Maps the reconnect property to MQCNO flags. The two reconnect modes also copy the
            // reconnect timeout into nmqiConnectOptions, so that object must already exist. Value
            // 2 yields MQCNO_RECONNECT_DISABLED, 0 yields MQCNO_NONE, and any unlisted value
            // returns 0.
            int options = 0;
            switch (GetIntProperty(WmqConstants.XMSC_WMQ_CLIENT_RECONNECT_OPTIONS))
            {
                case MQC.MQCNO_RECONNECT_Q_MGR:
                    // If this option is specifed.
                    // Client to reconnect to same, or standby queue manager instance only
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "WMQ_CLIENT_RECONNECT_Q_MGR option is set for WMQ_CLIENT_RECONNECT_OPTIONS");
                    options |= MQC.MQCNO_RECONNECT_Q_MGR;

                    nmqiConnectOptions.ReconnectionTimeout = (GetIntProperty(WmqConstants.XMSC_WMQ_CLIENT_RECONNECT_TIMEOUT));
                    break;
                case MQC.MQCNO_RECONNECT:
                    // WMQ_CLIENT_RECONNECT_TIMEOUT option will set the reconnect timeout if this option is specifed.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "WMQ_CLIENT_RECONNECT option is set for WMQ_CLIENT_RECONNECT_OPTIONS");
                    options |= MQC.MQCNO_RECONNECT;

                    nmqiConnectOptions.ReconnectionTimeout = (GetIntProperty(WmqConstants.XMSC_WMQ_CLIENT_RECONNECT_TIMEOUT));
                    break;
                case 2: // reconnect disabled
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "WMQ_CLIENT_RECONNECT_OPTIONS is set as WMQ_CLIENT_RECONNECT_DISABLED, so do not set ReconnectionTimeout");
                    options |= MQC.MQCNO_RECONNECT_DISABLED;
                    break;
                case 0: // reconnect as default
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "WMQ_CLIENT_RECONNECT_OPTIONS is set as WMQ_CLIENT_RECONNECT_AS_DEF, default option, which is disabled");
                    options |= MQC.MQCNO_NONE;
                    break;

            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetReconnectOptions()");

            return options;
        }


        /// <summary> Return copy of input String trimmed/padded to length </summary>
        private String MakeFixedLengthStrings(string input, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MakeFixedLengthStrings(String,int)");

            string returnVal = input;
            if (tc.EntryEnabled) Tr.Exit(tc, "MakeFixedLengthStrings(String,int)");
            return returnVal;
        }


        /// <summary>Remove a WmqAsyncConsumer</summary>
        public void RemoveAsyncConsumer()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveAsyncConsumer()");

            // Forwards to the shadow, which keeps the async consumer count.
            helper.RemoveAsyncConsumer();

            if (tc.EntryEnabled) Tr.Exit(tc, "RemoveAsyncConsumer()");
        }

        /// <summary>resume async service</summary>
        public void ResumeAsyncService()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveAsyncService()");

            // Forwards to the shadow. The ExceptionListener setter pairs this with
            // SuspendAsyncService around each MQCB call.
            helper.ResumeAsyncService();

            if (tc.EntryEnabled) Tr.Exit(tc, "RemoveAsyncService()");
        }

        /// <summary>
        /// Callback method for asynchrous message delivery - drives asynchronous message delivery, only used for onException
        /// </summary>
        /// <param name="hconn"></param>
        /// <param name="mqmd"></param>
        /// <param name="mqgmo"></param>
        /// <param name="pBuffer"></param>
        /// <param name="mqcbc"></param>
        public void Consumer(Phconn hconn, MQMessageDescriptor mqmd, MQGetMessageOptions mqgmo, byte[] pBuffer, MQCBC mqcbc)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Consumer(Hconn, MQMessageDescriptor, MQGetMessageOptions, Byte[], MQCBC)");

            try
            {

                // This object is registered only as an event handler, so message-removed and
                // message-not-removed call types are recorded in an FFST and ignored.
                int calltype = mqcbc.CallType;
                if (MQC.MQCBCT_MSG_REMOVED == calltype)
                {
                    FFDCFilter.WriteFFST(
                        "WmqConnection_Consume(Hconn,MQMD,MQGMO,ByteNuffer,MQCBC)",
                        "XN001004", this,
                        new Object[] { calltype });
                    return;
                }
                else if (MQC.MQCBCT_MSG_NOT_REMOVED == calltype)
                {
                    FFDCFilter.WriteFFST(
                        "WmqConnection_Consume(Hconn,MQMD,MQGMO,ByteNuffer,MQCBC)",
                        "XN001005", this,
                        new Object[] { calltype });
                    return;
                }
                else if (MQC.MQCBCT_EVENT_CALL == calltype)
                {
                    // An event call carries the connection's completion and reason codes. They
                    // become an XMSWMQ2014 exception with both codes as inserts and the
                    // MQException linked.
                    int reason = mqcbc.Reason;
                    int completionCode = mqcbc.CompCode;
                    //We got an event (this is probably always a connection broken, drive the listener)
                    Hashtable ht = new Hashtable();
                    ht.Add("Connection", this);
                    ht.Add("Reason", reason);
                    ht.Add("Compcode", completionCode);
                    ht.Add("Hconn", hconn);

                    if (WmqReason.IsImpossibleReason(completionCode, reason))
                    {
                        FFDCFilter.WriteFFST(
                            "WMQConnection_Consumer()",
                            "XN001006", this,
                            new Object[] { ht });
                    }

                    MQException mqex = null;
                    if (nmqiEnvironment.LastException != null)
                    {
                        mqex = new MQException(completionCode, reason, NmqiEnvironment.LastException);
                    }
                    else
                    {
                        mqex = new MQException(completionCode, reason);
                    }
                    XMSException linked =
                        (XMSException)
                            (XMSErrUtils.NewException(typeof(XMSException),
                                "XMSWMQ2014",
                                new object[] { completionCode, reason }, null, null));
                    linked.LinkedException = mqex;

                    try
                    {
                        // Whether the reason counts as connection-broken decides the flag the
                        // listener receives.
                        this.DriveExceptionListener(linked, WmqReason.IsConnectionBroken(reason));
                    }
                    catch (XMSException exori)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, exori);
                        ht = new Hashtable();
                        ht.Add("Exception1", linked);
                        ht.Add("Exception2", exori);

                        FFDCFilter.WriteFFST(
                            "WmqConnection_Consume(Hconn,MQMD,MQGMO,ByteNuffer,MQCBC)",
                            "XN001007", this,
                            new Object[] { ht });
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Consumer(Hconn, MQMessageDescriptor, MQGetMessageOptions, Byte[], MQCBC)");
            }

        }

        /// <summary>Start the WmqAsyncConsumerHelper thread</summary>
        public void Start()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
            // Forwards to the shadow, which owns the async delivery state; Stop does the same.
            helper.Start();
            if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
        }

        /// <summary>Stop the connection</summary>
        public void Stop()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");

            helper.Stop();

            if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
        }

        /// <summary>suspend async service</summary>
        public void SuspendAsyncService()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SuspendAsyncService()");

            helper.SuspendAsyncService();

            if (tc.EntryEnabled) Tr.Exit(tc, "SuspendAsyncService()");
        }

        /// <summary>Throw an exception if the connection is closed</summary>
        public void ThrowIfClosed()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ThrowIfClosed()");

            if (tc.EntryEnabled) Tr.Exit(tc, "ThrowIfClosed()");
        }

        /// <summary> Return displayable form of WmqConnection - this will be used in all messages for this class</summary>
        /// <returns> String form of object</returns>
        public override String ToString()
        {
            // Fields are appended without separators, so the result is one run-on line.
            StringBuilder sb = new StringBuilder();
            sb.Append("Instance = " + base.ToString());

            sb.Append("connectionId = " + connectionId);
            sb.Append("connectOptions = " + connectOptions);
            sb.Append("exceptionListener = " + exceptionListener);
            sb.Append("helper = " + helper);
            sb.Append("queueManagerName = " + queueManagerName);
            sb.Append("temporaryDestinationNumber = " + temporaryDestinationNumber);
            sb.Append("temporaryModelQ = " + temporaryModelQ);
            sb.Append("tempQPrefix = " + tempQPrefix);

            return sb.ToString();
        }

        #region Sept 2009 Functionality ************************************************************************************************

        /// <summary> Get Product Identifier for clients</summary>
        /// <returns>product indetifier </returns>
        private String GetProductIdentifier()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetProductIdentifier()");
            
            string productIdentifier = null;

            // Unmanaged client mode gives "MQXU" plus the version text, managed client mode gives
            // the "MQXM" constant plus the version, and any other mode returns null.
            int connectionMode = GetIntProperty(WmqConstants.XMSC_WMQ_CONNECTION_MODE);
            if (WmqConstants.WMQ_CM_UNMANAGED_CLIENT == connectionMode)
            {
                productIdentifier = "MQXU" + XMSClasses.GetVersionInfo();
            }
            else if (WmqConstants.WMQ_CM_CLIENT == connectionMode)
            {
                productIdentifier = WmqConnection.IBM_WMQ_XMS_PRODID_FOR_V6LEG + XMSClasses.GetVersionInfo();
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetProductIdentifier(), Product identifier = " + productIdentifier);
            return productIdentifier;
        }
        
        ///<summary> Adds an async consumer  </summary>
        public void AddAsyncConsumer()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "AddAsyncConsumer()");
            // Forwards to the shadow; RemoveAsyncConsumer undoes it.
            helper.AddAsyncConsumer();
            if (tc.EntryEnabled)
                Tr.Exit(tc, "AddAsyncConsumer()");
        }

        /// <summary>
        /// Queue cache as long as its not already there.
        /// </summary>
        /// <param name="phobj"></param>
        /// <param name="qmgrName"></param>
        /// <param name="queueName"></param>
        /// <param name="selector"></param>
        /// <param name="options"></param>
        public void AddQueueToCache(Phobj phobj, String qmgrName, String queueName, String selector, int options)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "AddQueueToCache(Phobj, string, string, string, int)");
            if (tc.EntryEnabled)
                Tr.Exit(tc, "AddQueueToCache(Phobj, string, string, string, int)");
        } //public void AddQueueToCache( Phobj phobj, String qmgrName, String queueName, String selector, int options )

        /// <summary>Get queue from cache.</summary>
        /// <returns> phobj - if found in cache, else null</returns>
        public Phobj GetQueueFromCache(String qmgrName, String queueName, String selector, int options)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetQueueFromCache(string, string , string , int)");
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetQueueFromCache(string, string , string , int)");
            return null;
        } //public Phobj GetQueueFromCache( String qmgrName, String queueName, String selector, int options )

        /// <summary> Operation Finished - checks if the cache should shrink</summary>
        public bool RemoveQueueFromCache(Phobj phobj)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveQueueFromCache(Phobj phobj)");

            bool removed = true;
            if (tc.EntryEnabled) Tr.Exit(tc, "RemoveQueueFromCache(Phobj phobj), returning true");

            return removed;
        } //public bool RemoveQueueFromCache( Phobj phobj ) 

        /// <summary> Whether the async service is running </summary>
        /// <returns></returns>
        public bool IsAsyncRunning()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsAsyncRunning()");
            // Reports the shadow's view of whether async delivery is running.
            bool _sasenabled = helper.IsAsyncRunning();
            if (tc.EntryEnabled)
                Tr.Exit(tc, "IsAsyncRunning(), returning " + _sasenabled);
            return _sasenabled;
        }

        ///<summary> Checks for subscription inuse.  </summary>
        public bool IsSubscriptionInUse(String subscriptionName)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsSubscriptionInUse(string)", "subscription name = " + subscriptionName);

            bool retval = false;

            if (tc.EntryEnabled) Tr.Exit(tc, "IsSubscriptionInUse(string), returning false");

            return retval;
        } //public bool IsSubscriptionInUse( String subscriptionName )

        /// <summary> Remove a subscription </summary>
        /// <param name="subscriptionName"></param>
        public void RemoveSubscription(String subscriptionName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveSubscription(string)");

            if (tc.EntryEnabled) Tr.Exit(tc, "RemoveSubscription(string)");
        } //public void RemoveSubscription(String subscriptionName)
        #endregion


        #region InboundXACoordinator methods ****** Unused In Native XMS.NET ***********************************

        /// <summary>Operation that was completed</summary>
        /// <param name="operation"></param>
        /// <param name="syncpoint"></param>
        public void OperationPerformed(Operation operation, bool syncpoint)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "OperationPerformed(Operation, bool )");
            if (tc.EntryEnabled)
                Tr.Exit(tc, "OperationPerformed(Operation, bool )");
        } //public void OperationPerformed( Operation operation, bool syncpoint ) 

        #endregion

        /// <summary>
        /// Decrement close counter
        /// </summary>
        public void DecrementCloseCounter()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DecrementCloseCounter()");

            helper.DecrementCloseCounter();

            if (tc.EntryEnabled) Tr.Exit(tc, "DecrementCloseCounter()");
        }

        /// <summary>
        /// Increment close counter
        /// </summary>
        public void IncrementCloseCounter()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IncrementCloseCounter()");

            helper.IncrementCloseCounter();

            if (tc.EntryEnabled) Tr.Exit(tc, "IncrementCloseCounter()");
        }

        /// <summary> Get WmqCommonConnection.Hconn</summary>
        /// <returns></returns>
        public Hconn Hconn
        {
            get
            {
                // Same HConn that GetHconn returns, without trace entries.
                return phconn.HConn;
            }
        }

        /// <summary> Get NMQIEnvironmnet</summary>
        /// <returns></returns>
        public NmqiEnvironment NmqiEnvironment
        {
            get
            {
                return nmqiEnvironment;
            }

        }

        ///<summary> Get WmqCommonConnection.NmqiMQ</summary>      
        public NmqiMQ NmqiMQ
        {
            get
            {
                return nmqiMq;
            }
        }

        ///<summary> Get WmqCommonConnection.Transacted</summary>    
        public bool Transacted
        {
            get
            {
                // Always false for this connection.
                return false; //not yet supported
            }
        }

        #region Implementating IDisposable function

        /// <summary>
        /// Explicit interface member, so it is reachable only through an IDisposable reference; it
        /// does the same as Close.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
            Dispose(true);
            if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
        }

        #endregion

        /// <summary>
        /// DISC the handle with the queue manager
        /// </summary>
        /// <param name="fromDispose"></param>
        public void Dispose(bool fromDispose)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");

            //send disconnect regardless of state - shouldn't happen anyway
            int completionCode, reason;
            // MQDISC is issued on every call. Only the reason code is checked, and only when
            // fromDispose is true; both callers in this class pass true.
            nmqiMq.MQDISC(phconn, out completionCode, out reason);

            if (fromDispose)
            {
                if (reason != MQC.MQRC_NONE)
                { // It wasn't OK, so report the problem
                    if (WmqReason.IsImpossibleReason(completionCode, reason))
                    {
                        Hashtable ht = new Hashtable();
                        ht.Add("Reason", reason);
                        ht.Add("CompCode", completionCode);
                        ht.Add("Queuemanager", queueManagerName);
                        ht.Add("hconn", phconn.HConn);

                        FFDCFilter.WriteFFST("WmqConnection_Close()",
                        "XN001002", (XmsPropertyContext)(null), new Object[] { ht });
                    }

                    MQException mqex = null;
                    if (NmqiEnvironment.LastException != null)
                    {
                        mqex = new MQException(completionCode, reason, NmqiEnvironment.LastException);
                    }
                    else
                    {
                        mqex = new MQException(completionCode, reason);
                    }

                    // The error names the queue manager, connection mode and host name read from
                    // properties, with the MQ detail kept as the linked exception.
                    XMSException xmse = (XMSException)(XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ0019", new object[] { queueManagerName, GetStringProperty(XMSC.WMQ_CONNECTION_MODE), GetStringProperty(XMSC.WMQ_HOST_NAME) }, null, null));
                    //the Exception linkages give more information for those who will look,
                    //but don't present it as the reason that the close failed
                    xmse.LinkedException = mqex;

                    throw xmse;
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
        }

        /// <summary>
        /// Sets the Security and User exits on the Transport.
        /// </summary>
        /// <param name="clientConn">Client channel options</param>
        internal void SetExits(MQChannelDefinition clientConn)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetExits");

            // prop is reused for each exit name and its initialisation data in turn.
            string prop = "<unset>";
            try
            {

                // Setup security exit parameters.
                prop = (String)GetStringProperty(WmqConstants.XMSC_WMQ_SECURITY_EXIT);

                // Each exit is set only when its property is non-blank, and values are trimmed.
                // Its user data is read only when the exit itself is set, so data without an exit
                // is ignored.
                if (prop != null && prop.Trim().Length > 0)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "setting up security exits");
                    clientConn.SecurityExit = prop.Trim();

                    //Initialize data
                    prop = (String)GetStringProperty(WmqConstants.XMSC_WMQ_SECURITY_EXIT_INIT);
                    if (prop != null && prop.Trim().Length > 0)
                    {
                        clientConn.SecurityUserData = prop.Trim();
                    }
                }


                //send receive exit
                prop = null;
                prop = (String)GetStringProperty(WmqConstants.XMSC_WMQ_RECEIVE_EXIT);

                if (prop != null && prop.Trim().Length > 0)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "setting up receive exit");
                    clientConn.ReceiveExit = prop.Trim();

                    //Initialize data
                    prop = (String)GetStringProperty(WmqConstants.XMSC_WMQ_RECEIVE_EXIT_INIT);

                    if (prop != null && prop.Trim().Length > 0)
                    {
                        // Receive and send user data are stored as one-element arrays, while
                        // security user data is a single string.
                        clientConn.ReceiveUserDatas = new string[1];
                        clientConn.ReceiveUserDatas[0] = prop.Trim();
                    }
                }


                //send exit
                prop = null;
                prop = (String)GetStringProperty(WmqConstants.XMSC_WMQ_SEND_EXIT);

                if (prop != null && prop.Trim().Length > 0)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "setting up send exit");
                    clientConn.SendExit = prop.Trim();

                    //Initialize data
                    prop = (String)GetStringProperty(WmqConstants.XMSC_WMQ_SEND_EXIT_INIT);

                    if (prop != null && prop.Trim().Length > 0)
                    {
                        clientConn.SendUserDatas = new string[1];
                        clientConn.SendUserDatas[0] = prop.Trim();
                    }
                }
            }
            finally
            {
                if (tc.DebugEnabled) Tr.Exit(tc, "SetExits");
            }

        }
        #region Private Data

        // These constants are core connection pass through that are not exposed as WMQ constants
        private String[] connectionModeMapppings =
            { "Bindings", // 0
              "Client", // 1
              "DirectTCPIP", // 2
              "UNKNOWN", // 3
              "DirectHTTP", // 4
              "ClientUnmanged", // 5
              "UNKNOWN", // 6, 
              "UNKNOWN", // 7, 
              "ClientThenBindings", // 8 
              "Managed"
            };
        #endregion
    }
}
