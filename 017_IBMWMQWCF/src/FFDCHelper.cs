using System;

using IBM.XMS.Util;

namespace IBM.WMQ.WCF {
    /// <summary>
    /// Entry points for FFDC (First-Failure Data Capture) reporting for the WCF bindings.
    /// </summary>
    public class FFDCHelper
    {
        /// <summary>
        /// Never read in this file; the reporting overloads below emit nothing through it.
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(FFDCHelper));

        /// <param name="source">assembly probably</param>
        public static void ProcessException(Exception ex, string source, string probeId)
        {
            // Forwards with no caller and no extra arguments to the full overload, which has an
            // empty body.
            ProcessException(ex, source, probeId, null, null);
        }
        /// <param name="source">assembly probably</param>
        /// <param name="caller">specific object raising the problem</param>
        public static void ProcessException(Exception ex, string source, string probeId, object caller)
        {
            ProcessException(ex, source, probeId, caller, null);
        }
        /// <param name="source">assembly probably</param>
        /// <param name="caller">specific object raising the problem</param>
        /// <param name="args">additional arguments</param>
        public static void ProcessException(Exception ex, string source, string probeId, object caller, params object[] args)
        {
        }

        /// <summary>
        /// Wraps a fresh exception so an FFST request shares the exception path; it reports nothing
        /// either.
        /// </summary>
        public static void WriteFFST(string source, string probeId, object caller, params object[] args)
        {
            ProcessException(new Exception(), source, probeId, caller, args);
        }
    }

}
