/*
 * A temporary queue destination tied to the connection that created it. The constructor fixes the
 * destination's delivery mode, and CheckAccess rejects use from any other connection.
 */
using System;
using IBM.XMS.Client;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Common
{
    public class WmqTemporaryQueue : WmqDestination
    {
        private static readonly TraceComponent tc =
                          Tr.Register(typeof(WmqTemporaryQueue),
                                      "XmsCommon",
                                      "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Passes true and 1 to WmqDestination, where WmqTemporaryTopic passes true and 2.
        /// </summary>
        public WmqTemporaryQueue(string name, ProviderConnection connection, XmsPropertyContext props)
            : base(true,
                   1,
                   name, connection, props)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(String,ProviderConnection,IPropertyContext)");
            SetIntProperty("deliveryMode",
                           1);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(String,ProviderConnection,IPropertyContext)");
        }

        public override void CheckAccess(WmqCommonConnection connection)
        {
            // This is a plain reference comparison, so only the identical connection object passes
            // and any other object throws IllegalStateException.
            if (connection != this.connection)
            {
                throw XMSErrUtils.NewException(typeof(IllegalStateException), "CONNECTION_CLOSED_CWSMQ0040", null, null, this, tc, null);
            }
        }
    }
}
