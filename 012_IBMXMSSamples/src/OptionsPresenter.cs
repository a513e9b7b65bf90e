/*
 * Runs the interactive question sequence that fills the shared static Options values before any
 * messaging object is built. Which questions are asked depends on the running program's Context,
 * the samples mode and the connection type. The constructor does all the work: it asks the mode,
 * optionally loads an initial context, asks the connection type, then dispatches to one of six
 * per-transport methods, so the order of Present calls is the order the user sees. When an initial
 * context is used, ParseInitialContext stores the looked-up factory and destination in InitContext
 * and copies their properties back into Options, ConnectionType included, before that question is
 * reached.
 */
using System;
using System.Collections;

namespace IBM.XMS.Samples
{
    public class OptionsPresenter
    {
        /// <summary>
        /// Fixed at construction; every InContext check compares against it.
        /// </summary>
        private readonly Context context;

        public OptionsPresenter(Context ctx)
        {
            context = ctx;

            Console.WriteLine();
            Console.WriteLine("Enter '?' for help with any question.");
            Console.WriteLine();

            // The mode answer must exist before PresentInitialContextOptions runs, because the
            // initial-context questions are skipped in simple mode.
            Options.SamplesMode.Present();
            PresentInitialContextOptions();
            
            // This question comes after the initial-context step, so any value set by
            // ParseInitialContext is already in ConnectionType when it is reached.
            Options.ConnectionType.Present();
            // Simple mode asks only the core connection and destination questions. Advanced mode
            // adds credentials, delivery mode, message type, receive mode, selector, count and
            // interval. A mode or connection type matching none of the literals asks nothing
            // further.
            if (Options.SamplesMode.Value == Literals.Simple)
            {
                if (Options.ConnectionType.Value == Literals.WPM)
                    PresentWPMOptions();
                else if (Options.ConnectionType.Value == Literals.RTT)
                    PresentRTTOptions();
                else if (Options.ConnectionType.Value == Literals.WMQ)
                    PresentWMQOptions();

            }
            else if (Options.SamplesMode.Value == Literals.Advanced)
            {
                if (Options.ConnectionType.Value == Literals.WPM)
                    PresentFullWPMOptions();
                else if (Options.ConnectionType.Value == Literals.RTT)
                    PresentFullRTTOptions();
                else if (Options.ConnectionType.Value == Literals.WMQ)
                    PresentFullWMQOptions();
            }

        }


        /// <summary>
        /// Producers and consumers in advanced mode may give an initial context URI, while the Tool
        /// context always asks for a file name plus the factory and destination names. A null URI
        /// answer means ParseInitialContext is never called.
        /// </summary>
        private void PresentInitialContextOptions()
        {
            if (InContext(Context.Producer, Context.Consumer))
            {
                if (Options.SamplesMode.Value != Literals.Simple)
                {
                    Options.InitialContextURI.Present();
                    if (!Options.InitialContextURI.IsNull())
                    {
                        if (Options.InitialContextURI.Value.IndexOf("://") == -1)
                        {
                            Options.InitialContextURI.Value = "file://" + Options.InitialContextURI.Value;
                        }

                        Options.ICConnFactName.Present();
                        Options.ICDestName.Present();

                        ParseInitialContext();
                    }
                }
            }
            else
            if ( InContext(Context.Tool))
            {
                Options.ICFileName.Present();
                if (Options.ICFileName.Value.StartsWith("file://"))
                {
                    Options.ICFileName.Value = Options.ICFileName.Value.Substring("file://".Length);
                }
                Options.ICConnFactName.Present();
                Options.ICDestName.Present();
            }
        }

        /// <summary>
        /// Simple WPM questions: connection and destination for everyone, and message text only for
        /// a producer.
        /// </summary>
        private void PresentWPMOptions()
        {
            Options.Endpoints.Present();
            Options.TargetChain.Present();
            Options.Busname.Present(true);
            Options.DestinationWPM.Present();

            if (InContext(Context.Producer))
            {
                Options.MessageText.Present();
            }
        }

        /// <summary>
        /// Password is asked only when a user ID was given. Delivery mode goes to producers and the
        /// tool, message type and text to producers, receive mode and selector to consumers, and
        /// count and interval to producers and consumers.
        /// </summary>
        private void PresentFullWPMOptions()
        {
            Options.Endpoints.Present();
            Options.TargetChain.Present();
            Options.Busname.Present(true);
            Options.DestinationWPM.Present();
            Options.UserID.Present();

            if (!Options.UserID.IsNull())
            {
                Options.Password.Present();
            }
                      
            if (InContext(Context.Producer, Context.Tool))
            {
                Options.DeliveryModeWPM.Present();
            }

            if (InContext(Context.Producer))
            {
                Options.MessageType.Present();
                // A base message is created with no body, so asking for its text would have no
                // effect.
                if (Options.MessageType.Value != Literals.Base)
                {
                    Options.MessageText.Present();
                }
            }

            if (InContext(Context.Consumer))
            {
                Options.ReceiveMode.Present();
                Options.Selector.Present();
            }

            if (InContext(Context.Producer, Context.Consumer))
            {
                Options.NumberOfMessages.Present();
                Options.Interval.Present();
            }
        }

        private void PresentRTTOptions()
        {
            Options.HostnameRTT.Present();
            Options.PortRTT.Present();
            Options.DestinationRTT.Present();

            if (InContext(Context.Producer))
            {
                Options.MessageText.Present();
            }
        }

        /// <summary>
        /// Same shape as the advanced WPM questions, except that credentials are asked only for
        /// producers and consumers and no delivery mode question is asked for this transport.
        /// </summary>
        private void PresentFullRTTOptions()
        {
            Options.HostnameRTT.Present();
            Options.PortRTT.Present();
            Options.DestinationRTT.Present();

            if (InContext(Context.Producer, Context.Consumer))
            {
                Options.UserID.Present();

                if (!Options.UserID.IsNull())
                {
                    Options.Password.Present();
                }
            }

            if (InContext(Context.Producer))
            {
                Options.MessageType.Present();
                if (Options.MessageType.Value != Literals.Base)
                {
                    Options.MessageText.Present();
                }
            }

            if (InContext(Context.Consumer))
            {
                Options.ReceiveMode.Present();
                Options.Selector.Present();
            }

            if (InContext(Context.Producer, Context.Consumer))
            {
                Options.NumberOfMessages.Present();
                Options.Interval.Present();
            }
        }

        private void PresentWMQOptions()
        {
            Options.ConnectionMode.Present();
            Options.QueueManager.Present();
            if (Options.ConnectionMode.ValueAsNumber == XMSC.WMQ_CM_CLIENT || Options.ConnectionMode.ValueAsNumber == XMSC.WMQ_CM_CLIENT_UNMANAGED)
            {
                Options.HostnameWMQ.Present();
            }
            Options.DestinationWMQ.Present();

            // The null check keeps StartsWith from being called on an unanswered destination.
            if (Options.DestinationWMQ.Value != null && Options.DestinationWMQ.Value.StartsWith("topic://"))
            {
                Options.BrokerVersion.Present();
                if (Options.BrokerVersion.ValueAsNumber == XMSC.WMQ_BROKER_V2 && InContext(Context.Producer, Context.Tool))
                {
                    Options.BrokerPublishQueue.Present(true);
                }
            }

            if (InContext(Context.Producer))
            {
                Options.MessageText.Present();
            }
        }


        /// <summary>
        /// Advanced WMQ adds port and channel to the client-mode questions, then asks credentials,
        /// delivery mode, message type, receive settings, count and interval by context, as in the
        /// other advanced methods.
        /// </summary>
        private void PresentFullWMQOptions()
        {
            Options.ConnectionMode.Present();
            Options.QueueManager.Present();
            if (Options.ConnectionMode.ValueAsNumber == XMSC.WMQ_CM_CLIENT || Options.ConnectionMode.ValueAsNumber == XMSC.WMQ_CM_CLIENT_UNMANAGED)
            {
                Options.HostnameWMQ.Present();
                Options.PortWMQ.Present();
                Options.ChannelWMQ.Present();
            }
            Options.DestinationWMQ.Present();

            if (!Options.DestinationWMQ.IsNull() && Options.DestinationWMQ.Value.StartsWith("topic://"))
            {
                Options.BrokerVersion.Present();
                if (Options.BrokerVersion.ValueAsNumber == XMSC.WMQ_BROKER_V2 && InContext(Context.Producer, Context.Tool))
                {
                    Options.BrokerPublishQueue.Present(true);
                }
            }

            if (InContext(Context.Producer, Context.Consumer))
            {
                Options.UserID.Present();
                if (!Options.UserID.IsNull())
                {
                    Options.Password.Present();
                }
            }
            
            if ( InContext(Context.Producer, Context.Tool))
            {
                Options.DeliveryModeWMQ.Present();                            
            }

            if (InContext(Context.Producer))
            {
                Options.MessageType.Present();
                if (Options.MessageType.Value != Literals.Base)
                {
                    Options.MessageText.Present();
                }
            }

            if (InContext(Context.Consumer))
            {
                Options.ReceiveMode.Present();
                Options.Selector.Present();
            }

            if (InContext(Context.Producer, Context.Consumer))
            {
                // A consumer that chose async receive mode is not asked for a message count, while
                // producers and sync consumers are. The interval is asked either way.
                if (InContext(Context.Producer) || Options.ReceiveMode.Value != Literals.Async)
                    Options.NumberOfMessages.Present();
                Options.Interval.Present();
            }
        }


        /// <summary>
        /// True when the presenter's context equals either argument; for example, a Tool presenter
        /// returns false for InContext(Producer, Consumer).
        /// </summary>
        private bool InContext(Context x, Context y)
        {
            if (this.context != x && this.context != y)
            {
                return false;
            }
            return true;
        }

        private bool InContext(Context x)
        {
            if (this.context != x)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds an initial context from the URI stored under the XMSC_IC_URL key, then looks up
        /// the connection factory and the destination by the names just answered. All three are
        /// kept in InitContext for XMSApp to reuse. A lookup returning null raises
        /// ArgumentException naming the missing object, and a found object of another type makes
        /// the cast throw InvalidCastException.
        /// </summary>
        private static void ParseInitialContext()
        {
            Hashtable env = new Hashtable();
            env["XMSC_IC_URL"] = Options.InitialContextURI.Value;
            InitContext.context = new InitialContext(env);
            Console.WriteLine("[Found initial context: {0}]", Options.InitialContextURI.Value);

            InitContext.connectionFactory = (IConnectionFactory)InitContext.context.Lookup(Options.ICConnFactName.Value);
            if (InitContext.connectionFactory != null)
            {
                Console.WriteLine("[Found connection factory: {0}]", Options.ICConnFactName.Value);
            }
            else
            {
                throw new ArgumentException("Could not find connection factory " + Options.ICConnFactName.Value + " in the initial context");
            }
            
            InitContext.destination = (IDestination)InitContext.context.Lookup(Options.ICDestName.Value);
            if (InitContext.destination != null)
            {
                Console.WriteLine("[Found destination: {0}]", Options.ICDestName.Value);
            }
            else
            {
                throw new ArgumentException("Could not find destination " + Options.ICDestName.Value + " in the initial context");
            }

            // The factory's connection type is read as a string and converted; Convert.ToInt32
            // gives 0 for null and throws FormatException for non-numeric text. Each supported
            // type sets ConnectionType and copies that transport's settings into Options, and any
            // other number is rejected.
            string _conntype_defn = InitContext.connectionFactory.GetStringProperty("XMSC_CONNECTION_TYPE");
            int _conntype = Convert.ToInt32(_conntype_defn);
            switch (_conntype)
            {
                case XMSC.CT_WMQ:

                    Options.ConnectionType.Value = Literals.WMQ;
                    SetWMQOptionsFromIC();
                    break;
                case XMSC.CT_RTT:

                    Options.ConnectionType.Value = Literals.RTT;
                    SetRTTOptionsFromIC();
                    break;
                case XMSC.CT_WPM:

                    Options.ConnectionType.Value = Literals.WPM;
                    SetWPMOptionsFromIC();
                    break;
                default:
                    throw new ArgumentException("Connection type " + _conntype + " is not supported.");
                    
            }
        
        }

        /// <summary>
        /// Copies endpoints, target chain, bus name, credentials and destination name from the
        /// looked-up objects. The destination's numeric delivery mode maps to a literal: -2 to
        /// as-app, -1 to as-dest, 2 to persistent, 1 to non-persistent; any other value throws
        /// ArgumentException.
        /// </summary>
        private static void SetWPMOptionsFromIC()
        {                   
            Options.Endpoints.Value = InitContext.connectionFactory.GetStringProperty(XMSC.WPM_PROVIDER_ENDPOINTS);
            Options.TargetChain.Value = InitContext.connectionFactory.GetStringProperty(XMSC.WPM_TARGET_TRANSPORT_CHAIN);
            Options.Busname.Value = InitContext.connectionFactory.GetStringProperty("busName");
            Options.UserID.Value = InitContext.connectionFactory.GetStringProperty(XMSC.USERID);
            Options.Password.Value = InitContext.connectionFactory.GetStringProperty(XMSC.PASSWORD);
            Options.DestinationWPM.Value = InitContext.destination.Name;
            int deliveryMode = Convert.ToInt32(InitContext.destination.GetStringProperty(XMSC.DELIVERY_MODE));
            switch (deliveryMode)
            {
                case -2:
                    Options.DeliveryModeWPM.Value = Literals.AsApp;
                    break;
                case -1:
                    Options.DeliveryModeWPM.Value = Literals.AsDest;
                    break;
                case 2:
                    Options.DeliveryModeWPM.Value = Literals.Persistent;
                    break;
                case 1:
                    Options.DeliveryModeWPM.Value = Literals.NonPersistent;
                    break;
                default:
                    throw new ArgumentException("Delivery mode " + deliveryMode + " is not supported.");
            }
        }

        /// <summary>
        /// Copies host, port and destination name. Only protocol value 1 is accepted, stored as
        /// "tcp"; every other value throws ArgumentException.
        /// </summary>
        private static void SetRTTOptionsFromIC()
        {
            Options.HostnameRTT.Value = InitContext.connectionFactory.GetStringProperty(XMSC.RTT_HOST_NAME);
            Options.PortRTT.Value = InitContext.connectionFactory.GetStringProperty(XMSC.RTT_PORT);
            int protocol = Convert.ToInt32(InitContext.connectionFactory.GetStringProperty(XMSC.RTT_CONNECTION_PROTOCOL));
            if (protocol == 1)
            {
                Options.ProtocolRTT.Value = Literals.Tcp;
            }
            else
            {
                throw new ArgumentException("RTT protocol " + protocol + " is not supported.");
            }
            Options.DestinationRTT.Value = InitContext.destination.Name;
        }

        /// <summary>
        /// Translates the factory's WMQ settings into Options literals: connection mode becomes
        /// client, unmanaged or bindings, and broker version V1 becomes "broker" and V2
        /// "integrator". Unknown numbers are rejected in each case. The method then checks the
        /// publish queue and maps delivery mode the same way as the WPM method.
        /// </summary>
        private static void SetWMQOptionsFromIC()
        {            
            Options.HostnameWMQ.Value = InitContext.connectionFactory.GetStringProperty(XMSC.WMQ_HOST_NAME);
            Options.PortWMQ.Value = InitContext.connectionFactory.GetStringProperty(XMSC.WMQ_PORT);
            int connectionMode = Convert.ToInt32(InitContext.connectionFactory.GetStringProperty(XMSC.WMQ_CONNECTION_MODE));
            switch (connectionMode)
            {
                case XMSC.WMQ_CM_CLIENT:
                    Options.ConnectionMode.Value = Literals.Client;
                    break;
                case XMSC.WMQ_CM_CLIENT_UNMANAGED:
                    Options.ConnectionMode.Value = Literals.ClientUnmanaged;
                    break;
                case XMSC.WMQ_CM_BINDINGS:
                    Options.ConnectionMode.Value = Literals.Bindings;
                    break;
                default:
                    throw new ArgumentException("WMQ connection mode " + connectionMode + " is not supported.");
            }
            Options.QueueManager.Value = InitContext.connectionFactory.GetStringProperty(XMSC.WMQ_QUEUE_MANAGER);
            int brokerVersion = Convert.ToInt32(InitContext.connectionFactory.GetStringProperty(XMSC.WMQ_BROKER_VERSION));
            switch (brokerVersion)
            {
                case XMSC.WMQ_BROKER_V1:
                    Options.BrokerVersion.Value = Literals.Broker;
                    break;
                case XMSC.WMQ_BROKER_V2:
                    Options.BrokerVersion.Value = Literals.Integrator;
                    break;
                default:
                    throw new ArgumentException("WMQ broker version " + brokerVersion + " not supported.");
            }

            // For a V1 broker, a null or empty publish queue is filled with the default stream
            // name on the factory itself, not in Options. A V2 broker must supply one, and fails
            // here.
            string pubq = InitContext.connectionFactory.GetStringProperty(XMSC.WMQ_BROKER_PUBQ);
            if (pubq == null || pubq == "") 
            {
                if (brokerVersion == XMSC.WMQ_BROKER_V1) 
                {
                    InitContext.connectionFactory.SetStringProperty(XMSC.WMQ_BROKER_PUBQ, Literals.BaseBrokerPubQ);            
                }
                else if (brokerVersion == XMSC.WMQ_BROKER_V2)
                {
                    throw new ArgumentException("The value supplied for the publish queue for the integrator broker is invalid.");
                }
            }

            // Destination name and delivery mode come from the destination object, not the
            // factory.
            Options.DestinationWMQ.Value = InitContext.destination.Name;
            int deliveryMode = Convert.ToInt32(InitContext.destination.GetStringProperty(XMSC.DELIVERY_MODE));
            switch (deliveryMode)
            {
                case -2:
                    Options.DeliveryModeWMQ.Value = Literals.AsApp; 
                    break;
                case -1:
                    Options.DeliveryModeWMQ.Value = Literals.AsDest; 
                    break;
                case 2:
                    Options.DeliveryModeWMQ.Value = Literals.Persistent; 
                    break;
                case 1:
                    Options.DeliveryModeWMQ.Value = Literals.NonPersistent;
                    break;
                default:
                    throw new ArgumentException("Delivery mode " + deliveryMode + " is not supported.");
            }
        }
    }
}
