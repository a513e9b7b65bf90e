/*
 * Specialises the message consumer for topics, keeping the topic and an optional subscription name
 * given at construction. The four-argument constructor delegates to the other one with a null
 * subscription name. Topic checks the session state and the consumer's own closed flag before
 * returning the stored destination.
 */
using System;

using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
  internal class XmsTopicSubscriberImpl : XmsMessageConsumerImpl, ITopicSubscriber, IBM.XMS.IMessageConsumer, IBM.XMS.IPropertyContext, IDisposable
  {
    private string subscriptionName_ = null;
    private IDestination topic_ = null;

    private static readonly TraceComponent tc = Tr.Register(typeof (XmsTopicSubscriberImpl), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

    internal XmsTopicSubscriberImpl(XmsSessionImpl session, IDestination dest, string selector, bool noLocal) : this(session, dest, selector, noLocal, (string) null)
    {
    }

    internal XmsTopicSubscriberImpl(XmsSessionImpl session, IDestination dest, string selector, bool noLocal, string subscriptionName) : base(session, dest, selector, noLocal)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "XmsTopicSubscriberImpl_ctor(session, dest, selector, noLocal,subscriptionName)");

        try{
	this.subscriptionName_ = subscriptionName;
	this.topic_ = dest;
	}
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsTopicSubscriberImpl_ctor(session, dest, selector, noLocal,subscriptionName)");
        }
    }

    /// <summary>
    /// Read from the XMSC_NOLOCAL property rather than from the constructor argument.
    /// </summary>
    public override bool NoLocal
    {
      get
      {
        return this.GetBooleanProperty("XMSC_NOLOCAL");
      }
    }

    public IDestination Topic
    {
      get
      {
        // There are two separate checks: state_ rejects with XMSCC0032, and then a closed consumer
        // throws CONSUMER_CLOSED_CWSMQ0100.
        this.state_.CheckNotClosed("XMSCC0032");
        if (this.closed_)
        {
          Exception exception = XMSErrUtils.NewException(typeof (XMSException), "CONSUMER_CLOSED_CWSMQ0100", new object[0], (Exception) null, (object) this, tc, (string) null);
          if (tc.DebugEnabled)
            Tr.Exception(tc, exception);
          throw exception;
        }
        return this.topic_;
      }
    }
  }
}
