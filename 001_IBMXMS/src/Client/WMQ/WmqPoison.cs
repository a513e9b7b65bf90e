/*
 * Takes a message that a consumer could not process and moves it aside over the owner's MQ
 * connection. It first tries to put the message on the destination's backout requeue queue. When
 * that is not possible, it writes the message with a dead-letter header to the queue manager's
 * dead-letter queue and, if the sender asked for one, sends an exception report to the reply-to
 * queue. The public HandlePoisonMessage overloads wrap their input in a PoisonMessage and pass it
 * to one private method, which picks a session, runs these steps and then commits or backs out.
 * Every put goes through Put, and every MQ result goes through CheckNmqiCallSuccess, which throws
 * on any nonzero code. The compCode and reason fields are shared scratch state that these calls
 * write and later read, so overlapping calls on one instance would share them.
 */
using System;
using System.Collections;
using System.Text;
using System.Transactions;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;
using DTC = System.Transactions;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// The WmqPoison object is used to handle poison messages. This class
    /// encapsulates poison message logic.
    /// </summary>
    public class WmqPoison
    {

        /// <summary>
        /// Trace component shared by all instances; every method tests EntryEnabled or DebugEnabled
        /// before tracing, so trace arguments are only built when tracing is on.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqPoison),
                                                                "WMQClient",
                                                                "amqmxmsstd.NLS.CWSMQMessages");

        // WMQ details.
        /// <summary>
        /// WMQ Environment
        /// </summary>
        internal NmqiEnvironment env;

        /// <summary>
        /// WMQ MQ
        /// </summary>
        internal NmqiMQ mq;

        /// <summary>
        /// WMQ SP
        /// </summary>
        internal NmqiSP sp;

        /// <summary>
        /// WMQ Hconn
        /// </summary>
        internal Hconn hconn;

        /// <summary>
        /// WMQ Hobj
        /// </summary>
        internal Hobj consumersHobj;

        /// <summary>
        /// Our "owner"
        /// </summary>
        internal WmqConsumerOwner owner;

        /// <summary>
        /// The destination
        /// </summary>
        internal WmqDestination destination;

        /// <summary>
        /// Destination Attributes.
        /// </summary>
        internal DestinationAttrs destAttrs;

        /// <summary>
        /// QM Attributes
        /// </summary>
        internal QmAttrs qmAttrs;

        // WMQ Return Codes
        /// <summary>
        /// WMQ Error Complation Code
        /// </summary>
        internal int compCode;

        /// <summary>
        /// WMQ Reason Code
        /// </summary>
        internal int reason;

        /// <summary>
        /// WMQ MQCLOSE Completion Code.
        /// </summary>
        internal int compCode2;

        /// <summary>
        /// WMQ MQCLOSE Reason Code.
        /// </summary>
        internal int reason2;

        /// <summary>
        /// JMS Related Details.
        /// </summary>
        internal string subscriptionQueue;

        /// <summary>
        /// WMQ Session object
        /// </summary>
        internal WmqSession session;

        /// <summary>
        /// WMQ Send Marshal
        /// </summary>
        internal WmqSendMarshal sendMarshal;

        /// <summary>
        /// Values of the JmsDeadLetterStyle setting; Deadletter converts the message to a bytes
        /// message only when the setting equals "V7" under an ordinal, case-sensitive comparison,
        /// so any other value, including "V6", keeps the message as it is.
        /// </summary>
        private static string V7_JMS_DEAD_LETTER_STYLE = "V7";
        private static string V6_JMS_DEAD_LETTER_STYLE = "V6";

        internal string jmsMsgId;

        internal string jmsCorrelId;

        private string jmsDeadLetterStyle;

        /// <summary>
        /// Creates a uninitialized instance of the WmqPoison class. Setting
        /// the fields: "owner", "destination" and "hobj" fields is mandatory.
        /// </summary>
        public WmqPoison()
        {
            // Leaves every field at its default, so env, mq, hconn, destAttrs and qmAttrs stay
            // null and the handling methods cannot run until they are assigned.
            return;
        }

        /// <summary>
        /// Creates a uninitialized instance of the WmqPoison class. Setting
        /// the fields: "owner", "destination" and "hobj" fields is mandatory.
        /// </summary>
        /// <param name="owner">
        /// Probable owner of this object.
        /// </param>
        /// <param name="destination">
        /// Destination pointed by this consumer.
        /// </param>
        /// <param name="hobj">
        /// Hobj associated with the destination.
        /// </param>
        /// <param name="subscriptionQueue">
        /// Used when the consumer is a topic consumer. This object is required
        /// in case of publish/subscribe domain. In p2p this object is not
        /// required.
        /// </param>
        public WmqPoison(WmqConsumerOwner owner,
                         WmqDestination destination,
                         Hobj hobj,
                         string subscriptionQueue)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "WmqPoison(WmqConsumerOwner, WmqDestination, Hobj, String)");
            }

            this.owner = owner;
            this.destination = destination;
            this.subscriptionQueue = subscriptionQueue;

            // The environment, MQ interface and connection handle all come from the owner, so
            // every open, put, commit and backout in this class runs on the owner's connection.
            env = owner.NmqiEnvironment;
            mq = owner.NmqiMQ;
            // sp is the same MQ object viewed as NmqiSP; the cast throws InvalidCastException if
            // that object does not implement it.
            sp = (NmqiSP)mq;
            hconn = owner.Hconn;
            // Handle of the consumer's open queue; ComputePMO uses it as the context source, so
            // puts can carry the original message's context.
            consumersHobj = hobj;

            // qmAttrs supplies the dead-letter queue name, and destAttrs supplies the backout
            // threshold and the backout requeue queue name used by the handling methods; both are
            // handed this instance.
            qmAttrs = new QmAttrs(this);
            destAttrs = new DestinationAttrs(this,
                                             consumersHobj,
                                             destination.Name,
                                             destination.IsQueue,
                                             1);

            // Read once per instance from the IBM.XMS/PoisonMessageHandling section, with the V6
            // style passed as the default value.
            jmsDeadLetterStyle =
                ConfigMgr.ReadString("IBM.XMS/PoisonMessageHandling",
                                     "JmsDeadLetterStyle",
                                     V6_JMS_DEAD_LETTER_STYLE);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "WmqPoison(WmqConsumerOwner, WmqDestination, Hobj, String)");
            }
        }

        /// <summary>
        /// Sets the WMQ Consumer HOBJ
        /// </summary>
        public Hobj Hobj
        {
            // Replacing the handle affects later puts, whose put options take their context from
            // it.
            set
            {
                Hobj val = value;
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "Hobj_set", val);
                }

                consumersHobj = val;

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Hobj_set", val);
                }
            }
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "Hobj_set", consumersHobj);
                }

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Hobj_set");
                }

                return consumersHobj;
            }
        }

        /// <summary>
        /// Should the given message be requeued or not.
        /// </summary>
        internal bool ShouldMessageBeRequeued(int attempts)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ShouldMessageBeRequeued(int)");
            }

            // A zero backout threshold is treated as never reached, whatever the attempt count.
            if (destAttrs.BOThresh == 0)
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "ShouldMessageBeRequeued(int)", false, 1);
                }

                return false;
            }

            // Example: with a threshold of 3, two attempts give false and three or more give true,
            // so the result reports whether the backout threshold has been met.
            bool shouldRequeue = (destAttrs.BOThresh <= attempts);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ShouldMessageBeRequeued(int)", shouldRequeue, 2);
            }

            return shouldRequeue;
        }

        internal bool ShouldMessageBeRequeued(int attempts, ProviderMessage message)
        {
            return false;
        }

        /// <summary>
        /// Handles poison message. This API takes only two input fields. These
        /// fields are those necessary for the generation of poison message
        /// handling.
        /// </summary>
        /// <param name="mqmd">
        /// The message descriptor of the message to be handled by thie API.
        /// </param>
        /// <param name="msgBuffers">
        /// The actual message to be handled by this API (WMQ Representation).
        /// </param>
        public ProviderMessage HandlePoisonMessage(MQMessageDescriptor mqmd, byte[] msgBuffers)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "HandlePoisonMessage(MQMessageDescriptor,byte[])");
            }

            // The core method returns null on every path that does not throw, so this overload
            // returns null unless an exception propagates.
            ProviderMessage retVal = null;

            try
            {
                // The core method only tries the backout requeue when this PoisonMessage exposes a
                // WmqMsg; otherwise it goes straight to dead-lettering and reporting.
                PoisonMessage pmsg = new PoisonMessage(mqmd, msgBuffers, this);
                retVal = HandlePoisonMessage(pmsg, 0);
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "HandlePoisonMessage(MQMessageDescriptor,byte[])");
                }
            }

            return retVal;
        }

        public void HandlePoisonMessage(ProviderMessage message)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "HandlePoisonMessage(ProviderMessage)");
            }

            // A zero default reason means the reason in the dead-letter header and report comes
            // from the backout requeue attempt.
            HandlePoisonMessage(message, 0);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "HandlePoisonMessage(ProviderMessage)");
            }
        }

        /// <summary>
        /// Handles poison message. This API takes two input values. These
        /// fields are those necessary for the generation of poison message
        /// handling.
        /// </summary>
        /// <param name="message">
        /// The actual message to be handled by this API (WMQ representation).
        /// </param>
        /// <param name="reason">
        /// This reason code being the argument. Default value being "0"(zero).
        /// </param>
        public void HandlePoisonMessage(WmqMessage message, int reason)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "HandlePoisonMessage(WmqMessage,int)");
            }

            PoisonMessage pmsg = new PoisonMessage(message, this);

            HandlePoisonMessage(pmsg, reason);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "HandlePoisonMessage(WmqMessage,int)");
            }
        }

        /// <summary>
        /// Handles poison message. This API takes two input values. These
        /// fields are those necessary for the generation of poison message
        /// handling.
        /// </summary>
        /// <param name="message">
        /// The actual message to be handled by this API (WMQ representation).
        /// </param>
        /// <param name="reason">
        /// This reason code being the argument. Default value being "0"(zero).
        /// </param>
        public void HandlePoisonMessage(ProviderMessage message, int reason)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "HandlePoisonMessage(ProviderMessage,int)");
            }

            jmsMsgId = message.JMSMessageID;
            jmsCorrelId = message.JMSCorrelationID;

            // The cast throws InvalidCastException for a ProviderMessage that is not a WmqMessage.
            PoisonMessage pmsg = new PoisonMessage((WmqMessage)message, this);

            HandlePoisonMessage(pmsg, reason);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "HandlePoisonMessage(ProviderMessage,int)");
            }
        }

        /// <summary>
        /// This is the core method for all the HandlePoisonMessage methods
        /// above.
        /// </summary>
        private ProviderMessage HandlePoisonMessage(PoisonMessage pmsg, int defaultReason)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,
                         "HandlePoisonMessage(PoisonMessage, int, boolean)",
                         "defaultReason:" + defaultReason);
            }

            // reason and compCode are shared with Put and Syncpoint; clearing them keeps values
            // from an earlier message out of this one's result.
            reason = 0;
            compCode = 0;

            try
            {
                // A session owner is used directly and shares its unit of work with the consumer;
                // a connection owner gets a new auto-acknowledge session here, which the finally
                // block closes again.
                if (owner is WmqSession)
                {
                    session = (WmqSession)owner;
                }
                else if (owner is WmqConnection)
                {
                    WmqConnection con = (WmqConnection)owner;
                    session = (WmqSession)con.CreateSession(con, AcknowledgeMode.AutoAcknowledge);
                }
                else
                {
                    // Any other owner type only produces a diagnostic record, and no session is
                    // assigned in that case.
                    FFDCFilter.WriteFFST("HandlePoisonMessage(PoisonMessage, int, boolean)",
                                         "XMS_POISONMESSAGEPROBE1",
                                         tc,
                                         new Object[] { pmsg, defaultReason });
                }

                // originalSyncpoint is true when the session was not already inside a syncpoint;
                // it becomes forceTransactedCommit, so a transacted session without an ambient
                // transaction is committed only if it had no open unit of work beforehand.
                bool originalSyncpoint = !session.IsSessionInSyncPoint;

                int braCode = 0;
                bool msgToBeRequeued = false;

                // A zero result from BackoutRequeue means the message now sits on the backout
                // queue, and only the syncpoint step remains.
                if (pmsg.WmqMsg != null)
                {
                    braCode = BackoutRequeue(pmsg);
                    if (braCode == 0)
                    {
                        msgToBeRequeued = true;
                    }
                }

                if (!msgToBeRequeued)
                {
                    // Inside the block above, this holds whenever requeue was skipped or failed,
                    // so both the dead-letter step and the report run in those cases.
                    if (braCode != 0 || pmsg.WmqMsg == null)
                    {
                        // A sender that set MQRO_DISCARD_MSG gets no dead-letter copy, but the
                        // exception report below is still attempted.
                        if ((pmsg.GetReport() & MQC.MQRO_DISCARD_MSG) !=
                                                     MQC.MQRO_DISCARD_MSG)
                        {
                            String qmgr = owner.GetConnection().GetQueueManagerName();

                            String queue = null;
                            // The destination written into the dead-letter header is the backout
                            // queue when one is named; otherwise it is the subscription queue for
                            // a topic, or the destination's own name for a queue.
                            if (destAttrs.BORQName == null ||
                                destAttrs.BORQName.Length == 0)
                            {
                                if (destination.IsTopic)
                                {
                                    if (subscriptionQueue == null)
                                    {
                                        // A topic consumer without a subscription queue is only
                                        // recorded as a diagnostic; processing continues with a
                                        // null queue name, which ComputeDLH writes as blanks.
                                        FFDCFilter.WriteFFST("HandlePoisonMessage(PoisonMessage, int, boolean)",
                                                             "XMS_POISONMESSAGEPROBE1",
                                                             tc,
                                                             new Object[] { pmsg, defaultReason });
                                    }
                                    queue = subscriptionQueue;
                                }
                                else
                                {
                                    queue = destination.Name;
                                }
                            }
                            else
                            {
                                queue = destAttrs.BORQName;
                            }

                            // Any nonzero caller-supplied reason replaces the backout result, for
                            // example MQRC_BACKOUT_THRESHOLD_REACHED, in both the dead-letter
                            // header and the report feedback.
                            if (defaultReason != 0)
                            {
                                braCode = defaultReason;
                            }

                            // Now the dlq move logic.
                            Deadletter(pmsg,
                                       queue,
                                       qmgr,
                                       braCode);
                        }

                        // Runs after Deadletter, which works on a clone, so the dead-letter copy
                        // keeps the original descriptor even though SendReport then replaces
                        // pmsg's MQMD with a report descriptor.
                        SendReport(pmsg, braCode);
                    }
                }

                // Change to SyncPoint if we started syncpoint above using MQPUT
                Syncpoint(true, originalSyncpoint);

                return null;
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }

                // On any failure, puts already made under syncpoint are backed out with MQBACK
                // when the session is connection-owned or neither transacted nor
                // client-acknowledged, and the original exception is rethrown; for transacted
                // sessions nothing is rolled back here.
                Syncpoint(false, false);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }

                Syncpoint(false, false);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "HandlePoisonMessage(PoisonMessage, int)");
                }

                // Only the session this method created for a connection owner is closed and
                // cleared; a session owner's session stays open.
                if (owner is WmqConnection)
                {
                    session.Close();
                    session = null;
                }
            }
        }

        /// <summary>
        /// Open the destination with MQOO_BIND_ON_OPEN, and send the
        /// message through.
        /// </summary>
        private int BackoutRequeue(PoisonMessage pmsg)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "BackoutRequeue(PoisonMessage)");
            }

            // With no backout requeue queue configured, the threshold is reported as reached so
            // the caller dead-letters the message instead.
            if (destAttrs.BORQName == null)
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "BackoutRequeue(PoisonMessage)");
                }

                return MQC.MQRC_BACKOUT_THRESHOLD_REACHED;
            }

            try
            {
                // The message is addressed to the backout queue before the put, and Put opens that
                // same queue name.
                pmsg.SetDestination(destAttrs.BORQName);
                Put(pmsg, destAttrs.BORQName, null, false);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }

                // A nonzero MQ reason linked to the failure is returned so it ends up in the
                // dead-letter header; any other failure, or a zero reason, maps to
                // MQRC_BACKOUT_THRESHOLD_REACHED.
                Exception le = e.LinkedException;
                if (le != null && le is IBM.WMQ.MQException)
                {
                    int rc = ((MQException)le).Reason;

                    if (rc != 0)
                    {
                        if (tc.EntryEnabled)
                        {
                            Tr.Exit(tc,
                                    "BackoutRequeue(PoisonMessage)");
                        }

                        return rc;
                    }
                }
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "BackoutRequeue(PoisonMessage)", pmsg);
                }
                return MQC.MQRC_BACKOUT_THRESHOLD_REACHED;
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "BackoutRequeue(PoisonMessage)", pmsg);
            }

            // Put only returns normally when CheckNmqiCallSuccess saw zero codes for MQOPEN and
            // MQPUT, so reason is 0 here and the caller treats the message as requeued.
            return reason;
        }

        private void Deadletter(PoisonMessage pmsg,
                                string qname,
                                string qmname,
                                int reason)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,
                         "Deadletter(PoisonMessage,String,String,int)",
                         qname,
                         qmname,
                         reason);
            }

            // Without a dead-letter queue on the queue manager the message has nowhere to go;
            // XMSWMQ0032 is thrown before the try, so it reaches the caller without the wrapping
            // below.
            if (qmAttrs.deadLetterQ == null || qmAttrs.deadLetterQ.Length == 0)
            {
                XMSException e =
                    (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ0032");

                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }

                throw e;
            }

            try
            {
                /*
                 * Since we may modify the PoisonMessage, to be put onto the
                 * dead letter queue, we will do this (operate on) work with a
                 * clone of the orignal message.
                 */
                PoisonMessage pmsg_clone = (PoisonMessage)pmsg.Clone();

                // setting mqmd destination name and queue manager name for DLQ message below
                pmsg_clone.SetDestination(qmAttrs.deadLetterQ);

                // Only the V7 style with a WmqMsg present changes the clone's body; the original
                // pmsg is left untouched in both branches.
                if (jmsDeadLetterStyle == V7_JMS_DEAD_LETTER_STYLE &&
                    pmsg_clone.WmqMsg != null)
                {
                    /*
                     * This flow is taken to generate messages closer to the
                     * messages as put to the DeadLetterQueue by JMS(XMS Java).
                     * That is, if the message put to the deadletter queue is bytes
                     * message and the messages get unwrapped due to blobless
                     * mode of operation, the message being put to the deadletter
                     * queue will have the body as a part of the message descriptor.
                     * If this message is to be handled by XMS Java provider, the
                     * body will be null causing the application to get a different
                     * message.
                     *
                     * Hence the (unintentional) attempt to make the XMS .Net
                     * generated messages closer to messages written by XMS Java
                     * providers. This is done by writing a bytes messages back
                     * to the deadletter queue on interest. Thus, the messages
                     * can be handled by XMS Java provider blobless mode of
                     * operations.
                     */
                    pmsg_clone.ConvertToBytesMessage();
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Deadletter(PoisonMessage,String,String,int), " +
                        		     "Using the original message to put to DLQ");
                    }
                }

                // The header is built from the clone after any conversion, so its format, encoding
                // and character set describe the body that follows it.
                MQDLH dlh = ComputeDLH(pmsg_clone, qname, qmname, reason);

                pmsg_clone.ChainInDLH(dlh);

                // Dead-letter puts ask the queue manager for a new message id instead of reusing
                // the poison message's id.
                Put(pmsg_clone, qmAttrs.deadLetterQ, null, true);

                return;

            }
            catch (Exception e)
            {

                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }

                Hashtable map = new Hashtable();
                map.Add("XMSC_INSERT_EXCEPTION", e);

                // Every failure inside the try, including a failed put, is wrapped twice:
                // XMSWMQ1079 links the cause, and XMSWMQ1080 links that, so callers see XMSWMQ1080
                // at the top.
                XMSException xe =
                    (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1079");

                xe.LinkedException = e;

                XMSException xpe =
                    (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1080");

                xpe.LinkedException = xe;

                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, xpe);
                }

                throw xpe;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Deadletter(PoisonMessage,String,String,int, boolean)");
                }
            }
        }

        private void Put(PoisonMessage pmsg,
                         string destname,
                         string qmname,
                         bool newMsgId)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Put(PoisonMessage,String,String,bool)");
            }

            // Object Descriptor for MQ_OD Structure
            MQObjectDescriptor od = ComputeOD(destname, qmname);

            // MQOO_PASS_ALL_CONTEXT is requested only when there is no subscription queue, the
            // same condition under which ComputePMO adds MQPMO_PASS_ALL_CONTEXT, because the put
            // option needs the matching open option.
            int openOption = MQC.MQOO_OUTPUT | MQC.MQOO_FAIL_IF_QUIESCING;

            if (subscriptionQueue == null)
            {
                openOption =
                    (openOption | MQC.MQOO_PASS_ALL_CONTEXT);
            }

            // phobj receives the handle from MQOPEN; it is used for the put and then closed.
            IBM.WMQ.Nmqi.Phobj phobj = env.NewPhobj();

            mq.MQOPEN(hconn,
                      ref od,
                      openOption,
                      phobj,
                      out compCode,
                      out reason);

            // A failed open throws here before any put, so no handle is left to close.
            CheckNmqiCallSuccess("MQOPEN",
                                 "XMSWMQ0030",
                                 destname,
                                 compCode,
                                 reason,
                                 "DUMMY_PROBEID");

            // Put Message Options for the MQMessage Structure
            MQPutMessageOptions pmo = ComputePMO(newMsgId);

            // The put writes whatever descriptor and bytes the PoisonMessage holds at this point,
            // such as a report descriptor set by SendReport or a dead-letter header chained in by
            // Deadletter.
            MQMessageDescriptor mqmdCopy = pmsg.MQMD;
            byte[] bbCopy = pmsg.GetByteBuffers();
            int lengthCopy = bbCopy.Length;

            // MQPUT call
            mq.MQPUT(hconn,
                     phobj.HOBJ,
                     mqmdCopy,
                     pmo,           // MMPO Structure
                     lengthCopy,    // Length
                     bbCopy,        // Buffer
                     ref compCode,  // Completion Code
                     ref reason);   // Reason

            // On a context error the put is retried once with MQPMO_PASS_ALL_CONTEXT cleared, so
            // the message still goes out, only without the passed context.
            if (compCode == MQC.MQCC_FAILED &&
                WmqReason.IsContextError(reason))
            {
                pmo.Options &= (~MQC.MQPMO_PASS_ALL_CONTEXT);
                mq.MQPUT(hconn,
                         phobj.HOBJ,
                         mqmdCopy,
                         pmo,
                         lengthCopy,
                         bbCopy,
                         ref compCode,
                         ref reason);
            }

            // MQCLOSE call
            mq.MQCLOSE(hconn, phobj, 0, out compCode2, out reason2);

            // The handle is closed before either result is checked, so a failed put does not leave
            // it open. MQCLOSE writes to compCode2 and reason2, so the put's codes survive, and
            // the put result is checked first, so its error takes precedence over a close error.
            CheckNmqiCallSuccess("MQPUT",
                                 "XMSWMQ0030",
                                 destname,
                                 compCode,
                                 reason,
                                 "DUMMY_PROBEID");

            CheckNmqiCallSuccess("MQCLOSE",
                                 "XMSWMQ0030",
                                 destname,
                                 compCode2,
                                 reason2,
                                 "DUMMY_PROBEID");

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Put(PoisonMessage,String,String,bool)");
            }
        }

        private void Syncpoint(bool commit,
                               bool forceTransactedCommit)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Syncpoint(bool)");
            }

            // Direct MQCMIT or MQBACK on the connection is used when the session was created here
            // for a connection owner, or when the session is neither transacted nor
            // client-acknowledged, so these calls end the unit of work that the syncpoint puts
            // opened.
            if (owner is WmqConnection ||
                (!session.Transacted &&
                 session.AcknowledgeMode != AcknowledgeMode.ClientAcknowledge))
            {
                if (commit)
                {
                    mq.MQCMIT(hconn, ref compCode, ref reason);
                    // A warning with reason 2408 from MQCMIT is turned into success, because
                    // CheckNmqiCallSuccess throws on any nonzero completion code, warnings
                    // included.
                    if (compCode == MQC.MQCC_WARNING &&
                        reason == 2408)
                    {
                        compCode = MQC.MQCC_OK;
                        reason = MQC.MQRC_NONE;
                    }
                }
                else
                {
                    mq.MQBACK(hconn, ref compCode, ref reason);
                }

                CheckNmqiCallSuccess(
                             commit ? "MQCMIT" : "MQBACK",
                             "XMSWMQ0030",
                             destination.Name,
                             compCode,
                             reason,
                             "DUMMY_PROBEID");
            }
            else if (session.Transacted ||
                     session.AcknowledgeMode == AcknowledgeMode.ClientAcknowledge)
            {
		// For transacted or client-acknowledged sessions, an ambient System.Transactions
		// transaction takes precedence, and commit or rollback is left to it.
		Transaction currentTx = Transaction.Current;

		// Without an ambient transaction, the session's local transaction is committed only when
		// both commit and forceTransactedCommit are true; a rollback request does nothing in this
		// branch.
		if(currentTx != null)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc,  "SyncPoint(bool, bool), Session is XA enabled. Leaving "
                                     +"XA transaction to control(commit/rollback) the operation...");
                    }
                }else if (commit && forceTransactedCommit)
                {
                    // For XA Sessions, We have encountered a transaction boudary,
                    // Local transactions to be committed.

                    session.Commit(false);
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Syncpoint(bool)");
            }
        }

        /// <summary>
        /// Computes the dead letter header.
        /// </summary>
        private MQDLH ComputeDLH(PoisonMessage pmsg,
                                 string qname,
                                 string qmname,
                                 int reason1)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ComputeDLH(PoisonMessage,String,String,int)");
            }
            MQMessageDescriptor mqmd = pmsg.MQMD;

            MQDLH dlh = env.NewMQDLH();

            // The header takes the character set, encoding and format of the message it precedes,
            // read from that message's descriptor.
            dlh.CodedCharSetId = mqmd.CodedCharacterSetId;
            dlh.Encoding = mqmd.Encoding;
            // MQ character fields are fixed width: Format is padded to 8, the queue manager and
            // queue names to 48 and PutApplName to 28; a null name becomes all blanks, so a null
            // qname gives 48 spaces.
            dlh.Format = (GetString(mqmd.Format)).PadRight(8);
            if (qmname != null)
            {
                dlh.DestQMgrName = qmname.PadRight(48);
            }
            else
            {
                dlh.DestQMgrName = " ".PadRight(48);
            }
            if (qname != null)
            {
                dlh.DestQName = qname.PadRight(48);
            }
            else
            {
                dlh.DestQName = " ".PadRight(48);
            }
            dlh.PutApplName = "MQ JMS ConnectionConsumer".PadRight(28);
            dlh.PutApplType = MQC.MQAT_JAVA;
            // filling the time fields.
            System.Globalization.GregorianCalendar calendar = new System.Globalization.GregorianCalendar();
            // The put date and time are taken in UTC from the Gregorian calendar.
            int year = calendar.GetYear(DateTime.UtcNow);
            int month = calendar.GetMonth(DateTime.UtcNow);
            int day = calendar.GetDayOfMonth(DateTime.UtcNow);
            int hour = calendar.GetHour(DateTime.UtcNow);
            int minute = calendar.GetMinute(DateTime.UtcNow);
            int seconds = calendar.GetSecond(DateTime.UtcNow);
            int millis = (int)calendar.GetMilliseconds(DateTime.UtcNow);

            dlh.SetPutDateTime(year,
                               month,
                               day,
                               hour,
                               minute,
                               seconds,
                               (int)millis);
            // The reason is the backout or caller-supplied reason, or MQRC_UNKNOWN_OBJECT_NAME
            // when SendReport found no reply-to queue.
            dlh.Reason = reason1;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ComputeDLH(PoisonMessage,String,String,int)");
            }
            return dlh;
        }

        /// <summary>
        /// Send the report back to the sender.
        /// </summary>
        private void SendReport(PoisonMessage pmsg, int reason1)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SendReport(PoisonMessage,int)");
            }

            int report = pmsg.GetReport();
            // Only the three exception report options matter here; if none is set the sender asked
            // for no exception report, and nothing is sent.
            int reportExcBits =
                report & (MQC.MQRO_EXCEPTION_WITH_FULL_DATA |
                          MQC.MQRO_EXCEPTION_WITH_DATA |
                          MQC.MQRO_EXCEPTION);

            if (reportExcBits == 0)
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SendReport(PoisonMessage,int)");
                }
                return;
            }

            MQMessageDescriptor mqmd = pmsg.MQMD;

            MQMessageDescriptor mqmdPut =
                GenerateReportMQMD(mqmd, reason1);

            // The poison message's own descriptor is replaced by the report descriptor, while mqmd
            // still refers to the original and supplies the reply-to names below.
            pmsg.MQMD = mqmdPut;

            // Trim turns blank or all-asterisk names into null, so an unset reply-to queue falls
            // into the dead-letter branch.
            string qmgr = Trim(GetString(mqmd.ReplyToQueueMgr));
            string queue = Trim(GetString(mqmd.ReplyToQueue));

            // With no reply-to queue, the message, now carrying the report descriptor, is
            // dead-lettered with MQRC_UNKNOWN_OBJECT_NAME, and the header's destination queue is
            // blank because queue is null.
            if (queue == null || queue.Length == 0)
            {
                /*
                 * Handle the case when there is no report queue specified in
                 * the message descriptor.
                 */
                Deadletter(pmsg,
                           queue,
                           qmgr,
                           MQC.MQRC_UNKNOWN_OBJECT_NAME);

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SendReport(PoisonMessage,int)");
                }

                return;
            }

            PoisonMessage msg = null;

            try
            {
                // reason is cleared so the catch block can tell an MQ failure inside Put, which
                // leaves a nonzero reason from MQOPEN or MQPUT, from any other exception.
                reason = 0;
                // When the sender did not ask for MQRO_PASS_MSG_ID, the report gets a new message
                // id from the queue manager; otherwise it keeps the original id that
                // GenerateReportMQMD copied.
                bool transacted =
                    (report & MQC.MQRO_PASS_MSG_ID) !=
                    MQC.MQRO_PASS_MSG_ID;

                String dest = queue;
                StringBuilder destBuilder
                    = new StringBuilder("queue://");
                if (qmgr != null)
                {
                    destBuilder.Append(qmgr);
                }

                destBuilder.Append("/");
                destBuilder.Append(queue);

                dest = destBuilder.ToString();

                // This destination object is used only in the diagnostic record that
                // GenerateReportMessage writes for an unexpected option combination.
                WmqDestination replyToQ =
                    new WmqDestination(
                            1,
                            dest,
                            (XmsPropertyContext)owner);

                msg =
                    GenerateReportMessage(pmsg,
                                          replyToQ,
                                          reportExcBits);

                // The report goes to the reply-to queue, on the reply-to queue manager when the
                // original descriptor names one, which takes precedence over a queue manager set
                // on the consumer's destination.
                Put(msg, queue, qmgr, transacted);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                // Reason value == 0 => All ok.
                // We got some other severe exception.

                if (reason != 0)
                {
                    // A report that MQ refused is dead-lettered with that reason instead, and the
                    // method returns normally; if that dead-letter put fails, its exception
                    // propagates.
                    Deadletter(msg, queue, qmgr, reason);

                    if (tc.EntryEnabled)
                    {
                        Tr.Exit(tc, "SendReport(PoisonMessage,int)");
                    }

                    return;
                }

                Hashtable map = new Hashtable();
                map.Add("XMSC_DESTINATION_NAME",
                        queue);

                // Any other failure is rethrown as XMSWMQ0029 naming the reply-to queue, with the
                // original exception linked.
                XMSException te =
                    (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                                           "XMSWMQ0029",
                                                           new object[] { map });
                te.LinkedException = e;

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SendReport(PoisonMessage,int) via Exception");
                }

                throw te;
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "SendReport(PoisonMessage,int)");
            }
        }

        private PoisonMessage GenerateReportMessage(PoisonMessage pmsg,
                                                    WmqDestination replyToQ,
                                                    int reportExcBits)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "GenerateReportMessage(PoisonMessage, WmqDestination,int)");
            }

            // The switch matches the exact bit pattern, so a message with more than one exception
            // option set takes the default branch: a diagnostic record is written and the body is
            // left whole.
            switch (reportExcBits)
            {
                case MQC.MQRO_EXCEPTION:
                    {
                        // MQRO_EXCEPTION, means we dont want anything more than
                        // the message, infact we could be interested in the
                        // message descriptor as well.
                        pmsg.TruncateBody(0);
                        break;
                    }
                case MQC.MQRO_EXCEPTION_WITH_DATA:
                    {
                        // MQRO_EXCEPTION_WITH_DATA, means we dont want anything
                        // more than the first 100 bytes.
                        pmsg.TruncateBody(100);
                        break;
                    }

                case MQC.MQRO_EXCEPTION_WITH_FULL_DATA:
                    {
                        // MQRO_EXCEPTION_WITH_FULL_DATA, means we dont want
                        // anything more than the entire message.
                        break;
                    }
                default:
                    {
                        Hashtable map = FfstInfo();
                        map.Add("poison message", pmsg);
                        map.Add("replyto", replyToQ);
                        FFDCFilter.WriteFFST("GenerateReportMessage",
                                             "XMS_POISONMESSAGEPROBE3",
                                             map,
                                             null);
                        break;
                    }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "GenerateReportMessage(PoisonMessage, WmqDestination,int)");
            }

            // pmsg is changed in place and returned, so the caller's object and the result are the
            // same message.
            return pmsg;
        }

        private MQMessageDescriptor GenerateReportMQMD(MQMessageDescriptor mqmd,
                                                       int reason1)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "GenerateReportMQMD(MQMessageDescriptor,int)");
            }

            MQMessageDescriptor mqmdReport = env.NewMQMD();

            // The new report descriptor requests no reports of its own, never expires, starts with
            // a backout count of zero and carries the reason in Feedback.
            mqmdReport.Version = MQC.MQMD_VERSION_2;
            mqmdReport.Report = MQC.MQRO_NONE;
            mqmdReport.MsgType = MQC.MQMT_REPORT;
            mqmdReport.Expiry = MQC.MQEI_UNLIMITED;
            mqmdReport.Feedback = reason1;
            mqmdReport.Encoding = mqmd.Encoding;
            mqmdReport.CodedCharacterSetId = mqmd.CodedCharacterSetId;
            mqmdReport.Format = mqmd.Format;
            mqmdReport.Priority = mqmd.Priority;
            mqmdReport.Persistence = mqmd.Persistence;

            int report = mqmd.Report;

            if ((report & MQC.MQRO_PASS_MSG_ID) == MQC.MQRO_PASS_MSG_ID)
            {
                mqmdReport.MsgId = mqmd.MsgId;
            }
            else
            {
                mqmdReport.MsgId = MQC.MQMI_NONE;
            }

            // The correlation id falls back to the original message id when MQRO_PASS_CORREL_ID is
            // absent, so the sender can match the report to the message it sent.
            if ((report & MQC.MQRO_PASS_CORREL_ID) ==
                    MQC.MQRO_PASS_CORREL_ID)
            {
                mqmdReport.CorrelId = mqmd.CorrelId;
            }
            else
            {
                mqmdReport.CorrelId = mqmd.MsgId;
            }

            mqmdReport.BackoutCount = 0;

            /**
             * A JMS provider will set MQMT_APPL_TYPE to MQAT_JAVA so we will do
             * the same.
             */

            mqmdReport.PutApplType = MQC.MQAT_JAVA;
            // PutApplName is a 28-byte field; the 26-character name is written as ASCII followed
            // by two NUL bytes.
            byte[] temp = new byte[28];
            GetBytes("MQ JMS Connection Consumer", ref temp);
            mqmdReport.PutApplName = temp;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "GenerateReportMQMD(MQMessageDescriptor,int)");
            }

            return mqmdReport;
        }

        // WMQ code - method for the creation of od structure.
        internal MQObjectDescriptor ComputeOD(String destname,
                                              String qmname)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ComputeOD(String,String)");
            }

            MQObjectDescriptor od = env.NewMQOD();

            // Queue manager choice: an explicit name wins, then a nonempty XMSC_WMQ_QUEUE_MANAGER
            // property on the consumer's destination; otherwise ObjectQMgrName keeps whatever
            // NewMQOD set.
            if (qmname != null)
            {
                od.ObjectQMgrName = qmname;
            }
            else if (destination.PropertyExists("XMSC_WMQ_QUEUE_MANAGER"))
            {
                String qmnameFromDest =
                    destination.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
                if (qmnameFromDest != null && qmnameFromDest.Length > 0)
                {
                    od.ObjectQMgrName = qmnameFromDest;
                }
            }
            // The target is always opened as a queue, by name.
            od.ObjectType = MQC.MQOT_Q;
            od.ObjectName = destname;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ComputeOD(String,String)");
            }

            return od;
        }

        /// Code to compute Put Message Options structure to be used with WMQ
        private MQPutMessageOptions ComputePMO(bool newMsgId)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ComputePMO(bool)");
            }

            MQPutMessageOptions pmo = env.NewMQPMO();
            // Every put is made under syncpoint, so nothing becomes visible until Syncpoint
            // commits or the surrounding transaction completes.
            int options = MQC.MQPMO_SYNCPOINT;

            if (subscriptionQueue == null)
            {
                options |= MQC.MQPMO_PASS_ALL_CONTEXT;
            }

            if (newMsgId)
            {
                options |= MQC.MQPMO_NEW_MSG_ID;
            }

            pmo.Options = options;
            // The context comes from the consumer's handle, which is what MQPMO_PASS_ALL_CONTEXT
            // copies the original identity and origin context from.
            pmo.Context = consumersHobj.Handle;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ComputePMO(bool)");
            }

            return pmo;
        }

        /**
         * Trims blanks from both ends of the string. Returns null if the
         * result is empty or consists of '*'s alone.
         */
        private static string Trim(string text)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Trim(String)");
            }

            if (text == null || text.Length == 0)
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Trim(String)");
                }

                return null;
            }

            string trimmed = text.Trim();
            if (trimmed.Length == 0)
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Trim(String)");
                }

                return null;
            }

            // Example: " *** " trims to "***" and returns null, while "*Q" is returned as it is
            // because its second character is not an asterisk.
            for (int i = 0; i < trimmed.Length; i++)
            {
                if (trimmed[i] != '*')
                {
                    if (tc.EntryEnabled)
                    {
                        Tr.Exit(tc, "Trim(String)");
                    }

                    return trimmed;
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Trim(String)");
            }

            return null;
        }

        internal void CheckNmqiCallSuccess(String method,
                                           String messageid,
                                           string targetDestination,
                                           int completionCode,
                                           int reason1,
                                           String probeid)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CheckNmqiCallSuccess(String, String, String ,int , int, String)");
            }

            try
            {
                // Any nonzero completion or reason code, warnings included, ends in a thrown
                // XMSException, and callers count on this throw to stop before their next MQ call.
                if (reason1 != 0 || completionCode != 0)
                {
                    // Combinations that WmqReason classes as impossible also get a diagnostic
                    // record before the exception is built.
                    if (WmqReason.IsImpossibleReason(completionCode, reason1))
                    {
                        Hashtable map = FfstInfo();
                        map.Add("method", method);
                        map.Add("target destination", targetDestination);
                        FFDCFilter.WriteFFST("CheckNmqiCallSuccess",
                                             probeid,
                                             tc,
                                             new Object[] { map });
                    }

                    MQException e = null;

                    // The environment's last exception, when there is one, becomes the inner cause
                    // of the MQException.
                    if (env.LastException != null)
                    {
                        e = new MQException(completionCode,
                                            reason1,
                                            env.LastException);
                    }
                    else
                    {
                        e = new MQException(completionCode, reason1);
                    }

                    // For a broken connection, the connection's exception listener is first driven
                    // with XMSWMQ1107, and the method still goes on to throw.
                    if (WmqReason.IsConnectionBroken(reason1))
                    {
                        XMSException ce =
                            (XMSException)
                                XMSErrUtils.NewException(typeof(XMSException),
                                                         "XMSWMQ1107");
                        ce.LinkedException = e;
                        owner.GetConnection().DriveExceptionListener(ce, true);
                    }

                    Hashtable map1 =
                        new Hashtable();
                    map1.Add("XMSC_INSERT_METHOD", method);

                    if (targetDestination != null)
                    {
                        map1.Add("XMSC_DESTINATION_NAME",
                                 targetDestination);
                    }

                    // messageid selects the error text; every call in this class passes
                    // XMSWMQ0030, with the method and destination name as inserts.
                    XMSException xe =
                        (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                                               messageid,
                                                               new object[] { map1 });

                    xe.LinkedException = e;
                    throw xe;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "CheckNmqiCallSuccess(String, String, String ,int , int, String)");
                }
            }
        }

        internal Hashtable FfstInfo()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "FfstInfo()");
            }

            // Snapshot of the handler's state for diagnostic records; Hashtable accepts the null
            // values held by unset fields, and the destination name is added only when a
            // destination exists.
            Hashtable map = new Hashtable();

            map.Add("this", this);
            map.Add("env", env);
            map.Add("mq", mq);
            map.Add("hconn", hconn);
            map.Add("consumersHobj", consumersHobj);
            map.Add("owner", owner);
            map.Add("destination", destination);
            if (destination != null)
            {
                map.Add("destination name", destination.Name);
            }
            map.Add("destAttrs", destAttrs);
            map.Add("qmAttrs", qmAttrs);
            map.Add("compCode", compCode);
            map.Add("reason", reason);
            map.Add("compCode2", compCode2);
            map.Add("reason2", reason2);
            map.Add("subscriptionQueue", subscriptionQueue);
            map.Add("session", session);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "FfstInfo()");
            }

            return map;
        }

        internal static string GetString(byte[] value)
        {
            // Decodes a fixed-width MQ field as ASCII and removes trailing NULs; trailing blanks
            // stay, which is why reply-to names also go through Trim. A null array throws.
            return System.Text.Encoding.ASCII.GetString(value, 0, value.Length).TrimEnd('\0');
        }

        internal static void GetBytes(string value, ref byte[] buffer)
        {
            // Pads with NULs to the buffer length and encodes exactly that many characters, so a
            // longer value is cut to fit; a 30-character value written into 28 bytes keeps its
            // first 28 characters.
            System.Text.Encoding.ASCII.GetBytes(value.PadRight(buffer.Length, '\0'), 0, buffer.Length, buffer, 0);
        }
    }
}
