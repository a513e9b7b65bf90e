namespace IBM.XMS.Impl
{
  using System;
  using IBM.XMS.Util;
  using System.Collections;
  using IBM.XMS.Core;
  using System.Text;

  // This class and its subclasses are implemented as full interface
  // implementations, because we need to manage the caching of the
  // encoded destination ourselves

  // This class represents both XMSQueue and XMSTopic - they both
  // use much the same logic for encoding.

  internal class Destination : PropertyContext,
                               IDestination
  {
    // Trace
    private static readonly TraceComponent tc = Tr.Register(
                                           typeof(Destination),
                                           "XmsExternal",
                                           "amqmxmsstd.NLS.CWSIAXMSMessages");

    static Destination()
    {
      if (tc.DebugEnabled) Tr.Debug(tc, "@(#) 1.34 clients/dotnetclient/src/code/XmsImpl/Impl/DestinationImpl.cs, netClient, nn00 09/11/12 07:06:00");
    }

    protected PropertyContextAccessorMap propAccessors =
                                        new PropertyContextAccessorMap();
    private Hashtable properties_;

    // The cached encoded version of this destination.
    private string cachedEncodedString_ = null;
    private byte[] cachedEncodedBytes_ = null;

    // Cached partial destinations
    private string cachedPartialEncodedString_ = null;
    private byte[] cachedPartialEncodedBytes_ = null;

    // Cached destination addresses
    private ISIDestinationAddress producerDestinationAddress_ = null;
    private ISIDestinationAddress consumerDestinationAddress_ = null;

    // Cached values from constructor args.
    private ConnectionType connType_;

    // Destination encoding Utilities
    private IMessageDestEncodingUtils destEncoder_;

    public const string DEST_STEM = "dest";
    // provider-specific URI prefix
    public const string DEST_PREFIX = DEST_STEM + NAME_SEPARATOR;
    // constant to separate an URI scheme from following URI elements
    internal const String NAME_SEPARATOR = "://";

    // Constructor just initializes the map we store properties in.
    internal Destination(ConnectionType connType)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Destination()");

        // A synchronized wrapper is used because the property map is read and written through many
        // accessors. CopyOfProperties also locks on this same object while copying it.
        properties_ = Hashtable.Synchronized(new Hashtable());
        // -2 is the value DeliveryMode reports when nothing is set. Storing it here keeps getter
        // and map consistent from construction onwards.
        properties_["deliveryMode"] = -2;
        if (connType == ConnectionType.WPM)
        {
          // Only WPM connections carry read-ahead. -1 matches the value ReadAhead returns when the
          // key is absent.
          properties_["XMSC_WPM_READ_AHEAD"] = -1;
        }

        // Cache initialisation from constructor args.
        connType_ = connType;
        // The encoder must be obtained before the accessor mappings are added and before any
        // encoding, since defaults and byte forms both depend on it.
        destEncoder_ = MsgDestEncodingUtils.GetInstance(connType_);

        // Now we have the dest encoding utils which may be Version3 specific,
        // we can build the property accessors map.
        propAccessors.AddMapping(this, "deliveryMode",
          "DeliveryMode",
          typeof(System.Int32));

        propAccessors.AddMapping(this, "timeToLive",
          "TimeToLive",
          typeof(System.Int64));

        propAccessors.AddMapping(this, "priority",
          "Priority",
          typeof(System.Int32));

        // All destination property setters/getters defined for *all* messaging
        // modes, e.g. Multicast, are in DestinationImpl.cs so cannot have
        // mode specific setters/getters.
        // As Multicast is a new 7.1 defined destination property we can
        // specify this getter/setter exists only for WMQI connections.

        if (connType_ == ConnectionType.WPM)
        {
          // Map the BUS name.
          propAccessors.AddMapping(this, "busName",
                                   "BusName",
                                   typeof(System.String));
        }
        else if (connType_ == ConnectionType.WMQI)
        {
          // Map the Multicast destination property.
          propAccessors.AddMapping(this, "multicast",
                                   "Multicast",
                                   typeof(System.Int32));
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "Destination(): Caught exception: " + e);

        FFDCFilter.ProcessException(e,
                        "IBM.XMS.Impl.Destination.Destination",
                        "XMS_IMPL_1");

        throw;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Destination()");
      }
    }

    // Implements the methods to get/set Integer and Long properties
    public override Object GetObjectProperty(string name)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty()");
        if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): name = " + name);

        CheckPropName(name,"GetObjectProperty");

        // try the registered accessors
        Object propVal = null;
        // Registered accessors take precedence over the raw map. For example, "priority" returns
        // -2 when unset instead of null.
        if (!propAccessors.ExecuteGet(name, out propVal))
        {
          // default behaviour
          propVal = properties_[name];
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): value = " + (propVal==null?null:propVal.ToString()));
        return propVal;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty()");
      }
    }

    // Implements the method to set XMS Named properties
    public override void SetObjectProperty(string name, Object value)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectProperty()");
        if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): name = " + name);
        if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): value = " + (value==null?null:value.ToString()));

        CheckPropName(name,"SetObjectProperty");

        // Code below allows user to specify deliveryMode using the constants defined
        // in the DeliveryMode class. As these constants are themselves ints,
        // specified by the JMS and XMS specifications, this typecheck is only
        // required here, where we have a single location for specifying
        // the deliveryMode.
        if (name.Equals("deliveryMode") && (value is DeliveryMode))
        {
          if ((DeliveryMode)value == IBM.XMS.DeliveryMode.Persistent)
          {
            value = 2;
          }
          else if ((DeliveryMode)value == IBM.XMS.DeliveryMode.NonPersistent)
          {
            value = 1;
          }
        }

        // try the accessors
        if (!propAccessors.ExecuteSet(name, value))
        {
          // default behaviour
          UpdateProperty(name, value);
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty()");
      }
    }

    // Internal destination methods for JMS support below

    //-------------------------------------------------------------------------
    // Property: IsProducerTypeCheck
    //-------------------------------------------------------------------------
    protected internal bool IsProducerTypeCheck
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "IsProducerTypeCheck.get_()");

        bool toReturn = true;

        // If there's a frp then the producer will use this instead of
        // just the destination name.

        StringArrayWrapper frp =
                      (StringArrayWrapper)properties_["forwardRP"];

        // A forward routing path only disables the producer type check when it has at least one
        // entry. A wrapper with an empty list still leaves the check on.
        if (frp!=null)
        {
          IList frpList = frp.MsgForwardRoutingPath;

          if (frpList!=null && frpList.Count>0)
          {
            toReturn = false;
          }
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "IsProducerTypeCheck.get_(): returning : " +
                        toReturn.ToString());
        if (tc.EntryEnabled) Tr.Exit(tc, "IsProducerTypeCheck.get_()");

        return toReturn;
      }
    }

    //-------------------------------------------------------------------------
    // Property: ProducerDestName
    //-------------------------------------------------------------------------
    protected internal string ProducerDestName
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ProducerDestName.get_()");

        string prodDestName = null;
        StringArrayWrapper frp = (StringArrayWrapper)properties_["forwardRP"];

        if (frp==null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ProducerDestName.get_(): No forward routing path to examine.");

          prodDestName = this.DestName;
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ProducerDestName.get_(): There is a forward routing path to examine.");

          // With a forward routing path, the producer sends to the path's first address rather
          // than to this destination's own name.
          ISIDestinationAddress firstElementOfFRP = frp.ProducerSIDestAddress;

          if (firstElementOfFRP != null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Using first element of FRP as producer dest name");

            prodDestName = firstElementOfFRP.DestinationName;
          }
          else
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "ProducerDestName.get_(): FRP is empty = use original dest name.");

            prodDestName = this.DestName;
          }
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "ProducerDestName.get_(): returning: " + prodDestName);
        if (tc.EntryEnabled) Tr.Exit(tc, "ProducerDestName.get_()");

        return prodDestName;
      }
    }

    //-------------------------------------------------------------------------
    // Property: ConsumerDestName
    //-------------------------------------------------------------------------
    protected string ConsumerDestName
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ConsumerDestName.get_()");

        string consumerDestName = this.DestName;

        if (tc.DebugEnabled) Tr.Debug(tc, "ConsumerDestName.get_(): Returning: " + consumerDestName);
        if (tc.EntryEnabled) Tr.Exit(tc, "ConsumerDestName.get_()");

        return consumerDestName;
      }
    }


    //-------------------------------------------------------------------------
    // Property: ConvertedFRP, ConvertedRRP
    //-------------------------------------------------------------------------
    // Helper method to convert the FRP/RRP into a form that is compatable
    // with PropertyContext. The conversion is broken due to WMQ not supporting
    // the exchange of these paths in the format that XMS spec requires, so
    // we store them in the dest hashtable in an XMS Format, but when we send
    // them to WMQ we need some way of converting them to WMQ format.

    protected internal IList ConvertedFRP
    {
      get
      {
        StringArrayWrapper frp =
                      (StringArrayWrapper)properties_["forwardRP"];

        IList result = null;

        if (frp!=null)
        {
          result = frp.MsgForwardRoutingPath;
        }

        return result;
      }
    }

    protected internal IList ConvertedRRP
    {
      get
      {
        StringArrayWrapper rrp =
                      (StringArrayWrapper)properties_["reverseRP"];

        IList result = null;

        if (rrp!=null)
        {
          result = rrp.CorePath;
        }

        return result;
      }
    }

    //-------------------------------------------------------------------------
    // Property: Name
    //-------------------------------------------------------------------------
    // This is a public property
    public virtual string Name
    {
      get { return DestName; }
      set { DestName = value; }
    }

    //-------------------------------------------------------------------------
    // Property: DestName
    //-------------------------------------------------------------------------
    internal string DestName
    {
      get { return (string)properties_["DEST_NAME"]; }
      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "DestName.set()");

          if (tc.DebugEnabled) Tr.Debug(tc, "DestName.set(): New dest name = " + value);

          // Both null and "" are rejected, so an explicitly set name is never empty. An unset name
          // still reads back as null.
          if (value == null || value == "")
          {
            throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                      "INVALID_VALUE_CWSIA0281",
                      new object [] {
                                      "Name",
                                      value
                                    },
                      null,
                      this);
          }

          UpdateProperty("DEST_NAME", value);
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "DestName.set()");
        }
      }
    }

    //-------------------------------------------------------------------------
    // Property: DestDiscrim
    //-------------------------------------------------------------------------
    public string DestDiscrim
    {
      get { return (string)properties_["DEST_DISCRIM"]; }
      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "DestDiscrim.set()");

          if (tc.DebugEnabled) Tr.Debug(tc, "DestDiscrim.set(): New dest. discrim. = " + value);

          UpdateProperty("DEST_DISCRIM", value);
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "DestDiscrim.set()");
        }
      }
    }

    // -----------------------------------------------------------------------
    // "Static" methods - want to call as if they were static methods of this
    // class, from other classes - normal convention would be for the caller
    // to create an instance of this dest; however, this method is
    // needed prior to any caller constructing an instance of this dest.
    // -----------------------------------------------------------------------

    internal static void CheckNativeInstance(IDestination destination)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CheckNativeInstance(Destination)");

        // Check if the object is valid
        if (destination == null)
        {
          throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                    "INVALID_VALUE_CWSIA0281",
                    new object[] {
                                    "Destination",
                                    destination
                                  },
                    null,
                    typeof(Destination),
                    tc, null);
        }

        // Only this library's own Destination type is accepted. Other IDestination implementations
        // fail with the same error as null.
        if (!(destination is Destination))
        {
          throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                    "INVALID_VALUE_CWSIA0281",
                    new object[] {
                                    "Destination",
                                    destination
                                  },
                    null,
                    typeof(Destination),
                    tc, null);
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CheckNativeInstance(Destination)");
      }
    }


    //-------------------------------------------------------------------------
    // Property: CopyOfProperties
    //-------------------------------------------------------------------------
    internal IDictionary CopyOfProperties
    {
      get
      {
        lock (properties_)
        {
          // The copy is taken under the wrapper's lock so that concurrent writers cannot change
          // the table while it is being copied.
          return new Hashtable(properties_);
        }
      }
    }

    //-------------------------------------------------------------------------
    // Method: InvalidateCache
    //-------------------------------------------------------------------------
    protected void InvalidateCache()
    {
      this.cachedEncodedString_ = null;
      this.cachedPartialEncodedString_ = null;
      this.cachedPartialEncodedBytes_ = null;
      this.cachedEncodedBytes_ = null;

      this.producerDestinationAddress_ = null;
      this.consumerDestinationAddress_ = null;
    }

    //-------------------------------------------------------------------------
    // Method: FullEncode
    // String encoding of the dest for Pub/Sub use.
    //-------------------------------------------------------------------------
    internal string FullEncode()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "FullEncode");

      String encodedValue = null;

      // handle cached version.
      if (null != this.cachedEncodedString_)
      {
        encodedValue = this.cachedEncodedString_;
      }
      else
      {
        // The encoding works on a copy because EncodeMap removes entries. Encoding the live map
        // directly would strip DEST_NAME and defaults from the destination itself.
        IDictionary destProps = this.CopyOfProperties;
        encodedValue = EncodeMap(destProps);
        // The cached string is cleared by InvalidateCache on every change that goes through
        // UpdateProperty or the routing-path setters. Direct writes to properties_ made elsewhere
        // (for example through the _InhibitDestination setter) do not clear it.
        this.cachedEncodedString_ = encodedValue;
      }

      if (tc.DebugEnabled) Tr.Debug(tc, "FullEncode(): Returning: " + encodedValue);
      if (tc.EntryEnabled) Tr.Exit(tc, "FullEncode");

      return encodedValue;

    }

    // Alternative encoding which returns an array of bytes. This method is
    // preferred when the encoded dest is going to across Native<>Java bridge
    // as it's then treated as a byte[] in Java, and native strings are only
    // supported using UTF8 in the bridge, and that isn't correct for many uses
    // of the encoded destination.
    internal byte[] FullEncodeToBytes()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "FullEncodeToBytes");

      // A null cache means "not yet computed". The cached array itself is returned to every
      // caller, so a caller that modifies it also changes the cached value.
      if (null == this.cachedEncodedBytes_)
      {
        cachedEncodedBytes_ =
          destEncoder_.GetMessageRepresentationFromDest (this,true);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "FullEncodeToBytes");

      return cachedEncodedBytes_;
    }


    // This method is required because the String returned from IDictionary->ToString()
    // contains spaces etc, and that is not acceptable as a Destination encoded format.
    private string EncodeMap(IDictionary destProps)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "EncodeMap()");

      // Process the properties for publication - i.e. error
      // checking/conversion etc. Conversions for interop / micro-broker support
      // are make using the interop code.
      destProps = PropertyMapper.XmsToNative(destProps, connType_, PropertyMapper.ObjectType.DestinationURI);

      // Compose the encoded string.
      StringBuilder encodedStr = new StringBuilder("");

      // So we don't return destination properties that have been set to their default value
      // we need to remove them.
      Hashtable destPropsToUsePostDefaultFilter = new Hashtable();

      // Iterate over each entry for the Dest
      IEnumerator itrDestKeys = destProps.Keys.GetEnumerator();
      ArrayList defaultPropsToRemove = new ArrayList();

      while (itrDestKeys.MoveNext())
      {
        String key = (String)itrDestKeys.Current;
        Object val = destProps[key];

        if (val is String)
        {
          val = URIDestinationCreator.EscapeValueString((String)val);
        }

        // Initial cut of filtering reoved default and null properties from the URI representation.
        Object defVal = destEncoder_.GetDefaultPropertyValue(key);

        // A property is dropped when it matches the encoder's default, or when both the default
        // and the value are null. For example, deliveryMode starts at -2; if -2 is also the
        // default it never appears in the URI.
        if ((null == defVal && null == val) || (null != defVal && defVal.Equals(val)))
        {
          //Collecting properties to remove
          defaultPropsToRemove.Add(key);
        }
        // Another round of filtering because MQ has some properties on the queue that are defaulted.
        // And means not encoding a queue includes a 'targetClient=1' attribute.
        else if ( (this is Queue) && (key!="DEST_NAME") )
        {
          destPropsToUsePostDefaultFilter[key] = val;
        }
        else if ( (this is Topic) && (key!="DEST_DISCRIM") && (key!="DEST_NAME") &&
                  ("Default.Topic.Space".Equals(val)==false) &&
                  (val!=null) )
        {
          destPropsToUsePostDefaultFilter[key] = val;
        }
      }

      // Keys are gathered first and removed only afterwards, because removing entries from
      // destProps while its key enumerator is running would invalidate the enumerator.
      for (int i=0; i < defaultPropsToRemove.Count; i++)
      {
        destProps.Remove(defaultPropsToRemove[i]);
      }

      // Then print out what's left to the dest encoding.

      IEnumerator propKeys = destPropsToUsePostDefaultFilter.Keys.GetEnumerator();

      String subName="";
      String topicSpace="";

      if (this is Queue)
      {
        encodedStr.Append("queue://");

        // DEST_NAME is read from destProps after the default filter has run. If the name matched
        // its default it has already been removed, and the path becomes empty.
        Object val = destProps["DEST_NAME"];
        destProps.Remove("DEST_NAME");
        subName = (String)val;

        if (subName == null)
        {
          subName = "";
        }

        subName = URIDestinationCreator.EscapeDestName(subName);

        if (destPropsToUsePostDefaultFilter.Count > 0)
        {
          encodedStr.Append(subName);
          encodedStr.Append("?");
        }
        else
        {
          encodedStr.Append(subName);
        }
      }
      else if (this is Topic)
      {
        encodedStr.Append("topic://");

        Object val = destProps["DEST_DISCRIM"];
        destProps.Remove("DEST_DISCRIM");
        subName = (String) val;

        Object val2 = destProps["DEST_NAME"];
        destProps.Remove("DEST_NAME");
        topicSpace = (String) val2;

        if (subName == null)
        {
          subName = "";
        }

        if (topicSpace == null)
        {
          topicSpace = "";
        }

        subName = URIDestinationCreator.EscapeDestName(subName);
        topicSpace = URIDestinationCreator.EscapeValueString(topicSpace);

        encodedStr.Append(subName);

        // This compares the escaped topic space with "Default.Topic.Space". If escaping changes
        // that text, the default space would be written out explicitly.
        if (!"Default.Topic.Space".Equals(topicSpace))
        {
          encodedStr.Append("?topicSpace=");
          encodedStr.Append(topicSpace);

          if (destPropsToUsePostDefaultFilter.Count > 0)
          {
            encodedStr.Append("&");
          }
        }
        else
        {
          if (destPropsToUsePostDefaultFilter.Count > 0)
          {
            encodedStr.Append("?");
          }
          // else then no URI params follow so nothing required.
        }

      }
      else
      {
        // We don't know how to encode this type of destination to a array of bytes.
        if (tc.EntryEnabled) Tr.Debug(tc, "Destination in question is neither a JmsQueue of JmsTopic");
      }

      // If the destination is neither Queue nor Topic, no scheme or path is written, but any
      // filtered parameters are still appended.
      int count = 0;
      while (propKeys.MoveNext())
      {
        String key = (String) propKeys.Current;
        Object val = destPropsToUsePostDefaultFilter[key];

        encodedStr.Append(key);

        encodedStr.Append("=");

        encodedStr.Append(val);

        // Separators go only between parameters: with 3 parameters, count reaches 1 and 2 before
        // an "&" is added, and no "&" follows the last one.
        if ((++count) < destPropsToUsePostDefaultFilter.Count)
        {
          encodedStr.Append("&");
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "EncodeMap()");

      return encodedStr.ToString();
    }


    //-------------------------------------------------------------------------
    // Method: PartialEncode
    // String encoding of the dest for pub/sub use.
    //-------------------------------------------------------------------------
    internal string PartialEncode()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "PartialEncode()");

      String encodedValue = null;

      // handle cached version.
      if (null != this.cachedPartialEncodedString_)
      {
        encodedValue = this.cachedPartialEncodedString_;
      }
      else
      {
        // The partial form leaves out names, priority, time-to-live and routing paths. What
        // remains is only the per-destination settings shared by receivers.
        IDictionary destProps = this.CopyOfProperties;

        // We want the partial everything apart from the names

        destProps.Remove("DEST_NAME");
        destProps.Remove("DEST_DISCRIM");
        destProps.Remove("priority");
        destProps.Remove("timeToLive");
        destProps.Remove("forwardRP");
        destProps.Remove("reverseRP");

        encodedValue = EncodeMap(destProps);
        this.cachedPartialEncodedString_ = encodedValue;
      }

      if (tc.DebugEnabled) Tr.Debug(tc, "PartialEncode(): Returning: " + encodedValue);
      if (tc.EntryEnabled) Tr.Exit(tc, "PartialEncode()");

      return encodedValue;
    }

    // Alternative encoding which returns an array of bytes. This method is
    // preferred when the encoded dest is going to across Native<>Java bridge
    // as it's then treated as a byte[] in Java, and native strings are only
    // supported using UTF8 in the bridge, and that isn't correct for many uses
    // of the encoded destination.
    //
    // Used to encode the *Partial* destination objects, e.g. to be
    // passed to a WPM connection MessageConsumer.
    internal byte[] PartialEncodeToBytes()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "PartialEncodeToBytes");

      if (null == this.cachedPartialEncodedBytes_)
      {
        cachedPartialEncodedBytes_ =
          destEncoder_.GetMessageRepresentationFromDest(this,false);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "PartialEncodeToBytes");

      return cachedPartialEncodedBytes_;
    }


    //-------------------------------------------------------------------------
    // Method: Equals
    //-------------------------------------------------------------------------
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

      if (GetType() != obj.GetType())
      {
        return false;
      }

      Destination other = (Destination) obj;

      if (properties_ == other.properties_)
      {
        return true;
      }

      // Equality requires the same concrete type and the same set of keys with Object.Equals-equal
      // values. Wrapped routing paths compare using StringArrayWrapper's own Equals.
      if (properties_ != null && properties_.Count == other.properties_.Count)
      {
        IDictionaryEnumerator enu = (IDictionaryEnumerator) properties_.GetEnumerator();

        bool retVal = true;

        while( enu.MoveNext() && retVal != false )
        {
          if ( (!(other.properties_.ContainsKey(enu.Key)))
                || ( Object.Equals(other.properties_[enu.Key], properties_[enu.Key]) == false ) )
          {
            retVal = false;
          }
        }

        return retVal;
      }
      else
      {
        return false;
      }
    }

    //-------------------------------------------------------------------------
    // Method: GetHashCode
    //-------------------------------------------------------------------------
    public override int GetHashCode()
    {
      if (properties_ != null)
      {
        // The hash is built from the keys and the destination name, which Equals also compares,
        // so destinations that Equals calls equal give equal hash codes.
        int hash = 0;
        lock (properties_)
        {
          foreach (object key in properties_.Keys)
          {
            hash ^= key.GetHashCode();
          }
          object destName = properties_["DEST_NAME"];
          if (destName != null)
          {
            hash ^= destName.GetHashCode() * 31;
          }
        }
        return hash;
      }
      else
      {
        return 0;
      }
    }

    //-------------------------------------------------------------------------
    // Destination Properties
    //-------------------------------------------------------------------------

    public int DeliveryMode
    {
      get
      {
        Object delivMode = properties_["deliveryMode"];

        if (delivMode != null)
        {
          return (Int32)delivMode;
        }
        else
        {
          return -2;
        }
      }
      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "DeliveryMode.set()");

          if (tc.DebugEnabled) Tr.Debug(tc, "DeliveryMode.set(): value = " + value.ToString());

          // On WPM, -1 is treated the same as "unset" (-2).
          if ((connType_ == ConnectionType.WPM) &&
              (value == -1))
          {
            value = -2;
          }

          // Only -2 (unset), 1 (non-persistent) and 2 (persistent) are stored. Any other value
          // throws, and the previous value is kept.
          if( value == -2 ||
              value == 1 ||
              value == 2)
          {
            UpdateProperty("deliveryMode", value);
          }
          else
          {
            throw XMSErrUtils.NewException(typeof(XMSException),
                      "INVALID_VALUE_CWSIA0281",
                      new object[] {
                                      "DeliveryMode",
                                      value
                                    },
                      null,
                      this,
                      tc, null);
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "DeliveryMode.set()");
        }
      }
    }

    public long TimeToLive
    {
      get
      {
        Object timeToLive = properties_["timeToLive"];

        if (timeToLive != null)
        {
          return (Int64)timeToLive;
        }
        else
        {
          return -2L;
        }
      }
      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.set()");

          if (tc.DebugEnabled) Tr.Debug(tc, "TimeToLive.set(): value = " + value.ToString());

          // -2 clears the entry so that the getter reports -2 again. All other accepted values are
          // stored boxed as Int64.
          if (value == -2L)
          {
            UpdateProperty("timeToLive", null);
          }
          else if(value >=0 && value <= 9191815209357175807L)
          {
            UpdateProperty("timeToLive", (System.Int64)value);
          }
          else
          {
            throw XMSErrUtils.NewException(typeof(XMSException),
                      "INVALID_VALUE_CWSIA0281",
                      new object[] {
                                      "TimeToLieve",
                                      value
                                    },
                      null,
                      this,
                      tc, null);
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.set()");
        }
      }
    }

    public int Priority
    {
      get
      {
        Object priority = properties_["priority"];

        if (priority != null)
        {
          return (Int32)priority;
        }
        else
        {
          return -2;
        }
      }
      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "Priority.set()");

          if (tc.DebugEnabled) Tr.Debug(tc, "Priority.set(): value = " + value.ToString());

          // -2 and -1 both clear the priority, so afterwards the getter returns -2 rather than -1.
          if(value == -2 ||
            value == -1)
          {
            UpdateProperty("priority", null);
          }
          else if(value >= 0 && value <= 9)
          {
            UpdateProperty("priority", (System.Int32)value);
          }
          else
          {
            throw XMSErrUtils.NewException(typeof(XMSException),
                      "INVALID_VALUE_CWSIA0281",
                      new object[] {
                                      "priority",
                                      value
                                    },
                      null,
                      this,
                      tc, null);
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "Priority.set()");
        }
      }
    }

    // readahead attribute on Destination
    public int ReadAhead
    {
      get
      {
        if (properties_.Contains("XMSC_WPM_READ_AHEAD"))
          return (int)properties_["XMSC_WPM_READ_AHEAD"];
        else
          return -1;
      }
      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "ReadAhead.set()");
          if (tc.DebugEnabled) Tr.Debug(tc, "ReadAhead.set(): value = " + value.ToString());

          // -1, 0 and 1 are valid on every connection type, but are stored only on WPM. On other
          // connection types a valid value is silently dropped.
          if (-1 != value &&
              1 != value &&
              0 != value)
          {
            throw XMSErrUtils.NewException(typeof(XMSException),
                      "INVALID_VALUE_CWSIA0281",
                      new object[] {
                                      "readAhead",
                                      value
                                    },
                      null,
                      this,
                      tc, null);
          }

          //Setting this property for WPM Connections only
          if (connType_ == ConnectionType.WPM)
          {
            UpdateProperty("XMSC_WPM_READ_AHEAD", value);
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ReadAhead.set()");
        }
      }
    }

    public string[] ForwardRoutingPath
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ForwardRoutingPath.get_()");

        StringArrayWrapper arrayWrap =
                      (StringArrayWrapper)properties_["forwardRP"];

        string[] result = null;

        if (arrayWrap!=null)
        {
          result = arrayWrap.Array;
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ForwardRoutingPath.get_(): Returning String[]: " + result);

          if (result!=null)
          {
            Tr.Debug(tc, "ForwardRoutingPath.get_():     length: " + result.Length);
            for (int i=0;i<result.Length;i++)
            {
              Tr.Debug(tc, "ForwardRoutingPath.get_():     elt["+i+"]: " + result[i]);
            }
          }
        }
        if (tc.EntryEnabled) Tr.Exit(tc, "ForwardRoutingPath.get_()");

        return result;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ForwardRoutingPath.set_()");

        try
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ForwardRoutingPath.set_(): Param: " + value);
            if (value!=null)
            {
              Tr.Debug(tc, "ForwardRoutingPath.set_(): size: " + value.Length);
              for (int i=0;i<value.Length;i++)
              {
                Tr.Debug(tc, "ForwardRoutingPath.set_(): elt["+i+"]: " + value[i]);
              }
            }
          }

          // An empty array is treated like null, which removes the path.
          if (value!=null && value.Length==0) { value =null; }

          // NULL must be the same as zero length array.
          // Any null items in the array are rejected

          if (value!=null)
          {
            for (int loop=0; loop<value.Length; loop++)
            {
              if (value[loop]==null)
              {
                if (tc.DebugEnabled) Tr.Debug(tc, "ForwardRoutingPath.set_(): Element " + loop + " of the array is null.");

                throw XMSErrUtils.NewException(typeof(XMSException),
                                               "INVALID_VALUE_CWSIA0281",
                                               new object[] {
                                                 "value["+loop+"]",
                                                 value
                                               },
                                               null,
                                               this,
                                               tc, null);
              }
            }
          }

          // The cache is cleared here directly because the path is written to properties_ without
          // going through UpdateProperty.
          InvalidateCache();

          if (value!=null)
          {
            // The wrapper is built with the current DestName, so the name should be set before the
            // path.
            properties_["forwardRP"] = StringArrayWrapper.Create(value, DestName);
          }
          else
          {
            properties_.Remove("forwardRP");
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ForwardRoutingPath.set_()");
        }
      }
    }


    // Configures our underlying fields to have the routing paths of the
    // destination that is the 'final destination' of the fwdPath parameter.
    // The underlying paths (namely DEST_NAME, BUS_NAME and FRP fields)
    // are based on the value of the last item in the array.
    // If the array length is 1 then do not set up any FRP values at all.
    public void ConfigureDestinationFromRoutingPath(System.Collections.IList fwdPath)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ConfigureDestinationFromRoutingPath(IList)");

        if (tc.DebugEnabled) Tr.Debug(tc, "param: " + fwdPath);

        // Any invalidating needs to be done before we call the property
        // setters for changing the underlying destination names / bus names.

        InvalidateCache();

        if (fwdPath!=null && fwdPath.Count>0)
        {
          int finalDestIndex = fwdPath.Count -1;

          // Every element must be an ISIDestinationAddress, otherwise the cast throws. Only the
          // last element sets DestName and BusName.
          ISIDestinationAddress siDestAddr = (ISIDestinationAddress)fwdPath[finalDestIndex];

          string destName = siDestAddr.DestinationName;
          // This goes through the DestName setter, so a null or empty name in the final address
          // throws, leaving the cache already cleared and the path unchanged.
          DestName = destName;

          string busName = siDestAddr.BusName;
          BusName = busName;

          // A single-entry path only renames the destination; it sets no FRP. An existing
          // forwardRP is also kept in that case, because it is removed only in the else branch.
          if (fwdPath.Count>1)
          {
            properties_["forwardRP"] = new StringArrayWrapper(fwdPath);
          }
        }
        else
        {
          // When the given fwdPath is null then make no changes to dest name,.
          // Remove any FRP that may already exist, the assumption is that the
          // path has been made either retrieved by or set on the message and then
          // read back.

          properties_.Remove("forwardRP");
        }

      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ConfigureDestinationFromRoutingPath(IList)");
      }
    }

    public string[] ReverseRoutingPath
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ReverseRoutingPath.get_()");

        StringArrayWrapper arrayWrap =
                      (StringArrayWrapper)properties_["reverseRP"];

        string[] result = null;

        if (arrayWrap!=null)
        {
          result = arrayWrap.Array;
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ReverseRoutingPath.get_(): Returning String[]: " + result);

          if (result!=null)
          {
            Tr.Debug(tc, "ReverseRoutingPath.get_():     length: " + result.Length);
            for (int i=0;i<result.Length;i++)
            {
              Tr.Debug(tc, "ReverseRoutingPath.get_():     elt["+i+"]: " + result[i]);
            }
          }
        }
        if (tc.EntryEnabled) Tr.Exit(tc, "ReverseRoutingPath.get_()");

        return result;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ReverseRoutingPath.set_()");

        try
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ReverseRoutingPath.set_(): Param: " + value);
            if (value!=null)
            {
              Tr.Debug(tc, "ReverseRoutingPath.set_(): size: " + value.Length);
              for (int i=0;i<value.Length;i++)
              {
                Tr.Debug(tc, "ReverseRoutingPath.set_(): elt["+i+"]: " + value[i]);
              }
            }
          }

          if (value!=null && value.Length==0) { value =null; }

          // NULL must be the same as zero length array.
          // Any null items in the array are rejected

          if (value!=null)
          {
            for (int loop=0; loop<value.Length; loop++)
            {
              if (value[loop]==null)
              {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReverseRoutingPath.set_(): Element " + loop + " of the array is null.");

                throw XMSErrUtils.NewException(typeof(XMSException),
                                               "INVALID_VALUE_CWSIA0281",
                                               new object[] {
                                                 "value["+loop+"]",
                                                 value
                                               },
                                               null,
                                               this,
                                               tc, null);
              }
            }
          }

          InvalidateCache();

          if (value!=null)
          {
            properties_["reverseRP"] = StringArrayWrapper.Create(value, DestName);
          }
          else
          {
            properties_.Remove("reverseRP");
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ReverseRoutingPath.set_()");
        }
      }
    }

    //-------------------------------------------------------------------------
    // Property: _InhibitDestination
    //-------------------------------------------------------------------------
    public bool _InhibitDestination
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "_InhibitDestination.get_()");

        bool toReturn = false;

        if (properties_["XMSC_WPM_INHIBIT_DESTINATION"] != null)
        {
          toReturn = true;
        }

        if (tc.EntryEnabled) Tr.Debug(tc, "_InhibitDestination.get_(): Returning inhibit state: " + toReturn);
        if (tc.EntryEnabled) Tr.Exit(tc, "_InhibitDestination.get_()");

        return toReturn;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "_InhibitDestination.set_()");

        if (tc.DebugEnabled) Tr.Debug(tc, "_InhibitDestination.set_(): inhibit state: " + value);

        if (value==true)
        {
          // Only the presence of the key matters; the getter ignores the stored value. This write
          // bypasses UpdateProperty, so cached encodings are not cleared.
          properties_["XMSC_WPM_INHIBIT_DESTINATION"] = "yes";
        }
        else
        {
          properties_.Remove("XMSC_WPM_INHIBIT_DESTINATION");
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "_InhibitDestination.set_()");
      }
    }


    //-------------------------------------------------------------------------
    // Multicast property
    //-------------------------------------------------------------------------
    public int Multicast
    {
      get
      {
        Object mcast = properties_["multicast"];

        // V7.1 - new destination URI attribute allows you to not specify
        // multicast in the URI. Instead the default value, -1, will be set.
        if (mcast == null)
        {
          // A null entry reads as -1.
          mcast = -1;
        }

        return (Int32)mcast;
      }
      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "Multicast.set()");

          if (tc.DebugEnabled) Tr.Debug(tc, "Multicast.set(): value = " + value.ToString());

          // Only -1, 0, 3, 5 and 7 are accepted.
          if (value != -1 &&
              value != 0 &&
              value != 7 &&
              value != 3 &&
              value != 5)
          {
            throw XMSErrUtils.NewException(typeof(XMSException),
                                           "INVALID_VALUE_CWSIA0261",
                                           new object[] {
                "Multicast",
                value
              },
                                           null,
                                           this,
                                           tc, null);
          }

          UpdateProperty("multicast", value);
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "Multicast.set()");
        }
      }
    }

    //-------------------------------------------------------------------------
    // Destination Address properties - native end only.
    //-------------------------------------------------------------------------
    internal virtual ISIDestinationAddress ProducerSIDestinationAddress
    {
      get
      {
        if (tc.EntryEnabled) Tr.Debug(tc, "ProducerSIDestinationAddress.get_(): Entry");

        if (this.producerDestinationAddress_ == null)
        {
          if (tc.EntryEnabled) Tr.Debug(tc, "No cached value.");

          StringArrayWrapper wrp = (StringArrayWrapper)properties_["forwardRP"];

          if (wrp!=null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Obtain from the frp data.");

            // A producer address from the routing path takes precedence. When there is no path, or
            // the wrapper has no address, an address is built from ProducerDestName and BusName.
            this.producerDestinationAddress_ = wrp.ProducerSIDestAddress;
          }
          if (this.producerDestinationAddress_==null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Either FRP was empty, or no FRP at all - create from big dest info.");

            this.producerDestinationAddress_ =
              Message.DestinationAddressFactory.CreateSIDestinationAddress(this.ProducerDestName,
                                                                           this.BusName);
          }
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "ProducerSIDestinationAddress.get_()");

        return this.producerDestinationAddress_;
      }
    }

    internal virtual ISIDestinationAddress ConsumerSIDestinationAddress
    {
      //-----------------------------------------------------------------------
      // get Destination.ConsumerSIDestinationAddress
      //-----------------------------------------------------------------------
      get
      {
        if (tc.EntryEnabled) Tr.Debug(tc, "ConsumerSIDestinationAddress.get_(): Entry");

        if (this.consumerDestinationAddress_ == null)
        {
          if (tc.EntryEnabled) Tr.Debug(tc, "No cached value - create a new one.");

          this.consumerDestinationAddress_ =
            Message.DestinationAddressFactory.CreateSIDestinationAddress(this.ConsumerDestName,
                                                                         this.BusName);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "ConsumerSIDestinationAddress.get_()");

        return this.consumerDestinationAddress_;
      }
    }

    public virtual string BusName
    {
      get
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ConsumerSIDestinationAddress.set_()");

        string busName = (string) properties_["busName"];

        if (tc.EntryEnabled) Tr.Exit(tc, "ConsumerSIDestinationAddress.set_()");

        return busName;
      }

      set
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ConsumerSIDestinationAddress.set_()");

        // "" is stored as null, so an empty bus name and a missing one encode the same way.
        if (value!=null && value.Equals(""))
        {
            value = null;
        }

        UpdateProperty("busName", value);

        if (tc.EntryEnabled) Tr.Exit(tc, "ConsumerSIDestinationAddress.set_()");
      }
    }
    //---------------------------------------------------------------------------
    // BlockedDestinationCode property - XMSC_BLOCKED_DESTINATION_CODE
    // get/set
    //---------------------------------------------------------------------------
    public virtual int BlockedDestinationCode
    {
      get
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "BlockedDestinationCode.get");

        object blockedCode = properties_["blockedDestinationCode"];
        // A missing code reads as 0, which CheckBlockedStatus treats as not blocked.
        int blockedCodeNative = (null == blockedCode) ? 0 : (int)blockedCode;

        if (tc.EntryEnabled) Tr.Exit(tc, "BlockedDestinationCode.get");

        return blockedCodeNative;
      }

      set
      {
        if (tc.EntryEnabled) Tr.Debug(tc, "BlockedDestinationCode.set: Entry.");

        UpdateProperty("blockedDestinationCode", value);

        if (tc.EntryEnabled) Tr.Exit(tc, "BlockedDestinationCode.set");
      }
    }

    //-------------------------------------------------------------------------
    // Method: CheckBlockedStatus
    //-------------------------------------------------------------------------
    public static void CheckBlockedStatus(Destination dest)
    {
      if (tc.EntryEnabled) Tr.Debug(tc, "CheckBlockedStatus(): Entry.");

      int blockedCode = dest.BlockedDestinationCode;

      if (tc.DebugEnabled) Tr.Debug(tc, "blockedDestinationCode : " + blockedCode);

      // Code 1 gets its own message that names the destination. Any other non-zero code is
      // reported by its number.
      if (blockedCode != 0)
      {
        if ( blockedCode.Equals( 1 ) )
        {
          throw (XMSException)
                XMSErrUtils.NewException(typeof(XMSException),
                                         "DESTINATION_BLOCKED_PSBREPLY_CWSIA0284",
                                         new object[] { dest.ToString() },
                                         null,
                                         null);
        }

        throw (XMSException)
              XMSErrUtils.NewException(typeof(XMSException),
                                       "DESTINATION_BLOCKED_CWSIA0283",
                                       new object[] { blockedCode },
                                       null,
                                       null);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "CheckBlockedStatus()");
    }


    //-------------------------------------------------------------------------
    // Private Methods
    //-------------------------------------------------------------------------

    private void UpdateProperty(string key, Object value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "UpdateProperty");

      if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProperty ", new Object [] { key, value });

      // if the current value does not equal the new value invalidte our cache.
      if (!(properties_[key] == value))
      {
         InvalidateCache();
         properties_[key] = value;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "UpdateProperty");
    }

    //------------------------------------------------------------------------
    // V1.1 Extensions
    //------------------------------------------------------------------------
    public virtual DestinationType TypeId
    {
      get { return DestinationType.Queue; }
    }

    public void Dispose()
    {
      Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {

    }
    /// <summary>
    /// ToString returns the full URI encoding, so it shows every non-default property and shares
    /// that encoding's cache.
    /// </summary>
    public override String ToString()
    {
      return FullEncode();
    }
  } //End class
} // End namespace
