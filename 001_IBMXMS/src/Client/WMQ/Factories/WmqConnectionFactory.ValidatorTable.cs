/*
 * Builds a process-wide table that gives the validator object for each property this connection
 * factory accepts, keyed by property name string. The static constructor runs once, before the
 * class is first used. Static field initializers create the trace component and the empty table
 * first. The constructor then traces entry, calls LoadMqiAssemblies, records
 * XmsManagedCommonServices as the services type and optionally dumps an identification record, and
 * only after that fills the table. Most properties are entered under three names, a canonical one,
 * an admin one and a short admin one, each mapped to its own validator instance built with the
 * matching domain value. Because the table is static, every factory instance shares the single set
 * of entries built here.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.WMQ.Factories
{
    public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
    {
        /// <summary>
        /// The trace component for this type, registered under a trace group and a message resource
        /// name. Every trace call in this file checks one of its enabled flags before calling Tr,
        /// so tracing costs only a flag test when it is switched off. As a static field initializer
        /// it runs before the static constructor body, so it already exists when Tr.Entry is first
        /// called.
        /// </summary>
        private static TraceComponent tc = Tr.Register(typeof(WmqConnectionFactory),
                          "XmsFactories", "amqmxmsstd.NLS.CWSMQMessages");

        #region PropertyValidators

        /// <summary>
        /// Maps a property name string to the validator object for that name. It is a non-generic
        /// Hashtable with the default comparer, so string keys match case-sensitively and values
        /// come back typed as object and need a cast. Reading a key that was never added gives null
        /// rather than an exception. The instance is created by this initializer before the static
        /// constructor body runs, so every Add call below finds a live table.
        /// </summary>
        static private Hashtable propertyValidators = new Hashtable();
        #endregion

        /// <summary>
        /// A private static string that is neither readonly nor const, so code in the class can
        /// reassign it. It holds a bare assembly name with no version, culture or public-key token
        /// parts.
        /// </summary>
        private static String IBM_WMQ_BASE_ASSEMBLY_FULLNAME = "amqmdnetstd";

        /// <summary>
        /// A single process-wide flag that starts false. The explicit initializer matches the
        /// default value of a bool field.
        /// </summary>
        private static bool loadedMqiCommonServices_ = false;

        /// <summary>
        /// The runtime runs this constructor once, before the first instance is created or any
        /// static member is used. If it throws, the type can no longer be used in that application
        /// domain: every later access raises TypeInitializationException. A mistake in the
        /// registrations below therefore disables the whole factory class, not just one property.
        /// </summary>
        static WmqConnectionFactory()
        {
            // Opens the entry/exit trace pair. The matching exit is written in the finally block
            // at the end of the constructor.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqConnectionFactory()");

            // This must happen before the validators are added.
            LoadMqiAssemblies();

            // Stores a Type object, not an instance of it. The LoadMqiAssemblies call above and
            // this assignment both sit outside the try block below, so if either throws, the
            // finally block's exit trace is not written and only the entry trace appears.
            mqiCommonServicesType_ = typeof(XmsManagedCommonServices);

            // Runs only when dump tracing is enabled. It writes the class name with a fixed
            // identification string and has no effect on the validator table.
            if (tc.DumpEnabled)
                Tr.Dump(tc, "IBM.XMS.Client.WMQ.Factories.WmqConnectionFactory",
                    new object[] { "static",
                               "SCCS id",
                               "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=xms/dotnetclient/src/code/ClientWmq/Factories/WmqConnectionFactory.cs" });

            // This try has no catch. Any exception leaves the constructor after the finally block
            // has written the exit trace. Hashtable.Add throws ArgumentException when a key is
            // already present, so one repeated name stops every registration that follows it and
            // fails type initialization.
            try
            {
                // Each registration pairs a name with a new validator instance. The domain
                // argument tells that instance which naming form its key belongs to: canonical for
                // the XMSC_-style names, admin for the long upper-case names, and short admin for
                // the abbreviations. The admin object type property gets only this canonical
                // entry, so a lookup under any other spelling finds nothing.
                propertyValidators.Add("XMSC_ADMIN_OBJECT_TYPE",
                    new WMQAdminObjectPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                // A typical three-name property. XMSC_WMQ_APPNAME, APPLICATIONNAME and APPNAME all
                // map to WMQApplicationNamePropertyValidator, and the three instances differ only
                // in the domain passed to their constructor. Each key gets its own instance, so no
                // validator object is shared between names.
                propertyValidators.Add("XMSC_WMQ_APPNAME",
                    new WMQApplicationNamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("APPLICATIONNAME",
                    new WMQApplicationNamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("APPNAME",
                    new WMQApplicationNamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // From here on, each property is registered as a group of three calls in a fixed
                // order: canonical, then admin, then short admin. Hashtable lookup does not depend
                // on insertion order, so the grouping only makes the table easier to read and
                // extend.
                propertyValidators.Add("XMSC_WMQ_BROKER_CC_SUBQ",
                    new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("BROKERCCSUBQ",
                    new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("CCSUB",
                    new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // A separate canonical name with its own admin and short forms (BROKERCONQ, BCON).
                // Every key must be distinct, and this applies to the names of all properties in
                // the table, not just those within one group.
                propertyValidators.Add("XMSC_WMQ_BROKER_CONTROLQ",
                    new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("BROKERCONQ",
                    new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("BCON",
                    new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_BROKER_PUBQ",
                    new WMQBrokerPubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("BROKERPUBQ",
                    new WMQBrokerPubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("BPUB",
                    new WMQBrokerPubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_BROKER_QMGR",
                    new WMQBrokerQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("BROKERQMGR",
                    new WMQBrokerQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("BQM",
                    new WMQBrokerQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_BROKER_SUBQ",
                    new WMQBrokerSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("BROKERSUBQ",
                    new WMQBrokerSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("BSUB",
                    new WMQBrokerSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // The canonical key here is in mixed case. Because matching is case-sensitive, a
                // caller must use exactly this spelling; a lookup with an upper-cased form such as
                // BROKERVERSION finds no entry.
                propertyValidators.Add("brokerVersion",
                    new WMQBrokerVersionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("BROKERVERPUBQ",
                    new WMQBrokerVersionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("BVER",
                    new WMQBrokerVersionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // The short admin names are only a few letters long, for example CCS, CL, CID and
                // LA. A new short name must not equal any existing key, or its Add call throws and
                // type initialization fails.
                propertyValidators.Add("XMSC_WMQ_QMGR_CCSID",
                    new WMQQMgrCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("CCSID",
                    new WMQQMgrCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("CCS",
                    new WMQQMgrCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_CCDTURL",
                    new WMQCCDTURLPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("CCDTURL",
                    new WMQCCDTURLPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("CCDT",
                    new WMQCCDTURLPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_CHANNEL",
                    new WMQChannelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("CHANNEL",
                    new WMQChannelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("CHAN",
                    new WMQChannelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // Interval-style properties such as cleanup, polling, rescan, publish-ack and
                // status refresh each have their own validator class. Any range checking happens
                // in those classes, not in this table.
                propertyValidators.Add("XMSC_WMQ_CLEANUP_INTERVAL",
                    new WMQCleanupIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("CLEANUPINT",
                    new WMQCleanupIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("CLINT",
                    new WMQCleanupIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_CLEANUP_LEVEL",
                    new WMQCleanupLevelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("CLEANUP",
                    new WMQCleanupLevelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("CL",
                    new WMQCleanupLevelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_CLIENT_ID",
                    new WMQClientIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("CLIENTID",
                    new WMQClientIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("CID",
                    new WMQClientIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // failIfQuiesce and FAILIFQUIESCE differ only in letter case. They can both be
                // added only because the table's comparer is case-sensitive. Building the
                // Hashtable with a case-insensitive comparer would make the second Add throw at
                // this point.
                propertyValidators.Add("failIfQuiesce",
                    new WMQFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("FAILIFQUIESCE",
                    new WMQFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("FIQ",
                    new WMQFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_HOST_NAME",
                    new WMQHostnamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("HOSTNAME",
                    new WMQHostnamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("HOST",
                    new WMQHostnamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_LOCAL_ADDRESS",
                    new WMQLocalAddressPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("LOCALADDRESS",
                    new WMQLocalAddressPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("LA",
                    new WMQLocalAddressPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_MESSAGE_SELECTION",
                    new WMQMessageSelectionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("MSGSELECTION",
                    new WMQMessageSelectionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("MSEL",
                    new WMQMessageSelectionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_MSG_BATCH_SIZE",
                    new WMQMsgBatchSizePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("MSGBATCHSZ",
                    new WMQMsgBatchSizePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("MBS",
                    new WMQMsgBatchSizePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_POLLING_INTERVAL",
                    new WMQPollingIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("POLLINGINT",
                    new WMQPollingIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("PINT",
                    new WMQPollingIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // The short admin name for the port property is PORTO. The keys come only from
                // these strings and are not derived from the canonical name.
                propertyValidators.Add("XMSC_WMQ_PORT",
                    new WMQPortPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("PORT",
                    new WMQPortPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("PORTO",
                    new WMQPortPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_PUB_ACK_INTERVAL",
                    new WMQPubAckIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("PUBACKINT",
                    new WMQPubAckIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("PAI",
                    new WMQPubAckIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_QUEUE_MANAGER",
                    new WMQQueueManagerPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("QMANAGER",
                    new WMQQueueManagerPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("QMGR",
                    new WMQQueueManagerPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // Each exit property, receive, security and send, is paired with a companion Init
                // property. The companion has its own validator class and its own three keys, so
                // the two values are validated separately.
                propertyValidators.Add("XMSC_WMQ_RECEIVE_EXIT",
                    new WMQReceiveExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("RECEXIT",
                    new WMQReceiveExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("RCX",
                    new WMQReceiveExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_RECEIVE_EXIT_INIT",
                    new WMQReceiveExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("RECEXITINIT",
                    new WMQReceiveExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("RCXI",
                    new WMQReceiveExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_RESCAN_INTERVAL",
                    new WMQRescanIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("RESCANINT",
                    new WMQRescanIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("RINT",
                    new WMQRescanIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // Boolean-looking properties such as clone support, sparse subscriptions and
                // connection pooling still each get a dedicated validator class per name. What
                // values are accepted is decided inside those classes.
                propertyValidators.Add("XMSC_WMQ_CLONE_SUPPORT",
                    new WMQCloneSupportPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("CLONESUPP",
                    new WMQCloneSupportPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("CLS",
                    new WMQCloneSupportPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SECURITY_EXIT",
                    new WMQSecurityExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SECEXIT",
                    new WMQSecurityExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SCX",
                    new WMQSecurityExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SECURITY_EXIT_INIT",
                    new WMQSecurityExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SECEXITINIT",
                    new WMQSecurityExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SCXI",
                    new WMQSecurityExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SEND_EXIT",
                    new WMQSendExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SENDEXIT",
                    new WMQSendExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SDX",
                    new WMQSendExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SEND_EXIT_INIT",
                    new WMQSendExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SENDEXITINIT",
                    new WMQSendExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SDXI",
                    new WMQSendExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SPARSE_SUBSCRIPTIONS",
                    new WMQSparseSubscriptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SPARSESUBS",
                    new WMQSparseSubscriptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SSUBS",
                    new WMQSparseSubscriptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SSL_CIPHER_SUITE",
                    new WMQSSLCipherSuitePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SSLCIPHERSUITE",
                    new WMQSSLCipherSuitePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SCPHS",
                    new WMQSSLCipherSuitePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SSL_FIPS_REQUIRED",
                    new WMQSSLFipsRequiredPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SSLFIPSREQUIRED",
                    new WMQSSLFipsRequiredPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SFIPS",
                    new WMQSSLFipsRequiredPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // These three registrations use indexer assignment instead of Add. The indexer
                // replaces any value already stored under the key instead of throwing. A repeated
                // peer-name key here would therefore silently keep the later validator rather than
                // abort the constructor.
                propertyValidators["XMSC_WMQ_SSL_PEER_NAME"] =
                  new WMQSSLPeerNamePropertyValidator(
                    WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

                propertyValidators["SSLPEERNAME"] =
                  new WMQSSLPeerNamePropertyValidator(
                    WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);

                propertyValidators["SPEER"] =
                  new WMQSSLPeerNamePropertyValidator(
                    WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                propertyValidators.Add("XMSC_WMQ_SSL_KEY_RESETCOUNT",
                    new WMQSSLResetCountPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SSLRESETCOUNT",
                    new WMQSSLResetCountPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SRC",
                    new WMQSSLResetCountPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // The two certificate-store properties are set through the indexer and have
                // canonical names only. No admin or short admin key resolves to them.
                propertyValidators["XMSC_WMQ_SSL_CERT_STORES_COL"] =
                  new WMQSSLCertStoresColPropertyValidator(
                    WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

                propertyValidators["XMSC_WMQ_SSL_CERT_STORES_STR"] =
                  new WMQSSLCertStoresStrPropertyValidator(
                    WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

                propertyValidators.Add("XMSC_WMQ_STATUS_REFRESH_INTERVAL",
                    new WMQStatusRefreshIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("STATREFRESHINT",
                    new WMQStatusRefreshIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SRI",
                    new WMQStatusRefreshIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SUBSCRIPTION_STORE",
                    new WMQSubscriptionStorePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SUBSTORE",
                    new WMQSubscriptionStorePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SS",
                    new WMQSubscriptionStorePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SYNCPOINT_ALL_GETS",
                    new WMQSyncpointAllGetsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SYNCPOINTALLGETS",
                    new WMQSyncpointAllGetsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SPAG",
                    new WMQSyncpointAllGetsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // Another mixed-case canonical key. Its admin and short forms, TARGCLIENTMATCHING
                // and TCM, are upper case and must be matched exactly.
                propertyValidators.Add("targetClient",
                    new WMQTargetClientMatchingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("TARGCLIENTMATCHING",
                    new WMQTargetClientMatchingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("TCM",
                    new WMQTargetClientMatchingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_TEMPORARY_MODEL",
                    new WMQTemporaryModelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("TEMPMODEL",
                    new WMQTemporaryModelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("TM",
                    new WMQTemporaryModelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // The admin and short names here, TRANSPORT and TRAN, do not resemble the
                // canonical name. The link between them exists only through these three entries,
                // which share a validator class.
                propertyValidators.Add("XMSC_WMQ_CONNECTION_MODE",
                    new WMQConnectionModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("TRANSPORT",
                    new WMQConnectionModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("TRAN",
                    new WMQConnectionModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_USE_CONNECTION_POOLING",
                    new WMQConnectionPoolingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("USECONNPOOLING",
                    new WMQConnectionPoolingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("UCP",
                    new WMQConnectionPoolingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // Connection type name, connection type, password and user id are registered under
                // canonical names only. Callers must use the XMSC_ form to reach their validators.
                propertyValidators.Add("XMSC_CONNECTION_TYPE_NAME",
                    new WMQConnectionTypeNamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("XMSC_CONNECTION_TYPE",
                    new WMQConnectionTypePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("XMSC_PASSWORD",
                    new WMQPasswordPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("XMSC_USERID",
                    new WMQUserIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                // Asynchronous exceptions return to the usual three-name pattern: ASYNCEXCEPTION
                // for admin and AEX for short admin.
                propertyValidators.Add("XMSC_ASYNC_EXCEPTIONS",
                    new WMQAsyncExceptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("ASYNCEXCEPTION",
                    new WMQAsyncExceptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("AEX",
                    new WMQAsyncExceptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                propertyValidators.Add("XMSC_WMQ_SHARE_CONV_ALLOWED",
                    new WMQShareConvAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SHARECONVALLOWED",
                    new WMQShareConvAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SCALD",
                    new WMQShareConvAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // The key repository's canonical entry is added here, but its admin and short
                // forms follow the revocation-check and client-label entries. This split has no
                // effect on lookups, because Hashtable lookup does not depend on the order entries
                // were added.
                propertyValidators.Add("XMSC_WMQ_SSL_KEY_REPOSITORY",
                    new WMQSSLKeyRepositoryPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                // Certificate revocation check and client certificate label have canonical entries
                // only, so neither has an admin or short admin name.
                propertyValidators.Add("XMSC_WMQ_SSL_CERT_REVOCATION_CHECK",
                    new WMQSSLCertRevocationCheckPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("XMSC_WMQ_SSL_CLIENT_CERT_LABEL",
                    new WMQSSLClientCertLabelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SSLKEYREPOSITORY",
                    new WMQSSLKeyRepositoryPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SSLKEYR",
                    new WMQSSLKeyRepositoryPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // Cipher spec, with SSLCIPHERSPEC and SCPH, is a separate set of keys from the
                // cipher suite set registered earlier (SSLCIPHERSUITE, SCPHS). Each set uses its
                // own validator class.
                propertyValidators.Add("XMSC_WMQ_SSL_CIPHER_SPEC",
                    new WMQSSLCipherSpecPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("SSLCIPHERSPEC",
                    new WMQSSLCipherSpecPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("SCPH",
                    new WMQSSLCipherSpecPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

                // Client reconnect timeout is the last property registered. The table is complete
                // only once this group has been added without an exception.
                propertyValidators.Add("XMSC_WMQ_CLIENT_RECONNECT_TIMEOUT",
                    new WMQClientReconnectionTimeoutPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));

                propertyValidators.Add("CLIENTRECONNECTTIMEOUT",
                    new WMQClientReconnectionTimeoutPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));

                propertyValidators.Add("CRT",
                    new WMQClientReconnectionTimeoutPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));

            }
            finally
            {
                // Runs whether every registration succeeded or an Add call threw. It closes the
                // trace pair opened at the start of the constructor.
                if (tc.EntryEnabled) Tr.Exit(tc, "WmqConnectionFactory()");
            }
        } // end static initialiser
    }
}
