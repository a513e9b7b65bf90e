namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// Marks an administered destination that is a topic.
  /// </summary>
  public interface XmsTopic : IDestination
  {
  }
}
