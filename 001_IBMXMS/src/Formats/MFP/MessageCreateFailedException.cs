using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Exception for a failed message creation, with the usual four constructors; passing only a
  /// cause leaves the message null and keeps the inner exception.
  /// </summary>
  public class MessageCreateFailedException : Exception
  {
    public MessageCreateFailedException()
      : base()
    {
    }
    
    public MessageCreateFailedException(Exception cause)
      : base((string) null, cause)
    {
    }

    public MessageCreateFailedException(String message) : base(message)
    {
    }

    public MessageCreateFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }
  }
}
