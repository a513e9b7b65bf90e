/*
 * Converts property tables to and from a string-only form in which each key carries a type tag, so
 * typed values can be stored as text and restored. Encoding looks up the value's exact runtime
 * type in a static table, filled once in the static constructor. It writes the key as TAG_name and
 * the value as its ToString text. Decoding splits the key at the first underscore and converts the
 * text back with the matching Convert method. Both directions drop entries they cannot handle
 * instead of failing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using IBM.XMS.Util;

namespace IBM.XMS.Admin
{
    internal sealed class JcaReferenceUtils
    {
        // Trace.
        private static readonly TraceComponent tc;

        /// <summary>
        /// Tag for a null value. It has no entry in prefixTable_ because null has no runtime type,
        /// so both methods handle it directly.
        /// </summary>
        public const string PREFIX_NULL = "NULL";
        public const string PREFIX_BOOLEAN = "BOOL";
        public const string PREFIX_INT = "INT";
        public const string PREFIX_BYTE = "BYTE";
        public const string PREFIX_SHORT = "SHORT";
        public const string PREFIX_STRING = "STRING";
        public const string PREFIX_SINGLE = "FLOAT";
        public const string PREFIX_DOUBLE = "DOUBLE";
        public const string PREFIX_LONG = "LONG";
        /// <summary>
        /// Separator between tag and property name. Decoding splits at its first occurrence, so
        /// property names may themselves contain underscores.
        /// </summary>
        public const string PREFIX_SEPARATOR = "_";
        public const string PATH_ELEMENT_SEPARATOR = "<#>";

        /// <summary>
        /// Maps a runtime Type to its tag. Lookups use the exact type, so values of types not
        /// listed here, enums included, have no tag.
        /// </summary>
        private static System.Collections.IDictionary prefixTable_;


        static JcaReferenceUtils()
        {
            // The trace component is registered first because the trace calls just below read it.
            tc = Tr.Register(typeof(JcaReferenceUtils), "XmsAdmin", "amqmxmsstd.NLS.XMSAOMessages");
            
            
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "static ctor()");
            }

            // Init table with primitives used within the code
            prefixTable_ = new System.Collections.Hashtable();
            prefixTable_[typeof(bool)] = PREFIX_BOOLEAN;
            prefixTable_[typeof(Int32)] = PREFIX_INT;
            prefixTable_[typeof(byte)] = PREFIX_BYTE;
            prefixTable_[typeof(short)] = PREFIX_SHORT;
            prefixTable_[typeof(string)] = PREFIX_STRING;
            prefixTable_[typeof(float)] = PREFIX_SINGLE;
            prefixTable_[typeof(double)] = PREFIX_DOUBLE;
            prefixTable_[typeof(long)] = PREFIX_LONG;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "static ctor()");
            }
        }

        public static System.Collections.Hashtable GetStringEncodedMap(System.Collections.IDictionary raw)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetStringEncodedMap");

            Hashtable map = new Hashtable();

            System.Collections.IDictionaryEnumerator enumerator = raw.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string key = (string)enumerator.Key;
                // Entries with a null key are skipped. A key that is not a string makes the cast
                // above throw InvalidCastException.
                if (key != null)
                {
                    object value = enumerator.Value;

                    string prefix = null;
                    string encodedValue = null;

                    // A null value is written as NULL_name with a null value, so "timeout" -> null
                    // becomes "NULL_timeout" = null.
                    if (value == null)
                    {
                        prefix = PREFIX_NULL;
                        encodedValue = null;
                    }
                    else
                    {
                        prefix = (string)prefixTable_[value.GetType()];

                        // A value whose type has no tag is logged and left out of the result
                        // rather than causing an error.
                        if (prefix == null)
                        {
                            if (tc.DebugEnabled && null != value)
                            {
                                Tr.Debug(tc, "GetStringEncodedMap: Unsupported type for property: " + value.GetType().Name);
                            }
                            continue;
                        }

                        // The text comes from ToString, which for float and double uses the
                        // current culture. For example, the int 1414 under key "port" becomes
                        // "INT_port" = "1414".
                        encodedValue = value.ToString();
                    }

                    string encodedKey = prefix + PREFIX_SEPARATOR + key;
                    map[encodedKey] = encodedValue;
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetStringEncodedMap: encoded: " + encodedKey + " = '" + encodedValue + "'");
                    }
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetStringEncodedMap");

            return map;
        }

        public static System.Collections.Hashtable GetStringDecodedMap(System.Collections.IDictionary encodedMap)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetStringDecodedMap");

            Hashtable map = new Hashtable();

            System.Collections.IDictionaryEnumerator enumerator = encodedMap.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string property = null;
                object value = null;

                string encodedKey = (string)enumerator.Key;
                string encodedValue = (string)enumerator.Value; // object to string.

                string prefix = null;

                // Keys with no underscore are ignored entirely. For "STRING_XMSC_IC_URL", the
                // split gives tag "STRING" and property "XMSC_IC_URL".
                int pos = encodedKey.IndexOf(PREFIX_SEPARATOR);
                if (pos != -1)
                {
                    prefix = encodedKey.Substring(0, pos);
                    property = encodedKey.Substring(pos + PREFIX_SEPARATOR.Length);

                    try
                    {
                        // The numeric and boolean branches use the string overloads of Convert.
                        // These return 0 or false for a null text, and they parse with the current
                        // culture, so decoding needs a culture matching the encoder's.
                        if (prefix == PREFIX_NULL) value = null;
                        else if (prefix == PREFIX_STRING)
                        {
                            value = encodedValue;
                            if (value == null)
                            {
                                // A STRING entry whose text is null is restored as an empty
                                // string.
                                value = "";
                            }
                        }
                        else if (prefix == PREFIX_BOOLEAN) value = Convert.ToBoolean(encodedValue);
                        else if (prefix == PREFIX_INT) value = Convert.ToInt32(encodedValue);
                        else if (prefix == PREFIX_BYTE) value = Convert.ToByte(encodedValue);
                        else if (prefix == PREFIX_SHORT) value = Convert.ToInt16(encodedValue);
                        else if (prefix == PREFIX_SINGLE) value = Convert.ToSingle(encodedValue);
                        else if (prefix == PREFIX_DOUBLE) value = Convert.ToDouble(encodedValue);
                        else if (prefix == PREFIX_LONG) value = Convert.ToInt64(encodedValue);
                        else
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "GetDecodedMap(): Ignoring unknown prefix: " + prefix);
                            }

                            // An unknown tag drops that entry.
                            continue;
                        }

                        // Different tags naming the same property overwrite each other. For
                        // example, both "INT_x" and "STRING_x" map to "x", and whichever is
                        // enumerated last wins.
                        map[property] = value;

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "GetStringDecodedMap: Retrieved: " + property + " = " + (value != null ? value.ToString() : null));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Text the converter rejects, such as "abc" under INT or "300" under BYTE,
                        // throws inside the try. Only that entry is dropped, and decoding carries
                        // on with the rest.
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "GetStringDecodedMap: Error decoding string to object: " + ex.ToString());
                        }
                    }
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetStringDecodedMap");

            return map;
        }
    }
}
