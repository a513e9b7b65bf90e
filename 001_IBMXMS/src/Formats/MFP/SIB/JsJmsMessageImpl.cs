using System;
using System.Reflection;
using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.SIB
{
  //Base message class
  class JsJmsMessageImpl : JsApiMessageImpl, IJsJmsMessage
  {
    /// <summary>
    /// Trace registration shared by the base message type; the subclasses in this file have no
    /// trace component of their own.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(JsJmsMessageImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

    private const long serialVersionUID = 1L;

    //No-arg constructor
    internal JsJmsMessageImpl()
      : base()
    {
    }

    //Construct a new Message object of the given type
    internal JsJmsMessageImpl(int flag)
      : base(flag)
    {
      //Trace
      if (tc.EntryEnabled)
        Tr.Entry(tc, "ctor(EnvelopeType) ");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "ctor(flag) : " + flag.ToString());

      // Every JMS message starts as type JMS with the body subtype of a plain Message (Null);
      // body-type subclasses overwrite the subtype after this base constructor runs.
      JsMessageType =  MessageType.JMS;
      Subtype = (byte)JmsBodyType.Null;
      
      //Set default fields
      if (flag != 1)
      {
        JmsDeliveryMode = PersistenceType.Persistent;
        JmsExpiration = 0L;
        JmsDestination = null;
        JmsReplyTo = null;
        JmsType = null;
      }
      
      Format = "JMS:";
      
      //Trace
      if (tc.EntryEnabled)
        Tr.Exit(tc, "ctor(EnvelopeType) ");        		
      
    } //-- JsMessageImpl constructor
    
    internal JsJmsMessageImpl(JsMsgObject inJmo)
      : base(inJmo)
    {
      //Trace
      if (tc.EntryEnabled)
        Tr.Entry(tc, "ctor(JsMsgObject) ");
      
      //Trace
      if (tc.EntryEnabled)
        Tr.Exit(tc, "ctor(JsMsgObject) ");        		
    }

    public override int ApproximateLength { 
      get { 
        // The header estimate plus a per-body-type payload guess; the base type has no body, so
        // its guess is 0.
        return base.ApproximateLength + GuessPayloadLength;  
      } 
    }

    protected virtual int GuessPayloadLength { 
      get {
        return 0; 
      } 
    }

    //Clear message payload
    public override void ClearMessagePayload()
    {
      ClearBody();
    }

    //
    //JMS API MESSAGE TYPE METHODS
    //
    public JmsBodyType BodyType {
      get {
        return (JmsBodyType)Subtype;
      }
      set {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "SetBodyType() : value = " + value.ToString());
        Subtype = (byte)value;
      }
    }


    //optimized method to allow code to run faster when no headers will require
    //DataElementList cache to be copied into onWire data for serialization.
    internal void SetDerivedJmsFields()
    {
      //Set the WPM Headers 
      if (Hdr2.GetChoiceField(69) == 0)
      {
        JmsDeliveryMode = DerivedJmsDeliveryMode;
      }
      if (Hdr2.GetChoiceField(70) == 0)
      {
        JmsExpiration = DerivedJmsExpiration;
      }
      if (Hdr2.GetChoiceField(71) == 0)
      {
        JmsDestination = null;
      }
      if (Hdr2.GetChoiceField(72) == 0)
      {
        JmsReplyTo = null;
      }
      if (Hdr2.GetChoiceField(73) == 0)
      {
        JmsType = DerivedJmsType;
      }
    }


    //common methods
    public IList UncheckedForwardRoutingPath {
      set {
        SetFRP(value);
      }
    }

    public IList UncheckedReverseRoutingPath {
      set {
        SetRRP(value);
      }
    }

    public string UncheckedDiscriminator {
      set {
        jmo_.SetField(0, value);
      }
    }

    public long UncheckedTimeToLive {
      set {
        Hdr2.SetLongField(10, value);
      }
    }

    public string UncheckedReplyDiscriminator {
      set {
        // A null reply discriminator clears the choice rather than storing null; the numeric
        // setters below use -1 or NotSpecified the same way to mean unset.
        if (value != null)
          Api.SetField(5, value);
        else
          Api.SetChoiceField(47, 0);
      }
    }

    public int UncheckedReplyPriority {
      set {
        if (value != -1)
          Api.SetField(6, value);
        else
          Api.SetChoiceField(48, 0);
      }
    }

    public Reliability UncheckedReplyReliability {
      set {
        if (value != Reliability.NotSpecified)
          Api.SetIntField(7, (byte)value);
        else
          Api.SetChoiceField(49, 0);
      }
    }

    public long UncheckedReplyTimeToLive {
      set {
        if (value != -1)
          Api.SetField(8, value); 
        else
          Api.SetChoiceField(50, 0);
      }
    }
    
    public override PersistenceType JmsDeliveryMode
    {
      get { return (PersistenceType)Hdr2.GetField(50); }
      set {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "JmsDeliverMode.set: JmsDeliverMode to " + value.ToString());
        Hdr2.SetField(50, value);
      }
    }

    public bool IsJmsExpirationSet {
      // True once any expiration value has been stored, including 0, since only a null field
      // counts as unset.
      get { return Hdr2.GetField(51) != null; }
    }

    public override long JmsExpiration
    {
        get { return base.JmsExpiration; }
      set { Hdr2.SetField(51, value); }
    }

    public override byte[] JmsDestination {
      get { return base.JmsDestination; }
      set { Hdr2.SetField(52, value); }
    }

    public override byte[] JmsReplyTo
    {
      get { return (byte[])Hdr2.GetField(53); }
      set { Hdr2.SetField(53, value); }
    }

    public ISet PropertyNameSet {
      get {
        // Starts from the names stored in the user and system maps; the rest are added only when
        // their backing header holds a value, matching what PropertyExists reports.
        ISet set = NonSmokeAndMirrorsPropertyNameSet;

        //if the transport version is set the transportVersion is return from PropertyExists() et al
        //hence this is added here
        if (IsTransportVersionSet)
        {
          set.Add("transportVersion");
        }
          
        //Now we need to add those that we support and will return if requested
        if (Hdr2.GetChoiceField(56) != 0)
        {
          set.Add("JMSXAppID");
        }
        if (UserId != null)
        {
          set.Add("JMSXUserID");
        }
        if (CurrentMEArrivalTimestamp != 0)
        {
          set.Add("JMSXDeliveryCount");
        }

        // The exception reason, timestamp and message are all keyed on the same header choice, so
        // they appear together; the problem destination is checked separately.
        if (Hdr2.GetChoiceField(67) != 0)
        {
          set.Add("JMS_IBM_ExceptionReason");
          set.Add("JMS_IBM_ExceptionTimestamp");
          set.Add("JMS_IBM_ExceptionMessage");
          
          if (ExceptionProblemDestination != null)
          {
            set.Add("JMS_IBM_ExceptionProblemDestination");
          }
        }

        if (SystemMessageId != null) {
          set.Add("JMS_IBM_System_MessageID");
        }

        //Report options
        if (Api.GetChoiceField(57) != 0)
        {
          set.Add("JMS_IBM_Feedback");
        }

        if (Hdr2.GetChoiceField(59) != 0)
        {
          set.Add("JMS_IBM_Report_Expiration");
        }

        if (Api.GetChoiceField(51) != 0)
        {
          set.Add("JMS_IBM_Report_Exception");
        }

        if (Hdr2.GetChoiceField(60) != 0)
        {
          set.Add("JMS_IBM_Report_COD");
        }

        if (Hdr2.GetChoiceField(61) != 0)
        {
          set.Add("JMS_IBM_Report_COA");
        }

        if (Api.GetChoiceField(52) != 0)
        {
          set.Add("JMS_IBM_Report_PAN");
        }

        if (Api.GetChoiceField(53) != 0)
        {
          set.Add("JMS_IBM_Report_NAN");
        }

        if (Api.GetChoiceField(54) != 0)
        {
          set.Add("JMS_IBM_Report_Pass_Msg_ID");
        }

        if (Api.GetChoiceField(55) != 0)
        {
          set.Add("JMS_IBM_Report_Pass_Correl_ID");
        }

        if (Api.GetChoiceField(56) != 0)
        {
          set.Add("JMS_IBM_Report_Discard_Msg");
        }
        return set;
      }
    }

    public override string JmsType
    {
      get { return (string)Hdr2.GetField(54); }
      set { Hdr2.SetField(54, value); }
    }

    //BODYTYPE DEPENDENT METHODS Defined Here
    public virtual void ClearBody()
    {
      jmo_.PayloadPart.SetChoiceField(2, 0);
    }

    //
    //JMS 1.0.2b
    // MESSAGE-SPECIFIC METHODS AVAILABLE TO US
    //

    public void SetJmsXAppId( byte value ) {
      Hdr2.SetField( 17, value ) ;
    }
    
    public void SetJmsXAppId(String value) {
      Hdr2.SetField(18, value) ;
    }
        
    //PROPERTIES SUPPORT					
    /////////////////////////////////////
    // Methods involving properties	 //
    /////////////////////////////////////

    public object GetObjectProperty(string name)
    {
      //test for internal jms prefix string
      if (name.StartsWith(JMS_PREFIX))
        return JmsSystemPropertyMap[name];
      else if (name.Equals("transportVersion")) {
        return TransportVersion;
      } else
        return JmsUserPropertyMap[name];
    }
    
    public void SetObjectProperty(string name, object value)
    {
      // if value == null remove the property,
      // since all properties must be removed if null value passed

      if (value != null) {
        SetNonNullProperty(name, value) ;
      } else {
        if (name.StartsWith(JMS_PREFIX))
          JmsSystemPropertyMap.Remove(name);
        else if (name.Equals("transportVersion")) {
          ClearTransportVersion();
        } else
          JmsUserPropertyMap.Remove(name);
      }
    }

    public void SetNonNullProperty(string name, object value)
    {
      if (name.StartsWith(JMS_PREFIX))
      {
        JmsSystemPropertyMap[name] = value;
      }
      else
      {
        if (name.Equals("transportVersion")) {
          TransportVersion = value;
        }
        else
        {
          JmsUserPropertyMap[name] = value;
        }
        // Any name without the JMS prefix, including transportVersion, is also removed from
        // OtherUserPropertyMap so the new value is not shadowed by a stale entry there.
        OtherUserPropertyMap.Remove(name);
      }
    }

    public void ClearProperties()
    {
      JmsUserPropertyMap.Clear();
      JmsSystemPropertyMap.Clear();
      ClearSmokeAndMirrorsProperties();
    }

    internal ISet NonSmokeAndMirrorsPropertyNameSet
    {
      get
      {
        HashSet set = new HashSet(JmsUserPropertyMap.Keys);
        set.AddAll(JmsSystemPropertyMap.Keys);
        return set;
      }
    }
    
    public bool PropertyExists(string name)
    {
      bool exists = false;

      //The order of these tests is important!
      //test if transportVersion
      if (name.Equals("transportVersion") && IsTransportVersionSet)
        exists = true;

      //First check if the property is a user property
      if (JmsUserPropertyMap.Contains(name))
        exists = true;

      //Now check if it is one of the standard JMS Properties
      else if (name.StartsWith(JMS_PREFIX))
      {
        // Safe only because the JMS prefix test has already passed; this index-3 character tells
        // JMSX names apart from JMS_IBM names.
        if (name[3] == 'X') //must be of form JMSXsomeProperty
        {
          // Now we need to check if it one of the properties that we support
          // and if we have a value for the backing field.

          //JMSXDeliveryCount
          if (name.Equals("JMSXDeliveryCount"))
          {
            //Check if there is a value
            if (CurrentMEArrivalTimestamp != 0)
              exists = true;
          }

          //JMSXAppID
          else if (name.Equals("JMSXAppID"))
          {
            //Check if there is a value
            if (Hdr2.GetChoiceField(56) != 0)
              exists = true;
          }

          //JMSXUserID
          else if (name.Equals("JMSXUserID"))
          {
            //Check if there is a value
            if (UserId != null)
              exists = true;
          }

          //For all the other properties, we have to check if the name has
          //been put into the smokeandmirrors HashMap.
          else
          {
            exists = JmsSystemPropertyMap.Contains(name);
          }
        }
        else if (name.IndexOf(JMS_IBM_EXTRA_PREFIX) == 3)
        {
          // we now check the IBM Extra Prefix supported values
          if (name.IndexOf(REPORT) == 8) 
          { //IBM Report Options
            if (name.Equals("JMS_IBM_Report_Expiration")) 
            {
              if (Hdr2.GetChoiceField(59) != 0) 
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_Report_Exception")) 
            {
              if (Api.GetChoiceField(51) != 0) 
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_Report_COA")) 
            {
              if (Hdr2.GetChoiceField(61) != 0) 
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_Report_COD")) 
            {
              if (Hdr2.GetChoiceField(60) != 0) 
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_Report_PAN")) 
            {
              if (Api.GetChoiceField(52) != 0) 
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_Report_NAN")) 
            {
              if (Api.GetChoiceField(53) != 0) 
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_Report_Pass_Msg_ID")) 
            {
              if (Api.GetChoiceField(54) != 0) 
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_Report_Pass_Correl_ID")) 
            {
              if (Api.GetChoiceField(55) != 0) 
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_Report_Discard_Msg")) 
            {
              if (Api.GetChoiceField(56) != 0) 
              {
                exists = true;
              }
            }
          } 
          else
          {
            if (name.Equals("JMS_IBM_ExceptionReason"))
            {
              if (Hdr2.GetChoiceField(67) != 0)
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_ExceptionTimestamp"))
            {
              if (Hdr2.GetChoiceField(67) != 0)
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_ExceptionMessage"))
            {
              if (Hdr2.GetChoiceField(67) != 0)
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_ExceptionProblemDestination"))
            {
              if (ExceptionProblemDestination != null)
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_Feedback"))
            {
              if (Api.GetChoiceField(57) != 0)
              {
                exists = true;
              }
            }
            else if (name.Equals("JMS_IBM_System_MessageID"))
            {
              if (SystemMessageId != null) {
                exists = true;
              }
            }
            else 
            {
              exists = JmsSystemPropertyMap.Contains(name);
            }            
          }
        }
        
        // A supported name whose backing header is unset can still exist if it was stored
        // explicitly in the system map.
        if (!exists) {
          exists = JmsSystemPropertyMap.Contains(name);
        }       
      }
      return exists;
    }
    
    public override bool JmsRedelivered
    {
      get { return base.JmsRedelivered; }
    }
  }
  
  //Object messages
  sealed class JsJmsObjectMessageImpl : JsJmsMessageImpl, IJsJmsObjectMessage
  {
    private const long serialVersionUID = 1L;
    //No-arg constructor
    internal JsJmsObjectMessageImpl()
      : base()
    {
    }
    //Construct a new Message object of the given type
    internal JsJmsObjectMessageImpl(int flag)
      : base(flag)
    {
      Format = "JMS:object";
      // The object body schema must be installed in the payload before ClearBody, which reads the
      // payload through that schema.
      jmo_.PayloadPart.SetPart(1, JmsObjectBodyAccess.schema);
      BodyType = JmsBodyType.Object;
      ClearBody();
    }
    
    internal JsJmsObjectMessageImpl(JsMsgObject inJmo)
      : base(inJmo)
    {
    }
    
    protected override int GuessPayloadLength { 
      get {
        //Return length only of payload
        int length = 0;
        // Length of the serialized bytes; a null body counts as 0.
        byte[] data = (byte[])Payload.GetField(0);
        if (data != null) 
        {
          length = data.Length;
        }
        return length;
      }
    }

    //***********************************
    //            PAYLOAD METHODS
    //***********************************
    internal JsMsgPart Payload {
      get { return GetPayload(JmsObjectBodyAccess.schema); }
    }
    
    //Clear message payload
    public override void ClearBody()
    {
      Payload.SetChoiceField(1, 0);
    }
    
    public byte[] SerializedObject {
      get { return (byte[])Payload.GetField(0);  }
      set { Payload.SetField(0, value);  }
    }
    
  }
  
  //Stream messages
  sealed class JsJmsStreamMessageImpl : JsJmsMessageImpl, IJsJmsStreamMessage
  {
    private const long serialVersionUID = 1L;
    
    /// <summary>
    /// Read cursor into BodyList. Writes append at the end and never move it; Reset and ClearBody
    /// set it back to 0.
    /// </summary>
    private int streamIndex_;
    private JsMsgList bodyList_;
    
    //No-arg constructor
    internal JsJmsStreamMessageImpl()
      : base()
    {
    }

    //Construct a new Message object of the given type
    internal JsJmsStreamMessageImpl(int flag)
      : base(flag)
    {
      Format = "JMS:stream";
      jmo_.PayloadPart.SetPart(1,JmsStreamBodyAccess.schema);
      BodyType = JmsBodyType.Stream;
      ClearBody();
    }
    
    internal JsJmsStreamMessageImpl(JsMsgObject inJmo) : base (inJmo)
    {
    }

    protected override int GuessPayloadLength { 
      get {
        //Return length only of payload - estimation is difficult
        int length = BodyList.Count * 40;
        return length;
      }
    }

    //***********************************
    //            PAYLOAD METHODS
    //***********************************
    private JsMsgPart Payload {
      get { return GetPayload(JmsStreamBodyAccess.schema); }
    }

    //NOT a defensive copy
    internal IList BodyList {
      // Decoded lazily from the payload and cached. Callers change the live list, so the cache
      // must be written back in UpdateDataFields.
      get {
        if (bodyList_ == null) {
          IList root = (IList)Payload.GetField(0);
          bodyList_ = new JsMsgList(root);
        }
        return bodyList_;
      }
    }
    
    //Called by both serializeContent AND by some accesors, 
    //to ensure that the onWire fields are always up to date
    protected internal override void UpdateDataFields()
    {
      base.UpdateDataFields();
      //Write the converted value, if necessary
      if (bodyList_ != null && bodyList_.IsChanged) {
        Payload.SetField(0, bodyList_);
      }
    }

    //
    //IJsJmsStreamMessage
    //
    public object ReadObject()
    {
      // Past the last element this returns the END_OF_STREAM marker and leaves the cursor where it
      // is, rather than throwing.
      if (streamIndex_ < BodyList.Count)
        return BodyList[streamIndex_++];

      return JsJmsStreamMessageFields.END_OF_STREAM;
    }

    public void WriteBoolean(bool value)
    {
      BodyList.Add(value);
    }

    public void WriteByte(byte value)
    {
      BodyList.Add(value);
    }

    public void WriteShort(short value)
    {
      BodyList.Add(value);
    }

    public void WriteChar(char value)
    {
      BodyList.Add(value);
    }

    public void WriteInt(int value)
    {
      BodyList.Add(value);
    }

    public void WriteLong(long value)
    {
      BodyList.Add(value);
    }

    public void WriteFloat(float value)
    {
      BodyList.Add(value);
    }

    public void WriteDouble(double value)
    {
      BodyList.Add(value);
    }

    public void WriteString(string value)
    {
      BodyList.Add(value);
    }

    public void WriteBytes(byte[] value)
    {
      BodyList.Add(value);
    }

    public void WriteObject(object value)
    {
      BodyList.Add(value);
    }

    public void Reset()
    {
      streamIndex_ = 0;
    }

    public void StepBack()
    {
      // Will not step below 0, so StepBack at the start does nothing.
      if (streamIndex_ > 0)
      {
        streamIndex_--;
      }
    }

    //Clear the message body.
    public override void ClearBody()
    {
      Payload.SetChoiceField(1, 0);
      // The cached list must be dropped as well, or the next access would return the old elements
      // over the cleared payload.
      bodyList_ = null;
      Reset();
    }
  }
  
  //Text messages
  sealed class JsJmsTextMessageImpl : JsJmsMessageImpl, IJsJmsTextMessage
  {    
    private const long serialVersionUID = 1L;
    //No-arg constructor
    internal JsJmsTextMessageImpl()
      : base()
    {
    }
    
    //Construct a new Message object of the given type
    internal JsJmsTextMessageImpl(int flag)
      : base(flag)
    {
      Format ="JMS:text";
      jmo_.PayloadPart.SetPart(1, JmsTextBodyAccess.schema);
      BodyType = JmsBodyType.Text;
      ClearBody();
    }
    
    internal JsJmsTextMessageImpl(JsMsgObject inJmo) : base (inJmo)
    {
    }
    
    protected override int GuessPayloadLength { 
      get {
        //Return length only of payload
        int length = 0;
        string str = (string)Payload.GetField(0);
        if (str != null) 
        {
          // Counts characters, not encoded bytes.
          length = str.Length;
        }
        return length;
      }
    }
    //***********************************
    //            PAYLOAD METHODS
    //***********************************
    private JsMsgPart Payload {
      get { return GetPayload(JmsTextBodyAccess.schema); }
    }
    
    //Clear the message body.
    public override void ClearBody()
    {
      Payload.SetChoiceField(1, 0);
    }
    
    //
    //IJsJmsTextMessage
    //
    public string Text {
      get { return (string)Payload.GetField(0); }
      set { Payload.SetField(0, value); }
    }    
  }
}
