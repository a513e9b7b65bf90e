using IBM.XMS;
using IBM.XMS.Util;
using WmqiEnvelopAccess = IBM.XMS.Formats.MFP.Schema.WmqiEnvelopAccess;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the ConnGrant message.
  // </summary>
  // Description
  //   This is a message sent to the client upon a successful connection.
  internal class WmqiConnGrantMessageImpl : WmqiAdminMessageImpl, IWmqiConnGrantMessage
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiConnGrantMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiConnGrantMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiConnGrantMessageImpl(int flag) : base(flag)
    {
      // Selects the connGrant payload, then defaults every field so the length can be computed.
      jmo_.SetChoiceField((int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_connGrant);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.Server = 0;
      // Zero is used only as a placeholder value.
      this.Connection = 0;
      this.Client = 0;
      // Null clears the id field. The getter also returns null unless the id choice is selected.
      this.ClientId = null;
      this.PublisherId = null;
    }

    // for internal use
    internal WmqiConnGrantMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }

    ///<summary> Return true length if possible, else estimate in bytes
    ///
    /// This should be at least as long as the real length
    ///</summary>
    protected override int GuessPayloadLength
    {
      // 12 bytes of fixed header plus a 100-byte allowance for the grant body, 112 in total.
      get
      {
        return 12 + 100; // payloadchoice + xsi:version + wmqiConnGrant
      }
    }
   
    public int Server
    {
      get 
      {
        return jmo_.GetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.server);
      }
      set 
      {
        jmo_.SetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.server, value);
      }
    }

    public int Connection
    {
      get 
      {
        return jmo_.GetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.connection);
      }
      set 
      {
        jmo_.SetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.connection, value);
      }
    }

    public int Client
    {
      get 
      {
        return jmo_.GetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.client);
      }
      set 
      {
        jmo_.SetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.client, value);
      }
    }

    /// <summary>
    /// Returns null unless the id choice is selected, even if a value was stored.
    /// </summary>
    public string ClientId
    {
      get 
      {
        string retVal = null;
        int choice = jmo_.GetChoiceField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.clientIdChoice);
        if (choice == (int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.clientIdChoice_id)
        {
          retVal = (string)jmo_.GetField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.clientId);
        }
        return retVal;
      }
      set 
      {
        // Writes the value without setting clientIdChoice, so it reads back only when that choice
        // is id.
        jmo_.SetField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.clientId, value);
      }
    }

    /// <summary>
    /// Reads back only when clientIdChoice selects id.
    /// </summary>
    public string PublisherId
    {
      get 
      {
        string retVal = null;
        int choice = jmo_.GetChoiceField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.clientIdChoice);
        if (choice == (int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.clientIdChoice_id)
        {
          retVal = (string)jmo_.GetField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.publisherId);
        }
        return retVal;
      }
      set 
      {
        jmo_.SetField((int)WmqiEnvelopAccess.WmqiEnvelop.wmqiConnGrant.publisherId, value);
      }
    }
  }
}
