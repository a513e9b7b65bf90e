/*
 * Numbers unicast, multicast, or both as 0, 1 and 2.
 */
namespace IBM.XMS.Core
{
    public enum SubscriptionProtocol
    {
        Unicast = 0,
        Multicast = 1,
        UnicastAndMulticast = 2,
    }
}
