/*
 * Declares the common header contract, whose messages decode from and encode to byte arrays, and
 * the message interface built on it, which adds routing paths, compression, recovery type and a
 * settable state.
 */
using System;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP
{
  public interface ICommonMessageHeaders {
    byte VRMF { get; }
    ProtocolType ProtocolType { get; }
    PersistenceType Persistence { get; }
    MessageType MessageType { get; }
    void Decode(Byte[] data);
    byte[] Encode(ConnectionType conntype);
    /// <summary>
    /// Same encoding step, keyed by an untyped connection object instead of a ConnectionType.
    /// </summary>
    byte[] Encode(object connection);
    ICommonMessageHeaders MakeInboundCopy(Byte[] data) ;
    ICommonMessageHeaders Clone();
  }
  
  public interface IJsMessage : ICommonMessageHeaders, ISIBusMessage {
    MessageType JsMessageType { get; }
    byte CompressTechnique { get; set; }
    byte RecoveryType { get; }
    SibInt8 RoutingPath { get; }
    SiAddressRoutingPath RemoteRoutingPath { get; }
    MessageState State { get; set; }
    int ReverseRoutingPathLength { get; }
    Byte[] ReverseRoutingPathByArray { get; }
  }
}
