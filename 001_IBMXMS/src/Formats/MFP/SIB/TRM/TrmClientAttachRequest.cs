/*
 * Declares the client attach exchange as first-contact messages with read-write properties. The
 * first request form names the bus, credentials, messaging engine and subnet as strings. The
 * second form names a required bus and identifies the engine by an SIBUuid8. The reply carries an
 * integer return code and a list of failure reasons.
 */
using System.Collections; // ArrayList
using IBM.XMS.Core;       // ConnectionType, ISIConnection
using IBM.XMS.Util;       // SIBUuid8
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  public interface ITrmClientAttachRequest : ITrmFirstContactMessage
  {
    string BusName {
      get; set;
    }
    
    string CredentialType {
      get; set;
    }

    string UserId {
      get; set;
    }

    string Password {
      get; set;
    }

    string MeName
    {
      get; set;
    }

    string SubnetName
    {
      get; set;
    }
  }

  public interface ITrmClientAttachRequest2 : ITrmFirstContactMessage
  {
    string RequiredBusName {
      get; set;
    }
    
    string UserId {
      get; set;
    }

    string Password {
      get; set;
    }

    SIBUuid8 MeUUID {
      get; set;
    }

    string CredentialType {
      get; set;
    }
  }

  public interface ITrmClientAttachReply : ITrmFirstContactMessage
  {
    int ReturnCode
    {
      get; set;
    }

    /// <summary>
    /// Untyped IList, so each failure reason read back is an object the caller must cast.
    /// </summary>
    IList FailureReason
    {
      get; set;
    }
  }
}
