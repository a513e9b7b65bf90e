using System;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Collections;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Filter for processing exceptions we've consumed and
    /// allows them to be reported on after the event.
    /// </summary>
    /// <remarks>This class really provides a means for us to fully
    /// diagnose what went wrong in things like Finalizers where we
    /// can't afford to let an exception get the better of us - but because
    /// of the way in which the finalizer calls could happen we can't
    /// afford to throw an exception.</remarks>
    public class FFDCFilter
    {
        /// <summary>
        /// Controls whether FFDC processing takes place or not.
        /// </summary>
        private static bool doFFDC = true;

        /// <summary>
        /// Base name of created files. Process identifier and timestamp are added.
        /// </summary>
        private static readonly string XMS_FFDC_FILE_BASENAME = "xmsffdc";

        /// <summary>
        /// Hashtable used to check that we don't dump the same object twice
        /// </summary>
        private static Hashtable hashcodesForDumpedObjects;

        /// <summary>
        /// Static Constructor
        /// </summary>
        static FFDCFilter()
        {
            // Reads the configured switch once when the type first loads, defaulting to on.
            // SetState can override it later.
            doFFDC = ConfigMgr.ReadBoolean("IBM.XMS/Trace", "ffdc", true);
            // Dumped-object hash codes collect here and are cleared at the start of each report,
            // so an object is dumped at most once per report.
            hashcodesForDumpedObjects = new Hashtable(10);
        }

        /// <summary>
        /// Sets the state of the FFDC
        /// </summary>
        /// <param name="enable">If enable is <c>true</c> FFDC enabled,
        /// if <c>false</c> it is switched off</param>
        public static void SetState(bool enable)
        {
            doFFDC = enable;
        }

        /// <summary>
        /// Create a new first failure data capture file.  This file will be of the format
        /// &lt;basename&gt;&lt;processid&gt;_&lt;timestamp&gt;.txt where timestamp is the format yyyy.MM.ddTHH.mm.ss.ffffff
        /// </summary>
        /// <param name="ex">The exception to be recorded FFDC or null.</param>
        /// <param name="probeId">The probeId is the unique identifier for the exception.</param>
        /// <param name="source">The source is the program or component that replicates the failure.</param>
        /// <returns>A new ffdc file or null.</returns>
        private static StreamWriter OpenFile(Exception ex, string probeId, string source, Object caller)
        {

            StreamWriter ffdcFile = null;

            hashcodesForDumpedObjects.Clear();

            // Create an appropriate timestamp that we'll use as a filename for the exception.
            string now = DateTime.Now.ToString("yyyy.MM.ddTHH.mm.ss.ffffff");
            string fileName = null;
            string filePath = null;

            // Get the current communications directory specified in the config file.
            string currentCommunicationsDirectory = ConfigMgr.ReadString("IBM.XMS/Trace", "ffdcDirectory");

            // Get the specified communications directory specified in the environment variable.
            string specifiedCommunicationsDirectory = System.Environment.GetEnvironmentVariable("XMS_TRACE_FILE_PATH");

            // A custom base name is trimmed, and a blank one falls back to the default. Process id
            // and timestamp are appended. With the default base, process 1234 gives a name like
            // "xmsffdc1234_2024.01.02T03.04.05.123456.txt".
            if (XMSTraceAdapter.FFDCFileBaseName != null && XMSTraceAdapter.FFDCFileBaseName.Trim().Length > 0)
            {
                fileName = XMSTraceAdapter.FFDCFileBaseName.Trim()
                    + Process.GetCurrentProcess().Id.ToString()
                    + "_"
                    + now
                    + ".txt";
            }
            else
            {
                fileName = XMS_FFDC_FILE_BASENAME
                    + Process.GetCurrentProcess().Id.ToString()
                    + "_"
                    + now
                    + ".txt";
            }


            // Attempt to determine what directory the communications file should be in.
            // 1) First check to see if the user passed us a directory via an API.
            // 2) Second we use the directory given in the config file.
            // 3) Lastly we use the directory from the environment variable.
            if (XMSTraceAdapter.FFDCDirectory != null && XMSTraceAdapter.FFDCDirectory.Trim().Length > 0)
            {
                filePath = XMSTraceAdapter.FFDCDirectory.Trim();
            }
            else if (!String.IsNullOrEmpty(currentCommunicationsDirectory))
            {
                filePath = currentCommunicationsDirectory;
            }
            else
            {
                filePath = specifiedCommunicationsDirectory;
            }

            // If the environment variable XMS_TRACE_FILE_PATH has been set the user wants
            // this value to take precedence.
            if (!String.IsNullOrEmpty(specifiedCommunicationsDirectory))
            {
                // The environment variable is checked last and overrides both the API directory
                // and the config file directory. So the numbered order above only applies when the
                // variable is unset or empty.
                filePath = specifiedCommunicationsDirectory;
            }

            //  Construct full path for FFDC file
            if (filePath != null)
            {
                // A forward slash is used as the separator. With no directory at all, the bare
                // name resolves against the current working directory.
                fileName = filePath + '/' + fileName;
            }

            // Reports the target path on stderr so the report can be found even if writing it
            // fails later.
            Console.Error.WriteLine("FFDC to " + fileName);

            //  open file for writing
            ffdcFile = new StreamWriter(fileName);
            // The file open sits outside this try, so an open failure reaches the caller's catch.
            // Failures while writing the sections are only reported on stderr, and the writer is
            // still returned.
            try
            {

                // Section order sets the layout of the report: external headers, summary, stack,
                // assemblies, threads, environment. Caller and argument dumps follow in
                // ProcessException.
                XMSTraceListener.PrintExternalTraceHeaders(ffdcFile);

                //  Log standard info
                FFDCFilter.PrintHeaderInfo(ex, probeId, source, caller, ffdcFile);

                //  Dump stack trace
                FFDCFilter.DumpStackTrace(ffdcFile, ex);

                //  Dump assembly info
                FFDCFilter.DumpAssemblyInfo(ffdcFile);

                FFDCFilter.DumpThreads(ffdcFile);

                FFDCFilter.DumpEnvironmentVars(ffdcFile);

            }
            catch (Exception exceptionFromFFDCCode)
            {
                Console.Error.WriteLine("An exception occurred while writing FFDC data. The exception within the FFDC code was " + exceptionFromFFDCCode + ". The exception being traced was " + ex + ".");
            }

            return ffdcFile;
        }

        /// <summary>
        /// Dump Object
        /// </summary>
        /// <param name="ffdcFile">The ffdc file to write to.</param>
        /// <param name="o">The object to be dumped.</param>
        /// <param name="prefix">Standard prefix.</param>
        private static void DumpObject(StreamWriter ffdcFile, Object o, string prefix)
        {
            // The same hash code is dumped only once. This stops cycles between linked objects
            // from recursing forever, but unrelated objects that share a hash code are also
            // skipped. A null is skipped and writes nothing.
            if (o != null && CheckHashcodesTable(o))
            {
                try
                {
                    ffdcFile.WriteLine(prefix + "Object type : " + o.GetType() + GetHexStringHashcode(o));

                    // Hashtables and other collections are dumped element by element and then the
                    // method returns, so their own fields are never written. Hashtable entries
                    // arrive as DictionaryEntry values.
                    if (o is Hashtable)
                    {
                        IEnumerator keyValuePairs = ((Hashtable)o).GetEnumerator();
                        while (keyValuePairs.MoveNext())
                        {
                            DumpObject(ffdcFile, keyValuePairs.Current, prefix + "\t");
                        }
                        return;

                    }
                    else if (o is ICollection)
                    {
                        foreach (Object element in (ICollection)o)
                        {
                            DumpObject(ffdcFile, element, prefix + "\t");
                        }
                        return;
                    }

                    // Static fields are included, so shared state is written for every instance
                    // dumped.
                    FieldInfo[] fields = o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                    if (fields.Length > 0)
                    {
                        ffdcFile.WriteLine(prefix + "Fields:");
                    }

                    for (int i = 0; i < fields.Length; i++)
                    {
                        Object obj = fields[i].GetValue(o);

                        // The hash suffix is skipped for fields declared as Object. For other
                        // fields, GetHexStringHashcode drops it for null, numbers, bool, char and
                        // string.
                        ffdcFile.WriteLine(prefix
                                           + fields[i].Name + "(" + fields[i].FieldType + ") = "
                                           + obj
                                           + ((fields[i].FieldType != typeof(Object)) ? GetHexStringHashcode(obj) : String.Empty));

                        // Dump embedded objects
                        if (obj != null && (obj is ICollection ||
                                            obj is IConnectionFactory ||
                                            obj is IConnection ||
                                            obj is IConnectionMetaData ||
                                            obj is IContext ||
                                            obj is ISession ||
                                            obj is IPropertyContext ||
                                            obj is IMessageProducer ||
                                            obj is IMessageConsumer ||
                                            obj is IDestination ||
                                            obj is IQueueBrowser ||
                                            obj is IMessage))
                        {
                            DumpObject(ffdcFile, obj, prefix + "\t");
                        }
                    }

                }
                catch (Exception)
                {
                    // One failed dump writes a single line and stops this object, but the rest of
                    // the report continues.
                    ffdcFile.WriteLine(prefix + "Failed to dump object details");
                }
            }
        }


        /// <summary>
        /// Write XMS First Failure Symptom Record.
        /// </summary>
        /// <param name="source">Source</param>
        /// <param name="probeId">Probe id</param>
        /// <param name="caller">Caller</param>
        /// <param name="args">Array of arguments to dump</param>
        public static void WriteFFST(string source, string probeId, Object caller, params Object[] args)
        {
            // A fresh, never-thrown exception gives the report a type. It has no stack trace, so
            // DumpStackTrace writes the current stack in its place.
            ProcessException(new Exception(), source, probeId, caller, args);
        }

        /// <summary>
        /// Processes a known error not caught by an exception handler.
        /// </summary>
        /// <param name="ex">The exception that we have consumed.</param>
        /// <param name="source">Where the exception has been thrown from.</param>
        /// <param name="probeId">An identifier for the exception, generally
        /// of this form : path.ClassLevel_n where path is the path to the
        /// source file from the top level of our source tree. For example
        /// SOAPBindingModel/Audit/Audit.cs_1.</param>
        /// <remarks>If doFFDC is set to false then
        /// this method will have no affect.</remarks>
        public static void ProcessException(Exception ex, string source, string probeId)
        {
            try
            {

                // The exception is echoed to stderr even when FFDC is turned off.
                Console.Error.WriteLine("Exception  : " + ex);

                // If the doFFDC boolean is false bail out now.
                if (!doFFDC)
                    return;

                // If an exception is thrown after the open, Close is skipped and the file handle
                // stays open until the writer is finalized.
                StreamWriter ffdcFile = OpenFile(ex, probeId, source, null);

                ffdcFile.WriteLine();
                ffdcFile.Write("First Failure Data Capture Symptom Report Completed at ");
                ffdcFile.WriteLine(DateTime.Now.ToString("F"));
                ffdcFile.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("FFDC failed with exception " + e);
            }
        }

        /// <summary>
        /// Processes a known error not caught by an exception handler.
        /// </summary>
        /// <param name="ex">The exception that we have consumed.</param>
        /// <param name="source">Where the exception has been thrown from.</param>
        /// <param name="probeId">An identifier for the exception, generally
        /// of this form : path.ClassLevel_n where path is the path to the
        /// source file from the top level of our source tree. For example
        /// SOAPBindingModel/Audit/Audit.cs_1.</param>
        /// <param name="caller">Object that called this (may be null)</param>
        /// <remarks>If doFFDC is set to false then
        /// this method will have no affect.</remarks>
        public static void ProcessException(Exception ex, string source, string probeId, Object caller)
        {
            try
            {

                Console.Error.WriteLine("Exception  : " + ex);

                // If the doFFDC boolean is false bail out now.
                if (!doFFDC)
                    return;

                StreamWriter ffdcFile = OpenFile(ex, probeId, source, caller);

                //  dump caller
                if (caller != null)
                {
                    ffdcFile.WriteLine();
                    ffdcFile.WriteLine("Dump of caller (this):");
                    ffdcFile.WriteLine();
                    FFDCFilter.DumpObject(ffdcFile, caller, "\t");
                }

                ffdcFile.WriteLine();
                ffdcFile.Write("First Failure Data Capture Symptom Report Completed at ");
                ffdcFile.WriteLine(DateTime.Now.ToString("F"));
                ffdcFile.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("FFDC failed with exception " + e);
            }

        }

        /// <summary>
        /// Processes a known error not caught by an exception handler.
        /// </summary>
        /// <param name="ex">The exception that we have consumed.</param>
        /// <param name="source">Where the exception has been thrown from.</param>
        /// <param name="probeId">An identifier for the exception, generally
        /// of this form : path.ClassLevel_n where path is the path to the
        /// source file from the top level of our source tree. For example
        /// SOAPBindingModel/Audit/Audit.cs_1.</param>
        /// <param name="caller">Object that called this (may be null)</param>
        /// <param name="args">List of arguments to dump</param>
        public static void ProcessException(Exception ex, string source, string probeId, Object caller, params Object[] args)
        {
            try
            {

                Console.Error.WriteLine("Exception  : " + ex);

                // If the doFFDC boolean is false bail out now.
                if (!doFFDC)
                    return;

                StreamWriter ffdcFile = OpenFile(ex, probeId, source, caller);

                //  dump arguments
                ffdcFile.WriteLine();
                ffdcFile.WriteLine("FFDC Arguments:");
                ffdcFile.WriteLine();

                // args is dumped twice: first with ToString and one level of array elements, then
                // as a full object dump after the caller.
                for (int i = 0; i < args.Length; i++)
                {
                    ffdcFile.WriteLine("Arg " + i + " = " + args[i]);

                    if (args[i] is Array)
                    {
                        Array array = (Array)args[i];

                        for (int j = 0; j < array.Length; j++)
                        {
                            ffdcFile.WriteLine("\t" + j + ": " + array.GetValue(j));
                        }
                    }
                }

                //  dump caller
                if (caller != null)
                {
                    ffdcFile.WriteLine();
                    ffdcFile.WriteLine("Dump of caller (this):");
                    ffdcFile.WriteLine();
                    FFDCFilter.DumpObject(ffdcFile, caller, "\t");
                }

                //  dump arguments
                ffdcFile.WriteLine();
                ffdcFile.WriteLine("Dump of args:");
                ffdcFile.WriteLine();

                for (int i = 0; i < args.Length; i++)
                {
                    ffdcFile.WriteLine("Argument " + i + " : " + args[i]);
                    // A null argument is skipped by DumpObject, so the report continues.
                    FFDCFilter.DumpObject(ffdcFile, args[i], "\t");
                }

                ffdcFile.WriteLine();
                ffdcFile.Write("First Failure Data Capture Symptom Report Completed at ");
                ffdcFile.WriteLine(DateTime.Now.ToString("F"));
                ffdcFile.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("FFDC failed with exception " + e);
            }

        }

        /// <summary>
        /// Print header information
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="probeId">Probe id</param>
        /// <param name="source">Source</param>
        /// <param name="caller">Caller</param>
        /// <param name="ffdcFile">The FFDC file to write to.</param>
        private static void PrintHeaderInfo(Exception ex, string probeId, string source, Object caller, StreamWriter ffdcFile)
        {
            if (ffdcFile != null)
            {
                try
                {
                    Assembly currentExecutable = Assembly.GetExecutingAssembly();
                    object[] innerExceptionArray = currentExecutable.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                    string versionNumber = currentExecutable.GetName().Version.ToString();
                    object[] cmvcLevelArray = currentExecutable.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    // The informational version is reported as "XMS Version" and the assembly
                    // description as "CMVC Level"; "Unknown" is used when the attribute is
                    // missing.
                    string fileVersion = (innerExceptionArray != null && innerExceptionArray.Length > 0) ? ((AssemblyInformationalVersionAttribute)innerExceptionArray[0]).InformationalVersion : "Unknown";
                    string cmvcLevel = (cmvcLevelArray != null && cmvcLevelArray.Length > 0) ? ((System.Reflection.AssemblyDescriptionAttribute)cmvcLevelArray[0]).Description : "Unknown";

                    ffdcFile.WriteLine("-------------------------------------------------------------------------------");
                    ffdcFile.WriteLine("  First Failure Data Capture Symptom Report\n");
                    ffdcFile.WriteLine("  Product Name    :- Message Service Client for .NET");
                    ffdcFile.WriteLine("  Vendor          :- IBM");
                    ffdcFile.WriteLine("  Date/Time       :- " + DateTime.Now.ToString("F"));
                    ffdcFile.WriteLine("  Machine Name    :- " + Environment.MachineName);
                    ffdcFile.WriteLine("  OS Version      :- " + Environment.OSVersion);
                    // Working set is in bytes, so integer division gives whole kilobytes:
                    // 10,500,000 bytes prints as 10253 KB.
                    ffdcFile.WriteLine("  Working Set     :- " + Environment.WorkingSet / 1024 + " KB");
                    ffdcFile.WriteLine("  .NET Version    :- " + Environment.Version);
                    ffdcFile.WriteLine("  XMS Version     :- " + fileVersion);
                    ffdcFile.WriteLine("  DLL Version     :- " + versionNumber);
                    ffdcFile.WriteLine("  CMVC Level      :- " + cmvcLevel);
                    ffdcFile.WriteLine("  User Name       :- " + Environment.UserName);
                    ffdcFile.WriteLine("  User Domain     :- " + Environment.UserDomainName);
                    ffdcFile.WriteLine("  Process Id      :- " + Process.GetCurrentProcess().Id);
                    ffdcFile.WriteLine("  Thread Id       :- " + Thread.CurrentThread.ManagedThreadId);
                    ffdcFile.WriteLine("  Command Line    :- " + Environment.CommandLine);
                    ffdcFile.WriteLine("  Current Dir     :- " + Environment.CurrentDirectory);
                    ffdcFile.WriteLine("  Culture         :- " + CultureInfo.CurrentUICulture);
                    ffdcFile.WriteLine("  ProbeId         :- " + probeId);
                    // ex must not be null; if it is, the catch below writes one line and the rest
                    // of the header is lost.
                    ffdcFile.WriteLine("  Exception       :- " + ex.GetType().FullName);

                    if (source != null)
                    {
                        ffdcFile.WriteLine("  Source          :- " + source);
                    }

                    if (caller != null)
                    {
                        Assembly a = caller.GetType().Assembly;

                        ffdcFile.WriteLine("  Caller          :- " + caller);
                        ffdcFile.WriteLine("  Assembly        :- " + a);
                        // Both lines describe the assembly that defines the caller's type, not
                        // this assembly.
                        ffdcFile.WriteLine("  Loaded From     :- " +
                                           ((a.GlobalAssemblyCache) ? "Global Assembly Cache" : "File System"));
                        ffdcFile.WriteLine("  Location        :- " + a.Location);
                    }

                    ffdcFile.WriteLine("  Thread State    :- " + Thread.CurrentThread.ThreadState);
                    ffdcFile.WriteLine("  Thread Priority :- " + Thread.CurrentThread.Priority);
                    ffdcFile.WriteLine("  ApartmentState  :- " + Thread.CurrentThread.GetApartmentState());
                    ffdcFile.WriteLine("  IsThreadPoolThr :- " + Thread.CurrentThread.IsThreadPoolThread);
                    ffdcFile.WriteLine("  IsBackgroundThr :- " + Thread.CurrentThread.IsBackground);
                    ffdcFile.WriteLine("-------------------------------------------------------------------------------");

                }
                catch
                {
                    // One failed field loses the rest of the header, but the remaining sections
                    // still run.
                    ffdcFile.WriteLine("Printing of header information or part of it failed.");
                }
            }
        }

        /// <summary>
        /// Dump stack trace.
        /// </summary>
        /// <param name="ffdcFile">The FFDC file to write to.</param>
        /// <param name="ex">The exception whose stack trace we are dumping.</param>
        private static void DumpStackTrace(StreamWriter ffdcFile, Exception ex)
        {
            if (ffdcFile != null)
            {
                try
                {
                    ffdcFile.WriteLine();
                    ffdcFile.WriteLine("Stack trace:");
                    ffdcFile.WriteLine();
                    ffdcFile.WriteLine(ex);

                    // An exception that was never thrown has no StackTrace, so the current stack
                    // is written to show where the report was requested.
                    if (ex.StackTrace == null)
                    {
                        ffdcFile.WriteLine("...No stack trace data in exception - outputting current stack trace...");
                        ffdcFile.WriteLine(Environment.StackTrace);
                    }

                }
                catch
                {
                    ffdcFile.WriteLine("Dump of stack trace failed.");
                }
            }
        }

        /// <summary>
        /// Dump load assemblies.
        /// </summary>
        /// <param name="ffdcFile">The FFDC file to write to.</param>
        private static void DumpAssemblyInfo(StreamWriter ffdcFile)
        {
            if (ffdcFile != null)
            {
                try
                {
                    // All assemblies are fetched once and walked twice, so the GAC list and the
                    // file-system list are split from one snapshot.
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

                    ffdcFile.WriteLine();
                    ffdcFile.WriteLine("Assemblies loaded from Global Assembly Cache:");
                    ffdcFile.WriteLine();

                    //  log assemblies loaded from GAC
                    if (assemblies != null && assemblies.Length > 0)
                    {
                        foreach (Assembly assembly in assemblies)
                        {
                            if (assembly.GlobalAssemblyCache)
                            {
                                ffdcFile.WriteLine(assembly);
                            }
                        }
                    }
                    else
                    {
                        ffdcFile.WriteLine("None");
                    }

                    ffdcFile.WriteLine();
                    ffdcFile.WriteLine("Assemblies loaded from File System:");
                    ffdcFile.WriteLine();

                    //  log assemblies loaded from file system
                    if (assemblies != null && assemblies.Length > 0)
                    {
                        foreach (Assembly assembly in assemblies)
                        {
                            if (!assembly.GlobalAssemblyCache)
                            {
                                ffdcFile.WriteLine(assembly);
                            }
                        }
                    }
                    else
                    {
                        ffdcFile.WriteLine("None");
                    }
                }
                catch
                {
                    ffdcFile.WriteLine("Dump of assembly information failed.");
                }
            }
        }

        /// <summary>
        /// Dump threads
        /// </summary>
        /// <param name="ffdcFile">The FFDC file to write to.</param>
        private static void DumpThreads(StreamWriter ffdcFile)
        {
            if (ffdcFile != null)
            {
                try
                {
                    ffdcFile.WriteLine();
                    ffdcFile.WriteLine("Thread dump:");
                    ffdcFile.WriteLine();

                    IEnumerator threads = Process.GetCurrentProcess().Threads.GetEnumerator();

                    while (threads.MoveNext())
                    {
                        ProcessThread thread = (ProcessThread)threads.Current;

                        // Fixed-width padding keeps the columns lined up when ids, states and
                        // priorities fit their widths. Longer values push later columns along.
                        ffdcFile.Write("Thread id: " + thread.Id.ToString().PadRight(6, ' ') +
                                       "State = " + thread.ThreadState.ToString().PadRight(8, ' ') +
                                       "Priority = " + thread.CurrentPriority.ToString().PadRight(3, ' '));

                        ffdcFile.Write("Total Processor Time = " +
                                       thread.TotalProcessorTime.ToString() +
                                       " User = " + thread.UserProcessorTime.ToString() +
                                       " System = " + thread.PrivilegedProcessorTime.ToString());

                        // WaitReason is read only for waiting threads. Reading it in any other
                        // state throws and would end the thread dump.
                        if (thread.ThreadState == System.Diagnostics.ThreadState.Wait)
                        {
                            ffdcFile.WriteLine(". Wait reason = " + thread.WaitReason);
                        }
                        else
                        {
                            ffdcFile.WriteLine();
                        }
                    }
                }
                catch
                {
                    ffdcFile.WriteLine("Dump of threads failed.");
                }
            }
        }

        /// <summary>
        /// Dump environment variables
        /// </summary>
        /// <param name="ffdcFile">The FFDC file to write to.</param>
        private static void DumpEnvironmentVars(StreamWriter ffdcFile)
        {
            if (ffdcFile != null)
            {
                try
                {
                    ffdcFile.WriteLine();
                    ffdcFile.WriteLine("Process Environment Variables:");
                    ffdcFile.WriteLine();

                    IEnumerator environmentVariablePairs = Environment.GetEnvironmentVariables().GetEnumerator();

                    while (environmentVariablePairs.MoveNext())
                    {
                        DictionaryEntry environmentVariablePair = (DictionaryEntry)environmentVariablePairs.Current;

                        // Only the names of environment variables are written; their values are
                        // left out of the report.
                        ffdcFile.WriteLine("        " + environmentVariablePair.Key);
                    }
                }
                catch
                {
                    ffdcFile.WriteLine("Dump of environment variables failed.");
                }
            }
        }

        ///<summary>
        ///Checks whether Object has already been dumped during this ffdc
        ///</summary>
        ///<param name="o">The object to be checked against hashcodes already dumped </param>
        private static bool CheckHashcodesTable(object o)
        {
            // Only the hash code is stored, not the object, so dumped objects stay collectable.
            // Equal hash codes count as already dumped.
            int hashcode = o.GetHashCode();
            if (FFDCFilter.hashcodesForDumpedObjects.ContainsKey(hashcode))
            {
                return false;
            }
            else
            {
                FFDCFilter.hashcodesForDumpedObjects.Add(hashcode,1);
                return true;
            }
        }

        ///<summary>
        ///Returns a hex string representing the hashcode of an Object unless the Object 
        /// is a bool,char an integral type or null, in which case empty string is returned
        ///Example format for a hashcode: " #00425617" (hashcode is 32-bit format)
        ///</summary>
        ///<param name="o">The object to be checked whether null or derived from systemValueTypes such as bool, char etc </param>

        private static string GetHexStringHashcode(object o)
        {
            //Check whether null or of type bool,char or integralType
            if (o == null ||
                    o is bool ||
                    o is char ||
                    o is byte ||
                    o is sbyte ||
                    o is Int16 ||
                    o is int ||
                    o is long ||
                    o is UInt16 ||
                    o is uint ||
                    o is ulong ||
                    o is float ||
                    o is double ||
                    o is string ||
                    o is decimal)
            {
                return String.Empty;
            }
            else
            {
                // X8 pads to eight hex digits, so hash code 4347415 prints as " #00425617".
                return " #" + o.GetHashCode().ToString("X8");
            }
        }
    }
}
