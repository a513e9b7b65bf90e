/*
 * Translates property tables between XMS property names and the short native names of the WMQ
 * client, in both directions, for two fixed vocabularies: administered objects and destination
 * URIs. The static constructor fills two shared PropertyMapping tables once. Each row pairs an XMS
 * name with a native name, an optional ValueMapping for the value, and a declared type on each
 * side. The static entry points pick a table through GetMapping and push each DictionaryEntry
 * through it, and keys or values without a matching row pass through unchanged. Whole-table
 * translation from XMS to native ends by moving the QU and TOP keys back to XMSC_DESTINATION_NAME
 * and DEST_DISCRIM.
 */
using System;
using System.Collections;
using System.Diagnostics;

using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{    
    /// <summary>
    /// Derives from XmsPropertyContextImpl, but every translation entry point here is static and
    /// reads only the two shared tables, not instance state.
    /// </summary>
    internal class PropertyMapper : XmsPropertyContextImpl
    {
        /// <summary>
        /// Selects which of the two static mapping tables GetMapping returns.
        /// </summary>
        public enum ObjectType
        {
            AdminObject,
            DestinationURI
        };

        /// <summary>
        /// One translation table held as five parallel lists. Position i in every list describes
        /// the same row, so the lists must only grow together; AddMap keeps this by adding to all
        /// five or to none. Lookups use IndexOf, which scans linearly and returns the earliest
        /// match, so when a name is registered twice the first row decides every lookup.
        /// </summary>
        internal class PropertyMapping
        {
            /// <summary>
            /// ArrayList lookups compare with Equals, so string names match by value,
            /// case-sensitively, and a key of another type matches no row.
            /// </summary>
            ArrayList xmsNames = new ArrayList();
            ArrayList nativeNames = new ArrayList();
            /// <summary>
            /// Holds null at rows whose values are copied unchanged in both directions.
            /// </summary>
            ArrayList valueMaps = new ArrayList();
            ArrayList xmsTypes = new ArrayList();
            ArrayList nativeTypes = new ArrayList();

            /// <summary>
            /// Returns false and adds nothing when either name or either type is null; only
            /// valueMap may be null. Repeated names are accepted and stored, but the later row is
            /// shadowed by the earlier one in every lookup.
            /// </summary>
            internal bool AddMap(string xmsName, string nativeName, ValueMapping valueMap, Type xmsType, Type nativeType)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "AddMap");

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "AddMap(): xmsName = " + xmsName);
                    Tr.Debug(tc, "AddMap(): nativeName = " + nativeName);
                    Tr.Debug(tc, "AddMap(): valueMap = " + (valueMap == null ? "null" : "provided"));
                    Tr.Debug(tc, "AddMap(): xmsType = " + xmsType);
                    Tr.Debug(tc, "AddMap(): nativeType = " + nativeType);
                }

                bool result = false;
                if (xmsName != null && nativeName != null && xmsType != null && nativeType != null)
                {
                    xmsNames.Add(xmsName);
                    nativeNames.Add(nativeName);
                    valueMaps.Add(valueMap);
                    xmsTypes.Add(xmsType);
                    nativeTypes.Add(nativeType);
                    result = true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "AddMap");
                return result;
            }


            /// <summary>
            /// Finds the row by native name and swaps in its XMS name; a key with no row comes back
            /// as is. The value is translated only when it is non-null and the row has a
            /// ValueMapping, and a value missing from that mapping is kept rather than replaced by
            /// null. Example with the admin table: ("PER", "2") becomes ("deliveryMode", 2), the
            /// boxed int stored in the value map replacing the string.
            /// </summary>
            internal DictionaryEntry NativeToXms(DictionaryEntry nativeEntry)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "NativeToXms");

                object newKey = nativeEntry.Key;
                object newValue = nativeEntry.Value;

                int listIndex = nativeNames.IndexOf(nativeEntry.Key);
                if (listIndex != -1)
                {
                    newKey = xmsNames[listIndex];
                    // The null test is needed because ValueMapping calls ToString on the value it
                    // is given.
                    if (newValue != null && valueMaps != null && valueMaps[listIndex] != null)
                    {
                        object newValue2 = ((ValueMapping)valueMaps[listIndex]).NativeToXms(nativeEntry.Value);
                        // A null result means the value's string form has no entry in this row's
                        // value map.
                        if (newValue2 != null)
                        {
                            newValue = newValue2;
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Value was not found in value mapping: " + nativeEntry.Value?.ToString());
                        }
                    }
                }

                DictionaryEntry newEntry = new DictionaryEntry(newKey, newValue);
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Native Entry: " + nativeEntry.Key?.ToString() +
                 " = " + nativeEntry.Value?.ToString());
                    Tr.Debug(tc, "Xms Entry: " + newEntry.Key?.ToString() +
                 " = " + newEntry.Value?.ToString());
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "NativeToXms");
                return newEntry;
            }


            /// <summary>
            /// Mirror of NativeToXms: matches on the XMS name and maps the value through the row's
            /// XMS-to-native side, keeping values the map does not list. Because the first row
            /// wins, XMSC_DESTINATION_NAME in the admin table always translates to QU, not TOP.
            /// </summary>
            internal DictionaryEntry XmsToNative(DictionaryEntry xmsEntry)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "XmsToNative");

                object newKey = xmsEntry.Key;
                object newValue = xmsEntry.Value;

                int listIndex = xmsNames.IndexOf(xmsEntry.Key);
                if (listIndex != -1)
                {
                    newKey = nativeNames[listIndex];
                    if (newValue != null && valueMaps != null && valueMaps[listIndex] != null)
                    {
                        object newValue2 = ((ValueMapping)valueMaps[listIndex]).XmsToNative(xmsEntry.Value);
                        if (newValue2 != null)
                        {
                            newValue = newValue2;
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Value was not found in value mapping: " + xmsEntry.Value?.ToString());
                        }
                    }
                }

                DictionaryEntry newEntry = new DictionaryEntry(newKey, newValue);
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Xms Entry: " + xmsEntry.Key?.ToString() +
                 " = " + xmsEntry.Value?.ToString());
                    Tr.Debug(tc, "Native Entry: " + newEntry.Key?.ToString() +
                 " = " + newEntry.Value?.ToString());
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsToNative");
                return newEntry;
            }

            /// <summary>
            /// Returns null for a native name with no row, so the caller must test membership first
            /// or handle null. For a name registered twice the first row's type is returned; in the
            /// admin table CCS gives string although a later row declares int.
            /// </summary>
            internal Type GetNativeType(string nativePropName)
            {
                int listIndex = nativeNames.IndexOf(nativePropName);
                if (listIndex == -1)
                    return null;
                else
                    return (Type)nativeTypes[listIndex];
            }

            /// <summary>
            /// Same first-match rule as GetNativeType, keyed on the XMS name; null when the name
            /// has no row.
            /// </summary>
            internal Type GetXmsType(string xmsPropName)
            {
                int listIndex = xmsNames.IndexOf(xmsPropName);
                if (listIndex == -1)
                    return null;
                else
                    return (Type)xmsTypes[listIndex];
            }

            /// <summary>
            /// Exact, case-sensitive match against the registered XMS names.
            /// </summary>
            internal bool IsXmsProperty(string name)
            {
                return xmsNames.Contains(name);
            }

            /// <summary>
            /// Exact, case-sensitive match against the registered native names; NativeToXms uses it
            /// to decide which entries to drop.
            /// </summary>
            internal bool IsNativeProperty(string name)
            {
                return nativeNames.Contains(name);
            }
        }

        /// <summary>
        /// Two-way lookup of single values, keyed by each value's string form so that a boxed int 1
        /// and the string "1" find the same entry. The result is the object registered for the
        /// other side, not a string.
        /// </summary>
        internal class ValueMapping
        {
            Hashtable xmsValueNames = new Hashtable();
            Hashtable nativeValueNames = new Hashtable();

            /// <summary>
            /// Hashtable.Add throws ArgumentException when a value with the same string form is
            /// already registered on that side, so each XMS value and each native value must be
            /// unique within one mapping. Returns false without adding when either value is null.
            /// </summary>
            internal bool AddMap(object XmsValue, object NativeValue)
            {
                bool result = false;
                if (XmsValue != null && NativeValue != null)
                {
                    xmsValueNames.Add(XmsValue.ToString(), NativeValue);
                    nativeValueNames.Add(NativeValue.ToString(), XmsValue);
                    result = true;
                }
                return result;
            }


            /// <summary>
            /// Returns null when the string form is not registered; the argument must be non-null
            /// because ToString is called on it.
            /// </summary>
            internal object XmsToNative(object XmsValue)
            {
                return xmsValueNames[XmsValue.ToString()];
            }

            /// <summary>
            /// Returns null when the string form is not registered; the argument must be non-null.
            /// </summary>
            internal object NativeToXms(object NativeValue)
            {
                return nativeValueNames[NativeValue.ToString()];
            }
        }

        /// <summary>
        /// Static field initialisers run in textual order before the static constructor body, so tc
        /// is set before the table-building calls trace through it.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(PropertyMapper), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Shared by every caller and filled once by the static constructor; the rows are then only
        /// read.
        /// </summary>
        private static readonly PropertyMapping wmqXmsAdminObjectMapping = new PropertyMapping();
        private static readonly PropertyMapping wmqXmsDestinationURIMapping = new PropertyMapping();

        private Hashtable propertiesToMap;

        /// <summary>
        /// Runs once, before the first access to any static member, so both tables are complete
        /// before any translation reads them.
        /// </summary>
        static PropertyMapper()
        {
            MakeWmqToXmsMapForAdminObject();
            MakeWmqToXmsMapForDestinationURI();
        }


        private PropertyMapper(Hashtable propertiesToMap) : base()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "PropertyMapper");

            // Keeps a reference to the caller's table, not a copy.
            this.propertiesToMap = propertiesToMap;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "PropertyMapper");

        }

        /// <summary>
        /// Any value other than AdminObject selects the destination URI table. The finally block
        /// writes the exit trace after the return value has been chosen.
        /// </summary>
        private static PropertyMapping GetMapping(ObjectType obType)
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "GetMapping");
                return obType == ObjectType.AdminObject ? wmqXmsAdminObjectMapping : wmqXmsDestinationURIMapping;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetMapping");
            }
        }

        /// <summary>
        /// Translates every entry of an XMS table into a new Hashtable, leaving the input
        /// untouched. Hashtable.Add throws ArgumentException if two input keys translate to the
        /// same native key.
        /// </summary>
        internal static Hashtable XmsToNative(IDictionary xmsProps, ObjectType obType)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsToNative");

            Hashtable destinationProps = new Hashtable();
            PropertyMapping map = GetMapping(obType);

            IDictionaryEnumerator enumerator = xmsProps.GetEnumerator();
            while (enumerator.MoveNext())
            {
                DictionaryEntry currentEntry = enumerator.Entry;
                DictionaryEntry destEntry = map.XmsToNative(currentEntry);
                destinationProps.Add(destEntry.Key, destEntry.Value);
            }
            // After the row-by-row pass the QU and TOP entries move back under
            // XMSC_DESTINATION_NAME and DEST_DISCRIM. Reading a missing Hashtable key yields null
            // and Remove of a missing key does nothing, so both result keys are always present,
            // null when absent. Example, destination URI table: {XMSC_DESTINATION_NAME: "Q1",
            // priority: 4} becomes {QU: "Q1", priority: 4}, then {XMSC_DESTINATION_NAME: "Q1",
            // DEST_DISCRIM: null, priority: 4}. In the admin table DEST_DISCRIM has no row, so an
            // input DEST_DISCRIM passes through and is then replaced by the TOP value.
            destinationProps["XMSC_DESTINATION_NAME"] = destinationProps["QU"];
            destinationProps.Remove("QU");
            destinationProps["DEST_DISCRIM"] = destinationProps["TOP"];
            destinationProps.Remove("TOP");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsToNative");
            return destinationProps;
        }

        /// <summary>
        /// Builds a new Hashtable of XMS-named entries from native ones. With removeUnrecognised
        /// false every entry is translated and unknown keys pass through. With it true, entries
        /// whose key has no row are dropped, as are null values for rows whose native type is
        /// primitive (int, long, bool), while null strings are kept. Example, admin table with
        /// removal: {PRI: null, CID: null, XYZ: 1} gives {XMSC_CLIENT_ID: null}.
        /// </summary>
        internal static Hashtable NativeToXms(IDictionary nativeProps, ObjectType obType, Boolean removeUnrecognised)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "NativeToXms");

            Hashtable xmsProps = new Hashtable();
            PropertyMapping map = GetMapping(obType);

            IDictionaryEnumerator enumerator = nativeProps.GetEnumerator();
            while (enumerator.MoveNext())
            {
                Boolean addEntry = true;
                DictionaryEntry currentEntry = enumerator.Entry;
                if (removeUnrecognised)
                {
                    // Keys are cast to String, so a non-string key throws InvalidCastException
                    // here. The membership test runs first and short-circuits, so GetNativeType,
                    // which returns null for unknown names, is only dereferenced for a known key.
                    if (!map.IsNativeProperty(((String)currentEntry.Key)) ||
                        (((currentEntry.Value == null) && (map.GetNativeType(((String)currentEntry.Key)).IsPrimitive))))
                    {
                        addEntry = false;
                    }
                }
                if (addEntry)
                {
                    DictionaryEntry destEntry = map.NativeToXms(currentEntry);
                    // Add throws ArgumentException when two native keys translate to the same XMS
                    // key; in the admin table both QU and TOP translate to XMSC_DESTINATION_NAME.
                    xmsProps.Add(destEntry.Key, destEntry.Value);
                }
                else if (tc.DebugEnabled)
                    Tr.Debug(tc, "Prop removed (unrecognised or primitive type being set to null): " + ((String)currentEntry.Key));
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "NativeToXms");
            return xmsProps;
        }

        /// <summary>
        /// Single-entry form with no QU/TOP renaming, so with either table XMSC_DESTINATION_NAME
        /// comes back as QU, and an unknown name returns the same name and value.
        /// </summary>
        internal static DictionaryEntry XmsToNative(String xmsPropName, object xmsPropValue, ObjectType obType)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsToNative");

            PropertyMapping map = GetMapping(obType);

            DictionaryEntry currentEntry = new DictionaryEntry(xmsPropName, xmsPropValue);
            DictionaryEntry destEntry = map.XmsToNative(currentEntry);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsToNative");

            return destEntry;
        }

        /// <summary>
        /// Single-entry native-to-XMS translation with no filtering; an unknown name returns the
        /// same name and value.
        /// </summary>
        internal static DictionaryEntry NativeToXms(String nativePropName, object nativePropValue, ObjectType obType)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "NativeToXms");

            PropertyMapping map = GetMapping(obType);

            DictionaryEntry currentEntry = new DictionaryEntry(nativePropName, nativePropValue);
            DictionaryEntry destEntry = map.NativeToXms(currentEntry);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "NativeToXms");

            return destEntry;
        }

        /// <summary>
        /// Returns null when the name has no row in the chosen table; a name with several rows
        /// reports the first row's type.
        /// </summary>
        internal static Type GetNativeType(String nativePropName, ObjectType obType)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetNativeType");

            PropertyMapping map = GetMapping(obType);

            Type rc = map.GetNativeType(nativePropName);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetNativeType");

            return rc;
        }

        /// <summary>
        /// Fills the admin-object table, where row order matters because lookups take the first
        /// match. XMSC_DESTINATION_NAME is registered for QU and then TOP, so XMS-to-native picks
        /// QU while both QU and TOP translate back. CCSID, brokerVersion and failIfQuiesce appear
        /// first with string types and later with int types, so their reported type is string. Each
        /// ValueMapping here maps every listed value to itself, so its effect is to replace a value
        /// by the registered boxed int of the same string form and leave unlisted values unchanged.
        /// </summary>
        static void MakeWmqToXmsMapForAdminObject()
        {
            // Each property gets its own ValueMapping instance, referenced from its row.
            ValueMapping implMap = new ValueMapping();
            implMap.AddMap(0, 0);
            implMap.AddMap(1, 1);

            // Lists -2, -1, 1 and 2; any other value, such as 0, is not found and passes through
            // unchanged with a debug trace.
            ValueMapping deliveryMap = new ValueMapping();
            deliveryMap.AddMap(-2, -2);
            deliveryMap.AddMap(-1, -1);
            deliveryMap.AddMap(1, 1);
            deliveryMap.AddMap(2, 2);

            ValueMapping shareConvMap = new ValueMapping();
            shareConvMap.AddMap(1, 1);
            shareConvMap.AddMap(0, 0);

            ValueMapping cloneMap = new ValueMapping();
            cloneMap.AddMap(1, 1);
            cloneMap.AddMap(0, 0);

            // Clone support values 0 and 1 are normalised to boxed ints; other values are kept.
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLONE_SUPPORT",
                                            "CLS",
                                            cloneMap,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CONNECTION_MODE",
                                            "TRAN",
                                            implMap,
                                            typeof(int),
                                            typeof(int));

            // Rows without a ValueMapping copy their values unchanged in both directions.
            wmqXmsAdminObjectMapping.AddMap("XMSC_CLIENT_ID",
                                            "CID",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_QUEUE_MANAGER",
                                            "QMGR",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_HOST_NAME",
                                            "HOST",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_PORT",
                                            "PORT",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CHANNEL",
                                            "CHAN",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("CCSID",
                                            "CCS",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_RECEIVE_EXIT",
                                            "RCX",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_RECEIVE_EXIT_INIT",
                                            "RCXI",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SECURITY_EXIT",
                                            "SCX",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SECURITY_EXIT_INIT",
                                            "SCXI",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SEND_EXIT",
                                            "SDX",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SEND_EXIT_INIT",
                                            "SDXI",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SYNCPOINT_ALL_GETS",
                                            "SPAG",
                                            null,
                                            typeof(string),
                                            typeof(string));
            
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_USE_CONNECTION_POOLING",
                                            "UCP",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_POLLING_INTERVAL",
                                            "PINT",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_RESCAN_INTERVAL",
                                            "RINT",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_MSG_BATCH_SIZE",
                                            "MBS",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("failIfQuiesce",
                                            "FIQ",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_LOCAL_ADDRESS",
                                            "LA",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_CONTROLQ",
                                            "BCON",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_PUBQ",
                                            "BPUB",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_SUBQ",
                                            "BSUB",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_QMGR",
                                            "BQM",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("brokerVersion",
                                            "BVER",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_MESSAGE_SELECTION",
                                            "MSEL",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_PUB_ACK_INTERVAL",
                                            "PAI",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_STATUS_REFRESH_INTERVAL",
                                            "SRI",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SUBSCRIPTION_STORE",
                                            "SUBST",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLEANUP_LEVEL",
                                            "CL",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLEANUP_INTERVAL",
                                            "CLINT",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SPARSE_SUBSCRIPTIONS",
                                            "SSUBS",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_TEMPORARY_MODEL",
                                            "TM",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_TEMP_Q_PREFIX",
                                            "TQPFX",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_APPNAME",
                                            "APPNAME",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_CERT_STORES",
                                            "SCRL",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_CIPHER_SUITE",
                                            "SCPHS",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_FIPS_REQUIRED",
                                            "SFIPS",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_PEER_NAME",
                                            "SPEER",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_KEY_RESETCOUNT",
                                            "SRC",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_PROVIDER_VERSION",
                                            "PVER",
                                            null,
                                            typeof(string),
                                            typeof(string));

            // Declared int, so under NativeToXms filtering a null SCC value is dropped; the string
            // rows above keep null values.
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SEND_CHECK_COUNT",
                                            "SCC",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("XMSC_ASYNC_EXCEPTIONS",
                                            "AEX",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLIENT_RECONNECT_TIMEOUT",
                                            "CRT",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLIENT_RECONNECT_OPTIONS",
                                            "CROPT",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CONNECTION_NAME_LIST",
                                            "CRSHOSTS",
                                            null,
                                            typeof(string),
                                            typeof(string));

            // First row for XMSC_DESTINATION_NAME, so XMS-to-native translation of this name
            // yields QU.
            wmqXmsAdminObjectMapping.AddMap("XMSC_DESTINATION_NAME",
                                            "QU",
                                            null,
                                            typeof(string),
                                            typeof(string));

            // Second row for the same XMS name: reached only from the native side, where TOP
            // translates to XMSC_DESTINATION_NAME.
            wmqXmsAdminObjectMapping.AddMap("XMSC_DESTINATION_NAME",
                                            "TOP",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("priority",
                                            "PRI",
                                            null,
                                            typeof(int),
                                            typeof(int));

            // Declared long, which is primitive, so a null EXP value is dropped under filtering.
            wmqXmsAdminObjectMapping.AddMap("timeToLive",
                                            "EXP",
                                            null,
                                            typeof(long),
                                            typeof(long));

            wmqXmsAdminObjectMapping.AddMap("multicast",
                                            "MCAST",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("targetClient",
                                            "TC",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsAdminObjectMapping.AddMap("brokerDurSubQueue",
                                            "BDSUB",
                                            null,
                                            typeof(string),
                                            typeof(string));

            // Repeats brokerVersion/BVER with int types; the earlier string row is found first, so
            // GetNativeType("BVER") reports string.
            wmqXmsAdminObjectMapping.AddMap("brokerVersion",
                                            "BVER",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_PUBQ_QMGR",
                                            "BPQM",
                                            null,
                                            typeof(string),
                                            typeof(string));

            // Repeats CCSID/CCS with int types; the earlier string row is found first.
            wmqXmsAdminObjectMapping.AddMap("CCSID",
                                            "CCS",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("encoding",
                                            "ENC",
                                            null,
                                            typeof(string),
                                            typeof(string));

            // Repeats failIfQuiesce/FIQ with int types; the earlier string row is found first.
            wmqXmsAdminObjectMapping.AddMap("failIfQuiesce",
                                            "FIQ",
                                            null,
                                            typeof(int),
                                            typeof(int));

            // PER values go through deliveryMap: "1" becomes int 1 in either direction, while 3
            // stays 3.
            wmqXmsAdminObjectMapping.AddMap("deliveryMode",
                                            "PER",
                                            deliveryMap,
                                            typeof(int),
                                            typeof(int));

            // Share-conversation values 0 and 1 are normalised to boxed ints; other values are
            // kept.
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SHARE_CONV_ALLOWED",
                                            "SCALD",
                                            shareConvMap,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("readAheadAllowed",
                                            "RAALD",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("readAheadClosePolicy",
                                            "RACP",
                                            null,
                                            typeof(int),
                                            typeof(int));

            // bool is primitive, so a null PAALD value is dropped under filtering, as are MDR and
            // MDW below.
            wmqXmsAdminObjectMapping.AddMap("putAsyncAllowed",
                                            "PAALD",
                                            null,
                                            typeof(bool),
                                            typeof(bool));

            wmqXmsAdminObjectMapping.AddMap("mdReadEnabled",
                                            "MDR",
                                            null,
                                            typeof(bool),
                                            typeof(bool));

            wmqXmsAdminObjectMapping.AddMap("mdWriteEnabled",
                                            "MDW",
                                            null,
                                            typeof(bool),
                                            typeof(bool));

            wmqXmsAdminObjectMapping.AddMap("wildcardFormat",
                                            "WCFMT",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("mdMessageContext",
                                            "MDCTX",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsAdminObjectMapping.AddMap("messageBody",
                                            "MBODY",
                                            null,
                                            typeof(int),
                                            typeof(int));
        }

        /// <summary>
        /// Fills the destination URI table. Unlike the admin table it has a DEST_DISCRIM row for
        /// TOP, so the QU/TOP renaming in the whole-table XmsToNative restores both names. Each XMS
        /// name and each native name occurs once, so no row is shadowed; priority and multicast use
        /// the same name on both sides and keep their keys.
        /// </summary>
        static void MakeWmqToXmsMapForDestinationURI()
        {
            // Separate instance from the admin table's deliveryMap, listing the same four values.
            ValueMapping deliveryMap = new ValueMapping();
            deliveryMap.AddMap(-2, -2);
            deliveryMap.AddMap(-1, -1);
            deliveryMap.AddMap(1, 1);
            deliveryMap.AddMap(2, 2);

            wmqXmsDestinationURIMapping.AddMap("XMSC_DESTINATION_NAME",
                                            "QU",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsDestinationURIMapping.AddMap("DEST_DISCRIM",
                                            "TOP",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsDestinationURIMapping.AddMap("priority",
                                            "priority",
                                            null,
                                            typeof(int),
                                            typeof(int));

            // expiry translates to timeToLive and is declared long, so a null expiry is dropped
            // under filtering.
            wmqXmsDestinationURIMapping.AddMap("timeToLive",
                                            "expiry",
                                            null,
                                            typeof(long),
                                            typeof(long));

            wmqXmsDestinationURIMapping.AddMap("multicast",
                                            "multicast",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsDestinationURIMapping.AddMap("targetClient",
                                            "TC",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsDestinationURIMapping.AddMap("brokerDurSubQueue",
                                            "BDSUB",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsDestinationURIMapping.AddMap("brokerVersion",
                                            "BVER",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsDestinationURIMapping.AddMap("CCSID",
                                            "CCS",
                                            null,
                                            typeof(int),
                                            typeof(int));

            wmqXmsDestinationURIMapping.AddMap("encoding",
                                            "ENC",
                                            null,
                                            typeof(string),
                                            typeof(string));

            wmqXmsDestinationURIMapping.AddMap("failIfQuiesce",
                                            "FIQ",
                                            null,
                                            typeof(int),
                                            typeof(int));

            // persistence values go through deliveryMap, so a string "1" becomes int 1.
            wmqXmsDestinationURIMapping.AddMap("deliveryMode",
                                            "persistence",
                                            deliveryMap,
                                            typeof(int),
                                            typeof(int));

        }
    } // class PropertyMapper
}
