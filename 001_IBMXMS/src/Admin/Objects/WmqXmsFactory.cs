using System;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Admin;

namespace IBM.XMS.Admin.Objects
{
    /// <summary>
    /// Provider-specific factory that builds the WMQ admin objects declared in this namespace.
    /// </summary>
    public class WmqXmsFactory : ProviderXmsFactory
    {
        private static readonly TraceComponent tc = Tr.Register(
                           typeof(WmqXmsFactory),
                           "WMQClient",
                           "amqmxmsstd.NLS.CWSMQMessages");

        public WmqXmsFactory() 
            : base()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqXmsFactory_ctor()");
            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqXmsFactory_ctor()");
        }

        /// <summary>
        /// Each call returns a new MQConnectionFactory, already filled with its default properties.
        /// </summary>
        public IConnectionFactory CreateConnectionFactory()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateConnectionFactory()");

            MQConnectionFactory cf = new MQConnectionFactory();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateConnectionFactory()");

            return cf;
        }

        public IDestination CreateDestination(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateDestination(String)");

            IDestination dest;

            // The null test must come before the prefix tests, since StartsWith on null would
            // raise NullReferenceException instead of the InvalidDestinationException the caller
            // expects.
            if (name == null)
            {
                Exception objectArr = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", 
                                                                    new object[] { name }, null, null, tc, null);
            if (tc.DebugEnabled) Tr.Exception(tc, objectArr);

            throw objectArr;
            }
            else if (name.StartsWith("queue://", StringComparison.CurrentCulture))
            {
                dest = CreateQueue(name);
            }
            else if (name.StartsWith("topic://", StringComparison.CurrentCulture))
            {
                dest = CreateTopic(name);
            }
            else
            {
                // A name without either prefix, such as "Q1", becomes a plain MQDestination rather
                // than a queue or topic.
                dest = new MQDestination(name);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateDestination(String)");

            return dest;
        }

        /// <summary>
        /// Uses the one-argument MQQueue constructor, which reaches MQDestination with its default
        /// connection type name.
        /// </summary>
        public IDestination CreateQueue(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateQueue(String)");

            if (name == null)
            {
                Exception objectArr = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", 
                                                                    new object[] { name }, null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, objectArr);
                throw objectArr;
            }

            MQQueue q = new MQQueue(name);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateQueue(String)");

            return q;
        }

        /// <summary>
        /// Static overload: only name is checked for null; WmqLibName goes to the two-argument
        /// MQQueue constructor unchecked.
        /// </summary>
        public static IDestination CreateQueue(string WmqLibName, string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateQueue(String)");

            if (name == null)
            {
                Exception objectArr = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180",
                                                                    new object[] { name }, null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, objectArr);
                throw objectArr;
            }

            MQQueue q = new MQQueue(WmqLibName, name);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateQueue(String)");

            return q;
        }

        /// <summary>
        /// Static counterpart of CreateTopic: same null check on name, with WmqLibName passed
        /// through unchecked to the two-argument MQTopic constructor.
        /// </summary>
        public static IDestination CreateTopic(string WmqLibName, string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateTopic(String)");

            if (name == null)
            {
                Exception objectArr = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180",
                                                                    new object[] { name }, null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, objectArr);
                throw objectArr;
            }

            MQTopic t = new MQTopic(WmqLibName, name);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateTopic(String)");
                
            return t;
        }

        public IDestination CreateTopic(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateTopic(String)");

            if (name == null)
            {
                Exception objectArr = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180",
                                                                    new object[] { name }, null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, objectArr);
                throw objectArr;
            }

            MQTopic t = new MQTopic(name);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateTopic(String)");

            return t;
        }
    }
}
