using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Exception raised when a message cannot be decoded, with the four usual constructors; the
  /// cause-only form stores a null message plus the cause.
  /// </summary>
  public class MessageDecodeFailedException : Exception
  {
    public MessageDecodeFailedException()
      : base()
    {
    }
    
    public MessageDecodeFailedException(Exception cause)
      : base((string) null, cause)
    {
    }

    public MessageDecodeFailedException(String message) : base(message)
    {
    }

    public MessageDecodeFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }
  }
}
