using System;
using System.Collections.Generic;
using System.Collections;

namespace IBM.XMS.Core.Impl
{
    //Cardinality of producers on  a particular destination
    public enum ProducerCardinality
    {
        //No producers allowed
        Inhibited = 0,

        //Any number of producers allowed.
        Unrestricted = 1
    }

    //Kind of retention for messages held in this destination.
    public enum Retention
    {
        //No retention enabled
        None = 0,

        //Only the latest message should be retained
        Latest = 1
    }
}

namespace IBM.XMS.Core
{
    //Interface for generically accessing destination configuration information for a given destination.
    public interface IDestinationConfiguration
    {
        //Default priority for messages sent to the destination
        int DefaultPriority
        {
            // A message priority taken as an int; ISIBusMessage.Priority uses the same type.
            get;
        }

        //Destination for exception messages generated on the destination.
        string ExceptionDestination
        {
            get;
        }

        //Name of the destination configuration information
        string Name
        {
            get;
        }

        //Uuid of the destination to which these information are related.
        string UUID
        {
            get;
        }

        //Description of the destination.
        string Description
        {
            get;
        }

        //Map of destination context information
        IDictionary DestinationContext
        {
            // Non-generic dictionary, so keys and values come back as object and callers must cast
            // them.
            get;
        }

        // Returns the destination type
        // Used by helper classes
        CoreDestinationType DestinationType
        {
            // Callers switch on this instead of testing the concrete address type.
            get;
        }

        //Default Reliability for the destination.

        Reliability DefaultReliability
        {
            // Used when a message carries Reliability.NotSpecified.
            get;
        }

        //Array of forward routing path addresses for the destination
        ISIDestinationAddress[] DefaultForwardRoutingPath
        {
            // Array order is routing order; the first element is the first hop.
            get;
        }

        //Maximum number of failed deliveries after which a message should be causes.
        int MaxFailedDeliveries
        {
            // Counts failed deliveries of one message; past this limit the message is no longer
            // redelivered to consumers.
            get;
        }

        //Maximum reliability for the destination.
        Reliability MaxReliability
        {
            // Compared with a producer's reliability override; SIRC0010 reports an override above
            // this maximum.
            get;
        }

        //Destination address for replies to messages that are sent to the destination
        ISIDestinationAddress ReplyDestination
        {
            // Null when the destination sets no default reply destination.
            get;
        }

        //Whether this destination can be overidden by individual producers on the destiataion.
        bool ProducerQOSOverrideEnabled
        {
            // When false, producer overrides are refused, as SIRC0008 reports.
            get;
        }

        //Whether receives are allowed from this destination
        bool ReceiveAllowed
        {
            // When false, consumer sessions are refused, as SIRC0005 reports.
            get;
        }

        // Whether receives are only allowed from one consumer at a time for this destination.
        bool ReceiveExclusive
        {
            // When true, only one consumer may receive at a time; UnlockAll on the consumer
            // session is tied to this mode.
            get;
        }

        // Whether send operations are allowed on the destination
        bool SendAllowed
        {
            // When false, sends are refused, as SIRC0004 and SIRC0024 report.
            get;
        }
    }
}
