namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  /// <summary>
  /// Message keys of the browser errors, in the CWSMQ bundle.
  /// </summary>
  internal class XMSError
  {
    internal const string EXCEPTION_RECEIVED_CWSMQ0006 = "EXCEPTION_RECEIVED_CWSMQ0006";
    internal const string BROWSER_EXCEPTION_CWSMQ0161 = "BROWSER_EXCEPTION_CWSMQ0161";
    internal const string BROWSER_INVALID_DESTINATION_CWSMQ0162 = "BROWSER_INVALID_DESTINATION_CWSMQ0162";
    internal const string BROWSER_EMPTY_CWSMQ0163 = "BROWSER_EMPTY_CWSMQ0163";
  }
}
