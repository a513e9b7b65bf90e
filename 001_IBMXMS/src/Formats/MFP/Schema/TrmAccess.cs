/*
 * Index constants and one shared TrmSchema instance; the plain fields take 0 to 3, and the BODY
 * alternative follows them at 4.
 */
namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class TrmAccess
	{
		public const int MAGICNUMBER = 0;
		public const int BODY = 4;
		public const int IS_BODY_EMPTY = 0;
		public const int IS_BODY_ROUTEDATA = 1;
		public const int BODY_ROUTEDATA_ORIGINATOR = 1;
		public const int BODY_ROUTEDATA_ROUTECOST_CELLULES = 2;
		public const int BODY_ROUTEDATA_ROUTECOST_COSTS = 3;

		// PoetSupport static accessor
		public static TrmSchema schema = new TrmSchema();
	}
}
