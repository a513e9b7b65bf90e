/*
 * Lists message body kinds: bytes, XML, string, or none.
 */
namespace IBM.WMQ.WCF
{
  enum PayloadType
  {
    Byte,
    XML,
    String,
    None
  };
}
