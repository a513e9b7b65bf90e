#pragma warning disable CS1591, CS0168

using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using IBM.WMQ;

namespace IBM.XMS.Util
{
    public class XMSTraceAdapter 
    {
#region Static data members

        private static volatile String traceSpec_;
        private static volatile String traceFilePath_;
        private static volatile String traceFileSize_;
        private static volatile String traceFileNumber_;
        private static volatile String traceFormat_;
        private static volatile String traceFileBaseName_;
        private static volatile String ffdcFileBaseName_;
        private static volatile String ffdcDirectory_;

#endregion Static data members

        public static void LoadTraceSpecifications() 
        {
			Tr.LoadTraceConfig();
        }

        public static void RegisterExternalTraceHeader(IExternalTraceHeader iext)
        {
            XMSTraceListener.ExternalTraceHeader = iext;
        }

#region Getters/Setters on Trace properties

        public static String TraceSpecification 
        {
            get { return traceSpec_; }
            set { traceSpec_ = value; }
        }

        public static String TraceFilePath 
        {
            get { return traceFilePath_;  }
            set { traceFilePath_  = value; }
        }

        public static String TraceFileSize
        {
            get { return traceFileSize_; }
            set { traceFileSize_ = value; }
        }

        public static String TraceFileNumber
        {
            get { return traceFileNumber_; }
            set { traceFileNumber_ = value; }
        }

        public static String TraceFormat
        {
            get { return traceFormat_; }
            set { traceFormat_ = value; }
        }

        public static String TraceFileBaseName
        {
            get { return traceFileBaseName_;  }
            // Only the first non-null value sticks; later assignments are ignored while a name is
            // set.
            set { 
                    //If not null, return without doing updating
                    if (null == traceFileBaseName_)
                        traceFileBaseName_ = value; 
                    //else, they have been specified before, returning without assignment
                }
        }

#endregion Getters/Setters on Trace properties

#region Getters/Setters on FFDC properties

        public static String FFDCFileBaseName
        {
            get { return ffdcFileBaseName_; }
            set { ffdcFileBaseName_ = value; }
        }

        public static String FFDCDirectory
        {
            get { return ffdcDirectory_;  }
            set { ffdcDirectory_ = value; }
        }

#endregion Getters/Setters on FFDC properties
    }

    internal class XMSTraceListener : TraceListener
    {
#region Private data members

        // Members
        private StreamWriter traceWriter_ = null;

        private volatile String spec_;
        private volatile bool isAdvancedFormat_;
        private volatile string fullFilePath_;
        private volatile int fileSizeK_ = 20480;
        private volatile int numFiles_ = 2;

        // These members are incremented, so no volatility allowed
        private int logicalNumberOfFiles = 0;

        private bool fullFilePathChanged_ = false;

        private static System.Collections.ArrayList externalTraceHeaders_ = new System.Collections.ArrayList();

        // Keeping track of stack of files, defined to assist the circular files
        private string fileNaming_ = "" ;
        private int filesInCurrentUse_ = 1;
        private System.Collections.ArrayList fileNames_ = new System.Collections.ArrayList();

        // Stays true until a message has been written, so a fresh file is never cut.
        private bool fileEmpty_ = true;

        // We want to rename the file spanning multiple trace calls within one second to have an appended seq # to it
        private int fileDuplicateSeqNum_ = 1;
        private string fileLastFileBaseName_ = "";

#endregion Private data members

        internal XMSTraceListener(String spec, int maxFileSizeK, int maxNumberOfFiles, bool isAdvancedFormat, String fullFilePath)
        {
            // Intiaize the desired properties 
            Specification = spec;
            MaxFileSize = maxFileSizeK; 
            MaxNumberOfFiles = maxNumberOfFiles; 
            IsAdvancedFormat = isAdvancedFormat; 
            FullFilePath = fullFilePath; 
            fileNames_.Add(fullFilePath);

            // The base name without .log is the stem that time-stamped backup names grow from.
            if (fullFilePath.EndsWith(".log"))
                fileNaming_ = fullFilePath.Substring(0, fullFilePath.Length - 4);
            else
                fileNaming_ = fullFilePath;

            // Open a new trace file. This way we will print the header information every time a trace file is cut.
            // Note that, we would like to open it even on disk, and memstream as a backup, if opening on disk fails
            traceWriter_ = OpenNewTraceFile(fullFilePath);
            if (FullFilePathChanged)
            {
                fileNames_[0] = FullFilePath;
                fileNaming_ = FullFilePath.EndsWith(".log") ? FullFilePath.Substring(0, FullFilePath.Length - 4) : FullFilePath;
            }

            // Keep track of external handlers that want records printed.
            PrintExternalTraceHeaders(traceWriter_);

            // Add a trace header to the freshly created file
            AddTraceFileHeader(traceWriter_);

            // Add a header column information similar to the SimpleTextFormatter class
            PrintTraceColumnInfo(traceWriter_);
        }

#region Properties
        internal String Specification
        { 
                get { return spec_; } 
                set { spec_ = value; }
        }

        internal int MaxFileSize 
        {
                get { return fileSizeK_; }
                set { fileSizeK_ = value; }
        }

        internal int MaxNumberOfFiles 
        {
                get { return numFiles_; }
                set { numFiles_ = value; }
        }

        internal bool IsAdvancedFormat 
        { 
                get { return isAdvancedFormat_; } 
                set { isAdvancedFormat_ = value; }
        }

        internal String FullFilePath 
        {
                get { return fullFilePath_; }
                set { fullFilePath_ = value; }
        }

        internal bool FullFilePathChanged 
        { 
                get { return fullFilePathChanged_; } 
                set { fullFilePathChanged_ = value; } 
        }

        private int LogicalNumberOfFiles 
        {
                get { return logicalNumberOfFiles; }
        }

        public StreamWriter TraceOutStream 
        { 
                get { return this.traceWriter_; } 
        }

        public static IExternalTraceHeader ExternalTraceHeader 
        {
	            // Write-only: each set adds another header printer and nothing ever removes one.
	            set { externalTraceHeaders_.Add(value); }
        }
#endregion
        #region Members

        public override void Write(String message) 
        {
            if (null == traceWriter_)
                return;

            try
            {
                // We need to remove the oldest file if incrementing the count by 1, and we are above the limit
                int numToRemove = numFiles_;
                // The limit is in kilobytes; the default 20480 gives 20,971,520 bytes.
                long max = fileSizeK_ * 1024;
                // A cut happens only when this message would push the file to the size limit and
                // the file already holds something, so a message larger than the limit still lands
                // in a fresh file.
                bool cutFile = (((message.Length + traceWriter_.BaseStream.Position) >= max) && !fileEmpty_);

                // With two files allowed, two in use and a cut pending, 2 - 2 + 1 = 1 old file is
                // removed, making room for the one the cut will add.
                int numFilesToRemove = Math.Min(fileNames_.Count - 1, Math.Max(0, filesInCurrentUse_ - numToRemove + ((cutFile) ? 1 : 0)));
                if (numFilesToRemove > 0)
                {
                    for(int index = 0; index < numFilesToRemove; index++)
                    {
                        try
                        {
                            // Index 0 is always the live file, so deletion starts at 1, the oldest
                            // renamed backup.
                            File.Delete((String)(this.fileNames_[index + 1]));
                        }
                        catch (Exception ex1)
                        {
                        }
                    }
                    fileNames_.RemoveRange(1, numFilesToRemove);
                    filesInCurrentUse_ = filesInCurrentUse_ - numFilesToRemove;
                }

                // Next, if we cut the file, then move to a new file. 
                // We ALWAYS do this at the begining of a line.
                if (cutFile)
                {
                    // Generate a time stamp off of the new file first to begin with
                    System.DateTime time = System.DateTime.Now;

                    // Build up the new file name in a temp variable to start with.
                    System.Text.StringBuilder newFileNamingBuilder = new StringBuilder();
                    newFileNamingBuilder.Append(fileNaming_);
                    newFileNamingBuilder.Append("_");
                    newFileNamingBuilder.AppendFormat("{0:0000}.{1:00}.{2:00}_{3:00}.{4:00}.{5:00}", time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
                    String newFileName = null; 

                    // If the time stamp matches the last file name, append a sequence number to keep the names apart.
                    if (newFileNamingBuilder.ToString().Equals(fileLastFileBaseName_))
                    {
                        newFileNamingBuilder.Append("_");
                        newFileNamingBuilder.Append(fileDuplicateSeqNum_.ToString());
                        fileDuplicateSeqNum_ += 1;
                        newFileName = newFileNamingBuilder.ToString();
                    }
                    else
                    {
                        newFileName = newFileNamingBuilder.ToString();
                        fileLastFileBaseName_ = newFileName;
                        fileDuplicateSeqNum_ = 1;
                    }

                    // Make sure the renamed file ends with .log
                    if (false == newFileName.EndsWith(".log"))
                        newFileName = newFileName + ".log";

                    // Close up the old stream writer
                    String nameOfFileToBackup = (String)(this.fileNames_[0]);
                    // The writer has to be closed before the file can be moved.
                    this.traceWriter_.BaseStream.Flush();
                    this.traceWriter_.Close();

                    // Rename the old file. Delete it first if it exists
                    if (true == File.Exists(newFileName))
                    {
                        File.Delete(newFileName);
                    }
                    // The live file is renamed to the time-stamped name and the original name is
                    // then reopened, so the current trace always stays under the same path.
                    File.Move(nameOfFileToBackup, newFileName);

                    // Open up a new file
                    traceWriter_ = OpenNewTraceFile(nameOfFileToBackup);

                    // Dump headers, format and other relevant information
                    PrintExternalTraceHeaders(traceWriter_);
                    AddTraceFileHeader(traceWriter_);
                    PrintTraceColumnInfo(traceWriter_);

                    // Book keeping
                    filesInCurrentUse_ += 1;
                    fileNames_.Add(newFileName);

                    // Not empty anymore.
                    fileEmpty_ = false;
                }

                // Write the the desired message only after a new file has been (re-)opened, if at all.
                traceWriter_.Write(message);
                // Book keeping
                fileEmpty_ = false;
            }
            catch (Exception ex) 
            {
                // If there is a trace writer that has now become invalid, then we for sure will want back up it to null, 
                // and then continue letting the application do its thing.
                traceWriter_ = null;
            }
        }

        public override void WriteLine(String message)
        {
            Write(message + Environment.NewLine);
        }
        #endregion

        private StreamWriter OpenNewTraceFileOnDisk(String fullPathName)
        {
            // FileMode.Create truncates an existing file, so each open starts empty.
            StreamWriter ret = new StreamWriter(new FileStream(fullPathName, FileMode.Create));
            ret.AutoFlush = true;
            // Counts every file opened, including in-memory ones, and shows up as Logical File# in
            // each header.
            logicalNumberOfFiles++;
            FullFilePath = fullPathName;
            return ret;
        }

        private StreamWriter OpenNewTraceFileInMemory()
        {
            // Nothing written here ever reaches disk; it only keeps trace calls working when no
            // file can be opened.
            StreamWriter ret = new StreamWriter(new MemoryStream());
            logicalNumberOfFiles++;
            return ret;
        }

        private StreamWriter OpenNewTraceFileInDesktopDir(String processNameOnly)
        {
            // Get the desktop directory
            String desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (null == desktopDir || desktopDir.Equals(""))
            {
                return OpenNewTraceFileInMemory();
            }
            else
            {
                // attempt write to files in the one specified directory
                try
                {
                    return OpenNewTraceFileOnDisk(desktopDir + "/" + processNameOnly);
                }
                catch (Exception ex)
                {
                    return OpenNewTraceFileInMemory();
                }
            }
        }

        private StreamWriter OpenNewTraceFileInCwd(String processNameOnly)
        {
            // Get the current directory
            String directory = Environment.CurrentDirectory;
            if (null == directory || directory.Equals(""))
            {
                return OpenNewTraceFileInDesktopDir(processNameOnly);
            }
            else
            {
                // attempt write to files in the one specified directory
                try
                {
                    return OpenNewTraceFileOnDisk(directory + "\\" + processNameOnly);
                }
                catch (Exception ex)
                {
                    return OpenNewTraceFileInDesktopDir(processNameOnly);
                }
            }
        }

        private StreamWriter OpenNewTraceFile(string name)
        {
            try
            {
                return OpenNewTraceFileOnDisk(name);
            }
            catch (Exception ex)
            {
                // We could not open a trace file in the path specifed by the customer
                FullFilePathChanged = true;

                // Now find the file name from the full path name
                string processNameOnly = null;
                if (null != name && !name.Equals(""))
                {
                    int index = name.LastIndexOfAny(new char[] { '/', '\\' });
                    // The slice keeps the leading separator because index points at it; a name without
                    // a separator, or one where a separator comes first, leaves processNameOnly null.
                    processNameOnly = (index > 0) ? name.Substring(index) : processNameOnly;
                }
                else
                {
                    // Generate a new file to start with
                    processNameOnly = "xms_trace_" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + ".log";
                }

                // The fallback order is the current directory, then the desktop, and last an
                // in-memory stream, so a writer is always returned.
                return OpenNewTraceFileInCwd(processNameOnly);
            }
        }

        private void AddTraceFileHeader(StreamWriter sw)
        {
            // Determine the current version / build / cmvc level
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            object[] versionCMVCCustomAttribute = currentAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            String dlVersion = currentAssembly.GetName().Version.ToString();
            object[] cmvcCustomAttribute = currentAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            String versionCMVC = (null == versionCMVCCustomAttribute) || (versionCMVCCustomAttribute.Length == 0) ? "Unknown" : ((AssemblyInformationalVersionAttribute)(versionCMVCCustomAttribute[0])).InformationalVersion;
            String cmvc = (null == cmvcCustomAttribute) || (cmvcCustomAttribute.Length == 0) ? "Unknown" : ((AssemblyDescriptionAttribute)(cmvcCustomAttribute[0])).Description;

            // Take the directory part of the full file path string
            string fullFilePathCopy = FullFilePath;
            // Only the "\\" separator is searched; a path with no backslash after its first
            // character is shown whole as Trace Path.
            int index = fullFilePathCopy.LastIndexOf("\\");
            string tracePath = (index > 0) ? fullFilePathCopy.Substring(0, index) : fullFilePathCopy;
            
            // Produce all the relevant information in the log file.
            sw.WriteLine("************* Start Display Current Environment *************");
            sw.WriteLine("  Product Name  :- Message Service Client for .NET");
            sw.WriteLine("  Vendor        :- IBM");
            sw.WriteLine("  Date/Time     :- " + System.DateTime.Now.ToString("F"));
            sw.WriteLine("  Machine Name  :- " + Environment.MachineName);
            sw.WriteLine("  OS Version    :- " + Environment.OSVersion);
            sw.WriteLine("  Working Set   :- " + (int)(Environment.WorkingSet / (1024)) + " KB");
            sw.WriteLine("  .NET Version  :- " + Environment.Version.ToString());
            sw.WriteLine("  XMS Version   :- " + versionCMVC);
            sw.WriteLine("  DLL Version   :- " + dlVersion);
            sw.WriteLine("  CMVC Level    :- " + cmvc);
            sw.WriteLine("  User Name     :- " + Environment.UserName);
            sw.WriteLine("  User Domain   :- " + Environment.UserDomainName);
            sw.WriteLine("  Process Id    :- " + System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            sw.WriteLine("  Command Line  :- " + Environment.CommandLine);
            sw.WriteLine("  Current Dir   :- " + Environment.CurrentDirectory);
            sw.WriteLine("  Culture       :- " + CultureInfo.CurrentUICulture);
            sw.WriteLine("  Trace Path    :- " + tracePath);
            // Flags a header written after the fallback moved the trace away from the requested
            // path.
            if (FullFilePathChanged)
            {
                sw.WriteLine("  (Changed)     :- Reason: Was unable to create a file in user specified path");
            }
            sw.WriteLine("  Specification :- " + Specification);
            sw.WriteLine("  Format        :- " + ((IsAdvancedFormat) ? "Advanced" : "Basic"));
            sw.WriteLine("  Num. Of Files :- " + MaxNumberOfFiles);
            sw.WriteLine("  Max File Size :- " + MaxFileSize + " KB");
            sw.WriteLine("  Logical File# :- " + LogicalNumberOfFiles);
            sw.WriteLine("*************  End Display Current Environment  *************\n");
         }

        public static void PrintExternalTraceHeaders(StreamWriter sw)
        {
            // Registered external headers come first in every new file, ahead of the environment
            // block.
            for (int i = 0; i < externalTraceHeaders_.Count; i++) 
            {
                IExternalTraceHeader extHeader = (IExternalTraceHeader)externalTraceHeaders_[i];
                extHeader.PrintHeader(sw);
            }
        }

        public void PrintTraceColumnInfo(StreamWriter sw)
        {
            // The column banner is printed only for the basic format.
            if (false == IsAdvancedFormat)
            {
                sw.WriteLine("TimeStamp        PID.TID    Class                                     Data");
                sw.WriteLine(new String('=', 100));
                sw.WriteLine();
            }
        }
    }
}
