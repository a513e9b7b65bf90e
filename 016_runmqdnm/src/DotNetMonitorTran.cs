/*
 * Runs one monitoring worker that drains a queue, handling each message inside its own COM+
 * transaction and passing it to a user exit class. ProcessQueue loops, creating a fresh
 * InternalDotNetMonitorTran on each pass. That object's parameterless ProcessMessage connects,
 * opens the queue and calls the two-argument ProcessMessage, which gets one message. It then
 * either moves the message to the backout or dead-letter queue once its backout count reaches the
 * threshold, or creates a ClassRef instance and calls Execute. The nested object reads every
 * setting through Parent, and Parent.Timeout is narrowed on the first pass. The loop ends when a
 * get finds no message; the outcome goes into applicationRC and the thread state, and
 * CompleteEvent is set last.
 */
using System;
using System.EnterpriseServices;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using IBM.WMQ;
using IBM.WMQMonitor;

namespace runmqdnm
{
    /// <summary>
    /// Summary description for DotNetMonitor.
    /// </summary>

    [Guid("552B3313-F5DD-11D8-8EEC-000255194318")]
    public class DotNetMonitorTran : DotNetMonitorBaseObject, IDotNetMonitor
    {
        //-------------------------------------------------------
        // at build time this string will have updated version, 
        // release, modification level and defect levels added
        private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/runmqdnm/pc/winnt/DotNetMonitorTran.cs";
        private const int AMQ_DTC_TIMEOUT = 30000; // 30 secs

        /// <summary>
        /// Reference to root mainline object
        /// </summary>
        /// 
        private DotNetMonitorApp appInstance;
        public DotNetMonitorApp AppInstance
        {
            get { return appInstance; }
            set { appInstance = value; }
        }

        /// <summary>
        /// Id of monitoring thread object instance. Also use to
        /// refer to eq position in array of monitoring thread
        /// object instances
        /// </summary>
        /// 
        private int threadID;
        public int ThreadID
        {
            get { return threadID; }
            set { threadID = value; }
        }

        /// <summary>
        /// Class reference to user exit dll
        /// </summary>
        /// 
        private System.Type classRef;
        public System.Type ClassRef
        {
            get { return classRef; }
            set { classRef = value; }
        }

        /// <summary>
        /// User data string - passed back to user exit
        /// </summary>
        /// 
        private string param;
        public string Param
        {
            get { return param; }
            set { param = value; }
        }

        /// <summary>
        /// Object use to signal to root thread that worker
        /// thread has completed
        /// </summary>
        /// 
        private ManualResetEvent completeEvent;
        public ManualResetEvent CompleteEvent
        {
            get { return completeEvent; }
            set { completeEvent = value; }
        }

        /// <summary>
        /// Queue manager to which to connect
        /// </summary>
        /// 
        private string qmName;
        public string QMgrName
        {
            get { return qmName; }
            set { qmName = value; }
        }

        /// <summary>
        /// Queue name of which to read
        /// </summary>
        /// 
        private string queueName;
        public string QueueName
        {
            get { return queueName; }
            set { queueName = value; }
        }

        /// <summary>
        /// Timeout interval
        /// </summary>
        /// 
        private int timeout;
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        /// <summary>
        /// Timeout interval in looping mode
        /// </summary>
        /// 
        private int loopTimeout;
        /// <summary>
        /// Replaces Timeout after the first pass when Timeout is -1 or larger than this value; see
        /// the two-argument ProcessMessage.
        /// </summary>
        public int LoopTimeout
        {
            get { return loopTimeout; }
            set { loopTimeout = value; }
        }

        /// <summary>
        /// Looping counter
        /// </summary>
        /// 
        private int loopCount;
        /// <summary>
        /// Reset to 0 by ProcessQueue and incremented after every pass that does not end the loop;
        /// ProcessMessage treats 0 as the first pass.
        /// </summary>
        public int LoopCount
        {
            get { return loopCount; }
            set { loopCount = value; }
        }

        /// <summary>
        /// Get/Put message options
        /// </summary>
        /// 	
        private int gmoOptions = MQC.MQGMO_SYNCPOINT | MQC.MQGMO_NO_WAIT;
        /// <summary>
        /// The default asks for the get under syncpoint. ProcessMessage ORs in MQGMO_WAIT or
        /// MQGMO_NO_WAIT depending on Timeout, and WasItUnderSyncpoint reads the syncpoint bits to
        /// decide how a bad message is forwarded.
        /// </summary>
        public int GMOOptions
        {
            get { return gmoOptions; }
            set { gmoOptions = value; }
        }

        /// <summary>
        /// Defaults to passing all context, so the input queue is opened with MQOO_SAVE_ALL_CONTEXT
        /// and a forwarded bad message keeps the context it arrived with.
        /// </summary>
        private int pmoOptions = MQC.MQPMO_PASS_ALL_CONTEXT;
        public int PMOOptions
        {
            get { return pmoOptions; }
            set { pmoOptions = value; }
        }

        /// <summary>
        /// Flag to indicate whether queue has been triggered
        /// </summary>
        /// 
        private bool triggered;
        public bool Triggered
        {
            get { return triggered; }
            set { triggered = value; }
        }

        /// <summary>
        /// Backout threshold
        /// </summary>
        /// 
        private int backoutThreshold;
        /// <summary>
        /// Zero disables backout handling: every message goes to the user exit, and
        /// MQRC_FORMAT_ERROR ends the loop instead of being skipped.
        /// </summary>
        public int BackoutThreshold
        {
            get { return backoutThreshold; }
            set { backoutThreshold = value; }
        }

        /// <summary>
        /// Backout queue name
        /// </summary>
        /// 
        private string backoutQueueName;
        public string BackoutQueueName
        {
            get { return backoutQueueName; }
            set { backoutQueueName = value; }
        }

        /// <summary>
        /// Dead letter queue
        /// </summary>
        /// 
        private string deadQueueName;
        public string DeadQueueName
        {
            get { return deadQueueName; }
            set { deadQueueName = value; }
        }

        /* Utility method to process messages from queue */
        public void ProcessQueue()
        {
            // Stays 0 when the loop ends normally; each outer catch stores a code here, and the
            // finally block uses it to choose between INACTIVE and ENDED.
            uint reason = 0;   // DotNetMonitorException reason
            bool keepGoing = true;

            // ACTIVE is set before any tracing or connection work, so the root thread sees the
            // worker as started even if the first pass fails.
            AppInstance.SetThreadState(ThreadID, DotNetMonitorApp.state.ACTIVE);

            TrEntry(12u);
            try
            {
                // A LoopCount of 0 marks the first pass, on which ProcessMessage narrows Timeout
                // to LoopTimeout and reports the GETTING state.
                loopCount = 0;
                while (keepGoing)
                {
                    try
                    {
                        // Create nested transaction
                        InternalDotNetMonitorTran internalMon;
                        // A new serviced object for each message gives every get-and-process pass
                        // its own Required transaction; the object reads all of its settings back
                        // through Parent.
                        internalMon = new InternalDotNetMonitorTran
                        {
                            Parent = this
                        };
                        internalMon.ProcessMessage();
                    }
                    catch (COMException ce)
                    {
                        // DTC transaction abort (CONTEXT_E_ABORTED)
                        //  ignore and retry
                        int iComError = ce.ErrorCode;
                        // Only an aborted transaction is retried, and the loop simply starts
                        // another pass; any other COM error goes to the outer handler and ends the
                        // thread.
                        if (iComError != unchecked((int)0x8004E002))
                        {
                            throw;
                        }
                    }
                    catch (DotNetMonitorException dnme)
                    {
                        // Fills the inserts for the displayed message; for a successful move,
                        // ProcessMessage has already put the backout or dead-letter queue name in
                        // strValue3.
                        dnme.intValue = backoutThreshold;
                        dnme.strValue1 = qmName;
                        dnme.strValue2 = queueName;
                        dnme.DisplayMessage();

                        // A message that was moved to the backout or dead-letter queue is reported
                        // and the loop goes on; any other monitor error, such as a failed move,
                        // ends the thread.
                        if (dnme.exceptionType != rdmRC_BAD_MESSAGE_SUCCESS)
                        {
                            throw;
                        }
                        // drop through if message identified as bad in message
                        // handler
                    }
                    catch (MQException mqe)
                    {
                        int reasonCode = mqe.ReasonCode;

                        // stop looping once no message arrives within the wait interval,
                        // tolerate format errors when a backout threshold is set,
                        // pass all other errors on
                        switch (reasonCode)
                        {
                            // Reached when a get waited the full interval, or found the queue
                            // empty with an interval of 0, so the worker stops instead of counting
                            // another pass.
                            case MQC.MQRC_NO_MSG_AVAILABLE:
                                keepGoing = false;
                                break;
                            case MQC.MQRC_FORMAT_ERROR:
                                if (backoutThreshold != 0)
                                {
                                    // ignore error as we're are running with a backout
                                    // threshold; the message will eventually be moved
                                    // to the backout queue.
                                    break;
                                }
                                else
                                {
                                    // unrestricted backout threshold
                                    // throw exception on to ProcessMain
                                    throw;
                                }

                            default:
                                throw;
                        }
                    }

                    // count the iteration if still running
                    if (keepGoing)
                    {
                        // LOOPING marks the gap between passes. LoopCount leaves 0 here, so later
                        // passes keep the narrowed timeout and go straight to the get without
                        // setting GETTING.
                        AppInstance.SetThreadState(ThreadID, DotNetMonitorApp.state.LOOPING);
                        loopCount++;
                    }
                } // while (keepGoing)
            }
            catch (COMException ceU)
            {
                // handle non standard error
                applicationRC = 28743;
                // The COM error code becomes both the trace exit reason and the message insert;
                // applicationRC, set just above, is the static value that Main turns into the exit
                // code.
                reason = (uint)ceU.ErrorCode;

                CommonServices.SetValidInserts();
                CommonServices.ArithInsert1 = (uint)ceU.ErrorCode;
                CommonServices.DisplayMessage(qmName, rdmRC_UNEXPECTED_ERROR, 0x20u);
                CommonServices.DisplayMessage(qmName, rdmRC_UNEXPECTED_ERROR, 0xF0000010u);
                TrException(12u, ceU);
            }
            catch (DotNetMonitorException dnme)
            {
                // handle object exceptions
                applicationRC = 28743;
                // Reached when the loop rethrows a monitor error, such as a failed move of a bad
                // message; it was already displayed in the inner catch, so only the codes are
                // recorded.
                reason = dnme.exceptionType;
            }
            catch (MQException mqeU)
            {
                int reasonCode = mqeU.ReasonCode;

                // After Main subtracts 28672, a broken connection exits as 40, a quiescing or
                // stopping queue manager as 49, and any other reason as 71 with an extra message.
                // MQRC_GET_INHIBITED leaves applicationRC unchanged, but reason still becomes
                // non-zero, so the thread is marked ENDED.
                switch (reasonCode)
                {
                    case MQC.MQRC_CONNECTION_BROKEN:
                        applicationRC = 28712;
                        break;
                    case MQC.MQRC_GET_INHIBITED:
                        break;
                    case MQC.MQRC_Q_MGR_QUIESCING:
                    case MQC.MQRC_Q_MGR_STOPPING:
                        applicationRC = 28721;
                        break;

                    default:
                        applicationRC = 28743;

                        CommonServices.SetValidInserts();
                        CommonServices.ArithInsert1 = (uint)mqeU.ReasonCode;
                        CommonServices.DisplayMessage(qmName, rdmRC_UNEXPECTED_ERROR, 0x20u);
                        CommonServices.DisplayMessage(qmName, rdmRC_UNEXPECTED_ERROR, 0xF0000010u);
                        break;
                }

                reason = (uint)mqeU.ReasonCode;
            }
            catch (Exception exU)
            {
                // Any other exception ends the thread with the general code 28743 and a displayed
                // and traced report.
                applicationRC = 28743;
                reason = rdmRC_UNEXPECTED_EXCEPTION;

                DisplayUnexpectedException(exU);
                TrException(12u, exU);
            }
            finally
            {
                // A zero reason means no outer catch ran, so the worker is left idle rather than
                // marked as failed.
                if (reason == 0)
                {
                    AppInstance.SetThreadState(ThreadID, DotNetMonitorApp.state.INACTIVE);
                }
                else
                {
                    AppInstance.SetThreadState(ThreadID, DotNetMonitorApp.state.ENDED);
                }

                // Tracing and the state change come before the signal, so the root thread sees the
                // final state once CompleteEvent is set on every exit path.
                TrExit(12u, reason);

                /* Signal root thread of completion */
                CompleteEvent.Set();
            }

        }   // ProcessQueue()

        /*  .NET object class attributes */
        [Transaction(TransactionOption.Required)]
        [Guid("552B3314-F5DD-11D8-8EEC-000255194318")]
        public class InternalDotNetMonitorTran : ServicedComponent
        {
            //-------------------------------------------------------
            // at build time this string will have updated version, 
            // release, modification level and defect levels added
            private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/runmqdnm/pc/winnt/DotNetMonitorTran.cs";

            /// <summary>
            /// Trace identifier for the two-argument ProcessMessage, plus the codes it throws when
            /// moving a bad message fails or succeeds.
            /// </summary>
            protected const uint oxtRDMPROCESSMESSAGETRAN = 14u;
            protected const uint rdmRC_BAD_MESSAGE_FAILURE = 1073775491u;
            protected const uint rdmRC_BAD_MESSAGE_SUCCESS = 268469122u;

            /// <summary>
            /// Parent object allows test to wider environment
            /// </summary>
            /// 
            private DotNetMonitorTran parent;
            public DotNetMonitorTran Parent
            {
                get { return parent; }
                set { parent = value; }
            }

            /// <summary>
            /// Set by the parameterless ProcessMessage before the get; ProcessBadMessage uses it as
            /// the context source when forwarding.
            /// </summary>
            public MQQueue InputQueue { get; set; }

            public InternalDotNetMonitorTran()
            {

            }

            /// <summary>
            /// Activation and deactivation are traced at detail level 2, which shows the life of
            /// each per-message object in its context.
            /// </summary>
            protected override void Activate()
            {
                base.Activate();
                TrDetail((ushort)2, "InternalDotNetMonitorTran object activated");
            }
            protected override void Deactivate()
            {
                base.Deactivate();
                TrDetail((ushort)2, "InternalDotNetMonitorTran deactivated");
            }


            /*
             * Method to process a bad message. Try to put it to the backout
             * queue first; if that does not succeed, try the DLQ next.
             * Returns 1 for backout queue, 2 for DLQ, 0 on failure.
             */
            private int ProcessBadMessage(MQQueueManager qm,
                                           MQMessage message,
                                           bool bUnderSyncpoint,
                                           bool tryBackoutQueue,
                                           int badReason)
            {
                // Opened for output only; a pass-context flag is added below to match the put
                // options, because passing context on a put needs the matching open option.
                int openOptions = MQC.MQOO_OUTPUT;
                MQQueue backoutQueue = null;
                MQQueue deadQueue = null;
                int rc = 0;
                TrEntry(16u);

                try
                {
                    // perform the open/puts
                    MQPutMessageOptions pmo = new MQPutMessageOptions();
                    pmo.Options = Parent.PMOOptions;
                    // Follows how the message was got, so the forward joins the same unit of work
                    // as its removal from the input queue.
                    if (bUnderSyncpoint)
                    {
                        pmo.Options |= MQC.MQPMO_SYNCPOINT;
                    }

                    // The put copies identity or all context from the last message got on the
                    // input queue.
                    pmo.ContextReference = InputQueue;

                    // Identity is checked first, so when both pass flags are set, only the
                    // identity open option is added; with neither flag set, no context is taken
                    // from the input queue.
                    if ((Parent.PMOOptions & MQC.MQPMO_PASS_IDENTITY_CONTEXT) != 0)
                    {
                        openOptions |= MQC.MQOO_PASS_IDENTITY_CONTEXT;
                    }
                    else if ((Parent.PMOOptions & MQC.MQPMO_PASS_ALL_CONTEXT) != 0)
                    {
                        openOptions |= MQC.MQOO_PASS_ALL_CONTEXT;
                    }
                    else
                    {
                        // do not pass context to backout queue
                        pmo.ContextReference = null;
                    }

                    // test for specified backout queue name identical to specified DLQ
                    if (tryBackoutQueue)
                    {
                        // This is only traced. When the names match and the backout put fails, a
                        // second attempt goes to that same queue, this time with a dead-letter
                        // header.
                        if (Parent.BackoutQueueName != null &&
                                    Parent.DeadQueueName != null &&
                                    Parent.BackoutQueueName.Equals(Parent.DeadQueueName))
                        {
                            TrText(16u, "Specified backout queue is dead queue '" +
                                                        Parent.BackoutQueueName + "'");
                        }
                    }

                    /* Try put to backout queue */
                    if (tryBackoutQueue && rc == 0)
                    {
                        if (Parent.BackoutQueueName != null)
                        {
                            try
                            {
                                // backoutQueue stays set once opened, even if the put then fails,
                                // so the finally block still closes it.
                                backoutQueue = qm.AccessQueue(Parent.BackoutQueueName, openOptions);
                                backoutQueue.Put(message, pmo);
                                rc = 1;
                            }
                            catch (MQException mqe)
                            {
                                int reason = mqe.ReasonCode;
                                if ((reason == MQC.MQRC_CONNECTION_BROKEN) ||
                                    (reason == MQC.MQRC_Q_MGR_STOPPING))
                                {
                                    // On a broken connection or a stopping queue manager the
                                    // handle is dropped, so the finally block does not try to
                                    // close it.
                                    backoutQueue = null;
                                }

                                TrException(16u, mqe);
                            }
                            catch (Exception ex)
                            {
                                TrException(16u, ex);
                            }
                        }
                    }

                    /* Try put to DLQ */
                    if (rc == 0)
                    {
                        if (Parent.DeadQueueName != null)
                        {
                            try
                            {
                                // The buffer is sized to the whole body, so the original data can
                                // follow the header unchanged.
                                byte[] data = new byte[message.DataLength];
                                MQMessage dMsg = new MQMessage();

                                /* open dead letter queue */
                                deadQueue = qm.AccessQueue(Parent.DeadQueueName, openOptions);

                                message.ReadFully(ref data);

                                // The header is written field by field: structure id, version,
                                // reason (MQRC_BACKED_OUT from the caller), input queue and queue
                                // manager names padded with spaces to their fixed lengths,
                                // encoding, character set, format, put application type and name,
                                // then put date and time. The character set is taken from the
                                // queue manager so these strings use its code page.
                                dMsg.CharacterSet = qm.CharacterSet;
                                dMsg.Format = MQC.MQFMT_DEAD_LETTER_HEADER;
                                dMsg.WriteString("DLH ");
                                dMsg.WriteInt4(MQC.MQDLH_CURRENT_VERSION);
                                dMsg.WriteInt4(badReason);
                                dMsg.WriteString(Parent.QueueName.PadRight((int)MQC.MQ_Q_NAME_LENGTH, ' '));
                                dMsg.WriteString(Parent.QMgrName.PadRight((int)MQC.MQ_Q_MGR_NAME_LENGTH, ' '));
                                dMsg.WriteInt4(message.Encoding);
                                dMsg.WriteInt4(message.CharacterSet);

                                dMsg.WriteString(message.Format);

                                dMsg.WriteInt4(MQC.MQAT_WINDOWS_NT);
                                // Shorter locations are right-padded with spaces. Locations of the
                                // field length or longer keep only their last
                                // MQ_PUT_APPL_NAME_LENGTH characters, so the tail of the path is
                                // kept.
                                if (Parent.AppInstance.RunmqdnmLocation.Length < MQC.MQ_PUT_APPL_NAME_LENGTH)
                                {
                                    dMsg.WriteString(Parent.AppInstance.RunmqdnmLocation.PadRight((int)MQC.MQ_PUT_APPL_NAME_LENGTH, ' '));
                                }
                                else
                                {
                                    dMsg.WriteString(Parent.AppInstance.RunmqdnmLocation.Substring(Parent.AppInstance.RunmqdnmLocation.Length - (int)MQC.MQ_PUT_APPL_NAME_LENGTH));
                                }
                                // The UTC date is written as the year followed by a two-digit
                                // month and day, and the time as HHMMSS plus tenths and
                                // hundredths. For example, 2:05:09.457 gives tenths (457 % 1000) /
                                // 100 = 4 and hundredths (457 % 100) / 10 = 5, so the time is
                                // 02050945.
                                DateTime utcTime = System.DateTime.UtcNow;
                                dMsg.WriteString(utcTime.Year.ToString());
                                dMsg.WriteString(utcTime.Month.ToString().PadLeft(2, '0'));
                                dMsg.WriteString(utcTime.Day.ToString().PadLeft(2, '0'));
                                dMsg.WriteString(utcTime.Hour.ToString().PadLeft(2, '0'));
                                dMsg.WriteString(utcTime.Minute.ToString().PadLeft(2, '0'));
                                dMsg.WriteString(utcTime.Second.ToString().PadLeft(2, '0'));

                                // tenths of seconds
                                int argToStr = (utcTime.Millisecond % 1000) / 100;
                                dMsg.WriteString(argToStr.ToString().PadLeft(1, '0'));

                                // hundreths of seconds
                                argToStr = (utcTime.Millisecond % 100) / 10;
                                dMsg.WriteString(argToStr.ToString().PadLeft(1, '0'));

                                // The copied body follows the header, and the Format of
                                // MQFMT_DEAD_LETTER_HEADER tells readers that a header comes
                                // first.
                                dMsg.Write(data);

                                deadQueue.Put(dMsg, pmo);
                                // Reaching this line means the DLQ put succeeded, so 2 is returned
                                // even if a backout queue was also tried.
                                rc = 2;
                            }
                            catch (MQException mqe)
                            {
                                int reason = mqe.ReasonCode;
                                if ((reason == MQC.MQRC_CONNECTION_BROKEN) ||
                                   (reason == MQC.MQRC_Q_MGR_STOPPING))
                                {
                                    deadQueue = null;
                                }

                                TrException(16u, mqe);
                            }
                            catch (Exception ex)
                            {
                                TrException(16u, ex);
                            }
                        }
                    }
                }
                finally
                {
                    // Both queue handles are closed whether or not the puts worked; the connection
                    // belongs to the caller, which disconnects it.
                    if (backoutQueue != null)
                    {
                        ((MQManagedObject)backoutQueue).Close();
                    }
                    if (deadQueue != null)
                    {
                        ((MQManagedObject)deadQueue).Close();
                    }

                    TrExit(16u);
                }

                return rc;
            }

            /// <summary>
            /// Decides whether the bad-message put should join the syncpoint. MQGMO_SYNCPOINT takes
            /// precedence over MQGMO_NO_SYNCPOINT, which takes precedence over
            /// MQGMO_SYNCPOINT_IF_PERSISTENT; that last option gives true only for persistent
            /// messages. A null argument, or none of the three bits, gives false.
            /// </summary>
            private Boolean WasItUnderSyncpoint(MQMessage message, MQGetMessageOptions gmo)
            {
                Boolean bUnderSyncpoint = false;

                if (message != null && gmo != null)
                {
                    if ((gmo.Options & MQC.MQGMO_SYNCPOINT) != 0)
                    {
                        bUnderSyncpoint = true;
                    }
                    else if ((gmo.Options & MQC.MQGMO_NO_SYNCPOINT) != 0)
                    {
                        bUnderSyncpoint = false;
                    }
                    else if ((gmo.Options & MQC.MQGMO_SYNCPOINT_IF_PERSISTENT) != 0)
                    {
                        if (message.Persistence == MQC.MQPER_PERSISTENT)
                        {
                            bUnderSyncpoint = true;
                        }
                        else
                        {
                            /* default is false */
                            bUnderSyncpoint = false;
                        }
                    }
                }

                return bUnderSyncpoint;
            }

            /*
             * Method to process message from queue.
             */
            public void ProcessMessage(MQQueueManager qm,
                                        MQQueue queue)
            {
                MQMessage message = null;
                MQGetMessageOptions gmo = null;
                // Records a move of a bad message (1 for the backout queue, 2 for the dead-letter
                // queue) so the finally block can report it.
                int rc = 0;

                TrEntry(oxtRDMPROCESSMESSAGETRAN);

                try
                {
                    message = new MQMessage();
                    gmo = new MQGetMessageOptions();

                    /* Set timeout for queue */
                    gmo.WaitInterval = Parent.Timeout;

                    // A zero interval gets without waiting, so an empty queue ends the loop at
                    // once with MQRC_NO_MSG_AVAILABLE.
                    if (gmo.WaitInterval == 0)
                    {
                        gmo.Options = Parent.GMOOptions | MQC.MQGMO_NO_WAIT;
                    }
                    else
                    {
                        gmo.Options = Parent.GMOOptions | MQC.MQGMO_WAIT;
                    }

                    TrText(oxtRDMPROCESSMESSAGETRAN, "TransactionId='" + ContextUtil.TransactionId + "' DeactivateOnReturn=" + ContextUtil.DeactivateOnReturn);

                    // The vote starts as Abort, so any exit before SetComplete leaves the
                    // transaction voting to roll back.
                    ContextUtil.MyTransactionVote = TransactionVote.Abort;

                    // First pass only. gmo already holds the old Timeout, so the narrowed value
                    // applies from the second pass on. With Timeout -1 and LoopTimeout 5000, the
                    // first get waits without limit and every later get waits 5000 ms.
                    if (Parent.LoopCount == 0)
                    {
                        /* on timeout, restart loop. */
                        if (Parent.Timeout == -1 || Parent.Timeout > Parent.LoopTimeout)
                        {
                            Parent.Timeout = Parent.LoopTimeout;
                        }
                        Parent.AppInstance.SetThreadState(Parent.ThreadID, DotNetMonitorApp.state.GETTING);
                    }

                    queue.Get(message, gmo);

                    // PROCESSING is set only once a message has actually arrived.
                    Parent.AppInstance.SetThreadState(Parent.ThreadID, DotNetMonitorApp.state.PROCESSING);

                    /*
                     * Test backout count
                    */
                    if (Parent.BackoutThreshold != 0 && message.BackoutCount >= Parent.BackoutThreshold)
                    {
                        Boolean bUnderSyncpoint = WasItUnderSyncpoint(message, gmo);

                        /* Count threshold hit. Try backout queues */
                        rc = ProcessBadMessage(qm, message, bUnderSyncpoint, true, MQC.MQRC_BACKED_OUT);
                        // Neither queue accepted the message. The failure code is caught below,
                        // the transaction aborts, and ProcessQueue then ends the thread.
                        if (rc == 0)
                        {
                            throw new DotNetMonitorException(rdmRC_BAD_MESSAGE_FAILURE);
                        }
                    }
                    else
                    {
                        /*
                        * This may also throw a DotNetMonitorException with rdmRC_BAD_MESSAGE_SUCCESS
                        * code.
                        */
                        object instance;
                        // CreateInstance with no member name runs the class's parameterless
                        // constructor, public or not, so each message gets a fresh user exit
                        // object. The cast below throws if the class does not implement
                        // IMQObjectTrigger.
                        instance = Parent.ClassRef.InvokeMember(null,   // no method
                                                                BindingFlags.DeclaredOnly |
                                                                BindingFlags.Public |
                                                                BindingFlags.NonPublic |
                                                                BindingFlags.Instance |
                                                                BindingFlags.CreateInstance,   // create object instance
                                                                null,    // no binder
                                                                null,    // regurn value obj
                                                                null);   // list of parameters

                        IMQObjectTrigger mqEvent;
                        mqEvent = (IMQObjectTrigger)instance;
                        // EXECUTING brackets only the user call, which lets the catch tell an
                        // exception from the exit apart from one raised by MQ or the monitor.
                        Parent.AppInstance.SetThreadState(Parent.ThreadID, DotNetMonitorApp.state.EXECUTING);
                        mqEvent.Execute(qm, queue, message, Parent.Param);
                        Parent.AppInstance.SetThreadState(Parent.ThreadID, DotNetMonitorApp.state.PROCESSING);
                    }
                    // Reached only after the message was handled or moved; this votes to commit
                    // and marks the object's work as done.
                    ContextUtil.SetComplete();

                }

                catch (Exception e)
                {
                    if (Parent.AppInstance.GetThreadState(Parent.ThreadID) == DotNetMonitorApp.state.EXECUTING)
                    {
                        TrText(oxtRDMPROCESSMESSAGETRAN, "Exception thrown whilst executing '" + e.Message + "'");
                    }
                    // After the abort vote, the exception is rethrown so that ProcessQueue decides
                    // whether to retry, continue or stop.
                    if (ContextUtil.IsInTransaction)
                    {
                        ContextUtil.SetAbort();    // host thrown exception;  
                                                   // transaction context should abort 
                                                   // transaction
                    }

                    throw;
                }
                finally
                {
                    // do final processing
                    TrText(oxtRDMPROCESSMESSAGETRAN, "TransactionVote: " + ContextUtil.MyTransactionVote);
                    TrExit(oxtRDMPROCESSMESSAGETRAN);

                    // A successful move is reported by throwing from the finally block after
                    // SetComplete. ProcessQueue recognises the success code, shows the queue name
                    // held in strValue3, and keeps looping.
                    if (rc > 0)
                    {
                        DotNetMonitorException dnme = new DotNetMonitorException(rdmRC_BAD_MESSAGE_SUCCESS);

                        switch (rc)
                        {
                            case 1:
                                dnme.strValue3 = Parent.BackoutQueueName;
                                break;

                            case 2:
                                dnme.strValue3 = Parent.DeadQueueName;
                                break;
                        }

                        throw dnme;
                    }
                }   // end finally

            }   // ProcessMessage()


            /*
             * Method to process message from queue.
             */
            public void ProcessMessage()
            {
                MQQueueManager qm = null;
                MQQueue queue = null;

                try
                {
                    /* Connect to QMgr */
                    int connectOptions = MQC.MQOO_INPUT_SHARED | MQC.MQOO_INQUIRE | MQC.MQOO_FAIL_IF_QUIESCING;

                    // A new connection is made for each message, inside this object's transaction
                    // context, and is disconnected in the finally block below.
                    qm = new MQQueueManager(Parent.QMgrName);

                    /* Open queue */
                    if ((Parent.PMOOptions & MQC.MQPMO_PASS_IDENTITY_CONTEXT) != 0 ||
                        (Parent.PMOOptions & MQC.MQPMO_PASS_ALL_CONTEXT) != 0)
                    {
                        connectOptions |= MQC.MQOO_SAVE_ALL_CONTEXT;
                    }

                    queue = qm.AccessQueue(Parent.QueueName, connectOptions);

                    // InputQueue must be set before the get so that ProcessBadMessage has its
                    // context source.
                    InputQueue = queue;
                    ProcessMessage(qm, queue);

                }
                catch (MQException mqe)
                {
                    int reason = mqe.ReasonCode;
                    // The queue handle is dropped on a dead connection so that finally skips
                    // Close; Disconnect is still attempted because qm stays set.
                    if ((reason == MQC.MQRC_CONNECTION_BROKEN) ||
                        (reason == MQC.MQRC_Q_MGR_STOPPING))
                    {
                        queue = null;
                    }

                    throw;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // The queue is closed before disconnecting, and both steps run after success
                    // or failure, so no connection outlives a pass.
                    if (queue != null)
                    {
                        queue.Close();
                    }
                    if (qm != null)
                    {
                        qm.Disconnect();
                    }
                }
            }   //  ProcessMessage()

        } // InternalDotNetMonitorTran
    }

} // end namespace runmqdnm
