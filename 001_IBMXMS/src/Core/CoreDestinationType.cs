/*
 * Short-backed destination kinds where NotSpecified is -1, so default(CoreDestinationType) is
 * Queue, not NotSpecified.
 */
namespace IBM.XMS.Core
{
	public enum CoreDestinationType : short
	{
		NotSpecified = -1,
		Queue = 0,
		TopicSpace = 1,
		Service = 2,
		Port = 3,
		Unknown = 4
	}
}
