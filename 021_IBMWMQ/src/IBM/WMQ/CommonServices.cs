using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Text;

namespace IBM.WMQ
{
    /// <summary>
    /// Services shared by the tools, the MQ classes and XMS: messages by id with their inserts
    /// (texts in CommonServices.resx), the copyright line, trace, problem records, property
    /// lookup and code page conversion.
    /// </summary>
    public class CommonServices
    {
        // Message texts (CommonServices.resx, embedded under the SDK's default name from its path),
        // keyed "AMQ" + the low 16 bits of the message id in hex.
        private static readonly ResourceManager messages = new ResourceManager("amqmdnetstd.src.IBM.WMQ.CommonServices", typeof(CommonServices).Assembly);
        private static readonly object traceLock = new object();
        private static CommonServices instance;

        /// <summary>The services class to load (001 sets its subclass); made on first use of Instance.</summary>
        public static Type CommonServicesClass { get; set; }

        /// <summary>The services object of the process, of CommonServicesClass when that is set.</summary>
        public static CommonServices Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = CommonServicesClass != null ? (CommonServices)Activator.CreateInstance(CommonServicesClass) : new CommonServices();
                }
                return instance;
            }
        }

        // Inserts of the next message.
        public static string CommentInsert1 { get; set; }
        public static string CommentInsert2 { get; set; }
        public static string CommentInsert3 { get; set; }
        public static uint ArithInsert1 { get; set; }
        public static uint ArithInsert2 { get; set; }

        /// <summary>Clears the inserts before a new message is built.</summary>
        public static void SetValidInserts()
        {
            CommentInsert1 = null;
            CommentInsert2 = null;
            CommentInsert3 = null;
            ArithInsert1 = 0;
            ArithInsert2 = 0;
        }

        /// <summary>The text of a message id with the queue manager name and the inserts filled in.</summary>
        public static string GetMessage(string qmgrName, uint messageId)
        {
            string key = "AMQ" + (messageId & 0xFFFF).ToString("X4");
            string text = messages.GetString(key) ?? "Message {6} ({1} {2} {3} {4} {5})";
            return string.Format(text, qmgrName, CommentInsert1, CommentInsert2, CommentInsert3, ArithInsert1, ArithInsert2, key);
        }

        /// <summary>
        /// Shows a message. Display flags: 0x20 writes it to the console, 0x10 to the error log
        /// (ErrorLogPath), 0x02 adds a blank line; with the high bits 0xF0000000 set the
        /// "AMQnnnnX:" prefix is left out.
        /// </summary>
        public static void DisplayMessage(string qmgrName, uint messageId, uint displayFlags)
        {
            string text = GetMessage(qmgrName, messageId);
            if ((displayFlags & 0xF0000000u) == 0)
            {
                // Severity letter from the top bits of the id: 0 and 1 information, 2 warning, 4 and up error.
                uint severity = messageId >> 28;
                text = "AMQ" + (messageId & 0xFFFF).ToString("X4") + (severity < 2 ? "I" : severity < 4 ? "W" : "E") + ": " + text;
            }
            if ((displayFlags & 0x20u) != 0 || (displayFlags & 0x02u) != 0)
            {
                Console.WriteLine(text);
                if ((displayFlags & 0x02u) != 0)
                {
                    Console.WriteLine();
                }
            }
            if ((displayFlags & 0x10u) != 0)
            {
                WriteLine(ErrorLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ProcessLabel() + " " + text);
            }
            TraceText("Message " + messageId.ToString("X8") + ": " + text);
        }

        /// <summary>Shows the product and copyright line.</summary>
        public static void DisplayCopyright()
        {
            Console.WriteLine(messages.GetString("COPYRIGHT"));
        }

        /// <summary>Error log of all tools: AMQERR01.LOG in the mqdotnet folder of the temporary directory.</summary>
        public static string ErrorLogPath
        {
            get { return Path.Combine(Path.GetTempPath(), "mqdotnet", "AMQERR01.LOG"); }
        }

        // ---------------------------------------------------------------- trace
        // Trace is on when the environment variable MQDOTNET_TRACE names a file; lines are added to it.

        private static string TraceFile
        {
            get { return Environment.GetEnvironmentVariable("MQDOTNET_TRACE"); }
        }

        public static bool TraceIsOn
        {
            get { return !string.IsNullOrEmpty(TraceFile); }
        }

        private static void Trace(string text)
        {
            if (TraceIsOn)
            {
                WriteLine(TraceFile, DateTime.Now.ToString("HH:mm:ss.fff") + " " + ProcessLabel() + " " + text);
            }
        }

        public static void TraceEntry(uint component, uint method)
        {
            Trace("{ " + component + "." + method);
        }

        public static void TraceExit(uint component, uint method, int returnCode)
        {
            Trace("} " + component + "." + method + " rc=" + returnCode);
        }

        public static void TraceText(uint component, uint method, string text)
        {
            Trace("  " + component + "." + method + " " + text);
        }

        public static void TraceText(string text)
        {
            Trace("  " + text);
        }

        public static void TraceDetail(uint component, uint method, ushort level, string text)
        {
            Trace("  " + component + "." + method + " [" + level + "] " + text);
        }

        public static void TraceDetail(ushort level, string text)
        {
            Trace("  [" + level + "] " + text);
        }

        // ---------------------------------------------------------------- problem records

        /// <summary>Writes a problem record with the comment inserts to an .FDC file beside the error log.</summary>
        public static void FFST(string objectId, string sccsid, uint component, uint method, uint probeId, uint tag, ushort alertNumber)
        {
            WriteProblemRecord(objectId, sccsid, null, component, method.ToString(), probeId, tag);
        }

        public static void FFST(string objectId, string sccsid, string lineNumber, uint component, string method, uint probeType, uint messageId, ushort alertNumber)
        {
            WriteProblemRecord(objectId, sccsid, lineNumber, component, method, probeType, messageId);
        }

        private static void WriteProblemRecord(string objectId, string sccsid, string lineNumber, uint component, string method, uint probe, uint tag)
        {
            StringBuilder record = new StringBuilder();
            record.AppendLine("Problem record " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ProcessLabel());
            record.AppendLine("Object: " + objectId + "  Source: " + sccsid + "  Line: " + lineNumber);
            record.AppendLine("Component: " + component + "  Method: " + method + "  Probe: " + probe + "  Tag: " + tag.ToString("X8"));
            record.AppendLine("Comment1: " + CommentInsert1);
            record.AppendLine("Comment2: " + CommentInsert2);
            record.AppendLine("Comment3: " + CommentInsert3);
            record.AppendLine(Environment.StackTrace);
            string file = Path.Combine(Path.GetDirectoryName(ErrorLogPath), "AMQ" + Process.GetCurrentProcess().Id + ".FDC");
            WriteLine(file, record.ToString());
            Trace("FFST written to " + file);
        }

        // ---------------------------------------------------------------- properties and conversion

        /// <summary>
        /// A setting by name: the appSettings entry of the program's config file, else (when
        /// checkEnvironment) the environment variable of that name; null when neither is set.
        /// </summary>
        public static string GetPropertyValue(string propertyName, bool checkEnvironment)
        {
            string value = ConfigurationManager.AppSettings[propertyName];
            if (value == null && checkEnvironment)
            {
                value = Environment.GetEnvironmentVariable(propertyName);
            }
            return value;
        }

        /// <summary>
        /// Converts text data from one CCSID to another. Returns 0 when done, else an MQ reason;
        /// conversionStatus is 0 when all characters converted.
        /// </summary>
        public static uint ConvertString(string source, int fromCcsid, int toCcsid, byte[] data, int dataLength,
                                         ref byte[] returnData, ref int returnDataLength, int options, ref uint conversionStatus)
        {
            try
            {
                string text = EncodingOf(fromCcsid).GetString(data, 0, dataLength);
                returnData = EncodingOf(toCcsid).GetBytes(text);
                returnDataLength = returnData.Length;
                conversionStatus = 0;
                Trace(source + ": converted " + dataLength + " bytes from " + fromCcsid + " to " + toCcsid);
                return 0;
            }
            catch (Exception e)
            {
                Trace(source + ": " + e.Message);
                conversionStatus = 1;
                return (uint)MQC.MQRC_NOT_CONVERTED;
            }
        }

        private static Encoding EncodingOf(int ccsid)
        {
            switch (ccsid)
            {
                case 1208: return Encoding.UTF8;
                case 1200: return Encoding.BigEndianUnicode;
                case 819: return Encoding.GetEncoding(28591);
                default: return Encoding.GetEncoding(ccsid);
            }
        }

        // ---------------------------------------------------------------- helpers

        private static string ProcessLabel()
        {
            return Process.GetCurrentProcess().Id + "." + System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        private static void WriteLine(string file, string line)
        {
            lock (traceLock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                    File.AppendAllText(file, line + Environment.NewLine);
                }
                catch (Exception)
                {
                    // A log or trace that can't be written must not stop the program.
                }
            }
        }
    }
}
