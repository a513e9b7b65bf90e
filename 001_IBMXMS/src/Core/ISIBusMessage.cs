using System;
using System.Collections.Generic;

using System.Collections;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Core view of a message as seen by sessions; the MFP interfaces extend it with wire-level
    /// headers.
    /// </summary>
    public interface ISIBusMessage
    {
        // Get /Set the routing path (IList of SIDestinationAddresses) of the message.
        IList ForwardRoutingPath
        {
            // Non-generic list whose elements are ISIDestinationAddress; nothing checks element
            // types at compile time.
            get;
            set;
        }

        //Get the reverse routing path (IList of SIDestinationAddress) of the message.
        IList ReverseRoutingPath
        {
            // Filled in as the message travels, so replies can retrace the path.
            get;
            set;
        }

        // Get / Set the discriminator of the forward routing path of the message.
        string Discriminator
        {
            // Selection criteria match against this, as ISelectionCriteria.Discriminator.
            get;
            set;
        }

        //Get / Set the JMS message priority

        int Priority
        {
            // An int with no range check here; validation is left to the implementing class.
            get;
            set;
        }

        //Message reliability
        Reliability Reliability
        {
            // NotSpecified means the destination default applies.
            get;
            set;
        }

        //Message time-to-live.. Negative value means no expiry.
        long TimeToLive
        {
            // A negative value means no expiry, so zero is an immediate expiry, not "unset".
            get;
            set;
        }
        //Amount of time remaining until the message expires(TimeToLive - time in msg store )
        //Negative value means no expiry. Value 0 means expired.
        long RemainingTimeToLive
        {
            // For example, a TTL of 10000 after 4000 in the store leaves 6000; once this reaches 0
            // the message has expired.
            get;
            set;
        }
        //Reply discriminator for the message
        string ReplyDiscriminator
        {
            // The Reply fields are copied onto any reply; ClearReplyFields resets all of them
            // together.
            get;
            set;
        }

        //Message reply priority
        int ReplyPriority
        {
            get;
            set;
        }

        //Get / Set the message reply reliability
        Reliability ReplyReliability
        {
            get;
            set;
        }

        //Get / Set the message reply time-to-live
        long ReplyTimeToLive
        {
            // Follows the same negative-means-no-expiry rule as TimeToLive.
            get;
            set;
        }

        //Message handle to allow re-identfication of this message in the system for administrative purposes.
        SIMessageHandle MessageHandle
        {
            // Read only; the system assigns it and callers cannot set it.
            get;
        }

        //Clear the reply fields.
        void ClearReplyFields();

        //Accessor for the SystemMessageId. Returns null of not set.
        String SystemMessageId
        {
            // Null until the system has assigned an id.
            get;
        }

        //Accessor for the ExceptionReason. Returns zero of not set.
        int ExceptionReason
        {
            // Zero means no exception, so real reasons are never zero; see the SIRC constants.
            get;
        }

        // Accessor for ExceptionInserts. Returns null of not set
        String[] ExceptionInserts
        {
            // Values substituted into the message text of ExceptionReason.
            get;
        }

        //Accessor for the timestamp
        // Return the timestamp of when the message was inserted onto the exception destination
        long ExceptionTimestamp
        {
            // Meaningful only on messages taken from an exception destination.
            get;
        }

        // Accesor for the original destination from where the message was sent
        String ExceptionProblemDestination
        {
            // The destination the message was heading for before it was rerouted.
            get;
        }

        // Return the type of the Expiry report
        byte ReportExpiry
        {
            // Each report byte has a matching IsPresent flag, because every byte value could be a
            // legal setting, so none can mean "unset".
            get;
            set;
        }

        // Gets if the report expiry has been explicitly set
        bool IsReportExpiryPresent { get; }

        // unsets the ReportExpiry
        void UnsetReportExpiry();

        // Get the type of the exception report
        byte ReportException
        {
            // Same present/unset pattern as ReportExpiry.
            get;
            set;
        }

        //Return true if the report exception field is known to have been explicitly set
        bool IsReportExceptionPresent { get; }

        // unsets the exception report parameter
        void UnsetReportException();

        //Get the type of the confirm on delivery  report
        byte ReportCOD
        {
            // Same present/unset pattern as ReportExpiry.
            get;
            set;
        }

        // Return true if the report COD field is known to have been explicitly set.
        bool IsReportCODPresent { get; }


        // Unset the report COD parameter.
        void UnsetReportCOD();

        //Get the type of the  confirm on arrival report.
        byte ReportCOA
        {
            // Same present/unset pattern as ReportExpiry.
            get;
            set;
        }

        // Return true if the Report COA field is known to have been explicitly set.
        bool IsReportCOAPresent { get; }

        // Unset the report COA parameter.
        void UnsetReportCOA();


        // Determine whether a positive action notification is wanted.
        bool ReportPAN
        {
            // Plain bools with no present flag, so "unset" reads the same as false.
            get;
            set;
        }

        // determine whether a negative action notification is wanted.
        bool ReportNAN
        {
            get;
            set;
        }

        // determine whether the original message id should be passed on for
        // a report message, or the report message's new messages id should be used.
        bool ReportPassMsgId
        {
            get;
            set;
        }

        // determine whether the original correlation id should be passsed on for a
        //report message or the report messages existing correlation id used.
        bool ReportPassCorrelId
        {
            get;
            set;
        }

        // determine whether the message should be discarded
        // if a report message cannot be delivered.
        bool ReportDiscardMsg
        {
            get;
            set;
        }
        /// <summary>
        /// Feedback code for report messages, with the same present/unset pattern as the report
        /// bytes.
        /// </summary>
        int ReportFeedback
        {
            get;
            set;
        }
        /// <summary>
        /// Zero may be a valid feedback value, so read this flag rather than comparing with zero.
        /// </summary>
        bool IsReportFeedbackPresent { get; }
        void UnsetReportFeedback();
    }
}
