using System;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  /// <summary>
	/// Type identifier for the TRM messages.
	/// </summary>
  public enum TrmMessageType
  {
    /// <summary>
    /// Zero means Unknown, so an unset type decodes as Unknown.
    /// </summary>
    Unknown    = 0x00,
    RouteData  = 0x01
  }

	/// <summary>
	/// The interface for a TRM message object.
	/// </summary>
  public interface ITrmMessage : IJsMessage
  {
    TrmMessageType TrmMessageType { get; }
    
    /// <summary>
    /// Settable long carried on every TRM message.
    /// </summary>
    long MagicNumber {
      get; set;
    }
  }

  /// <summary>
	/// Represents the return code following an attempted attach to the Message Engine.
	/// </summary>
  public enum TrmReturnCode
  {
    /// <summary>
    /// NOK is negative, so every failure is distinct from OK, Redirect and Clash.
    /// </summary>
    OK = 0,
    Redirect = 1,
    Clash = 2,
    NOK = -1
  }
}
