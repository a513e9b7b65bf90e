/*
 * Byte codes for a message's persistence, with Unknown as zero.
 */
namespace IBM.XMS.Formats.MFP
{
  public enum PersistenceType: byte {
    Unknown = 0,
    NonPersistent = 1,
    Persistent = 2
  }
}
