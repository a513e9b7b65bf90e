using System;
using IBM.XMS.Util;

namespace IBM.XMS.WCF
{
	public class FFDCHelper
	{
		private static readonly TraceHelper trace_ =
			new TraceHelper(typeof(FFDCHelper));

		/// <summary>
		/// These overloads pass straight through to the XMS FFDC filter.
		/// </summary>
		public static void ProcessException(Exception ex,
											String source,
											String probeId)
		{
			IBM.XMS.Util.FFDCFilter.ProcessException(ex,source,probeId);
		}

		public static void ProcessException(Exception ex,
											String source,
											String probeId,
											Object caller)
		{
			IBM.XMS.Util.FFDCFilter.ProcessException(ex,source,probeId,caller);
		}

		public static void ProcessException(Exception ex,
											String source,
											String probeId,
											Object caller,
											params object[] args)
		{
			IBM.XMS.Util.FFDCFilter.ProcessException(ex, source, probeId, caller, args);
		}

		/// <summary>
		/// Write XMS .NET FFST file.
		/// 
		/// Use this method to write a XMS .NET specific FFST file.
		/// </summary>
		/// 
		/// <param name="source">The source of the event.</param>
		/// <param name="probeId">A String probe identifier event.</param>
		/// <param name="caller">The caller of this method.</param>
		/// <param name="args">A list of important data values to output.</param>
		public static void WriteFFST(string source,
									 string probeId,
									 object caller,
									 params object[] args)
		{
			// A new, never-thrown exception is passed so the filter can record the probe and
			// arguments when no real failure exists.
			ProcessException(new Exception(),
				source,
				probeId,
				caller,
				args);
		}
	}
}
