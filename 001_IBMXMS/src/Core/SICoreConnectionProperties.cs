/*
 * Bundles the settings the core client layer reads when opening a connection: bus and messaging
 * engine names, host, port, subnet, local address and multicast interface, transport and
 * subscription protocol, bootstrap parameters, a table of extra comms properties, a ping interval
 * and two integer maps. Each property is a plain get/set over its own field, and nothing is
 * validated, derived or defaulted beyond the field initialisers, so code reading these values must
 * cope with any that were never set.
 */
namespace IBM.XMS.Core
{
    /// <summary>
    /// SICoreConnectionProperties contains the 
    /// Connection properties for the Core client layer. 
    /// </summary>
    public class SICoreConnectionProperties
    {
        /// <summary>
        /// String and reference fields start as null and int fields start at zero, so an unset Port
        /// or ClientPingInterval reads as 0.
        /// </summary>
        private string busName_ = null;
        private string meName_ = null;
        private string subnet_ = null;
        private string hostName_ = null;
        private int port_;
        /// <summary>
        /// Transport is typed as System.Enum, so any enum value can be stored here; nothing in this
        /// class restricts which enum type is used.
        /// </summary>
        private System.Enum transport_;
        private SubscriptionProtocol subscriptionProtocol_;
        private string multicastInterface_ = null;
        /// <summary>
        /// The bootstrap parameters are held by reference, so changes made through the caller's
        /// object are seen through this property as well.
        /// </summary>
        private BootstrapParameters bootstrapParams_ = null;
        /// <summary>
        /// The setter stores the caller's Hashtable itself rather than a copy, so later additions
        /// through either reference are visible through both.
        /// </summary>
        private System.Collections.Hashtable xmsCommsProps_ = null;
        private string localAddress_ = null;
        private int clientPingInterval_;
        private int nonPersistentMap_;
        private int persistentMap_;

        public int NonPersistentMap
        {
            get { return nonPersistentMap_; }
            set { nonPersistentMap_ = value; }
        }

        public int PersistentMap
        {
            get { return persistentMap_; }
            set { persistentMap_ = value; }
        }

        public string BusName
        {
            get { return busName_; }
            set { busName_ = value; }
        }

        public string MEName
        {
            get { return meName_; }
            set { meName_ = value; }
        }

        public string Subnet
        {
            get { return subnet_; }
            set { subnet_ = value; }
        }

        public string HostName
        {
            get { return hostName_; }
            set { hostName_ = value; }
        }

        public int Port
        {
            get { return port_; }
            set { port_ = value; }
        }

        public System.Enum Transport
        {
            get { return transport_; }
            set { transport_ = value; }
        }

        public SubscriptionProtocol SubscriptionProtocol
        {
            get { return subscriptionProtocol_; }
            set { subscriptionProtocol_ = value; }
        }

        public string MulticastInterface
        {
            get { return multicastInterface_; }
            set { multicastInterface_ = value; }
        }

        public BootstrapParameters BootstrapParameters
        {
            get { return bootstrapParams_; }
            set { bootstrapParams_ = value; }
        }

        public System.Collections.Hashtable XmsCommsProperties
        {
            get { return xmsCommsProps_; }
            set { xmsCommsProps_ = value; }
        }

        public string LocalAddress
        {
            get { return localAddress_; }
            set { localAddress_ = value; }
        }

        public int ClientPingInterval
        {
            get { return clientPingInterval_; }
            set { clientPingInterval_ = value; }
        }
    }
}
