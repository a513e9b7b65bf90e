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
    /// <summary>
    /// Persistence as the queue defines it, the form a message with no delivery mode is put with.
    /// </summary>
    NORMAL = AS_Q_DEF,
    /// <summary>
    /// High non-persistent class (WMQConstants.WMQ_PER_NPHIGH).
    /// </summary>
    HIGH = 3,
  }
}
