using System;
using IBM.XMS.Admin;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Admin.Objects
{
    /// <summary>
    /// Implementation of the queue class in the WebSphere MQ provider.
    /// This extends <see cref="MQDestination"/>.
    /// </summary>
    class MQQueue : MQDestination, XmsQueue
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(MQQueue), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Default constructor of the class. 
        /// </summary>
        public MQQueue()
            : base()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MQQueue_ctor()");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MQQueue_ctor()");
        }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="name">The name of the destination</param>
        public MQQueue(string name) : base(name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MQueue_ctor(String)");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MQueue_ctor(String)");
        }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="wmqLibName">The connection type library</param>
        /// <param name="name">The name of the destination</param>
        public MQQueue(string wmqLibName, string name) : base(wmqLibName, name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MQueue_ctor(String,String)");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MQueue_ctor(String,String)");
        }

        // XMS API method.
        public override String ToString()
        {
            string uri = ToURI();
            string result = ((uri == null) ? "queue:///" : uri);
            if (tc.DebugEnabled) Tr.Debug(tc, "ToString = " + result);
            return result;
        }
    }
}
