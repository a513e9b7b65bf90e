/*
 * Holds the shared constants of the samples: the Context enum naming which program is running, and
 * the Literals struct of fixed strings. Option answers are compared against these strings, and
 * values read from an initial context are translated into them. OptionsPresenter, SampleProducer
 * and XMSApp test Options values with plain string equality, so each constant must match the
 * answer text exactly, case included.
 */
namespace IBM.XMS.Samples
{
    /// <summary>
    /// XMSApp lower-cases the member name to build the response file name, so Producer yields
    /// "producer". OptionsPresenter compares against it to decide which questions are asked.
    /// </summary>
    public enum Context: int
    {
        Producer = 0,
        Consumer,
        Tool
    }

    public struct Literals
    {
        public const string Simple = "simple";
        public const string Advanced = "advanced";

        public const string WPM = "wpm";
        public const string RTT = "rtt";
        public const string WMQ = "wmq";

        public const string LocalHost = "localhost";
        public const string EndpointTCP = "localhost:7276:BootstrapBasicMessaging";
        public const string EndpointSSL = "localhost:7286:BootstrapSecureMessaging";

        public const string TargetChainTCP = "InboundBasicMessaging";
        public const string TargetChainSSL = "InboundSecureMessaging"; 

        public const string Sync = "sync";
        public const string Async = "async";
        public const string SvrConChl = "SYSTEM.DEF.SVRCONN";
        public const string Dest = "topic://xms/test";
        public const string DestQueue = "queue:///SYSTEM.DEFAULT.LOCAL.QUEUE";
        /// <summary>
        /// SetWMQOptionsFromIC writes this onto the connection factory when a version-1 broker has
        /// an empty publish queue.
        /// </summary>
        public const string BaseBrokerPubQ = "SYSTEM.BROKER.DEFAULT.STREAM";


        public const string Tcp = "tcp";

        public const string Client = "client";
        public const string Bindings ="bindings";
        public const string ClientUnmanaged = "unmanaged";

        public const string Broker = "broker";
        public const string Integrator = "integrator";

        public const string Base = "base";
        public const string Bytes = "bytes";
        public const string Map = "map";
        public const string Object = "object";
        public const string Stream = "stream";
        public const string Text = "text";

        public const string AsApp = "as-app";
        public const string AsDest = "as-dest";
        public const string NonPersistent = "non-persistent";
        public const string Persistent = "persistent";

        public const string Unicast = "unicast";
        public const string Multicast = "multicast";
        public const string UniAndMulticast = "uni-and-multicast";
        public const string Disabled = "disabled";
        public const string Enabled = "enabled";
        public const string NonReliable = "non-reliable";
        public const string Reliable = "reliable";

        /// <summary>
        /// Compared with the number-of-messages answer; when it matches, the producer keeps sending
        /// with no upper bound.
        /// </summary>
        public const string Infinite = "infinite";

        public const string SampleFile = "sample.props";
        public const string SampleCF = "sampleConnectionFactory";
        public const string SampleDest = "sampleDestination"; 
    }
}
