using System;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Admin;


namespace IBM.XMS.Impl
{
/// <summary>
/// Implementation of the XMS IQueueSession.
/// </summary>
class QueueSession : Session, IQueueSession
{
   private static readonly TraceComponent tc = Tr.Register(typeof(QueueSession), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

   // Base constructor
   internal QueueSession(
        bool transaction,
        AcknowledgeMode ack,
        ISICoreConnection coreConnection,
        QueueConnection queueConnection) :
            base(transaction, ack, coreConnection, queueConnection)
   {
      // The base Session constructor does all the setup; these calls only record entry and exit.
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
   } // ctor


   /// <summary>
   /// Create a QueueSender to send messages to the specified Queue.
   /// </summary>
   /// <param name="queue">the Queue to access, or null if the Sender is
   /// is not to be associated with a particular Queue at creation time.</param>
   /// <returns>the newly-created QueueSender</returns>
   public IQueueSender CreateSender(IQueue queue)
   {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateSender()");
      if (tc.DebugEnabled) Tr.Debug(tc, "CreateSend(): queue = " + queue);

      try {
         // Create a new QueueSender object.
         IQueueSender returnValue = (IQueueSender) CreateProducer(queue);
         
         if (tc.DebugEnabled) Tr.Debug(tc, "CreateSender(): Returns : " + returnValue);
         return returnValue;
      } catch (XMSException e) {
         if (tc.DebugEnabled) Tr.Debug(tc, "CreateSender(): exception : " + e);
         // A bare throw rethrows with the original stack trace; only XMSException is logged here,
         // and other exceptions pass through untraced.
         throw;
      } finally {
         if (tc.EntryEnabled) Tr.Exit(tc, "CreateSender()");
      }
   } // CreateSender

   /// <summary>
   /// Creates a QueueReceiver to receive messages from the specified queue.
   /// </summary>
   /// <remarks>
   ///  Actual method signature: QueueReceiver CreateReceiver(Queue queue,
   ///  String messageSelector)
   /// </remarks>
   /// <param name="queue">the Queue to access</param>
   /// <param name="messageSelector">only messages with properties matching the
   /// messageSelector expression are delivered.</param>
   /// <returns>the newly-created QueueReceiver.</returns>
   public IQueueReceiver CreateReceiver(IQueue queue, string messageSelector)
   {
      try {
         if (tc.EntryEnabled) Tr.Entry(tc, "CreateReceiver(IQueue, String)");

         if (tc.DebugEnabled) {
            Tr.Debug(tc, "CreateReceiver(IQueue, String): queue = " + queue);
            Tr.Debug(tc, "CreateReceiver(IQueue, String): messageSelector = " + messageSelector);
         }

         try {
            // Create a new QueueReceiver object
            IQueueReceiver returnValue = (IQueueReceiver) CreateConsumer(queue, messageSelector);

            if (tc.DebugEnabled) Tr.Debug(tc, "CreateReceiver(IQueue, String) : Returns : " + returnValue);
            return returnValue;
         } catch (XMSException e) {
            if (tc.DebugEnabled) Tr.Debug(tc, "CreateReceiver(IQueue, String): Caught : " + e);
            throw;
         }
      } finally {
         // The exit trace names CreateDurableReceiver, so it does not match the entry record
         // written by this method.
         if (tc.EntryEnabled) Tr.Exit(tc, "CreateDurableReceiver(IQueue, String)");
      }
   } // Create Receiver


   /// <summary>
   /// Create a QueueReceiver to receive messages from the specified queue.
   /// </summary>
   /// <param name="queue">the Queue to access</param>
   /// <returns>the newly-created QueueReceiver</returns>
   public IQueueReceiver CreateReceiver(IQueue queue)
   {
      try {
         if (tc.EntryEnabled) Tr.Entry(tc, "CreateReceiver(IQueue)");

         if (tc.DebugEnabled) {
            Tr.Debug(tc, "CreateReceiver(IQueue): queue = " + queue);
         }

         try {
            // A null selector is passed on to CreateConsumer, whose handling of it decides which
            // messages are delivered.
            IQueueReceiver returnValue = CreateReceiver(queue, null);
            if (tc.DebugEnabled) 
               Tr.Debug(tc, "CreateReceiver(IQueue): Returns : " + returnValue);
            return returnValue;
         } catch (XMSException e) {
            if (tc.DebugEnabled) Tr.Debug(tc, "CreateReceiver(IQueue): Exception : " + e);
            throw;
         }
      } finally {
         // The exit trace name differs from the entry name "CreateReceiver(IQueue)".
         if (tc.EntryEnabled) Tr.Exit(tc, "CreateReceiver(IQueueReceiver)");
      }
   } // CreateReceiver()

   // A QueueSession does not support topic specific methods such as CreateTopic,
   // so the base methods are overridden to fail.
   public override IDestination CreateTopic(string topicName) 
   {
      // The finally block still writes the exit trace after the exception is thrown, so entry and
      // exit records stay paired.
      try {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateTopic()");
        // Every topic-only override throws IllegalStateException with the same message key,
        // passing the operation name and "QueueSession" as inserts.
        throw XMSErrUtils.NewException( typeof(IllegalStateException), "INVALID_OP_FOR_CLASS_CWSIA0481", new object[] { "CreateTopic", "QueueSession" }, null, this, tc, null );
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateTopic()");
      }
   }


   public override void Unsubscribe( String name)
   {
      try {
        // The entry trace reads "Unsubscriber()" while the exit reads "Unsubscribe()", so the pair
        // does not match by name.
        if (tc.EntryEnabled) Tr.Entry(tc, "Unsubscriber()");
        throw XMSErrUtils.NewException( typeof(IllegalStateException), "INVALID_OP_FOR_CLASS_CWSIA0481", new object[] { "Unsubscribe", "QueueSession" }, null, this, tc, null );
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "Unsubscribe()");
      }
   }


   public override IDestination CreateTemporaryTopic()
   {
      try {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateTemporaryTopic()");
        throw XMSErrUtils.NewException( typeof(IllegalStateException), "INVALID_OP_FOR_CLASS_CWSIA0481", new object[] { "CreateTemporaryTopic", "QueueSession" }, null, this, tc, null );
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateTemporaryTopic()");
      }
   }


   /// <summary>
   /// Both CreateDurableSubscriber overloads are overridden, so neither base version can be reached
   /// through a QueueSession.
   /// </summary>
   public override IMessageConsumer CreateDurableSubscriber(IDestination topic, string name, string messageSelector, bool noLocal)
   {
      try {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateDurableSubscriber()");
        throw XMSErrUtils.NewException( typeof(IllegalStateException), "INVALID_OP_FOR_CLASS_CWSIA0481", new object[] { "CreateDurableSubscriber", "QueueSession" }, null, this, tc, null );
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateDurableSubscriber()");
      }
   }


   public override IMessageConsumer CreateDurableSubscriber(IDestination topic, string name)
   {
      try {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateDurableSubscriber()");
        throw XMSErrUtils.NewException( typeof(IllegalStateException), "INVALID_OP_FOR_CLASS_CWSIA0481", new object[] { "CreateDurableSubscriber", "QueueSession" }, null, this, tc, null );
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateDurableSubscriber()");
      }
   }


   /// <summary>
   /// Instantiate a QueueReceiver.
   /// </summary>
   protected override IMessageConsumer InstantiateConsumer(ConsumerProperties props)
   {
      try {
         if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateConsumer() ");

         try {
            // This factory override is what makes every consumer of a QueueSession a
            // QueueReceiver, which the casts in CreateReceiver rely on.
            QueueReceiver returnValue = new QueueReceiver(CoreConnection, this, props);
            if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateConsumer(): Returns: " + returnValue);
            return returnValue;
         } catch (XMSException e) {
            if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateConsumer(): Exception : " + e);
            throw;
         }
      } finally {
         if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateConsumer() ");
      }
   } // InstantiateConsumer


   /// <summary>
   /// Instantiate a QueueSender.
   /// </summary>
   protected override IMessageProducer InstantiateProducer(IDestination destination)
   {
      try {
         if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateProducer() ");

         if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateProducer(): destination = " + destination);

         try {
            // This factory override is what makes every producer of a QueueSession a QueueSender,
            // which the cast in CreateSender relies on.
            QueueSender returnValue = new QueueSender( destination, CoreConnection, this);
            // The debug text here says InstantiateConsumer even though this is the producer path.
            if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateConsumer(): Returns: " + returnValue);
            return returnValue;
         } catch (XMSException e) {
            if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateProducer(): Exception : " + e);
            throw;
         }
      } finally {
         if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateProducer() ");
      }
   } // InstantiateProducer
   
} // Class QueueSession
} // Namespace
