using System;

#pragma warning disable
namespace IBM.XMS.Util 
{
	/// <summary>  A utility class to hold date and time methods.  </summary>
	public sealed class Time 
	{
		/// <summary>  The number of ticks between 1 January 0001 and 1 January 1970.  </summary>
		private static readonly long ticksBetween0001And1970 = new DateTime(1970, 1, 1).Ticks;

		/// <summary>  This class should not be instantiated.  </summary>
		private Time() 
		{
		}

		/// <summary>  Gets the current time in milliseconds since 1 January 1970.  </summary>
		public static long CurrentTimeMillis() 
		{
			// Ticks are 100 ns, so 10,000 ticks make one millisecond.
			return ((DateTime.UtcNow.Ticks - Time.ticksBetween0001And1970) / 10000);
		}
	}
}
