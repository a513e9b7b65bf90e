/*
 * Public constants give the names of the client connection modes: unmanaged, managed, XA and
 * bindings.
 */
using System;

namespace IBM.WMQ.WCF
{
    public static class WmqWCFBindingProperty
    {
        // Client Modes
        public const String CLIENT_UNMANAGED = "MQSeries Client";
        public const String CLIENT_MANAGED = "MQSeries Managed Client";
        public const String CLIENT_XA = "MQSeries XA Client";

        /// <summary>
        /// The bindings mode name sits apart from the three client names.
        /// </summary>
        public const String CLIENT_BINDING = "MQSeries Bindings";

        // Uri Style Connection Factory
        public const String AS_URI = "";
    }
}
