/*
 * Defines the MQMD version choices (default, version 1 or version 2) and a connection-manager
 * contract built on queue names and Nmqi object handles rather than XMS destinations. As in the
 * XMS contract, callers open, close, send, receive, commit, roll back and clone. Send takes the
 * target and reply names plus a message descriptor, while Receive reports whether a transaction
 * was enlisted.
 */
using System;
using System.ServiceModel.Channels;

namespace IBM.WMQ.WCF
{
    public enum MQMDVersion
    {
      /// <summary>
      /// MQMD version default
      /// </summary>
      MQMD_DEFAULT = 0,
      /// <summary>
      /// MQMD version 1
      /// </summary>
      MQMD_VERSION_1 = 1,
      /// <summary>
      /// MQMD version 2
      /// </summary>
      MQMD_VERSION_2 = 2,
    }

    public interface IWmqConnectionManager
    {
        // Atrributes
        bool IsOpen { get; }
        bool IsTemporaryDestination { get; }

        // Connection Operations
        void Open();
        void Close(bool throwExceptions);

        // Temporary Destination
        string CreateTemporaryDestination(out IBM.WMQ.Nmqi.Hobj tempDestHobj);
        void DestroyTemporaryDestination(string tempDest, IBM.WMQ.Nmqi.Hobj tempDestHobj);

        // Send/Receive
        void Send(System.ServiceModel.Channels.Message wcfMessage, string sendDstn, string replyDstn, MQMessageDescriptor sendMQmd, out bool isExceptionUnRecoverable);

        Message Receive(TimeSpan timeout, string tempDstn, IBM.WMQ.Nmqi.Hobj tempDstnHobj, out WmqMessageDetails msgDetails, out bool isExceptionUnRecoverable, out bool isTransactionEnlisted);

        //Transaction
        void Commit();
        void Rollback();

        // Clone
        object Clone();
    }
}
