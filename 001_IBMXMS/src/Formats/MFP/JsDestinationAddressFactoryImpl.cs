using System ;
using System.Text ;
using IBM.XMS.Core ;
using IBM.XMS.Util ;
using IBM.XMS.Formats.MFP ;

namespace IBM.XMS.Formats.MFP
{
internal sealed class JsDestinationAddressFactoryImpl : JsDestinationAddressFactory
{

  private const String SYSTEM_PREFIX = "_P" ;
  private const String SYSTEM_SEPARATOR = "_" ;

  /// <summary>
  /// Capacity for the fixed part of a system address: prefix, separator and the printed id. A
  /// caller's prefix length is added on top when the buffer is created.
  /// </summary>
  private static readonly int SYSTEM_LENGTH = SYSTEM_PREFIX.Length + SYSTEM_SEPARATOR.Length + new SIBUuid8().StringLength ;

  private static readonly TraceComponent tc =
    Tr.Register(typeof(JsDestinationAddressFactoryImpl),
    "XmsFormats",
    "amqmxmsstd.NLS.CWSIFMessages") ;

  //----------------------------------------------------------------------------
  // Method:   CreateSIDestinationAddress
  // Purpose:  This implementation method is used by XMS on create of a destination
  //           Handles Java SIDestinationAddressFactory.createSIDestinationAddress
  //----------------------------------------------------------------------------
  public override ISIDestinationAddress CreateSIDestinationAddress(String destinationName, bool localOnly)
  {
    // Only the name is checked. A null meId or busName is stored as given and later treated as
    // "not set".
    if (destinationName == null)
    {
      throw new ArgumentNullException("destinationName") ;
    }

    return new JsDestinationAddressImpl(destinationName, localOnly, null, null) ;
  }

  //----------------------------------------------------------------------------
  // Method:   CreateSIDestinationAddress
  // Purpose:  This implementation method is used by XMS on create of a destination
  //           Handles Java SIDestinationAddressFactory.createSIDestinationAddress
  //----------------------------------------------------------------------------
  public override ISIDestinationAddress CreateSIDestinationAddress(String destinationName, String busName)
  {
    if (destinationName == null)
    {
      throw new ArgumentNullException("destinationName") ;
    }

    return new JsDestinationAddressImpl(destinationName, false, null, busName) ;
  }

  //----------------------------------------------------------------------------
  // Method:   CreateJsDestinationAddress
  // Purpose:  This implementation method is used by XMS on create of a destination
  //           Handles Java JsDestinationAddressFactory.createJsDestinationAddress
  //----------------------------------------------------------------------------
  public override IJsDestinationAddress CreateJsDestinationAddress(String destinationName, bool localOnly, SIBUuid8 meId)
  {
    if (destinationName == null)
    {
      throw new ArgumentNullException("destinationName") ;
    }

    return new JsDestinationAddressImpl(destinationName, localOnly, meId, null) ;
  }

  //----------------------------------------------------------------------------
  // Method:   CreateJsDestinationAddress
  // Purpose:  This implementation method is used by XMS on create of a destination
  //           Handles Java JsDestinationAddressFactory.createJsDestinationAddress
  //----------------------------------------------------------------------------
  public override IJsDestinationAddress CreateJsDestinationAddress(String destinationName, bool localOnly, SIBUuid8 meId, String busName)
  {
    if (destinationName == null)
    {
      throw new ArgumentNullException("destinationName") ;
    }

    return new JsDestinationAddressImpl(destinationName, localOnly, meId, busName) ;
  }

  //----------------------------------------------------------------------------
  // Method:   CreateJsSystemDestinationAddress
  // Purpose:  This implementation method is used by XMS on create of a destination
  //           Handles Java JsDestinationAddressFactory.createJsSystemDestinationAddress
  //----------------------------------------------------------------------------
  public override IJsDestinationAddress CreateJsSystemDestinationAddress(String prefix, SIBUuid8 meId)
  {

    // In this overload meId is the only thing that can satisfy the rule that an ME id or a bus
    // name is required, so it must be non-null.
    if (meId == null)
    {
       throw new ArgumentNullException("meId") ;
    }

    return CreateJsSystemDestinationAddress(prefix, meId, null) ;
  }

  //----------------------------------------------------------------------------
  // Method:   CreateJsSystemDestinationAddress
  // Purpose:  This implementation method is used by XMS on create of a destination
  //           Handles Java JsDestinationAddressFactory.createJsSystemDestinationAddress
  //----------------------------------------------------------------------------
  public override IJsDestinationAddress CreateJsSystemDestinationAddress(String prefix, SIBUuid8 meId, String busName)
  {
    // At least one of these must be given. Without an ME id, a zero id is written in its place and
    // the bus name becomes the qualifier.
    if (meId == null && busName == null)
    {
      throw new ArgumentNullException("busName and meId") ;
    }

    // The order of appends forms SYSTEM_PREFIX + prefix + SYSTEM_SEPARATOR + id. For example, a
    // prefix "X" gives "_PX_" followed by the id text.
    StringBuilder systemAddressBuffer = new StringBuilder(SYSTEM_LENGTH + (prefix == null ? 0 : prefix.Length)) ;
    systemAddressBuffer.Append(SYSTEM_PREFIX) ;
    if (prefix != null)
    {
      systemAddressBuffer.Append(prefix) ;
    }
    systemAddressBuffer.Append(SYSTEM_SEPARATOR) ;
    if (meId != null)
    {
      systemAddressBuffer.Append(meId.ToString()) ;
    }
    else
    {
      // With no ME id, the zero id string keeps the name in the same shape, so the segment after
      // the separator is never empty.
      systemAddressBuffer.Append(SIBUuid8.ZeroString) ;
    }
    // The ME id is built into the name rather than stored on the address, so ME stays null for
    // system addresses.
    return new JsDestinationAddressImpl(systemAddressBuffer.ToString(), false, null, busName) ;
  }
}
}
