/*
 * Message consumer that either pushes messages to a MessageListener delegate or returns them from
 * Receive, Receive with a delay, or ReceiveNoWait. The selector and NoLocal are read-only.
 */
using System;

namespace IBM.XMS
{
  public delegate void MessageListener (IMessage msg);

  public interface IMessageConsumer : IPropertyContext, IDisposable
  {
    //
    // Properties
    //

    
    String MessageSelector
    {
      get;
      //no setter
    }

    
    MessageListener MessageListener
    {
      get;
      set;
    }

    //
    // Methods
    //

    
    void Close ();           

    
    IMessage Receive ();
          

    IMessage Receive(long delay);
         

    IMessage ReceiveNoWait();


    bool NoLocal
    {
      get;
      // no setter
    }



  }
}
