/*
 * Delivery quality levels for messages, each stored in one byte.
 */
namespace IBM.XMS.Core
{
    // Quality of service of message delivery
    public enum Reliability : byte
    {
        /// <summary>
        /// 255 lies outside the 0 to 45 range used by the other levels.
        /// </summary>
        NotSpecified = 255,
        None = 0,
        BestEffortNonPersistent = 5,
        ExpressNonPersistent = 15,
        ReliableNonPersistent = 25,
        ReliablePersistent = 35,
        AssuredPersistent = 45,
    }
}
