/*
 * Supplies a namespace URI, a prefix and an assertion name; Prefix and TransportAssertion hold
 * identical text.
 */
namespace IBM.WMQ.WCF
{
    static class WmqPolicyStrings
    {
        public const string WmqNamespace = "http://www.vendor.example/xmlns/prod/wmq/wcf/soapwmq";
        public const string Prefix       = "ibmwmq";

        public const string TransportAssertion = "ibmwmq";
    }
}
