using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Holds all the constants used by the implementations of hte Message
  /// Factory classes.
  /// Constants specific to one particular client, WPM or WMQI, 
  /// are stored elsewhere. 
  /// </summary>
  public class MfpConstants
  {
    /////////////////////////////////////////////////////////////////////////////
    // Constants for NLS initialisation

    /// <summary>
    /// The prefix used in all exception message keys
    /// </summary>
    internal const string  EXCEPTION_MESSAGE_KEY_PREFIX        = "DELIVERY_ERROR_SIRC_";

    /// <summary>
    /// The name of the implementation of the JsMessageFactory class.
    /// This class is internal and there are no intentions to make it
    /// public.
    /// </summary>
    internal const string  JS_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.SIB.JsMessageFactoryImpl";

    /// <summary>
    /// The name of the implementation of the JsJmsMessageFactory class.
    /// This class is internal and there are no intentions to make it
    /// public.
    /// </summary>
    internal const string  JS_JMS_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.SIB.JsJmsMessageFactoryImpl";

    /// <summary>
    /// The name of the implementation of the JsMessageHandleFactory class.
    /// This class is internal and there are no intentions to make it
    /// publicly accessible.
    /// </summary>
    internal const string JS_JMS_MESSAGE_HANDLE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.SIB.JsMessageHandleFactoryImpl";

    /// <summary>
    /// The name of the implementation of the comms handshake.
    /// This class is internal and there are no intentions to make it
    /// public.
    /// </summary>
    internal const string  COMP_HANDSHAKE_CLASS = "IBM.XMS.Formats.MFP.CompHandshakeImpl";

    /// <summary>
    /// The name of the implementation of the TrmMessageFactory interface.
    /// This class is internal and there are no intentions to make it
    /// public.
    /// </summary>
    internal const string  TRM_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.SIB.TrmMessageFactoryImpl";

    /// <summary>
    /// The name of the implementation of the WmqiMessageFactory and
    /// TrmMessageFactory interfaces.
    /// This class is internal and there are no intentions to make it
    /// public.
    /// </summary>
    internal const string  WMQI_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.WMQI.WmqiMessageFactoryImpl";

    /// <summary>
    /// The name of the implementation of the WmqiJmsMessageFactory and
    /// TrmMessageFactory interfaces.
    /// This class is internal and there are no intentions to make it
    /// public.
    /// </summary>
    internal const string  WMQI_JMS_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.WMQI.WmqiJmsMessageFactoryImpl";

    /// <summary>
    /// The minimum priority of a message as agreed using CPI.
    /// </summary>
    public const int       MIN_PRIORITY            = 0;

    /// <summary>
    /// The maximum priority of a message as agreed using CPI.
    /// </summary>
    public const int       MAX_PRIORITY            = 9;

    /// <summary>
    /// Priority value for a sending a message at the default priority level.
    /// </summary>
    public const int       PRIORITY_NOT_SPECIFIED  = -1;
    
    /// <summary>
    /// Time-to-live value for a message when the default is to be used
    /// </summary>
    public const long      TIME_TO_LIVE_NOT_SPECIFIED = -1;

    /// <summary>
    /// The minimum time-to-live of a message.
    /// </summary>
    public const long      MIN_TIME_TO_LIVE        = 0L;

    /// <summary>
    /// The maximum time-to-live of a message.
    /// </summary>
    public const long      MAX_TIME_TO_LIVE        = 9191815209357175807L;

    //////////////////////////////////////////////////////////////////////////////
    // Constructor variables

    /// <summary>
    /// Indicates the default constructor is to be used. The class
    /// constructor will build its own data structures in this case.
    /// </summary>
    internal const int CONSTRUCTOR_NO_OP              = 0;

    /// <summary>
    /// Indicates the constructor is to be used without the JMS fields.
    /// </summary>
    internal const int CONSTRUCTOR_NO_JMS_FIELDS      = 1;

    // Constants for JmsXAppId

    /// <summary>
    /// The JmsXAppId property value to be set for WPM messages.
    /// </summary>
    internal const string WPM_JMSXAPPID_VALUE      = "Message Service Client for .NET";

    /// <summary>
    /// The default value for the JmsxAppId, normal users should not set the
    /// JmsxAppId. In this case the JmsxAppId is set to WPM_JMSXAPPID.
    /// </summary>
    public const byte NO_JMSXAPPID                    = 0;

    /// <summary>
    /// The value of WPM_JMSXAPPID obtained by converting
    /// WPM_JMSXAPPID_VALUE to a byte, any other values with be rejected.
    /// This value will be used when the JmsxAppId is not specified
    /// explicitly by the user.
    /// </summary>
    public const byte WPM_JMSXAPPID                   = 1;

    /// <summary>
    /// JmsxAppId number will be passed into MQRFH2 as a byte value.
    /// Values of 0 and 1 are reserved, the other values will map to custom
    /// strings.
    /// </summary>
    internal const int MAX_JMSXAPPID = 1;

    /// <summary>
    /// JmsxAppId strings that will map to 0 and 1, these mappings will be
    /// applied when the JmsxAppId is set as a string value. Application may
    /// add additional values (2-255) even though they are not listed in this
    /// array.
    /// </summary>
    internal static readonly string[] JMSXAPPIDS =
    {
      null, WPM_JMSXAPPID_VALUE
    };

    /// <summary>
    /// Report constants.
    /// </summary>
    public const byte REPORT_NO_DATA                  = 0x00;
    /// <summary>
    /// The report values share one numbering, 0 to 8. The first three are bytes and the rest are
    /// ints.
    /// </summary>
    public const byte REPORT_WITH_DATA                = 0x01;
    public const byte REPORT_WITH_FULL_DATA           = 0x02;
    public const int  REPORT_EXPIRY                   = 0x03;
    public const int  REPORT_EXCEPTION                = 0x04;
    public const int  REPORT_COA                      = 0x05;
    public const int  REPORT_COD                      = 0x06;
    public const int  REPORT_PAN                      = 0x07;
    public const int  REPORT_NAN                      = 0x08;


    // Message data movement object types used in logTraceEntry

    internal static readonly object DM_BUFFER               = new object();
    /// <summary>
    /// Both DM objects are identity sentinels and are compared by reference only.
    /// </summary>
    internal static readonly object DM_MESSAGE              = new object();
    
    /// <summary>
    /// Separator between the parts of a message handle's string form.
    /// </summary>
    public static readonly String MESSAGE_HANDLE_SEPARATOR = "_";
    
    /// <summary>
    /// Name of the property that carries the transport version.
    /// </summary>
    public const String PRP_TRANSVER = "transportVersion";
  }
}
