/*
 * Base message contract: settable JMS header fields, including a correlation ID exposed both as a
 * string and as bytes. It also offers a read-only enumeration of property names, and Acknowledge,
 * ClearBody and ClearProperties.
 */
using System;
using System.Collections;

namespace IBM.XMS
{
  public interface IMessage : IPropertyContext
  {
    #region Properties

    
    string JMSCorrelationID
    {
      get;
      set;
    }

    
    byte[] JMSCorrelationIDAsBytes
    {
      get;
      set;
    }

    
    DeliveryMode JMSDeliveryMode
    {
      get;
      set;
    }

    
    IDestination JMSDestination
    {
      get;
      set;
    }

   
    long JMSExpiration
    {
      get;
      set;
    }


    String JMSMessageID
    {
      get;
      set;
    }
   
    int JMSPriority
    {
      get;
      set;
    }

    
    bool JMSRedelivered
    {
      get;
      set;
    }

    
    IDestination JMSReplyTo
    {
      get;
      set;
    }

    
    long JMSTimestamp
    {
      get;
      set;
    }

    
    string JMSType
    {
      get;
      set;
    }

    
    /// <summary>
    /// PropertyNames is a plain IEnumerator, so Current yields object and callers cast each name
    /// they read.
    /// </summary>
    IEnumerator PropertyNames
    {
      get;
      // no setter
    }

    #endregion

    #region Methods
    
    void Acknowledge ();

    
    void ClearBody ();

    
    void ClearProperties ();

    #endregion
  }
}
