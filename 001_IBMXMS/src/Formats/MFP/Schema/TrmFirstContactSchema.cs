/*
 * Turns a constant text schema for first-contact messages into a parsed schema object whenever an
 * instance is built. The schema is a record with an int messageType and a body that is one of
 * several alternatives separated by |. The alternatives are an empty case and request and reply
 * shapes for client bootstrap, client attach (with two request forms), and me connect, link,
 * bridge and bridge bootstrap exchanges. Inside clientBootstrapRequest, update1 is itself a choice
 * between an empty case and a connectionMode string. Entries such as failureReason and
 * subnetMessagingEngines sit inside *( )* groups. The same constant string is parsed again for
 * every new instance.
 */
using System.IO;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;
using System.Runtime.CompilerServices;

namespace IBM.XMS.Formats.MFP.Schema
{
  // Schema: com.ibm.ws.sib.mfp.schema.TrmFirstContactSchema
  internal sealed class TrmFirstContactSchema : JSchema
  {
    // Schema definition
    private const string schemaStr_ = "com.ibm.ws.sib.mfp.schema.TrmFirstContactSchema: "
    + "[  messageType: int,"
    + "  body: "
    + "{    empty: [] |"
    + "    clientBootstrapRequest: "
    + "[      busName: string,"
    + "      credentialType: string,"
    + "      userid: string,"
    + "      password: string,"
    + "      targetGroupName: string,"
    + "      targetGroupType: string,"
    + "      targetSignificance: string,"
    + "      connectionProximity: string,"
    + "      targetTransportChain: string,"
    + "      bootstrapTransportChain: string,"
    + "      update1: "
    + "{        empty: [] |"
    + "        connectionMode: string      }"
    + "    ] |"
    + "    clientBootstrapReply: "
    + "[      returnCode: int,"
    + "      *("
    + "        failureReason: string"
    + "      )*,"
    + "      endPointData: hexBinary,"
    + "      busName: string,"
    + "      subnetName: string,"
    + "      messagingEngineName: string    ] |"
    + "    clientAttachRequest: "
    + "[      busName: string,"
    + "      credentialType: string,"
    + "      userid: string,"
    + "      password: string,"
    + "      meName: string,"
    + "      subnetName: string    ] |"
    + "    clientAttachRequest2: "
    + "[      requiredBusName: string,"
    + "      credentialType: string,"
    + "      userid: string,"
    + "      password: string,"
    + "      meUuid: byte8    ] |"
    + "    clientAttachReply: "
    + "[      returnCode: int,"
    + "      *("
    + "        failureReason: string"
    + "      )*    ] |"
    + "    meConnectRequest: "
    + "[      magicNumber: long,"
    + "      requiredBusName: string,"
    + "      userid: string,"
    + "      password: string,"
    + "      requiredMeName: string,"
    + "      requiredSubnetName: string,"
    + "      requestingMeName: string,"
    + "      requestingMeUuid: byte8,"
    + "      *("
    + "        subnetMessagingEngines: string"
    + "      )*    ] |"
    + "    meConnectReply: "
    + "[      magicNumber: long,"
    + "      returnCode: int,"
    + "      replyingMeUuid: byte8,"
    + "      *("
    + "        subnetMessagingEngines: string"
    + "      )*,"
    + "      *("
    + "        failureReason: string"
    + "      )*    ] |"
    + "    meLinkRequest: "
    + "[      magicNumber: long,"
    + "      requiredBusName: string,"
    + "      userid: string,"
    + "      password: string,"
    + "      requiredMeName: string,"
    + "      requiredSubnetName: string,"
    + "      requestingMeName: string,"
    + "      requestingMeUuid: byte8,"
    + "      requestingSubnetName: string    ] |"
    + "    meLinkReply: "
    + "[      magicNumber: long,"
    + "      returnCode: int,"
    + "      replyingMeUuid: byte8,"
    + "      *("
    + "        failureReason: string"
    + "      )*    ] |"
    + "    meBridgeRequest: "
    + "[      magicNumber: long,"
    + "      requiredBusName: string,"
    + "      userid: string,"
    + "      password: string,"
    + "      requiredMeName: string,"
    + "      requestingBusName: string,"
    + "      requestingMeName: string,"
    + "      requestingMeUuid: byte8,"
    + "      LinkName: string    ] |"
    + "    meBridgeReply: "
    + "[      magicNumber: long,"
    + "      returnCode: int,"
    + "      replyingMeUuid: byte8,"
    + "      *("
    + "        failureReason: string"
    + "      )*    ] |"
    + "    meBridgeBootstrapRequest: "
    + "[      requiredBusName: string,"
    + "      userid: string,"
    + "      password: string,"
    + "      requestingBusName: string,"
    + "      LinkName: string,"
    + "      requiredTransportChain: string    ] |"
    + "    meBridgeBootstrapReply: "
    + "[      returnCode: int,"
    + "      *("
    + "        failureReason: string"
    + "      )*,"
    + "      endPointData: hexBinary,"
    + "      busName: string,"
    + "      subnetName: string,"
    + "      messagingEngineName: string    ]  }]";
    #region Constructor
    /// <summary>
    /// Wraps the constant in a StringReader so JSParser.Parse can read it as a character stream,
    /// then casts the result to JSType. If Parse returned some other type, the explicit cast would
    /// throw InvalidCastException before the base constructor runs. Any error that Parse raises for
    /// the string also surfaces from this constructor. The JSType and the false flag go straight to
    /// the JSchema base constructor. Because the body is empty, the class keeps no state beyond
    /// what the base holds.
    /// </summary>
    public TrmFirstContactSchema() : 
      base(
        (JSType)JSParser.Parse(
          new StringReader(schemaStr_)),
        false )
    {
    }
    #endregion
  }
}
