/*
 * Declares creation of queue, topic and general destinations from a name, and of a connection
 * factory that takes no arguments.
 */
using System;

namespace IBM.XMS.Provider
{
        public interface ProviderXmsFactory
        {
                IDestination CreateQueue(String name);
                IDestination CreateTopic(String name);
                IConnectionFactory CreateConnectionFactory();

                IDestination CreateDestination(String name);
        }
}
