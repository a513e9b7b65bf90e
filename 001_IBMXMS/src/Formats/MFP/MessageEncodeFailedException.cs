using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Exception raised when a message cannot be encoded, with the four usual constructors; the
  /// cause-only form stores a null message plus the cause.
  /// </summary>
  public class MessageEncodeFailedException : Exception
  {
    public MessageEncodeFailedException()
      : base()
    {
    }
    
    public MessageEncodeFailedException(Exception cause)
      : base((string) null, cause)
    {
    }

    public MessageEncodeFailedException(String message) : base(message)
    {
    }

    public MessageEncodeFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }
  }
}
