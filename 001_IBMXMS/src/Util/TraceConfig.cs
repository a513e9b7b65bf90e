/*
 * Constants for trace setup: a configuration section and its keys, the matching environment
 * variable names, trace levels and formats, trace file naming, FFDC keys, and the defaults for
 * file size and file count.
 */
namespace IBM.XMS.Util
{
    /// <summary>
    /// Configuration keys, environment variable names and defaults for trace.
    /// </summary>
    internal class TraceConfig
    {
        // Configuration section and keys
        internal const string TRACE_SECTION = "IBM.XMS/Trace";
        internal const string TRACE_FILEPATH = "traceFilePath";
        internal const string TRACE_SPEC = "traceSpecification";
        internal const string TRACE_FILESIZE = "traceFileSize";
        internal const string TRACE_NUMFILES = "traceFileNumber";
        internal const string TRACE_FORMAT = "traceFormat";
        internal const string TRACE_TYPE = "traceType";

        // Trace levels
        internal const int TRACE_LEVEL_MINIMUM = 0;
        internal const int TRACE_LEVEL_BASIC = 1;
        /// <summary>
        /// Levels rise from minimum to advanced as 0, 1 and 2.
        /// </summary>
        internal const int TRACE_LEVEL_ADVANCED = 2;

        // Trace files
        internal const string TRACE_FILE_BASENAME = "xms_trace_";
        internal const string TRACE_FILE_EXTENSION = ".log";
        internal const long TRACE_MIN_FILESIZE = 102400L;        // 100 KB
        internal const long TRACE_DEFAULT_FILESIZE = 20971520L;  // 20 MB
        /// <summary>
        /// Number of trace files used when no count is configured.
        /// </summary>
        internal const int TRACE_DEFAULT_NUMFILES = 4;

        // First failure data capture
        internal const string FFDC_FLAG = "ffdc";
        internal const string FFDC_DIRECTORY = "ffdcDirectory";

        // Trace formats
        internal const string TRACE_FORMAT_BASIC = "BASIC";
        /// <summary>
        /// Format names are upper-case strings.
        /// </summary>
        internal const string TRACE_FORMAT_ADVANCED = "ADVANCED";

        // Environment variables
        internal const string XMS_TRACE_ON = "XMS_TRACE_ON";
        /// <summary>
        /// These parallel the configuration keys above, except that XMS_TRACE_ON has no key
        /// counterpart and traceType has no variable.
        /// </summary>
        internal const string XMS_TRACE_FILE_PATH = "XMS_TRACE_FILE_PATH";
        internal const string XMS_TRACE_SPECIFICATION = "XMS_TRACE_SPECIFICATION";
        internal const string XMS_TRACE_FILE_SIZE = "XMS_TRACE_FILE_SIZE";
        internal const string XMS_TRACE_FILE_NUMBER = "XMS_TRACE_FILE_NUMBER";
        internal const string XMS_TRACE_FORMAT = "XMS_TRACE_FORMAT";
    }
}
