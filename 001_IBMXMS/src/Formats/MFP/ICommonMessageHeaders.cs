using Uuid = IBM.XMS.Util.SIBUuid8;
using Uuid12 = IBM.XMS.Util.SIBUuid12;
using IBM.XMS.Util;
namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// Headers shared by every message kind, whether API or system.
    /// </summary>
    public interface ICommonMessageHeaders
    {
        // The SI Wire Protocols now place constraints on how the
        // ProtocolType and ProtocolVersion headers can be set.
        // The details of these constraints encapsulated by the
        // MessageProcessor.setProtocolTypeAndVersion method. Client code MUST
        // now use this method rather than set these headers directly.


        // Accessor and mutator methods for Mediated header.
        // Gets/Sets the boolean indicating whether this message has
        // been mediated at some point in its travels.

        bool Mediated
        {
            // Once a mediation has run the flag stays set, so later steps can tell the message was
            // mediated.
            get;
            set;
        }


        // Accessor and mutator methods for RoutingDestination header.
        // Gets/Sets the IJsDestinationAddress representing the logical
        // destinaion that the message is to be (or has been) routed to. This should not
        // be set when the message is being sent, as the control components will use
        // their own local information to direct the message along the correct forward routing path.
        // For diagnostic purposes, we now also write the RoutingDestination for received messages.
        IJsDestinationAddress RoutingDestination
        {
            // Leave unset when sending; on received messages it is filled in for diagnostics only.
            get;
            set;
        }


        //
        // Methods below this point are Guaranteed Protocol MFP fields set some as of then undefined value.
        //

        // Accessor and mutator methods for GuaranteedSourceMessagingEngineUUID.
        Uuid GuaranteedSourceMessagingEngineUUID
        {
            // The Guaranteed fields are used by the engines' delivery protocol, not by
            // applications.
            get;
            set;
        }

        // Accessor and mutator methods for GuaranteedTargetMessagingEngineUUID.
        Uuid GuaranteedTargetMessagingEngineUUID
        {
            get;
            set;
        }

        // Accessor and mutator methods for GuaranteedTargetDestinationDefinitionUUID.
        Uuid12 GuaranteedTargetDestinationDefinitionUUID
        {
            get;
            set;
        }

        // Accessor and mutator methods for GuaranteedStreamUUID.
        Uuid12 GuaranteedStreamUUID
        {
            get;
            set;
        }

        // Accessor and mutator methods for GuaranteedProtocolType.
        // These have to be ProtocolType objects to allow for "undefined" results.
        ProtocolType GuaranteedProtocolType
        {
            // Set through MessageProcessor.setProtocolTypeAndVersion, as the note at the top of
            // this interface requires, not directly.
            get;
            set;
        }

        // Accessor and mutator methods for GuaranteedProtocolVersion.
        // These have to be ProtocolVersion objects to allow for "undefined" results.
        byte GuaranteedProtocolVersion
        {
            // A byte cannot represent "undefined"; 0 is the only neutral value here.
            get;
            set;
        }

        // Accessor and mutator methods for GuaranteedCrossBusLinkName.
        string GuaranteedCrossBusLinkName
        {
            get;
            set;
        }

        // Accessor and mutator methods for GuaranteedCrossBusSourceBusUUID.
        Uuid GuaranteedCrossBusSourceBusUUID
        {
            // Used only when a message crosses from one bus to another.
            get;
            set;
        }
    }
}
