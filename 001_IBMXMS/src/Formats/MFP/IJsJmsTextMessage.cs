using System;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP
{
    // Represents the API javax.jms.TextMessage, and the MFP JmsTextMessage.
    // This interface is used as a parameter or return value for methods which take or
    // return a IJsJmsTextMessage
    // @see JmsTextMessage
    // @see JmsTextMessageImpl

    public interface IJsJmsTextMessage : IJsJmsMessage
    {
        // Accessor and mutator methods for Text.
        // The getter will return null if the text is not set. The setter will throw an
        // Exception if given null.
        string Text
        {
            // The setter rejects null; the getter returns null when no text is set.
            get;
            set;
        }
    }
}
