using System;
using System.Text ;
using IBM.XMS.Core ;
using IBM.XMS.Util ;
using IBM.XMS.Formats.MFP ;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Holds one destination address. Only the name, bus name and ME id take part in equality. The
  /// local flag and the multicast flags do not.
  /// </summary>
  internal sealed class JsDestinationAddressImpl : IJsDestinationAddress
  {
    string destinationName_ ;
    bool localOnly_ ;
    SIBUuid8 meId_ ;
    string busName_ ;

    bool multicastEnabled_ ;
    bool reliableMulticast_ ;

    bool temporary_;
    bool temporarySet_;

    const string TEMPORARY_QUEUE_DESTINATION_PREFIX = "_Q" ;
    const string TEMPORARY_TOPIC_DESTINATION_PREFIX = "_T" ;

    private static readonly TraceComponent tc =
      Tr.Register(typeof(JsDestinationAddressImpl),
      "XmsFormats",
      "amqmxmsstd.NLS.CWSIFMessages") ;

    //---------------------------------------------------------------------
    // Method: JsDestinationAddressImpl.Constructor
    // Purpose: Constructs a new destination address.
    // Parms:   destination name, local flag, ME id and bus name.
    //---------------------------------------------------------------------
    internal JsDestinationAddressImpl(String destinationName, bool localOnly, SIBUuid8 meId, String busName)
    {
      destinationName_ = destinationName ;
      localOnly_ = localOnly ;

      meId_ = meId ;
      busName_ = busName ;
    }

    //---------------------------------------------------------------------
    // Method: IsLocalOnly
    // Purpose: Gets the local flag.
    // Returns: bool
    //---------------------------------------------------------------------
    public bool IsLocalOnly
    {
      get { return localOnly_; }
    }

    //---------------------------------------------------------------------
    // Method: ME
    // Purpose: the ME of the destination.
    // Returns: SIBUuid8
    //---------------------------------------------------------------------
    public SIBUuid8 ME
    {
      get { return meId_; }
      set { meId_ = value; }
    }


    //---------------------------------------------------------------------
    // Method: BusName
    // Purpose: Gets the bus name
    //---------------------------------------------------------------------
    public String BusName
    {
      get { return busName_; }
      set { busName_ = value; }
    }


    //----------------------------------------------------------------------------
    // Method: IJsDestinationAddress.BusName
    // Purpose: Interface to allow internal interface code to reference BusName.
    //          Text adaption from Java interop code requirement.
    // Returns:
    //----------------------------------------------------------------------------
    String ISIDestinationAddress.BusName
    {
      get { return busName_ ; }
    }


    /// <summary>
    /// The result is worked out from the name on first read and then cached. The name is set only
    /// in the constructor, so the cached value stays correct.
    /// </summary>
    bool ISIDestinationAddress.IsTemporary
    {
      get
      { //we will hold this as a field always ok.
        if (!temporarySet_)
        {
          // The names of temporary queues and topics start with "_Q" or "_T". The match is ordinal
          // and case-sensitive. A null name throws here.
          if (destinationName_.StartsWith(TEMPORARY_QUEUE_DESTINATION_PREFIX) ||
              destinationName_.StartsWith(TEMPORARY_TOPIC_DESTINATION_PREFIX))
          {
            temporary_ = true;
          }
          else
          {
            temporary_ = false;
          }
          temporarySet_ = true;
        }

        return temporary_;
      }
    }


    //----------------------------------------------------------------------------
    // Method: DestinationName
    // Purpose: Gets the destination name
    // Returns: the destination name
    //----------------------------------------------------------------------------
    public String DestinationName
    {
      get { return destinationName_ ; }
    }

    //----------------------------------------------------------------------------
    // Method: MulticastEnabled
    // Purpose: Sets multicast enabled flag
    // Returns:
    //----------------------------------------------------------------------------
    public bool MulticastEnabled
    {
      get { return multicastEnabled_ ; }
      set { multicastEnabled_ = value ; }
    }

    //----------------------------------------------------------------------------
    // Method: ReliableMulticast
    // Purpose: Sets reliable multicast flag
    // Returns:
    //----------------------------------------------------------------------------
    public bool ReliableMulticast
    {
      get { return reliableMulticast_ ; }
      set { reliableMulticast_ = value ; }
    }

    //----------------------------------------------------------------------------
    // Method: GetHashCode, Equals and ToString for testability
    // Purpose: IJsDestinationAddress defines a resonable clone of the Java SIDestinationAddress interface.
    //            General contract of the hashCode method:
    //            If two objects are equal according to the equals method, then calling the hashCode method on 
    //            each of the two objects must produce the same integer result.
    // Returns: int
    //----------------------------------------------------------------------------
    public override int GetHashCode()
    {
      // The hash uses the name and the bus name but not the ME id. Equal addresses therefore hash
      // the same even if an ME id is set later through the ME setter.
      int result = 0 ;

      if (destinationName_ != null)
      {
        result = destinationName_.GetHashCode() ;
      }

      // Adding the two hashes means swapping the name and the bus name gives the same hash. Equals
      // still tells such pairs apart.
      if (busName_ != null)
      {
        result += busName_.GetHashCode() ;
      }

      return result ;
    }

    //----------------------------------------------------------------------------
    // Method: Equals
    // Purpose: Compares destination name, bus name and ME.
    // Parms:   2 objects
    // Returns:  bool
    //----------------------------------------------------------------------------
    public override bool Equals(object obj)
    {
      if (this == obj)
      {
        return true;
      }

      if (obj == null)
      {
        return false;
      }

      if (obj.GetType() != this.GetType())
      {
        return false;
      }

      // The hash check is a quick reject only. Matching hashes still fall through to the
      // field-by-field comparison.
      if (obj.GetHashCode() != this.GetHashCode())
      {
        return false;
      }

      JsDestinationAddressImpl otherImpl = (JsDestinationAddressImpl)obj;

      // Reference inequality alone is not enough. Two distinct string instances with the same text
      // must still compare as equal.
      if (otherImpl.DestinationName != destinationName_)
      {
        if (destinationName_ == null ||
            !destinationName_.Equals(otherImpl.DestinationName))
        {
          return false;
        }
      }

      if (otherImpl.busName_ != busName_)
      {
        if (busName_ == null ||
            !busName_.Equals(otherImpl.busName_))
        {
          return false;
        }
      }

      // Two null ME ids count as a match. A null on just one side does not.
      if (meId_ == otherImpl.ME)
      {
        return true;
      }

      return meId_ != null && meId_.Equals(otherImpl.ME);
    }

    //----------------------------------------------------------------------------
    // Method: ToString()
    // Purpose: For additional testability we'll define this.
    //            Note that equal objects do not produce the same result - for this
    //            class at least. It is not 100% necessary that this method be overidden.
    // Returns:  String
    //----------------------------------------------------------------------------
    public override String ToString()
    {
      StringBuilder buffer = new StringBuilder() ;

      buffer.Append("[ ") ;
      buffer.Append(destinationName_) ;
      buffer.Append(", ") ;
      buffer.Append(localOnly_) ;
      buffer.Append(", ") ;
      buffer.Append(meId_ == null ? null : meId_.ToString()) ;
      buffer.Append(", ") ;
      buffer.Append(busName_) ;
      buffer.Append(" ]") ;

      return buffer.ToString() ;
    }
  }
}
