/*
 * Carries a text body by keeping a text-specific message object in txtMsg_ and routing the Text
 * property through it. That object comes either from InstantiateMessage, the factory hook that
 * creates a new text message for a connection type, or from the receiving-side constructor that
 * wraps one already delivered. Both of those paths set messageClass_ to the text type marker.
 * ToString appends a shortened body to the base description, and the hash code follows txtMsg_.
 */
using System;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Impl 
{
  internal class TextMessage : Message, ITextMessage
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(TextMessage), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages"); 
        
    /// <summary>
    /// Typed view of the underlying message; stays null until InstantiateMessage or the receiving
    /// constructor assigns it.
    /// </summary>
    private IJsJmsTextMessage txtMsg_ = null;

    public TextMessage(ConnectionType connType) : base(connType) {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "TextMessage()");
      }
      
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "TextMessage()");
      }
    }


    public TextMessage(ConnectionType connType, String text) : base(connType) {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "TextMessage(String)");
      }
      
      txtMsg_.Text = text;
      
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "TextMessage(String)");
      }
    }
    
    // Used at the receiving end. 
    internal TextMessage(IJsJmsTextMessage newMsg, Session newSess) : base(newMsg, newSess)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "TextMessage(JsJmsTextMessage, Session)");
      }

      txtMsg_ = newMsg;
      messageClass_ = "XMS_MESSAGE_TYPE_TEXT";
      
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "TextMessage(JsJmsTextMessage, Session)");
      }
    }
    
    
    internal TextMessage(ITextMessage textMessage) : base(textMessage) 
    {
      try
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "TextMessage(ITextMessage)");
        }

        // Copies through the Text setter, so the body-writeable check runs here as for any other
        // write.
        Text = textMessage.Text;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "TextMessage(ITextMessage)");
        }
      }
    }
    
    public String Text 
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "Text.get()");
        }
        
        String txt = txtMsg_.Text;
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Text.get(): txt = " + txt);
        }
        
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Text.get()");
        }
        
        return txt;
      }
        
      set
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "Text.set()");
        }
        if(tc.DebugEnabled)
        {
          Tr.Debug(tc, "Text.set(): value = " + value);
        }
        
        try
        {
          // Called before assigning, so if the check throws, the stored text is left as it was.
          CheckBodyWriteable("Text");
          txtMsg_.Text = value;
        }
        finally
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "Text.set()");
          }
        }
      }
    }

	  public override string ToString()
  	{
      String str = base.ToString();
	    // If reading Text throws an XMSException, the catch below leaves str as the base
	    // description alone.
	    try
	    {
	      String text = Text;

        // If too big limit to being 100 chars, or if null, say so
	      if (text == null)
	          text = "<null>";
	      else if (text.Length > 100)
	          text = text.Substring(0, 100) + " ...";

        str = str + "\n" + text;
	    }
	    catch (XMSException)
	    {
	    }

	    return str;
	  }
	  
	  protected override IJsJmsMessage InstantiateMessage(ConnectionType connType)
    {
    	if (tc.EntryEnabled)
    	{
    		Tr.Entry(tc, "InstantiateMessage()");
    	}

	  	IJsJmsTextMessage msg = null;

	  	try
	  	{
        msg = Message.GetJmsMessageFactory(connType).CreateJmsTextMessage();
        messageClass_ = "XMS_MESSAGE_TYPE_TEXT";
      }
	  	catch(MessageCreateFailedException mcfe)
	  	{
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "InstantiateMessage(): Error: " + mcfe.ToString());
        }
		
	  		// The failure is traced and rethrown unchanged, so txtMsg_ is not assigned and no
	  		// message is returned.
	  		throw;
	  	}

    	txtMsg_ = msg;
    	if (tc.EntryEnabled)
    	{
    		Tr.Exit(tc, "InstantiateMessage()");
    	}
    	
    	return msg;
    }

    public override bool Equals(Object o)
    {
      return base.Equals(o);
    }
    
    public override int GetHashCode()
    {
      // Returns 0 before any underlying message is attached; after that the hash is the underlying
      // message's, while Equals stays with the base class.
      if (txtMsg_ == null)
      {
        return 0;
      }
        
      return txtMsg_.GetHashCode();
    }
  }
}
