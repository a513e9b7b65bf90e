namespace IBM.XMS.WCF
{
    // Defines fixed string values used when working with the WS-Addressing schema and namespace.
    internal static class AddressingVersionConstants
    {

        // WS-Addressing 1.0 namespace constant.
        internal const string WSAddressing10NameSpace =
            "http://www.w3.org/2005/08/addressing";

        // WS-Addressing 8/2004 namespace constant
        internal const string WSAddressingAugust2004NameSpace =
            "http://schemas.xmlsoap.org/ws/2004/08/addressing";

        /// <summary>
        /// Tracing handle kept for consistency; nothing in this class uses it.
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(AddressingVersionConstants));
    }
}
