using System;
using IBM.XMS.Util;       // IValueCarrier
using System.Collections;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// A structure to hold all the QOP constants..
  /// </summary>
  public struct Qop
  {
    /// <summary>
    /// These values are a progression of bit masks: 2, then 6 which adds bit 2, then 14 which adds
    /// bit 3. Each level therefore contains the bits of the level below it.
    /// </summary>
    public const byte SA_UNDEFINED = 0;
    public const byte SA_NONE = 1;
    public const byte SA_CINTEGRITY = 2;
    public const byte SA_MINTEGRITY = 6;
    public const byte SA_PRIVACY = 14;
  };

  /// <summary>
  /// A table of rows and columns carried by a message.
  /// </summary>
  public interface IWmqiTable : IList
  {
    /// <summary>
    /// Gets or sets the value in row <c>i</c> and column <c>j</c>.
    /// </summary>
    object this[int i, int j]
    {
      get; set;
    }

    /// <summary>
    /// Inserts a row of values at the given index.
    /// </summary>
    void InsertRow(int index, params object[] values);

    /// <summary>
    /// Adds a row of values and returns its index.
    /// </summary>
    int AddRow(params object[] values);

    /// <summary>
    /// Gets the underlying collection of rows.
    /// </summary>
    ICollection List
    {
      get;
    }
  }

  /// <summary>
  /// Marker type grouping the admin messages; it adds no members.
  /// </summary>
  public interface IWmqiAdminMessage : IWmqiMessage {}

  public interface IWmqiNormalMessage : IWmqiMessage
  {
    /// <summary>
    /// Gets or sets the <c>OldTrack</c> value for this message.
    /// </summary>
    int OldTrack
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>Tid</c> value for this message.
    /// </summary>
    int Tid
    {
      get; set;
    }
  }

  public interface IWmqiErrorMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>Id</c> value for this message.
    /// </summary>
    long Id
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>Code</c> value for this message.
    /// </summary>
    int Code
    {
      get; set;
    }
  }

  public interface IWmqiControlMessage : IWmqiMessage
  {
    /// <summary>
    /// Gets or sets the <c>Track</c> value for this message.
    /// </summary>
    int Track
    {
      get; set;
    }
  }

  public interface IWmqiConnGrantMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>Server</c> value.
    /// </summary>
    int Server
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>Connection</c> value.
    /// </summary>
    int Connection
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>Client</c> value.
    /// </summary>
    int Client
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>ClientId</c> value.
    /// </summary>
    string ClientId
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>PublisherId</c> value.
    /// </summary>
    string PublisherId 
    {
      get; set; 
    }
  }

  public interface IWmqiConnFailMessage : IWmqiAdminMessage
  {
    /// <summary> 
    /// Gets or sets the <c>Code</c> value. (WMQIv210) 
    /// </summary>
    int Code 
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>Version</c> value. (WMQIv210)
    /// </summary>
    int Version 
    {
      get; set;
    }
  }

  public interface IWmqiNackMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>StartStamp</c> value.
    /// </summary>
    long StartStamp
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>EndStamp</c> value.
    /// </summary>
    long EndStamp
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>NackForce</c> value.
    /// </summary>
    bool NackForce
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>IsCs</c> value.
    /// </summary>
    bool IsCs
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>NackCuriousD</c> value.
    /// </summary>
    bool NackCuriousD
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellFrom</c> value.
    /// </summary>
    string SrcCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellTo</c> value.
    /// </summary>
    string SrcCellTo
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>DstCellFrom</c> value.
    /// </summary>
    string DstCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>DstCellTo</c> value.
    /// </summary>
    string DstCellTo
    {
      get; set;
    }
  }

  public interface IWmqiPreValueMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>LPrefix</c> value.
    /// </summary>
    long LPrefix
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>FinalPrefix</c> value.
    /// </summary>
    long FinalPrefix
    {
      get;set; 
    }

    /// <summary>
    /// Gets or sets the <c>StartStamp</c> value.
    /// </summary>
    long StartStamp
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>EndStamp</c> value.
    /// </summary>
    long EndStamp
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellFrom</c> value.
    /// </summary>
    string SrcCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellTo</c> value.
    /// </summary>
    string SrcCellTo
    {
      get; set;
    }
  }

  public interface IWmqiQopUpdateMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>QopCode</c> value.
    /// </summary>
    byte QopCode
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>Subject</c> value.
    /// </summary>
    string Subject
    {
      get; set;
    }
  }

  public interface IWmqiReleaseReply : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>ReleasePrefix</c> value.
    /// </summary>
    long ReleasePrefix
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellFrom</c> value.
    /// </summary>
    string SrcCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellTo</c> value.
    /// </summary>
    string SrcCellTo
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>DstCellFrom</c> value.
    /// </summary>
    string DstCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>DstCellTo</c> value.
    /// </summary>
    string DstCellTo
    {
      get; set;
    }
  }

  public interface IWmqiReleaseExpectedMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>Stamp</c> value.
    /// </summary>
    long Stamp
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellFrom</c> value.
    /// </summary>
    string SrcCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellTo</c> value.
    /// </summary>
    string SrcCellTo
    {
      get; set;
    }
  }

  public interface IWmqiAckExpectedMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>Stamp</c> value.
    /// </summary>
    long Stamp
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellFrom</c> value.
    /// </summary>
    string SrcCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellTo</c> value.
    /// </summary>
    string SrcCellTo
    {
      get; set;
    }
  }

  public interface IWmqiAckMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>AckPrefix</c> value.
    /// </summary>
    long AckPrefix
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellFrom</c> value.
    /// </summary>
    string SrcCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellTo</c> value.
    /// </summary>
    string SrcCellTo
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>DstCellFrom</c> value.
    /// </summary>
    string DstCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>DstCellTo</c> value.
    /// </summary>
    string DstCellTo
    {
      get; set;
    }
  }

  public interface IWmqiSilenceMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>StartStamp</c> value.
    /// </summary>
    long StartStamp
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>EndStamp</c> value.
    /// </summary>
    long EndStamp
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>LPrefix</c> value.
    /// </summary>
    long LPrefix
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>FinalPrefix</c> value.
    /// </summary>
    long FinalPrefix
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SilenceForce</c> value.
    /// </summary>
    bool SilenceForce
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellFrom</c> value.
    /// </summary>
    string SrcCellFrom
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SrcCellTo</c> value.
    /// </summary>
    string SrcCellTo
    {
      get; set;
    }
  }

  public interface IWmqiUnsubscribeRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Id</c> value.
    /// </summary>
    int Id
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>SubscriptionMode</c> value.
    /// </summary>
    int SubscriptionMode
    {
      get; set; 
    }

    /// <summary>
    /// Gets or sets the <c>DurableSubName</c> value.
    /// </summary>
    string DurableSubName
    {
      get; set;
    }
  }

  public interface IWmqiUnsubscribeReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>URStatus</c> value.
    /// </summary>
    int URStatus
    {
      get; set;
    }
  }

  public interface IWmqiTopicQuery : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>TopicKey</c> value.
    /// </summary>
    string TopicKey
    {
      get; set; 
    }

    /// <summary>
    /// Gets an IList of Property keys.
    /// </summary>
    IList PropertyKeys 
    {
      // Get-only; callers change the contents of the returned list rather than replacing it.
      get;
    }
  }

  public interface IWmqiTopicQueryReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>TopicKey</c> value.
    /// </summary>
    string TopicKey
    {
      get; set; 
    }

    /// <summary>
    /// Gets an IDictionary of Property values.
    /// </summary>
    IDictionary PropertyValues 
    {
      // Get-only; the values are read from or written into the returned dictionary.
      get;
    }
  }

  public interface IWmqiPublishReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <code>Status</code> value.
    /// </summary>
    int Status 
    {
      get; set;
    }
  }

  public interface IWmqiSetClientIdRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Id</c> value.
    /// </summary>
    string Id
    {
      get; set; 
    }
  }

  public interface IWmqiSetClientIdReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Status</c> value.
    /// </summary>
    int Status
    {
      get; set;
    }
  }

  public interface IWmqiSetPublisherIdRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Id</c> value.
    /// </summary>
    string Id 
    {
      get; set;
    }
  }

  public interface IWmqiSetPublisherIdReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Status</c> value.
    /// </summary>
    int Status
    {
      get; set;
    }
  }

  public interface IWmqiDeactivateRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Id</c> value.
    /// </summary>
    string Id
    {
      get; set;
    }
  }

  public interface IWmqiDeactivateReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Status</c> value.
    /// </summary>
    int Status
    {
      get; set;
    }
  }

  public interface IWmqiReactivateRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>ReconnId</c> value.
    /// </summary>
    string ReconnId
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>Topic</c> value.
    /// </summary>
    string Topic
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>Query</c> value.
    /// </summary>
    string Query
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>StartTimeTable</c> value.
    /// </summary>
    IWmqiTable StartTimeTable
    {
      get; set;
    }
  }

  public interface IWmqiReactivateReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>ReconnId</c> value.
    /// </summary>
    string ReconnId
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>Id</c> value.
    /// </summary>
    int Id
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>TminsTable</c> value.
    /// </summary>
    IWmqiTable TminsTable
    {
      get; set;
    }
  }

  public interface IWmqiSubscribeRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Subject</c> value.
    /// </summary>
    string Subject
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>Query</c> value.
    /// </summary>
    string Query
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>SubscriptionMode</c> value.
    /// </summary>
    int SubscriptionMode
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>DurableSubName</c> value.
    /// </summary>
    string DurableSubName
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>MulticastEnabled</c> value.
    /// </summary>
    bool MulticastEnabled
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>ReliableMulticast</c> value.
    /// </summary>
    bool ReliableMulticast
    {
      get; set;
    }
  }


  public interface IWmqiSubscribeReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Id</c> value.
    /// </summary>
    int Id
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>ReconnId</c> value.
    /// </summary>
    string ReconnId
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>MulticastEnabled</c> value.
    /// </summary>
    bool MulticastEnabled
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>TminsTable</c> value.
    /// </summary>
    IWmqiTable TminsTable
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>StartTimeTable</c> value.
    /// </summary>
    IWmqiTable StartTimeTable
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>TopicsTable</c> value.
    /// </summary>
    IWmqiTable TopicsTable
    {
      get; set;
    }
  }

  public interface IWmqiQuerySubscriptionsRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Topic</c> value.
    /// </summary>
    string Topic
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>Query</c> value.
    /// </summary>
    string Query
    {
      get; set;
    }
  }

  public interface IWmqiQuerySubscriptionsReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>ReplyTable</c> value.
    /// </summary>
    IWmqiTable ReplyTable
    {
      get; set;
    }
  }

  public interface IWmqiControlSilenceMessage : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Id</c> value.
    /// </summary>
    int Id
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>PubEnd</c> value.
    /// </summary>
    long PubEnd
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>BeginTS</c> value.
    /// </summary>
    long BeginTS
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>EndTS</c> value.
    /// </summary>
    long EndTS
    {
      get; set;
    }
  }

  public interface IWmqiGapMessage : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Id</c> value.
    /// </summary>
    int Id
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>PubEnd</c> value.
    /// </summary>
    long PubEnd
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>BeginTS</c> value.
    /// </summary>
    long BeginTS
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>EndTS</c> value.
    /// </summary>
    long EndTS
    {
      get; set;
    }
  }

  public interface IWmqiEndOfCatchupMessage : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Id</c> value.
    /// </summary>
    int Id
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <code>PubEndsTable</code> value.
    /// </summary>
    IList PubEndsTable
    {
      get; set;
    }
  }

  public interface IWmqiControlReleaseRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <code>ReconnId</code> value.
    /// </summary>
    string ReconnId
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <code>ReplyExpected</code> value.
    /// </summary>
    bool ReplyExpected
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <code>ReleaseTimeTable</code> value.
    /// </summary>
    IWmqiTable ReleaseTimeTable
    {
      get; set;
    }
  }

  public interface IWmqiControlReleaseReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <code>Status</code> value.
    /// </summary>
    int Status
    {
      get; set;
    }
  }

  public interface IWmqiFeatureExchangeMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <code>Query</code> value.
    /// </summary>
    bool Query
    {
      get; set;
    }

    /// <summary>
    /// Gets or set the <c>Features</c> value.
    /// </summary>
    IWmqiTable Features
    {
      get; set;
    }
  }

  public interface IWmqiNotUnderstoodMessage : IWmqiAdminMessage
  {
    /// <summary>
    /// Gets or sets the <c>Version</c> value.
    /// </summary>
    int Version
    {
      get; set;
    }
  }

  public interface IWmqiFreeWindowAdvertisementMessage : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Start</c> value.
    /// </summary>
    long Start
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the <c>NumAvail</c> value.
    /// </summary>
    long NumAvail
    {
      get; set;
    }
  }

  public interface IWmqiMulticastControlRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Message</c> value.
    /// </summary>
    byte[] Message
    {
      get; set;
    }
  }

  public interface IWmqiMulticastControlReply : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Message</c> value.
    /// </summary>
    byte[] Message
    {
      get; set;
    }
  }

  public interface IWmqiMulticastTopicsUpdateRequest : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>Topic</c> value.
    /// </summary>
    string Topic
    {
      get; set;
    }
  }

  public interface IWmqiMulticastTopicsUpdateMessage : IWmqiControlMessage
  {
    /// <summary>
    /// Gets or sets the <c>TopicsTable</c> value.
    /// </summary>
    IWmqiTable TopicsTable
    {
      get; set;
    }
  }

  /// <summary>
  /// Messages that carry no data beyond their type: the ping, delivery start/stop and disconnect
  /// exchanges and the reply to a control message that was not understood.
  /// </summary>
  public interface IWmqiPingRequest : IWmqiAdminMessage {}
  public interface IWmqiPingReply : IWmqiAdminMessage {}
  public interface IWmqiStartDeliveryRequest : IWmqiControlMessage {}
  public interface IWmqiStartDeliveryReply : IWmqiControlMessage {}
  public interface IWmqiStopDeliveryRequest : IWmqiControlMessage {}
  public interface IWmqiStopDeliveryReply : IWmqiControlMessage {}
  public interface IWmqiDisconnectRequest : IWmqiControlMessage {}
  public interface IWmqiDisconnectReply : IWmqiControlMessage {}
  public interface IWmqiControlNotUnderstood : IWmqiControlMessage {}
}
