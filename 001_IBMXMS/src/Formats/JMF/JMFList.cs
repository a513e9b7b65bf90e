using System.Collections;

namespace IBM.XMS.Formats.JMF
{
    /// <summary>
    /// A list field of a message: its entries are read by index as a list and as message data.
    /// </summary>
    public interface JMFList : IList, JMFMessageData
    {
    }
}
