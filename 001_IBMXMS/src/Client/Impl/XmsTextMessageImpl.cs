/*
 * Implements the text message type over a provider text message that holds the body. Each
 * constructor marks the message type as text. The body object comes either from the provider
 * message passed in or from CreateProviderMessage. The Text property reads and writes straight
 * through to that body object.
 */
using System;

using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
  internal class XmsTextMessageImpl : XmsMessageImpl, IBM.XMS.ITextMessage, IBM.XMS.IMessage, IBM.XMS.IPropertyContext
  {
    public XmsTextMessageImpl(XmsSessionImpl session)
      : base(session)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "XmsTextMessageImpl_ctor(session)");

        this.messageType_ = MESSAGETYPE_TEXT;
        
        if (tc.EntryEnabled)
            Tr.Exit(tc, "XmsTextMessageImpl_ctor(session)");
    }

    public XmsTextMessageImpl(string connectionType)
      : base(connectionType)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "XmsTextMessageImpl_ctor(connectionType)");
        this.messageType_ = MESSAGETYPE_TEXT;
        if (tc.EntryEnabled)
            Tr.Exit(tc, "XmsTextMessageImpl_ctor(connectionType)");
    }

    /// <summary>
    /// Wraps a message that already exists at the provider level and keeps the typed reference, so
    /// Text can reach it without a cast.
    /// </summary>
    internal XmsTextMessageImpl(ProviderTextMessage newMsg,

                                XmsSessionImpl newSess,
                                string connectionTypeName)
      : base((ProviderMessage)newMsg, newSess, connectionTypeName)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "XmsTextMessageImpl_ctor(newMsg,newSess,connectionTypeName)");
        this.providerTextMessage_ = newMsg;
        this.messageType_ = MESSAGETYPE_TEXT;
        if (tc.EntryEnabled)
            Tr.Exit(tc, "XmsTextMessageImpl_ctor(newMsg,newSess,connectionTypeName)");
    }

    internal XmsTextMessageImpl(XmsSessionImpl session, IMessage textMessage)
        : base(session, textMessage)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "XmsTextMessageImpl_ctor(session,textMessage)");
        try
        {
            // The body is copied through the Text setter, so the body-writeable check applies to
            // this new message. A source that is not a text message contributes its ToString
            // output instead.
            if (textMessage is ITextMessage)
            {
                this.Text = ((ITextMessage)textMessage).Text;
            }
            else 
            {
                this.Text = textMessage.ToString();
            }
            this.messageType_ = MESSAGETYPE_TEXT;
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsTextMessageImpl_ctor(session,textMessage)");
        }

    }

    public virtual String Text
    {
        get
        {
            return providerTextMessage_.Text;
        }
       set
        {
          // CheckBodyWriteable runs before the provider body is changed, with "SetText" as the
          // operation label.
          this.CheckBodyWriteable("SetText");
          this.providerTextMessage_.Text = value;
        }
    }

    public override string ToString()
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "ToString()");
        string str = base.ToString();
        // The body is cut to 100 characters plus " ...", so a 250-character text shows only its
        // first 100, and null shows as "<null>". An XMSException while reading Text is swallowed,
        // and the base description alone is returned.
        try
        {
            string stringToAppend = this.Text;
            if (stringToAppend == null)
                stringToAppend = "<null>";
            else if (stringToAppend.Length > 100)
                stringToAppend = stringToAppend.Substring(0, 100) + " ...";
            str = str + "\n" + stringToAppend;
        }

        catch (XMSException)
        {
        }

        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ToString()");
        }

        return str;
    }



    /// <summary>
    /// With no session, the provider factory is asked for a text message with a null provider
    /// session. The created message is kept in providerTextMessage_ and also returned as the
    /// generic provider message.
    /// </summary>
    protected override ProviderMessage CreateProviderMessage(XmsSessionImpl session)
      {
          if (tc.EntryEnabled)
              Tr.Entry(tc, "CreateProviderMessage(session)");
          if (session != null)
          {
              providerTextMessage_ = providerMessageFactory_.CreateTextMessage(session.ProviderSession);
          }
          else
          {
              providerTextMessage_ = providerMessageFactory_.CreateTextMessage(null);
          }

          if (tc.EntryEnabled)
              Tr.Exit(tc, "CreateProviderMessage(session)");
          return providerTextMessage_;
      }

    /// <summary>
    /// Field initializers run before the base constructor, so a value assigned by
    /// CreateProviderMessage during base construction is not reset to null by this one.
    /// </summary>
    private ProviderTextMessage providerTextMessage_ = null;

    private static readonly IBM.XMS.Util.TraceComponent tc = IBM.XMS.Util.Tr.Register(typeof(XmsTextMessageImpl), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

  }
}
