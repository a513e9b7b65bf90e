using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Holds all the constants used by the sib.api package, other API
  /// constants are stored in the specialised classes such as
  /// JmsApiConstants.
  /// </summary>
  public class SIApiConstants
  {
    /// <summary>
    /// The reserved value denoting a JMS message with no body.
    /// </summary>
    public const String JMS_FORMAT = "JMS:";

    /// <summary>
    /// The reserved value denoting that a message has no particular
    /// format and the contents of the message should be treated
    /// as a raw sequence of bytes.
    /// </summary>
    public const String JMS_FORMAT_BYTES = "JMS:bytes";

    /// <summary>
    /// The reserved value denoting that a message is a JMS text message.
    /// </summary>
    public const String JMS_FORMAT_TEXT = "JMS:text";

    /// <summary>
    /// The reserved value denoting that a message is a JMS object message.
    /// The data within the message should be a JMSObjectFormat object,
    /// along with some serialized bytes.
    /// </summary>
    public const String JMS_FORMAT_OBJECT = "JMS:object";

    /// <summary>
    /// The reserved value denoting that a message is a JMS stream message.
    /// The data within the message should contain a JMSStreamMessageFormat
    /// object, along with the stream of data elements.
    /// </summary>
    public const String JMS_FORMAT_STREAM = "JMS:stream";

    /// <summary>
    /// The reserved value denoting that a message is a JMS map message.
    /// The data within the message should be a JMSMapMessageFormat object,
    /// along with the map that makes up the message.
    /// </summary>
    public const String JMS_FORMAT_MAP = "JMS:map";
  }
}
