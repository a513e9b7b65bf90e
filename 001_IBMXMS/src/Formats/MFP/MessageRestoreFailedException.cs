using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Exception for a message that cannot be restored, with the usual four constructors; passing
  /// only a cause leaves the message null and keeps it inner.
  /// </summary>
  public class MessageRestoreFailedException : Exception
  {
    public MessageRestoreFailedException()
      : base()
    {
    }
    
    public MessageRestoreFailedException(Exception cause)
      : base((string) null, cause)
    {
    }

    public MessageRestoreFailedException(String message) : base(message)
    {
    }

    public MessageRestoreFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }
  }
}
