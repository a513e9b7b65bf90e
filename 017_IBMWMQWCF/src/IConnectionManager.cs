/*
 * Contract for a connection manager that opens and closes an XMS connection, creates and destroys
 * temporary destinations, and sends and receives WCF messages with per-message overrides. It also
 * commits, rolls back and clones itself, and Send and Receive report through out flags whether a
 * failure is unrecoverable.
 */
using System;
using System.ServiceModel.Channels;

namespace IBM.WMQ.WCF {
  public interface IConnectionManager {
    // Atrributes
    bool IsOpen { get; }
    bool IsTemporaryDestination { get; }

    // Connection Operations
    void Open();
    void Close(bool throwExceptions);

    // Temporary Destination
    IBM.XMS.IDestination CreateTemporaryDestination();
    void DestroyTemporaryDestination(IBM.XMS.IDestination tempDest);

    // Send/Receive
    void Send(Message wcfMessage, XmsMessageDetails overrides, out bool isExceptionUnRecoverable);

    Message Receive(TimeSpan timeout, XmsReceiveProps overrides, out XmsMessageDetails msgDetails, out bool isExceptionUnRecoverable, out bool isTransactionEnlisted);

    //Transaction
    void Commit();
    void Rollback();

    // Clone
    object Clone();
  }
}
