using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;

namespace IBM.XMS.Client.WMQ.Common
{
    /// <summary>
    /// WmqDestinationURIParser provides a parser for the WebSphere MQ implementation
    /// of the XMS URI format destination names. It is modelled on java.net.URI
    /// but does not support authority or fragment, as they are not required for
    /// XMS.
    /// <para/>
    /// Instances of this class are mutable but are not safe for use by 
    /// multiple concurrent threads. 
    /// </summary>
    public class WmqDestinationURIParser : ProviderConstants
    {
        /// <summary>
        /// Validity flags for the two text caches. The Domain, DestinationName and QmName setters
        /// clear the base flag, and only the Props setter clears the properties flag.
        /// </summary>
        private bool uriOutputTxtBaseCacheValid = false;
        private bool uriOutputTxtPropsCacheValid = false;
        private string uriOutputTxtBaseCache = "";		// Cached text for base portion of URI
        private string uriOutputTxtPropsCache = "";		// Cached text for properties part of URI
        /// <summary>
        /// Holds 1 for a queue, 2 for a topic, or PROVIDER_DESTINATION_TYPE_UNKNOWN; the URI getter
        /// picks its prefix from this value.
        /// </summary>
        private int uriDomain = PROVIDER_DESTINATION_TYPE_UNKNOWN;		// Destination type, from SC_DOMAIN
        private string uriName = "";		// Destination name
        private string uriQMName = "";		// Queue Manager Name, if present
        /// <summary>
        /// Parsing fills this table with string keys and values. Initialise empties this same
        /// instance, so a table assigned through Props is cleared by the next URI assignment.
        /// </summary>
        private Hashtable uriProps = new Hashtable();		// Properties in the URI, if any.
        /// <summary>
        /// '#' and '+' count as wildcards for ContainsWildcard only when they fill a whole
        /// '/'-separated level.
        /// </summary>
        private const char SUBTOPIC_MATCHMANY_CHAR = '#';
        private const char SUBTOPIC_MATCHONE_CHAR = '+';
        private const char SUBTOPIC_SEPARATOR_CHAR = '/';


        // Tracing support
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqDestinationURIParser),
                                                         "XmsCommon",
                                                         "amqmxmsstd.NLS.CWSMQMessages");
        /// <summary>
        /// Default constructor.
        /// </summary>
        public WmqDestinationURIParser()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");
            Initialise();
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor()");
        }

        /// <summary>
        /// Constructor supplying a URI to be parsed.
        /// </summary>
        /// <param name="uri"> A string containing the URI to be parsed </param>
        public WmqDestinationURIParser(string uri)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(String)", uri);
            // Parsing happens in the URI setter, which throws InvalidDestinationException for a
            // blank value or an invalid name, so construction fails in that case.
            Initialise();
            URI = uri;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(String)");
        }

        /// <summary>
        /// The topic/queue to which this needs to be routed by the provider. 
        /// </summary>
        public virtual int Domain
        {
            get
            {
                return uriDomain;
            }
            set
            {
                // Any value other than 1 or 2 is stored as unknown, which makes the URI getter
                // emit a bare "://" prefix; for example, setting 5 reads back as
                // PROVIDER_DESTINATION_TYPE_UNKNOWN.
                if ((value == 2) || (value == 1))
                    uriDomain = value;
                else
                    uriDomain = PROVIDER_DESTINATION_TYPE_UNKNOWN;
                // Only the base text depends on the domain, so the properties cache stays valid.
                uriOutputTxtBaseCacheValid = false;
            }
        }
        /// <summary>
        /// The Destination Name
        /// </summary>
        public virtual string DestinationName
        {
            get
            {
                return uriName;
            }
            set
            {
                // Null is stored as an empty string, so the URI getter and the wildcard methods
                // always see a non-null name.
                if (value == null)
                    uriName = "";
                else
                    uriName = value;
                uriOutputTxtBaseCacheValid = false;
            }
        }
        /// <summary>
        /// The name of the queue or topic manager
        /// </summary>
        public virtual string QmName
        {
            get
            {
                return uriQMName;
            }
            set
            {
                if (value == null)
                    uriQMName = "";
                else
                    uriQMName = value;
                uriOutputTxtBaseCacheValid = false;
            }
        }

        /// <summary>
        /// A hashtable of all the URI properties.
        /// </summary>
        public virtual Hashtable Props
        {
            get
            {
                return uriProps;
            }
            set
            {
                // A null assignment is ignored and keeps the current table and its cache. Only
                // this setter marks the properties text stale, so entries added to the table
                // returned by the getter after URI was read do not show up in later URI text.
                if (value != null)
                {
                    uriProps = value;
                    uriOutputTxtPropsCacheValid = false;
                }
            }
        }

        /// <summary>
        /// The URI string as parsed, or as set.
        /// Supplies a new parsable URI string when required.
        /// </summary>
        public virtual string URI
        {
            get
            {
                // The result is the base text followed by the properties text, each taken from its
                // cache when valid or rebuilt and cached otherwise.
                StringBuilder textbuff = new StringBuilder();
                if (uriOutputTxtBaseCacheValid)
                {
                    textbuff.Append(uriOutputTxtBaseCache);
                }
                else
                {
                    if (uriDomain == 1)
                    {
                        textbuff.Append("queue://");
                        textbuff.Append(uriQMName);
                        textbuff.Append(SUBTOPIC_SEPARATOR_CHAR);
                    }
                    else if (uriDomain == 2)
                    {
                        textbuff.Append("topic://");
                    }
                    else
                        textbuff.Append("://");
                    textbuff.Append(uriName);

                    uriOutputTxtBaseCache = textbuff.ToString();

                    uriOutputTxtBaseCacheValid = true;
                }

                if (uriOutputTxtPropsCacheValid)
                {
                    textbuff.Append(uriOutputTxtPropsCache);
                }
                else
                {
                    // Parameters come out in Hashtable enumeration order, which need not match the
                    // order they were parsed in. The first is preceded by '?' and the rest by '&'.
                    bool first = true;
                    IEnumerator keys = uriProps.Keys.GetEnumerator();
                    StringBuilder pbuf = new StringBuilder();
                    while (keys.MoveNext())
                    {
                        string key = (string)keys.Current;
                        // HttpUtility.UrlEncode writes a space as '+', and the setter's UrlDecode
                        // turns '+' back into a space, so such keys and values round-trip.
                        string ckey = AddEscapes(key);

                        Object o = uriProps[key];
                        // A null value is written as an empty value, e.g. key "k" gives "k=".
                        string val = (o == null) ? "" : o.ToString();
                        if (!ckey.Equals("ibmxml"))
                        {
                            // Don't escape the ibmxml property because the path attribute conains 
                            // the @ character (in the filename) which is a URLEncoded character!
                            val = AddEscapes(val);
                        }

                        if (first)
                            pbuf.Append('?');
                        else
                            pbuf.Append('&');
                        pbuf.Append(ckey).Append('=').Append(val);
                        first = false;
                    }
                    // An empty table yields an empty string, so no '?' is appended.
                    string props = pbuf.ToString();
                    textbuff.Append(props);
                    uriOutputTxtPropsCache = props;
                    uriOutputTxtPropsCacheValid = true;
                }
                return textbuff.ToString();
            }
            set
            {
                string base_uri = "";
                string props_uri = "";
                // Initialise runs before validation, so the earlier name, QM name and properties
                // are lost even if this assignment then throws.
                Initialise();

                // If the new value 'looks' like a URI, parse it accordingly
                if ((value == null) || (value.Trim().Length == 0))
                    ThrowDestNameInvalid(value);

                // ThrowDestNameInvalid always throws, so value is non-null here. Surrounding
                // whitespace is trimmed before prefix matching, and the trimmed text is what the
                // caches later reproduce.
                string mgduri = value.Trim();
                string txtbuff = mgduri;
                if (txtbuff.StartsWith("queue://") && (uriDomain != 2))
                {
                    uriDomain = 1;
                    txtbuff = txtbuff.Substring("queue://".Length);
                    // Text up to the first '/' is the queue manager name. "QM1/Q.A" gives QM "QM1"
                    // and name "Q.A"; "/Q.A" leaves the QM name empty; "Q.A" with no slash gives
                    // an empty QM name and the whole text as the name.
                    int pos = txtbuff.IndexOf(("/"));
                    if (pos == 0)
                    {
                        txtbuff = txtbuff.Substring(1);
                    }
                    else if (pos > 0)
                    {
                        uriQMName = txtbuff.Substring(0, pos);
                        txtbuff = txtbuff.Substring(pos + 1);
                    }
                    else
                        uriQMName = string.Empty;
                }
                else if (txtbuff.StartsWith("topic://") && (uriDomain != 1))
                {
                    uriDomain = 2;
                    txtbuff = txtbuff.Substring("topic://".Length);
                    // (Leading '/' characters traditionally denote multiple levels etc, but also allowed as simple name start)
                    if (txtbuff.StartsWith("/"))
                    {
                        txtbuff = txtbuff.Substring(1);
                    }
                }

                // With the queue:// and topic:// strings removed, check for and remove any URI elements 
                // and add to the property hashtable.
                if (mgduri.StartsWith("topic://") || mgduri.StartsWith("queue://"))
                {
                    // Only a '?' after the first character of the remaining text starts
                    // parameters. With '?' at index 0 the whole text stays in the name and the
                    // base cache holds the whole input.
                    int ques = txtbuff.IndexOf('?');
                    if (ques > 0)
                    {
                        // There's some properties appended as query params to the URL - snaffle them off and process them.
                        string propsbuff = txtbuff.Substring(ques + 1);
                        props_uri = txtbuff.Substring(ques);
                        base_uri = mgduri.Substring(0, mgduri.Length - props_uri.Length);
                        txtbuff = txtbuff.Substring(0, ques);
                        string[] parmv = propsbuff.Split(new char[] { '&' });
                        for (int i = 0; i < parmv.Length; i++)
                        {
                            int equ;
                            // Segments with no '=' or with an empty key are skipped. Only the
                            // first '=' splits, so a value may be empty or contain further '='
                            // characters. A key repeated in the query makes Hashtable.Add throw
                            // ArgumentException.
                            if ((equ = parmv[i].IndexOf('=')) > 0)
                            {
                                string key = parmv[i].Substring(0, equ);
                                string val = parmv[i].Substring(equ + 1);
                                key = HttpUtility.UrlDecode(key, Encoding.UTF8);
                                val = HttpUtility.UrlDecode(val, Encoding.UTF8);
                                uriProps.Add(key, val);
                            }
                        }
                    }
                    else
                    {
                        base_uri = mgduri;
                        props_uri = "";
                    }
                }

                if ((txtbuff == null) ||
                     txtbuff.Equals("") ||
                     (txtbuff.IndexOf("://") != -1) ||
                     (txtbuff.IndexOf(" ") != -1))
                    ThrowDestNameInvalid(txtbuff);

                uriName = txtbuff;

                // The caches are primed only when a prefix was recognised. A plain name leaves
                // them invalid, so the getter rebuilds the text with a bare "://" prefix.
                if (uriDomain != PROVIDER_DESTINATION_TYPE_UNKNOWN)
                {
                    uriOutputTxtBaseCache = base_uri;
                    uriOutputTxtPropsCache = props_uri;
                    uriOutputTxtBaseCacheValid = true;
                    uriOutputTxtPropsCacheValid = true;
                }

            }
        }

        /// <summary>
        /// Gets all the URI properties into a supplied <code>XMSPropertyContext</code>.
        /// <para/>
        /// Useful for passing all the properties extracted from a URI to an
        /// underlying XMS client destination.
        /// </summary>
        /// <para/>
        /// <param name="xmsProps"> An XMSPropertyContext to load the URI props into </param>
        public virtual void GetPropsIntoPropertyContext(XmsPropertyContext xmsProps)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetPropsIntoPropertyContext(XMSPropertyContext)", xmsProps);
            // Each entry is copied as a string through SetStringProperty, with a null value passed
            // as null; this parser's own table is left unchanged.
            IEnumerator keys = uriProps.Keys.GetEnumerator();
            while (keys.MoveNext())
            {
                String key = (string)keys.Current;

                Object o = uriProps[key];
                String val = (o == null) ? null : o.ToString();
                xmsProps.SetStringProperty(key, val);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetPropsIntoPropertyContext(XMSPropertyContext)");
        }
        /// <summary>
        /// Looks for either of two characters anywhere in the destination name, regardless of '/'
        /// levels. brokerVersion 0 selects one pair of character codes, and any other value selects
        /// a second pair.
        /// </summary>
        public virtual bool ContainsAnyWildcard(int brokerVersion)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ContainsAnyWildcard(int)", brokerVersion);

            string str = null;
            str = DestinationName;

            if (str != null)
            {
                if (brokerVersion == 0)
                {
                    if ((str.IndexOf(Convert.ToChar(0x2A)) >= 0) || (str.IndexOf(Convert.ToChar(0x3f)) >= 0))
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "ContainsAnyWildcard(int)", true, 1);
                        return true;
                    }
                }
                else
                {
                    if ((str.IndexOf(Convert.ToChar(0x2B)) >= 0) || (str.IndexOf(Convert.ToChar(0x23)) >= 0))
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "ContainsAnyWildcard(int)", true, 2);
                        return true;
                    }
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ContainsAnyWildcard(int)", false, 3);
            return false;
        }

        /// <summary>
        /// Unlike ContainsAnyWildcard, '#' or '+' counts only when it fills a whole level, so "a/#"
        /// gives true but "a#b" gives false.
        /// </summary>
        public virtual bool ContainsWildcard()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ContainsWildcard()");

            bool ret = false;
            string str = null;
            str = DestinationName;
            ret = ((FindFirstMatchManyWildcard(str) >= 0) || (FindFirstMatchOneWildcard(str) >= 0));
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ContainsWildcard()", ret);
            return ret;
        }

        /// <summary>
        /// Returns the index of a '#' that forms a complete level, or -1 if there is none. It
        /// checks in turn the whole name, a leading "#/", an inner "/#/" and a trailing "/#". "#"
        /// and "#/a" give 0, "a/#/b" gives 2 (the "/#/" match at 1, plus 1), "a/#" gives 2 and "a#"
        /// gives -1.
        /// </summary>
        private int FindFirstMatchManyWildcard(String topic)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "FindFirstMatchManyWildcard(String)", topic);

            int wildIndex = -1;
            int len = topic.Length;

            if ((topic == null) || (len == 0))
            {
                int ret = -1;
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", ret, 1);
                return ret;
            }

            // A one-character name is handled on its own because the later checks read two
            // characters.
            if (len == 1)
            {
                if (topic[0] == SUBTOPIC_MATCHMANY_CHAR)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", 0, 2);
                    return 0;
                }
                else
                {
                    int ret = -1;
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", ret, 3);
                    return ret;
                }
            }

            if ((topic[0] == SUBTOPIC_MATCHMANY_CHAR) &&
                 (topic[1] == SUBTOPIC_SEPARATOR_CHAR))
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", 0, 4);
                return 0;
            }

            wildIndex = topic.IndexOf("/#/");
            if (wildIndex != -1)
            {
                int ret = wildIndex + 1;
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", ret, 5);
                return ret;
            }

            if ((topic[len - 2] == SUBTOPIC_SEPARATOR_CHAR) &&
                 (topic[len - 1] == SUBTOPIC_MATCHMANY_CHAR))
            {
                int ret = len - 1;
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", ret, 6);
                return ret;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", wildIndex, 7);
            return wildIndex;
        }

        /// <summary>
        /// Same scan as FindFirstMatchManyWildcard, for the single-level '+' wildcard; e.g. "a/+/b"
        /// gives 2, "+" gives 0 and "a+b" gives -1.
        /// </summary>
        private int FindFirstMatchOneWildcard(String topic)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "FindFirstMatchOneWildcard(String)", topic);

            int wildIndex = -1;
            int len = topic.Length;

            if ((topic == null) || (len == 0))
            {
                int ret = -1;
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", ret, 1);
                return ret;
            }

            if (len == 1)
            {
                if (topic[0] == SUBTOPIC_MATCHONE_CHAR)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", 0, 2);
                    return 0;
                }
                else
                {
                    int ret = -1;
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", ret, 3);
                    return ret;
                }
            }

            if ((topic[0] == SUBTOPIC_MATCHONE_CHAR) &&
                 (topic[1] == SUBTOPIC_SEPARATOR_CHAR))
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", 0, 4);
                return 0;
            }

            wildIndex = topic.IndexOf("/+/");
            if (wildIndex != -1)
            {
                int ret = wildIndex + 1;
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", ret, 5);
                return ret;
            }

            if ((topic[len - 2] == SUBTOPIC_SEPARATOR_CHAR) &&
                 (topic[len - 1] == SUBTOPIC_MATCHONE_CHAR))
            {
                int ret = len - 1;
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", ret, 6);
                return ret;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", wildIndex, 7);
            return wildIndex;
        }

        // Utility methods

        private void Initialise()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Initialise()");

            // Returns every field to its starting value; both constructors and each URI assignment
            // run this first.
            uriOutputTxtBaseCacheValid = false;
            uriOutputTxtPropsCacheValid = false;
            uriOutputTxtBaseCache = "";		// Cached text for base portion of URI
            uriOutputTxtPropsCache = "";		// Cached text for properties part of URI

            uriDomain = PROVIDER_DESTINATION_TYPE_UNKNOWN;		// Destination type, from SC_DOMAIN
            uriName = "";		// Destination name
            uriQMName = "";		// Queue Manager Name, if present
            // Clear empties the existing table instead of replacing it, so any caller holding that
            // table sees it emptied.
            uriProps.Clear();		// Properties in the URI, if any.

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Initialise()");
        }

        /// <summary>
        /// If either caught exception occurs, the text is returned unescaped, so the URI getter
        /// still produces output.
        /// </summary>
        private string AddEscapes(string txt)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "addEscapes(String)", txt);
            string ret = txt;
            try
            {
                ret = HttpUtility.UrlEncode(ret);
            }
            catch (MethodAccessException mae)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, mae);

            }
            catch (IOException we)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, we);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "AddEscapes(String)", "UTF-8 encoder not supported - URI escape sequences not processed");
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "AddEscapes(String)", ret);
            return ret;
        }

        /// <summary>
        /// Always throws the exception that XMSErrUtils builds for InvalidDestinationException with
        /// the rejected value as insert and never returns. The URI setter relies on this before it
        /// dereferences its argument.
        /// </summary>
        private void ThrowDestNameInvalid(string destName)
        {
            Exception ex = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] { destName }, (Exception)null, (object)null, tc, (string)null);
            if (tc.DebugEnabled) Tr.Exception(tc, ex);
            throw ex;
        }
    }
}
