/*
 * Byte-backed connection kinds: Unspecified is zero, then WPM, WMQI and WMQ.
 */
namespace IBM.XMS.Core
{
	public enum ConnectionType : byte
	{
		Unspecified = 0,
		WPM = 1,
		WMQI = 2,
		WMQ = 3
	}
}
