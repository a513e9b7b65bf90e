/*
 * An internal class that declares no members and names no base type.
 */
#nullable disable
//-----------------------------------------------------------
// CommonMessageInsertConstants
//
// Component: XmsCommon
//------------------------------------------------------------


namespace IBM.XMS.Client.WMQ.Common
{
  internal class CommonMessageInsertConstants
  {
  }
}
