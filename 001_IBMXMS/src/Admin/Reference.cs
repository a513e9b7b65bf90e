/*
 * Describes an administered object as a class name plus a property table, and turns that
 * description into a live object. The table can come from three sources: '#'-delimited reference
 * strings, a ready-made Hashtable, or a flat JNDI-style table read by Lookup. Dereference calls a
 * static GetObject(Reference) on each registered provider factory type in a fixed order and merges
 * what they return. The factory list is static and shared, filled once by RegisterFactories, which
 * each public entry path calls before Dereference can run. The static helpers convert old-style
 * queue, topic and connection-factory maps into short-key tables, used when the instance type is
 * CosnamingContext.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using IBM.XMS.Client.Impl;
using IBM.XMS.Impl;
using WmqFactoryFactoryImpl = IBM.XMS.Client.Impl.WmqFactoryFactoryImpl;
using IBM.XMS.Util;

namespace IBM.XMS.Admin
{
    public class Reference
    {
        private static TraceComponent tc = Tr.Register(
                                          typeof(Reference),
                                          "XmsAdmin",
                                          "amqmxmsstd.NLS.XMSAOMessages");

        /// <summary>
        /// Records where the reference came from; only CosnamingContext changes what Dereference
        /// does.
        /// </summary>
        internal enum AdminInstanceType
        {
            FileContext = 1,
            LdapContext = 2,
            CosnamingContext = 3
        }

        private String className = null;
        /// <summary>
        /// Until the setter is used this holds 0, which matches no named member, so Dereference
        /// skips the conversion step.
        /// </summary>
        private AdminInstanceType instanceType;
        /// <summary>
        /// Property table handed to the factories; the Hashtable constructor and Dereference's
        /// conversion may replace it wholesale.
        /// </summary>
        private Hashtable properties = new Hashtable();

        /// <summary>
        /// Shared by all instances and null until the first RegisterFactories call fills it.
        /// </summary>
        private static Type[] registeredFactories = null;

        /// <summary>
        /// Used only by Lookup, which fills the properties itself and calls RegisterFactories
        /// before returning.
        /// </summary>
        private Reference(String className)
        {
            this.className = className;
        }

        internal Reference(String className, ArrayList javaRefProps)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Reference");

            this.className = className;

            foreach (String property in javaRefProps)
            {
                // The limit of 4 keeps any '#' inside the value: "a#b#QMGR#QM1#x" splits into "a",
                // "b", "QMGR", "QM1#x". Part 2 becomes the key and part 3 the value; strings with
                // fewer than four parts are skipped. Hashtable.Add throws ArgumentException if a
                // key repeats.
                String[] splitProp = property.Split(new Char[] { '#' }, 4);
                if (splitProp.Length != 4)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Ignoring property", new object[] { property });

                    continue;
                }
                properties.Add(splitProp[2], splitProp[3]);
            }

            RegisterFactories();

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, ("className: " + className));
                foreach (DictionaryEntry entry in properties)
                {
                    Tr.Debug(tc, ("Prop: " + entry.Key + " = " + entry.Value));
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Reference");
        }

        internal Reference(String className, Hashtable properties)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Reference");

            this.className = className;
            // Keeps the caller's Hashtable itself rather than a copy, so later changes on either
            // side are shared.
            this.properties = properties;

            RegisterFactories();

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, ("className: " + className));

                foreach (DictionaryEntry entry in properties)
                {
                    Tr.Debug(tc, ("Prop: " + entry.Key + " = " + entry.Value));
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Reference");
        }

        private static void RegisterFactories()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RegisterFactories");

            // Builds the list only on the first call; later calls leave it unchanged.
            if (registeredFactories == null)
            {
                Type wmqFactory = typeof(WmqFactoryFactoryImpl);
                Type wpmFactory = typeof(WpmFactoryFactoryImpl);
                Type wmqiFactory = typeof(WmqiFactoryFactoryImpl);

                if (wmqFactory != null && wpmFactory != null && wmqiFactory != null)
                {
                    registeredFactories = new Type[3];
                    // Order matters: Dereference keeps the first non-null result as primary, so
                    // the WMQ factory, placed last, is consulted last.
                    registeredFactories[0] = wpmFactory;
                    registeredFactories[1] = wmqiFactory;
                    registeredFactories[2] = wmqFactory;
                }
                else
                {
                    registeredFactories = new Type[0];
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "RegisterFactories");
        }

        public static Reference Lookup(String name, Hashtable jndiProps)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Lookup");

            // Looks up the flat key "name/ClassName"; if it is absent, the method returns null and
            // builds no Reference.
            string className = (string)jndiProps[name + "/ClassName"];
            if (className == null)
                return null;

            Reference result = new Reference(className);

            // Add properties.

            string refAddrPrefix = name + "/RefAddr/";

            // Matches keys of the form "name/RefAddr/N/Type". For name "cf" and key
            // "cf/RefAddr/3/Type", parts is ["3","Type"], so counter is 3. It then reads
            // "cf/RefAddr/3/Encoding" and "cf/RefAddr/3/Content". Convert.ToInt32 throws
            // FormatException if N is not numeric.
            foreach (string key in jndiProps.Keys)
            {
                if (key.StartsWith(refAddrPrefix))
                {
                    string[] parts = key.Substring(refAddrPrefix.Length).Split('/');

                    if (parts.Length == 2 && parts[1].Equals("Type"))
                    {
                        int counter = Convert.ToInt32(parts[0]);

                        string Encoding = (string)jndiProps[refAddrPrefix + counter.ToString() + "/Encoding"];
                        string contentText = (string)jndiProps[refAddrPrefix + counter.ToString() + "/Content"];
                        if (Encoding != null)
                        {
                            Encoding = Encoding.Trim();
                        }
                        if (contentText != null)
                        {
                            contentText = contentText.Trim();
                        }
                        // A missing Encoding is accepted. Any value other than "String" throws
                        // NotSupportedException ENCODING_NOT_SUPPORTED_XMSAO0160.
                        if (Encoding != null && Encoding != "String")
                        {
                            throw ExceptionHelper.Create(typeof(System.NotSupportedException), 
                                                         "ENCODING_NOT_SUPPORTED_XMSAO0160", 
                                                         new object[] { Encoding, name }, 
                                                         tc.NLSHelper, null, null, "XMS_ADMIN_1");
                        }

                        string content = (string)jndiProps[key];
                        if (content != null)
                        {
                            content = content.Trim();
                            // The trimmed Type value becomes the property key and the trimmed
                            // Content the value; the indexer lets a repeated Type overwrite rather
                            // than throw.
                            result.properties[content] = contentText;
                        }

                    }
                }
            }

            // Fills the shared factory list so that Dereference on the returned reference has
            // factories to try.
            RegisterFactories();

            if (tc.EntryEnabled) Tr.Exit(tc, "Lookup");

            return result;
        }

        /// <summary>
        /// Tries each registered factory type in order and keeps the first non-null result. When a
        /// second provider also returns a value, the loop ends. If either value is an
        /// ISyncDestination, it wraps the other as its SynchronisedDestination and becomes the
        /// result; otherwise the first value is kept. So at most two providers contribute, and null
        /// is returned if none does.
        /// </summary>
        public object Dereference()
        {
            object result = null;

            if (tc.EntryEnabled) Tr.Entry(tc, "Dereference");

            try
            {

                foreach (Type factoryClass in registeredFactories)
                {
                    // Looks for GetObject taking exactly one Reference; a factory type without it
                    // throws NotSupportedException BAD_CLASS_REFERENCE_XMSAO0161.
                    MethodInfo getObject = factoryClass.GetMethod("GetObject", new Type[] { typeof(Reference) });

                    if (getObject == null)
                    {
                        throw ExceptionHelper.Create(typeof(System.NotSupportedException), 
                                                    "BAD_CLASS_REFERENCE_XMSAO0161", 
                                                    new object[] { className }, tc.NLSHelper, 
                                                    this, null, "XMS_ADMIN_10");
                    }

                    // Applies only to the WMQ factory for CosnamingContext references. The
                    // converted table replaces this instance's properties for good, so later reads
                    // of Properties see the short keys.
                    if (instanceType == AdminInstanceType.CosnamingContext && factoryClass.Name.Equals("WmqFactoryFactoryImpl"))
                    {
                        // Check for old format CF.
                        properties = GetWMQAdminObject(properties);
                    }

                    // Note - assumes that GetObject won't mind being called with null this and single parm.
                    object resultTmp = getObject.Invoke(null, new object[] { this });

                    if (resultTmp != null)
                    {
                        if (result == null)
                        {
                            result = resultTmp;
                        }
                        else
                        {
                            // Multiple providers have supplied a value.  If possible, link them together into one value.
                            if (result is ISyncDestination)
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "Multiple classes returned, wrapping second in first");
                                ((ISyncDestination)result).SynchronisedDestination = (IDestination)resultTmp;
                                break;
                            }
                            else if (resultTmp is ISyncDestination)
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "Multiple classes returned, wrapping first in second");
                                ((ISyncDestination)resultTmp).SynchronisedDestination = (IDestination)result;
                                result = resultTmp;
                                break;
                            }
                            else
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "Multiple classes returned, using first");
                                break;
                            }
                        }
                    }
                }
            } 
            finally
            {
                // In finally, so the exit trace is written even when a factory or the lookup
                // throws.
                if (tc.EntryEnabled) Tr.Exit(tc, "Dereference");
            }

            return result;
        }

        public String ClassName
        {
            get { return className; }
        }

        public Hashtable Properties
        {
            get { return properties; }
        }

        internal AdminInstanceType InstanceType
        {
            get { return instanceType; }
            set { instanceType = value; }
        }


        // Converts old JMSQueue or JMSTopic java object back to XMS CF.
        public static Hashtable GetWMQAdminObject(IDictionary decodedMap)
        {
            // Scans the entries and stops at the first match. A "managedconnectionfactory" key
            // (any case) has its value parsed. A "queuename" or "topicname" key causes the whole
            // map to be converted. If nothing matches, the result is an empty table. Keys and
            // values are cast to string. An exception from one entry is logged at debug level, and
            // the scan moves on to the next entry.
            if (tc.EntryEnabled) Tr.Entry(tc, "GetWMQAdminObject");

            Hashtable admobj = new Hashtable();
            IDictionaryEnumerator it = decodedMap.GetEnumerator();
            while (it.MoveNext())
            {
                string key = (string)it.Key;
                string val = (string)it.Value;
                try
                {
                    if (key != null && key.ToLower().Equals("managedconnectionfactory"))
                    {
                        admobj = ParseDecodedConnectionFactory(val);
                        break;
                    }

                    if ((key != null) && key.ToLower().Equals("queuename") || key.ToLower().Equals("topicname"))
                    {
                        admobj = ParseDecodedDestination(decodedMap);
                        break;
                    }
                } 
                catch (Exception e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetWMQAdminObject: Error decoding string to object: " + e.ToString());
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetWMQAdminObject");
            return admobj;
        }

        /// <summary>
        /// Does anything only if the text contains "properties". It takes the text between the
        /// first '{' and the first '}', splits it on ", ", then splits each piece on "=". For
        /// example, "properties={host=h1, port=1414}" yields host→"h1" and port→"1414", both
        /// trimmed. Without "properties" the result is empty.
        /// </summary>
        public static Hashtable ParseDecodedConnectionFactory(string encodedVal)
        {
            Hashtable props = new Hashtable();
            string[] pieces = null;

            if (encodedVal.Contains("properties"))
            {
                int open = encodedVal.IndexOf('{');
                int close = encodedVal.IndexOf('}');
                string parsable = encodedVal.Substring(open + 1, close - open - 1);
                Regex subReg1 = new Regex(", ");
                
                pieces = subReg1.Split(parsable);

                if (pieces != null)
                {
                    for (int i = 0; i != pieces.Length; i++)
                    {
                        Regex subReg2 = new Regex("=");
                        
                        string[] entryval = subReg2.Split(pieces[i]);
                        if (entryval[0] != null)
                        {
                            if (entryval[1] == null)
                            {
                                entryval[1] = "";
                            }
                            // Only the first two "=" parts are used, so "a=b=c" stores "b" under
                            // "a". Hashtable.Add throws ArgumentException on a repeated key.
                            props.Add(entryval[0].Trim(), entryval[1].Trim());
                        }
                    }
                }
            }

            return props;
        }

        /// <summary>
        /// Renames known long property names to short keys: "expiry" becomes "EXP", and
        /// "baseQueueName" and "baseTopicName" both become "QU". Names not listed are dropped.
        /// </summary>
        public static Hashtable ParseDecodedDestination(IDictionary decodedMap)
        {
            Hashtable props = new Hashtable();

            IDictionaryEnumerator it = decodedMap.GetEnumerator();
            while (it.MoveNext())
            {
                string key = (string)it.Key;
                string val = (string)it.Value;
                switch (key)
                {
                    case "targetClient":
                        props.Add("TCM", val);
                        break;
                    case "failIfQuiesce":
                        props.Add("FIQ", val);
                        break;
                    case "CCSID":
                        props.Add("CCSID", val);
                        break;
                    case "encoding":
                        props.Add("ENC", val);
                        break;
                    case "expiry":
                        props.Add("EXP", val);
                        break;
                    case "priority":
                        props.Add("PRI", val);
                        break;
                    case "persistence":
                        props.Add("PER", val);
                        break;
                    case "baseQueueName":
                    case "baseTopicName":
                        // If a map holds both base names, the second Add throws ArgumentException,
                        // since both target "QU".
                        props.Add("QU", val);
                        break;
                    case "baseQueueManagerName":
                        props.Add("BQM", val);
                        break;
                    case "brokerDurSubQueue":
                        props.Add("BDSUB", val);
                        break;
                    case "brokerPubQueue":
                        props.Add("BPUB", val);
                        break;
                    case "brokerVersion":
                        props.Add("BVER", val);
                        break;
                    case "brokerPubQueueManager":
                        props.Add("BPQM", val);
                        break;
                    default:
                        break;
                }
            }
            return props;
        }
    }
}
