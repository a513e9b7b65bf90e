#nullable disable
//-----------------------------------------------
// CommonConstants 
//
// Component: XmsCommon
//-----------------------------------------------


using IBM.XMS;

namespace IBM.XMS.Client.WMQ.Common
{
  /// <summary>
  /// All members come from XMSC; this class adds none of its own.
  /// </summary>
  public class CommonConstants : XMSC
  {

  }
}
