/*
 * Exception for a message of the wrong type, with the four usual constructors; the cause-only one
 * passes a null message and keeps the cause as InnerException.
 */
using System;

namespace IBM.XMS.Formats.MFP
{
  public class IncorrectMessageTypeException : Exception
  {
    public IncorrectMessageTypeException()
      : base()
    {
    } // IncorrectMessageTypeException
    
    public IncorrectMessageTypeException(Exception cause)
      : base((string) null, cause)
    {
    } // IncorrectMessageTypeException

    public IncorrectMessageTypeException(String message)
      : base(message)
    {
    } // IncorrectMessageTypeException

    public IncorrectMessageTypeException(String message, Exception cause)
      : base(message, cause)
    {
    } // IncorrectMessageTypeException
  }
}
