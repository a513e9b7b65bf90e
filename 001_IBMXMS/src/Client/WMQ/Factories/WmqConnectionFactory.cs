namespace IBM.XMS.Client.WMQ.Factories
{
  using IBM.XMS.Client.WMQ.Common;

  using IBM.XMS.Provider;

  using IBM.XMS.Util;

  using IBM.XMS.Trace;

  using System;
  using System.Collections;

  public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
  {
    private static readonly TraceComponent tc = SibTr.Register(typeof (WmqConnectionFactory));
    /// <summary>
    /// Static, so every factory instance shares one validator table; a change made through one
    /// instance affects all others.
    /// </summary>
    private static Hashtable propertyValidators;
    private IBM.WMQ.Nmqi.NmqiEnvironment nmqiEnvironment;
    internal static WmqPropertyHandler propertyStore;
    private static string IBM_WMQ_BASE_ASSEMBLY_FULLNAME;
    private const string IBM_WMQ_V6_CONNECTION_WRAPPER = "IBM.XMS.Client.WMQ.MqV6Impl.XmsWmqV6ConnectionWrapper";
    /// <summary>
    /// Paired with mqiCommonServicesType_: the flag records that loading was attempted, so the type
    /// may still be null once it is set.
    /// </summary>
    private static bool loadedMqiCommonServices_;
    private static Type mqiCommonServicesType_;
    private const int INITIAL_CAPACITY = 48;
    private const string XMS_OVERRIDE_CONN_DETAILS = "overrideConnectionDetails";
    private const string XMS_OVERRIDE_CONN_DETAILS_FILE = "overrideConnectionDetailsFile";
    /// <summary>
    /// Prefix prepended to property names when reading override keys.
    /// </summary>
    private const string XMS_OVERRIDE_KEY_PREFIX = "jmscf.";
  }
}
