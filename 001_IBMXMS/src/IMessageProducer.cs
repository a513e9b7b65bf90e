/*
 * Producer with settable defaults for delivery mode, priority, time to live, and turning off
 * message IDs or timestamps. Send overloads add an explicit destination, explicit per-message
 * settings, both, or neither.
 */
using System;

namespace IBM.XMS
{
  public interface IMessageProducer : IPropertyContext, IDisposable
  {
    // Properties

    
    DeliveryMode DeliveryMode
    {
      get;
      set;
    }

   
    bool DisableMessageID
    {
      get;
      set;
    }

    
    bool DisableMessageTimestamp
    {
      get;
      set;
    }

    
    int Priority
    {
      get;
      set;
    }

   
    long TimeToLive
    {
      get;
      set;
    }

   
    IDestination Destination
    {
      get;
      // no setter
    }


    //
    // Methods
    //


    void Close ();

    void Send (IMessage msg);

    void Send (IMessage msg, DeliveryMode deliveryMode, int priority, long timeToLive);

    /// <summary>
    /// Destination has no setter, so sending elsewhere goes through the overloads that take dest.
    /// </summary>
    void Send (IDestination dest, IMessage msg);

    void Send (IDestination dest, IMessage msg, DeliveryMode deliveryMode, int priority, long timeToLive);


  }
}
