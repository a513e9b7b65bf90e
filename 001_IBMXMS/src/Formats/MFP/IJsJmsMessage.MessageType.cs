using System;
using System.Collections.Generic;
using IBM.XMS.Util;
using System.Collections;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// Adds JMS-specific headers and property handling on top of the API message.
    /// </summary>
    public interface IJsJmsMessage : IJsApiMessage
    {
        // Basic get/set methods to access the special handling for JMS.
        //

        // Get/sets PersistenceType, represented by the JMS equivalent
        // values of PERSISTENT and NON_PERSISTENT.
        PersistenceType JmsDeliveryMode
        {
            // A JMS view of the persistence setting.
            get;
            set;
        }


        // Is expiration set in the message header.
        bool IsJmsExpirationSet
        {
            // Check this before JmsExpiration, since an unset expiration is not held as a real
            // value.
            get;
        }

        // methods used by SendOptions
        long JmsExpiration
        {
            get;
            set;
        }


        // Get /Set the Destination for subsequent puts, represented as
        // a byte[].
        byte[] JmsDestination
        {
            // Held as encoded bytes, so the content is not read or checked here.
            get;
            set;
        }
        // Get /Set the Destination for subsequent puts, represented as
        // a byte[].
        byte[] JmsReplyTo
        {
            get;
            set;
        }



        // Is this a redelivery of an previousy delivered message.

        bool JmsRedelivered
        {
            // Read only; it is set by the system on redelivery.
            get;
        }

        //Get /Set a client defined messaging type identifier

        string JmsType
        {
            get;
            set;
        }


        // Get a JMS Message body type identifier. The int is used to avoid
        // a dependency on knowledge of JMSApiMessage or its superclasses.
        JmsBodyType BodyType
        {
            get;
        }

        /// <summary>
        /// Read only delivery count; see RedeliveredCount on IJsMessage.
        /// </summary>
        int JmsXDeliveryCount
        {
            get;
        }



        String JmsXAppId
        {
            get;
            set;
        }
        //
        // Basic get/set methods used to access SI controlled properties
        //


        // Setter Methods which will only update the property in th MFP
        // if it is a different value to the property object.
        // These methods are used to reduce the amount of updates needed
        IList UncheckedForwardRoutingPath
        {
            // These setters skip the write when the value is unchanged, which avoids marking the
            // message as changed.
            set;
        }
        IList UncheckedReverseRoutingPath
        {
            set;
        }
        String UncheckedDiscriminator
        {
            set;
        }
        long UncheckedTimeToLive
        {
            set;
        }
        String UncheckedReplyDiscriminator
        {
            set;
        }

        int UncheckedReplyPriority
        {
            set;
        }

        Reliability UncheckedReplyReliability
        {
            set;
        }

        long UncheckedReplyTimeToLive
        {
            set;
        }




        //
        // Basic get/set methods used to access
        // Message properties (body and API properties)
        //

        // Clear the body. Base implementation does nothing.
        void ClearBody();


        // Gets all property names from the MFP ignoreing the SI reserved properties.
        ISet PropertyNameSet
        {
            // Leaves out SI reserved names, so setting these names back will not touch system
            // properties.
            get;
        }



        //
        // Get methods to read primitive values from the properties.
        //

        object GetObjectProperty(String name);





        //
        // Set methods to set primitive values into _message properties.
        // No attempt is made to spot system properties. You can call this
        // to try and set a system property but it wont work.
        //

        // // Put a primitive value into _message properties.
        void SetObjectProperty(String name, object value);
        //
        // bytes are supported. This method will set value as a long.
        // I is *not* set as a byte.
        // Put a byte, int or string as appropriate from the input value
        // into the MFP.


        // Put a non null byte[], Object, String as appropriate, from the input
        // value into the MFP.
        // null values are silently ignored.
        void SetNonNullProperty(String name, object value);


        //
        // Special methods for consistent handling of application type.
        //
        void SetJmsXAppId(byte value);
        /// <summary>
        /// Byte and string overloads keep the application type consistent whichever form is
        /// supplied.
        /// </summary>
        void SetJmsXAppId(String value);


        // utility methods

        // Clear all user properties.
        void ClearProperties();

        // Does this property exist.
        //
        // With regard to system properties, this means does it exist for _this_ part.
        // i.e. if we are looking at the API user properties, obiously the system
        // user properties should not be considered. Our superclasses would
        // override if they want to. The point is thaat we want to serve up the
        // properties that the partition relates to. In this case API properties.
        //
        // Systems would then validate a property name before they try to set it.
        //
        // So if you are looking at a MFP you can call this method to find out
        // about system properties. But otherwise you need to see if its a api
        // property and then appropriately check the system properties.
        bool PropertyExists(String name);
    }
}
