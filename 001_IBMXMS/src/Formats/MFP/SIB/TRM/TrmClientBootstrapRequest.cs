/*
 * Declares the bootstrap exchange as first-contact messages. The request gives the bus,
 * credentials, target group, significance, proximity, transport chains and connection mode, all as
 * strings. The reply returns an integer code, a list of failure reasons, endpoint bytes, and the
 * bus, subnet and engine names.
 */
using System.Collections; // ArrayList
using IBM.XMS.Core;       // ConnectionType, ISIConnection
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  public interface ITrmClientBootstrapRequest : ITrmFirstContactMessage
  {
    string BusName
    {
      get; set;
    }

    string UserId {
      get; set;
    }

    string Password {
      get; set;
    }

    string TargetGroupName
    {
      get; set;
    }

    string TargetGroupType
    {
      get; set;
    }

    string TargetSignificance
    {
      get; set;
    }

    string ConnectionProximity
    {
      get; set;
    }

    string TargetTransportChain
    {
      get; set;
    }

    string BootstrapTransportChain
    {
      get; set;
    }

    string CredentialType {
      get; set;
    }
    
    string ConnectionMode
    {
      get; set;
    }
  }

  public interface ITrmClientBootstrapReply : ITrmFirstContactMessage
  {
    int ReturnCode
    {
      get; set;
    }

    IList FailureReason
    {
      get; set;
    }

    /// <summary>
    /// Get-only, as is BusName below, unlike the reply's other members.
    /// </summary>
    byte[] EndPointData
    {
      get;
    }

    string BusName
    {
      get;
    }

    string SubnetName
    {
      get; set;
    }

    string MessageEngineName
    {
      get; set;
    }
  }
}
