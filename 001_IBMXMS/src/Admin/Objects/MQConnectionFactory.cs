/*
 * Builds a connection-factory administration object for the WMQ connection type. The constructor
 * first writes a full set of default properties, then obtains the provider instance and tags the
 * object with an admin type, then calls the inherited SetProviderFactory. Because of this order,
 * the later steps run against a fully populated property table. The "version" property can be
 * written only through SetVersion, and only while SetDefaultProperties holds the
 * versionChangeAllowed window open. TransportType reads back the connection mode that the defaults
 * set.
 */
using System;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Admin.Objects
{
    /// <summary> This class represents an XMS ConnectionFactory for the implementation
    /// of XMS over WebSphere MQ
    /// </summary>
    public class MQConnectionFactory : XmsConnectionFactoryImpl
    {
        /// <summary>
        /// Trace component for this class under the WMQClient group. Every Tr call below is gated
        /// on EntryEnabled or DebugEnabled, so with tracing off each call costs only a flag check.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(MQConnectionFactory), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// WMQ connection type variable.
        /// </summary>
        protected String connectionTypeName = "IBM.XMS.Client.WMQ";

        /// <summary>
        /// The same number is stored as XMSC_CONNECTION_TYPE and passed to
        /// XMSFactoryFactory.GetInstance, so the stored property and the provider lookup name one
        /// connection type.
        /// </summary>
        private const int connectionType = 1;
        protected bool mselSet    = false;
        protected bool bverSet    = false;
        protected bool portSet    = false;
        /// <summary>
        /// Guard read by SetVersion. It is false except for the brief window around the SetVersion
        /// call in SetDefaultProperties.
        /// </summary>
        private bool versionChangeAllowed = false;

        /// <summary>
        /// Constructor for this class.
        /// </summary>
        public MQConnectionFactory()
            : base()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MQConnectionFactory_ctor()");

            // Defaults must be in place before the provider lookup and the admin-type tag, which
            // run against the populated table.
            SetDefaultProperties();

            InitialiseMQConnectionFactory();

            SetProviderFactory();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MQConnectionFactory_ctor()");

        }

        /// <summary>
        /// Throws XMSException XMSMQ0012 whenever versionChangeAllowed is false, so in practice the
        /// version is set only from SetDefaultProperties.
        /// </summary>
        private void SetVersion(int version)
        {
            if (!versionChangeAllowed)
                throw XMSErrUtils.NewException(typeof(XMSException), "XMSMQ0012", null, null, null);
            
            if (tc.DebugEnabled) Tr.Debug(tc, "Version = " + version);
            
            SetIntProperty("version", version);
        }

        /// <summary>
        /// Assigns the default properties for this connection factory.
        /// </summary>
        private void SetDefaultProperties()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetDefaultProperties()");

            // Set the connection factory type.
            SetIntProperty("XMSC_CONNECTION_TYPE", connectionType);
            SetStringProperty("XMSC_CONNECTION_TYPE_NAME", connectionTypeName);
            // Default connection mode; TransportType returns this value unless it is changed
            // later.
            SetIntProperty("XMSC_WMQ_CONNECTION_MODE", 1);
            SetStringProperty("XMSC_WMQ_HOST_NAME", "localhost");
            SetStringProperty("XMSC_WMQ_QUEUE_MANAGER", "");
            SetIntProperty("XMSC_WMQ_PORT", 1414);
            SetStringProperty("XMSC_WMQ_CHANNEL", "SYSTEM.DEF.SVRCONN");
            SetIntProperty("XMSC_WMQ_SHARE_CONV_ALLOWED", 1);
            SetStringProperty("XMSC_CLIENT_ID", null);
            SetStringProperty("XMSC_USERID", null);
            SetStringProperty("XMSC_PASSWORD", null);
            SetIntProperty("failIfQuiesce", 1);
            SetBooleanProperty("XMSC_WMQ_SYNCPOINT_ALL_GETS", false);
            SetIntProperty("targetClient", 0);
            SetStringProperty("XMSC_WMQ_LOCAL_ADDRESS", "");
            SetIntProperty("XMSC_WMQ_RESCAN_INTERVAL", 5000);
            // Built from the host and port defaults above in host(port) form: "localhost" plus
            // 1414 gives "localhost(1414)".
            SetStringProperty("XMSC_WMQ_CONNECTION_NAME_LIST", "localhost(1414)");
            SetIntProperty("XMSC_WMQ_CLIENT_RECONNECT_OPTIONS", 0);
            SetIntProperty("XMSC_WMQ_CLIENT_RECONNECT_TIMEOUT", 1800);
            SetIntProperty("XMSC_BALANCING_TIMEOUT", -1);
            SetIntProperty("XMSC_WMQ_BALANCING_OPTIONS", 0);
            SetIntProperty("XMSC_BALANCE_APPLICATION_TYPE", 0);
            // Default connection tag is a 128-byte array with every byte zero.
            byte[] byteArr = new byte[128];
            for (int i = 0; i < byteArr.Length; i++)
            {
                byteArr[i] = (byte) 0;
            }
            SetBytesProperty("XMSC_WMQ_CONNECTION_TAG", byteArr);
            SetStringProperty("XMSC_WMQ_CF_DESCRIPTION", null);
            SetIntProperty("XMSC_WMQ_CLEANUP_LEVEL", 1);
            SetIntProperty("XMSC_WMQ_CONNECT_OPTIONS", 0);
            SetIntProperty("failIfQuiesce", 1);
            SetBooleanProperty("XMSC_WMQ_MAP_NAME_STYLE", true);
            SetIntProperty("XMSC_WMQ_MAX_BUFFER_SIZE", 1000);
            SetIntProperty("XMSC_WMQ_MESSAGE_RETENTION", 1);
            SetIntProperty("XMSC_WMQ_MESSAGE_SELECTION", 0);
            SetIntProperty("XMSC_WMQ_MSG_BATCH_SIZE", 10);
            SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "unspecified");
            SetStringProperty("XMSC_WMQ_APPNAME", null);

            // The version may only be changed here, hence the versionChangeAllowed flag.
            versionChangeAllowed = true;
            // The flag is raised only around this call and lowered straight after, so any later
            // SetVersion call throws.
            SetVersion(7);
            versionChangeAllowed = false;

            SetIntProperty("wildcardFormat", 0);
            SetIntProperty("XMSC_WMQ_MSG_BATCH_SIZE", 10);
            SetIntProperty("XMSC_WMQ_POLLING_INTERVAL", 5000);
            SetIntProperty("XMSC_WMQ_QMGR_CCSID", 819);
            SetIntProperty("CCSID", 1208);
            SetIntProperty("encoding", 546);
            SetStringProperty("XMSC_WMQ_SEND_EXIT", null);
            SetStringProperty("XMSC_WMQ_SEND_EXIT_INIT", null);
            SetStringProperty("XMSC_WMQ_RECEIVE_EXIT", null);
            SetStringProperty("XMSC_WMQ_RECEIVE_EXIT_INIT", null);
            SetStringProperty("XMSC_WMQ_SECURITY_EXIT", null);
            SetStringProperty("XMSC_WMQ_SECURITY_EXIT_INIT", null);
            SetStringProperty("XMSC_WMQ_TEMP_Q_PREFIX", "");
            SetStringProperty("XMSC_WMQ_TEMPORARY_MODEL", "SYSTEM.DEFAULT.MODEL.QUEUE");

            SetIntProperty("brokerVersion", 0);
            SetStringProperty("XMSC_WMQ_BROKER_CONTROLQ", "SYSTEM.BROKER.CONTROL.QUEUE");
            SetStringProperty("XMSC_WMQ_BROKER_PUBQ", "SYSTEM.BROKER.DEFAULT.STREAM");
            SetStringProperty("XMSC_WMQ_BROKER_PUBQ_QMGR", "");
            SetStringProperty("XMSC_WMQ_BROKER_QMGR", "");
            SetStringProperty("XMSC_WMQ_BROKER_SUBQ", "SYSTEM.JMS.ND.SUBSCRIBER.QUEUE");
            SetStringProperty("XMSC_WMQ_BROKER_DUR_SUBQ", "SYSTEM.JMS.D.SUBSCRIBER.QUEUE");
            SetIntProperty("XMSC_WMQ_MESSAGE_SELECTION", 0);
            SetIntProperty("XMSC_WMQ_PUB_ACK_INTERVAL", 25);
            SetIntProperty("XMSC_WMQ_CLEANUP_INTERVAL", 3600000);
            SetStringProperty("XMSC_WMQ_SSL_CERT_STORES", null);
            SetStringProperty("XMSC_WMQ_SSL_CIPHER_SPEC", null);
            SetStringProperty("XMSC_WMQ_SSL_CIPHER_SUITE", null);
            SetStringProperty("XMSC_WMQ_SSL_CRYPTO_HW", null);
            SetStringProperty("XMSC_WMQ_SSL_FIPS_REQUIRED", null);
            SetStringProperty("XMSC_WMQ_SSL_KEY_REPOSITORY", null);
            SetStringProperty("XMSC_WMQ_SSL_KEY_RESETCOUNT", null);
            SetStringProperty("XMSC_WMQ_SSL_PEER_NAME", null);

            SetIntProperty("XMSC_ASYNC_EXCEPTIONS", -1);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetDefaultProperties()");
        }

        /// <summary>
        /// Obtains the provider instance for this connection type and marks this
        /// object as a connection factory administration object.
        /// </summary>
        protected void InitialiseMQConnectionFactory()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "InitialiseMQConnectionFactory()");

            // Get the provider instance.
            XMSFactoryFactory.GetInstance(connectionType);

            // Specify the administration type for this object
            SetShortProperty("XMSC_ADMIN_OBJECT_TYPE", 20);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "InitialiseMQConnectionFactory()");
        }

        /// <summary>
        /// Read-only view of XMSC_WMQ_CONNECTION_MODE, 1 unless changed after construction.
        /// </summary>
        public int TransportType
        {
            get { return GetIntProperty("XMSC_WMQ_CONNECTION_MODE"); }
        }
    }
}
