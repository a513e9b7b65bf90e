/*
 * Message whose body is a single settable string, Text.
 */
using System;

namespace IBM.XMS
{
  public interface ITextMessage : IMessage, IPropertyContext
  {
    //
    // Properties
    //

    
    String Text
    {
      get;
      set;
    }
  }
}
