using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// Header view seen by applications, shared by all JMS message kinds.
    /// </summary>
    public interface IJsApiMessage : IJsMessage, ICommonMessageHeaders
    {
        // Accessor and mutators for messageId. Return Null if not set,
        String ApiMessageId
        {
            // Null when unset; ApiMessageIdAsBytes gives the same id without a string conversion.
            get;
            set;
        }

        // Accessor and mutators for CorrelationId. Returns Null if not set.
        String CorrelationId
        {
            get;
            set;
        }

        // Accessor and mutator for the API UserId
        // Getting a message from a queue or publishing a message to a topic
        // results in the UserId header being set to the username returned by
        // JAAS.

        String UserId
        {
            // When a message is taken from a queue or published to a topic, this is replaced with
            // the authenticated user name.
            get;
            set;
        }

        // Accessor and mutator methods for Format Indicator. Return null if not set.
        string Format
        {
            get;
            set;
        }

        // Retrieve a item from the user properties map.
        // Return null if name not in map.
        object GetUserProperty(String name);

        // Does the user properties Map contain 'name' as a key
        bool UserPropertyExists(String name);

        // Put an item in the system context container.
        void PutSystemContextItem(string key, object item);

        // Get an item from the system context container.
        object GetSystemContextItem(string key);

    }
}
