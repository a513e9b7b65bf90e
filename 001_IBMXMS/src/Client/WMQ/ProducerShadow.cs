/*
 * Holds the put logic shared by the two producer shadows. Send runs a message through the send
 * marshal to get an MQ message descriptor and byte buffers, builds put options, and hands them to
 * the subclass's SendInternal. It then tells the session what kind of put happened and copies
 * fields the queue manager filled back into the message. Subclasses decide whether the destination
 * is opened once up front or on each put. Both fill the object descriptor through UpdateMQOD and
 * report failed NMQI calls through CheckNmqiCallSuccess. The pmo, mqod and sendMarshal fields
 * persist between sends, and pmo is rebuilt only when something that drives it changes.
 */
using System;
using System.Collections;

using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;


using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Subclasses supply Initialise, SendInternal and Close, and must set destination, environment,
    /// session, mq and hconn in their constructors because the shared methods read those fields
    /// directly.
    /// </summary>
    abstract class ProducerShadow
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageProducer),
                                                                "WMQClient",
                                                                "amqmxmsstd.NLS.CWSMQMessages");

        internal WmqDestination destination = null; //sharing destination between threads is protected
        //by the getDestLock() since only a recreate for temp destitnation ever
        //changes it once it has been set.
        internal bool identified;
        /// <summary>
        /// Destination that pmo was last built for. Comparing against it lets ComputePMO skip a
        /// rebuild, and setting it to null forces the next send to rebuild.
        /// </summary>
        private WmqDestination lastUsedDestination = null;
        /// <summary>
        /// Object descriptor filled by UpdateMQOD; subclasses create it before calling UpdateMQOD,
        /// which writes into it but never creates it.
        /// </summary>
        internal MQObjectDescriptor mqod = null;
        /// <summary>
        /// Put options created on the first ComputePMO and kept for later sends; InformSession
        /// reads its Options after the put.
        /// </summary>
        internal MQPutMessageOptions pmo = null;
        /// <summary>
        /// Created on the first Send and reused after that; Close in the identified shadow drops
        /// it, so a later Send builds a new one.
        /// </summary>
        internal WmqSendMarshal sendMarshal = null;

        protected NmqiEnvironment environment;
        protected WmqSession session;


        protected NmqiMQ mq;

        protected Hconn hconn;

        /// <summary>
        /// Completion and reason codes written by the latest MQOPEN, MQPUT or MQPUT1 call and
        /// passed to CheckNmqiCallSuccess.
        /// </summary>
        protected int cc;
        protected int rc;

        internal abstract void Close();

        internal abstract void Initialise();

        internal abstract void SendInternal(MQMessageDescriptor md, byte[] buffers, int msgLength);

        /// <summary>
        /// Fills pmo.Options from the destination and the session. Example: a transacted session
        /// sends to a queue destination with putAsyncAllowed_ 1, failIfQuiesce_ 1,
        /// mqmdMessageContext_ 0 and MQMD writes off. That gives NEW_MSG_ID | SYNCPOINT |
        /// ASYNC_RESPONSE | FAIL_IF_QUIESCING. A retained topic publication adds RETAIN on top of
        /// whatever options are current.
        /// </summary>
        internal void ComputePMO(WmqMessage message)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ComputePMO()");
            }

            if (pmo == null)
            {
                pmo = environment.NewMQPMO();
            }

            // The options are rebuilt only when the destination differs from the last one used or
            // allows MQMD writes, since the message id choice then depends on each message. Other
            // repeated sends to one destination reuse pmo as is.
            if (destination != lastUsedDestination || destination.mqmdWriteEnabled_)
            {
                int options = 0;
                bool newMsgId = true;
                // With MQMD writes enabled, a message that already carries JMS_IBM_MQMD_MsgId
                // keeps that id, so no new id is requested. In every other case a new id is
                // requested.
                if (destination.mqmdWriteEnabled_)
                {
                    if (message.PropertyExists("JMS_IBM_MQMD_MsgId"))
                    {
                        newMsgId = false;
                    }
                    else
                    {
                        newMsgId = true;
                    }
                }
                else
                {
                    newMsgId = true;
                }

                if (newMsgId)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputePMO()", "Setting new Message Id on options MQC.MQPMO_NEW_MSG_ID", null);
                    }

                    options |= MQC.MQPMO_NEW_MSG_ID;
                }

                // Transacted sessions put under syncpoint, so the put is committed or backed out
                // with the session's transaction.
                if (session.Transacted)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputePMO()", "Put under syncpoint = true", null);
                    }
                    options |= MQC.MQPMO_SYNCPOINT;
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputePMO()", "Put under syncpoint = false", null);
                    }
                    options |= MQC.MQPMO_NO_SYNCPOINT;
                }

                // putAsyncAllowed_ picks the response mode: 1 is asynchronous, 0 is synchronous,
                // and -1 or any other value defers to the topic or queue definition.
                switch (destination.putAsyncAllowed_)
                {
                    case 1: // asynchronous response
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ComputePMO()", "Sync or Async put = MQPMO_ASYNC_RESPONSE", null);
                        }
                        options |= MQC.MQPMO_ASYNC_RESPONSE;
                        break;
                    case 0: // synchronous response
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ComputePMO()", "Sync or Async put = MQPMO_SYNC_RESPONSE", null);
                        }
                        options |= MQC.MQPMO_SYNC_RESPONSE;
                        break;
                    case -1: // response as destination definition
                    default:
                        if (destination.IsTopic)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "ComputePMO()", "Sync or Async put = MQPMO_RESPONSE_AS_TOPIC_DEF", null);
                            }
                            options |= MQC.MQPMO_RESPONSE_AS_TOPIC_DEF;
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "ComputePMO()", "Sync or Async put = MQPMO_RESPONSE_AS_Q_DEF", null);
                            }
                            //MQPMO_RESPONSE_AS_Q_DEF has a value of 0 so doesn't need to be
                            //ORed against the current options.
                            options |= MQC.MQPMO_RESPONSE_AS_Q_DEF;
                        }
                        break;
                }

                // Only the value 1 turns on fail-if-quiescing; any other value leaves that bit
                // clear.
                if (1 == destination.failIfQuiesce_)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputePMO()", "Put fail-if-quiesce = yes", null);
                    }
                    options |= MQC.MQPMO_FAIL_IF_QUIESCING;
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputePMO()", "Put fail-if-quiesce = no", null);
                    }
                    options &= ~MQC.MQPMO_FAIL_IF_QUIESCING;
                }

                // The same context value is also OR'ed into the open options in the identified
                // shadow's Initialise.
                int mcOptions = ComputeMessageContextOptions();
                options |= mcOptions;

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ComputePMO()", "PMO options", options);
                }

                pmo.Options = options;

                // Recorded only after the options are complete, so a later send to the same
                // destination reuses them.
                lastUsedDestination = destination;
            }

            // Checked on every send, even when options were reused, because retention is decided
            // per message.
            if (destination.IsTopic && message.PropertyExists("JMS_IBM_Retain") && message.GetIntProperty("JMS_IBM_Retain") == 1)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ComputePMO()", "Retained publication: using MQPMO_RETAIN", null);
                }
                int options = pmo.Options;
                options |= MQC.MQPMO_RETAIN;
                pmo.Options = options;
                // Clearing the record forces the next send to rebuild options, so RETAIN does not
                // carry over to a non-retained message for the same destination.
                lastUsedDestination = null;
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ComputePMO()");
            }
        }

        /// <summary>
        /// Maps mqmdMessageContext_ to an open option: 1 sets identity, 2 sets all, 3 passes
        /// identity and 4 passes all. Any other value, including 0, returns 0, so no context option
        /// is added.
        /// </summary>
        internal int ComputeMessageContextOptions()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ComputeMessageContextOptions()");
            }

            int mcOptions = 0;

            switch (destination.mqmdMessageContext_)
            {
                case 3:
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputeMessageContextOptions()", "message context options = MQOO_PASS_IDENTITY_CONTEXT", null);
                    }
                    //API resource on put: PASS_IDENTITY (specify IDENTITY to be passed)
                    mcOptions = MQC.MQOO_PASS_IDENTITY_CONTEXT;
                    break;
                case 4:
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputeMessageContextOptions()", "message context options = MQOO_PASS_ALL_CONTEXT", null);
                    }
                    //API resource on put: PASS_ALL (specify context to be passed)
                    mcOptions = MQC.MQOO_PASS_ALL_CONTEXT;
                    break;
                case 1:
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputeMessageContextOptions()", "message context options = MQOO_SET_IDENTITY_CONTEXT", null);
                    }
                    //API resource on put: SET_IDENTITY (specify IDENTITY to be passed)
                    mcOptions = MQC.MQOO_SET_IDENTITY_CONTEXT;
                    break;
                case 2:
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputeMessageContextOptions()", "message context options = MQOO_SET_ALL_CONTEXT", null);
                    }
                    //API resource on put: SET_ALL (specify context to be passed)
                    mcOptions = MQC.MQOO_SET_ALL_CONTEXT;
                    break;
                default:
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ComputeMessageContextOptions()", "message context options are none", null);
                    }
                    mcOptions = 0;
                    break;
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ComputeMessageContextOptions()");
            }

            return mcOptions;
        }

        /// <summary>
        /// Must run after a put because it reads pmo.Options. The syncpoint bit gives the
        /// transactional flag, and only the synchronous-response bit yields SYNCPUT. Asynchronous
        /// and as-defined response modes are both reported as ASYNCPUT.
        /// </summary>
        internal void InformSession()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "InformSession()");
            }

            //inform the session of the nature of put sync point/async/sync
            int options = pmo.Options;

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "InformSession()", "PMO options read", options);
            }

            bool sync = (options & MQC.MQPMO_SYNCPOINT) == MQC.MQPMO_SYNCPOINT;

            bool reliabilitySync = (options & MQC.MQPMO_SYNC_RESPONSE) == MQC.MQPMO_SYNC_RESPONSE;

            session.OperationPerformed(reliabilitySync ? Operation.SYNCPUT : Operation.ASYNCPUT, sync);

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "InformSession()", reliabilitySync ? "Heuristic says last put was sync" : "Heuristic says last put was Async", null);
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "InformSession()");
            }
        }


        /// <summary>
        /// The order below matters. The marshal must import before it exports, pmo must be computed
        /// before SendInternal reads it, and InformSession and the write-back come after the put.
        /// </summary>
        internal void Send(WmqDestination destAtSendCall, WmqMessage message)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Send(WmqDestination,WmqMessage)");
            }

            if (identified)
            {
                // A null destAtSendCall falls through, and the producer's own destination is used.
                if (destAtSendCall != null && (destination != destAtSendCall))
                {
                    //Cannot specify a destination different to the one given at producer creation time.
                    throw (XMSException)XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new Object[] { destAtSendCall.Name });
                }
            }
            else
            {
                // An unidentified producer overwrites the shared destination field on every call,
                // so later steps use this send's destination.
                destination = destAtSendCall;
            }

            // Topic messages are stamped with the connection id before marshalling, so the
            // property is included in the exported message.
            if (destination.IsTopic)
            {
                message.SetStringProperty("JMS_IBM_ConnectionID", session.GetConnection().ConnectionId);
            }

            if (sendMarshal == null)
            {
                sendMarshal = new WmqSendMarshal(session);
            }

            sendMarshal.ImportProviderMessage(message, destination);
            MQMessageDescriptor md = sendMarshal.ExportMQMD();

            //some checking and user error reporting.
            WmqMessageProducer.EnsureNonNull("send", "MD for message to put", md);

            byte[] buffers = sendMarshal.ExportMessageBuffers();

            //override the header values of the message on the wmq header from the XMS headers.
            WmqMarshalUtils.OverrideHeaderFromMQMDProps(destination, message, md);

            // Options depend on this message, so they are checked on every send, not only when the
            // destination changes.
            ComputePMO(message);

            SendInternal(md, buffers, sendMarshal.MessageLength);

            InformSession();

            //write back any values the wmqserver may have filled in to the md.msgId, md.correlId fields into the message
            //which the client will access thru the XMS methods.
            message = sendMarshal.UpdateProviderMessageFromMQMD(md);
            // Clears per-message state so the reused marshal starts fresh on the next send.
            sendMarshal.ResetSendState();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Send(WmqDestination,WmqMessage)");
            }
        }

        /// <summary>
        /// Requires mqod to exist. The target queue manager comes from the destination; a missing
        /// name or "*" falls back to the session's resolved queue manager. An empty result leaves
        /// ObjectQMgrName as it was.
        /// </summary>
        internal void UpdateMQOD() //To be called on create/recreate
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "UpdateMQOD()");
            }

            String objectQMgrName = destination.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");

            if (objectQMgrName == null || "*".Equals(objectQMgrName))
            {
                objectQMgrName = session.GetStringProperty("XMSC_WMQ_RESOLVED_QUEUE_MANAGER");
            }

            if (objectQMgrName != null && objectQMgrName.Length > 0)
            {
                mqod.ObjectQMgrName = objectQMgrName;
            }

            // Make sure we are dealing with the correct sort of destination
            if (destination.IsQueue)
            {
                if (tc.DebugEnabled && (destination != null))
                {
                    Tr.Debug(tc, "UpdateMQOD()", "Messaging style for this send: Point-to-point", destination.ToURI());
                }
                mqod.ObjectType = MQC.MQOT_Q;
                mqod.ObjectName = destination.Name;
            }
            else if (destination.IsTopic)
            {
                if (tc.DebugEnabled && (destination != null))
                {
                    Tr.Debug(tc, "UpdateMQOD()", "Messaging style for this send: Publish/Subscribe", destination.ToURI());
                }
                // Version 4 is set because ObjectString, which carries the topic string, is a
                // version 4 field.
                mqod.Version = MQC.MQOD_VERSION_4;
                mqod.ObjectType = MQC.MQOT_TOPIC;
                mqod.ObjectString.VSString = destination.Name;

                String stream = session.GetStringProperty("XMSC_WMQ_BROKER_PUBQ");

                // When the publish queue property names a non-default stream, that name goes in
                // ObjectName alongside the topic string. With the default stream, ObjectName is
                // left unchanged.
                if (!(stream.Equals("SYSTEM.BROKER.DEFAULT.STREAM")))
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateMQOD()", "Stream name not equal to default Stream name. Using Stream name", stream);
                    }
                    mqod.ObjectName = stream;
                }
            }
            else
            {
                // A destination that is neither a queue nor a topic is recorded as an FFST and no
                // exception is raised, so mqod keeps its earlier type and name.
                Hashtable inserts = new Hashtable();
                inserts.Add("methodName", "UpdateMQOD()");
                inserts.Add("message", "destination type is unexpected");
                inserts.Add("destination", destination);
                FFDCFilter.WriteFFST("WmqMessageProducer.UpdateMQOD()", "XN005007", tc, new Object[] { inserts });
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "UpdateMQOD()");
            }
        }

        /// <summary>
        /// Returns quietly only when both codes are zero. Any nonzero code ends in an
        /// IllegalStateException carrying messageid and the destination name, with an MQException
        /// linked. The destination parameter shadows the field, so each caller chooses which name
        /// is reported.
        /// </summary>
        internal void CheckNmqiCallSuccess(string messageid, WmqDestination destination, string probeid, int cc, int rc)
        {
            if ((rc != 0) || (cc != 0))
            {
                // make the error data

                Hashtable inserts = new Hashtable();
                inserts.Add("messageid", messageid);
                inserts.Add("destination name", destination.Name);
                inserts.Add("reason", rc);
                inserts.Add("compcode", cc);
                inserts.Add("hconn", hconn);

                // FFDC any impossible return reason codes, which indicate a bug
                // in the mq system

                if (WmqReason.IsImpossibleReason(cc, rc))
                {
                    FFDCFilter.WriteFFST("WmqMessageProducer.CheckNmqiCallSuccess()", probeid, tc, new Object[] { inserts });
                }

                // deal with broken connections.  
                // First work out a MQException.
                MQException mqe = null;

                // The environment's last exception, when present, becomes the MQException's cause,
                // so the underlying failure stays reachable.
                if (environment.LastException != null)
                {
                    mqe = new MQException(cc, rc, (environment.LastException));
                }
                else
                {
                    mqe = new MQException(cc, rc);
                }


                // A broken connection is also pushed to the connection's exception listener, and
                // the call still throws to its own caller afterwards.
                if (WmqReason.IsConnectionBroken(rc))
                {
                    XMSException cbe = ((XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1107"));
                    cbe.LinkedException = mqe;
                    session.GetConnection().DriveExceptionListener(cbe, true);
                }

                XMSException e = ((XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), messageid, new Object[] { destination.Name }));
                e.LinkedException = mqe;

                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }

                throw e;

            }
        }
    }
}
