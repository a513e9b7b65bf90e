/*
 * Starts a queue monitor that hands messages to a user class. ParseCommandLine fills the option
 * fields, InitInstance loads the user class and prepares the queue, and MonitorQueue starts the
 * worker threads, so they must run in that order: the workers receive classRef and the backout and
 * dead-letter names filled in by the earlier steps. The workers and the polling loop share
 * threadStates, which is read and written only under a lock on that array. Each failure path sets
 * applicationRC and displays a message.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using IBM.WMQ;
using IBM.WMQMonitor;

namespace runmqdnm
{
    /// <summary>
    /// The runmqdnm application: parses the command line, finds the user's IMQObjectTrigger
    /// class, prepares the queue (get enabled, backout threshold and queues read) and runs the
    /// monitor threads until each has ended.
    /// </summary>
    public class DotNetMonitorApp : DotNetMonitorBaseObject
    {
        /// <summary>States of a monitor thread, set by the workers as they go.</summary>
        public enum state { ACTIVE, GETTING, PROCESSING, EXECUTING, LOOPING, INACTIVE, ENDED }

        /// <summary>
        /// Either character may start an option, so "-q" and "/q" mean the same.
        /// </summary>
        private char [] VALID_OPT_INITIATORS = {'-', '/'};
        /// <summary>
        /// Each argument is matched by prefix against these entries in order, and the first match
        /// wins. For example, "-qIN" matches "q" and carries the joined value "IN".
        /// </summary>
        private String [] VALID_OPTS = {
                                          "m",                   // queue manager
                                          "q",                   // local queue
                                          "a",                   // assembly of the user class
                                          "c",                   // user class name
                                          "u",                   // user data
                                          "t",                   // first wait (seconds)
                                          "l",                   // loop wait (seconds)
                                          "n",                   // number of monitor threads
                                          "b",                   // backout threshold
                                          "r",                   // backout queue
                                          "d",                   // dead-letter queue
                                          "g",                   // get message options
                                          "p",                   // put message options
                                          "s",                   // transactional (no value)
                                          "i",                   // triggered (no value)
                                          "?"                    // query syntax
                                      };

        // Command line values
        private string qmName = "";
        private string queueName;
        private string assemblyName;
        private string className;
        private string userData;
        /// <summary>
        /// -t accepts -1 at the lowest, so the -2 default cannot come from the command line.
        /// CreateMonitorThread then picks a triggered or non-triggered default.
        /// </summary>
        private int    timeout = -2;                 // seconds; -2 means not given
        /// <summary>
        /// Seconds; CreateMonitorThread multiplies by 1000 for the worker.
        /// </summary>
        private int    loopTimeout = DEFAULT_LOOP_TIMEOUT;
        /// <summary>
        /// Number enforces at least 1, so MonitorQueue always creates at least one worker.
        /// </summary>
        private int    threadCount = 1;
        /// <summary>
        /// -b requires 0 or more, so -1 can only mean the value was not given and must be read from
        /// the queue.
        /// </summary>
        private int    backoutThreshold = -1;        // -1 means read from the queue
        private string backoutQueueName;
        private string deadQueueName;
        /// <summary>
        /// Number rejects anything below 0, including hex values above 0x7FFFFFFF that parse as
        /// negative, so -1 stays a sentinel.
        /// </summary>
        private int    gmoOptions = -1;              // -1 means the worker's default
        private int    pmoOptions = -1;
        private bool   transactional;
        private bool   triggered;

        /// <summary>
        /// Set by InitInstance; every worker gets the same Type.
        /// </summary>
        private Type           classRef;
        private IDotNetMonitor[] monitors;
        /// <summary>
        /// Allocated in MonitorQueue before any thread starts. Indexed by thread ID and also used
        /// as the lock object.
        /// </summary>
        private state[]        threadStates;

        /// <summary>Full path of the runmqdnm program; its tail names the putting application in a dead-letter header.</summary>
        public string RunmqdnmLocation
        {
            // The location of the assembly this code is in.
            get { return Assembly.GetExecutingAssembly().Location; }
        }

        /// <summary>
        /// Called from the worker threads as they move between states.
        /// </summary>
        public void SetThreadState(int threadId, state newState)
        {
            TrText(oxtRDMSETTHREADSTATE, "Thread " + threadId + " : " + newState);
            // The lock makes the write visible to the MonitorQueue thread, which reads the state
            // through GetThreadState.
            lock (threadStates)
            {
                threadStates[threadId] = newState;
            }
        }

        public state GetThreadState(int threadId)
        {
            lock (threadStates)
            {
                return threadStates[threadId];
            }
        }

        /// <summary>
        /// Parses the command line in endmqdnm's style: '-' or '/' starts an option, the value
        /// follows joined or as the next argument. Returns 0 when the monitor can start.
        /// </summary>
        public uint ParseCommandLine(String[] args)
        {
            uint rc = 0;
            TrEntry(oxtRDMPARSECOMMANDLINE);

            try
            {
                // -1 means the next argument must be an option. Otherwise it holds the index of
                // the option whose value the next argument supplies.
                int optset = -1;

                for (int i = 0; i < args.Length; i++)
                {
                    string arg = args[i];
                    if (optset == -1)
                    {
                        // Starting at Length means an argument with no initiator, or with an
                        // unknown letter, is reported as unexpected.
                        int optsetIndex = VALID_OPTS.Length;

                        if (arg.Equals("?"))
                        {
                            throw new DotNetMonitorException(rdmRC_USAGE);
                        }
                        // The length check lets an empty argument fall through to the
                        // unexpected-option error instead of indexing past its end.
                        if (arg.Length > 0 && Array.IndexOf(VALID_OPT_INITIATORS, arg[0]) != -1)
                        {
                            arg = arg.Substring(1);
                            for (optsetIndex = 0; optsetIndex < VALID_OPTS.Length; optsetIndex++)
                            {
                                if (arg.StartsWith(VALID_OPTS[optsetIndex]))
                                {
                                    break;
                                }
                            }
                        }
                        if (optsetIndex == VALID_OPTS.Length)
                        {
                            throw new DotNetMonitorException(rdmRC_UNEXPECTED_CMD_LINE_OPT, arg);
                        }
                        optset = optsetIndex;

                        // Handles a joined value such as "-n4": after the initiator is removed,
                        // arg is "n4", longer than "n", so the value becomes "4".
                        if (arg.Length > VALID_OPTS[optset].Length)
                        {
                            // A joined value, taken below; the options without a value take none.
                            if (VALID_OPTS[optset] == "s" || VALID_OPTS[optset] == "i" || VALID_OPTS[optset] == "?")
                            {
                                throw new DotNetMonitorException(rdmRC_UNEXPECTED_CMD_LINE_OPT, arg);
                            }
                            arg = arg.Substring(VALID_OPTS[optset].Length);
                        }
                        else
                        {
                            // A bare option. The flags -s and -i take effect at once; a value
                            // option keeps optset, so the next argument is read as its value, even
                            // when that argument begins with '-'.
                            switch (VALID_OPTS[optset])
                            {
                                case "?":
                                    throw new DotNetMonitorException(rdmRC_USAGE);
                                case "s":
                                    transactional = true;
                                    optset = -1;
                                    break;
                                case "i":
                                    triggered = true;
                                    optset = -1;
                                    break;
                            }
                            // Continues when a flag was consumed or another argument remains to
                            // serve as the value.
                            if (optset == -1 || i + 1 < args.Length)
                            {
                                continue;
                            }
                            // The last option lacks its value.
                            throw new DotNetMonitorException(rdmRC_MISSING_CMD_LINE_OPT, "-" + VALID_OPTS[optset] + " value");
                        }
                    }

                    string opt = VALID_OPTS[optset];
                    switch (opt)
                    {
                        case "m": qmName = arg; break;
                        case "q": queueName = arg; break;
                        case "a": assemblyName = arg; break;
                        case "c": className = arg; break;
                        case "u": userData = arg; break;
                        case "r": backoutQueueName = arg; break;
                        case "d": deadQueueName = arg; break;
                        // The minimums differ by option: -t allows -1, -n needs 1, and the rest
                        // need 0.
                        case "t": timeout = Number(opt, arg, -1); break;
                        case "l": loopTimeout = Number(opt, arg, 0); break;
                        case "n": threadCount = Number(opt, arg, 1); break;
                        case "b": backoutThreshold = Number(opt, arg, 0); break;
                        case "g": gmoOptions = Number(opt, arg, 0); break;
                        case "p": pmoOptions = Number(opt, arg, 0); break;
                    }
                    TrText(oxtRDMPARSECOMMANDLINE, "-" + opt + " : '" + arg + "'");
                    optset = -1;
                }

                // -q and -a are the only options that must be present; when -m is missing, qmName
                // stays empty.
                if (queueName == null)
                {
                    throw new DotNetMonitorException(rdmRC_MISSING_CMD_LINE_OPT, "-q");
                }
                if (assemblyName == null)
                {
                    throw new DotNetMonitorException(rdmRC_MISSING_CMD_LINE_OPT, "-a");
                }
            }
            catch (DotNetMonitorException exp)
            {
                // Usage alone is no error; the option errors end with exit code 36.
                rc = exp.exceptionType;
                if (exp.exceptionType != rdmRC_USAGE)
                {
                    // Only option errors reach here with this code; usage leaves applicationRC
                    // unchanged.
                    applicationRC = 28708;
                }
                exp.DisplayMessage();
            }
            finally
            {
                TrExit(oxtRDMPARSECOMMANDLINE, rc);
            }
            return rc;
        }

        /// <summary>An option's number (decimal, or hex with 0x) that is at least min.</summary>
        private static int Number(string opt, string value, int min)
        {
            int n;
            // A "0x" prefix switches to hex, so "0x1F" gives 31. A bare "0x" leaves nothing to
            // parse and fails, and "-3" against a minimum of 0 fails the range check.
            bool ok = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out n)
                : int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
            if (!ok || n < min)
            {
                throw new DotNetMonitorException(rdmRC_INVALID_CMD_LINE_OPT, value, "Option -" + opt + " needs a number of " + min + " or more.");
            }
            return n;
        }

        /// <summary>
        /// Loads the user class and prepares the queue: get enabled when no monitor has it open,
        /// backout threshold and queue read from it, the dead-letter queue from the queue manager.
        /// Returns 0 when the monitor threads can start.
        /// </summary>
        public uint InitInstance()
        {
            uint rc = 0;
            MQQueueManager qMgr = null;
            MQQueue queue = null;
            TrEntry(oxtRDMINITINSTANCE);

            try
            {
                // Loading the user class comes before connecting, so a bad -a or -c fails without
                // touching the queue manager.
                classRef = FindUserClass();

                qMgr = new MQQueueManager(qmName);
                // Opened for inquire and set, the two kinds of call made below.
                queue = qMgr.AccessQueue(queueName, MQC.MQOO_INQUIRE | MQC.MQOO_SET | MQC.MQOO_FAIL_IF_QUIESCING);

                // Re-enables get only when nothing has the queue open for input, so the queue is
                // left as it is while other monitors run.
                if (QueryQueueInputCount(queue) == 0)
                {
                    GetEnableQueue(queue);
                }
                if (backoutThreshold == -1)
                {
                    SetBOThreshFromQueue(queue);
                }
                if (backoutQueueName == null)
                {
                    SetBOQNameFromQueue(queue);
                }
                if (deadQueueName == null)
                {
                    SetDeadQFromQMgr(qMgr);
                }
                // Closing and clearing here keeps the finally block from closing a second time.
                queue.Close();
                queue = null;
                qMgr.Disconnect();
                qMgr = null;
            }
            catch (DotNetMonitorException exp)
            {
                applicationRC = 28708;
                rc = exp.exceptionType;
                exp.DisplayMessage();
            }
            catch (MQException exp)
            {
                // The return code is the MQ reason code; DisplayMQError sets applicationRC to
                // match it.
                rc = (uint)exp.ReasonCode;
                DisplayMQError(exp);
            }
            catch (Exception exp)
            {
                applicationRC = 28743;
                rc = rdmRC_UNEXPECTED_EXCEPTION;
                DisplayUnexpectedException(exp);
                TrException(oxtRDMINITINSTANCE, exp);
            }
            finally
            {
                // Close errors are only traced, so the return code from the body is kept.
                try
                {
                    if (queue != null) queue.Close();
                    if (qMgr != null) qMgr.Disconnect();
                }
                catch (MQException exp)
                {
                    TrException(oxtRDMINITINSTANCE, exp);
                }
                TrExit(oxtRDMINITINSTANCE, rc);
            }
            return rc;
        }

        /// <summary>Shows an MQ failure of connecting or opening with the exit code endmqdnm gives it.</summary>
        private void DisplayMQError(MQException exp)
        {
            // Prepares the message inserts before the case-specific insert values are assigned.
            CommonServices.SetValidInserts();
            switch (exp.ReasonCode)
            {
                case MQC.MQRC_UNKNOWN_Q_MGR:
                    applicationRC = 28744;
                    CommonServices.CommentInsert1 = qmName;
                    CommonServices.DisplayMessage(null, rdmRC_Q_MGR_NAME_ERROR, 32u);
                    break;
                case MQC.MQRC_Q_MGR_NOT_AVAILABLE:
                case MQC.MQRC_Q_MGR_NOT_ACTIVE:
                    applicationRC = 28712;
                    CommonServices.CommentInsert1 = qmName;
                    CommonServices.DisplayMessage(null, rdmRC_Q_MGR_NOT_AVAILABLE, 32u);
                    break;
                case MQC.MQRC_UNKNOWN_OBJECT_NAME:
                    applicationRC = 28805;
                    CommonServices.CommentInsert1 = queueName;
                    CommonServices.DisplayMessage(qmName, rdmRC_QUEUE_NAME_ERROR, 32u);
                    break;
                default:
                    applicationRC = 28743;
                    CommonServices.ArithInsert1 = (uint)exp.ReasonCode;
                    CommonServices.DisplayMessage(qmName, rdmRC_UNEXPECTED_ERROR, 32u);
                    CommonServices.DisplayMessage(qmName, rdmRC_UNEXPECTED_ERROR, 0xF0000010u);
                    TrException(oxtRDMINITINSTANCE, exp);
                    break;
            }
        }

        /// <summary>
        /// The class of the -a assembly that implements IMQObjectTrigger: the one named by -c, or
        /// the only one there is.
        /// </summary>
        private Type FindUserClass()
        {
            Assembly assembly;
            try
            {
                // Any load failure is traced and reported as ASSEMBLY_NOT_FOUND with the given
                // path.
                assembly = Assembly.LoadFrom(assemblyName);
            }
            catch (Exception e)
            {
                TrException(oxtRDMINITINSTANCE, e);
                throw new DotNetMonitorException(rdmRC_ASSEMBLY_NOT_FOUND, assemblyName);
            }

            ArrayList found = new ArrayList();
            // Exceptions from GetTypes are not DotNetMonitorException, so InitInstance reports
            // them as unexpected.
            foreach (Type type in assembly.GetTypes())
            {
                // Only concrete classes implementing IMQObjectTrigger qualify. -c may give either
                // the full or the simple name, so "Samples.Trigger" is matched by "-c Trigger" as
                // well.
                if (type.IsClass && !type.IsAbstract && typeof(IMQObjectTrigger).IsAssignableFrom(type) &&
                    (className == null || type.FullName == className || type.Name == className))
                {
                    found.Add(type);
                }
            }
            // Exactly one candidate must remain: without -c, an assembly with two implementing
            // classes is rejected as ambiguous.
            if (found.Count == 0)
            {
                throw new DotNetMonitorException(rdmRC_NOT_ENOUGH_VALID_CLASSES, assemblyName, className == null ? "" : " named '" + className + "'");
            }
            if (found.Count > 1)
            {
                throw new DotNetMonitorException(rdmRC_TOO_MANY_VALID_CLASSES, assemblyName);
            }
            TrText(oxtRDMINITINSTANCE, "User class : '" + ((Type)found[0]).FullName + "'");
            return (Type)found[0];
        }

        private int QueryQueueInputCount(MQQueue queue)
        {
            TrEntry(oxtRDMQUERYQUEUEINPUTCOUNT);
            int[] values = new int[1];
            // Only integer attributes are requested, so the character buffer is null.
            queue.Inquire(new int[] { MQC.MQIA_OPEN_INPUT_COUNT }, values, null);
            TrExit(oxtRDMQUERYQUEUEINPUTCOUNT, (uint)values[0]);
            return values[0];
        }

        /// <summary>Allows get on the queue again, as endmqdnm (or a failed monitor) leaves it inhibited.</summary>
        private void GetEnableQueue(MQQueue queue)
        {
            TrEntry(oxtRDMGETENABLEQUEUE);
            queue.Set(new int[] { MQC.MQIA_INHIBIT_GET }, new int[] { MQC.MQQA_GET_ALLOWED }, null);
            TrExit(oxtRDMGETENABLEQUEUE);
        }

        /// <summary>Inhibits get on the queue, which ends the waiting gets of all monitor threads.</summary>
        private void GetDisableQueue()
        {
            TrEntry(oxtRDMGETDISABLEQUEUE);
            MQQueueManager qMgr = null;
            MQQueue queue = null;
            try
            {
                // Opens its own connection, because the one from InitInstance has already been
                // closed.
                qMgr = new MQQueueManager(qmName);
                queue = qMgr.AccessQueue(queueName, MQC.MQOO_SET | MQC.MQOO_FAIL_IF_QUIESCING);
                queue.Set(new int[] { MQC.MQIA_INHIBIT_GET }, new int[] { MQC.MQQA_GET_INHIBITED }, null);
            }
            catch (MQException exp)
            {
                // The other threads then end at their own wait interval.
                TrException(oxtRDMGETDISABLEQUEUE, exp);
            }
            finally
            {
                try
                {
                    if (queue != null) queue.Close();
                    if (qMgr != null) qMgr.Disconnect();
                }
                catch (MQException exp)
                {
                    TrException(oxtRDMGETDISABLEQUEUE, exp);
                }
                TrExit(oxtRDMGETDISABLEQUEUE);
            }
        }

        private void SetBOThreshFromQueue(MQQueue queue)
        {
            TrEntry(oxtRDMSETBOTHRESHFROMQUEUE);
            int[] values = new int[1];
            queue.Inquire(new int[] { MQC.MQIA_BACKOUT_THRESHOLD }, values, null);
            backoutThreshold = values[0];
            TrExit(oxtRDMSETBOTHRESHFROMQUEUE, (uint)backoutThreshold);
        }

        private void SetBOQNameFromQueue(MQQueue queue)
        {
            TrEntry(oxtRDMSETBOQNAMEFROMQUEUE);
            // Inquire fills this fixed-length buffer, and the name comes back padded.
            byte[] name = new byte[MQC.MQ_Q_NAME_LENGTH];
            queue.Inquire(new int[] { MQC.MQCA_BACKOUT_REQ_Q_NAME }, null, name);
            backoutQueueName = NameOf(name);
            TrExit(oxtRDMSETBOQNAMEFROMQUEUE);
        }

        private void SetDeadQFromQMgr(MQQueueManager qMgr)
        {
            TrEntry(oxtRDMSETDEADQFROMQMGR);
            byte[] name = new byte[MQC.MQ_Q_NAME_LENGTH];
            qMgr.Inquire(new int[] { MQC.MQCA_DEAD_LETTER_Q_NAME }, null, name);
            deadQueueName = NameOf(name);
            TrExit(oxtRDMSETDEADQFROMQMGR);
        }

        /// <summary>A queue name attribute as text; null when blank (no such queue set).</summary>
        private static string NameOf(byte[] name)
        {
            // Strips trailing blanks and NULs, so an unset attribute becomes null rather than a
            // padded name.
            string text = Encoding.ASCII.GetString(name).TrimEnd(' ', '\0');
            TrText("Queue name : '" + text + "'");
            return text.Length == 0 ? null : text;
        }

        /// <summary>
        /// Runs the monitor threads and returns when all have ended. When one ends in error while
        /// others still run, get is inhibited on the queue so that they end too.
        /// </summary>
        public void MonitorQueue()
        {
            TrEntry(oxtRDMMONITORQUEUE);
            try
            {
                // Both arrays are sized before any thread starts, so thread IDs 0 to threadCount-1
                // are valid indexes from the outset.
                monitors = new IDotNetMonitor[threadCount];
                threadStates = new state[threadCount];
                for (int i = 0; i < threadCount; i++)
                {
                    CreateMonitorThread(i);
                }

                bool disabled = false;
                bool running = true;
                // Each pass waits up to 100 ms on every unfinished worker, so with three running
                // workers a pass lasts about 300 ms. The loop ends once every CompleteEvent is
                // set.
                while (running)
                {
                    running = false;
                    bool ended = false;
                    foreach (IDotNetMonitor monitor in monitors)
                    {
                        // An event that is already set returns at once, so finished workers add no
                        // delay.
                        if (!monitor.CompleteEvent.WaitOne(100))
                        {
                            running = true;
                        }
                        else if (GetThreadState(monitor.ThreadID) == state.ENDED)
                        {
                            ended = true;
                        }
                    }
                    // Inhibits get at most once, and only while other workers are still waiting,
                    // so they leave their gets instead of waiting out their timeouts.
                    if (running && ended && !disabled)
                    {
                        GetDisableQueue();
                        disabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                applicationRC = 28743;
                DisplayUnexpectedException(e);
                TrException(oxtRDMMONITORQUEUE, e);
            }
            finally
            {
                TrExit(oxtRDMMONITORQUEUE);
            }
        }

        /// <summary>Makes one worker (transactional with -s), sets its fields and starts its thread.</summary>
        private void CreateMonitorThread(int threadId)
        {
            TrEntry(oxtRDMCREATEMONITORTHREAD);
            IDotNetMonitor monitor;
            if (transactional)
            {
                monitor = new DotNetMonitorTran();
            }
            else
            {
                monitor = new DotNetMonitorNonTran();
            }
            // An explicit -t wins. Otherwise -i chooses between the triggered and non-triggered
            // defaults.
            int firstWait = timeout != -2 ? timeout : (triggered ? DEFAULT_INIT_TRIG_TIMEOUT : DEFAULT_INIT_NONTRIG_TIMEOUT);

            monitor.AppInstance      = this;
            monitor.CompleteEvent    = new ManualResetEvent(false);
            monitor.ClassRef         = classRef;
            monitor.QMgrName         = qmName;
            monitor.QueueName        = queueName;
            // Seconds become milliseconds, so -t 30 gives 30000. The unlimited wait value is
            // passed through without scaling.
            monitor.Timeout          = firstWait == MQC.MQWI_UNLIMITED ? MQC.MQWI_UNLIMITED : firstWait * 1000;
            monitor.LoopTimeout      = loopTimeout * 1000;
            monitor.Param            = userData;
            monitor.ThreadID         = threadId;
            monitor.BackoutThreshold = backoutThreshold;
            monitor.BackoutQueueName = backoutQueueName;
            monitor.DeadQueueName    = deadQueueName;
            monitor.Triggered        = triggered;
            // The worker keeps its own default unless -g or -p was given.
            if (gmoOptions != -1)
            {
                monitor.GMOOptions = gmoOptions;
            }
            if (pmoOptions != -1)
            {
                monitor.PMOOptions = pmoOptions;
            }
            // The monitor is stored and its state set before Start, so MonitorQueue and the worker
            // both see them from the first moment.
            monitors[threadId] = monitor;
            threadStates[threadId] = state.ACTIVE;

            Thread thread = new Thread(monitor.ProcessQueue);
            thread.Start();
            TrExit(oxtRDMCREATEMONITORTHREAD, (uint)threadId);
        }
    }
}
