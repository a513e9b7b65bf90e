/*
 * A temporary topic destination built from a name, a connection and a property context; it adds
 * nothing beyond passing its own settings to WmqDestination.
 */
using System;
using IBM.XMS.Client;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Common
{
    public class WmqTemporaryTopic : WmqDestination
    {
        private static readonly TraceComponent tc =
                          Tr.Register(typeof(WmqTemporaryTopic),
                                      "XmsCommon",
                                      "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Passes 2 where WmqTemporaryQueue passes 1. Unlike the queue, it sets no deliveryMode and
        /// inherits CheckAccess from WmqDestination.
        /// </summary>
        public WmqTemporaryTopic(string name, ProviderConnection connection, XmsPropertyContext props)
            : base(true,
                   2,
                   name, connection, props)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(String,ProviderConnection,IPropertyContext)", name, connection, props);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(String,ProviderConnection,IPropertyContext)");
        }
    } // end of class
} // end of namespace
