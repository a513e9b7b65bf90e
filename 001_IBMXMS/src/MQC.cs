using System;

namespace IBM.XMS
{
  /// <summary>
  /// This structure contains definitions of constants
  /// </summary>
  public partial struct MQC
  {
    /// <summary>
    /// Default value (null) of the FacilityToken field
    /// </summary>
    public static readonly byte[] MQCFAC_NONE = new byte[MQC.MQ_FACILITY_LENGTH];
    /// <summary>
    /// Default value (null) of the CorrelId field
    /// </summary>
    public static readonly byte[] MQCT_NONE = new byte[128];
    /// <summary>
    /// Default value (null) of the CorrelationId field
    /// </summary>
    public static readonly byte[] MQCONNID_NONE = new byte[MQC.MQ_CONNECTION_ID_LENGTH];
    /// <summary>
    /// Default value (null) of the MessageToken field of MQMD structure.
    /// </summary>
    public static readonly byte[] MQMTOK_NONE = new byte[MQC.MQ_MSG_TOKEN_LENGTH];
    /// <summary>
    /// Default value (null) of the MessageIdentity field of MQIIH structure.
    /// </summary>
    public static readonly byte[] MQITII_NONE = new byte[MQC.MQ_MSG_TOKEN_LENGTH];
    /// <summary>
    /// Default value (null) of the MESSAGEID field of Message object
    /// </summary>
    public static readonly byte[] MQMI_NONE = new byte[MQC.MQ_MSG_ID_LENGTH];
    /// <summary>
    /// Default value (null) of the CORRELATIONID field of Message object.
    /// </summary>
    public static readonly byte[] MQCI_NONE = new byte[MQC.MQ_CORREL_ID_LENGTH];
    /// <summary>
    /// Value of the CorrelationID field of messages denoting a new session
    /// </summary>
    public static readonly byte[] MQCI_NEW_SESSION = new byte[]
    {
      65,  77,  81,  33,  78,  69,  87,  95,
      83,  69,  83,  83,  73,  79,  78,  95,
      67, 79, 82, 82, 69, 76, 73, 68
    };
    /// <summary>
    /// Default value (null) of the AlternateIdentity field of MQMD structure
    /// </summary>
    public static readonly byte[] MQACT_NONE = new byte[32];
    /// <summary>
    /// Default value (null) of the Group Identifier field
    /// </summary>
    public static readonly byte[] MQGI_NONE = new byte[MQC.MQ_CORREL_ID_LENGTH];
    /// <summary>
    /// Default value (null) of the OriginalIdentifier field of MQRFH2 structure
    /// </summary>
    public static readonly byte[] MQOII_NONE = new byte[MQC.MQ_CORREL_ID_LENGTH];
    /// <summary>
    /// Default value (null) of the SecurityIdentifier field of IDestination and ConnectionFactory objects.
    /// </summary>
    public static readonly byte[] MQSID_NONE = new byte[MQC.MQ_SECURITY_ID_LENGTH];
    /// <summary>
    /// Default value (null) of the ApplicationDate field of MQOD structure.
    /// </summary>
    public static readonly byte[] MQXPDA_NONE = new byte[48];
    /// <summary>
    /// Default value (null) of the ApplicationId field of MQOD structure.
    /// </summary>
    public static readonly byte[] MQXUA_NONE = new byte[16];
  }
}
