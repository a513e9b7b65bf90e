/*
 * Contract for whatever owns WMQ consumers. It shares queue handles through a cache keyed by queue
 * manager, queue, selector and open options, and tracks asynchronous consumers, subscriptions in
 * use and a close counter. It also exposes the connection handle, a lock object, the NMQI objects,
 * the acknowledge mode and the transacted flag.
 */
using System;
using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
  public interface WmqConsumerOwner
  {
    void AddAsyncConsumer();

    /// <summary>
    /// The cache key is the four values qmgrName, queueName, selector and options, so
    /// GetQueueFromCache must be given the same four to find an entry added here.
    /// </summary>
    void AddQueueToCache(Phobj phobj, string qmgrName,
      string queueName, string selector, int options);

    Phobj GetQueueFromCache(string qmgrName,
      string queueName, string selector, int options);

    bool RemoveQueueFromCache(Phobj phobj);

    bool IsAsyncRunning();

    void ResumeAsyncService();

    void SuspendAsyncService();

    bool IsSubscriptionInUse(string subscriptionName);

    void RemoveSubscription(string subscriptionName);

    void RemoveAsyncConsumer();

    void Stop();

    void Start();

    void OperationPerformed(Operation operation, bool syncpoint);

    Byte[] ConnectionIdBytes
    {
      get;
    }

    void DecrementCloseCounter();

    void IncrementCloseCounter();

    int CloseCounter
    {
      get;
    }
    AcknowledgeMode AcknowledgeMode
    {
      get;
    }

    WmqConnection GetConnection();

    Hconn Hconn
    {
      get;
    }

    Object HconnLock
    {
      get;
    }
  
    NmqiEnvironment NmqiEnvironment
    {
      get;
    }

    NmqiMQ NmqiMQ
    {
      get;
    }

    bool Transacted
    {
      get;
    }
  }
}
