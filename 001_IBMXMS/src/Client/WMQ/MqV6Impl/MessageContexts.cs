namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  /// <summary>
  /// The values of a destination's mdMessageContext property (XMSC.WMQ_MDCTX_*).
  /// </summary>
  internal enum MessageContexts
  {
    Default = XMSC.WMQ_MDCTX_DEFAULT,
    SetIdentity = XMSC.WMQ_MDCTX_SET_IDENTITY_CONTEXT,
    SetAll = XMSC.WMQ_MDCTX_SET_ALL_CONTEXT,
    PassIdentity = XMSC.WMQ_MDCTX_PASS_IDENTITY_CONTEXT,
    PassAll = XMSC.WMQ_MDCTX_PASS_ALL_CONTEXT
  }
}
