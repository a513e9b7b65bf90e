/*
 * Abstract factory, extending SIDestinationAddressFactory, for IJsDestinationAddress objects keyed
 * by an SIBUuid8. It creates plain or system destinations, each with or without an explicit bus
 * name.
 */
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  public abstract class JsDestinationAddressFactory : SIDestinationAddressFactory
  {    
    public abstract IJsDestinationAddress CreateJsDestinationAddress(string destinationName, bool localOnly, SIBUuid8 meId);
    
    public abstract IJsDestinationAddress CreateJsDestinationAddress(string destinationName, bool localOnly, SIBUuid8 meId, string busName);

    public abstract IJsDestinationAddress CreateJsSystemDestinationAddress(string prefix, SIBUuid8 meId);
    
    public abstract IJsDestinationAddress CreateJsSystemDestinationAddress(string prefix, SIBUuid8 meId, string busName);

  }
}
