/*
 * Declares the dialogue's questions as static Option objects. Each has a default, and some also
 * have a list of accepted words. Where a word needs a number, a parallel array gives it, and the
 * position of the answer in the words picks that number. Static initialisers run in textual order,
 * so any array an Option uses must be declared above that Option.
 */
namespace IBM.XMS.Samples
{
    /// <summary>
    /// The option objects OptionsPresenter asks about, each with its question and default. The
    /// words are the Literals, mapped to the XMSC numbers the samples set on the factory and the
    /// destination.
    /// </summary>
    public static class Options
    {
        /// <summary>
        /// Shared by both delivery-mode options. The order must match deliveryModeNumbers, because
        /// ValueAsNumber takes the index of the answer here and reads that index there; for
        /// example, Literals.Persistent at index 3 yields XMSC.DELIVERY_PERSISTENT.
        /// </summary>
        private static readonly string[] deliveryModes = { Literals.AsApp, Literals.AsDest, Literals.NonPersistent, Literals.Persistent };
        private static readonly int[] deliveryModeNumbers = { XMSC.DELIVERY_AS_APP, XMSC.DELIVERY_AS_DEST, XMSC.DELIVERY_NOT_PERSISTENT, XMSC.DELIVERY_PERSISTENT };

        /// <summary>
        /// Has no numbers array, so the chosen word itself is the value.
        /// </summary>
        public static readonly Option SamplesMode = new Option("Samples mode", Literals.Simple, new[] { Literals.Simple, Literals.Advanced });
        public static readonly Option ConnectionType = new Option("Connection type", Literals.WMQ, new[] { Literals.WPM, Literals.RTT, Literals.WMQ });

        /// <summary>
        /// A null default makes the prompt show no bracketed value, and an empty answer leaves the
        /// option unset. No initial context is then used.
        /// </summary>
        public static readonly Option InitialContextURI = new Option("Initial context URI (return for none)", null);
        public static readonly Option ICFileName = new Option("Initial context file", Literals.SampleFile);
        public static readonly Option ICConnFactName = new Option("Connection factory name", Literals.SampleCF);
        public static readonly Option ICDestName = new Option("Destination name", Literals.SampleDest);

        public static readonly Option Endpoints = new Option("Provider endpoints", Literals.EndpointTCP);
        public static readonly Option TargetChain = new Option("Target transport chain", Literals.TargetChainTCP);
        /// <summary>
        /// Null by default; Return leaves it unset unless the caller presents it as required.
        /// </summary>
        public static readonly Option Busname = new Option("Bus name", null);
        public static readonly Option DestinationWPM = new Option("Destination", Literals.Dest);
        public static readonly Option DeliveryModeWPM = new Option("Delivery mode", Literals.AsApp, deliveryModes, deliveryModeNumbers);

        public static readonly Option HostnameRTT = new Option("Host name", Literals.LocalHost);
        /// <summary>
        /// Numeric with no words, so only a whole number of zero or more passes Accepts; any other
        /// text throws ArgumentException. ValueAsNumber converts the stored text back to an int.
        /// </summary>
        public static readonly Option PortRTT = new Option("Port", XMSC.RTT_DEFAULT_PORT.ToString(), numeric: true);
        /// <summary>
        /// The single accepted word maps to XMSC.RTT_CP_TCP.
        /// </summary>
        public static readonly Option ProtocolRTT = new Option("Connection protocol", Literals.Tcp, new[] { Literals.Tcp }, new[] { XMSC.RTT_CP_TCP });
        public static readonly Option DestinationRTT = new Option("Destination", Literals.Dest);

        /// <summary>
        /// The three words map by position to the client, bindings and unmanaged client connection
        /// modes.
        /// </summary>
        public static readonly Option ConnectionMode = new Option("Connection mode", Literals.Client,
            new[] { Literals.Client, Literals.Bindings, Literals.ClientUnmanaged },
            new[] { XMSC.WMQ_CM_CLIENT, XMSC.WMQ_CM_BINDINGS, XMSC.WMQ_CM_CLIENT_UNMANAGED });
        public static readonly Option QueueManager = new Option("Queue manager (return for the default)", null);
        public static readonly Option HostnameWMQ = new Option("Host name", Literals.LocalHost);
        public static readonly Option PortWMQ = new Option("Port", XMSC.WMQ_DEFAULT_CLIENT_PORT.ToString(), numeric: true);
        public static readonly Option ChannelWMQ = new Option("Channel", Literals.SvrConChl);
        public static readonly Option DestinationWMQ = new Option("Destination", Literals.DestQueue);
        /// <summary>
        /// Maps the two words by position to WMQ_BROKER_V1 and WMQ_BROKER_V2.
        /// </summary>
        public static readonly Option BrokerVersion = new Option("Broker version", Literals.Broker,
            new[] { Literals.Broker, Literals.Integrator }, new[] { XMSC.WMQ_BROKER_V1, XMSC.WMQ_BROKER_V2 });
        public static readonly Option BrokerPublishQueue = new Option("Broker publish queue", null);
        public static readonly Option DeliveryModeWMQ = new Option("Delivery mode", Literals.AsApp, deliveryModes, deliveryModeNumbers);

        public static readonly Option UserID = new Option("User ID (return for none)", null);
        public static readonly Option Password = new Option("Password", null);

        public static readonly Option MessageType = new Option("Message type", Literals.Text,
            new[] { Literals.Base, Literals.Bytes, Literals.Map, Literals.Object, Literals.Stream, Literals.Text });
        public static readonly Option MessageText = new Option("Message text (return for the sample text)", null);
        public static readonly Option ReceiveMode = new Option("Receive mode", Literals.Sync, new[] { Literals.Sync, Literals.Async });
        public static readonly Option Selector = new Option("Message selector (return for none)", null);
        /// <summary>
        /// Accepts either the Infinite word or a whole number of zero or more; no numbers array is
        /// given for the word.
        /// </summary>
        public static readonly Option NumberOfMessages = new Option("Number of messages", "10", new[] { Literals.Infinite }, numeric: true);
        /// <summary>
        /// Accepts a whole number of zero or more; the default is the text "1".
        /// </summary>
        public static readonly Option Interval = new Option("Seconds between messages", "1", numeric: true);
    }
}
