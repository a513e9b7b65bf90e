using System;
using IBM.XMS.Core;


namespace IBM.XMS.Core
{
    // Represents a connection SI Core API. This is the root object for the core API
    // and is obtained by calling SICoreConnectionFactory.CreateConnection.
    // There is only one operation defined on the connection - close which closes
    // the connection and the objects under it.
    // Connection close all associated Producer and Consumer Sessions.
    public interface ISICoreConnection
    {

        // Return the SIXAResource that may be used to enlist the physical connection(s) in a JTA transaction.
        // Coordinated transactions should be made using the SXAResource obtained from the corresponding SICoreConnection object.
        ISIXAResource SIXAResource
        {
            // Use this resource, not a separate one, for coordinated transactions on this
            // connection.
            get;
        }

        // Return the name of the connected default ME.
        string MEName
        {
            // Identifies the engine the connection was made to; equivalence tests depend on it.
            get;
        }

        // Return the UUID of the connected default ME.
        string MEUuid
        {
            get;
        }

        // Return a List of connection listeners for events on this connection.
        ISICoreConnectionListener[] ConnectionListeners
        {
            get;
        }

        // Description of the API level used
        string ApiLevelDescription
        {
            get;
        }

        // Major version of the API level used.
        long ApiMajorVersion
        {
            // Major and minor versions read together as one API level, for example 2 and 1.
            get;
        }

        // Minor version of the API level used.
        long ApiMinorVersion
        {
            get;
        }

        // Return the resolved and canonicalised user Id that will be used by other players such as authorisation.
        string ResolvedUserId
        {
            // The user id after resolution, which may differ from the name passed to
            // CreateConnection.
            get;
        }

        // Create a byte [] unique id
        // May be used by the client to create unique sub.name when creating durable subscription
        byte[] CreateUniqueId();

        // Create a temporary destination using the information given
        ISIDestinationAddress CreateTemporaryDestination(Distribution distribution, String destinationPrefix);

        // Delete a temporary destination
        void DeleteTemporaryDestination(ISIDestinationAddress destAddr);

        // Create a durable subscription using the information given
        // Cloned from JMS 1.1 so that a JMS provider can support multiple JMS Topic Connections
        // using a single ME connection.
        // If necessary the connection will create a new shared ME connection using the alternateUser.

        void CreateDurableSubscription(
                                        String subscriptionName,
                                        String durableSubscriptionHome,
                                        ISIDestinationAddress destinationAddress,
                                        ISelectionCriteria criteria,
                                        bool supportsMultipleConsumers,
                                        bool nolocal,
                                        String alternateUser);

        // Create a Unregistered ConsumerSession for this durable subscription.
        IConsumerSession CreateConsumerSessionForDurableSubscription(
                                                            String subscriptionName,
                                                            String durableSubscriptionHome,
                                                            ISIDestinationAddress destinationAddress,
                                                            ISelectionCriteria criteria,
                                                            bool supportsMultipleConsumers,
                                                            bool nolocal,
                                                            Reliability reliability,
                                                           bool enableReadAhead,
                                                           Reliability unrecoverableReliability,
                                                           bool bifurcatable,
                                                           String alternateUser);

        // Delete a durable subscription
        // Cloned from JMS 1.1 so that a JMS provider can support multiple JMS Topic Connections
        // using a single ME connection. Note that durable subscriptions scoped to a client identifier are deleted using a client id shared connection. 
        // If necessary the connection will create a new shared ME connection using the alternateUser.
        void DeleteDurableSubscription(String subscriptionName, String durableSubscriptionHome);

        // Close the connection and all the objects under the connection
        void Close();

        // Create an uncoordinated transaction factory
        ISIUncoordinatedTransaction CreateUncoordinatedTransaction();

        // Create a producer session using the information given
        IProducerSession CreateProducerSession(
                                                    ISIDestinationAddress destAddr,
                                                    CoreDestinationType destType,
                                                    IOrderingContext extendedMessageOrderingContext,
                                                    String alternateUser);

        // Create a producer session using the information given
        IProducerSession CreateProducerSession(
                                                    ISIDestinationAddress destAddr,
                                                    String discriminator,
                                                    CoreDestinationType destType,
                                                    IOrderingContext extendedMessageOrderingContext,
                                                    String alternateUser);

        // Create a consumer session using the information given
        IConsumerSession CreateConsumerSession(
                                                    ISIDestinationAddress destAddr,
                                                    CoreDestinationType destType,
                                                    ISelectionCriteria criteria,
                                                    Reliability reliability,
                                                    bool enableReadAhead,
                                                    bool nolocal,
                                                    Reliability unrecoverableReliability,
                                                    bool bifurcatable,
                                                    String alternateUser);

        // Send a message using the details given
        void Send(
                    ISIBusMessage msg,
                    ISITransaction tran,
                    ISIDestinationAddress destAddr,
                    CoreDestinationType destType,
                    IOrderingContext extendedMessageOrderingContext,
                    String alternateUser);

        // Receive a message with no wait using the details given
        // Receive with no wait.
        ISIBusMessage ReceiveNoWait(
                                    ISITransaction tran,
                                    Reliability unrecoverableReliability,
                                    ISIDestinationAddress destAddr,
                                    CoreDestinationType destType,
                                    ISelectionCriteria criteria,
                                    Reliability reliability,
                                    String alternateUser);

        // Receive with wait.
        ISIBusMessage ReceiveWithWait(
                                       ISITransaction tran,
                                       Reliability unrecoverableReliability,
                                       ISIDestinationAddress destAddr,
                                       CoreDestinationType destType,
                                       ISelectionCriteria criteria,
                                       Reliability reliability,
                                       int timeout,
                                       String alternateUser);

        // Create browser session using the information given..
        IBrowserSession CreateBrowserSession(
                                                    ISIDestinationAddress destinationAddress,
                                                    CoreDestinationType destType,
                                                    ISelectionCriteria criteria,
                                                    String alternateUser);

        // Clone this connection.
        ISICoreConnection CloneConnection();

        // See if this connection is equivalent to the passed-in one.
        // Two connections are equivalent if they are established between
        // the same ME and the same user.
        // This method is used in pooling connections.
        bool IsEquivalentTo(ISICoreConnection rhs);

        // Add an SI connection listener
        void AddConnectionListener(ISICoreConnectionListener listener);

        // Remove an SI connection listener
        void RemoveConnectionListener(ISICoreConnectionListener listener);

        // Get a destination configuration object members of which provide for access to configuration information for a given destination.
        IDestinationConfiguration GetDestinationConfiguration(ISIDestinationAddress destAddr);

        // Creates an IOrderingContext instance that is associated with this CoreConnection.
        IOrderingContext CreateOrderingContext();

        /// <summary>
        /// The id must come from IConsumerSession.Id of an existing session on the same engine.
        /// </summary>
        IBifurcatedConsumerSession CreateBifurcatedConsumerSession(long id);

        /// <summary>
        /// The reason should be one of the SIRC constants and inserts fill its message text; this
        /// runs under the given transaction.
        /// </summary>
        void SendToExceptionDestination(
                    ISIDestinationAddress address,
                    ISIBusMessage message,
                    int reason,
                    String[] inserts,
                    ISITransaction tran,
                    String alternateUser);

    }
}
