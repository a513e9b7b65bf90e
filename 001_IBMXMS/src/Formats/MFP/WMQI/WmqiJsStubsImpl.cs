using System;
using System.Collections;
using System.Diagnostics;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// This is a stub implementation of the JsStubs interface.
  /// </summary>
  internal class WmqiJsStubsImpl : MessageImpl 
  {
    /// <summary>
    /// Memory for the time to live header.
    /// </summary>
    [System.NonSerialized]
    protected internal bool timeToLiveChanged;
    
    /// <summary>
    /// Memory for the time to live header.
    /// </summary>

    [System.NonSerialized]
    protected bool wasTimeToLiveChanged;

    // A trace component for debug
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiJsStubsImpl), "XmsFormats",
                                 "amqmxmsstd.NLS.CWSIFMessages");

    /// <summary>
    /// This runs once per type and only emits a source identification trace line when debug tracing
    /// is on.
    /// </summary>
    static WmqiJsStubsImpl()
    {
      if (tc.DebugEnabled)
        Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Wmqi/Impl/WmqiJsStubsImpl.cs, netClient, nn00 1.8");
    }

    /// <summary>
    /// Internal constructor.  Should not be called.
    /// </summary>
    internal WmqiJsStubsImpl() : base()
    {
    }

    /// <summary>
    /// Is delivery preference set to guaranteed?
    /// </summary>
    public virtual bool GuaranteedDelivery {
      // Members of this stub return fixed defaults (false, 0, null or a fixed enum value), and
      // their setters discard the value. A value set here therefore reads back as the default
      // unless a subclass overrides the member.
      get { return false; }
    }

    /// <summary>
    /// Return true if this is a guaranteed value response?
    /// </summary>
    public virtual bool GuaranteedValue {
      get { return false; }
    }

    /// <summary>
    /// Returns true if this is part of a guaranteed remote browse
    /// </summary>
    public virtual bool GuaranteedRemoteBrowse {
      get { return false; }
    }

    /// <summary>
    /// Returns true if this is part of a guaranteed remote get
    /// </summary>
    public virtual bool GuaranteedRemoteGet {
      get { return false; }
    }
    
    /// <summary>
    /// Gets/sets the MessageWaitTime (MWTime) header field.  The MessageWaitTime
    /// uses interval arithmetic; if the value indicates an expiration time
    /// which was in the past when the message arrived at this client, the value
    /// will have been stored as Int64.MinValue.
    /// </summary>
    public virtual long MessageWaitTime
    {
      get { return 0; }
      set { }
    }
    
    /// <summary>
    /// Gets/sets the current ME arrival timestamp.
    /// </summary>
    public virtual long CurrentMEArrivalTimestamp
    {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the redelivered count value.
    /// </summary>
    public virtual int RedeliveredCount
    {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the SystemMessageSourceUuid header field.
    /// </summary>
    public virtual SIBUuid8 SystemMessageSourceUuid
    {
      // A null is returned for every UUID-typed header in this stub, so callers must handle null.
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the SystemMessageValue header field.
    /// </summary>
    public virtual long SystemMessageValue
    {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets the SIMessageHandle value for the message.  This can only be
    /// set by the JMS layer.
    /// </summary>
    public virtual SIMessageHandle MessageHandle
    {
      get { return null; }
    }

    /// <summary>
    /// Gets/sets the Target bus name
    /// </summary>
    public virtual string Bus {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ForwardRoutingPath
    /// </summary>
    public virtual IList ForwardRoutingPath {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReverseRoutingPath
    /// </summary>
    public virtual IList ReverseRoutingPath {
      get { return null; }
      set { }
    }

    /// <summary>
    /// This is not virtual and is always true, even if a subclass overrides ForwardRoutingPath to
    /// return entries.
    /// </summary>
    public bool ForwardRoutingPathEmpty
    {
      get { return true; }
    }
    
    /// <summary>
    /// This is not virtual and is always true, even if a subclass overrides ReverseRoutingPath.
    /// </summary>
    public bool ReverseRoutingPathEmpty
    {
      get { return true; }
    }

    /// <summary>
    /// Gets/sets the SecurityUserid header
    /// </summary>
    public virtual string SecurityUserId {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the SecurityUserIdSentBySystem setting
    /// </summary>
    public virtual bool SecurityUserIdSentBySystem {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Gets/sets the Mediated header
    /// </summary>
    public virtual bool Mediated {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ProducerType header
    /// </summary>
    public virtual ProducerType ProducerType {
      get { return ProducerType.WMQI; }
      set { }
    }

    /// <summary>
    /// Gets/sets the JsMessageType header
    /// </summary>
    public virtual MessageType JsMessageType {
      get {
          // The admin and control type checks come before the JMS check, so if a class matches
          // more than one test, the first matching test decides. The setter is ignored, so this
          // value cannot be changed from outside.
          if (this is WmqiAdminMessageImpl)
              return MessageType.WMQIAdmin;
          else if (this is WmqiControlMessageImpl)
              return MessageType.WMQIControl;
          else if (this is WmqiJmsMessageImpl)
              return MessageType.JMS;
          else
              return MessageType.WMQIUnknown;
      }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedTargetMessagingEngineUUID header
    /// </summary>
    public virtual SIBUuid8 GuaranteedTargetMessagingEngineUUID {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedProtocolVersion
    /// </summary>
    public virtual byte GuaranteedProtocolVersion {
      get { return 0; }
      set { }
    }
    
    /// <summary>
    /// Gets/sets the RMCorrelator header
    /// </summary>
    public virtual string RMCorrelator {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ARMCorrelator header
    /// </summary>
    public virtual string ARMCorrelator {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the RoutingDestination header
    /// </summary>
    public virtual IJsDestinationAddress RoutingDestination {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReportExpiry feedback options request.
    /// </summary>
    public virtual byte ReportExpiry {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Clears an explicitly set value for detection of uninitialised report fields.
    /// </summary>
    public virtual void UnsetReportExpiry(){}

    /// <summary>
    /// Returns whether ReportExpiry has been set.
    /// </summary>
    public virtual Boolean IsReportExpiryPresent{
      get { return false; }
    }

    /// <summary>
    /// Gets/sets the ReportCOD feedback options request.
    /// </summary>
    public virtual byte ReportCOD {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Clears an explicitly set value for detection of uninitialised report fields.
    /// </summary>
    public virtual void UnsetReportCOD(){}

    /// <summary>
    /// Returns whether ReportCOD has been set.
    /// </summary>
    public virtual Boolean IsReportCODPresent{
      get { return false; }
    }

    /// <summary>
    /// Gets/sets the ReportCOA feedback options request.
    /// </summary>
    public virtual byte ReportCOA {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Clears an explicitly set value for detection of uninitialised report fields.
    /// </summary>
    public virtual void UnsetReportCOA(){}

    /// <summary>
    /// Returns whether ReportCOA has been set.
    /// </summary>
    public virtual Boolean IsReportCOAPresent{
      get { return false; }
    }

    /// <summary>
    /// Gets/sets the GuaranteedSourceMessagingEngineUUID header
    /// </summary>
    public virtual SIBUuid8 GuaranteedSourceMessagingEngineUUID {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedTargetDestinationUUID header
    /// </summary>
    public virtual SIBUuid12 GuaranteedTargetDestinationDefinitionUUID {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedStreamUUID header
    /// </summary>
    public virtual SIBUuid12 GuaranteedStreamUUID {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedProtocolType
    /// </summary>
    public virtual ProtocolType GuaranteedProtocolType {
      get { return ProtocolType.Unknown; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedCrossBusLinkName
    /// </summary>
    public virtual string GuaranteedCrossBusLinkName {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedCrossBusSourceBusUUID header
    /// </summary>
    public virtual SIBUuid8 GuaranteedCrossBusSourceBusUUID {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedValueStartTick
    /// </summary>
    public virtual long GuaranteedValueStartTick {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedValueEndTick header
    /// </summary>
    public virtual long GuaranteedValueEndTick {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedValueValueTick header
    /// </summary>
    public virtual long GuaranteedValueValueTick {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedValueCompletedPrefix header
    /// </summary>
    public virtual long GuaranteedValueCompletedPrefix {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedValueRequestedOnly header
    /// </summary>
    public virtual bool GuaranteedValueRequestedOnly {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedRemoteBrowseId header.
    /// </summary>
    public virtual long GuaranteedRemoteBrowseId {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedRemoteBrowseSequenceNumber header
    /// </summary>
    public virtual long GuaranteedRemoteBrowseSequenceNumber {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Clears the GR-Browse-specific attributes. 
    /// </summary>
    public virtual void ClearGuaranteedRemoteBrowse() { }

    /// <summary>
    /// Gets/sets the GuaranteedRemoteGetWaitTime
    /// </summary>
    public virtual long GuaranteedRemoteGetWaitTime {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedRemoteGetPrevTick header
    /// </summary>
    public virtual long GuaranteedRemoteGetPrevTick {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedRemoteGetStartTick. 
    /// </summary>
    public virtual long GuaranteedRemoteGetStartTick {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the GuaranteedRemoteGetValueTick
    /// </summary>
    public virtual long GuaranteedRemoteGetValueTick {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Clears the GR-Get-specific attributes. 
    /// </summary>
    public virtual void ClearGuaranteedRemoteGet() { }

    /// <summary>
    /// Gets/sets the ExceptionReason header field
    /// </summary>
    public virtual int ExceptionReason {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ExceptionInserts
    /// </summary>
    public virtual string[] ExceptionInserts {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ExceptionTimestamp header
    /// </summary>
    public virtual long ExceptionTimestamp {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets the SystemMessageId
    /// </summary>
    public virtual string SystemMessageId
    {
      get { return null; }
    }

    /// <summary>
    /// Gets/sets the ApiUserId value for the message which is used to maintain the JMSXUserID field
    /// </summary>
    public virtual string ApiUserId
    {
      get { return null; }
      set { }
    }
    
    // Gets or sets the user identification (JMSXUserID) field.
    public string UserId
    {
      get { return null; }
      set { }
    }
    
    /// <summary>
    /// Gets/sets the ApiMessageId as an array of bytes
    /// </summary>
    public virtual byte[] ApiMessageIdAsBytes {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the CorrelationId as an array of bytes
    /// </summary>
    public virtual byte[] CorrelationIdAsBytes {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ConnectionUuid header field.
    /// </summary>
    public virtual SIBUuid12 ConnectionUuid {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Clears all message properties and resets dataFieldsRead to false
    /// </summary>
    public virtual void ClearMessageProperties() { }

    /// <summary>
    /// Resets itemStreamString and itemStreamBytes
    /// </summary>
    public virtual void ClearMessagePayload() { }

    /// <summary>
    /// Gets/sets the ReportException feedback options request.
    /// </summary>
    public virtual byte ReportException {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Returns whether ReportException has been set.
    /// </summary>
    public virtual Boolean IsReportExceptionPresent{
      get { return false; }
    }

    /// <summary>
    /// Clears an explicitly set value for detection of uninitialised report fields.
    /// </summary>
    public virtual void UnsetReportException(){}

    /// <summary>
    /// Gets/sets the ReportNAN ActivityReport option
    /// </summary>
    public virtual bool ReportNAN {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReportPAN ActivityReport option
    /// </summary>
    public virtual bool ReportPAN {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReportPassMsgId ActivityReport option
    /// </summary>
    public virtual bool ReportPassMsgId {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReportPassCorrelId ActivityReport option
    /// </summary>
    public virtual bool ReportPassCorrelId {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReportDiscardMsg feedback options request.
    /// </summary>
    public virtual bool ReportDiscardMsg {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReportFeedback option flags - this is just a
    /// bitmap of the report bits above but it is more conveneient
    /// to work with.
    /// </summary>
    public virtual int ReportFeedback {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Returns whether ReportFeedback has been set.
    /// </summary>
    public virtual Boolean IsReportFeedbackPresent{
      get { return false; }
    }

    /// <summary>
    /// Clears an explicitly set value for detection of uninitialised report fields.
    /// </summary>
    public virtual void UnsetReportFeedback(){}

    /// <summary>
    /// Clears the explicitly set reply header fields in case reply overrides are required
    /// </summary>
    public virtual void ClearReplyFields(){}

    /// <summary>
    /// Gets/sets the ReplyDiscriminator header field
    /// </summary>
    public virtual string ReplyDiscriminator {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReplyPriority header field
    /// </summary>
    public virtual int ReplyPriority {
      // -1 means "not set"; unlike most numeric defaults here, it is not 0.
      get { return -1; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReplyReliability header field
    /// </summary>
    public virtual Reliability ReplyReliability {
      get { return Reliability.NotSpecified; }
      set { }
    }

    /// <summary>
    /// Gets/sets the ReplyTimeToLive header field - default is -1 which means
    /// not modified from the TimeToLive
    /// </summary>
    public virtual long ReplyTimeToLive {
      // -1 means the reply keeps the message's own TimeToLive.
      get { return -1; }
      set { }
    }
            
    private void SetFlagValue(byte flagBit, Boolean val)
    {
    }

    private byte Flags { get { return 0; } set { } }

    /// <summary>
    /// Gets/sets the Reliability header field
    /// </summary>
    public virtual Reliability Reliability {
      get { return Reliability.NotSpecified; }
      set { }
    }

    /// <summary>
    /// Gets/sets the TimeToLive header field.  The TimeToLive uses
    /// interval arithmetic; if the value after setting is less than the current
    /// value of the mwtime, the TimeToLive will be set to zero (a TTL of
    /// zero means a message should be discarded, not that it is immortal).
    /// TimeToLive must only be set on publications.
    /// </summary>
    public virtual long TimeToLive
    {
      get { return 0; }
      set { }
    }

    /// <summary>
    /// Gets/sets the remaining Time To Live header field - this is a convenience
    /// function retained from the JLite base class.
    /// </summary>
    public virtual long RemainingTimeToLive
    {
      get 
      {
        // With the stub values (TimeToLive 0) this returns -1. With an override, for example
        // TimeToLive 5000 and MessageWaitTime 1200, it returns 3800. Any TimeToLive of 0 or less
        // reports -1.
        long timeToLive = this.TimeToLive;
        if ( timeToLive > 0 )
          return timeToLive - this.MessageWaitTime;
        return -1; 
      
      }
      set 
      {
        // The remaining value is turned back into a full TimeToLive by adding the wait time; for
        // example, 1200 + 3800 gives 5000. The changed flag is set even when the TimeToLive setter
        // ignores the value, as it does in this stub.
        long newTtl = this.MessageWaitTime + value;
        this.TimeToLive = newTtl;
        this.timeToLiveChanged = true;
      }
    }

    /// <summary>
    /// Gets the ExceptionMessage
    /// </summary>
    public virtual string ExceptionMessage
    {
      get { return null; }
    }

    /// <summary>
    /// Gets the ExceptionProblemDestination header field
    /// </summary>
    public virtual string ExceptionProblemDestination
    {
      get { return null; }
    }

    /// <summary>
    /// Gets/sets the JMSXAppID system property.
    /// </summary>
    public string JmsXAppId
    {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets the JMSXDeliveryCount system property.
    /// </summary>
    public int JmsXDeliveryCount
    {
      get { return 0;  }
    }

    /// <summary>
    /// Resets the internal flags that assist code to detect a remaining Time To Live that has
    /// changed after the message is set.
    /// </summary>
    public virtual void ClearRemainingTimeToLiveChanged() 
    { 
      // Only timeToLiveChanged is cleared; wasTimeToLiveChanged is tracked separately.
      this.timeToLiveChanged = false;
    }

    /// <summary>
    /// Indicates whether the remaining Time To Live has changed.
    /// </summary>
    public virtual bool RemainingTimeToLiveChanged
    {
      get { return this.timeToLiveChanged; }
    }

    /// <summary>
    /// Resets the flags storing information on whether remaining ttl changed.
    /// </summary>
    public void clearWasRemainingTimeToLiveChanged()
    {
      // This clears only wasTimeToLiveChanged, not the flag read by RemainingTimeToLiveChanged.
      this.wasTimeToLiveChanged = false;
    }

    /// <summary>
    /// Gets if the remaining ttl has changed across readeds.
    /// </summary>
    public bool wasRemainingTimeToLiveChanged()
    {
      return this.wasTimeToLiveChanged;
    }

    /// <summary>
    /// Gets an arbitrary item stored in the transmission
    /// layer context area.
    /// </summary>
    public object GetSystemContextItem(String name)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetSystemContextItem", new Object[] {name});
      
      // The exit trace is written before the throw, so trace entry and exit stay paired even
      // though this call always fails.
      if (tc.EntryEnabled)
        Tr.Exit(tc, "GetSystemContextItem");
      
      // Every call ends in NotImplementedException; callers must not depend on a context item.
      throw new System.NotImplementedException();
    }

    /// <summary>
    /// Sets an arbitrary item stored in the transmission
    /// layer context area.
    /// </summary>
    public virtual void PutSystemContextItem(String name, Object item)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "PutSystemContextItem", new Object[] {name, item});
      
      if (tc.EntryEnabled)
        Tr.Exit(tc, "PutSystemContextItem");

      // Every call ends in NotImplementedException after the trace pair.
      throw new System.NotImplementedException();
    }

    /// <summary>
    /// Ignored by this stub.
    /// </summary>
    public IList UncheckedForwardRoutingPath
    {
      set 
      {
      }
    }

    /// <summary>
    /// Ignored by this stub.
    /// </summary>
    public IList UncheckedReverseRoutingPath
    {
      set 
      {
      }
    }

    /// <summary>
    /// Sets the field without checking/logging/overloading methods,
    /// just puts the value in the underlying schema.
    /// </summary>
    public long UncheckedTimeToLive
    {
      set 
      {
        // This goes through the virtual TimeToLive setter, so a subclass override of that setter
        // decides what is stored.
        this.TimeToLive = value;
      }
    }
    
    /// <summary>
    /// Ignored by this stub.
    /// </summary>
    public int UncheckedReplyPriority
    {
      set 
      {
      }
    }

    /// <summary>
    /// Ignored by this stub.
    /// </summary>
    public Reliability UncheckedReplyReliability
    {
      set 
      {
      }
    }

    /// <summary>
    /// Ignored by this stub.
    /// </summary>
    public long UncheckedReplyTimeToLive
    {
      set 
      {
      }
    }
    
    public void SetJmsXAppId(byte value)
    {
    }
  }
}
