using System;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP
{
    // Represents message that can carry a Serialized Object as its playload. It aims
    // to emualte the JMS ObjectMessage.
    // @see SIDOMessage
    // @see SDOMessage
    // @see SISDOMessage
    public interface IJsJmsObjectMessage : IJsJmsMessage
    {
        // Accessor and mutator methods for serializedData.
        // The getter will return null if the content is not set. The setter
        // will throw an Exception if passed null.
        byte[] SerializedObject
        {
            // The setter rejects null; the getter returns null when no object is set.
            get;
            set;
        }
    }
}
