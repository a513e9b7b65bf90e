/*
 * Lazily creates by reflection one concrete JMS message factory per supported connection type and
 * caches it, then exposes abstract creators for six JMS message kinds. A failed creation is cached
 * as well and rethrown.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  public abstract class JsJmsMessageFactory
  {
    private static readonly TraceComponent tc =
      Tr.Register(typeof(JsJmsMessageFactory), MFPTraceConstants.MSG_GROUP, MFPTraceConstants.MSG_BUNDLE);

    /// <summary>
    /// Array of one instance of each implementation of this factory,
    /// indexed by the type.
    /// </summary>
    private static JsJmsMessageFactory[] instance_ = new JsJmsMessageFactory[3];

    /// <summary>
    /// Array of create exceptions, indexed by the type.
    /// </summary>
    private static System.Exception[] createException_ = new System.Exception[3];


    public static JsJmsMessageFactory GetInstance(IBM.XMS.Core.ConnectionType connType)
    {
      if (connType != IBM.XMS.Core.ConnectionType.WPM && connType != IBM.XMS.Core.ConnectionType.WMQI)
        throw new NotImplementedException();

      // The slot is the enum's numeric value minus one, so each accepted type needs a value from 1
      // to 3 to fit the three-element arrays.
      int index = (int) connType - 1;

      if (instance_[index] != null)
        return instance_[index];

      // A remembered failure is thrown again on every later call for that type, so creation is
      // never retried.
      if (createException_[index] != null)
        throw createException_[index];

      try
      {
        Type t = null;
        if (connType == IBM.XMS.Core.ConnectionType.WPM)
          t = Type.GetType(MfpConstants.JS_JMS_MESSAGE_FACTORY_CLASS);
        else if (connType == IBM.XMS.Core.ConnectionType.WMQI)
          t = Type.GetType(MfpConstants.WMQI_JMS_MESSAGE_FACTORY_CLASS);

        // If the type name does not resolve, Type.GetType gives null and Activator.CreateInstance
        // throws, which lands in the catch below.
        instance_[index] = (JsJmsMessageFactory) Activator.CreateInstance(t);

      }
      catch (System.Exception e)
      {
        FFDCFilter.ProcessException(e, 
          "IBM.XMS.Formats.MFP.JsJmsMessageFactory.GetInstance",
          "XMS_MFP_2");
        Tr.Error(tc, "UNABLE_TO_CREATE_JMSFACTORY_CWSIF0011", e);
        createException_[index] = e;
        throw;
      }

      return instance_[index];
    }

    public abstract IJsJmsMessage CreateJmsMessage();

    public abstract IJsJmsBytesMessage CreateJmsBytesMessage();

    public abstract IJsJmsMapMessage CreateJmsMapMessage();

    public abstract IJsJmsObjectMessage CreateJmsObjectMessage();

    public abstract IJsJmsStreamMessage CreateJmsStreamMessage();

    public abstract IJsJmsTextMessage CreateJmsTextMessage();
  }
}
