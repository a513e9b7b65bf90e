namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// Marks an administered destination that is a queue.
  /// </summary>
  public interface XmsQueue : IDestination
  {
  }
}
