namespace IBM.XMS.Client.WMQ.Messages
{
  public enum WmqPersistenceType
  {
    Unknown = -3,
    None = -2,
    /// <summary>
    /// NonPersistent is 0 here but 1 in PersistenceType and in WMQ_PER_NON, so convert explicitly.
    /// </summary>
    NonPersistent = 0,
    Persistent = 1,
    AS_Q_DEF = 2,
  }
}
