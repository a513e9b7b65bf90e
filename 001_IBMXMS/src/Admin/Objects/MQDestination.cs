using IBM.XMS.Admin;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Admin.Objects
{
    /// <summary>
    /// Implementation of the destination class in the WebSphere MQ provider.
    /// This extends the generic XMS class <see cref="XmsDestinationImpl"/>.
    /// </summary>
    class MQDestination : XmsDestinationImpl
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(MQDestination), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// WMQ connection type variable.
        /// </summary>
        private static string connectionTypeName = "IBM.XMS.Client.WMQ";

        /// <summary>
        /// Default constructor of the class. 
        /// </summary>
        public MQDestination() : base(connectionTypeName)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "MQDestination_ctor()");

            SetProviderDestination();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MQDestination_ctor()");
        }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="name">The name of the destination</param>
        public MQDestination(string name) : this(connectionTypeName, name) {}

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="connectionTypeLib">The connection type library.</param>
        /// <param name="name">The name of the destination</param>
        public MQDestination(string connectionTypeLib, string name) : base(name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MQDestination_ctor()");

            SetProviderDestination(name);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MQDestination_ctor()");
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();
        }
    }
}
