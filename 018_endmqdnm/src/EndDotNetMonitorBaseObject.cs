using System;

using IBM.WMQ;

namespace endmqdnm
{
    /// <summary>
    /// Abstract base class with shared information and methods for
    /// the client and application classes of this example
    /// </summary>
    public abstract class EndDotNetMonitorBaseObject
    {
        private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/endmqdnm/pc/winnt/EndDotNetMonitorBaseObject.cs";
        private const String copyright_notice = "Licensed Materials - Property of Northwind 5639-B43 (c) Copyright Northwind Systems 1994, 2004. All Rights Reserved. US Government Users Restricted Rights - Use, duplication or disclosure restricted by GSA ADP Schedule Contract with Northwind Systems.";
        private const String clsName = "EndDotNetMonitorBaseObject";

        /// <summary>
        /// Component id passed with every trace call made through these helpers.
        /// </summary>
        protected const uint xcsCOMP_OX = 48u;
        
        /// <summary>
        /// Trace method ids are 17 for Main, 18 for ParseCommandLine and 19 for GetDisableQueue.
        /// They must stay distinct so the trace can tell the methods apart.
        /// </summary>
        const uint oxtEDM_BASE				             = (uint) 17;
		protected const uint oxtEDMMAIN                  = oxtEDM_BASE;
        protected const uint oxtEDMPARSECOMMANDLINE      = oxtEDM_BASE + (uint) 1;
        protected const uint oxtEDMGETDISABLEQUEUE       = oxtEDM_BASE + (uint) 2;
        
        // none of the exceptionType constants are the same as reason codes
        public const uint edmRC_USAGE = 33680;
        /// <summary>
        /// These values serve both as exception types and as message ids passed to
        /// CommonServices.DisplayMessage.
        /// </summary>
        public const uint edmRC_UNEXPECTED_CMD_LINE_OPT = 1073775505u;
        public const uint edmRC_MISSING_CMD_LINE_OPT = 1073775506u;
        public const uint edmRC_INVALID_CMD_LINE_OPT = 1073775507u;
        public const uint edmRC_Q_MGR_NAME_ERROR = 1073775508u;
        public const uint edmRC_Q_MGR_NOT_AVAILABLE = 1073775509u;
        public const uint edmRC_QUEUE_NAME_ERROR = 1073775510u;
        public const uint edmRC_UNEXPECTED_ERROR = 1073775511u;
        public const uint edmRC_UNEXPECTED_EXCEPTION = 1073775512u;

        /// <summary>
        /// Static process-wide exit status. It stays 0 unless a failure sets it. Each failure path
        /// overwrites it, so the last failure decides the exit code. Main subtracts 28672 from any
        /// nonzero value before returning it.
        /// </summary>
        public static int applicationRC;

        /// <summary>
        /// Used by all classes to write Trace text to the Trace file.
        /// A tool is used to format to a more readable form!
        /// </summary>
        /// <param name="method">unint - the method index</param>
        public static void TrEntry(uint method)
        {
            CommonServices.TraceEntry(xcsCOMP_OX, method);
        }

        /// <summary>
        /// Used by all classes to write Trace text to the Trace file.
        /// A tool is used to format to a more readable form!
        /// </summary>
        /// <param name="method">unint - the method index</param>
        /// <param name="retCode">int - the return code on exit</param>
        public static void TrExit(uint method, int retCode)
        {
            CommonServices.TraceExit(xcsCOMP_OX, method, retCode);
        }

        /// <summary>
        /// Used by all classes to write Trace text to the Trace file.
        /// A tool is used to format to a more readable form!
        /// </summary>
        /// <param name="method">unint - the method index</param>
        public static void TrExit(uint method)
        {
            CommonServices.TraceExit(xcsCOMP_OX, method, 0);
        }

        /// <summary>
        /// Used by all classes to write Trace text to the Trace file.
        /// A tool is used to format to a more readable form!
        /// </summary>
        /// <param name="method">unint - the method index</param>
        /// <param name="traceText">unint - the text to write to the trace file</param>
        public static void TrText(uint method, String traceText)
        {
            CommonServices.TraceText(xcsCOMP_OX, method, traceText);            
        }

        /// <summary>
        /// Used by all classes to write Trace text to the Trace file.
        /// A tool is used to format to a more readable form!
        /// </summary>
        /// <param name="traceText">unint - the text to write to the trace file</param>
        public static void TrText(String traceText)
        {
            CommonServices.TraceText(traceText);
        }
        
        /// <summary>
        /// Used by all classes to write Trace text to the Trace file.
        /// A tool is used to format to a more readable form!
        /// </summary>
        /// <param name="method">unint - the method index</param>
        /// <param name="level">ushort - the level of the trace. 1,2 or 3</param>
        /// <param name="traceText">unint - the text to write to the trace file</param>
        public static void TrDetail(uint method, ushort level, String traceText)
        {
            CommonServices.TraceDetail(xcsCOMP_OX, method, level, traceText);
        }

        /// <summary>
        /// Used by all classes to write Trace text to the Trace file.
        /// A tool is used to format to a more readable form!
        /// </summary>
        /// <param name="level">ushort - the level of the trace. 1,2 or 3</param>
        /// <param name="traceText">unint - the text to write to the trace file</param>
        public static void TrDetail(ushort level, String traceText)
        {
            CommonServices.TraceDetail(level, traceText);
        }
        
        /// <summary>
        /// Used by all classes to write Trace text to the Trace file.
        /// A tool is used to format to a more readable form!
        /// </summary>
        /// <param name="method">unint - the method index</param>
        /// <param name="ex">Exception - the exception to be output</param>
        public static void TrException(uint method, System.Exception ex)
        {
            CommonServices.TraceText(xcsCOMP_OX, method, ex.ToString());
        }

        /// <summary>
        /// Used by all classes to write Trace text to the Trace file.
        /// A tool is used to format to a more readable form!
        /// </summary>
        /// <param name="ex">Exception - the exception to be output</param>
        public static void TrException(System.Exception ex)
        {
            CommonServices.TraceText(ex.ToString());
        }
    }
}
