using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.Schema;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
  /// <summary>
  /// This class implements the IHdrs interface.
  /// </summary>
  class JsHdrsImpl : MessageImpl
  {
    //---------------------------------------------------------------------
    //    Private Trace
    //---------------------------------------------------------------------
    private static readonly TraceComponent tc = Tr.Register(typeof(JsHdrsImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    /// <summary>
    /// Cached message wait time; written back to the header when data fields are updated.
    /// </summary>
    private object messageWaitTime;

    /// <summary>
    /// Flag reported by <code>wasRemainingTimeToLiveChanged</code>.
    /// </summary>
    [NonSerialized]
    protected bool wasTimeToLiveChanged = false;

    /// <summary>
    /// Cached reference to the GuaranteedHeader part.
    /// </summary>
    [NonSerialized]
    private JsMsgPart hdr2;  // Just a reference so no synchronization!!!
       
    //---------------------------------------------------------------
    // Flags
    //---------------------------------------------------------------

    /// <summary>
    /// Flag that is set true when <code>RemainingTimeToLive</code> is set.
    /// </summary>
    [NonSerialized]
    protected internal bool timeToLiveChanged = false;

    /// <summary>
    /// Bit 0 of the flags byte held in header field 16; any further flag must use a different bit
    /// of the same byte.
    /// </summary>
    private const byte MEDIATED_FLAG = 0x01;

    /// <summary>
    /// True while the flags byte has been read from the header and the cached copy in flags is the
    /// working value.
    /// </summary>
    [NonSerialized]
    private bool gotFlags = false;

    /// <summary>
    /// Working copy of header field 16, written back to the header only through the Flags setter.
    /// </summary>
    [NonSerialized]
    private byte flags;

    //---------------------------------------------------------------
    // General Implementation
    //---------------------------------------------------------------
    
    // A place to store the approximate length as it seems
    // that the checkin harness likes to call it massivly which
    // re-synchs the JMO all of the time.
    private int approxLength_ = -1;

    /// <summary>
    /// Schemas must be registered before any constructor builds or reads a JMO, which is why
    /// SchemaManager.Init runs in the static constructor.
    /// </summary>
    static JsHdrsImpl()
    {
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Sib/Impl/JsHdrsImpl.cs, netClient, nn00 1.16");
      }
      SchemaManager.Init();
    }

      /// <summary>
      /// This constructor initiates in imperceptibility of data.
      /// </summary>
      internal JsHdrsImpl() : base()
    {
      // Nothing to do here.
    }

    /// <summary>
    /// This constructor is for XMS use.
    /// </summary>
    /// <param name="flag">a flag but unused</param>
    internal JsHdrsImpl(int flag) : base()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "JsHdrsImpl", flag);
      }

      // Set up the initial JMO
      Jmo = new JsMsgObject(JsHdrAccess.schema, JsPayloadAccess.schema);

      // The GuaranteedHeader part is in the JMO, but hasn't been instantiated
      // Set up some useful defaults for future use
      jmo_.SetPart(8, JsHdr2Access.schema);
      // Each choice field is set to 0 so its variant starts out absent; the GuaranteedHeader part
      // has to be set on the JMO first or Hdr2 has nothing to return.
      Hdr2.SetChoiceField(56, 0);
      Hdr2.SetChoiceField(57, 0);
      Hdr2.SetChoiceField(58, 0);
      Hdr2.SetChoiceField(59, 0);
      Hdr2.SetChoiceField(60, 0);
      Hdr2.SetChoiceField(61, 0);
      Hdr2.SetChoiceField(62, 0);
      Hdr2.SetChoiceField(63, 0);
      Hdr2.SetChoiceField(64, 0);
      Hdr2.SetChoiceField(65, 0);
      Hdr2.SetChoiceField(66, 0);
      Hdr2.SetChoiceField(67, 0);
      Hdr2.SetChoiceField(69, 0);
      Hdr2.SetChoiceField(70, 0);
      Hdr2.SetChoiceField(71, 0);
      Hdr2.SetChoiceField(72, 0);
      Hdr2.SetChoiceField(73, 0);
      Hdr2.SetChoiceField(74, 0);
      jmo_.SetChoiceField(10, 0);
      jmo_.PayloadPart.SetField(0, null);
      jmo_.PayloadPart.SetChoiceField(2, 0);
      // The property setters below go through Hdr2 and jmo_, so they have to come after the part
      // and choice setup above.
      ForwardRoutingPath = null;
      ReverseRoutingPath = null;
      Discriminator = null;
      // Field 8 is priority; -1 marks it as not yet set.
      Hdr2.SetIntField(8, -1);
      Reliability = Reliability.None;
      // A time to live of 0 means the message never expires; RemainingTimeToLive relies on this.
      TimeToLive = 0; // 0 means never timeout
      Timestamp = 0;
      Hdr2.SetLongField(12, 0);
      CurrentMEArrivalTimestamp = 0;
      RedeliveredCount = 0;
      SystemMessageSourceUuid = null;
      SystemMessageValue = 0;
      Bus = null;
      SecurityUserId = null;
      SecurityUserIdSentBySystem = false;


      // Initialize the flags
      Hdr2.SetField(16, (byte)0);

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "JsHdrsImpl");
      }
    }

    /// <summary>
    /// This constructor reads header from JMO.
    /// </summary>
    /// <param name="inJmo">arriving <code>JsMsgObject</code></param>
    internal JsHdrsImpl(JsMsgObject inJmo)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "JsHdrsImpl", "Inbound JMO");
      }

      // An inbound JMO is taken as it stands; none of the defaults set in the other constructor
      // are applied.
      Jmo = inJmo;

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "JsHdrsImpl");
      }
    }

    //---------------------------------------------------------------
    // GuaranteedHeader
    //---------------------------------------------------------------

    // Field 0 : Forward Routing Path - Names (List of Strings)
    // Field 1 : Forward Routing Path - Relevant MEs (List)
    // Field 2 : Forward Routing Path - Bus Names (List of Strings)
    // Field 3 : Forward Routing Path - LocalOnlys (byte[])
    // Field 4 : Reverse Routing Path - Names (List of Strings)
    // Field 5 : Reverse Routing Path - Relevant MEs (List)
    // Field 6 : Reverse Routing Path - Bus Names (List of Strings)
    // Field 7 : Reverse Routing Path - LocalOnlys (byte[])
    // Field 8 : Priority (Integer)
    // Field 9 : Reliability (db enum - but the payload method is short for streaming)
    // Field 10: Expiry (Long)
    // Field 11: Message Arrival Time (Long)
    // Field 12: Message Wait Time (Long)
    // Field 13: Incomplete Redelivered Count (Integer)
    // Field 14: Bus Name
    // Field 15: Producer Type
    // Field 16: Flags
    // Field 19: RoutingDestination - destinationName
    // Field 20: RoutingDestination - messagingEngine UUID
    // Field 21: RoutingDestination - busName
    // Field 22: ARM Correlator
    // Field 23: RM Correlator
    // Field 24: Report Expiry (Byte)
    // Field 25: Report COD (Byte)
    // Field 26: Report COA (Byte)
    // Field 27: Source Engine Uuid
    // Field 28: Target Engine Uuid
    // Field 29: Target Destination Definition UUID
    // Field 30: Stream UUID
    // Field 31: Protocol Type
    // Field 32: Protocol Version
    // Field 33: Cross Bus Link Name
    // Field 34: Cross Bus Source Engine/Bus UUID
    // Field 35: Transaction Value Start Tick
    // Field 36: Transaction Value End Tick
    // Field 37: Transaction Value Value Tick
    // Field 38: Value Completed Prefix
    // Field 39: Value Requested Only
    // Field 40: Transaction Remote Browse Id
    // Field 41: Transaction Remote Browse Sequence Number
    // Field 42: Transaction Remote Get Wait Time
    // Field 43: Transaction Remote Get Previous Tick
    // Field 44: Transaction Remote Get Start Tick
    // Field 45: Transaction Remote Get Value Tick
    // Field 46: Exception Reason
    // Field 47: Exception Time
    // Field 48: Exception insert strings (List)
    // Field 49: Exception problem destination (String) 


    /// <summary>
    /// Is this a Guaranteed protocol message? If it isn't we don't really
    /// care what its value is.
    /// </summary>
    public bool GuaranteedDelivery
    {
      get
      {
        // Choice field 62 picks the protocol variant; 1 selects the guaranteed-delivery form.
        return Hdr2.GetChoiceField(62) == 1;
      }
    }

    /// <summary>
    /// Is this a Value protocol message?
    /// </summary>
    public bool GuaranteedValue
    {
      get
      {
        return Hdr2.GetChoiceField(64) == 1;
      }
    }

    /// <summary>
    /// Is this a RemoteBrowse protocol message?
    /// </summary>
    public bool GuaranteedRemoteBrowse
    {
      get
      {
        return Hdr2.GetChoiceField(65) == 1;
      }
    }

    /// <summary>
    /// Is this a RemoteGet protocol message?
    /// </summary>
    public bool GuaranteedRemoteGet
    {
      get
      {
        return Hdr2.GetChoiceField(66) == 1;
      }
    }

    /// <summary>
    /// Gets and sets arrival time of message to destination.
    /// </summary>
    public long Timestamp
    {
      get
      {
        return (long)Hdr2.GetField(11);
      }
      set
      {
        Hdr2.SetLongField(11, value);
      }
    }

    /// <summary>
    /// Gets and sets total time (of message processing).
    /// </summary>
    public long MessageWaitTime
    {
      get
      {
        if (null == messageWaitTime)
        {
          // Field 12 is read once and cached. Setting the property only changes the cache, and
          // UpdateDataFields writes the cached value back to field 12.
          messageWaitTime = Hdr2.GetField(12);
        }
        return (long)messageWaitTime;
      }
      set
      {
        messageWaitTime = value;
      }
    }

    /// <summary>
    /// Gets and sets ecission time message is arrived.
    /// </summary>
    public long CurrentMEArrivalTimestamp
    {
      get
      {
        return (long)jmo_.GetField(1);
      }
      set
      {
        jmo_.SetLongField(1, value);
      }
    }

    /// <summary>
    /// Gets and sets count of redelivered.
    /// </summary>
    public int RedeliveredCount
    {
      get
      {
        return (int)Hdr2.GetField(13);
      }
      set
      {
        Hdr2.SetIntField(13, value);
      }
    }

    /// <summary>
    /// Gets and sets global unique indicator of message.
    /// </summary>
    public SIBUuid8 SystemMessageSourceUuid
    {
      get
      {
        byte[] uu = (byte[])jmo_.GetField(2);
        if (uu != null)
        {
          // The SIBUuid8 is built from the raw bytes held in JMO field 2; a null field gives a
          // null UUID.
          return new SIBUuid8(uu);
        }
        return null;
      }
      set
      {
        byte[] uu;
        if (value != null)
        {
          uu = value.ToByteArray();
        }
        else
        {
          uu = null;
        }
        jmo_.SetField(2, uu);
      }
    }

    /// <summary>
    /// Gets and sets id of message counter.
    /// </summary>
    public long SystemMessageValue
    {
      get
      {
        return jmo_.GetLongField(3);
      }
      set
      {
        jmo_.SetLongField(3, value);
      }
    }

    /// <summary>
    /// Gets the message handle.
    /// </summary>
    public SIMessageHandle MessageHandle
    {
      get
      {
        // Jmo and jmo_ both refer to the same object, so this reads the fields that
        // SystemMessageSourceUuid and SystemMessageValue read.
        byte[] uu = (byte[])Jmo.GetField(2);
        if (uu != null)
          return new JsMessageHandleImpl(new SIBUuid8(uu), (long)Jmo.GetField(3));
        // A handle is still returned without a source UUID, carrying only the value from field 3.
        return new JsMessageHandleImpl(null, (long)Jmo.GetField(3));
      }
    }

    /// <summary>
    /// Gets and sets bus indicator.
    /// </summary>
    public string Bus
    {
      get
      {
        return (string)Hdr2.GetField(14);
      }
      set
      {
        Hdr2.SetField(14, value);
      }
    }

    /// <summary>
    /// Gets and sets user id.
    /// </summary>
    public string SecurityUserId
    {
      get
      {
        return (string)jmo_.GetField(4);
      }
      set
      {
        jmo_.SetField(4, value);
      }
    }

    /// <summary>
    /// Is user id set by system?
    /// </summary>
    public bool SecurityUserIdSentBySystem
    {
      get
      {
        return jmo_.GetBooleanField(5);
      }
      set
      {
        jmo_.SetBooleanField(5, value);
      }
    }

    /// <summary>
    /// Gets and sets indicator of mediation.
    /// </summary>
    public bool Mediated
    {
      get
      {
        // Reads through Flags, so the first call loads field 16 into the cache.
        return GetFlagValue(MEDIATED_FLAG); // 0x01 is bit 0
      }
      set
      {
        // Only the cached byte changes; field 16 is written when UpdateDataFields runs.
        SetFlagValue(MEDIATED_FLAG, value);
      }
    }

    /// <summary>
    /// Gets and sets producer type.
    /// </summary>
    public ProducerType ProducerType
    {
      get
      {
        return (ProducerType)Hdr2.GetField(15);
      }
      set
      {
        Hdr2.SetField(15, (byte)value);
      }
    }

    /// <summary>
    /// Gets and sets message type.
    /// </summary>
    public MessageType JsMessageType
    {
      get
      {
        return (MessageType)jmo_.GetField(6);
      }
      set
      {
        jmo_.SetField(6, (byte)value);
      }
    }

    /// <summary>
    /// Gets and sets uidentity id of ME.
    /// </summary>
    public SIBUuid8 GuaranteedTargetMessagingEngineUUID
    {
      get
      {
        byte[] uu = (byte[])Hdr2.GetField(28);
        if (uu != null)
        {
          return new SIBUuid8(uu);
        }
        return null;
      }
      set
      {
        if (value != null)
        {
          Hdr2.SetField(28, value.ToByteArray());
        }
        else
        {
          Hdr2.SetField(28, null);
        }
      }
    }

    /// <summary>
    /// Gets and sets protocol version.
    /// </summary>
    public byte GuaranteedProtocolVersion
    {
      get
      {
        return (byte)Hdr2.GetField(32);
      }
      set
      {
        Hdr2.SetField(32, value);
      }
    }

    /// <summary>
    /// Gets and sets RMCorrelator.
    /// </summary>
    public virtual string RMCorrelator
    {
      get
      {
        return (string)Hdr2.GetField(23);
      }
      set
      {
        Hdr2.SetField(23, value);
        // Fields 22 and 23 are written together here, so setting the RM correlator also stores an
        // explicit null ARM correlator when none is present.
        if (null == Hdr2.GetField(22))
        {
          Hdr2.SetField(22, null);
        }
      }
    }

    /// <summary>
    /// Gets and sets ARMCorrelator.
    /// </summary>
    public virtual string ARMCorrelator
    {
      get
      {
        return (string)Hdr2.GetField(22);
      }
      set
      {
        Hdr2.SetField(22, value);
        // This mirrors the RMCorrelator setter: the RM correlator field is given an explicit null
        // when it is empty.
        if (null == Hdr2.GetField(23))
        {
          Hdr2.SetField(23, null);
        }
      }
    }

    /// <summary>
    /// Gets and sets indicator of routing destination.
    /// </summary>
    public IJsDestinationAddress RoutingDestination
    {
      get
      {
        // The destination name decides whether a routing destination exists; a null name gives a
        // null address even if fields 20 and 21 hold values.
        string destinationName = (string)Hdr2.GetField(19);
        if (destinationName != null)
        {
          byte[] uuid = (byte[])Hdr2.GetField(20);
          string busName = (string)Hdr2.GetField(21);
          return new JsDestinationAddressImpl(destinationName, false, (null == uuid) ? null : new SIBUuid8(uuid), busName);
        }
        else
        {
          return null;
        }
      }
      set
      {
        if (value != null)
        {
          Hdr2.SetField(19, value.DestinationName);
          if (value.ME != null)
          {
            Hdr2.SetField(20, value.ME.ToByteArray());
          }
          else
          {
            Hdr2.SetField(20, null);
          }
          Hdr2.SetField(21, value.BusName);
        }
        else
        {
          // Indicate absence of choice
          Hdr2.SetChoiceField(57, 0);
        }
      }
    }

    /// <summary>
    /// Gets and sets indicator of report expiration.
    /// </summary>
    public virtual byte ReportExpiry
    {
      get
      {
        return (byte)Hdr2.GetField(24);
      }
      set
      {
        if (value != null)
        {
          Hdr2.SetField(24, value);
        }
        else
        {
          // Unset choice
          Hdr2.SetChoiceField(59, 0);
        }
      }
    }

    /// <summary>
    /// Remove report expiration dependences.
    /// </summary>
    public virtual void UnsetReportExpiry()
    {
      // Unset choice
      Hdr2.SetChoiceField(59, 0);
    }

    /// <summary>
    /// Two ways to look up indicator of report expiration.
    /// </summary>
    public virtual bool IsReportExpiryPresent
    {
      get
      {
        // A present report option is one whose field is non-null; UnsetReportExpiry clears it
        // through choice 59.
        return (null == Hdr2.GetField(24)) ? false : true;
      }
    }

    /// <summary>
    /// Gets and sets indicator of report delivery.
    /// </summary>
    public virtual byte ReportCOD
    {
      get
      {
        return (byte)Hdr2.GetField(25);
      }
      set
      {
        if (value != null)
        {
          Hdr2.SetField(25, value);
        }
        else
        {
          // Unset choice
          Hdr2.SetChoiceField(60, 0);
        }
      }
    }

    /// <summary>
    /// Remove report delivery dependances.
    /// </summary>
    public virtual void UnsetReportCOD()
    {
      // Unset choice
      Hdr2.SetChoiceField(60, 0);
    }

    /// <summary>
    /// Two ways to look up indicator of report delivery.
    /// </summary>
    public virtual bool IsReportCODPresent
    {
      get
      {
        // Field 25 is non-null only while choice 60 is set.
        return (null == Hdr2.GetField(25)) ? false : true;
      }
    }

    /// <summary>
    /// Gets and sets indicator of report arrival.
    /// </summary>
    public virtual byte ReportCOA
    {
      get
      {
        return (byte)Hdr2.GetField(26);
      }
      set
      {
        if (value != null)
        {
          Hdr2.SetField(26, value);
        }
        else
        {
          // Unset choice
          Hdr2.SetChoiceField(61, 0);
        }
      }
    }

    /// <summary>
    /// Remove report arrival dependances.
    /// </summary>
    public virtual void UnsetReportCOA()
    {
      // Unset choice
      Hdr2.SetChoiceField(61, 0);
    }

    /// <summary>
    /// Two ways to look up indicator of report arrival.
    /// </summary>
    public virtual bool IsReportCOAPresent
    {
      get
      {
        // Field 26 is non-null only while choice 61 is set.
        return (null == Hdr2.GetField(26)) ? false : true;
      }
    }

    /// <summary>
    /// Gets and sets uidentity id of source ME.
    /// </summary>
    public SIBUuid8 GuaranteedSourceMessagingEngineUUID
    {
      get
      {
        byte[] uu = (byte[])Hdr2.GetField(27);
        if (uu != null)
        {
          return new SIBUuid8(uu);
        }
        return null;
      }
      set
      {
        byte[] uu;
        if (value != null)
        {
          uu = value.ToByteArray();
        }
        else
        {
          uu = null;
        }
        Hdr2.SetField(27, uu);
      }
    }

    /// <summary>
    /// Gets and sets uidentity id of destination.
    /// </summary>
    public SIBUuid12 GuaranteedTargetDestinationDefinitionUUID
    {
      get
      {
        byte[] uu = (byte[])Hdr2.GetField(29);
        if (uu != null)
        {
          return new SIBUuid12(uu);
        }
        return null;
      }
      set
      {
        byte[] uu;
        if (value != null)
        {
          uu = value.ToByteArray();
        }
        else
        {
          uu = null;
        }
        Hdr2.SetField(29, uu);
      }
    }

    /// <summary>
    /// Gets and sets uidentity id of messages stream send in one transaction.
    /// </summary>
    public SIBUuid12 GuaranteedStreamUUID
    {
      get
      {
        byte[] uu = (byte[])Hdr2.GetField(30);
        if (uu != null)
        {
          return new SIBUuid12(uu);
        }
        return null;
      }
      set
      {
        byte[] uu;
        if (value != null)
        {
          uu = value.ToByteArray();
        }
        else
        {
          uu = null;
        }
        Hdr2.SetField(30, uu);
      }
    }

    /// <summary>
    /// Gets and sets protocol type.
    /// </summary>
    public ProtocolType GuaranteedProtocolType
    {
      get
      {
        return (ProtocolType)Hdr2.GetField(31);
      }
      set
      {
        Hdr2.SetField(31, (byte)value);
      }
    }

    /// <summary>
    /// Gets and sets cross bus link name.
    /// </summary>
    public string GuaranteedCrossBusLinkName
    {
      get
      {
        return (string)Hdr2.GetField(33);
      }
      set
      {
        Hdr2.SetField(33, value);
      }
    }

    /// <summary>
    /// Gets and sets uidentity id of source bus.
    /// </summary>
    public SIBUuid8 GuaranteedCrossBusSourceBusUUID
    {
      get
      {
        byte[] uu = (byte[])Hdr2.GetField(34);
        if (uu != null)
        {
          return new SIBUuid8(uu);
        }
        return null;
      }
      set
      {
        byte[] uu;
        if (value != null)
        {
          uu = value.ToByteArray();
        }
        else
        {
          uu = null;
        }
        Hdr2.SetField(34, uu);
      }
    }

    /// <summary>
    /// Gets and sets start tick.
    /// </summary>
    public long GuaranteedValueStartTick
    {
      get
      {
        return Hdr2.GetLongField(35);
      }
      set
      {
        Hdr2.SetLongField(35, value);
      }
    }

    /// <summary>
    /// Gets and sets end tick.
    /// </summary>
    public long GuaranteedValueEndTick
    {
      get
      {
        return Hdr2.GetLongField(36);
      }
      set
      {
        Hdr2.SetLongField(36, value);
      }
    }

    /// <summary>
    /// Gets and sets value tick.
    /// </summary>
    public long GuaranteedValueValueTick
    {
      get
      {
        return Hdr2.GetLongField(37);
      }
      set
      {
        Hdr2.SetLongField(37, value);
      }
    }

    /// <summary>
    /// Gets and sets completed prefix.
    /// </summary>
    public long GuaranteedValueCompletedPrefix
    {
      get
      {
        return Hdr2.GetLongField(38);
      }
      set
      {
        Hdr2.SetLongField(38, value);
      }
    }

    /// <summary>
    /// Gets and sets values of requests.
    /// </summary>
    public bool GuaranteedValueRequestedOnly
    {
      get
      {
        return Hdr2.GetBooleanField(39);
      }
      set
      {
        Hdr2.SetBooleanField(39, value);
      }
    }

    /// <summary>
    /// Gets and sets remote browse id.
    /// </summary>
    public long GuaranteedRemoteBrowseId
    {
      get
      {
        return Hdr2.GetLongField(40);
      }
      set
      {
        Hdr2.SetLongField(40, value);
      }
    }

    /// <summary>
    /// Gets and sets remote browse number.
    /// </summary>
    public long GuaranteedRemoteBrowseSequenceNumber
    {
      get
      {
        return Hdr2.GetLongField(41);
      }
      set
      {
        Hdr2.SetLongField(41, value);
      }
    }

    /// <summary>
    /// Gets and sets remainint wait time.
    /// </summary>
    public long GuaranteedRemoteGetWaitTime
    {
      get
      {
        return Hdr2.GetLongField(42);
      }
      set
      {
        Hdr2.SetLongField(42, value);
      }
    }

    /// <summary>
    /// Gets and sets time of remote get.
    /// </summary>
    public long GuaranteedRemoteGetPrevTick
    {
      get
      {
        return Hdr2.GetLongField(43);
      }
      set
      {
        Hdr2.SetLongField(43, value);
      }
    }

    /// <summary>
    /// Gets and sets id of remote get.
    /// </summary>
    public long GuaranteedRemoteGetStartTick
    {
      get
      {
        return Hdr2.GetLongField(44);
      }
      set
      {
        Hdr2.SetLongField(44, value);
      }
    }

    /// <summary>
    /// Gets and sets value tick of remote get.
    /// </summary>
    public long GuaranteedRemoteGetValueTick
    {
      get
      {
        return Hdr2.GetLongField(45);
      }
      set
      {
        Hdr2.SetLongField(45, value);
      }
    }

    /// <summary>
    /// Gets and sets reason of exception.
    /// </summary>
    public int ExceptionReason
    {
      get
      {
        return (int)Hdr2.GetField(46);
      }
      set
      {
        Hdr2.SetIntField(46, value);
      }
    }

    /// <summary>
    /// Gets and sets array of exceptions inserts.
    /// </summary>
    public string[] ExceptionInserts
    {
      get
      {
        string[] s = null;

        IList l = (IList)Hdr2.GetField(48);

        if (l != null)
        {
          try
          {
            // The insert list is copied into a fresh array, so changes made by the caller do not
            // reach the header.
            s = new string[l.Count];
            l.CopyTo(s, 0);
          }
          catch (Exception e)
          {
            // If the copy fails, the error is logged and null is returned rather than raised.
            FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.JsHdrsImpl.ExceptionInserts_get",
                              "XMS_MFP_9", this);

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ExceptionInserts.get_() Caught Exception: " + e);
            }

            // Nothing much we can do, but don't let the exception escape from here
            return null;
          }
        }
        return s;
      }
      set
      {
        // A null value is stored as the shared empty list, so a later get returns an empty array
        // and not null.
        Hdr2.SetField(48, (value == null) ? MessageImpl.EmptyList_ : (IList)value);
      }
    }

    /// <summary>
    /// Gets and sets timestamp of exception.
    /// </summary>
    public long ExceptionTimestamp
    {
      get
      {
        return (long)Hdr2.GetField(47);
      }
      set
      {
        Hdr2.SetLongField(47, value);
      }
    }

    /// <summary>
    /// Gets and sets problem destination of exception.
    /// </summary>
    public string ExceptionProblemDestination
    {
      get
      {
        return (string)Hdr2.GetField(49);
      }
      set
      {
        Hdr2.SetField(49, value);
      }
    }

    /// <summary>
    /// Remove browse transaction identification.
    /// </summary>
    public virtual void ClearGuaranteedRemoteBrowse()
    {
      // Setting choice 65 to 0 drops all remote-browse fields (40, 41), and GuaranteedRemoteBrowse
      // then becomes false.
      Hdr2.SetChoiceField(65, 0);
    }

    /// <summary>
    /// Remove remote get transaction identification.
    /// </summary>
    public virtual void ClearGuaranteedRemoteGet()
    {
      // Setting choice 66 to 0 drops all remote-get fields (42 to 45).
      Hdr2.SetChoiceField(66, 0);
    }

    /// <summary>
    /// Make id for system message.
    /// </summary>
    public String SystemMessageId
    {
      get
      {
        SIBUuid8 src = SystemMessageSourceUuid;
        if (src != null)
        {
          // The id is the source UUID, the handle separator and then the value, for example uuid
          // text + separator + 42.
          StringBuilder sb = new StringBuilder(src == null ? "null" : src.ToString());
          sb.Append(MfpConstants.MESSAGE_HANDLE_SEPARATOR);
          sb.Append(SystemMessageValue);
          return sb.ToString();
        }
        else return null;
      }
    }

    /// <summary>
    /// Encode internal structure to comunication level.
    /// </summary>
    /// <param name="connection">no user</param>
    /// <returns>Encoded internal structure</returns>
    public virtual System.Collections.IList Encode(Object connection)
    {
      return jmo_.Encode(connection);
    }

    /// <summary>
    /// Length of encoded internal structure in bytes.
    /// </summary>
    public virtual int EncodedLength
    {
      get
      {
        // Now that it is called to check for Large message size we store the result so that
        // we don't have to pay the price afterwards
        approxLength_ = jmo_.EncodedLength;
        return approxLength_;
      }
    }

    /// <summary>
    /// Flatten in JMO.
    /// </summary>
    /// <returns>Flatten message</returns>
    public virtual Byte[] Flatten()
    {
      throw new InvalidOperationException();
    }

    /// <summary>
    /// How many octets long (over encoding).
    /// </summary>
    public virtual int ApproximateLength
    {
      get
      {
        // -1 means not yet computed. Once cached, the value is not refreshed after later field
        // changes unless EncodedLength stores a new one.
        if (approxLength_ == -1)
        {
          approxLength_ = this.GuessApproxLength;
        }
        return approxLength_;
      }
      set
      {
        // nothing
      }
    }

    /// <summary>
    /// Gets and sets api user id.
    /// </summary>
    public virtual string ApiUserId
    {
      get
      {
        return null;
      }
      set
      {
        // nothing
      }
    }

    /// <summary>
    /// Gets and sets id of api message.
    /// </summary>
    public virtual Byte[] ApiMessageIdAsBytes
    {
      get
      {
        return null;
      }
      set
      {
        // nothing 
      }
    }

    /// <summary>
    /// Gets and sets id of correlation.
    /// </summary>
    public virtual Byte[] CorrelationIdAsBytes
    {
      get
      {
        return null;
      }
      set
      {
        // nothing
      }
    }

    /// <summary>
    /// Gets and sets id of connection.
    /// </summary>
    public virtual SIBUuid12 ConnectionUuid
    {
      get
      {
        return null;
      }
      set
      {
        // nothing
      }
    }

    /// <summary>
    /// Delete message properties.
    /// </summary>
    public virtual void ClearMessageProperties()
    {
      // nothing
    }

    /// <summary>
    /// Delete body.
    /// </summary>
    public virtual void ClearMessagePayload()
    {
      // nothing
    }

    /// <summary>
    /// Gets and sets message sub type.
    /// </summary>
    public virtual byte Subtype
    {
      get
      {
        return (byte)jmo_.GetField(7);
      }
      set
      {
        jmo_.SetField(7, value);
      }
    }

    /// <summary>
    /// Set time to live changed status.
    /// </summary>
    public void clearWasRemainingTimeToLiveChanged()
    {
      // Resets the flag returned by wasRemainingTimeToLiveChanged. It is separate from
      // timeToLiveChanged, which the RemainingTimeToLive setter raises.
      wasTimeToLiveChanged = false;
    }

    /// <summary>
    /// Time to live changed status getter.
    /// </summary>
    /// <returns>the time to live changed status</returns>
    public bool wasRemainingTimeToLiveChanged()
    {
      return wasTimeToLiveChanged;
    }

    /// <summary>
    /// Update changed data fields.
    /// </summary>
    protected internal override void UpdateDataFields()
    {
      // The base class updates first, then the cached wait time and flags are written into the
      // GuaranteedHeader.
      base.UpdateDataFields();

      if (messageWaitTime != null)
      {
        Hdr2.SetField(12, (long)messageWaitTime);
      }

      // The Flags setter writes the cached byte to field 16 only if it was loaded, then clears
      // gotFlags so the next read reloads from the header.
      Flags = flags;
    }

    /// <summary>
    /// Gets hdr2 part.
    /// </summary>
	internal JsMsgPart Hdr2
    {
      // Synchronized so that two threads cannot load the part at once, and so that this cannot
      // overlap ClearPartCaches.
      [MethodImpl(MethodImplOptions.Synchronized)]
      get
      {
        if (null == hdr2)
        {
          // Part 8 is the GuaranteedHeader. It is looked up once and cached until ClearPartCaches
          // drops it.
          hdr2 = jmo_.GetPart(8, JsHdr2Access.schema);
        }
        return hdr2;
      }
    }

    /// <summary>
    /// Update status of part caches.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected internal override void ClearPartCaches()
    {
      base.ClearPartCaches();
      // The cached part may point into the old JMO state, so it must be dropped along with the
      // base caches.
      hdr2 = null;
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual byte ReportException
    {
      get
      {
        // no response
        return (byte)0;
      }
      set
      {
        // no response
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual bool IsReportExceptionPresent
    {
      get
      {
        // nope.
        return false;
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual void UnsetReportException()
    {
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual bool ReportNAN
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual bool ReportPAN
    {
      get
      {
        return false;
      }
      set
      {
        // surely not
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual bool ReportPassMsgId
    {
      get
      {
        // surely not
        return false;
      }
      set
      {
        // surely not
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual bool ReportPassCorrelId
    {
      get
      {
        // surely not
        return false;
      }
      set
      {
        // surely not
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual bool ReportDiscardMsg
    {
      get
      {
        return false;
      }
      set
      {
        // Most definately not
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual int ReportFeedback
    {
      get
      {
        // No feedback
        return 0;
      }
      set
      {
        // No feedback
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual bool IsReportFeedbackPresent
    {
      get
      {
        // Negative
        return false;
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual void UnsetReportFeedback()
    {
      // Negative
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual void ClearReplyFields()
    {
      // Surely not
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual void ClearRemainingTimeToLiveChanged()
    {
      timeToLiveChanged = false;
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual bool RemainingTimeToLiveChanged
    {
      get
      {
        return timeToLiveChanged;
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual string ReplyDiscriminator
    {
      get
      {
        // None, as we don't have reply fields
        return null;
      }
      set
      {
        // No reply fields.
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual int ReplyPriority
    {
      get
      {
        // None, as we don't have reply fields
        return 0;
      }
      set
      {
        // No reply fields.
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual Reliability ReplyReliability
    {
      get
      {
        // None, as we don't have reply fields
        return Reliability.NotSpecified;
      }
      set
      {
        // No reply fields.
      }
    }

    /// <summary>
    /// Identity per message.
    /// </summary>
    public virtual long ReplyTimeToLive
    {
      get
      {
        // None, as we don't have reply fields
        return 0;
      }
      set
      {
        // No reply fields.
      }
    }

    /// <summary>
    /// This method returns the flag value at the specified bit position, e.g. if the method is
    /// called with a flag value of 0x04, the method will look for the third bit from the
    /// right in the flags field.
    /// If the bit is set, the method returns true, if the bit is not set, the method returns false.
    /// </summary>
    /// <param name="flagBit">flag bit to look at</param>
    private bool GetFlagValue(byte flagBit)
    {
      // Just mask off the required flag
      if ((Flags & flagBit) == 0)
      {
        // The bit is zero
        return false;
      }

      // else
      // The bit is a 1
      return true;
    }

    /// <summary>
    /// This method sets the flag value at the specified bit position, e.g. if the method is
    /// called with a flag value of 0x04, the method will look for the third bit from the
    /// right in the flags field.
    /// If the value passed in is true, the method will set the bit. If the value is false, the method will
    /// reset the bit.
    /// </summary>
    /// <param name="flagBit">flag bit to look at</param>
    /// <param name="val">new value of flagBit</param>
    private void SetFlagValue(byte flagBit, bool val)
    {
      // As all bits are in the same byte, we just need to mask off the required flag
      if (val)
      {
        // Set the bit
        flags = (byte)(Flags | flagBit);
      }
      else
      {
        // Clear the bit
        flags = (byte)(Flags & ~flagBit);
      }
    }

    /// <summary>
    /// Get and sets all flags in bulk.
    /// </summary>
    private byte Flags
    {
      get
      {
        // Loads field 16 only once for each cache cycle, so repeated flag reads do not touch the
        // header.
        if (!gotFlags)
        {
          flags = (byte)Hdr2.GetField(16);
          gotFlags = true;
        }
        return flags;
      }
      set
      {
        // The assigned value is ignored and the cached flags byte is written, so the only purpose
        // of assigning is to write back the cache.
        if (gotFlags)
        {
          Hdr2.SetField(16, flags);
          gotFlags = false;
        }
      }
    }

    /// <summary>
    /// Sets the forward routing path.
    /// </summary>
    internal void SetFRP(IList value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "SetFRP");
      }

      if (value == null)
      {
        // A null path is stored as empty name, ME and bus lists with null LocalOnlys, and
        // ForwardRoutingPathEmpty then reports true.
        Hdr2.SetField(0, MessageImpl.EmptyList_);
        Hdr2.SetField(1, MessageImpl.EmptyList_);
        Hdr2.SetField(3, null);
        Hdr2.SetField(2, MessageImpl.EmptyList_);
      }
      else
      {
        RoutingPathList list;
        if (value is RoutingPathList)
        {
          list = (RoutingPathList)value;
        }
        else
        {
          // Any other list is wrapped so that it can be split into the four parallel header
          // fields.
          list = new RoutingPathList(value);
        }
        // The four fields are parallel arrays and must always be written together from one
        // RoutingPathList.
        Hdr2.SetField(0, list.Names);
        Hdr2.SetField(1, list.MEs);
        Hdr2.SetField(3, list.LocalOnlys);
        Hdr2.SetField(2, list.BusNames);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "SetFRP");
      }
    }

    /// <summary>
    /// Sets the reverse routing path.
    /// </summary>
    internal void SetRRP(IList value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "SetRRP");
      }

      if (value == null)
      {
        // Same layout as SetFRP, using fields 4 to 7.
        Hdr2.SetField(4, MessageImpl.EmptyList_);
        Hdr2.SetField(5, MessageImpl.EmptyList_);
        Hdr2.SetField(7, null);
        Hdr2.SetField(6, MessageImpl.EmptyList_);
      }
      else
      {
        RoutingPathList list;
        if (value is RoutingPathList)
        {
          list = (RoutingPathList)value;
        }
        else
        {
          list = new RoutingPathList(value);
        }

        Hdr2.SetField(4, list.Names);
        Hdr2.SetField(5, list.MEs);
        Hdr2.SetField(7, list.LocalOnlys);
        Hdr2.SetField(6, list.BusNames);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "SetRRP");
      }
    }

    /// <summary>
    /// Is the forward routing path empty?
    /// </summary>
    public bool ForwardRoutingPathEmpty
    {
      get
      {
        // Emptiness is judged only by the LocalOnlys byte array in field 3, whether it is null or
        // has zero length.
        if (null == Hdr2.GetField(3))
        {
          return true;
        }
        else
        {
          if (((byte[])Hdr2.GetField(3)).Length == 0)
          {
            return true;
          }
          else
          {
            return false;
          }
        }
      }
    }

    /// <summary>
    /// Is the reverse routing path empty?
    /// </summary>
    public bool ReverseRoutingPathEmpty
    {
      get
      {
        // Judged only by field 7, in the same way as ForwardRoutingPathEmpty.
        if (null == Hdr2.GetField(7))
        {
          return true;
        }
        else
        {
          if (((byte[])Hdr2.GetField(7)).Length == 0)
          {
            return true;
          }
          else
          {
            return false;
          }
        }
      }
    }

    /// <summary>
    /// Gets and sets the forward routing path.
    /// </summary>
    public virtual IList ForwardRoutingPath
    {
      get
      {
        IList names = (IList)Hdr2.GetField(0);
        IList relevantME = (IList)Hdr2.GetField(1);
        byte[] localOnlys = (byte[])Hdr2.GetField(3);
        IList busNames = (IList)Hdr2.GetField(2);
        // Builds a new list from the header fields on every call, so changes to the returned list
        // are not stored until it is assigned back.
        return new RoutingPathList(names, localOnlys, relevantME, busNames);
      }
      set
      {
        SetFRP(value);
      }
    }

    /// <summary>
    /// Gets and sets the reverse routing path.
    /// </summary>
    public virtual IList ReverseRoutingPath
    {
      get
      {
        IList names = (IList)Hdr2.GetField(4);
        IList relevantME = (IList)Hdr2.GetField(5);
        byte[] localOnlys = (byte[])Hdr2.GetField(7);
        IList busNames = (IList)Hdr2.GetField(6);
        return new RoutingPathList(names, localOnlys, relevantME, busNames);
      }
      set
      {
        SetRRP(value);
      }
    }

    /// <summary>
    /// Gets and sets discriminator.
    /// </summary>
    public virtual string Discriminator
    {
      get
      {
        return (string)jmo_.GetField(0);
      }
      set
      {
        jmo_.SetField(0, value);
      }
    }

    /// <summary>
    /// Gets and sets priority.
    /// </summary>
    public virtual int Priority
    {
      get
      {
        return (int)Hdr2.GetField(8);
      }
      set
      {
        Hdr2.SetIntField(8, value);
      }
    }

    /// <summary>
    /// Gets and sets how reliable message.
    /// </summary>
    public virtual Reliability Reliability
    {
      get
      {

        return (Reliability)Hdr2.GetField(9);
      }
      set
      {
        // The enum is narrowed to a byte but stored through SetIntField.
        Hdr2.SetIntField(9, (byte)value);
      }
    }

    /// <summary>
    /// Gets and sets time to live.
    /// </summary>
    public virtual long TimeToLive
    {
      get
      {
        return (long)Hdr2.GetField(10);
      }
      set
      {
        Hdr2.SetLongField(10, value);
      }
    }

    /// <summary>
    /// Gets and sets time remain to live.
    /// </summary>
    public virtual long RemainingTimeToLive
    {
      get
      {
        long ttl = Hdr2.GetLongField(10);
        // Example: with ttl 5000 and wait time 1200 the result is 3800. A ttl of 0 means no expiry
        // and gives -1.
        return (ttl > 0) ? ttl - MessageWaitTime : -1;
      }
      set
      {
        // If someone is being silly then set this as if they had
        // set absolute expiry so that processing is id
        if (value < 0) Hdr2.SetLongField(10, 0);
        else
          // Trick the core code into believing expiry is not set
          if (value == 0) Hdr2.SetLongField(10, 1);
          else
          {
            // Long but correct
            long ttl = MessageWaitTime + value;
            TimeToLive = ttl;
          }

        // Raised on every assignment, including the negative and zero cases.
        timeToLiveChanged = true;
      }
    }

    /// <summary>
    /// Gets exception message.
    /// </summary>
    public virtual String ExceptionMessage
    {
      get
      {
        // Exception non-reasons.
        if (Hdr2.GetChoiceField(67) == 0)
        {
          return null;
        }
        else
        {
          // Get from SIRC.
          String failureReason = "Failed to deliver message.DELIVERY_ERROR_SIRC_" + ExceptionReason;
          object[] fillIns = ExceptionInserts;

          // Format the error message.
          return string.Format(failureReason, fillIns);
        }
      }
    }
  }
}
