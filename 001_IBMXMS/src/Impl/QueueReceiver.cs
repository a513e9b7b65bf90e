/*
 * Receives messages from a queue by building on the shared consumer logic in MsgConsumer. The
 * constructor hands the connection, session and consumer properties to the base class and adds
 * only tracing. The Queue property calls CheckClosed, then returns the base Destination as an
 * IQueue.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Admin;

namespace IBM.XMS.Impl
{
/// <summary>
/// Implementation of the XMS IQueueReceiver.
/// </summary>
class QueueReceiver : MsgConsumer , IQueueReceiver
{

   private static readonly TraceComponent tc = Tr.Register(typeof(QueueReceiver), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

   internal QueueReceiver( ISICoreConnection coreConnection, Session session, ConsumerProperties props): base(coreConnection, session, props)
   {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties)", new object[] { });

      // This is the only place props is read directly, so it runs only when debug tracing is
      // enabled.
      if (tc.DebugEnabled) {
         Tr.Debug(tc, "ctor(): coreConnection = " + coreConnection);
         Tr.Debug(tc, "ctor(): dest = " + props.Destination);
         Tr.Debug(tc, "ctor(): selector = " + props.Selector);
         Tr.Debug(tc, "ctor(): session = " + session);
      } // if (tc.isDebugEnabled)

      if (tc.EntryEnabled) Tr.Exit(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties)", new object[] { });
   } // ctor


   ///<summary>
   /// Gets the Queue associated with the Queue Receiver.
   ///</summary>
   public IQueue Queue
   {
      get {
         try {
            if (tc.EntryEnabled) Tr.Entry(tc, "Queue.get()");

            CheckClosed();

            // A null Destination casts to null, while a destination that is not an IQueue throws
            // InvalidCastException.
            IQueue returnValue = (IQueue)Destination;

            if (tc.DebugEnabled)
               Tr.Debug(tc, "Queue.get(): Returns queue: " + returnValue);
            return returnValue;
         } finally {
            if (tc.EntryEnabled) Tr.Exit(tc, "Queue.get()");
         }
      } // get
   } // Queue
} // of class QueueReceiver
} // of namespace
