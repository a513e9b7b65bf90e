/*
 * Holds the named fields of a message header, such as command verbs, topics and option bit sets,
 * and picks the concrete header type for an incoming MQ message. Fields live in one Hashtable,
 * nameValuePairs, whose values are strings or int bit sets. A static table for each option field
 * (registration, publication and deletion options) maps option names to bit values, and
 * OptionToFlag turns either a name or numeric text into such a bit. SetOption, Update and
 * UnsetOption OR bits into the stored int or mask them out of it, while IsOptionSet, GetOptions
 * and Get read the fields back. FromMessage peeks at the first eight bytes of a message, builds an
 * RFH1 or RFH2 subclass and hands the message to that subclass's InitialiseFromMessage.
 */
using IBM.WMQ;
using IBM.XMS.Util;
using System;
using System.Collections;
using System.Text;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    /// <summary>
    /// Abstract base for the concrete header types. It owns the field table and the option-bit
    /// logic they share, while reading and writing the wire form is left to the subclasses through
    /// the abstract members at the end.
    /// </summary>
    internal abstract class WmqBrokerMsg
    {
        /// <summary>
        /// Shared trace component for every instance. Each method checks EntryEnabled or
        /// DebugEnabled before it calls Entry, Exit, Debug or Exception, so trace text is only
        /// built when tracing is on.
        /// </summary>
        static private readonly TraceComponent tc = Tr.Register(typeof(WmqBrokerMsg), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Field names used as keys in nameValuePairs. Only MQPS_DELETE_OPTIONS,
        /// MQPS_REGISTRATION_OPTIONS and MQPS_PUBLICATION_OPTIONS have option tables, so only those
        /// three count as option fields for IsOptionField, Set and Update.
        /// </summary>
        internal const string MQPS_COMMAND = "MQPSCommand";
        internal const string MQPS_COMP_CODE = "MQPSCompCode";
        internal const string MQPS_DELETE_OPTIONS = "MQPSDelOpts";
        internal const string MQPS_ERROR_ID = "MQPSErrorId";
        internal const string MQPS_ERROR_POS = "MQPSErrorPos";
        internal const string MQPS_INTEGER_DATA = "MQPSIntData";
        internal const string MQPS_PARAMETER_ID = "MQPSParmId";
        internal const string MQPS_PUBLICATION_OPTIONS = "MQPSPubOpts";
        internal const string MQPS_PUBLISH_TIMESTAMP = "MQPSPubTime";
        internal const string MQPS_Q_MGR_NAME = "MQPSQMgrName";
        internal const string MQPS_Q_NAME = "MQPSQName";
        internal const string MQPS_REASON = "MQPSReason";
        internal const string MQPS_REASON_TEXT = "MQPSReasonText";
        internal const string MQPS_REGISTRATION_OPTIONS = "MQPSRegOpts";
        internal const string MQPS_SEQUENCE_NUMBER = "MQPSSeqNum";
        internal const string MQPS_STREAM_NAME = "MQPSStreamName";
        internal const string MQPS_STRING_DATA = "MQPSStringData";
        internal const string MQPS_TOPIC = "MQPSTopic";
        internal const string MQPS_USER_ID = "MQPSUserId";
        internal const string MQPS_SUBSCRIPTION_IDENTITY = "MQPSSubIdentity";
        internal const string MQPS_SUBSCRIPTION_NAME = "MQPSSubName";
        internal const string MQPS_SUBSCRIPTION_USER_DATA = "MQPSSubUserData";
        internal const string MQPS_CORREL_ID = "MQPSCorrelId";
        internal const string MQPS_FILTER = "MQPSFilter";

        /** Deletepublication verb */
        internal const string MQPS_DELETE_PUBLICATION = "DeletePub";

        /** De-register publisher verb */
        internal const string MQPS_DEREGISTER_PUBLISHER = "DeregPub";

        /** De-register subscriber verb */
        internal const string MQPS_DEREGISTER_SUBSCRIBER = "DeregSub";

        /** Publish verb */
        internal const string MQPS_PUBLISH = "Publish";

        /** Register publisher verb */
        internal const string MQPS_REGISTER_PUBLISHER = "RegPub";

        /** Register subscriber verb */
        internal const string MQPS_REGISTER_SUBSCRIBER = "RegSub";

        /** Request update verb */
        internal const string MQPS_REQUEST_UPDATE = "ReqUpdate";


        /*----------------------------------------------------------------------------------------*/
        /* Registration Options                                                  MQBPMO_REG_OPT   */
        /*    and                                                               MQBPMO_SUBPOINT_OPT */
        /* Sub Point Options                                                                      */
        /*----------------------------------------------------------------------------------------*/
        /*  Registration OPTIONS Passed in MQBPMO_REG_OPTIONS */
        internal const string MQPS_ANONYMOUS = "Anon";
        /// <summary>
        /// The option names here are the keys looked up in the tables built by the static
        /// constructor. The bit a name maps to depends on the field it is used with; for example,
        /// Local is 4 under both the registration and the deletion field.
        /// </summary>
        internal const string MQPS_CORREL_ID_AS_IDENTITY = "CorrelAsId";
        internal const string MQPS_DEREGISTER_ALL = "DeregAll";
        internal const string MQPS_DIRECT_REQUESTS = "DirectReq";
        internal const string MQPS_INCLUDE_STREAM_NAME = "InclStreamName";
        internal const string MQPS_INFORM_IF_RETAINED = "InformIfRet";
        internal const string MQPS_IS_RETAINED_PUBLICATION = "IsRetainedPub";
        internal const string MQPS_LOCAL = "Local";
        internal const string MQPS_NEW_PUBLICATIONS_ONLY = "NewPubsOnly";
        internal const string MQPS_NO_REGISTRATION = "NoReg";
        internal const string MQPS_NONE = "None";
        internal const string MQPS_OTHER_SUBSCRIBERS_ONLY = "OtherSubsOnly";
        internal const string MQPS_PUBLISH_ON_REQUEST_ONLY = "PubOnReqOnly";
        internal const string MQPS_RETAIN_PUBLICATION = "RetainPub";

        /*  Subscription Point OPTIONS Passed in MQBPMO_SUBPOINT_OPTIONS */
        internal const string MQPS_DUPLICATES_OK = "DupsOK";
        internal const string MQPS_NON_PERSISTENT = "NonPers";
        internal const string MQPS_PERSISTENT = "Pers";
        internal const string MQPS_PERSISTENT_AS_PUBLISH = "PersAsPub";
        internal const string MQPS_PERSISTENT_AS_Q = "PersAsQueue";


        /*----------------------------------------------------------------------------------------*/
        /* Deletion Options                                                    MQBDO_DEL_OPTIONS  */
        /*----------------------------------------------------------------------------------------*/
        internal const string MQPS_ADD_NAME = "AddName";
        internal const string MQPS_NO_ALTERATION = "NoAlter";

        /*----------------------------------------------------------------------------------------*/
        /* Publication Options                                                   MQBPO_PUB_OPTIONS*/
        /*----------------------------------------------------------------------------------------*/
        internal const string MQPS_FULL_RESPONSE = "FullResp";


        /*
         *  OPTIONS BITS FOR SUBSCRIPTION REQUEST
         */
        internal const string MQPS_JOIN_SHARED = "JoinShared";
        internal const string MQPS_JOIN_EXCLUSIVE = "JoinExcl";
        internal const string MQPS_LEAVE_ONLY = "LeaveOnly";
        internal const string MQPS_VARIABLE_USER_ID = "VariableUserId";
        internal const string MQPS_LOCKED = "Locked";


        /** Encoding to use for JMS BytesMessages */
        public const int MQENC_NATIVE = 0x111;

        /** MQRFH First 4 Characters enCoded as Integer for ASCII */
        private const uint MQRFH_ASCII_STRUCID_INT = 0x52464820;
        /** MQRFH First 4 Characters enCoded as Integer for EBC */
        private const uint MQRFH_EBCDIC_STRUCID_INT = 0xD9C6C840;

        /// <summary>
        /// Maps each option field name to its own Hashtable of option name to bit value. The static
        /// constructor fills it once and the other members only read it, so the same option name
        /// can carry a different bit in each field.
        /// </summary>
        static Hashtable optionFields;

        /// <summary>
        /// Runs once, before the type is first used. Each registration value is a distinct power of
        /// two from 1 to 2097152, and each publication value is a distinct power of two from 1 to
        /// 16, so several options can be ORed into one int without overlap. The deletion table
        /// holds only Local as 4. AddName, NoAlter, FullResp and the Join, Leave, VariableUserId
        /// and Locked names are mapped only under the registration field. Hashtable.Add rejects a
        /// repeated key, so adding a name twice to one table would stop the type from initialising.
        /// </summary>
        static WmqBrokerMsg()
        {
            optionFields = new Hashtable();

            Hashtable deletionOptions = new Hashtable();
            deletionOptions.Add(MQPS_LOCAL, 4);
            optionFields.Add(MQPS_DELETE_OPTIONS, deletionOptions);

            Hashtable regOptions = new Hashtable();
            regOptions.Add(MQPS_CORREL_ID_AS_IDENTITY, 1);
            regOptions.Add(MQPS_ANONYMOUS, 2);
            regOptions.Add(MQPS_LOCAL, 4);
            regOptions.Add(MQPS_DIRECT_REQUESTS, 8);
            regOptions.Add(MQPS_NEW_PUBLICATIONS_ONLY, 16);
            regOptions.Add(MQPS_PUBLISH_ON_REQUEST_ONLY, 32);
            regOptions.Add(MQPS_DEREGISTER_ALL, 64);
            regOptions.Add(MQPS_INCLUDE_STREAM_NAME, 128);
            regOptions.Add(MQPS_INFORM_IF_RETAINED, 256);
            regOptions.Add(MQPS_DUPLICATES_OK, 512);
            regOptions.Add(MQPS_NON_PERSISTENT, 1024);
            regOptions.Add(MQPS_PERSISTENT, 2048);
            regOptions.Add(MQPS_PERSISTENT_AS_PUBLISH, 4096);
            regOptions.Add(MQPS_PERSISTENT_AS_Q, 8192);
            regOptions.Add(MQPS_ADD_NAME, 16384);
            regOptions.Add(MQPS_NO_ALTERATION, 32768);
            regOptions.Add(MQPS_FULL_RESPONSE, 65536);
            regOptions.Add(MQPS_JOIN_SHARED, 131072);
            regOptions.Add(MQPS_JOIN_EXCLUSIVE, 262144);
            regOptions.Add(MQPS_LEAVE_ONLY, 524288);
            regOptions.Add(MQPS_VARIABLE_USER_ID, 1048576);
            regOptions.Add(MQPS_LOCKED, 2097152);
            optionFields.Add(MQPS_REGISTRATION_OPTIONS, regOptions);

            Hashtable pubOptions = new Hashtable();
            pubOptions.Add(MQPS_CORREL_ID_AS_IDENTITY, 1);
            pubOptions.Add(MQPS_RETAIN_PUBLICATION, 2);
            pubOptions.Add(MQPS_OTHER_SUBSCRIBERS_ONLY, 4);
            pubOptions.Add(MQPS_NO_REGISTRATION, 8);
            pubOptions.Add(MQPS_IS_RETAINED_PUBLICATION, 16);
            optionFields.Add(MQPS_PUBLICATION_OPTIONS, pubOptions);



        }
        /// <summary>
        /// Returns true only for the three field names keyed in optionFields. The match is
        /// case-sensitive, because string keys compare by ordinal Equals.
        /// </summary>
        static internal bool IsOptionField(String fieldname)
        {
            return optionFields.ContainsKey(fieldname);
        }

        /// <summary>
        /// Converts an option name to its bit for the given field. A table lookup wins when the
        /// name is in that field's table, so (MQPSRegOpts, "Anon") gives 2. Otherwise the text is
        /// parsed as an int, so (MQPSRegOpts, "12") gives 12 and (MQPSTopic, "5") gives 5. Text
        /// that is neither, such as "Anon" for MQPSTopic, makes int.Parse throw FormatException,
        /// which is traced and rethrown unchanged.
        /// </summary>
        static internal int OptionToFlag(String field, String option)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "OptionToFlag");
            int flag = 0;

            try
            {
                bool numeric = false;
                Hashtable options = (Hashtable)optionFields[field];
                if (options != null)
                {
                    // An option name absent from the field's table is passed to int.Parse below,
                    // so numeric text works for option fields as well as for fields outside
                    // optionFields.
                    int ioption = options[option] == null ? 0 : (int)options[option];
                    // Every table value is positive, so 0 here can only mean the name was not
                    // found in the table.
                    if (ioption > 0)
                    {
                        flag = ioption;
                    }
                    else
                    {
                        numeric = true;
                    }
                }
                else
                {
                    numeric = true;
                }
                if (numeric)
                {
                    flag = int.Parse(option);
                }
                return flag;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "OptionToFlag");
                }
            }
        }

        /// <summary>
        /// Field store shared by every accessor in this class. Keys are field names, and values are
        /// strings or int bit sets, depending on which setter stored them. The methods that combine
        /// or return bits throw IllegalStateException when they find a value of any other type.
        /// </summary>
        internal Hashtable nameValuePairs = new Hashtable();
        /**
         *  Encoding to use when transmitting on broker messages to the broker and
         *  is initialised to MQENC_NATIVE.
         */
        private int encoding = MQENC_NATIVE;
        /**
         *  Ccsid to use when transmitting on broker messges to the broker and
         *  is initialised to 819.
         */
        private int codedCharSetId = 819;
        /**
         *  Format to use when transmitting on broker messages to the broker and
         * is initialised to the RFH2 header format.
         */
        private String format = "MQHRF2  ";

        /// <summary>
        /// The field initialisers give each new instance an empty field table, encoding
        /// MQENC_NATIVE, CCSID 819 and the eight-character format "MQHRF2  ".
        /// </summary>
        public WmqBrokerMsg()
        {
        }

      
        /// <summary>
        /// Stores a text field once. Option fields are rejected here and must be set through
        /// SetOption or Update instead. Hashtable.Add also throws ArgumentException for a name that
        /// is already present, so storing the same name again needs Unset or Clear first. Any
        /// exception from the try block, including the option-field rejection, is caught below and
        /// rethrown as a new IllegalStateException with the original exception as its cause.
        /// </summary>
        internal void Set(String name, String setValue)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "set(String, String)");
            try
            {
                if (IsOptionField(name))
                {
                    Exception ex = XMSErrUtils.NewException(typeof(IllegalStateException),
                                 "INVALID_VALUE_CWSMQ0123",
                                 new Object[] { name, setValue },
                                 null,
                                 this,
                                 tc);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Create and Throwing Exception");
                        Tr.Exception(tc, ex);
                    }

                    throw ex;
                }
                nameValuePairs.Add(name, setValue);
                return;
            }
            catch (Exception ex1)
            {
                Exception XMSEx = XMSErrUtils.NewException(typeof(IllegalStateException),
                                "EXCEPTION_RECEIVED_CWSMQ0006",
                                new Object[] { ex1, "WmqBrokerMsg.Set" },
                                ex1,
                                this,
                                tc);
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Create and Throwing Exception");
                    Tr.Exception(tc, ex1);
                }

                throw XMSEx;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "set(String, String)");
            }
        }//set(String name, String setValue)

        /// <summary>
        /// Stores an int with no option-field check, so it can seed an option field with a whole
        /// bit set at once. Like the string overload, it throws ArgumentException when the name is
        /// already present, and nothing in this method catches that exception.
        /// </summary>
        internal void Set(String name, int options)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Set(String, int)");

            nameValuePairs.Add(name, options);

            if (tc.EntryEnabled) Tr.Exit(tc, "Set(String, int)");
        }//Set(String name, int options)


        /// <summary>
        /// Name-based form of setOption. The option is converted with OptionToFlag, so "Local"
        /// under MQPSRegOpts becomes 4, and that bit is then ORed in. Parse failures from
        /// OptionToFlag pass through unchanged.
        /// </summary>
        internal void SetOption(String name, String option)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetOption(String, String");

            try
            {
                int flag = OptionToFlag(name, option);
                setOption(name, flag);
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetOption(String, String");
                }
            }

        }//setOption(String field, String option)


        /// <summary>
        /// ORs a bit set into the field, starting from 0 when the field is absent. A present value
        /// that is not an int, such as text stored by Set(String, String), raises
        /// IllegalStateException and leaves the field untouched. For example, MQPSRegOpts holding 2
        /// with option 8 becomes 10, and setting 8 again leaves it at 10, because OR is idempotent.
        /// </summary>
        internal void setOption(String name, int option)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "setOption(String, int)");

            try
            {
                Object value = nameValuePairs[name];
                int flags = 0;
                if (value != null)
                {
                    if (!(value is int))
                    {
                        Exception ex = XMSErrUtils.NewException(typeof(IllegalStateException),
                                     "INVALID_VALUE_CWSMQ0003",
                                     new Object[] { name, value },
                                     null,
                                     null,
                                     tc);
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Create and Throwing Exception");
                            Tr.Exception(tc, ex);
                        }
                        throw ex;
                    }

                    flags = (int)value;
                }

                flags |= option;
                // The indexer replaces an existing entry, while Add is used only for a new key,
                // because Add throws when the key already exists.
                if (nameValuePairs.Contains(name))
                {
                    nameValuePairs[name] = flags;
                }
                else
                {
                    nameValuePairs.Add(name, flags);
                }
                return;

            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "setOption(String, int)");
                }
            }
        }//setOption(String name, int option)

        /// <summary>
        /// Merges a value given as text. For option fields, the trimmed text goes through
        /// OptionToFlag and its bit is ORed into the stored flags, so MQPSRegOpts holding 2 updated
        /// with " Local " becomes 6. A stored string is converted with OptionToFlag first so that
        /// it can be combined. For other fields, the trimmed text is stored only when the field is
        /// absent. A null updateValue fails at Trim with NullReferenceException, which is traced
        /// and rethrown.
        /// </summary>
        internal void Update(String name, String updateValue)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Update(String, String)");
            if (tc.EntryEnabled) Tr.Debug(tc, "Updating name = '" + name + "', value = '" + updateValue + "'");

            try
            {
                // Trimming first lets padded text such as " Anon " match a table key, since the
                // table lookup compares the whole string.
                updateValue = updateValue.Trim();
                Object value = nameValuePairs[name];
                if (IsOptionField(name))
                {
                    int option = OptionToFlag(name, updateValue);
                    int flags = 0;

                    if (value != null)
                    {
                        if (!(value is int))
                        {
                            value = OptionToFlag(name, (String)value);
                            if (!(value is int))
                            {
                                Exception ex = XMSErrUtils.NewException(typeof(IllegalStateException),
                                             "INVALID_VALUE_CWSMQ0003",
                                             new Object[] { name, value },
                                             null,
                                             null,
                                             tc);
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "Create and Throwing Exception");
                                    Tr.Exception(tc, ex);
                                }
                                throw ex;
                            }
                        }

                        flags = (int)value;
                    }

                    flags |= option;
                    if (nameValuePairs.Contains(name))
                    {
                        nameValuePairs[name] = flags;
                    }
                    else
                    {
                        nameValuePairs.Add(name, updateValue);
                    }

                    //no exceptions thrown at this stage
                }
                else
                {
                    /*  if value exists, an exception is created but the value is left as it is
                     *  else arbitrarily set
                     */
                    if (value != null)
                    {
                        Exception ex = XMSErrUtils.NewException(typeof(IllegalStateException),
                                     "UPDATE_INVALID_CWSMQ0124",
                                     new Object[] { name, value },
                                     null,
                                     null,
                                     tc);
                    }
                    else
                    {
                        nameValuePairs.Add(name, updateValue);
                    }
                }

                return;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Update(String, String)");
                }
            }
        }//update(String name, String updateValue)

        /// <summary>
        /// Numeric merge that works on any field name, not just option fields. It ORs updateValue
        /// into the stored int, or into 0 when the field is absent, and writes through the indexer
        /// so the entry is created or replaced. For example, stored 3 with updateValue 4 gives 7. A
        /// stored value that is not an int raises IllegalStateException before anything changes.
        /// </summary>
        internal void Update(String name, int updateValue)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Update(String, int)");

            try
            {
                Object value = nameValuePairs[name];
                if (value != null && !(value is int))
                {
                    throw XMSErrUtils.NewException(typeof(IllegalStateException),
                          "INVALID_VALUE_CWSMQ0003",
                          new Object[] { name, value },
                          null,
                          null,
                          tc);
                }

                int flags = 0;

                if (value != null)
                {
                    // The stored value is already an int at this point, so the ToString and Parse
                    // round trip returns the same number.
                    flags = int.Parse(value.ToString());
                }
                flags |= updateValue;


                nameValuePairs[name] = flags;
                return;
            }
            catch (Exception e)
            {
                /* catch all exceptions resultant from parsing etc in the generic
                 * handler, which is a logger, will re-throw for XMSExceptions.
                 */
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "update(String, int)");
                }
            }
        }//update(String name, int updateValue)

        /// <summary>
        /// Removes every field, while encoding, CCSID and format keep their current values. The
        /// method is virtual so derived header types can extend the reset.
        /// </summary>
        internal virtual void Clear()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Clear");

            nameValuePairs.Clear();

            if (tc.EntryEnabled) Tr.Exit(tc, "Clear");
        }//Clear()

        /// <summary>
        /// Removes the whole field, whatever type it holds. Hashtable.Remove does nothing when the
        /// name is absent and throws ArgumentNullException for a null name.
        /// </summary>
        internal void Unset(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Unset");

            nameValuePairs.Remove(name);

            if (tc.EntryEnabled) Tr.Exit(tc, "Unset");
        }//Unset(String name)

        /// <summary>
        /// Name-based counterpart of UnsetOption(String, int). The option is converted with
        /// OptionToFlag first, so numeric text such as "4" works as well as a table name.
        /// </summary>
        internal void UnsetOption(String field, String option)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "UnsetOption(String, String)");

            try
            {
                int flag = OptionToFlag(field, option);
                UnsetOption(field, flag);
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "unsetOption(String, String)");
                }
            }

        }//UnsetOption(String field, String option)


        /// <summary>
        /// Clears the given bits with AND NOT and keeps the rest; for example, stored 7 with
        /// unsetValue 2 gives 5. An absent field stays absent rather than being stored as 0, and
        /// clearing bits that are not set leaves the value unchanged. A stored value that is not an
        /// int raises IllegalStateException.
        /// </summary>
        internal void UnsetOption(String field, int unsetValue)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "UnsetOption(String, int)");

            try
            {
                Object value = nameValuePairs[field];
                if (value != null && !(value is int))
                {
                    throw XMSErrUtils.NewException(typeof(IllegalStateException),
                          "INVALID_VALUE_CWSMQ0003",
                          new Object[] { field, value },
                          null,
                          null,
                          tc);
                }
                if (value != null)
                {
                    int flags = 0;

                    flags = int.Parse(value.ToString());
                    flags &= ~unsetValue;
                    nameValuePairs[field] = flags;
                }
                return;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "UnsetOption(String, int)");
                }
            }
        }//UnsetOption(String field, int unsetValue)

        /// <summary>
        /// Returns a live enumerator over the field names in Hashtable order, which is not
        /// insertion order. Adding or removing fields while the enumerator is in use makes it throw
        /// InvalidOperationException.
        /// </summary>
        internal IEnumerator GetFields()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetFields");
            IEnumerator fields = nameValuePairs.Keys.GetEnumerator();
            if (tc.EntryEnabled) Tr.Exit(tc, "GetFields");
            return fields;
        }//getFields()

        /// <summary>
        /// Returns any field as text. Strings come back as stored and int bit sets as decimal text,
        /// so 6 becomes "6"; an absent field gives null.
        /// </summary>
        internal String Get(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Get");
            Object value = nameValuePairs[name];

            if (value == null)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Get");
                return null;
            }
            else
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Get");
                return value.ToString();
            }
        }//get(String name)

        /// <summary>
        /// Returns the stored bit set, or 0 for an absent field, so callers cannot tell an absent
        /// field from one with no bits set. A text value raises IllegalStateException.
        /// </summary>
        internal int GetOptions(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetOptions");

            Object value = nameValuePairs[name];

            if (value == null)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetOptions");
                return 0;
            }
            else if (value is int)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetOptions");
                return (int)value;
            }
            else
            {
                Exception ex = XMSErrUtils.NewException(typeof(IllegalStateException),
                              "INVALID_VALUE_CWSMQ0003",
                              new Object[] { name, value },
                              null,
                              null,
                              tc);
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, ex);
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "GetOptions");
                throw ex;
            }
        }//getOptions(String name)

        /// <summary>
        /// Tests one option by name. If the field holds text, the answer is an exact,
        /// case-sensitive string match against the option name, with no numeric conversion.
        /// Otherwise the name is turned into its bit and tested with the int overload; for example,
        /// stored 6 and "Local" under MQPSRegOpts gives 4, and 6 AND 4 is 4, so the result is true.
        /// </summary>
        internal bool IsOptionSet(String field, String option)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IsOptionSet(String, String)");
            int bitMask;
            try
            {
                Object value = nameValuePairs[field];
                if (value is String)
                {// This may be case if we have sent a string version of an option.
                    if (value.Equals(option))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            catch (Exception)
            {
                /* any exception here is ignored; it just needs to fall through to the code below
                * to check if it has been set as a numeric.
                */
            }

            // Unlike the lookup above, a failure in OptionToFlag is not caught here and reaches
            // the caller.
            bitMask = OptionToFlag(field, option);
            if (tc.EntryEnabled) Tr.Exit(tc, "IsOptionSet(String, String)");
            return IsOptionSet(field, bitMask);//isOptionSet
        }//isOptionSet(String field, String option)

        /// <summary>
        /// An absent field gives false. A text value is converted with OptionToFlag and must equal
        /// the mask exactly. An int passes only when all bits of option are set: stored 6 with
        /// option 12 gives 6 AND 12 = 4, which is not 12, so the result is false, while option 0 is
        /// true for any int. Any other value type raises IllegalStateException.
        /// </summary>
        internal bool IsOptionSet(String field, int option)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IsOptionSet(String, int)");

            Object value = nameValuePairs[field];

            if (value == null)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "IsOptionSet(String, int)");
                return false;
            }
            else if (value is System.String)
            { // is the string value of the option.
                int bitMask = OptionToFlag(field, (String)value);
                if (bitMask.Equals(option))
                    return true;
                else
                    return false;
            }
            else if (value is int)
            {
                int actVal = int.Parse(value.ToString());
                if (tc.EntryEnabled) Tr.Exit(tc, "IsOptionSet(String, int)");
                return ((actVal & option).Equals(option));
            }
            else
            {
                Exception ex = XMSErrUtils.NewException(typeof(IllegalStateException),
                              "INVALID_VALUE_CWSMQ0003",
                              new Object[] { value, option },
                              null,
                              null,
                              tc);
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, ex);
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "IsOptionSet(String, int)");
                throw ex;
            }
        }//isOptionSet(String field, int option)

        /// <summary>
        /// Plain accessors with no range or null checks; the starting values come from the field
        /// initialisers.
        /// </summary>
        internal int Encoding
        {
            get { return this.encoding; }
            set { this.encoding = value; }
        }

        internal int Ccsid
        {
            get { return this.codedCharSetId; }
            set { this.codedCharSetId = value; }
        }

        internal String Format
        {
            get { return this.format; }
            set { this.format = value; }
        }


        /// <summary>
        /// Picks and fills the header type for a received message. It reads the first four bytes as
        /// the StrucId and the next four as the version, then puts the read position back. When the
        /// StrucId equals MQRFH_ASCII_STRUCID_INT, it builds a WmqRFH1BrokerMsg for version 1 or a
        /// WmqRFH2BrokerMsg for version 2. Any other StrucId or version gives null, so callers must
        /// check the result. Failures while peeking become IllegalStateException with the cause
        /// attached.
        /// </summary>
        internal static WmqBrokerMsg FromMessage(MQMessage msg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "FromMessage");
            try
            {
                /* Decode the message as much as required to get the StrucId and version
                * for the header so that the correct message type is selected to process
                * the message. The Structid should be the first four bytes in the
                * message payload, and the version should be the next four.
                */
                int len = 0;
                int ver = 0;
                try
                {
                    // Reading starts at offset 0, whatever the message's current position was.
                    msg.Seek(0);
                    int b1 = 0;
                    int b2 = 0;
                    int b3 = 0;
                    int b4 = 0;
                    byte[] data = msg.ReadBytes(4);

                    // If fewer than four bytes come back, b1 to b4 stay 0, so len is 0 and no
                    // header type is chosen.
                    if (data != null && data.Length == 4)
                    {

                        b1 = (int)data[0];
                        b2 = (int)data[1];
                        b3 = (int)data[2];
                        b4 = (int)data[3];

                        if (b1 < 0)
                        {
                            b1 += 256;
                        }
                        if (b2 < 0)
                        {
                            b2 += 256;
                        }
                        if (b3 < 0)
                        {
                            b3 += 256;
                        }
                        if (b4 < 0)
                        {
                            b4 += 256;
                        }
                    }
                    else
                    {
                        data = new byte[4];
                        data[0] = 0;
                        data[1] = 0;
                        data[2] = 0;
                        data[3] = 0;
                    }
                    // Only the low four bits of the message encoding are checked; 0, 1 and 2 read
                    // the first four bytes big-endian, as the StrucId is character data, and any
                    // other value leaves len at 0 so no handler matches and null is
                    // returned.
                    switch (msg.Encoding & 0xF)
                    {
                        case 0:
                        case 2: //MSG_BIG_END_NUM_REPR
                            // For bytes 0x52,0x46,0x48,0x20 read big-endian this gives 0x52464820,
                            // which equals MQRFH_ASCII_STRUCID_INT; the same bytes under encoding
                            // 1 give the same value.
                            len = (b1 << 24) + (b2 << 16) + (b3 << 8) + b4;
                            break;
                        case 1: //MSG_LITTLE_END_NUM_REPR
                            len = (b1 << 24) + (b2 << 16) + (b3 << 8) + b4;
                            break;
                        default://UNRECOGNISED_NUM_REPR
                            if (tc.DebugEnabled) Tr.Debug(tc, "Invalid StructId on broker mesage");
                            len = 0;
                            break;

                    }
                    // The next four bytes after the StrucId are read as an int and used as the
                    // header version.
                    ver = msg.ReadInt();
                    // Eight bytes have been consumed by this point, so stepping back eight leaves
                    // the position at the first byte of the header for InitialiseFromMessage.
                    msg.SkipBytes(-8);

                }
                catch (Exception ex)
                {
                    Exception JMS_Ex = XMSErrUtils.NewException(typeof(IllegalStateException),
                                       "MSG_CANNOT_BE_READ_CWSMQ0125",
                                       new Object[0],
                                       ex,
                                       null,
                                       tc);
                    if (tc.DebugEnabled)
                    {
                        Tr.Exception(tc, JMS_Ex);
                    }

                    if (len > 0 && ver > 0)
                    {
                        msg.SkipBytes(-4);
                    }
                    throw JMS_Ex;
                }

                WmqBrokerMsg brokerMsg;
                if (len == MQRFH_ASCII_STRUCID_INT)
                {
                    if (ver == 1)
                    {
                        brokerMsg = new WmqRFH1BrokerMsg();
                    }
                    else if (ver == 2)
                    {
                        brokerMsg = new WmqRFH2BrokerMsg();
                    }
                    else
                    {
                        brokerMsg = null;
                    }
                }
                else
                {
                    brokerMsg = null;
                }

                if (brokerMsg == null)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "FromMessage");
                    return null;
                }

                // The subclass parses the header from the position restored above. Its exceptions
                // reach the outer catch, where they are traced and rethrown unchanged.
                brokerMsg.InitialiseFromMessage(msg);
                if (tc.EntryEnabled) Tr.Exit(tc, "FromMessage");
                return brokerMsg;
            }
            catch (System.Exception jmse)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, jmse);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "FromMessage");
            }

        }




        /// <summary>
        /// Implemented by each concrete header type. FromMessage calls InitialiseFromMessage on a
        /// fresh instance, with the read position at the first byte of the header.
        /// </summary>
        internal abstract void WriteToMessage(MQMessage msg);
        internal abstract void InitialiseFromMessage(MQMessage msg);
        internal abstract String HeaderFormat { set; get; }

    }
}
