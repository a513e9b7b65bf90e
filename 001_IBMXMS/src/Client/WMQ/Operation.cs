/*
 * Kinds of WMQ operation: asynchronous put, synchronous put, get, or none.
 */
namespace IBM.XMS.Client.WMQ
{
    public enum Operation
    {
        ASYNCPUT,
        SYNCPUT,
        GET,
        NONE
    }
}
