/*
 * Index constants for the six SubscriptionSchema fields, 0 to 5 in text order, with no alternative
 * fields, plus one shared SubscriptionSchema instance.
 */
namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class SubscriptionAccess
	{
		public const int TOPICS = 0;
		public const int TOPICSPACES = 1;
		public const int TOPICSPACEMAPPINGS = 2;
		public const int MENAME = 3;
		public const int MEUUID = 4;
		public const int BUSNAME = 5;

		// PoetSupport static accessor
		public static SubscriptionSchema schema = new SubscriptionSchema();
	}
}
