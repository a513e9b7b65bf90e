using System;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP
{
    // Public interface to JmsBytesMessage.
    public interface IJsJmsBytesMessage : IJsJmsMessage
    {
        // Accessor and mutator methods for body (a byte[]).
        // The getter will return null if the body is not set. The setter will throw an
        // Exception if given null.
        byte[] Bytes
        {
            // The setter rejects null, so to empty the body set an empty array or call ClearBody.
            get;
            set;
        }
    }
}
