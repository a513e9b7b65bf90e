/*
 * Sets the get-inhibited attribute on a local queue of a queue manager named on the command line.
 * ParseCommandLine must run first. It fills qmName and queueName from the -m and -q options and
 * returns true only when parsing finished and a queue was given. GetDisableQueue then uses those
 * two fields to connect, open the queue and change the attribute. Both methods report errors by
 * displaying messages and setting the shared static applicationRC. Parsing also rethrows any
 * exception it does not map to a message.
 */
using System;
using System.Collections;

using IBM.WMQ;

namespace endmqdnm
{
    /// <summary>
    /// Class EndDotNetMonitorApp. This is the executable .NET object.
    /// </summary>
    class EndDotNetMonitorApp : EndDotNetMonitorBaseObject 
    {
        private const String sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/endmqdnm/pc/winnt/EndDotNetMonitorApp.cs";
        /// <summary>
        /// Stays empty when no -m option is given, and that empty name is then passed unchanged to
        /// MQQueueManager.
        /// </summary>
        private String       qmName = "";
        /// <summary>
        /// Stays null until a -q value is parsed, and ParseCommandLine rejects the command line if
        /// it is still null at the end.
        /// </summary>
        private String       queueName;
        /// <summary>
        /// An argument counts as an option only when its first character is one of these, so -q and
        /// /q are treated alike.
        /// </summary>
        private char [] VALID_OPT_INITIATORS = {'-', '/'};
        /// <summary>
        /// After the initiator is stripped, options are matched by prefix in array order and
        /// case-sensitively, so -M is reported as unexpected.
        /// </summary>
        private String [] VALID_OPTS = {
                                          "m",                   // queue manager
                                          "q",                   // local queue
                                          "?"                    // query syntax
                                      };
        private String [] INVALID_OPTS = { };

        /// <summary>
        /// This method parses the command line arguments.
        /// </summary>
        /// <param name="args">String[] args</param>
        /// <returns>bool - true if everything is ok, else false.</returns>
        public bool ParseCommandLine (String[] args)
        {
            bool rc = false;
            TrEntry(oxtEDMPARSECOMMANDLINE);

            try
            {
                ArrayList valid_opts    = new ArrayList (VALID_OPTS);    
                ArrayList args_for_opts = new ArrayList (args.Length);  
                int   optset;
                
                args_for_opts.AddRange (args); 

                // optset holds the index in valid_opts of an option still waiting for its value,
                // or -1 when the next argument must itself be an option.
                optset = -1;

                for (int i = 0; i < args_for_opts.Count; i++)
                {
                    if (optset == -1)
                    {
                        // Starting at Count means an argument without - or / stays unmatched and
                        // is reported as an unexpected option.
                        int optsetIndex = valid_opts.Count;
             
                        // A bare ? without an initiator asks for usage at once.
                        if ((((String) args_for_opts[i]).Equals("?")))
                        {
                           throw new EndDotNetMonitorException(edmRC_USAGE);
                        }
                        if (((String) args_for_opts[i]).IndexOfAny(VALID_OPT_INITIATORS, 0, 1) != -1)
                        {
                            args_for_opts[i] = ((String) args_for_opts[i]).Substring(1);
                            optsetIndex = 0;
                            
                            for ( ; optsetIndex < valid_opts.Count ; optsetIndex++)
                            {            
                                // The first prefix match wins. For -q1, the stripped text q1
                                // matches q and leaves 1 as its value below.
                                if (((String) args_for_opts[i]).StartsWith((String)valid_opts[optsetIndex]))
                                {    
                                    break;
                                }
                            } 
                        } 
                        
                        if (optsetIndex == valid_opts.Count)
                        {
                            throw new EndDotNetMonitorException(edmRC_UNEXPECTED_CMD_LINE_OPT, (String) args_for_opts[i]);
                        }
                        else
                        {
                            optset = optsetIndex;
                        }

                        // Text after the option letter is its value. For example, -mQM1 leaves QM1
                        // and falls through to the value switch in this same iteration, while a
                        // bare -m continues so that the next argument becomes the value.
                        if (((String) args_for_opts[i]).Length > ((String) valid_opts[optsetIndex]).Length)
                        {
                            args_for_opts[i] = ((String) args_for_opts[i]).Substring(((String) valid_opts[optsetIndex]).Length);
                        }
                        else
                        {
                            if (optset == -1)
                            {
                                continue;
                            }
                            
                            // The ? option takes no value, so -? asks for usage here instead of
                            // consuming the next argument.
                            if (((String) valid_opts[optset]) == "?")
                            {
                                throw new EndDotNetMonitorException(edmRC_USAGE);
                            }
                           
                            continue;
                        }
                    }
                    if (optset != -1)
                    {
                        bool handled = true;

                        // A repeated option overwrites the earlier value. Only ? can reach
                        // default, when text is attached as in -?x, and that is reported as an
                        // unexpected option.
                        switch ((String)valid_opts[optset])
                        {
                            case "m":
                                this.qmName = (String) args_for_opts[i];
                                TrText (oxtEDMPARSECOMMANDLINE, "Qmgr : '" + qmName + "'");
                                break;
                                
                            case "q":
                                this.queueName = (String) args_for_opts[i];
                                TrText (oxtEDMPARSECOMMANDLINE, "Queue : '" + queueName + "'");
                                break;

                            default:
                                handled = false;
                                break;
                        }
                        if (handled)
                        {
                            // Resetting optset makes the next argument be parsed as an option
                            // again.
                            optset = -1;
                        }
                        else
                        {
                            throw new EndDotNetMonitorException(edmRC_UNEXPECTED_CMD_LINE_OPT, "");                                
                        }
                    }
                }

                // Only -q is required, and -m may be left out.
                if (queueName == null)
                {
                    throw new EndDotNetMonitorException(edmRC_MISSING_CMD_LINE_OPT, "-q");
                }
                rc = true;
            }
            catch (EndDotNetMonitorException exp)
            {
                // A usage request leaves applicationRC unchanged. Syntax errors set 28708, which
                // Main turns into exit code 36. Any other exception type is rethrown without a
                // message, and the finally block still writes the trace exit.
                switch (exp.exceptionType)
                {
                    case edmRC_USAGE :
                        break;
                    case edmRC_UNEXPECTED_CMD_LINE_OPT:
                    case edmRC_MISSING_CMD_LINE_OPT:
                    case edmRC_INVALID_CMD_LINE_OPT:
                        applicationRC = 28708;
                        break;
                    default :
                        throw;
                }
                exp.DisplayMessage();
            }
            catch (Exception exp)
            {
                TrException(oxtEDMPARSECOMMANDLINE, exp);
                throw;
            }
            finally
            {
                TrExit(oxtEDMPARSECOMMANDLINE);
            }
            // rc is true only when the try block ran to its end. Every handled error returns
            // false, which keeps Main from calling GetDisableQueue.
            return rc;
        }

        /// <summary>
        /// Disable a local queue.
        /// </summary>
        public void GetDisableQueue()
        {
            MQQueueManager mgr   = null;
            MQQueue        queue = null;
            
            TrEntry(oxtEDMGETDISABLEQUEUE);

            try
            {
                mgr   = new MQQueueManager(qmName);
                // The queue is opened with MQOO_SET, which the Set call below needs in order to
                // change attributes. MQOO_FAIL_IF_QUIESCING makes the open fail while the queue
                // manager is quiescing.
                queue = mgr.AccessQueue(queueName, MQC.MQOO_SET | MQC.MQOO_FAIL_IF_QUIESCING);

                // This is one selector with one value: MQIA_INHIBIT_GET set to MQQA_GET_INHIBITED
                // stops applications from getting messages from the queue.
                int[] selectors = new int[1] {MQC.MQIA_INHIBIT_GET};
                int[] setValues = new int[1] {MQC.MQQA_GET_INHIBITED};

                queue.Set(selectors, setValues, null);
                // Close and Disconnect run only after Set succeeds. A failure at any earlier step
                // goes straight to the handlers below.
                queue.Close();
                mgr.Disconnect();
            }
            catch (MQException exp)
            {
                CommonServices.SetValidInserts();
                // Each listed reason code has its own message and applicationRC. Main subtracts
                // 28672, so an unknown queue manager (28744) exits with 72 and an unknown queue
                // (28805) with 133. No case rethrows.
                switch (exp.ReasonCode)
                {
                    case MQC.MQRC_UNKNOWN_Q_MGR:
                        applicationRC = 28744;
                        CommonServices.CommentInsert1 = qmName;
                        CommonServices.DisplayMessage(null, edmRC_Q_MGR_NAME_ERROR, 32u);
                        // This return has the same effect as break here, because nothing follows
                        // the try statement and the finally block still writes the trace exit.
                        return;

                    case MQC.MQRC_Q_MGR_NOT_AVAILABLE:
                    case MQC.MQRC_Q_MGR_NOT_ACTIVE:
                        applicationRC = 28712;
                        CommonServices.CommentInsert1 = qmName;
                        CommonServices.DisplayMessage(null, edmRC_Q_MGR_NOT_AVAILABLE, 32u);
                        break;

                    case MQC.MQRC_UNKNOWN_OBJECT_NAME:
                        applicationRC = 28805;
                        CommonServices.CommentInsert1 = queueName;
                        // Only this message also receives the queue manager name as its first
                        // argument.
                        CommonServices.DisplayMessage(qmName, edmRC_QUEUE_NAME_ERROR, 32u);
                        break;

                    case 2583 :
                        applicationRC = 28712;
                        CommonServices.DisplayMessage(null, 536896146u, 32u);
                        break;

                    default:
                        // An unlisted reason code is passed as a numeric insert, and the exception
                        // is also traced.
                        applicationRC = 28743;
                        CommonServices.ArithInsert1 = (uint) exp.ReasonCode;
                        CommonServices.DisplayMessage(null, edmRC_UNEXPECTED_ERROR, 32u );
                        CommonServices.DisplayMessage (null, edmRC_UNEXPECTED_ERROR, 4026531856u );
                        TrException (oxtEDMGETDISABLEQUEUE, exp );
                        break;
                }
            }
            catch (Exception exp)
            {
                // Any non-MQ exception gets the same applicationRC as an unlisted reason code,
                // with its message and full text as the two inserts.
                applicationRC = 28743;
                CommonServices.SetValidInserts();
                CommonServices.CommentInsert1 = exp.Message;
                CommonServices.CommentInsert2 = exp.ToString();
                CommonServices.DisplayMessage(null, edmRC_UNEXPECTED_EXCEPTION, 32u );
                CommonServices.DisplayMessage (null, edmRC_UNEXPECTED_EXCEPTION, 4026531856u );
                TrException (oxtEDMGETDISABLEQUEUE, exp );
            }
            finally
            {
                TrExit(oxtEDMGETDISABLEQUEUE);
            }
        }
    }
}
