/*
 * Declares part of a connection factory class: a per-instance environment reference, a property
 * handler and a type shared by all instances, and constant strings for a type name and for
 * connection-override settings.
 */
namespace IBM.XMS.Client.WMQ.Factories
{
  using IBM.XMS.Client.WMQ.Common;

  using IBM.XMS.Provider;

  using IBM.XMS.Util;


  using System;
  using System.Collections;

  public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
  {
    private IBM.WMQ.Nmqi.NmqiEnvironment nmqiEnvironment;
    /// <summary>
    /// Because this field is static, one handler is shared by every instance of this class.
    /// </summary>
    internal static WmqPropertyHandler propertyStore;
    private const string IBM_WMQ_V6_CONNECTION_WRAPPER = "IBM.XMS.Client.WMQ.MqV6Impl.XmsWmqV6ConnectionWrapper";
    private static Type mqiCommonServicesType_;
    private const int INITIAL_CAPACITY = 48;
    private const string XMS_OVERRIDE_CONN_DETAILS = "overrideConnectionDetails";
    private const string XMS_OVERRIDE_CONN_DETAILS_FILE = "overrideConnectionDetailsFile";
    private const string XMS_OVERRIDE_KEY_PREFIX = "jmscf.";
  }
}
