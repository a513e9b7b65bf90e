/*
 * Delegate for an asynchronous I/O step that takes its timed result item and one extra parameter.
 */
namespace IBM.WMQ.WCF {
  public delegate void AsyncIOOperation(AsyncTimedResult asyncItem, object param);
}
