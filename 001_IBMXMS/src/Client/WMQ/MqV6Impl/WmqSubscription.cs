/*
 * Holds the state of one subscription on a V6 session: queue manager, client ID, subscription
 * name, topic, subscriber queue, correlation ID and flags. GetEscapedFullName joins the first
 * three into a durable subscription name, escaping separators and non-printable characters through
 * EscapeString. Setting Selector also derives Filter. When the connection asks for broker-side
 * selection, the selector is parsed, resolved and adjusted. If that fails, Filter is left null and
 * selection reverts to the client.
 */
using System;
using System.Text;
using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Match;
using IBM.XMS.Client.WMQ.Common;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    internal sealed class WmqSubscription
    {
        /// <summary>
        /// Value of the connection's BrokerMessageSelection that turns on building a broker-side
        /// Filter in the Selector setter.
        /// </summary>
        private const int BROKER_MESSAGE_SELECTION_BROKER = 1;
        /// <summary>
        /// ISelector.Type value marking a parse that cannot be used.
        /// </summary>
        private const int SELECTOR_INVALID = 2;

        private string qmgrName_;
        /// <summary>
        /// Preallocated 48-byte correlation ID buffer; the CorrelationId setter can replace it with
        /// any array.
        /// </summary>
        private byte[] correlationId_ = new byte[48];
        private WmqV6Session session_;
        private BrokerConnectionInfo brokerInfo_;
        private bool durable_;
        private bool sharedQueue_;
        private bool noLocal_;
        private string clientId_;
        private string subName_;
        /// <summary>
        /// Broker-side form of selector_, or null when no broker filter applies; only the Selector
        /// setter writes it.
        /// </summary>
        private string filter_;
        private string selector_;
        private string topic_;
        private WmqDestination wmqTopic_;
        private string queueName_;
        private MQQueue subscriberQueue_;
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqSubscription), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
        private byte[] deferredMessageId_;

        /// <summary>
        /// The session's BrokerInfo is read once here, and the BrokerInfo property returns this
        /// captured reference rather than reading the session again.
        /// </summary>
        public WmqSubscription(WmqV6Session s, WmqDestination t)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
            session_ = s;
            brokerInfo_ = s.BrokerInfo;
            wmqTopic_ = t;
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        //******************************************************************
        //  getEscapedFullName
        //
        /// <summary>
        /// Get the full name, including escaped fields, to identify a durable
        /// subscription.
        /// </summary>
        /// <returns>Returns a <code>String</code> built from the concatenation of the
        /// parameters. field=JMS:qmgrName:ClientId:SubName
        /// </returns>
        //******************************************************************
        internal string GetEscapedFullName()
        {

            return "JMS:" + EscapeString((qmgrName_ != null) ? qmgrName_.Trim() : null) + ":"
                        + EscapeString(clientId_) + ":"
                        + EscapeString(subName_);
        }  //-- getEscapedFullName


        //******************************************************************
        //  escapeString
        //
        /// <summary>
        /// Returns the bean with any unsafe characters converted to \uXXXX format.
        /// Characters between ' ' and '~' are safe, except for the double quote, colon,
        /// semi-colon and backslash. Any unsafe character is represented
        /// as \u followed by a four digit hexidecimal number of the Unicode representation.
        /// </summary>
        /// <param name="bean"> bean
        /// The string to escape
        /// </param>
        /// <returns> safe
        /// A <code>String</code> containing only characters between 'x0020' and 'x007e'
        /// </returns>
        //******************************************************************
        internal string EscapeString(string bean)
        {
            // Builds the result one character at a time; a null input gives an empty string.
            if (tc.EntryEnabled) Tr.Entry(tc, "EscapeString()");

            if (tc.DebugEnabled) Tr.Debug(tc, "EscapeString() : Input = " + bean);

            StringBuilder buf = new StringBuilder();
            int i;
            char c = '\0';
            string value = null;

            if (bean == null)
                return "";

            for (i = 0; i < bean.Length; i++)
            {
                c = bean[i];

                switch (c)
                {
                    // \u0022 is the double quote (") character
                    case '\u0022':
                    // \u003A is the colon (:) character
                    case '\u003A':
                    // \u003B is the semi-colon (;) character
                    case '\u003B':
                    // \u005C is the backslash (\) character 
                    case '\u005C':
                        value = "0000" + Convert.ToString((int) c, 16);
                        buf.Append("\\u" + value.Substring(value.Length - 4, 4));
                        break;
                    default:
                        // if out of range, 
                        if (c < '\u0020' || c > '\u007E')
                        {
                            value = "0000" + Convert.ToString((int) c, 16);
                            buf.Append("\\u" + value.Substring(value.Length - 4, 4));
                        }
                        else
                        {
                            buf.Append(c);
                        }
                        break;
                }
            }
            value = buf.ToString();

            if (tc.DebugEnabled) Tr.Debug(tc, "EscapeString() : Result = " + value);
            if (tc.EntryEnabled) Tr.Exit(tc, "EscapeString()");
            return value;
        }  //-- escapeString

        /// <summary>
        /// Setting a selector recomputes Filter for broker selection. With broker selection off, a
        /// non-null selector leaves Filter as it was, and a null selector clears it.
        /// </summary>
        internal string Selector
        {
            get
            {
                return selector_;
            }
            set
            {
                selector_ = value;
                if (selector_ == null)
                {
                    filter_ = null;
                }
                else
                {
                    // A broker-side filter is attempted only when the connection's
                    // BrokerMessageSelection equals BROKER_MESSAGE_SELECTION_BROKER.
                    if (session_.Connection.BrokerMessageSelection == BROKER_MESSAGE_SELECTION_BROKER)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Selector.set() : Using broker side selection with selector " + selector_);
                        XMSResolver resolver = new XMSResolver();
                        // Parses with the shared Matching instance; an invalid tree clears Filter
                        // and returns before any resolving.
                        ISelector tree = Matching.Instance.PrimeMatchParser(null, selector_, true).Selector;
                        /* Check for an invalid selector tree */
                        if (tree.Type == SELECTOR_INVALID)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Selector.set() : Reverting to Client side filtering - invalid SelectorTree");
                            filter_ = null;
                            return;
                        }

                        // Resolve rewrites the tree using the XMSResolver, and Filter becomes the
                        // resolved tree's string form only when Resolve returns a tree.
                        ISelector resolved = Matching.Transformer.Resolve(tree, resolver, null);

                        if (resolved != null)
                        {
                            filter_ = resolved.ToString();
                        }

                        if (filter_ != null)
                        {
                            // Find out if we are looking at a known header selector that has the right string inside it.
                            // If it has then fix it so that the string 'Root.MQRFH2.jms.Dlv' ''NON_PERSISTENT''
                            // is changed to the string 'Root.MQRFH2.jms.Dlv' '1'
                            // If it doesnt have '.Dlv' inside it then there is nothing to do here.
                            if (filter_.IndexOf("Root.MQRFH2.jms.Dlv") >= 0)
                            {
                                int pos = 0;
                                // Only the first quoted delivery-mode literal is rewritten,
                                // NON_PERSISTENT to 1 and PERSISTENT to 2. The splice keeps the
                                // text through the quote at pos and appends the digit. It then
                                // resumes after the 16-character quoted NON_PERSISTENT or the
                                // 12-character quoted PERSISTENT. The quoted PERSISTENT pattern
                                // cannot match inside NON_PERSISTENT, because its quote would have
                                // to precede N. A match at index 0 is not taken.
                                if ((pos = filter_.IndexOf("'NON_PERSISTENT'")) > 0)
                                {
                                    filter_ = filter_.Substring(0, pos+1) + 1 + filter_.Substring(pos + 16);
                                }
                                else if ((pos = filter_.IndexOf("'PERSISTENT'")) > 0)
                                {
                                    filter_ = filter_.Substring(0, pos+1) + 2 + filter_.Substring(pos + 12);
                                }
                                if (tc.DebugEnabled) Tr.Debug(tc, "Selector.set() : Adjusted filter = " + filter_);
                            }

                            /* Check for invalid resolve, in this case temporarily revert back to
                               client side filtering */
                            if (filter_.IndexOf("XMS_ERROR") >= 0)
                            {
                                // A resolved string containing XMS_ERROR marks an invalid resolve,
                                // so Filter is cleared and the client does the filtering.
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "Selector.set() : Reverting to Client side filtering");
                                filter_ = null;
                            }
                        }
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Selector.set() : Filter = " + filter_);
                    }
                }

            }
        }

        internal WmqV6Session Session
        {
            get
            {
                return session_;
            }
        }


        internal BrokerConnectionInfo BrokerInfo
        {
            get
            {
                return brokerInfo_;
            }
        }

        /// <summary>
        /// Read-only; written only by the Selector setter, and null means no broker-side filter.
        /// </summary>
        internal string Filter
        {
            get
            {
                return filter_;
            }
        }

        internal bool Durable
        {
            get
            {
                return durable_;
            }
            set
            {
                durable_ = value;
            }
        }

        internal bool SharedQueue
        {
            get
            {
                return sharedQueue_;
            }
            set
            {
                sharedQueue_ = value;
            }
        }

        internal string QmgrName
        {
            get
            {
                return qmgrName_;
            }
            set
            {
                qmgrName_ = value;
            }
        }

        internal string ClientId
        {
            get
            {
                return clientId_;
            }
            set
            {
                clientId_ = value;
            }
        }

        internal string SubName
        {
            get
            {
                return subName_;
            }
            set
            {
                subName_ = value;
            }
        }

        internal string Topic
        {
            get
            {
                return topic_;
            }
            set
            {
                topic_ = value;
            }
        }

        internal WmqDestination WmqTopic
        {
            get
            {
                return wmqTopic_;
            }
            set
            {
                wmqTopic_ = value;
            }
        }


        internal bool NoLocal
        {
            get
            {
                return noLocal_;
            }
            set
            {
                noLocal_ = value;
            }
        }


        internal string QueueName
        {
            get
            {
                return queueName_;
            }
            set
            {
                queueName_ = value;
            }
        }


        /// <summary>
        /// Returns and stores the array itself, not a copy, so a caller's changes to its bytes
        /// affect this subscription.
        /// </summary>
        internal byte[] CorrelationId
        {
            get
            {
                return correlationId_;
            }
            set
            {
                correlationId_ = value;
            }
        }


        internal MQQueue SubscriberQueue
        {
            get
            {
                return subscriberQueue_;
            }
            set
            {
                subscriberQueue_ = value;
            }
        }


        internal byte[] DeferredMessageId
        {
            get
            {
                return deferredMessageId_;
            }
            set
            {
                deferredMessageId_ = value;
            }
        }

    }       //-- WmqSubscription
}
