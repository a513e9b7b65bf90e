/*
 * Namespace and prefix strings for the transport's policy assertion; the prefix and the assertion
 * name share one value.
 */
namespace IBM.XMS.WCF
{
    internal static class XmsPolicyStrings
    {
        public const string XmsNamespace = "http://www.ibm.com/xmlns/prod/wmq/xms/wcf/soapjmsibm";
        public const string Prefix = "ibmxms";
        public const string TransportAssertion = "ibmxms";

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsPolicyStrings));
    }
}
