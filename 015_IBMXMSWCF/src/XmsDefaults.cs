/*
 * Default values for the buffer pool size, the maximum received message size, the client
 * connection mode and the concurrent call limit.
 */
namespace IBM.XMS.WCF
{
    internal static class XmsDefaults
    {
        internal const long MaxBufferPoolSize = 0x10000;
        internal const int MaxReceivedMessageSize = 0x500000;
        internal const int ClientConnectionMode = 0;
        internal const int MaxConcurrentCalls = 16;

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsDefaults));
    }
}
