namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  /// <summary>
  /// The values of the brokerVersion property (XMSC.WMQ_BROKER_V1/V2).
  /// </summary>
  internal enum BrokerVersion
  {
    V1 = XMSC.WMQ_BROKER_V1,
    V2 = XMSC.WMQ_BROKER_V2
  }
}
