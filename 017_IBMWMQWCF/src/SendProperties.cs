using IBM.XMS;

namespace IBM.WMQ.WCF
{
  /// <summary>
  /// Priority, time-to-live and delivery mode used when sending; built from a received message, the
  /// time-to-live holds the expiry less the send timestamp, where 0 means none.
  /// </summary>
  class SendProperties
  {
    static readonly TraceHelper trace_ = new TraceHelper(typeof(SendProperties));

    int priority_;
    long timeToLive_;
    DeliveryMode deliveryMode_;

    internal SendProperties(int priority, long timeToLive, DeliveryMode deliveryMode)
    {
      if (trace_.EntryEnabled) { trace_.Entry("<init>" + nameof(SendProperties) + "(int,long,DeliveryMode)", new object[] { priority, timeToLive, deliveryMode }); }
      priority_ = priority;
      timeToLive_ = timeToLive;
      deliveryMode_ = deliveryMode;
      if (trace_.EntryEnabled) { trace_.Exit("<init>" + nameof(SendProperties) + "(int,long,DeliveryMode)"); }
    }

    internal int Priority
    {
      get
      {
        return priority_;
      }
      set
      {
        priority_ = value;
      }
    }

    internal long TimeToLive
    {
      get
      {
        return timeToLive_;
      }
      set
      {
        timeToLive_ = value;
      }
    }

    internal DeliveryMode DeliveryMode
    {
      get
      {
        return deliveryMode_;
      }
      set
      {
        deliveryMode_ = value;
      }
    }
  }
}
