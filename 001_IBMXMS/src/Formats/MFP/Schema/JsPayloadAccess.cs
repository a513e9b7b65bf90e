/*
 * Index constants and a shared JsPayloadSchema; IS_PAYLOAD_DATA and PAYLOAD_DATA both equal 1 but
 * number different things.
 */
namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class JsPayloadAccess
	{
		public const int FORMAT = 0;
		public const int PAYLOAD = 2;
		public const int IS_PAYLOAD_EMPTY = 0;
		public const int IS_PAYLOAD_DATA = 1;
		public const int PAYLOAD_DATA = 1;

		// PoetSupport static accessor
		public static JsPayloadSchema schema = new JsPayloadSchema();
	}
}
