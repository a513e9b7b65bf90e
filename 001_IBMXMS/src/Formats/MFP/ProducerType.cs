/*
 * Byte codes naming the kind of producer, with Unknown as zero.
 */
namespace IBM.XMS.Formats.MFP
{
  public enum ProducerType: byte {
    Unknown = 0,
    MP = 0x01,
    TRM = 0x02,
    API = 0x03,
    MFP = 0x04,
    WMQI = 0x05,
    WMQ = 0x06
  }
}
