using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Exception for a failed message copy, with the four standard constructors; the cause-only form
  /// sets a null message and keeps the cause.
  /// </summary>
  public class MessageCopyFailedException : Exception
  {
    public MessageCopyFailedException()
      : base()
    {
    }
    
    public MessageCopyFailedException(Exception cause)
      : base((string) null, cause)
    {
    }

    public MessageCopyFailedException(String message) : base(message)
    {
    }

    public MessageCopyFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }
  }
}
