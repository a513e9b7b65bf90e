/*
 * Index constants and a shared instance for JsHdrSchema; the ten plain fields take 0 to 9 in text
 * order.
 */
namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class JsHdrAccess
	{
		public const int DISCRIMINATOR = 0;
		public const int ARRIVALTIMESTAMP = 1;
		public const int SYSTEMMESSAGESOURCEUUID = 2;
		public const int SYSTEMMESSAGEVALUE = 3;
		public const int SECURITYUSERID = 4;
		public const int SECURITYSENTBYSYSTEM = 5;
		public const int MESSAGETYPE = 6;
		public const int SUBTYPE = 7;
		public const int HDR2 = 8;
		/// <summary>
		/// API comes after every plain field at 10, while API_DATA, the data case inside api, is
		/// the tenth plain field at 9.
		/// </summary>
		public const int API = 10;
		public const int IS_API_EMPTY = 0;
		public const int IS_API_DATA = 1;
		public const int API_DATA = 9;

		// PoetSupport static accessor
		public static JsHdrSchema schema = new JsHdrSchema();
	}
}
