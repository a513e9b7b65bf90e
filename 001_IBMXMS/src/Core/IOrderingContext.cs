namespace IBM.XMS.Core
{
    /// <summary>
    /// Keeps the messages of the sessions that share it in order.
    /// </summary>
    public interface IOrderingContext
    {
    }
}
