namespace IBM.XMS.Core
{
    /// <summary>
    /// Identifies a message held by the core connection layer.
    /// </summary>
    public interface SIMessageHandle
    {
    }
}
