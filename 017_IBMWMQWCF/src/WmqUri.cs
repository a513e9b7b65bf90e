/*
 * Parses a wmq URI into what a WCF channel needs to reach an MQ queue manager: host and port, a
 * destination queue or topic and its queue manager, the connection mode, SSL and credential
 * settings, and values for outgoing message descriptor fields. All parsing happens in the
 * constructor. It checks the wmq:/ prefix and creates the descriptor and property table.
 * ParseWmqUri then reads the path through ParseConnectionProperties and ParseHostnameAndPort, and
 * after that reads each query parameter. Finally the constructor fills in a default reply-to queue
 * and, for non-server modes, picks how the client connection will be located. Results live in
 * private fields and in a Hashtable of named connection properties, which the getters expose; a
 * malformed part makes the constructor throw.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// Holds the parsed form of one wmq URI; everything is set during construction, and
    /// ConnectionMode is the only property with a setter.
    /// </summary>
    public class WmqUri
    {
        public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqUri.cs";

        //Constants for uri parsing
        internal const string URI_WMQ_DESTINATION_NAME = "destinationname";
        /// <summary>
        /// Query names are trimmed and lowercased before the switch compares them with these
        /// constants, so the constants must stay lowercase to ever match.
        /// </summary>
        internal const string URI_WMQ_CONNQUEUEMANAGER = "connectqueuemanager";
        internal const string URI_WMQ_BINDING = "binding";
        internal const string URI_WMQ_SSLKEYREPOSITORY = "sslkeyrepository";
        internal const string URI_WMQ_SSLCIPHERSPEC = "sslcipherspec";
        internal const string URI_WMQ_SSLPEERNAME = "sslpeername";
        internal const string URI_WMQ_SSLKEYRESETCOUNT = "sslkeyresetcount";
        internal const string URI_WMQ_SSLCRYPTOHARDWARE = "sslcryptohardware";
        internal const string URI_WMQ_SSLFIPSREQUIRED = "sslfipsrequired";
        internal const string URI_WMQ_SSLLDAPCRLSERVERS = "sslldapcrlservers";
        internal const string URI_WMQ_SSLCERTREVOCATIONCHECK = "sslcertrevocationcheck";
        internal const string URI_WMQ_SSLCLIENTCERTLABEL = "sslclientcertlabel";
        internal const string URI_WMQ_SSLCIPHERSUITE = "sslciphersuite";
        internal const string URI_WMQ_SSLTRUSTSTORE = "ssltruststore";
        internal const string URI_WMQ_SSLTRUSTSTOREPASSWORD = "ssltruststorepassword";
        internal const string URI_WMQ_SSLKEYSTORE = "sslkeystore";
        internal const string URI_WMQ_SSLKEYSTOREPASSWORD = "sslkeystorepassword";
        /// <summary>
        /// Values accepted for the binding parameter; the switch compares them case-sensitively
        /// with the trimmed value.
        /// </summary>
        internal const string URI_WMQ_BINDING_FULLY_MANAGED = "managed";
        internal const string URI_WMQ_BINDING_CLIENT = "client";
        internal const string URI_WMQ_BINDING_SERVER = "server";
        internal const string URI_WMQ_BINDING_XACLIENT = "xaclient";
        /// <summary>
        /// Only YES is compared, ignoring case; any other sslfipsrequired text, NO included, maps
        /// to 0.
        /// </summary>
        internal const string URI_WMQ_SSLFIPSREQUIRED_YES = "YES";
        internal const string URI_WMQ_SSLFIPSREQUIRED_NO = "NO";
        internal const string URI_WMQ_CHANNEL_TABLE_NAME = "channeltablename";
        internal const string URI_WMQ_CHANNEL_TABLE_LIB = "channeltablelib";
        internal const string URI_WMQ_CHANNEL_NAME = "channelname";
        internal const string URI_WMQ_CONNECTION_NAME = "connectionname";
        internal const string URI_WMQ_CONNECTION_MODE = "connectionmode";
        internal const string URI_WMQ_WAIT_INTERVAL = "waitinterval";
        internal const string URI_WMQ_QUEUE = "queue";
        internal const string URI_WMQ_TOPIC = "topic";
        internal const string URI_WMQ_REPORT_OPTIONS = "reportoptions";
        internal const string URI_WMQ_MSG_TYPE = "msgtype";
        internal const string URI_WMQ_EXPIRY = "expiry";
        internal const string URI_WMQ_FORMAT = "format";
        internal const string URI_WMQ_PRIORITY = "priority";
        internal const string URI_WMQ_PERSISTENCE = "persistence";
        internal const string URI_WMQ_MSG_ID = "msgid";
        internal const string URI_WMQ_CORREL_ID = "correlid";
        internal const string URI_WMQ_REPLY_TO = "replyto";
        internal const string URI_WMQ_REPLY_TO_Q = "replytoq";
        internal const string URI_WMQ_REPLY_TO_QMGR = "replytoqmgr";
        internal const string URI_WMQ_CODED_CHARSET_ID = "codedcharsetid";
        internal const string URI_WMQ_ENCODING = "encoding";
        internal const string URI_WMQ_TARGETSERVICE = "targetservice";
        internal const string URI_WMQ_SOAP_ACTION = "soapaction";
        internal const string URI_WMQ_CONTENT_TYPE = "contenttype";
        internal const string URI_WMQ_USR_PROPERTIES = "usr";
        /// <summary>
        /// Reply-to queue used when the query has no replyto; the constructor puts it into both
        /// replyTo and the descriptor's ReplyToQueue.
        /// </summary>
        internal const string URI_WMQ_REPLY_TO_Q_DEFAULT = "SYSTEM.SOAP.RESPONSE.QUEUE";
        internal const long URI_WMQ_WAIT_INTERVAL_DEFAULT = 0;
        internal const int URI_WMQ_PRIORITY_DEFAULT = 0;
        internal const int URI_WMQ_PERSISTENCE_DEFAULT = 2;
        internal const string URI_WMQ_EXPIRY_DEFAULT = "0";
        internal const string URI_WMQ_REPORT_OPTIONS_DEFAULT = "0";
        internal const string URI_WMQ_TARGET_ACTION = "targetaction";
        /// <summary>
        /// The user and pwd parameters become the userID and password connection properties.
        /// </summary>
        internal const string URI_USER_NAME = "user";
        internal const string URI_PWD = "pwd";
        // Finds the value of a pwd parameter in the query, so the debug trace can mask it.
        private const string PWD_VALUE = @"(?i)((?:^|&)\s*pwd\s*=)[^&]*";
        
        /// <summary>
        /// Every trace call is guarded by EntryEnabled or DebugEnabled, so the message strings are
        /// only built when tracing is on.
        /// </summary>
        static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqUri));

        /// <summary>
        /// Chosen by the binding or connectionmode parameter; Client is the field default when
        /// neither appears.
        /// </summary>
        public enum ConnectionMode_
        {
            Server,
            Client,
            ManagedClient,
            XaClient
        }

        /// <summary>
        /// Set from the msg/queue or msg/topic segments of the path, and for the reply destination
        /// from a replyto value containing '@'.
        /// </summary>
        public enum DestinationType_
        {
            Queue,
            Topic
        }
        
        protected string objectId = string.Empty;

        /// <summary>
        /// Named settings such as hostname, port, channel, transport and the SSL keys, filled with
        /// Hashtable.Add; a key added twice, for example transport from both binding and
        /// connectionmode, makes Add throw ArgumentException and aborts the parse.
        /// </summary>
        private Hashtable connectionProperties;

        //Local variables
        private string uri_ = "";
        /// <summary>
        /// Stays Client unless binding or connectionmode gives a recognised value.
        /// </summary>
        private ConnectionMode_ connectionMode = ConnectionMode_.Client;
        /// <summary>
        /// Starts as ConnectionProps; SetClientConnectionTechnique replaces it only when the mode
        /// is not Server.
        /// </summary>
        private ClientConnectionTechnique_ clientConnectionTechnique = ClientConnectionTechnique_.ConnectionProps;
        private string replyToQueue = URI_WMQ_REPLY_TO_Q_DEFAULT;
        /// <summary>
        /// Set by channeltablename or channeltablelib in the query; it counts as a channel table
        /// setting even when MQCHLLIB and MQCHLTAB are unset.
        /// </summary>
        private bool ccdtUsedOnUri;
        /// <summary>
        /// Zero unless waitinterval is given, in which case it is read with Convert.ToInt64.
        /// </summary>
        private long waitInterval;
        private string targetService_;
        /// <summary>
        /// Created in the constructor before parsing; query cases write into its numeric fields and
        /// copy into its fixed-length byte arrays.
        /// </summary>
        private MQMessageDescriptor uriParsedMqmd;
        /// <summary>
        /// Host in host(port) form, so host:1414 becomes host(1414); stays null when the first path
        /// segment has no ':'.
        /// </summary>
        private string connectionName;
        /// <summary>
        /// First taken from Q@QM in the path, then replaced by connectqueuemanager if present,
        /// because the query is read after the path.
        /// </summary>
        private string qmgrName;
        private string channelName;
        private string channelTableName;
        private string channelTableLib;
        private string destinationName;
        private DestinationType_ destinationType;
        /// <summary>
        /// Holds a queue name only: a msg/queue/Q@QM value is reduced to Q, and with no replyto the
        /// constructor sets the default queue.
        /// </summary>
        private string replyTo;
        /// <summary>
        /// Only assigned when replyto contains '@'; otherwise it keeps the enum default Queue.
        /// </summary>
        private DestinationType_ replyToDestType;
        internal string targetAction;
        private string soapAction;
        private string contentType;
        /// <summary>
        /// Created on the first usr parameter; remains null when there is none.
        /// </summary>
        private Hashtable userProperties;

        /// <summary>
        /// How a client connection locates its endpoint: the MQSERVER environment variable, a
        /// channel definition table, or the properties gathered in connectionProperties.
        /// </summary>
        public enum ClientConnectionTechnique_
        {
            MQServer,
            Ccdt,
            ConnectionProps,
        }

        /**
        * Constructor that parses the given wmq uri
        */
        public WmqUri(Uri uri)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>WmqUri(Uri)", uri);
            //Store away the uri in local variable
            uri_ = uri.OriginalString;
            //Parse the uri.
            //First check to see if the uri begins with wmq:/
            string prefix = "wmq:/";
            if (!uri.OriginalString.StartsWith(prefix))
            {
                Exception ae = WcfMQExceptionHelper.Create(typeof(ArgumentException), "INVALID_START_STRING_WCFCH0101", new object[]
                    {uri_, prefix}, this, null);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqUri(Uri)", ae);
                throw ae;
            }

            // The descriptor and table must exist before ParseWmqUri runs, since its cases write
            // into both.
            uriParsedMqmd = new MQMessageDescriptor();
            //Get an instance of a Hashtable
            connectionProperties = new Hashtable();
            //Parse the uri string
            ParseWmqUri(uri_);
            // replyTo is still null only if no replyto parameter appeared; the default queue
            // name's ASCII bytes then replace the descriptor's ReplyToQueue array.
            if (replyTo == null)
            {
                replyTo = replyToQueue;
                uriParsedMqmd.ReplyToQueue = ASCIIEncoding.ASCII.GetBytes(replyToQueue);
            }
            // Server mode uses local bindings and needs no client technique; this runs after
            // parsing, so connectionmode or binding has already fixed the mode.
            if (!ConnectionMode.Equals(ConnectionMode_.Server))
            {
                SetClientConnectionTechnique();
            }
            if (trace_.EntryEnabled) trace_.Exit("<init>WmqUri(Uri)");
        }

        /**
        * Method to parse the wmq uri
        */
        private void ParseWmqUri(string uriString)
        {
            // Reads the path first, then splits the query on '&' and hands each name=value pair to
            // one switch case; any bad pair stops the whole parse with an exception.
            if (trace_.EntryEnabled) trace_.Entry("ParseWmqUri(String)", uriString);
            string parameters = null;

            //Parse connection properties
            ParseConnectionProperties(uriString);

            //Parse parameters
            if (uriString.Contains("?"))
            {
                // Everything after the first '?' is the query; a later '?' stays inside a value.
                parameters = uriString.Substring((uriString.IndexOf('?') + 1));
                // The pattern keeps the pwd= part and masks its value, so user=a&pwd=x&b=c is
                // traced as user=a&pwd=********&b=c.
                if (trace_.DebugEnabled) trace_.Debug("Param section of uri: " + Regex.Replace(parameters, PWD_VALUE, "$1********"));
                // A doubled or trailing '&', as in a=1&&b=2, yields an empty entry that the check
                // below rejects.
                string[] paramList = parameters.Split('&');

                foreach (string parameter in paramList)
                {
                    if (trace_.DebugEnabled) trace_.Debug("Current param under cursor: " + Regex.Replace(parameter, PWD_VALUE, "$1********"));
                    // Also covers a '?' with nothing after it, which splits into one empty entry;
                    // the message argument is the whole query.
                    if (parameter == null || parameter.Length == 0)
                    {
                        Exception ae = WcfMQExceptionHelper.Create(typeof(ArgumentException), "BAD_WMQ_URI_FORMAT_WCFCH0112", new object[] { "Parameter section that caused exception= " + parameters }, this, null);
                        if (trace_.EntryEnabled) trace_.throwBlock("ParseWmqUri(String)", ae, 2);
                        throw ae;
                    }
                    // A limit of 2 keeps any further '=' in the value, so a=b=c gives name a and
                    // value b=c.
                    String[] s = parameter.Split(new char[] { '=' }, 2);
                    // A segment without '=' rejects the whole uri as well.
                    if (s.Length < 2)
                    {
                        Exception ae = WcfMQExceptionHelper.Create(typeof(ArgumentException), "BAD_WMQ_URI_FORMAT_WCFCH0112", new object[] { "Parameter section that caused exception= " + parameter }, this, null);
                        if (trace_.EntryEnabled) trace_.throwBlock("ParseWmqUri(String)", ae, 2);
                        throw ae;
                    }

                    // Name matching ignores case and surrounding spaces; values keep their case
                    // and lose only surrounding spaces.
                    string name = s[0].Trim().ToLower();
                    string value = s[1].Trim();
                    if (trace_.DebugEnabled) trace_.Debug("Param name: " + name);
                    // The pwd value is masked here; every other value is traced as given.
                    if (trace_.DebugEnabled) trace_.Debug("Param value: " + (name == URI_PWD ? "********" : value));

                    // Each known name sets a field, a descriptor value or a connection property. A
                    // repeated name that sets a field simply overwrites it, while one that calls
                    // Hashtable.Add throws.
                    switch (name)
                    {
                        case URI_WMQ_CONNQUEUEMANAGER:
                            {
                                qmgrName = value;
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_CONNQUEUEMANAGER to " + qmgrName);
                                break;
                            }
                        case URI_WMQ_CORREL_ID:
                            {
                                // Copied as ASCII into an array the size of CorrelId: a shorter
                                // value is padded with zero bytes and a longer one is cut to fit;
                                // msgid and format below work the same way.
                                byte[] tempCorrelId = new byte[uriParsedMqmd.CorrelId.Length];
                                GetBytes(value, ref tempCorrelId);
                                tempCorrelId.CopyTo(uriParsedMqmd.CorrelId, 0);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_CORREL_ID to " + value);
                                break;
                            }
                        case URI_WMQ_CODED_CHARSET_ID:
                            {
                                // Numeric parameters go through Convert.ToInt32, so a non-numeric
                                // or out-of-range value throws FormatException or
                                // OverflowException out of the constructor.
                                uriParsedMqmd.Ccsid = Convert.ToInt32(value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_CODED_CHARSET_ID to " + value);
                                break;
                            }
                        case URI_WMQ_ENCODING:
                            {
                                uriParsedMqmd.Encoding = Convert.ToInt32(value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_ENCODING to " + value);
                                break;
                            }
                        case URI_WMQ_EXPIRY:
                            {
                                uriParsedMqmd.Expiry = Convert.ToInt32(value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_EXPIRY to " + value);
                                break;
                            }
                        case URI_WMQ_FORMAT:
                            {
                                byte[] tempFormat = new byte[uriParsedMqmd.Format.Length];
                                GetBytes(value, ref tempFormat);
                                tempFormat.CopyTo(uriParsedMqmd.Format, 0);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_FORMAT to " + value);
                                break;
                            }
                        case URI_WMQ_MSG_ID:
                            {
                                byte[] tempMsgId = new byte[uriParsedMqmd.MsgId.Length];
                                GetBytes(value, ref tempMsgId);
                                tempMsgId.CopyTo(uriParsedMqmd.MsgId, 0);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_MSG_ID to " + value);
                                break;
                            }
                        case URI_WMQ_PERSISTENCE:
                            {
                                // Only these five names are matched, case-sensitively; any other
                                // value leaves Persistence as the descriptor had it, though the
                                // trace still reports the value.
                                if (value.Equals("MQPER_PERSISTENT"))
                                {
                                    uriParsedMqmd.Persistence = (int)IBM.WMQ.MQC.MQPER_PERSISTENT;
                                }
                                else if (value.Equals("MQPER_NOT_PERSISTENT"))
                                {
                                    uriParsedMqmd.Persistence = (int)IBM.WMQ.MQC.MQPER_NOT_PERSISTENT;
                                }
                                else if (value.Equals("MQPER_PERSISTENCE_AS_PARENT"))
                                {
                                    uriParsedMqmd.Persistence = (int)IBM.WMQ.MQC.MQPER_PERSISTENCE_AS_PARENT;
                                }
                                else if (value.Equals("MQPER_PERSISTENCE_AS_Q_DEF"))
                                {
                                    uriParsedMqmd.Persistence = (int)IBM.WMQ.MQC.MQPER_PERSISTENCE_AS_Q_DEF;
                                }
                                else if (value.Equals("MQPER_PERSISTENCE_AS_TOPIC_DEF"))
                                {
                                    uriParsedMqmd.Persistence = (int)IBM.WMQ.MQC.MQPER_PERSISTENCE_AS_TOPIC_DEF;
                                }
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_PERSISTENCE to " + value);
                                break;
                            }
                        case URI_WMQ_PRIORITY:
                            {
                                uriParsedMqmd.Priority = Convert.ToInt32(value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_PRIORITY to " + value);
                                break;
                            }
                        case URI_WMQ_MSG_TYPE:
                            {
                                uriParsedMqmd.MsgType = Convert.ToInt32(value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_MSG_TYPE to " + value);
                                break;
                            }
                        case URI_WMQ_REPORT_OPTIONS:
                            {
                                uriParsedMqmd.Report = Convert.ToInt32(value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_REPORT_OPTIONS to " + value);
                                break;
                            }
                        case URI_WMQ_REPLY_TO:
                            {
                                // Stored as given first; the '@' branch below narrows it to just
                                // the queue name.
                                replyTo = value;
                                byte[] tempReplyToQ = new byte[uriParsedMqmd.ReplyToQueue.Length];
                                if (value.Contains("@"))
                                {
                                    // msg/topic/T@QM splits on '@' into msg/topic/T and QM, and
                                    // the first part is then split on '/' into msg, topic and T.
                                    string[] tempReplyToQArray = value.Split('@');
                                    string[] tempReplyToQArray2 = tempReplyToQArray[0].Split('/');
                                    // A value with '@' must start with msg/queue or msg/topic,
                                    // otherwise the URI is rejected with replyto as the message
                                    // argument.
                                    if (tempReplyToQArray2[0].Equals("msg") && tempReplyToQArray2[1].Equals(URI_WMQ_QUEUE))
                                    {
                                        replyToDestType = DestinationType_.Queue;
                                    }
                                    else if (tempReplyToQArray2[0].Equals("msg") && tempReplyToQArray2[1].Equals(URI_WMQ_TOPIC))
                                    {
                                        replyToDestType = DestinationType_.Topic;
                                    }
                                    else
                                    {
                                        Exception uriFormaterr = new Exception("The uri has to be of the correct format msg/queue or msg/topic");
                                        Exception ae = WcfMQExceptionHelper.Create(typeof(ArgumentException),
                                            "BAD_WMQ_URI_FORMAT_WCFCH0112",
                                            new object[] { name }, this, uriFormaterr);
                                        if (trace_.EntryEnabled) trace_.throwBlock("ParseWmqUri(String)", ae, 1);
                                        throw ae;
                                    }
                                    // "msg/queue/Q@QM": the queue is the path's last part, the queue manager follows '@'.
                                    replyTo = tempReplyToQArray2[2];
                                    GetBytes(tempReplyToQArray2[2], ref tempReplyToQ);
                                    if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_REPLY_TO_Q to " + tempReplyToQArray2[2]);
                                    tempReplyToQ.CopyTo(uriParsedMqmd.ReplyToQueue, 0);

                                    // The part after '@' fills ReplyToQueueMgr with the same
                                    // padding and truncation as the queue name.
                                    byte[] tempReplyToQMgrArray = new byte[uriParsedMqmd.ReplyToQueueMgr.Length];
                                    if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_REPLY_TO_Q_MGR to " + tempReplyToQArray[1]);
                                    GetBytes(tempReplyToQArray[1], ref tempReplyToQMgrArray);
                                    tempReplyToQMgrArray.CopyTo(uriParsedMqmd.ReplyToQueueMgr, 0);
                                }
                                else
                                {
                                    if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_REPLY_TO_Q to " + value);
                                    // Without '@' the whole value is the queue name, and
                                    // ReplyToQueueMgr is not touched.
                                    GetBytes(value, ref tempReplyToQ);
                                    tempReplyToQ.CopyTo(uriParsedMqmd.ReplyToQueue, 0);
                                }

                                break;
                            }
                        case URI_WMQ_CONNECTION_MODE:
                            {
                                // Compared ignoring case against managedclient, xaclient, server
                                // and unmanagedclient; any other value, including plain client, is
                                // traced but changes neither the mode nor the transport.
                                if (value.ToLower().Equals("managedclient"))
                                {
                                    connectionMode = ConnectionMode_.ManagedClient;
                                    connectionProperties.Add("transport", "MQSeries Managed Client");
                                }
                                if (value.ToLower().Equals(URI_WMQ_BINDING_XACLIENT))
                                {
                                    connectionMode = ConnectionMode_.XaClient;
                                    connectionProperties.Add("transport", "MQSeries XA Client");
                                }
                                if (value.ToLower().Equals(URI_WMQ_BINDING_SERVER))
                                {
                                    connectionMode = ConnectionMode_.Server;
                                    connectionProperties.Add("transport", "MQSeries Bindings");
                                }
                                if (value.ToLower().Equals("unmanagedclient"))
                                {
                                    connectionMode = ConnectionMode_.Client;
                                    connectionProperties.Add("transport", "MQSeries Client");
                                }
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_CONNECTION_MODE to " + value);
                                break;
                            }
                        case URI_WMQ_BINDING:
                            {
                                // A case-sensitive switch: any value other than client, managed,
                                // server or xaclient, including Client, falls to the default and
                                // selects the managed client.
                                switch (value)
                                {
                                    case URI_WMQ_BINDING_CLIENT:
                                        connectionMode = ConnectionMode_.Client;
                                        connectionProperties.Add("transport", "MQSeries Client");
                                        break;
                                    case URI_WMQ_BINDING_FULLY_MANAGED:
                                        connectionMode = ConnectionMode_.ManagedClient;
                                        connectionProperties.Add("transport", "MQSeries Managed Client");
                                        break;
                                    case URI_WMQ_BINDING_SERVER:
                                        connectionMode = ConnectionMode_.Server;
                                        connectionProperties.Add("transport", "MQSeries Bindings");
                                        break;
                                    case URI_WMQ_BINDING_XACLIENT:
                                        connectionMode = ConnectionMode_.XaClient;
                                        connectionProperties.Add("transport", "MQSeries XA Client");
                                        break;
                                    default:
                                        connectionMode = ConnectionMode_.ManagedClient;
                                        connectionProperties.Add("transport", "MQSeries Managed Client");
                                        break;
                                }

                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_BINDING to " + value);
                                break;
                            }
                        case URI_WMQ_SSLKEYREPOSITORY:
                            {
                                // sslkeyrepository and sslkeystore both fill SSL CertStores, so
                                // giving both makes the second Add throw.
                                connectionProperties.Add("SSL CertStores", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLKEYREPOSITORY to " + value);
                                break;
                            }
                        case URI_WMQ_SSLKEYSTORE:
                            {
                                connectionProperties.Add("SSL CertStores", value); 
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLKEYSTORE to " + value);
                                break;
                            }
                        case URI_WMQ_SSLKEYSTOREPASSWORD:
                            {
                                // this param is not passed to the MQ API
                                break;
                            }
                        case URI_WMQ_SSLCIPHERSPEC:
                            {
                                connectionProperties.Add("SSL Cipher Spec", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLCIPHERSPEC to " + value);
                                break;
                            }
                        case URI_WMQ_SSLPEERNAME:
                            {
                                connectionProperties.Add("SSL Peer Name", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLPEERNAME to " + value);
                                break;
                            }
                        case URI_WMQ_SSLKEYRESETCOUNT:
                            {
                                connectionProperties.Add("keyResetCount", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLKEYRESETCOUNT to " + value);
                                break;
                            }
                        case URI_WMQ_SSLCRYPTOHARDWARE:
                            {
                                connectionProperties.Add("SSL CryptoHardware", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLCRYPTOHARDWARE to " + value);
                                break;
                            }
                        case URI_WMQ_SSLFIPSREQUIRED:
                            {
                                // Stored as an int: yes in any case gives 1, and any other text
                                // gives 0.
                                connectionProperties.Add("fipsRequired", String.Compare(value, URI_WMQ_SSLFIPSREQUIRED_YES, true) == 0 ? 1 : 0);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLFIPSREQUIRED to " + value);
                                break;
                            }
                        case URI_WMQ_SSLLDAPCRLSERVERS:
                            {
                                // this param is not passed to the MQ API
                                break;
                            }
                        case URI_WMQ_SSLCERTREVOCATIONCHECK:
                            {
                                connectionProperties.Add("SslCertRevocationCheck", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLCERTREVOCATIONCHECK to " + value);
                                break;
                            }
                        case URI_WMQ_SSLCLIENTCERTLABEL:
                            {
                                connectionProperties.Add("CertificateLabel", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLCLIENTCERTLABEL to " + value);
                                break;
                            }
                        case URI_WMQ_SSLCIPHERSUITE:
                            {
                                connectionProperties.Add("SSL Cipher Suite", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SSLCIPHERSUITE to " + value);
                                break;
                            }
                        case URI_WMQ_SSLTRUSTSTORE:
                            {
                                // this param is not passed to the MQ API
                                break;
                            }
                        case URI_WMQ_SSLTRUSTSTOREPASSWORD:
                            {
                                // this param is not passed to the MQ API
                                break;
                            }
                        case URI_WMQ_CHANNEL_TABLE_NAME:
                            {
                                // With ccdtUsedOnUri set, SetClientConnectionTechnique picks Ccdt
                                // unless MQSERVER is set, and ChannelTableName prefers this value
                                // over MQCHLTAB.
                                ccdtUsedOnUri = true;
                                channelTableName = value;
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_CHANNEL_TABLE_NAME to " + value);
                                break;
                            }
                        case URI_WMQ_CHANNEL_TABLE_LIB:
                            {
                                ccdtUsedOnUri = true;
                                channelTableLib = value;
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_CHANNEL_TABLE_LIB to " + value);
                                break;
                            }
                        case URI_WMQ_CHANNEL_NAME:
                            {
                                channelName = value;
                                // The channel name is kept for ChannelName and ClientChannel and
                                // is also added as the channel connection property.
                                connectionProperties.Add("channel", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_CHANNEL_NAME to " + value);
                                break;
                            }
                        case URI_WMQ_WAIT_INTERVAL:
                            {
                                waitInterval = Convert.ToInt64(value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_WAIT_INTERVAL to " + value);
                                break;
                            }
                        case URI_WMQ_SOAP_ACTION:
                            {
                                soapAction = value;
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_SOAP_ACTION to " + value);
                                break;
                            }
                        case URI_WMQ_CONTENT_TYPE:
                            {
                                contentType = value;
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_CONTENT_TYPE to " + value);
                                break;
                            }
                        case URI_WMQ_TARGETSERVICE:
                            {
                                targetService_ = value;
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_TARGETSERVICE to " + value);
                                break;
                            }
                        case URI_WMQ_TARGET_ACTION:
                            {
                                targetAction = value;
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_WMQ_TARGET_ACTION to " + value);
                                break;
                            }
                        case URI_WMQ_USR_PROPERTIES:
                            {
                                if (userProperties == null) userProperties = new Hashtable();
                                // The key is always the literal name usr, so a second usr
                                // parameter makes Hashtable.Add throw.
                                userProperties.Add(name, value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting User to " + value);
                                break;
                            }
                        case URI_USER_NAME:
                            {
                                connectionProperties.Add("userID", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_USER_NAME to " + value);
                                break;
                            }
                        case URI_PWD:
                            {
                                // Stored unmasked as a connection property; only the trace output
                                // leaves the value out.
                                connectionProperties.Add("password", value);
                                if (trace_.DebugEnabled) trace_.Debug("Setting URI_PWD");
                                break;
                            }
                        default:
                            {
                                // Any unlisted name rejects the URI, with the lowercased name as
                                // the message argument.
                                Exception uriFormaterr = new Exception("Invalid URI");
                                Exception ae = WcfMQExceptionHelper.Create(typeof(ArgumentException),
                                      "BAD_WMQ_URI_FORMAT_WCFCH0112",
                                      new object[] { name }, this, uriFormaterr);
                                if (trace_.EntryEnabled) trace_.throwBlock("ParseWmqUri(String)", ae, 2);
                                throw ae;
                            }
                    }
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("ParseWmqUri(String)");
        }

        /**
         * This method parses the connection properties
         */
        private void ParseConnectionProperties(string uriString)
        {
            // Reads the part before the query: it hands the first segment to ParseHostnameAndPort,
            // sets destinationType from the msg/queue or msg/topic segments, and takes the
            // destination name and optional queue manager from the segment after them.
            if (trace_.EntryEnabled) trace_.Entry("ParseConnectionProperties(String)", uriString);
            string[] connectionProps = null;

            if (uriString.Contains("wmq://"))
            {
                connectionProps = uriString.Substring(uriString.IndexOf("://") + 3).Split('/');
                if (trace_.DebugEnabled) trace_.Debug("connection name derived from the uri: " + connectionProps);
                if (connectionProps != null)
                {
                    ParseHostnameAndPort(connectionProps[0]);
                    // Segments two and three must read msg/queue or msg/topic, compared
                    // case-sensitively; anything else is rejected.
                    if (connectionProps[1].Equals("msg") && connectionProps[2].Equals(URI_WMQ_QUEUE))
                    {
                        destinationType = DestinationType_.Queue;
                        if (trace_.DebugEnabled) trace_.Debug("destinationType:" + destinationType.ToString());
                    }
                    else if (connectionProps[1].Equals("msg") && connectionProps[2].Equals(URI_WMQ_TOPIC))
                    {
                        destinationType = DestinationType_.Topic;
                        if (trace_.DebugEnabled) trace_.Debug("destinationType:" + destinationType.ToString());
                    }
                    else
                    {
                        Exception uriFormaterr = new Exception("The uri has to be of the correct format msg/queue or msg/topic");
                        Exception ae = WcfMQExceptionHelper.Create(typeof(ArgumentException),
                            "BAD_WMQ_URI_FORMAT_WCFCH0112",
                            new object[] { uriString }, this, uriFormaterr);
                        if (trace_.EntryEnabled) trace_.throwBlock("ParseConnectionProperties(String)", ae, 1);
                        throw ae;
                    }
                    // Only the text before '?' is searched for '@', so an '@' inside the query
                    // does not count: Q@QM?x=1 gives destination Q and queue manager QM, both
                    // trimmed.
                    if (connectionProps[3].Split('?')[0].Contains("@"))
                    {
                        String[] endParams = connectionProps[3].Split('?')[0].Split('@');
                        destinationName = endParams[0].Trim();
                        qmgrName = endParams[1].Trim();
                        if (trace_.DebugEnabled) trace_.Debug("QmgrName:" + qmgrName);
                    }
                    else if (connectionProps[3].Contains("?"))
                    {
                        // Without '@', the destination is the text before '?', not trimmed.
                        destinationName = connectionProps[3].Substring(0, connectionProps[3].IndexOf('?'));
                        if (trace_.DebugEnabled) trace_.Debug("destinationName:" + destinationName);
                    }
                    else
                    {
                        // With no query, the whole fourth segment is the destination.
                        destinationName = connectionProps[3];
                    }
                }
            }
            else if (uriString.Contains("wmq:/"))
            {
                // wmq:/msg/queue/Q splits into msg, queue and Q; with fewer than three segments
                // the indexing throws IndexOutOfRangeException.
                connectionProps = uriString.Substring(uriString.IndexOf(":/") + 2).Split('/');
                // In this form the first segment must be msg, which has no ':', so no hostname or
                // port is recorded and connectionName stays null.
                ParseHostnameAndPort(connectionProps[0]);
                if (connectionProps[0].Equals("msg") && connectionProps[1].Equals(URI_WMQ_QUEUE))
                {
                    destinationType = DestinationType_.Queue;
                    if (trace_.DebugEnabled) trace_.Debug("destinationType:" + destinationType.ToString());
                }
                else if (connectionProps[0].Equals("msg") && connectionProps[1].Equals(URI_WMQ_TOPIC))
                {
                    destinationType = DestinationType_.Topic;
                    if (trace_.DebugEnabled) trace_.Debug("destinationType:" + destinationType.ToString());
                }
                else
                {
                    Exception uriFormaterr = new Exception("The uri has to be of the correct format msg/queue or msg/topic");
                    Exception ae = WcfMQExceptionHelper.Create(typeof(ArgumentException),
                        "BAD_WMQ_URI_FORMAT_WCFCH0112",
                        new object[] { uriString }, this, uriFormaterr);
                    if (trace_.EntryEnabled) trace_.throwBlock("ParseConnectionProperties(String)", ae, 2);
                    throw ae;
                }
                if (connectionProps[2].Split('?')[0].Contains("@"))
                {
                    String[] endParams = connectionProps[2].Split('?')[0].Split('@');
                    destinationName = endParams[0].Trim();
                    qmgrName = endParams[1].Trim();
                    if (trace_.DebugEnabled) trace_.Debug("QmgrName:" + qmgrName);
                }
                else if (connectionProps[2].Contains("?"))
                {
                    destinationName = connectionProps[2].Substring(0, connectionProps[2].IndexOf('?'));
                    if (trace_.DebugEnabled) trace_.Debug("destinationName:" + destinationName);
                }
                else
                {
                    destinationName = connectionProps[2];
                }
            }
            else
            {
                Exception uriFormaterr = new Exception("Invalid URI");
                if (trace_.EntryEnabled) trace_.throwBlock("ParseConnectionProperties(String)", uriFormaterr, 3);
                throw uriFormaterr;
            }
            if (trace_.EntryEnabled) trace_.Exit("ParseConnectionProperties(String)");
        }

        /**
         * This method parses the hostname and the port number
         */
        private void ParseHostnameAndPort(string connName)
        {
            // Adds hostname and port to connectionProperties and builds connectionName from a
            // host:port segment; a segment without ':' leaves all three untouched.
            if (trace_.EntryEnabled) trace_.Entry("ParseHostnameAndPort(String)", connName);
            if (connName.Contains(":"))
            {
                // host:1414 gives hostname host, an int port 1414 and connectionName host(1414).
                string[] hostAndPort = connName.Split(':');
                if (hostAndPort != null && hostAndPort.Length != 0)
                {
                    connectionProperties.Add("hostname", hostAndPort[0]);
                    if (trace_.DebugEnabled) trace_.Debug("Host: " + hostAndPort[0]);
                    connectionName = hostAndPort[0];
                    // The port is only read when there is exactly one ':'; with more, only the
                    // text before the first ':' is kept. An empty or non-numeric port makes
                    // Convert.ToInt32 throw.
                    if (hostAndPort.Length == 2)
                    {
                        connectionProperties.Add("port", Convert.ToInt32(hostAndPort[1]));
                        connectionName = connectionName + "(" + hostAndPort[1] + ")";
                        if (trace_.DebugEnabled) trace_.Debug("connectionName:" + connectionName);
                    }
                }
                else
                {
                    connectionProperties.Add("hostname", hostAndPort[0]);
                    connectionProperties.Add("port", 1414);
                    connectionName = connectionName + hostAndPort[0] + "(1414)";
                    if (trace_.DebugEnabled) trace_.Debug("connectionName:" + connectionName);
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("ParseHostnameAndPort(String)");
        }

        /**
         * This method determines how the conenction properties will be retrieved
         */
        private void SetClientConnectionTechnique()
        {
            // Runs once, from the constructor, for non-server modes, and reads environment
            // variables at that moment; the result fixes what ChannelTableName and ChannelTableLib
            // return.
            if (trace_.EntryEnabled) trace_.Entry("SetClientConnectionTechnique()");
            string mqserver = Environment.GetEnvironmentVariable("MQSERVER");
            // MQSERVER counts only when it is set and non-empty, and it takes precedence over any
            // channel table setting.
            bool isMQSERVER = (null != mqserver) && (mqserver.Length > 0);

            if (isMQSERVER)
            {
                clientConnectionTechnique = ClientConnectionTechnique_.MQServer;
                if (trace_.DebugEnabled) trace_.Debug("MQSERVER specified: " + mqserver);
            }
            else
            {
                if (trace_.DebugEnabled) trace_.Debug("MQSERVER not specified");
            }

            bool isCCDT = false;
            if (false == isMQSERVER)
            {
                string ccdtLib = Environment.GetEnvironmentVariable("MQCHLLIB");
                string ccdtTab = Environment.GetEnvironmentVariable("MQCHLTAB");
                // && binds tighter than ||, so a channel table named on the URI is enough even
                // when one or both environment variables are missing.
                isCCDT = (null != ccdtLib) && (null != ccdtTab) && (ccdtLib.Length > 0) && (ccdtTab.Length > 0) || ccdtUsedOnUri;

                if (isCCDT)
                {
                    clientConnectionTechnique = ClientConnectionTechnique_.Ccdt;
                    if (trace_.DebugEnabled) trace_.Debug("CCDT specified on environment. Takes lesser prcedence than URI setting for ccdt:- " +
                                                          "ccdtLib=" + ccdtLib + "  ccdtTab= " + ccdtTab);
                }
                else
                {
                    if (trace_.DebugEnabled) trace_.Debug("CCDT not specified");
                }
            }

            // Reached only when neither MQSERVER nor a channel table applies, so the host, port
            // and channel from connectionProperties are used.
            if (false == isMQSERVER && false == isCCDT)
            {
                clientConnectionTechnique = ClientConnectionTechnique_.ConnectionProps;
            }
            if (trace_.EntryEnabled) trace_.Exit("SetClientConnectionTechnique()");
        }

        /**
         * Copies the ASCII bytes of a string into a fixed length buffer, padded with nulls
         */
        internal static void GetBytes(string value, ref byte[] buffer)
        {
            // Pads to the buffer length, then encodes exactly buffer.Length characters: MQSTR into
            // 8 bytes gives the five letters followed by three zero bytes. A longer value is cut,
            // and characters outside ASCII become '?'.
            Encoding.ASCII.GetBytes(value.PadRight(buffer.Length, '\0'), 0, buffer.Length, buffer, 0);
        }

        //Getters for all the Uri properties
        public string ConnectionName
        {
            get { return connectionName; }
        }

        public string ChannelName
        {
            get { return channelName; }
        }

        public string Destination
        {
            get { return destinationName; }
        }

        public DestinationType_ DestinationType
        {
            get { return destinationType; }
        }

        public string ReplyDestination
        {
            get { return replyTo; }
        }

        public long WaitInterval
        {
            get { return waitInterval; }
        }

        public string QueueManager
        {
            // The connectqueuemanager parameter if given, else the name after '@' in the path,
            // else null.
            get { return qmgrName; }
        }

        /// <summary>
        /// The setter does not rerun SetClientConnectionTechnique, so ClientConnectionTechnique
        /// keeps the value chosen for the parsed mode.
        /// </summary>
        public ConnectionMode_ ConnectionMode
        {
            get { return connectionMode; }
            set { connectionMode = value; }
        }

        public ClientConnectionTechnique_ ClientConnectionTechnique
        {
            get { return clientConnectionTechnique; }
        }

        /// <summary>
        /// Returns the same channelname value as ChannelName.
        /// </summary>
        public string ClientChannel
        {
            get { return channelName; }
        }

        /// <summary>
        /// Returns non-null only under the Ccdt technique; the URI's channeltablename wins,
        /// otherwise MQCHLTAB is read from the environment on each call.
        /// </summary>
        public string ChannelTableName
        {
            get
            {
                if (clientConnectionTechnique == ClientConnectionTechnique_.Ccdt)
                {
                    if (channelTableName != null)
                    {
                        return channelTableName;
                    }
                    else
                    {
                        return Environment.GetEnvironmentVariable("MQCHLTAB");
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same rule as ChannelTableName, with channeltablelib and MQCHLLIB.
        /// </summary>
        public string ChannelTableLib
        {
            get
            {
                if (clientConnectionTechnique == ClientConnectionTechnique_.Ccdt)
                {
                    if (channelTableLib != null)
                    {
                        return channelTableLib;
                    }
                    else
                    {
                        return Environment.GetEnvironmentVariable("MQCHLLIB");
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns the descriptor instance the parse filled, so changes made through it are seen by
        /// later callers.
        /// </summary>
        public MQMessageDescriptor UriParsedMQMD
        {
            get { return uriParsedMqmd; }
        }

        public string SoapAction
        {
            get { return soapAction; }
        }

        /// <summary>
        /// Returns the same Hashtable the parse filled, including any userID and password entries.
        /// </summary>
        internal Hashtable ConnectionProperties
        {
            get { return connectionProperties; }
        }

        /// <summary>
        /// Null when the URI had no usr parameter.
        /// </summary>
        public Hashtable UserProperties
        {
            get { return userProperties; }
        }

        public string TargetService
        {
            get { return targetService_; }
        }

        /// <summary>
        /// Returns the URI text exactly as passed to the constructor, query included, with no
        /// masking.
        /// </summary>
        public override string ToString()
        {
            if (trace_.EntryEnabled) trace_.Entry("ToString()");
            string result = (uri_ == null) ? "<null>" : uri_;
            if (trace_.EntryEnabled) trace_.Exit("ToString()", result);
            return result;
        }
    }
}
