using System;
using IBM.XMS;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// This is the concrete implementation of the IJsJmsTextMessage interface.
  /// </summary>
  internal sealed class WmqiJmsTextMessageImpl : WmqiJmsMessageImpl, IJsJmsTextMessage
  {
    private const long serialVersionUID = 1L;

    /// <summary>
    /// Internal constructor - used by WmqiJmsMessageFactoryImpl.
    /// </summary>
    internal WmqiJmsTextMessageImpl() :
      base()
    {
    }

    /// <summary>
    /// Constructs a WmqiJmsTextMessageImpl from scratch.
    /// </summary>
    internal WmqiJmsTextMessageImpl(int flag) :
      base(flag)
    {
      // initialise a new JMS text message
      Format = "JMS:text";
      // ClearBody runs last, so a new text message starts with a null body.
      BodyType = JmsBodyType.Text;
      ClearBody();
    }

    /// <summary>
    /// Construct a WmqiJmsTextMessageImpl wrapping the given schema.
    /// </summary>
    internal WmqiJmsTextMessageImpl(WmqiMsgObject inJmo) :
      base(inJmo)
    {
    }

    // The JMS specification does not mandate a maximum size, so we
    // don't enforce it.

    /// <summary>
    /// Returns an estimate of the payload length.  Only used
    /// to pre-size the payload buffer.
    /// </summary>
    protected override int GuessPayloadLength
    {
      get 
      {
        int guessLength = 0;
        String text = (string) jmo_.GetField(27);
        // A cleared body (null) gives a guess of 0. The length counts characters, not encoded
        // bytes.
        if (text != null)
          guessLength = text.Length;
        return guessLength;
      }
    }

    /// <summary>
    /// Clears the message body to allow a message to be reused.
    /// </summary>
    public override void ClearBody()
    {
      // Null, not an empty string, marks a cleared body; Text then returns null.
      jmo_.SetField(27, null);
    }

    /// <summary>
    /// Gets / sets the text value for this message.
    /// </summary>
    public String Text
    {
        get { return (String) jmo_.GetField(27); }
        set { jmo_.SetField(27, value); }
    }
  }
}
