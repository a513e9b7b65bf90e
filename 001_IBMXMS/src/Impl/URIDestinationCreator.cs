using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// URI syntax for Queue and Topic Destinations:
    /// 
    /// "queue:///queueName?NVP1=value1;NVP2=value2..."
    /// 
    /// (explicitly local)
    /// or
    /// "queue://Qmgr/queueName?NVP1=value1;NVP2=value2..."
    /// 
    /// (explicit Qmgr)
    /// or
    /// "queue://Qmgr/_QmgrAlias1:_QmgrAlias2..../
    ///         queueName?NVP1=value1;NVP2=value2..."
    /// 
    /// (Qmgr array)
    /// and
    /// 
    /// "topic:///topic?NVP1=value1;NVP2=value3..." 
    /// or
    /// "topic://topicSpace/topic?NVP1=value1;NVP2=value3..." 
    /// 
    /// where:
    ///
    /// topicSpace is optional
    /// 
    /// topic :
    /// may be "" (empty String) indicating a temporary Destination
    /// 
    /// Qmgr : optional local Qmgr or queue-manager-alias
    /// 
    /// queueName : local queue name or alias. This value must not be "" or null.
    /// 
    /// Known Queue NVPs  include:
    ///   "targetClient" : optional String, either "JMS" or "MQ"
    ///   "persistence" : optinal int 
    /// 
    /// short topic form:
    /// "[topicSpace:]topic"
    /// </summary>
    class URIDestinationCreator
    {
        // Returned QueueManager value from ProcessURI indicating that an error response is required for an unknown
        // queue manager reference.
        public const int QM_ERROR = 0;

        // Returned QueueManager value from ProcessURI indicating that the destination should be discarded.
        public const int QM_DISCARD = 1;

        // Returned QueueManager value from ProcessURI indicating that the queue manager part of the destination URI,
        // if any, should be appended to the queue name.
        public const int QM_TRANSFORM = 2;

        /// <summary>
        /// Compared against destType with ==; any value other than DEST_TYPE_QUEUE falls through to
        /// the short topic form.
        /// </summary>
        public const string DEST_TYPE_QUEUE = "QUEUE";
        public const string DEST_TYPE_TOPIC = "TOPIC";

        public const string QUEUE_NAME = "queueName";
        public const string TOPIC_NAME = "topicName";
        public const string TOPIC_SPACE = "topicSpace";
        public const string REVERSE_RP = "reverseRP";
        public const string FORWARD_RP = "forwardRP";

        private const string TOPIC_PREFIX = "topic://";
        private const string QUEUE_PREFIX = "queue://";
        private const string DEST_PREFIX = "dest://";

        private const string STRING_AMPERSAND = "&";
        private const string STRING_SLASH = "/";
        private const string STRING_BACKSLASH = "\\";
        private const string STRING_EQUALS_SIGN = "=";

        /// <summary>
        /// Escape character used by every split regex and unescape routine in this class.
        /// </summary>
        private const char CHAR_BACKSLASH = '\\';

        private const string MA88_EXPIRY = "expiry";
        private const string MA88_PERSISTENCE = "persistence";
        private const string MA88_BROKER_VERSION = "brokerVersion";

        private MsgDestEncodingUtils destEncoder;
        private TopicWildcardTranslation twt;

        private static TraceComponent tc = Tr.Register(typeof(URIDestinationCreator),
            "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

        private ConnectionType connType;

        // Regex for splitting on non-escaped question marks
        private Regex pSplitNonEscapedQMark = new Regex("(?<!\\\\)\\?");

        // Regex for splitting on non-escaped forward slashs
        private Regex pSplitNonEscapedSlash = new Regex("(?<!\\\\)/");

        // Regex for splitting on non-escaped ampersands
        private Regex pSplitNonEscapedAmpersand = new Regex("(?<!\\\\)&");

        // Regex for splitting on non-escaped colons
        private Regex pSplitNonEscapedColon = new Regex("(?<!\\\\):");

        // Regexpression for matching strings containing at least one non-escaped forward slash.
        private Regex pMatchSlash = new Regex(".*(?<!\\\\)/.*");

        /// <summary>
        /// Construction failures are only traced, so destEncoder and twt may stay null and fail
        /// later on first use.
        /// </summary>
        public URIDestinationCreator(ConnectionType connType)
        {
            try
            {
                this.connType = connType;
                this.destEncoder = MsgDestEncodingUtils.GetInstance(connType);
                this.twt = TopicWildcardTranslation.Instance;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Exception caught creating MsgDestEncodingUtils");
                }
            }
        }

        // Convert from URI to Destination
        public virtual IDestination CreateDestinationFromString(String uri, String destType)
        {
            IDestination dest = null;

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateDestFromURI");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Received URI : " + uri);
            }

            // Reserved prefix.
            if (uri.StartsWith(DEST_PREFIX))
            {
                throw XMSErrUtils.NewException(typeof(XMSException),
                             "RESERVED_DEST_PREFIX_CWSIA0383",
                             new object[] { DEST_PREFIX, uri }, null, this);
            }

            // Ask for WMQDestination impl
            if (connType == ConnectionType.WMQ)
            {
                IDestination oX = null;
                Type X = XMSClasses.GetType("IBM.XMS.Client.WMQ", "IBM.XMS.Client.WMQ.Common.WmqDestination");
                if (X != null && X.GetInterface("IBM.XMS.IDestination") != null)
                {
                    Type[] oT = { uri.GetType() };
                    oX = (IDestination)X.GetConstructor(oT).Invoke(new Object[] { uri });
                }
                dest = oX;
            }
            else if (uri.StartsWith(QUEUE_PREFIX) || uri.StartsWith(TOPIC_PREFIX))
            {
                dest = ProcessURI(uri, QM_ERROR);
            }
            else if (destType == DEST_TYPE_QUEUE)
            {
                dest = new Queue(connType);
                ((Queue)dest).QueueName = uri;
            }
            else
            {
                // Any other destType reads the string as "[topicSpace:]topic".
                dest = ProcessShortTopicForm(uri);
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "CreateDestFromURI");
            }
            return dest;
        }

        /// <summary>
        /// Convert from a short topic form URI to a Destiantion
        /// </summary>
        /// <param name="topic"></param>
        /// <returns></returns>
        private Topic ProcessShortTopicForm(String topic)
        {
            String t1;
            String t2;

            // Splits on the first non-escaped colon only, so "a:b:c" gives space "a" and topic
            // "b:c".
            String[] splitString = pSplitNonEscapedColon.Split(topic, 2);
            splitString[0] = Unescape(splitString[0], ':');
            if (splitString.Length > 1)
            {
                splitString[1] = Unescape(splitString[1], ':');
            }
            // Only the topic space half has escaped backslashes collapsed; the topic half keeps
            // them.
            splitString[0] = UnescapeBackslash(splitString[0]);

            if (splitString.Length == 1)
            {
                t1 = splitString[0];
                t2 = null;
            }
            else
            {
                t2 = splitString[0];
                t1 = splitString[1];
            }

            Topic dest = new Topic(connType);
            dest.TopicName = t1;

            if (connType != ConnectionType.WPM)
            {
                // Any topic space is rejected outside WPM, even an empty one such as ":topic".
                if (t2 != null || (splitString.Length > 1))
                {
                    // can only set t2 in WPM
                    throw (XMSException)
                    XMSErrUtils.NewException(typeof(XMSException),
                      "INVALID_URI_ELEMENT_CWSIA0384",
                      new object[] { URIDestinationCreator.TOPIC_SPACE, t2, topic }, null, this);
                }
            }

            if (t2 != null)
            {
                dest.TopicSpace = t2;
            }

            return dest;
        }

        /// <summary>
        /// Convert from a URI to a Destination.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="qmProcessing"></param>
        /// <returns></returns>
        private IDestination ProcessURI(String uri, int qmProcessing)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ProcessURI");
            }

            // Determine whether we have a queue or a topic and create the uninitialized destination.
            bool queue;
            IDestination dest;

            // Both prefixes are eight characters long, which the fixed Substring(8) below depends
            // on.
            if (uri.StartsWith(TOPIC_PREFIX))
            {
                dest = new Topic(connType);
                queue = false;
            }
            else if (uri.StartsWith(QUEUE_PREFIX))
            {
                dest = new Queue(connType);
                queue = true;
            }
            else
            {
                throw XMSErrUtils.NewException(typeof(XMSException),
                                      "INTERNAL_ERROR_CWSIA0386",
                                      null, null, this);
            }

            // Strip off the QUEUE_PREFIX and extract the NVPS.
            String suffix = uri.Substring(8, uri.Length - 8);
            // Only the first non-escaped '?' divides name from parameters; later ones stay in the
            // parameter text.
            String[] splitString = pSplitNonEscapedQMark.Split(suffix, 2);

            // String for Topic/Queue Name portion of the URI
            String name = splitString[0];
            if ((name == null) || ((name.Trim()).Equals(String.Empty))) //MIG (.NET specific)
            {
                throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                  "INVALID_VALUE_CWSIA0003",
                  new object[] { "Destination name", name }, null, this, tc, null);
            }

            // String of name value pairs for the second part of the URI
            String nvps = null;
            if (splitString.Length > 1)
            {
                nvps = splitString[1].Trim();
            }

            // Handle the queue manager part of the URI for queues.
            if (queue)
            {
                splitString = pSplitNonEscapedSlash.Split(name, 2);

                // Need to check for the case where the URI is of the form "queue:///QueueName.  In this
                //  case the split string is of length 1 and we have massaged this to shift the queue name
                //  from queueManager to qName.
                String qm = null;
                String qName = null;

                if (splitString.Length > 1)
                {
                    qm = splitString[0];
                    qName = splitString[1];

                    if ((qm.Trim()).Equals(String.Empty)) //MIG (.NET specific)
                    {
                        qm = null;
                    }
                }
                else
                {
                    qName = splitString[0];
                }

                name = qName;
                switch (qmProcessing)
                {
                    // Append the queue manager part to the queue name, if any, for use on the client.
                    case QM_TRANSFORM:
                        if (qm != null)
                            name = name + "@" + qm;
                        break;

                    // Throw an exception if a queue manager portion has been supplied.
                    case QM_ERROR:
                        if (qm != null)
                            throw XMSErrUtils.NewException(typeof(XMSException),
                              "INVALID_URI_ELEMENT_CWSIA0385",
                              new object[] { uri }, null, this);
                        break;

                    // Don't look for or process a queue manager portion.
                    case QM_DISCARD:
                        break;

                    default:
                        // INTERNAL ERROR.
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Unknown value for qmProcessing: " + qmProcessing);
                        }
                        throw XMSErrUtils.NewException(typeof(XMSException),
                                              "INTERNAL_ERROR_CWSIA0386",
                                              null, null, this);
                }
                // Slash unescaping is for queues only, after the queue manager is split off; topic
                // names keep "\/" escapes.
                name = Unescape(name, '/');
            }
            name = Unescape(name, '?');
            // Done last so that a backslash freed by the earlier steps is not read as an escape
            // again.
            name = UnescapeBackslash(name);

            // Set the name into the properties object and the destination.
            if (queue)
            {
                ((Queue)dest).QueueName = name;
            }
            else
            {
                ((Topic)dest).TopicName = name;
            }

            // Process all name value pairs that relate to this Destination
            ProcessNVPs(nvps, dest);

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Returned Destination = " + dest);
            }
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ProcessQueueURI");
            }
            return dest;
        }

        /// <summary>
        /// Parse name value pairs from a string and configure a specified Destination with any recognised
        /// parameters.
        /// </summary>
        /// <param name="nvps"></param>
        /// <param name="dest"></param>
        private void ProcessNVPs(String nvps, IDestination dest)
        {
            // Temporary holding map for parameters.
            Hashtable map = new Hashtable();

            // A null or empty parameter string still reaches ConfigureDestinationFromMap with an
            // empty map.
            if (nvps != null && !(nvps.Equals(String.Empty))) //MIG (.NET specific)
            {
                // Break down the NVPS into individual pairs. e.g. NVP1=value1&NVP2=value2&NVP3=value3
                String[] components = pSplitNonEscapedAmpersand.Split(nvps);

                foreach (String c in components)
                {
                    // Splits at the first '=', so "a=b=c" gives name "a" and value "b=c"; a
                    // missing or trailing '=' is rejected.
                    int equalSignIndex = c.IndexOf(STRING_EQUALS_SIGN);

                    // Check we have an '=' symbol.
                    if (equalSignIndex == -1)
                    {
                        throw XMSErrUtils.NewException(typeof(XMSException),
                          "MALFORMED_URI_ELEMENT_CWSIA0382",
                          new object[] { c, nvps }, null, this);
                    }
                    // Check we have an '=' symbol that is not the last character.
                    if (equalSignIndex == c.Length - 1)
                    {
                        throw XMSErrUtils.NewException(typeof(XMSException),
                          "MALFORMED_URI_ELEMENT_CWSIA0382",
                          new object[] { c, nvps }, null, this);
                    }

                    // Split the name value pair around the '=' symbol.
                    String namePart = c.Substring(0, equalSignIndex);
                    String valuePart = c.Substring(equalSignIndex + 1);

                    // check the value supplied for MA0C compatibility
                    String[] cmpAray = ValidateNVP(namePart, valuePart, nvps, dest);
                    namePart = cmpAray[0];
                    valuePart = cmpAray[1];

                    // Forward routing path and Reverse routing path are set directly onto the destination
                    // without going through the encoding process in the IProperties class. This is because
                    // they are of type string[] which IProperties does not wish to deal with.
                    if (namePart.Equals(URIDestinationCreator.FORWARD_RP))
                    {
                        // Convert the "1<#>2" string form into a two-element array.
                        String[] values = valuePart.Split(new String[] { "<#>" }, StringSplitOptions.None);
                        ((Destination)dest).ForwardRoutingPath = values;
                    }
                    else if (namePart.Equals(URIDestinationCreator.REVERSE_RP))
                    {
                        // Convert the "1<#>2" string form into a two-element array.
                        String[] values = valuePart.Split(new String[] { "<#>" }, StringSplitOptions.None);
                        ((Destination)dest).ReverseRoutingPath = values;
                    }
                    else
                    {
                        // Put the pair into the map for temporary storage.
                        map[namePart] = valuePart;
                    }
                }
            }

            // If the destination is a topic form the SIB topic name if a topic name and broker version property are both
            // specified as MA88 derived transformation are possible at this stage.
            Topic tDest = dest as Topic;
            // brokerVersion is consumed here and removed from the map, so it is never applied as a
            // destination property. Without a topic name it stays in the map.
            if ((tDest != null) && map.ContainsKey(MA88_BROKER_VERSION))
            {
                String topic = tDest.TopicName;

                if (topic != null)
                {
                    String brokerVersion = (String)map[MA88_BROKER_VERSION];
                    map.Remove(MA88_BROKER_VERSION);
                    // "1" selects the event-broker conversion; any other value, including empty,
                    // selects the MA0C conversion.
                    if ("1".Equals(brokerVersion))
                    {
                        try
                        {
                            topic = twt.ConvertEventBrokerToSIB(topic);
                        }
                        catch (Exception ex)
                        {
                            throw XMSErrUtils.NewException(typeof(XMSException),
                            "MALFORMED_URI_ELEMENT_CWSIA0382",
                            new object[] { topic, nvps }, ex, this, tc, "XMS_IMPL_18");
                        }
                    }
                    else
                    {
                        try
                        {
                            topic = twt.ConvertMA0CToSIB(topic);
                        }
                        catch (Exception ex)
                        {
                            throw XMSErrUtils.NewException(typeof(XMSException),
                             "MALFORMED_URI_ELEMENT_CWSIA0382",
                             new object[] { topic, nvps }, ex, this, tc, "XMS_IMPL_19");
                        }
                    }
                    tDest.TopicName = topic;
                }
            }

            // Configure the destination with the named parameters
            ConfigureDestinationFromMap(dest, map, nvps);
        }

        /// <summary>
        /// Unescape an input string by removing escape characters preceding (and escape the escape
        /// characters themselves).
        /// </summary>
        /// <param name="input"></param>
        /// <param name="c"></param>
        private String Unescape(String input, char c)
        {
            // Removes a backslash right before each c. Example with c '/': "a\/b" becomes "a/b",
            // while "a/b" is returned as is.
            if (input.IndexOf(c) == -1)
            {
                return input; // Don't waste cycles on something that won't have any effect.
            }
            int currentIndex = 0;
            String inputString = new String(c, 1);
            while ((currentIndex = input.IndexOf(inputString, currentIndex)) != -1)
            {
                if (currentIndex > 0 && input[currentIndex - 1] == CHAR_BACKSLASH)
                {
                    // The index is not moved after a removal, so the same c is checked again at
                    // its new position.
                    input = input.Remove(currentIndex - 1, 1);
                }
                else
                {
                    currentIndex++;
                }
            }

            return input;
        }

        /// <summary>
        /// Remove any escaped backslash characters
        /// </summary>
        /// <param name="input"></param>
        private String UnescapeBackslash(String input)
        {
            int currentIndex = 0;
            while ((currentIndex = input.IndexOf(STRING_BACKSLASH, currentIndex)) != -1)
            {
                // Collapses each pair of backslashes to one, left to right: four backslashes
                // become two, three become two.
                if (currentIndex + 1 < input.Length)
                {
                    if (input[currentIndex + 1] == CHAR_BACKSLASH)
                    {
                        // Found, remove one backslash and inc index
                        input = input.Remove(currentIndex, 1);
                    }
                }
                // now inc either way because previous backslash must be followed by a non backslash that needs no modification
                currentIndex++;
            }

            return input;
        }


        /// <summary>
        /// Validate a NVP for use in a URI, modifying if required for MA0C backward compatibility
        /// </summary>
        /// <param name="namePart"></param>
        /// <param name="valuePart"></param>
        /// <param name="uri"></param>
        /// <param name="dest"></param>
        /// <returns></returns>
        private String[] ValidateNVP(String namePart, String valuePart,
                                     String uri, IDestination dest)
        {

            // Replace double for backslashes + single ampersand characters with the &.
            // This step is from Milliways - why it uses string.replace instead of regular expressions I don't know but
            // the reason for doing this is unclear.  Copied from the javacode (original comment):

            // This IS a big kludge.  To protect special characters in the URI ('&'),
            // the customer should use the escape character ('\') like: "\&mumble\&mumble".

            // But, the customer could enter the URI as "queue:///\&mumble\&mumble&NVP=oopsIntended&..."
            // which would look like:

            //    path[/queue:///\&mumble\&mumble] value[&NVP=oopsIntended&...]

            // which means the customer intended the '&' to separate the data into NVP parameters,
            // but they should not have been escaped.

            // The fix below gets around this mishap.
            if (valuePart.IndexOf('&') != -1)
            {
                // Only runs when the value holds '&', and only replaces two backslashes followed
                // by '&'.
                valuePart = valuePart.Replace("\\\\&", "&");
            }

            // Unescape any escaped backslash characters
            valuePart = UnescapeBackslash(valuePart);

            // The renaming to timeToLive and deliveryMode and the value mapping apply only to WPM;
            // other connection types keep the names as given.
            if (connType == ConnectionType.WPM)
            {
                // do the conversion needed to cope with old MA0C "clients using MQ properties"
                // - convert expiry to timeToLive
                if (namePart.ToUpper().Equals(MA88_EXPIRY.ToUpper()))
                {
                    namePart = "timeToLive";
                }

                // - convert persistence to delivery mode
                if (namePart.ToUpper().Equals(MA88_PERSISTENCE.ToUpper()))
                {
                    // Change the property name
                    namePart = "deliveryMode";
                    // Change the value too  1 is NON_PERSISTENT ; 2 is PERSISTENT ; 3 (and others) is DEFAULT_PERSISTENT
                    if (valuePart.Equals("1"))
                        valuePart = "NonPersistent";
                    else if (valuePart.Equals("2"))
                        valuePart = "Persistent";
                    else
                        valuePart = "Application";
                }
            }

            return new String[] { namePart, valuePart };

        }

        /// <summary>
        /// Configure the supplied destination with properties from the supplied hashtable
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="props"></param>
        /// <param name="uri"></param>
        private void ConfigureDestinationFromMap(IDestination dest, // dest should be BaseDestinationImpl but not easy in ActiveX
                                                 IDictionary props,
                                                 String uri)
        {
            // Get Set of keys from the Java hashtable props
            System.Collections.IEnumerator keySetIterator = props.Keys.GetEnumerator();

            // for each key in the javaHashTable, get key -> value
            while (keySetIterator.MoveNext())
            {
                String key = (String)keySetIterator.Current;
                String value = (String)props[key];

                // see if the property is recognisable
                bool valid = true;
                try
                {
                    // Used only as a check: a key the encoder does not know throws, and that pair
                    // is skipped instead of failing the whole URI.
                    destEncoder.GetNativePropertyType(key);
                }
                catch (XMSException xmsExc)
                {
                    valid = false;
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Ignoring invalid property " + key + " from URI: " + uri);
                    }
                }

                // If we recognised the key then try to configure the destination using it
                if (valid)
                {
                    try
                    {
                        // handle null values and null PropVals
                        Object oValue = null;
                        if (value != null)
                        {
                            // The string is encoded and then decoded to reach the typed value the
                            // encoder expects.
                            String propVal = destEncoder.GetDefaultValueEncoding(key, value);
                            oValue = destEncoder.GetDefaultValueDecoding(key, propVal);
                        }

                        // Special case where a topic name for a topic object has been supplied.
                        if (key.Equals(URIDestinationCreator.TOPIC_NAME))
                        {
                            if (dest is Topic)
                            {
                                ((Topic)dest).TopicName = (String)oValue;
                            }
                            else
                            {
                                throw (XMSException)
                                      XMSErrUtils.NewException(typeof(XMSException),
                                          "INTERNAL_ERROR_CWSIA0386",
                                          null, null, this);
                            }
                        }
                        else
                        {
                            // This is the normal case.
                            destEncoder.SetDestinationProperty(dest, key, oValue);
                        }
                    }
                    catch (FormatException e)
                    {
                        throw (XMSException)
                        XMSErrUtils.NewException(typeof(XMSException),
                                         "INVALID_URI_ELEMENT_CWSIA0384",
                                         new Object[] { key, value, uri }, e, this, tc, "XMS_IMPL_20");
                    }
                    catch (XMSException xmse)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                        throw (XMSException)
                        XMSErrUtils.NewException(typeof(XMSException),
                                     "INVALID_URI_ELEMENT_CWSIA0384",
                                     new Object[] { key, value, uri }, xmse, this);
                    }
                }
            }
        }

        /// <summary>
        /// Escape the metacharacters '\' and '&amp;' inside propValue using the escape
        /// character '\'.<P>
        /// </summary>
        public static String EscapeValueString(String propValue)
        {


            if (propValue != null)
            {

                // Escape outstanding '\' characters for VALUE portion of NVP

                int escBackSlashIndex = 0;
                while ((escBackSlashIndex =
                         propValue.IndexOf(CHAR_BACKSLASH,
                                            escBackSlashIndex)) != -1)
                {

                    // Look ahead to see what the next char is - if it is '\' then we have an
                    //  already escaped '\'
                    char nextChar = Char.MaxValue;
                    if (escBackSlashIndex + 1 < propValue.Length)
                    {
                        nextChar = propValue[escBackSlashIndex + 1];
                    }
                    // A backslash already followed by another is taken as an escaped pair and left
                    // alone.
                    if (nextChar != CHAR_BACKSLASH)
                    {
                        propValue = (propValue.Substring(0, escBackSlashIndex)
                           + STRING_BACKSLASH +
                           propValue.Substring(escBackSlashIndex));
                    }

                    // If already escaped skip following char.
                    escBackSlashIndex = escBackSlashIndex + 2;

                }

                // Escape outstanding '&' characters for VALUE portion of NVP
                int escAmpIndex = 0;
                while ((escAmpIndex = propValue.IndexOf(STRING_AMPERSAND, escAmpIndex)) != -1)
                {
                    int currentAmpIndex = escAmpIndex;
                    char precedingChar = Char.MaxValue;
                    if (escAmpIndex > 0)
                    {
                        precedingChar = propValue[escAmpIndex - 1];
                    }
                    // Catch attempted escaping of already escaped '&' characters.
                    if (precedingChar != '\\')
                    {
                        propValue = (propValue.Substring(0, currentAmpIndex)
                             + STRING_BACKSLASH +
                             propValue.Substring(currentAmpIndex));
                    }
                    // The index stays at the old position, which after an insert holds the new
                    // backslash, so the next search finds the same '&' again, now escaped.
                    escAmpIndex = currentAmpIndex + 1;
                }
            }

            return propValue;
        }


        /// <summary>
        /// Escape the Metacharacter '?' with a preceding  '\'.
        /// Returns a new string if escapes are needed.
        /// </summary>
        public static String EscapeDestName(String destName)
        {
            if (destName != null)
            {
                // Escape outstanding '\' characters for OBJECT portion of NVP
                int escBackSlashIndex = 0;
                while ((escBackSlashIndex =
                         destName.IndexOf(CHAR_BACKSLASH,
                                            escBackSlashIndex)) != -1)
                {
                    // Look ahead to see what the next char is - if it is '\' then we have an
                    //  already escaped '\'
                    char nextChar = Char.MaxValue;
                    if (escBackSlashIndex + 1 < destName.Length)
                    {
                        nextChar = destName[escBackSlashIndex + 1];
                    }
                    if (nextChar != CHAR_BACKSLASH)
                    {
                        destName = (destName.Substring(0, escBackSlashIndex)
                           + STRING_BACKSLASH +
                           destName.Substring(escBackSlashIndex));
                    }

                    // If already escaped skip following char.
                    escBackSlashIndex = escBackSlashIndex + 2;

                }

                // Escape outstanding '?' characters for OBJECT portion of NVP
                escBackSlashIndex = 0;
                while ((escBackSlashIndex =
                         destName.IndexOf('?', escBackSlashIndex)) != -1)
                {
                    // Detect that this character is not already escaped...
                    if (!CharIsEscaped(destName, escBackSlashIndex))
                    {
                        destName = destName.Substring(0, escBackSlashIndex)
                            + CHAR_BACKSLASH
                            + destName.Substring(escBackSlashIndex);
                    }

                    // After an insert this index holds the new backslash; the next search finds
                    // the same '?', now escaped.
                    escBackSlashIndex++;
                }
            }

            return destName;
        }

        /// <summary>
        /// Convert a URI to a Destination
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public virtual IDestination CreateDestinationFromURI(String uri)
        {
            IDestination queue;
            if (uri == null)
            {
                return null;
            }

            // WMQ keeps the queue manager as "name@qm"; every other type rejects a queue manager
            // in the URI.
            int qmProcessing = (connType == ConnectionType.WMQ) ? URIDestinationCreator.QM_TRANSFORM : URIDestinationCreator.QM_ERROR;
            queue = ProcessURI(uri, qmProcessing);
            return queue;
        }




        /// <summary>
        /// Return true iff the given index in the given string is prefixed by
        /// an odd number of '\' characters.
        /// </summary>
        private static bool CharIsEscaped(String str, int index)
        {
            // Check conditions.
            if (str == null ||
                (index < 0) ||
                (index >= str.Length))
            {
                return false;
            }

            // Find number of escapes.
            int numEscapes = 0;
            // Counts the backslashes directly before index. Example: in "a\\\?" the three before
            // '?' give true; two would give false.
            for (int i = index - 1; i >= 0 && str[i] == '\\'; i--)
            {
                numEscapes++;
            }

            // Return.
            return (numEscapes % 2 == 1) ? true : false;

        }

    } // End class URIDestinationCreator

} // end namespace
