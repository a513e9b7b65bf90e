namespace IBM.XMS.Core
{
    /// <summary>
    /// A transaction of the core connection layer, under which messages are sent and received.
    /// </summary>
    public interface ISITransaction
    {
    }
}
