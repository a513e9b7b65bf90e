using System;
using System.Collections;
using System.Collections.Generic;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
    // MFP specific expansion point
    public interface IJsMessage : ISIBusMessage, ICommonMessageHeaders
    {
        // Accessor and mutator methods for sentMessage.
        IJsMessage Sent
        {
            // Sent and Received give the outbound and inbound views of the same message.
            get;
        }

        // Accessor and mutator methods for recvMessage.
        IJsMessage Received
        {
            get;
        }




        //
        // Accessor and mutator methodsfor GuaranteedDelivery header
        //

        // Gets/Sets the boolean indicating if the _message is guaranteed to be delivered.

        bool GuaranteedDelivery
        {
            get;
        }

        /// <summary>
        /// Together with the GuaranteedValue tick fields, this is used by the guaranteed delivery
        /// protocol.
        /// </summary>
        bool GuaranteedValue
        {
            get;
        }

        // Accessor and mutator methods for GuaranteedRemoteBrowse header.

        bool GuaranteedRemoteBrowse
        {
            get;
        }

        // Accessor and mutator methodsfor GuaranteedRemoteGet header.

        bool GuaranteedRemoteGet
        {
            get;
        }

        //
        // Accessor and mutator methods for ForwardRoutingPathEmpty header.
        //

        // Returns whether or not the ForwardRoutingPath is empty.
        // This value is not readable by API and SIBus client code,
        // instead it is used by control components in establishing
        // message delivery, and can only be read once the message
        // has been sent.
        bool ForwardRoutingPathEmpty
        {
            // Only valid after the message has been sent; control components read it, not
            // applications.
            get;
        }


        //
        // Accessor and mutator methods for ReverseRoutingPathEmpty header.
        //

        // Returns whether or not the ReverseRoutingPath is empty.
        // This value is not readable by API and SIBus client code,
        // instead it is used by control components in establishing
        // message response, and can only be read once the message
        // has been sent.

        bool ReverseRoutingPathEmpty
        {
            get;
        }

        // Method to get the Timestamp <p>NOTE: accessor is available from interface
        // ISIBusMessage, mutator is not publicly available, and is
        // only to be used through the explicit type IJsMessage.
        // <p>Array of complicated getters and setters. Some compute the result on the fly
        // some cache the value in a local variable
        long Timestamp
        {
            // The setter is meant only for code holding the IJsMessage type, not plain
            // ISIBusMessage users.
            get; set;
        }

        // Accessor and mutator methods for MessageWaitTime header.
        long MessageWaitTime
        {
            get;
            set;
        }


        // Accessor and mutator methods for CurrentMEArrivalTimestamp.
        long CurrentMEArrivalTimestamp
        {
            get;
            set;
        }

        // Accessor and mutator methods for RedeliveredCount.
        int RedeliveredCount
        {
            // Redelivery count, kept here together with a setter.
            get;
            set;
        }

        // Accessor and mutator methods for SystemMessageSourceUuid
        Util.SIBUuid8 SystemMessageSourceUuid
        {
            get;
            set;
        }

        // Accessor and mutator methods for SystemMessageValue
        long SystemMessageValue
        {
            get;
            set;
        }

        // Accessor and mutator methods for Bus
        string Bus
        {
            get;
            set;
        }

        // Accessor and mutator methods for SecurityUserId
        String SecurityUserId
        {
            get;
            set;
        }

        // Accessor and mutator methods for SecurityUserIdSentBySystem.
        bool SecurityUserIdSentBySystem
        {
            get;
            // Shows whether SecurityUserId was set by the system rather than by the sender.
            set;
        }

        //
        // Accessor and mutator methods for ProducerType header.
        //

        // Gets the property set at the destination as being
        // the "mbean" name that is associated with the
        // producer, so it can be more easily correlated in MicroMonitoring.

        ProducerType ProducerType
        {
            // Set at the destination and read only here.
            get;
        }


        // Accessor and mutator methods for messageType available
        // through this base interface.

        MessageType JsMessageType
        {
            get;
        }

        //
        // Diagnosis of exception Messages
        //

        // Method to fetch the exception message
        String ExceptionMessage
        {
            // Diagnostic text for messages on an exception destination.
            get;
        }

        // Accessor and mutator methods for RMCorrelator.

        String RMCorrelator
        {
            get;
            set;
        }

        // Accessor and mutator methods for ARMCorrelator.

        String ARMCorrelator
        {
            get;
            set;
        }


        //
        // Accessor and mutator methods for GuaranteedValueStartTick.
        //

        long GuaranteedValueStartTick
        {
            get;
            set;
        }

        //
        // Accessor and mutator methods for GuaranteedValueEndTick.
        //

        long GuaranteedValueEndTick
        {
            get;
            set;
        }

        //
        // Accessor and mutator methods for GuaranteedValueValueTick.
        //

        long GuaranteedValueValueTick
        {
            get;
            set;
        }

        //
        // Accessor and mutator methods for GuaranteedValueCompletedPrefix.
        //

        long GuaranteedValueCompletedPrefix
        {
            get;
            set;
        }

        //
        // Accessor and mutator methods for GuaranteedValueRequestedOnly.
        //

        bool GuaranteedValueRequestedOnly
        {
            get;
            set;
        }




        /**
         * Access to the GRB header.
         */
        long GuaranteedRemoteBrowseId
        {
            // The GRB fields are reset by ClearGuaranteedRemoteBrowse, and the GRG fields by
            // ClearGuaranteedRemoteGet.
            get;
        }

        /**
         * Access to the GRB header.
         */
        long GuaranteedRemoteBrowseSequenceNumber
        {
            get;
        }


        // Clear the GRB headers.
        void ClearGuaranteedRemoteBrowse();

        // Clear the GRG headers.
        void ClearGuaranteedRemoteGet();



        // Accessor and mutator methods for tick GuaranteedRemoteGetWaitTime.

        long GuaranteedRemoteGetWaitTime
        {
            get;
            set;
        }


        // Accessor and mutator methods for tick GuaranteedRemoteGetPrevTick.

        long GuaranteedRemoteGetPrevTick
        {
            get;
            set;
        }

        // Accessor and mutator methods for tick GuaranteedRemoteGetStartTick.

        long GuaranteedRemoteGetStartTick
        {
            get;
            set;
        }

        // Accessor and mutator methods for tick GuaranteedRemoteGetValueTick.

        long GuaranteedRemoteGetValueTick
        {
            get;
            set;
        }


        //
        // Methods below this are the existing accessor and mutator methods that operate
        // with the API UserId. The methods have been renamed as ApiUserId and ApiResolvedUserId.
        // Note that the accessor methods provided by the ISIBusMessage, have been turned into
        // private methods so that client code cannot access the API UserId. In this way,
        // the line between core message processor headers, and other headers is preserved.

        // Accessor and mutator methods for ApiUserId.

        string ApiUserId
        {
            // The API user id, which differs from SecurityUserId.
            get;
            set;
        }

        //
        // Helper methods to support the new cross-bus protocol.
        //

        // make an inbound IJsJmsMessage from the passed in outbound
        // (this) IJsJmsMessage. The control components need to have a set of inbound messages in order to look
        // at the message headers and hence deliver the message to the appropriate destination.
        // So, client code must transform each the outbound message to an inbound message using
        // this method.
        IJsJmsMessage MakeInboundJmsMessage();

        // Encodes the message into a list of byte[] buffers that are
        // suitable for sending down a comms connection.
        //
        // This method will first ensure that the passed in connection
        // is compatible with the wire format agreement between the
        // client and this ME.
        IList Encode(Object connection);

        // Compute how long this message takes to encode
        int EncodedLength
        {
            // Exact encoded size, while ApproximateLength is cheaper but less precise.
            get;
        }

        // return 1 flat byte array form of this message. This can be deserialized
        // back to the original message using MessageProcessor.decodeMessage(byte [])
        byte[] Flatten();

        // Return an approximate value for hte length of the message on the wire;
        int ApproximateLength
        {
            get;
        }

        //
        // Provides faster access to the Message Id and Correlation Id as byte arrays
        // to avoid doing the sixteen-character edtCheckedSystemMessageId conversions to Strings
        //

        byte[] ApiMessageIdAsBytes
        {
            // Byte forms of the ids, which avoid a string conversion.
            get;
            set;
        }

        byte[] CorrelationIdAsBytes
        {
            get;
            set;
        }

        //
        // New helper methods used to lazily clear message properties and replace them
        // at the destination. Note that this method is not present in the
        // Message MBean interface, the equivalent functionality is provides by
        // quiesce/unquiesce.
        //
        void ClearMessageProperties();

        //
        // Companion methods to perform correct handling of primed messages in the messagepoint.
        //

        // Clear the message payload. This this called when a message is primed (as well as when
        // messages are consumed in the normal way). The reason this is done is primed messages
        // are brought in and stored on the store list of the message store. But the messages
        // them selves are not stored in their serialised form, so the message payload must be cleared so that
        // the "message" stored under the entry does not reference any state that is associated
        // with the core message (ie. the time stamped) object. Furhtermore, this also allows
        // a means of quickly discarding message payload, while maintaining the message header
        // if it is no longer required by the messagepoint (ie. too high messages)
        //
        // This functionality is currently only used for primed messages in the MP, and are not
        // used for in flight messages in remote queues, or for sourcematch reflections.
        // Indeed, when a remote queue walks to the head of the list, if the message is
        // restored (non-persistent, state no marked for deletion) then it gets re-encoded.
        void ClearMessagePayload();

        // Reset the indication that the TTL has been decremented from the original TTL.
        void ClearRemainingTimeToLiveChanged();

        // A method to determine whether the given message has had its TTL decremented from the
        // original TTL. This method disregards whether there was an expiry specified as a
        // send paramter.
        //
        // Return true if the TTL has been changed (will only normally be true if the message
        // has remained in the store for a period of time)/
        bool RemainingTimeToLiveChanged
        {
            // True only if the TTL has been decremented, typically after time spent in the store;
            // an expiry given at send time is not counted.
            get;
        }





        //
        // Producer connection identifier for reordering solution
        //

        // Accessor and mutator methods for the producer connection identifier
        SIBUuid12 ConnectionUuid
        {
            // Identifies the producer's connection so the messages it sends can be put back in
            // order.
            get;
            set;
        }


    }
}
