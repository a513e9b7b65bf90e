/*
 * Names a channel operation kind: none, open, close, send or receive.
 */
namespace IBM.WMQ.WCF
{
  enum OperationType
  {
    NONE,
    OPEN,
    CLOSE,
    SEND,
    RECEIVE
  };
}
