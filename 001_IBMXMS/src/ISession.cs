/*
 * Session contract: it creates every message type, consumers, durable subscribers, producers,
 * browsers, and named or temporary queues and topics. It ends work through Commit, Rollback or
 * Recover. Transacted and AcknowledgeMode have no setters here, so they stay as the session was
 * created.
 */
using System;

namespace IBM.XMS
{
  public interface ISession : IPropertyContext, IDisposable
  {
    #region Properties
    
    bool Transacted
    {
      get;
      // no setter
    }

    
    AcknowledgeMode AcknowledgeMode
    {
      get;
      // no setter
    }

    #endregion

    #region Methods
    
    void Close ();

    
    void Commit ();

    
    void Recover ();

    
    void Rollback ();

    
    void Unsubscribe (string subscription);

    
    IBytesMessage CreateBytesMessage ();

    
    IMapMessage CreateMapMessage ();

    
    IMessage CreateMessage ();

    
    IObjectMessage CreateObjectMessage ();

    
    IStreamMessage CreateStreamMessage ();

    
    ITextMessage CreateTextMessage ();

    
    /// <summary>
    /// This overload takes initialValue for the text body; the parameterless one leaves the body to
    /// be set later through Text.
    /// </summary>
    ITextMessage CreateTextMessage (String initialValue);
    

    
    IMessageConsumer CreateConsumer (IDestination dest);

    
    /// <summary>
    /// Consumer overloads add a selector, then noLocal. Durable subscribers also need a
    /// subscription name, the same string that Unsubscribe takes.
    /// </summary>
    IMessageConsumer CreateConsumer (IDestination dest,
                                    String       selector);

    
    IMessageConsumer CreateConsumer (IDestination dest,
                                    String       selector,
                                    bool       noLocal);

    
    IMessageConsumer CreateDurableSubscriber (IDestination dest,
                                             string       subscription);

    
    IMessageConsumer CreateDurableSubscriber (IDestination dest,
                                              string       subscription,
                                              string       selector,
                                              bool       noLocal);

    
    IMessageProducer CreateProducer (IDestination dest);

    
    /// <summary>
    /// Queues and topics both come back as IDestination, so callers tell them apart through TypeId.
    /// </summary>
    IDestination CreateQueue (String queue);
    

    IDestination CreateTopic (String topic);


    IDestination CreateTemporaryQueue();


    IDestination CreateTemporaryTopic();

  
    /// <summary>
    /// Browsers take an IDestination for the queue; the one-argument form has no selector.
    /// </summary>
    IQueueBrowser CreateBrowser (IDestination queue);
    
    IQueueBrowser CreateBrowser (IDestination queue,
                                String selector);

    #endregion
  }
}
