using System;
using System.Diagnostics;
using System.Collections;
using System.Text;
using System.Threading;
using IBM.WMQ;
using IBM.WMQ.Nmqi;

namespace IBM.WMQ.Nmqi
{
    /// <summary>
    /// Console entry point. It allows a single running copy, reads connection settings from the
    /// configuration file or the command line, and runs transaction recovery for each address in
    /// the connection name.
    /// </summary>
    internal class MQMonitor
    {
        private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/xamonitor/MQDnetMonitor.cs";

        internal delegate void RecoveryDelegate(Hashtable properties);
        private string connname_;
        private Hashtable connectionProperties = new Hashtable();

        // Constants to retrieve parameters from Command Line Args.
        private const string qmgrName = "queueManagerName";
        private const string channelname = "channelName";
        private const string connName = "connectionName";
        private const string sslKeyRepository = "sslKeyRepository";
        private const string sslCipherSpec = "sslCipherSpec";
        private const string sslPeerName = "sslPeerName";
        private const string sslKeyResetCount = "sslKeyResetCount";
        private const string sslCertRevocationCheck = "sslCertRevocationCheck";
        private const string certificateLabel = "certificateLabel";
        private const string outboundSNI = "outboundSNI";
        private bool certificateRevocationCheck;

        // For debug purpose
        private static int processId;
        private int threadId;

        // Only one instance of monitor can be running at a time.
        // So using it as static variable.
        static MQMonitor()
        {
            Process p = Process.GetCurrentProcess();
            processId = Process.GetCurrentProcess().Id;
            p.Dispose();
        }

        public MQMonitor()
        {
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        // The main function that is called
        static void Main(string[] args)
        {
            // MQDNetXAMonitor should always be in Managed Client Mode to Allow connection to non-local queue managers
            MQEnvironment.properties.Add("transport", "MQSeries Managed Client");
            MQMonitor monitor = new MQMonitor();
            Console.Write(monitor.GetHeader());
            MQDotnetXAMonitorTools.DisplayMessage(MQDotnetXAMonitorTools.xadmMsg_MONITOR_STARTED, null);
            try
            {
                // check if another instance is already running. If yes then return
                monitor.CheckIfAlreadyRunning();
                if (monitor.GetArguments(args))
                {
                    monitor.StartRecovery();
                }
            }
            catch (WmqDotnetXAMonitorException mqe)
            {
                mqe.DisplayMessage();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                Console.WriteLine(e.StackTrace);

                if (e.InnerException != null)
                {
                    Console.WriteLine(e.InnerException.ToString());
                    Console.WriteLine(e.StackTrace);
                }
            }
            Console.Write(monitor.GetHeader());
            MQDotnetXAMonitorTools.DisplayMessage(MQDotnetXAMonitorTools.xadmMsg_MONITOR_ENDED, null);
            // Waits for a key so the output stays visible before the console closes.
            Console.ReadKey();
        }

        // Check if another copy of monitor is running. If yes then return back.
        private void CheckIfAlreadyRunning()
        {
            // Copies are matched only by process name, so an executable that has been renamed is
            // not detected.
            Process[] runningProcessName = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            // Mono names other Mono processes "mono-sgen": there, copies of this program are found by their command line.
            if (runningProcessName.Length <= 1) runningProcessName = Array.FindAll(Process.GetProcesses(), p => RunsThisProgram(p.Id));
            if (runningProcessName != null && runningProcessName.Length > 1)
            {
                StringBuilder procIdBuilder = new StringBuilder();
                foreach (Process p in runningProcessName)
                {
                    if (p.Id != processId)
                    {
                        procIdBuilder.Append(p.Id);
                        // Only the first other process id is reported.
                        break;
                    }
                }
                throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_MONITOR_ALREADY_RUNNING, procIdBuilder.ToString());
            }

        }

        // Whether a process is mono running this program (its Linux /proc command line).
        private static bool RunsThisProgram(int pid)
        {
            try
            {
                string[] argv = System.IO.File.ReadAllText("/proc/" + pid + "/cmdline").Split('\0');
                return argv[0].Contains("mono") && Array.Exists(argv, a => a.EndsWith(System.IO.Path.GetFileName(typeof(MQMonitor).Assembly.Location)));
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Get header
        private string GetHeader()
        {
            StringBuilder headerBuilder = new StringBuilder();
            headerBuilder.Append(DateTime.Now.ToShortTimeString());
            headerBuilder.Append(" : ");
            headerBuilder.Append(processId);
            headerBuilder.Append(" : ");
            headerBuilder.Append(threadId);
            headerBuilder.Append("    ");
            return headerBuilder.ToString();
        }

        // Initiate recovery process
        // Set the Txn Monitor settings
        internal void StartRecovery()
        {
            try
            {
                // ValidateInput has already checked that the connection name exists and is not
                // empty. Example: "hostA(1414),hostB(1414)" splits into two instances.
                connname_ = (string)connectionProperties[connName];

                string[] connectionTokens = connname_.Split(',');
                if (connectionTokens.Length == 1)
                {
                    // With one address, recovery runs on the calling thread and uses the
                    // properties unchanged, including the queue manager name.
                    MQTransactionRecovery transactionRecovery = new MQTransactionRecovery();
                    transactionRecovery.InitializeForRecovery(connectionProperties);
                }
                else
                {
                    // This is a MultiInstance configuration

                    int count = connectionTokens.Length;

                    //Initilization
                    String[] doneStatus = new String[count];


                    IAsyncResult[] result = new IAsyncResult[count];

                    //Start each asynch process
                    for (int i = 0; i < count; i++)
                    {
                        // Create a new delegate by specifying the callback
                        // that is supposed to be called in after the recovery
                        // gets completed
                        RecoveryDelegate del = this.Run;

                        // Clone the hashtable. This is because the Recovery Process will be executed for
                        // every instance and only connection name will get changed. The rest of the frame
                        // will remein the sam
                        Hashtable newConnectionProperties = (Hashtable)connectionProperties.Clone();

                        // Set the Connection name to the current instance in the clone
                        // this is because initializeForRecovery needs to be called per instance
                        // since we have to obtain XAConnection with the current instance
                        newConnectionProperties[connName] = connectionTokens[i];
                        
                        // This was fixed since transactions were not getting cleared for non local queue managers
                        newConnectionProperties[qmgrName] = "";

                        // Cloned hastable is passed because we want to send the transaction parameters
                        // to the Recovery process. Every instance needs a new set of FF,CO,CC,ER strucs
                        // which are created in the initializeForRecovery method
                        result[i] = del.BeginInvoke(newConnectionProperties, null, null);
                    }


                    //Wait for each process to be completed
                    for (int i = 0; i < count; i++)
                    {
                        // Polls every 100 ms until every instance has finished. The order of the
                        // loop does not matter, because all of them must finish.
                        while (result[i].IsCompleted == false)
                        {
                            Thread.Sleep(100);
                        }
                    }

                }

            }
            catch
            {
                throw;
            }
        }

       

        // An overloaded Run function, which is called from Async process during Multi instance run
        internal void Run(Hashtable properties)
        {
            try
            {
                MQTransactionRecovery transactionRecovery = new MQTransactionRecovery();
                transactionRecovery.InitializeForRecovery(properties);
            }
            catch
            {
                throw;
            }
        }
        // Read and validate the arguments
        private bool GetArguments(string[] args)
        {
            // First Check in the Config file and Validate it
            Hashtable configurationAppConfig = MQDnetAppConfigReader.ReadFromAppConfig();
            bool started = false;
            if (configurationAppConfig != null && configurationAppConfig.Count > 0)
            {
                if (configurationAppConfig.ContainsKey(connName) || configurationAppConfig.ContainsKey(channelname))
                {
                    // If an imp parameter in the configuration file have been specified, then ignore the commandline args
                    // and set the hashtable to whate is in the config file.
                    connectionProperties = configurationAppConfig;
                    started = true;
                }
                else
                {
                    // Otherwise continue starting with the output from the commandline
                    started = ParseArgs(args);
                }
            }
            else
            {
                // Otherwise continue starting with the output from the commandline
                started = ParseArgs(args);
            }

            // Runs on both paths. It throws when required properties are missing or empty, so a
            // true result means connName and channelName are both set.
            ValidateInput();

            return started;
        }

        // Validate arguments
        private bool ParseArgs(string[] args)
        {
            bool started = true;
            //No args found
            if (args.Length == 0)
            {
                throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_USAGE);
            }
            else
            {
                for (int cnt = 0; cnt < args.Length; cnt++)
                {
                    // An empty argument string has no index 0 and throws IndexOutOfRangeException.
                    if (args[cnt][0] != '-')
                    {
                        throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_INVALID_CMD_LINE_OPT, args[cnt]);
                    }
                    else
                    {
                        switch (args[cnt].ToLower())
                        {
                            // Queue Manager name to connect to
                            case "-m":
                                connectionProperties.Add(qmgrName, args[++cnt]);
                                break;
                            //conection name
                            case "-n":
                                connectionProperties.Add(connName, args[++cnt]);
                                break;
                            // Channel name to use
                            case "-c":
                                connectionProperties.Add(channelname, args[++cnt]);
                                break;

                            case "-i":
                                // "-i" stores a bool, not a string. ValidateInput uses ToString on
                                // it, which gives "True", so it passes the empty check.
                                connectionProperties.Add("UserMode", true);
                                break;
                            // SSL PEER Name
                            case "-dn":
                                connectionProperties.Add(sslPeerName, args[++cnt]);
                                break;
                            // SSL cipher spec
                            case "-s":
                                connectionProperties.Add(sslCipherSpec, args[++cnt]);
                                break;
                            // SSL Key repository
                            case "-k":
                                connectionProperties.Add(sslKeyRepository, args[++cnt]);
                                break;
                            // Certificate revocation
                            case "-cr":
                                connectionProperties.Add(sslCertRevocationCheck, args[++cnt]);
                                break;

                            case "-cl":
                                connectionProperties.Add(certificateLabel, args[++cnt]);
                                break;

                            case "-sn":
                                connectionProperties.Add(outboundSNI, args[++cnt]);
                                break;

                            // SSLKeyRepository Reset Count
                            case "-kr":
                                connectionProperties.Add(sslKeyResetCount, args[++cnt]);
                                break;

                            default:
                                throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_UNEXPECTED_CMD_LINE_OPT, args[cnt]);
                        }
                    }
                }
            }
            return started;

        }

        private void ValidateInput()
        {
            if (connectionProperties.Count == 0)
            {
                // No input is provided either on the commandline or the config file. So do the needful displays
                // to inform the user
                // Throwing an exception because we need to get out of the monitor.
                // This won't do anything in case of Config file since the main is already calling this and then
                // terminating the program
                throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_USAGE);
            }
            else
            {
                // If connection name and Channel name are not specified, 
                // Display the errors and return
                if (!connectionProperties.ContainsKey(connName))
                {
                    throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_MISSING_CMD_LINE_OPT, "ConnectionName");
                }
                else if (!connectionProperties.ContainsKey(channelname))
                {
                    throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_MISSING_CMD_LINE_OPT, "Channel Name");
                }
                // Empty connection name not allowed
                if (connectionProperties[connName] == null || connectionProperties[connName].Equals(string.Empty))
                {
                    throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_UNEXPECTED_CMD_LINE_OPT, "ConnectionName", "Empty String");
                }
                // Empty channelname not allowed
                if (connectionProperties[channelname] == null || connectionProperties[channelname].Equals(string.Empty))
                {
                    throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_UNEXPECTED_CMD_LINE_OPT, "Channel", "Empty String");
                }
                // Empty queue manager name not allowed
                foreach (DictionaryEntry hashtableEntry in connectionProperties)
                {
                    if (string.IsNullOrEmpty(hashtableEntry.Value.ToString()))
                    {
                        throw new WmqDotnetXAMonitorException(MQDotnetXAMonitorTools.xadmRC_UNEXPECTED_CMD_LINE_OPT, hashtableEntry.Key.ToString().ToUpper(), "Empty String");
                    }
                }
            }
        }
        
    }
}
