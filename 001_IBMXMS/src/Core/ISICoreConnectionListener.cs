using System;
using IBM.XMS.Core;


namespace IBM.XMS.Core
{
    /// <summary>
    /// Callbacks arrive on threads other than the caller's, so implementations must not block them
    /// for long.
    /// </summary>
    public interface ISICoreConnectionListener
    {
        // Asynchronous exception has occured.
        void AsynchronousException(IConsumerSession consumer, Exception exception);

        // Notification that the ME to which this connection is attached is quiescing.
        void MeQuiescing(ISICoreConnection connection);

        // Communication with the ME is no longer available.
        // Notification that the connection is no longer available.
        void CommsFailure(ISICoreConnection connection, SIConnectionLostException exception);

        // Notification that the ME to which this connection was attached is no longer available.
        void MeTerminated(ISICoreConnection connection);

    }
}
