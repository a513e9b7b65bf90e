/*
 * Base class for the sample programs: it gathers options, then builds messaging objects from them.
 * The constructor runs OptionsPresenter for the given context and saves the recorded answers to a
 * response file. The static helpers create a connection factory and destination either from the
 * typed options or, when an initial context was loaded, by returning the objects stored in
 * InitContext. Connection, session, producer and consumer are then built on top of those.
 */
using System;
using System.IO;

namespace IBM.XMS.Samples
{
    public abstract class XMSApp
    {
        protected XMSApp(string[] args, Context ctx)
        {
            // The presenter object is not kept, because its constructor does all the work: it
            // fills Options and, for an initial context, InitContext.
            new OptionsPresenter(ctx);

            // The name comes from connection type and context, for example "wmq-producer.rsp" for
            // a WMQ producer. An existing file of that name is overwritten.
            using (StreamWriter writer = new StreamWriter(Options.ConnectionType.Value.ToLower() + "-" + ctx.ToString().ToLower() + ".rsp"))
            {
                writer.Write(BaseOptions.UserResponses);
            }
        }

        /// <summary>
        /// Returns the initial-context factory when one was loaded; otherwise it builds one for the
        /// connection type, and returns null if the type matches none of the three literals.
        /// </summary>
        protected static IConnectionFactory MyCreateConnectionFactory()
        {
            if (InitContext.context == null)
            {
                switch (Options.ConnectionType.Value)
                {
                    case Literals.WPM:
                        return MyCreateConnectionFactoryWPM();
                    case Literals.RTT:
                        return MyCreateConnectionFactoryRTT();
                    case Literals.WMQ:
                        return MyCreateConnectionFactoryWMQ();
                }   
            }
            else
            {
                return InitContext.connectionFactory;
            }            
            return null;
        }

        private static IConnectionFactory MyCreateConnectionFactoryWPM()
        {
            XMSFactoryFactory factoryFactory = XMSFactoryFactory.GetInstance(XMSC.CT_WPM);
            IConnectionFactory cf = factoryFactory.CreateConnectionFactory();
            cf.SetStringProperty(XMSC.WPM_PROVIDER_ENDPOINTS, Options.Endpoints.Value);
            cf.SetStringProperty(XMSC.WPM_TARGET_TRANSPORT_CHAIN, Options.TargetChain.Value);
            cf.SetStringProperty("busName", Options.Busname.Value);
            return cf;
        }

        private static IConnectionFactory MyCreateConnectionFactoryRTT()
        {
            XMSFactoryFactory factoryFactory = XMSFactoryFactory.GetInstance(XMSC.CT_RTT);
            IConnectionFactory cf = factoryFactory.CreateConnectionFactory();
            cf.SetStringProperty(XMSC.RTT_HOST_NAME, Options.HostnameRTT.Value);
            cf.SetIntProperty(XMSC.RTT_PORT, Options.PortRTT.ValueAsNumber);
            cf.SetIntProperty(XMSC.RTT_CONNECTION_PROTOCOL, Options.ProtocolRTT.ValueAsNumber);
            return cf;
        }

        /// <summary>
        /// Host, port and channel are set even in bindings mode, where those questions were not
        /// asked. A null queue manager is sent as an empty string, and the publish queue is set
        /// only for the V2 broker.
        /// </summary>
        private static IConnectionFactory MyCreateConnectionFactoryWMQ()
        {
            XMSFactoryFactory factoryFactory = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ);
            IConnectionFactory cf = factoryFactory.CreateConnectionFactory();
            cf.SetStringProperty(XMSC.WMQ_HOST_NAME, Options.HostnameWMQ.Value);
            cf.SetIntProperty(XMSC.WMQ_PORT, Options.PortWMQ.ValueAsNumber);
            cf.SetStringProperty(XMSC.WMQ_CHANNEL, Options.ChannelWMQ.Value);
            cf.SetIntProperty(XMSC.WMQ_CONNECTION_MODE, Options.ConnectionMode.ValueAsNumber);
            if (Options.QueueManager.Value == null)
            {
                cf.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, "");
            }
            else
            {
                cf.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, Options.QueueManager.Value);
            }
            cf.SetIntProperty(XMSC.WMQ_BROKER_VERSION, Options.BrokerVersion.ValueAsNumber);
            if (Options.BrokerVersion.ValueAsNumber == XMSC.WMQ_BROKER_V2)
            {
                cf.SetStringProperty(XMSC.WMQ_BROKER_PUBQ, Options.BrokerPublishQueue.Value);
            }
            return cf;
        }

        protected static IConnection MyCreateConnection(IConnectionFactory cf)
        {
            // User ID and password are passed exactly as answered or as copied from the initial
            // context.
            IConnection cn = cf.CreateConnection(Options.UserID.Value, Options.Password.Value);
            return cn;
        }

        protected static ISession MyCreateSession(IConnection connection)
        {
            // Non-transacted session whose received messages are acknowledged automatically.
            ISession ses = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
            return ses;
        }

        protected static IDestination MyCreateDestination(ISession session)
        {
            if (InitContext.context == null)
            {
                switch (Options.ConnectionType.Value)
                {
                    case Literals.WPM:
                        if (Options.DestinationWPM.Value.StartsWith("queue://"))
                        {
                            IDestination wpmqueue = session.CreateQueue(Options.DestinationWPM.Value);
                            ((IDestination)wpmqueue).SetIntProperty(XMSC.DELIVERY_MODE, Options.DeliveryModeWPM.ValueAsNumber);
                            return wpmqueue;
                        }
                        else
                        {
                            IDestination wpmtopic = session.CreateTopic(Options.DestinationWPM.Value);
                            ((IDestination)wpmtopic).SetIntProperty(XMSC.DELIVERY_MODE, Options.DeliveryModeWPM.ValueAsNumber);
                            return wpmtopic;
                        }
                    case Literals.RTT:
                        IDestination rtttopic = session.CreateTopic(Options.DestinationRTT.Value);
                        return rtttopic;
                    case Literals.WMQ:
                        if (Options.DestinationWMQ.Value.StartsWith("topic://"))
                        {
                            IDestination wmqtopic = session.CreateTopic(Options.DestinationWMQ.Value);
                            ((IDestination)wmqtopic).SetIntProperty(XMSC.DELIVERY_MODE, Options.DeliveryModeWMQ.ValueAsNumber);
                            return wmqtopic;
                        }
                        else
                        {
                            IDestination wmqqueue = session.CreateQueue(Options.DestinationWMQ.Value);
                            ((IDestination)wmqqueue).SetIntProperty(XMSC.DELIVERY_MODE, Options.DeliveryModeWMQ.ValueAsNumber);
                            return wmqqueue;
                        }
                }
            }
            else
            {
                return InitContext.destination;
            }
            return null;
        }

        protected static IMessageProducer MyCreateProducer(ISession session, IDestination destination)
        {
            IMessageProducer producer = session.CreateProducer(destination);
            return producer;
        }

        protected static IMessageConsumer MyCreateConsumer(ISession session, IDestination destination)
        {
            // A selector is applied only when one was answered; otherwise the consumer takes every
            // message arriving at the destination.
            return Options.Selector.IsNull()
                ? session.CreateConsumer(destination)
                : session.CreateConsumer(destination, Options.Selector.Value);
        }
    }
}
