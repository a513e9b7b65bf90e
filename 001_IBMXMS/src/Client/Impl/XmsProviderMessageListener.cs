/*
 * Connects provider message delivery for one consumer to the application's message listener. The
 * constructor takes a snapshot of the consumer's session acknowledge mode and connection.
 * OnMessage then holds the session's async delivery lock while it wraps each provider message in
 * an XMS message and calls the listener. If the listener throws an XMSException, the consumer
 * decides whether the listener is called again or the message goes to poison handling. After
 * delivery, the session state is checked and the consumer may be stopped.
 */
using System;
using System.Threading;
using IBM.XMS.Client;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;
using IBM.XMS.Util;
using System.Collections;

namespace IBM.XMS.Client.Impl
{
    class XmsProviderMessageListener : ProviderMessageListener
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(XmsProviderMessageListener),
            "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// To refer to the owning object in inner classes
        /// </summary>
        private XmsMessageConsumerImpl enclosingInstance_ = null;
        /// <summary>
        /// Application delegate called once per delivery attempt, so a message that is retried
        /// reaches it more than once.
        /// </summary>
        private MessageListener xmsListener_;
        private object sessionLock_;
        private XmsConnectionImpl connection_;
        /// <summary>
        /// Cached once at construction, so a later change to the session's acknowledge mode is not
        /// seen by this listener.
        /// </summary>
        private int sessionAckMode_;

        /// <summary>
        /// Construct an XmsProviderMessageListener.
        /// </summary>
        /// <param name="xmsListener"></param>
        public XmsProviderMessageListener(XmsMessageConsumerImpl myInstance, MessageListener xmsListener)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsProviderMessageListener_ctor(myInstance, xmsListener)");

            try
            {
                enclosingInstance_ = myInstance;
                xmsListener_ = xmsListener;
                // These reads dereference the consumer and its session, so a null consumer or
                // session throws before any field after the consumer is set.
                sessionLock_ = enclosingInstance_.session_.AsyncDeliveryLock;
                sessionAckMode_ = (int)enclosingInstance_.session_.AcknowledgeMode;
                connection_ = (XmsConnectionImpl)enclosingInstance_.session_.Connection;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsProviderMessageListener_ctor(myInstance, xmsListener)");
            }
        }

        /// <summary>
        /// Called by the provider when a message is delivered to this listener
        /// </summary>
        /// <param name="message"> The XMS message</param>
        public virtual void OnMessage(ProviderMessage message)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "OnMessage(message)");

            //Set the MessageLister set flag to true
            enclosingInstance_.MessageListenerSet = true;

            try
            {
                // Marks the calling thread as the session's listener thread for the length of this
                // callback; it is cleared after the session-state switch.
                enclosingInstance_.session_.messageListenerThread_ = Thread.CurrentThread;

                if (message != null)
                {
                    try
                    {
                        // Held across pre-consume, every listener attempt and post-consume, and
                        // released in the finally below. Other async deliveries on the session are
                        // therefore serialized with this one.
                        enclosingInstance_.session_.AsyncDeliveryLock.Acquire();

                        // Only acknowledge mode 4 asks pre-consume to notify; no other mode passes
                        // true.
                        bool notifyPostConsume = sessionAckMode_ == 4;
                        try
                        {
                            enclosingInstance_.session_.NotifyMessagePreConsume(notifyPostConsume);

                            // Seeds the attempt number from the message. A message whose
                            // JMSXDeliveryCount is 3 starts at 3, so it is flagged redelivered
                            // before the listener first sees it.
                            int predictedDelivery = this.GetDeliveryCount(message);
                            Boolean requeueMessage = false;
                            Boolean caughtException = false;

                            do
                            {

                                // With no JMSXDeliveryCount the first attempt is 1 and is not
                                // flagged. After one retry the counter is 2, so the retried copy
                                // carries JMSRedelivered.
                                if (predictedDelivery > 1)
                                    message.JMSRedelivered = true;

                                if (requeueMessage)
                                {
                                    // Checked only on a retry pass. If the consumer state is 2,
                                    // acknowledge modes 3 or 1 roll back and the method returns
                                    // without calling the listener again. The finally blocks still
                                    // release the delivery lock and clear MessageListenerSet.
                                    if (enclosingInstance_.state_.GetState() == 2)
                                    {
                                        if (sessionAckMode_ == 3 || sessionAckMode_ == 1)
                                            enclosingInstance_.session_.RollbackTransaction();
                                        if (tc.DebugEnabled)
                                            Tr.Debug(tc, "The session closing, hence returning after rolling back",null);
                                        return;
                                    }
                                }

                                // Reset for each attempt, so a retry that succeeds leaves
                                // caughtException false and allows post-consume to run.
                                requeueMessage = false;
                                caughtException = false;

                                try
                                {
                                    // A fresh XMS wrapper is built on every attempt from the same
                                    // provider message.
                                    IMessage xmsMessage = XmsMessageImpl.InboundXmsInstance(message, enclosingInstance_.session_, enclosingInstance_.session_.ConnectionTypeName);
                                    xmsListener_ (xmsMessage);      
                                }
                                catch (XMSException jmse)
                                {
                                    caughtException = true;

                                    try
                                    {
                                        if (connection_ != null)
                                            connection_.ReportException(jmse, false);//could a session have a connection NULL??

                                        // When ShouldMessageBeRequeued returns false, the loop
                                        // calls the listener again with the next attempt number.
                                        // When it returns true, the message is passed to
                                        // HandlePoisonMessage and the loop ends.
                                        if (!enclosingInstance_.ProviderConsumer.ShouldMessageBeRequeued(predictedDelivery, message))
                                        {
                                            requeueMessage = true;
                                        }
                                        else
                                        {
                                            requeueMessage = false;
                                            enclosingInstance_.ProviderConsumer.HandlePoisonMessage(message);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // If reporting, the requeue decision or poison handling
                                        // throws, the consumer is closed. requeueMessage is left
                                        // false in that case (or whatever was already assigned),
                                        // so the loop exits.
                                        enclosingInstance_.EmergencyClose();
                                    }
                                }

                                // Advances once per attempt whatever the outcome, so the next pass
                                // compares against one more delivery.
                                predictedDelivery++;

                            } while (requeueMessage);

                            // Post-consume runs only when the last attempt succeeded and the
                            // acknowledge mode is 3 or 1. Mode 4 notifies at pre-consume but gets
                            // no post-consume call here.
                            if (!caughtException)
                            {
                                if (sessionAckMode_ == 3 || sessionAckMode_ == 1)
                                {
                                    try
                                    {
                                        enclosingInstance_.session_.NotifyMessagePostConsume();
                                    }
                                    catch (XMSException)
                                    {
                                        // A post-consume failure is ignored while the session
                                        // state is 2. Otherwise the rethrow reaches the outer
                                        // catch, which closes the consumer, writes an FFST and
                                        // reports to the connection.
                                        if (enclosingInstance_.session_.State == 2)
                                        {
                                            if (tc.DebugEnabled)
                                                Tr.Debug(tc, "NotifyMessagePostConsume failed due to Session stopped. Exception ignored");
                                        }
                                        else
                                        {
                                            if (tc.DebugEnabled)
                                                Tr.Debug(tc, "NotifyMessagePostConsume failed. Rethrowing the exception...");
                                            //destructive exceptions shall be caught below
                                            throw; 
                                        }
                                    }
                                }
                            }
                        }
                        catch (XMSException jmse)
                        {
                            // Catches XMSExceptions from pre-consume and from rethrown
                            // post-consume failures. Exceptions of other types escape after the
                            // lock is released.
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Exception during OnMessage", new Object[] { jmse });
                            enclosingInstance_.EmergencyClose();
                            Hashtable inserts = new Hashtable();
                            inserts.Add("Messageid", "XMSCC0032");
                            inserts.Add("Exception", jmse);
                            FFDCFilter.WriteFFST("XmsProviderMessageListener_OnMessage", "OnMessage", null, new Object[] { inserts });
                            if (connection_ != null)
                                connection_.ReportException(jmse, false); //could a session have a connection NULL?
                        }
                    }
                    finally
                    {
                        enclosingInstance_.session_.AsyncDeliveryLock.Release();
                    }
                }

                // Read after the delivery lock has been released, so it reflects any state change
                // the listener made during the callback.
                int state = enclosingInstance_.session_.State;

                switch (state)
                {
                    // Session state 2 stops the consumer only when it is not closed and its own
                    // state is not already 2, which avoids stopping it a second time.
                    case 2:
                        {
                                try
                                {
                                    if (enclosingInstance_ != null && !enclosingInstance_.closed_
                                        && enclosingInstance_.state_.GetState() != 2)
                                    {
                                        enclosingInstance_.Stop();
                                    }
                                }
                                catch (XMSException jmse)
                                {
                                    if (connection_ != null)
                                        connection_.ReportException(jmse, false);//could a session have a connection NULL?
                                }

                            break;
                        }
                    // Session state 3 stops the consumer without checking whether it is closed.
                    case 3:
                        {
                                try
                                {
                                    if (enclosingInstance_ != null)
                                        enclosingInstance_.Stop();
                                }
                                catch (XMSException)
                                {
                                    // a close issued inside OnMessage makes stopping fail; ignored
                                }
                            break;
                        }
                }

                enclosingInstance_.session_.messageListenerThread_ = null;

            }
            finally
            {
                //Set the MessageLister set flag to false
                enclosingInstance_.MessageListenerSet = false;

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "OnMessage(message)");
            }
        }

        /// <summary>
        /// Returns JMSXDeliveryCount when the message carries it and 1 otherwise. A failure in
        /// GetIntProperty propagates to OnMessage.
        /// </summary>
        private int GetDeliveryCount(ProviderMessage message)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetDeliveryCount(message)");

            int deliveryCount = 1;

            try
            {
                if (message.PropertyExists("JMSXDeliveryCount"))
                {
                    deliveryCount = message.GetIntProperty("JMSXDeliveryCount");
                }

                return deliveryCount;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetDeliveryCount(message)");
            }
        }
    }
}
