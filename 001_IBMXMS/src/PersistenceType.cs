/*
 * Unknown is zero; NonPersistent and Persistent are 1 and 2, unlike WmqPersistenceType's 0 and 1.
 */
namespace IBM.XMS
{
  public enum PersistenceType
  {
    Unknown = 0,
    NonPersistent = 1,
    Persistent = 2
  }
}
