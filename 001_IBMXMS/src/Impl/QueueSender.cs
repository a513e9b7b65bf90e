using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Admin;


namespace IBM.XMS.Impl
{
/// <summary>
/// Implementation of the XMS IQueueSender.
/// </summary>
class QueueSender : MsgProducer, IQueueSender
{

   private static readonly TraceComponent tc = Tr.Register(typeof(QueueSender), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

   /// <summary>
   /// Constructed only through QueueSession.InstantiateProducer; the destination may be null when
   /// the sender is created without a queue.
   /// </summary>
   internal QueueSender ( IDestination destination, ISICoreConnection coreConnection, Session session ) : base(destination, coreConnection, session)
   {
      // The try/finally only pairs the entry and exit trace records, since the base constructor
      // has already run by the time this body starts.
      try {
         if (tc.EntryEnabled)
            Tr.Entry(tc, "ctor() ", new object[] {  });

         if (tc.DebugEnabled) {
            Tr.Debug(tc, "ctor(): destination = " + destination);
            Tr.Debug(tc, "ctor(): coreConnection = " + coreConnection);
            Tr.Debug(tc, "ctor(): session = " + session);
         } // if (tc.isDebugEnabled)
      }
      finally {
         if (tc.EntryEnabled) Tr.Exit(tc, "ctor() ", new object[] {  });
      }
   } // ctor


   /// <summary>
   /// Gets the Queue associated with this QueueSender.
   /// </summary>
   public IQueue Queue
   {
      get {
         try {
            if (tc.EntryEnabled) Tr.Entry(tc, "Queue.get()");

            // Checked before the cast so a closed sender throws instead of returning its queue.
            CheckClosed();

            // Returns null when the sender was created with a null queue, because a null reference
            // casts to null without error.
            IQueue returnValue = (IQueue) Destination;
            if (tc.DebugEnabled) Tr.Debug(tc, "Queue.get(): returns " + returnValue);
            return returnValue;
         } finally {
            if (tc.EntryEnabled) Tr.Exit(tc, "Queue.get()");
         }
      } // get
   } // Queue
   

   //-------------------------------------------------------
   // begin jms methods
   
   /// <summary>
   /// Sends a message to a queue.
   /// </summary>
   /// <param name="queue">the destination queue to send this message to</param>
   /// <param name="message">the message to send</param>
   public void Send(IQueue queue, IMessage message)
   {
      try {
         if (tc.EntryEnabled) Tr.Entry(tc, "Send(IQueue, IMessage)");

         if (tc.DebugEnabled) {
            Tr.Debug(tc, "Send(IQueue, IMessage): queue = " + queue);
            Tr.Debug(tc, "Send(IQueue, IMessage): message = " + message);
         } // if (tc.isDebugEnabled)

         // The cast to IDestination is an upcast and adds no check; the base Send handles the
         // destination and message.
         base.Send((IDestination) queue, message);
      } finally {
         // The exit trace here reads "Queue.get()", so trace output for this method shows a
         // mismatched entry and exit pair.
         if (tc.EntryEnabled) Tr.Exit(tc, "Queue.get()");
      }
   } // Send


   /// <summary>
   /// Sends a message to a queue, specifying delivery mode, priority and time to
   /// live. Actual method signature is:
   /// void Send(IQueue queue, IMessage message, DeliveryMode deliveryMode,
   /// int priority, long timeToLive).
   /// </summary>
   /// <param name="queue">the destination queue to send this message to</param>
   /// <param name="message">the message to send</param>
   /// <param name="deliveryMode">The delivery mode to use for sending this message</param>
   /// <param name="priority">the priority of the message</param>
   /// <param name="timeToLive">the message's lifetime (in milliseconds)</param>
   public void Send(IQueue queue, IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive)
   {
      try {
         if (tc.EntryEnabled) Tr.Entry(tc, "Send(IQueue, IMessage, DeliveryMode, int, long)");

         if (tc.DebugEnabled) {
            Tr.Debug(tc, "Send(IQueue, IMessage): queue = " + queue);
            Tr.Debug(tc, "Send(IQueue, IMessage): message = " + message);
            Tr.Debug(tc, "Send(IQueue, IMessage): deliveryMode = " + deliveryMode);
            Tr.Debug(tc, "Send(IQueue, IMessage): priority = " + priority);
            Tr.Debug(tc, "Send(IQueue, IMessage): timeToLive = " + timeToLive);
         } // if (tc.isDebugEnabled)

         // Per the doc comment, timeToLive is in milliseconds; delivery mode, priority and
         // lifetime apply to this one message only.
         base.Send((IDestination) queue, message, deliveryMode, priority, timeToLive);
      } finally {
         if (tc.EntryEnabled) Tr.Exit(tc, "Send(IQueue, IMessage, DeliveryMode, int, long)");
      }
   } // Send
   
   // end JMS methods
} // of class QueueSender
} // of namespace
