/*
 * Byte codes for message families, read through the MessageType and JsMessageType properties of
 * IJsMessage, with Unknown as zero.
 */
namespace IBM.XMS.Formats.MFP
{
  public enum MessageType: byte {
    Unknown = 0x00,
    TRM = 0x01,
    API = 0x02,
    JMS = 0x03,
    Subscription = 0x04,
    SDO = 0x05,
    BrokerControl = 0x06,
    BrokerResponse = 0x07,
    BrokerAdmin = 0x08,
    WMQIAdmin = 0x09,
    WMQIControl = 0x0a,
    WMQIUnknown = 0x0b
  }
}
