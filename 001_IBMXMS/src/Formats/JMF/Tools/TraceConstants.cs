/*
 * String constants that name a message group and a message bundle.
 */
namespace IBM.XMS.Formats.JMF.Tools
{
    internal struct TraceConstants
    {
        internal const string MSG_GROUP = "XmsFormats";
        internal const string MSG_BUNDLE = "amqmxmsstd.NLS.CWSIFMessages";
    }
}
