/*
 * Holds the settings for a broker connection: a queue manager name, control and stream queue
 * names, durable and non-durable subscriber queue names, a publish queue and its queue manager
 * name, an MQSPIQueueManager and a version number. Each property is a plain get/set over its own
 * field with no checks, so values are only as valid as whatever sets them.
 */
namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    using System;
    using IBM.WMQ;
    using IBM.XMS;
    using IBM.XMS.Client.WMQ.Common;

    /// <summary>
    /// Being a struct, it is copied on assignment and when passed by value, so setting a property
    /// on a copy leaves the original unchanged. A default instance has null for every string and
    /// for the queue manager, and 0 for the version.
    /// </summary>
    internal struct BrokerConnectionInfo
    {
        private String qmName_;
        private String controlQ_;
        private String streamQ_;
        private String nonDurableSubQueueName_;
        private String durableSubQueueName_;
        private String brokerPublishQueue_;
        private String brokerPublishQueueManager_;
        private MQSPIQueueManager brokerQmgr_;
        private int brokerVersion_;

        internal String QMName
        {
            get
            {
                return qmName_;
            }
            set
            {
                qmName_ = value;
            }
        }

        internal MQSPIQueueManager BrokerQMgr
        {
            get
            {
                return brokerQmgr_;
            }
            set
            {
                brokerQmgr_ = value;
            }
        }

        internal Int32 BrokerVersion
        {
            get { return brokerVersion_; }
            set { brokerVersion_ = value; }
        }

        internal String ControlQ
        {
            get
            {
                return controlQ_;
            }
            set
            {
                controlQ_ = value;
            }
        }

        internal String StreamQ
        {
            get
            {
                return streamQ_;
            }
            set
            {
                streamQ_ = value;
            }
        }

        internal String BrokerPublishQueueName
        {
            get
            {
                return brokerPublishQueue_;
            }
            set
            {
                brokerPublishQueue_ = value;
            }
        }

        internal String BrokerPublishQueueManagerName
        {
            get
            {
                return brokerPublishQueueManager_;
            }
            set
            {
                brokerPublishQueueManager_ = value;
            }
        }

        internal String NonDurableSubscriberQueueName
        {
            get
            {
                return nonDurableSubQueueName_;
            }
            set
            {
                nonDurableSubQueueName_ = value;
            }
        }

        internal String DurableSubscriberQueueName
        {
            get
            {
                return durableSubQueueName_;
            }
            set
            {
                durableSubQueueName_ = value;
            }
        }
    }
}
