/*
 * Models a WebSphere MQ queue or topic destination whose settings live in a per-instance cache of
 * CacheProperty entries, next to a static table that maps every property alias (canonical, admin,
 * short admin and URI names) to a validator built for that naming domain. The constructor feeds
 * the destination string through a URI parser and copies its name, queue manager and extra
 * properties into the property context. Afterwards SetCachedValue and ClearCachedValue raise
 * change flags and fill a destProps map, so ToURI rebuilds the URI string only when something has
 * changed. SetCachedValue also mirrors selected settings into typed fields through SetParsedValue,
 * which uses the Parse helpers to coerce loosely typed values. The nested validator classes turn
 * admin words into numbers, range-check single values and, through CrossPropertyValidate, reject
 * combinations that do not fit the connection mode.
 */
using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace IBM.XMS.Client.WMQ.Common
{

    /**
     * Class WMQDestination - Implementation of XMSDestination for the 
     *	                      the WebSphere MQ client.
     */
    public class WmqDestination : WmqPropertyContext, ProviderDestination
    {

        /// <summary>
        /// Trace component for the class; the nested validators and CacheProperty also trace
        /// through WmqDestination.tc, so every Entry, Exit and Debug record from this file lands
        /// under the same component and message bundle.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqDestination),
                                                       "XmsCommon",
                                                       "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Only ValidateProperty reads this flag. While it is true and the validator table is
        /// non-empty, a property that has a registered validator is checked; nothing in this class
        /// sets it to false.
        /// </summary>
        private bool validationEnabled = true;



        /**
         * Properties local to Destination implementation
         */
        private bool hasBeenDeleted = false;
        /// <summary>
        /// Decides two behaviours: Delete throws unless this is true, and IsDeleted reports
        /// hasBeenDeleted only for temporary destinations and returns false for permanent ones.
        /// </summary>
        private bool isTemporary = false;

        /// <summary>
        /// Holds the parsed form of the destination string (destination name, queue manager, domain
        /// and extra properties). The constructor fills it from the name passed in, and ToURI
        /// writes changed parts back into it before asking it for the URI text.
        /// </summary>
        private WmqDestinationURIParser uriParser = new WmqDestinationURIParser();


        /// <summary> Parsed Destination property attributes</summary>
        /// <summary>
        /// Access through WmqPropertyContext
        /// but default to correct value. 
        /// </summary>

        internal protected WmqCommonConnection connection;
        /// <summary>
        /// Cache for the Name getter, which fills it from XMSC_DESTINATION_NAME on first successful
        /// read; Equals compares this field directly rather than calling Name.
        /// </summary>
        private String name;
        /**
    	 * The domain name of the queue
    	 * manager that this destination is defined on.
    	 */
        private String queueManagerName;
        /// <summary>
        /// The fields from here to queueManager_ are typed copies of cached properties, kept
        /// current by SetParsedValue whenever SetCachedValue runs. Their start values match the
        /// cache defaults in InitialiseDefaultCacheProperties, so they agree with GetCachedValue
        /// before anything is set.
        /// </summary>
        internal int failIfQuiesce_ = 1;
        /// <summary>
        /// -2 is the value the priority validator maps from the admin word "APP".
        /// </summary>
        internal int priority_ = -2;
        /// <summary>
        /// -2 is the value the delivery-mode validator maps from the admin word "APP"; it is a
        /// valid delivery mode alongside -1, 1, 2 and 3.
        /// </summary>
        internal int deliveryMode_ = -2;
        /// <summary>
        /// Held as long because SetParsedValue fills it with ParseInt64; -2 is the value the
        /// time-to-live validator maps from "APP".
        /// </summary>
        internal long timeToLive_ = -2L;
        internal int encoding_ = 546;
        internal int ccsid_ = 1208;
        /// <summary>
        /// Left at 0, the value the target-client validator maps from "JMS"; only 0 and 1 pass that
        /// validator.
        /// </summary>
        internal int targetClient_;
        /// <summary>
        /// -1 is the value the admin words AS_DEST, AS_Q_DEF and AS_TOPIC_DEF map to in the
        /// put-async validator, which accepts -1, 0 and 1.
        /// </summary>
        internal int putAsyncAllowed_ = -1;
        /// <summary>
        /// Same -1 default and same -1..1 range as putAsyncAllowed_, checked by the read-ahead
        /// validator.
        /// </summary>
        internal int readAheadAllowed_ = -1;
        /// <summary>
        /// 2 is the value mapped from "DELIVER_ALL"; the close-policy validator accepts only 1 and
        /// 2.
        /// </summary>
        internal int readAheadClosePolicy_ = 2;
        /// <summary>
        /// Left at 0, the value mapped from "TOPIC_ONLY"; "CHAR_ONLY" maps to 1.
        /// </summary>
        internal int wildCardFormat_;
        /// <summary>
        /// Left at 0, matching the mdMessageContext cache default; the validator allows 0 to 4.
        /// </summary>
        internal int mqmdMessageContext_;
        internal bool mqmdWriteEnabled_ = false;
        internal bool mqmdReadEnabled_ = false;
        /// <summary>
        /// 2 is the value mapped from "UNSPECIFIED"; "JMS" is 0 and "MQ" is 1.
        /// </summary>
        internal int messageBody_ = 2;
        /// <summary>
        /// Filled by ParseString when XMSC_WMQ_QUEUE_MANAGER is set, so it can become null if that
        /// property is set to null; it is separate from the QueueManagerName property.
        /// </summary>
        internal string queueManager_ = "";

        /// <summary>
        /// Destination kind: IsQueue tests for 1 and IsTopic for 2. The constructor replaces the
        /// caller's value with the URI parser's domain whenever the parser reports a known domain.
        /// </summary>
        private int destType;   // d87081 replaces isTopic and isQueue

        /// <summary>
        /// Last URI text built by ToURI. Null means it must be rebuilt from the parser on the next
        /// call; ToURI resets it when the base properties change.
        /// </summary>
        private String parsedUri;
        /// <summary>
        /// Shared by every instance and wrapped in a synchronized Hashtable so concurrent lookups
        /// are serialised. The static constructor fills it once, registering one validator per
        /// alias, and each validator is constructed with the domain of the key it sits under, so a
        /// lookup by "PRI" finds a validator that knows it came from the short admin domain. The
        /// same table is handed to the base constructor.
        /// </summary>
        internal protected static readonly Hashtable propertyValidators = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Raised by SetCachedValue or ClearCachedValue when a base property (destination name or
        /// queue manager) changes; ToURI then pushes those values into the parser and clears the
        /// flag.
        /// </summary>
        private bool destBaseChanged;
        /// <summary>
        /// Raised whenever destProps might differ from what the parser holds; ToURI then hands
        /// destProps to the parser, rebuilds the URI and clears the flag.
        /// </summary>
        private bool destPropsChanged;
        /// <summary>
        /// Created on first need by SetCachedValue or CheckForURIChange. It holds the non-base
        /// properties that should appear in the URI: cached properties under their URI name when
        /// they differ from their default, and unknown keys under their own name as strings.
        /// </summary>
        private Hashtable destProps;

		/// <summary>Flag to indicate supportsNPHigh-xxxxxCheckDone has been performed</summary>
		private bool supportsNPHigh = false;

        /// <summary>Flag to indicate the cached properties have been set up</summary>
        private bool cacheInitialised;

        /// <summary>
        /// These CacheProperty fields are all created together by InitialiseDefaultCacheProperties
        /// and are null until one of the cache accessors triggers that. FindCacheProperty,
        /// GetCachedValueAll and ClearCachedValueAll each list them by hand, so a new cached
        /// property has to be added in all four places.
        /// </summary>
        private CacheProperty cachedDestinationName;
        /// <summary>
        /// Its URI name is "persistence" rather than its canonical name, so destProps and the URI
        /// carry it under that key.
        /// </summary>
        private CacheProperty cachedDeliveryMode;
        private CacheProperty cachedEncoding;
        private CacheProperty cachedCCSID;
        private CacheProperty cachedTargetClient;
        private CacheProperty cachedPriority;
        private CacheProperty cachedDestDescription;
        private CacheProperty cachedFailIfQuiesce;
        private CacheProperty cachedPutAsyncAllowed;
        private CacheProperty cachedReadAheadAllowed;
        private CacheProperty cachedReadAheadClosePolicy;
        private CacheProperty cachedWildcardFormat;
        /// <summary>
        /// Its URI name is "expiry" rather than "timeToLive", matching the URI-domain key
        /// registered for the time-to-live validator.
        /// </summary>
        private CacheProperty cachedTimeToLive;
        private CacheProperty cachedMessageContext;
        private CacheProperty cachedMdWriteEnabled;
        private CacheProperty cachedMdReadEnabled;
        private CacheProperty cachedMessageBodyStyle;
        /// <summary>
        /// One of the two base properties (with cachedDestinationName). For queues ToURI copies its
        /// value into the parser as the queue manager name; for topics it is not copied.
        /// </summary>
        private CacheProperty cachedRemoteQueueManager;
        private CacheProperty cachedBrokerCCDurSubQ;
        private CacheProperty cachedBrokerDurSubQ;
        private CacheProperty cachedBrokerPubQ;
        private CacheProperty cachedBrokerPubQQMgr;
        private CacheProperty cachedBrokerVersion;
        private CacheProperty cachedMulticast;
        private CacheProperty cachedVersion;
        private CacheProperty cachedReceiveCCSID;
        private CacheProperty cachedReceiveConversion;

        //* static initialisation 
        static WmqDestination()
        {
            // Static constructors cannot reach the instance field through a shorter name here, so
            // a local copy keeps the trace guards short; the entry trace is guarded by
            // DebugEnabled.
            TraceComponent tc = WmqDestination.tc;
            if (tc.DebugEnabled)
                Tr.Entry(tc, "WmqDestination_ctor(static)");

            // Each property is registered under its canonical name, its admin name and its short
            // admin name, and a few also under a URI name. Every key gets its own validator
            // instance built with the matching domain, which is what lets MapFromCanonical and
            // MapToCanonical translate values according to the domain the key belongs to.
            propertyValidators["encoding"] = new WmqEncodingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["ENCODING"] = new WmqEncodingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["ENC"] = new WmqEncodingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["CCSID"] = new WmqCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["CCSID"] = new WmqCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["CCS"] = new WmqCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["targetClient"] = new WmqTargetClientPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["TARGCLIENT"] = new WmqTargetClientPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["TC"] = new WmqTargetClientPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["deliveryMode"] = new WmqDeliveryModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["PERSISTENCE"] = new WmqDeliveryModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["PER"] = new WmqDeliveryModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            // URI-domain key; it equals the uriName of cachedDeliveryMode, so a property parsed
            // out of a URI resolves to the delivery-mode validator.
            propertyValidators["persistence"] = new WmqDeliveryModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI);

            propertyValidators["priority"] = new WmqPriorityPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["PRIORITY"] = new WmqPriorityPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["PRI"] = new WmqPriorityPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["destDescription"] = new WmqDestDescriptionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["DESCRIPTION"] = new WmqDestDescriptionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["DESC"] = new WmqDestDescriptionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["failIfQuiesce"] = new WmqFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["FAILIFQUIESCE"] = new WmqFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["FIQ"] = new WmqFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["mdMessageContext"] = new WmqMessageContextPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MDMSGCTX"] = new WmqMessageContextPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MDCTX"] = new WmqMessageContextPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["mdWriteEnabled"] = new WmqmdWriteEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MDWRITE"] = new WmqmdWriteEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MDW"] = new WmqmdWriteEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["mdReadEnabled"] = new WmqmdReadEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MDREAD"] = new WmqmdReadEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MDR"] = new WmqmdReadEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["messageBody"] = new WmqMessageBodyStylePropertyValidator(
                                                          WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MSGBODY"] = new WmqMessageBodyStylePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MBODY"] = new WmqMessageBodyStylePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["putAsyncAllowed"] = new WmqPutAsyncAllowedPropertyValidator(
                                                               WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["PUTASYNCALLOWED"] = new WmqPutAsyncAllowedPropertyValidator(
                                                      WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["PAALD"] = new WmqPutAsyncAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["readAheadAllowed"] = new WmqReadAheadAllowedPropertyValidator(
                                                               WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["READAHEADALLOWED"] = new WmqReadAheadAllowedPropertyValidator(
                                                      WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["RAALD"] = new WmqReadAheadAllowedPropertyValidator(
                                                      WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["readAheadClosePolicy"] = new WmqReadAheadClosePolicyPropertyValidator(
                                                                     WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["READAHEADCLOSEPOLICY"] = new WmqReadAheadClosePolicyPropertyValidator(
                                                          WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["RACP"] = new WmqReadAheadClosePolicyPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["wildcardFormat"] = new WmqWildcardFormatPropertyValidator(
                                                             WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["WILDCARDFORMAT"] = new WmqWildcardFormatPropertyValidator(
                                                     WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["WCFMT"] = new WmqWildcardFormatPropertyValidator(
                                                     WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["timeToLive"] = new WmqTimeToLivePropertyValidator(
                                                          WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["EXPIRY"] = new WmqTimeToLivePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["EXP"] = new WmqTimeToLivePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            // URI-domain key matching the uriName of cachedTimeToLive.
            propertyValidators["expiry"] = new WmqTimeToLivePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI);

            propertyValidators["receiveCCSID"] = new WmqReceiveCCSIDPropertyValidator(
                                                           WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["RECEIVECCSID"] = new WmqReceiveCCSIDPropertyValidator(
                                                   WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["RCCS"] = new WmqReceiveCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["receiveCCSID"] = new WmqReceiveCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI);

            propertyValidators["receiveConversion"] = new WmqReceiveConversionPropertyValidator(
                                                                WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["RECEIVECONVERSION"] = new WmqReceiveConversionPropertyValidator(
                                                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["RCNV"] = new WmqReceiveConversionPropertyValidator(
                                           WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["receiveConversion"] = new WmqReceiveConversionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI);

            /***************************************************
             * These 6 properties are generated from WMQDestination...
             */
            propertyValidators["XMSC_WMQ_BROKER_CC_SUBQ"] = new WmqBrokerCCSubQPropertyValidator(
                                                                  WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            // The broker queue properties are registered the same way: canonical XMSC_ name, admin
            // name and short admin name, with no URI key.
            propertyValidators["BROKERCCSUBQ"] = new WmqBrokerCCSubQPropertyValidator(
                                                   WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["CCSUB"] = new WmqBrokerCCSubQPropertyValidator(
                                            WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["XMSC_WMQ_BROKER_PUBQ_QMGR"] = new WmqBrokerPubQQMgrPropertyValidator(
                                                         WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERPUBQMGR"] = new WmqBrokerPubQQMgrPropertyValidator(
                                                    WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BPQM"] = new WmqBrokerPubQQMgrPropertyValidator(
                                           WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["XMSC_WMQ_BROKER_PUBQ"] = new WmqBrokerPubQPropertyValidator(
                                                              WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERPUBQ"] = new WmqBrokerPubQPropertyValidator(
                                                 WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BPUB"] = new WmqBrokerPubQPropertyValidator(
                                           WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["XMSC_WMQ_BROKER_QMGR"] = new WmqBrokerQMgrPropertyValidator(
                                                              WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERQMGR"] = new WmqBrokerQMgrPropertyValidator(
                                                 WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BQM"] = new WmqBrokerQMgrPropertyValidator(
                                          WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["XMSC_WMQ_BROKER_DUR_SUBQ"] = new WmqBrokerDurSubQPropertyValidator(
                                                              WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERDURSUBQ"] = new WmqBrokerDurSubQPropertyValidator(
                                                    WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BDSUB"] = new WmqBrokerDurSubQPropertyValidator(
                                            WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["brokerCCDurSubQueue"] = new WmqBrokerCCDurSubQPropertyValidator(
                                                                    WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERCCDURSUBQ"] = new WmqBrokerCCDurSubQPropertyValidator(
                                                      WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["CCDSUB"] = new WmqBrokerCCDurSubQPropertyValidator(
                                             WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            /***************************************************/
            propertyValidators["brokerVersion"] = new WmqBrokerVersionPropertyValidator(
                                                            WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERVER"] = new WmqBrokerVersionPropertyValidator(
                                                WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BVER"] = new WmqBrokerVersionPropertyValidator(
                                           WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            propertyValidators["multicast"] = new WmqMulticastPropertyValidator(
                                                       WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MULTICAST"] = new WmqMulticastPropertyValidator(
                                                WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MCAST"] = new WmqMulticastPropertyValidator(
                                            WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

            // These three keys are registered only under canonical names. SetCachedValue refuses
            // to put them into destProps, so they never appear in a rebuilt URI.
            propertyValidators["XMSC_CONNECTION_TYPE_NAME"] = new WmqConnectionTypeNamePropertyValidator(
                                                                  WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["XMSC_CONNECTION_TYPE"] = new WmqConnectionTypePropertyValidator(
                                                             WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["XMSC_ADMIN_OBJECT_TYPE"] = new WmqAdminObjectPropertyValidator(
                                                               WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

            // The destination name is registered only under its canonical and admin keys.
            propertyValidators["XMSC_DESTINATION_NAME"] = new WmqDestinationNamePropertyValidator(
                                                              WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["DESTNAME"] = new WmqDestinationNamePropertyValidator(
                                               WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);

            // Queue manager and user properties have only canonical keys; the user-properties
            // validator accepts only a NameValueCollection.
            propertyValidators["XMSC_WMQ_QUEUE_MANAGER"] = new WmqQueueManagerNamePropertyValidator(
                                                   WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["userProperties"] = new WmqUserPropsPropertyValidator(
                                                         WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqDestination_ctor(Static)");
        }

        /**
         * Internal Constructor
         */
        public WmqDestination(int destType, String name, XmsPropertyContext props)
            : this(false, destType, name, null, props)  // owner set after construction
        {
        }

        /**
         * Create a new destination
         * 
         * @param isTemporary - is the destination a temporary dest?
         * @param type - the type of destination (topic or queue)
         * @param name - the name of the destination
         * @connection - the owner connection
         * @param props - local property
         */
        internal WmqDestination(bool isTemporary, int destType, String name, ProviderConnection connection,
                                XmsPropertyContext props) : base(props, WmqDestination.propertyValidators)
        {
            // By the time this body runs, the base constructor has already taken props and the
            // validator table, so the Get/SetStringProperty calls below go through the populated
            // base property context.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqDestination_ctor(boolean,int,String,ProviderConnection,XMSPropertyContext)");

            this.destType = destType;   // d87081 replaced isQueue and isTopic
            this.isTemporary = isTemporary;
            // The cast requires the owner to be a WmqCommonConnection or null; any other
            // ProviderConnection type throws InvalidCastException here.
            this.connection = (WmqCommonConnection)connection;
            hasBeenDeleted = false;

            // With a null name no parsing happens, the parser keeps its own defaults, and only the
            // domain handling below applies.
            if (name != null)
            {
                // Assigning URI hands the raw destination string to the parser; QmName,
                // DestinationName and the parsed properties read below come from it.
                uriParser.URI = name;
                // Queue manager already present in the context (for example supplied through
                // props), used only when the parsed name carries none.
                String tempQmgr = GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
                // If the parsed queue manager is null or empty the context value is used,
                // otherwise the parsed one is trimmed. Example: a name with no queue manager and a
                // context value "QM1" gives "QM1"; a parsed " QM2 " gives "QM2".
                uriParser.QmName = (uriParser.QmName == null || uriParser.QmName == string.Empty) 
                                   ? tempQmgr : uriParser.QmName.Trim();
                SetStringProperty("XMSC_DESTINATION_NAME", uriParser.DestinationName);
                // The queue manager is written only when it is non-blank, so an empty result
                // leaves the context untouched.
                if (uriParser.QmName != null && uriParser.QmName.Trim().Length != 0)
                    SetStringProperty("XMSC_WMQ_QUEUE_MANAGER", uriParser.QmName);
                // Copies the extra properties the parser found in the name into this property
                // context.
                uriParser.GetPropsIntoPropertyContext(this);
                // Cleared after all parsed values are stored, so a destination fresh from its URI
                // counts as unchanged and the first ToURI call rebuilds from the parser's own
                // state.
                destBaseChanged = false;
                destPropsChanged = false;
            }
            // A known domain from the parser wins over the destType argument. Otherwise the parser
            // is told the caller's type, so URIs it builds later carry the caller's kind.
            int domain = uriParser.Domain;
            if (domain != ProviderConstants.PROVIDER_DESTINATION_TYPE_UNKNOWN)
                this.destType = domain;
            else
                uriParser.Domain = destType;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqDestination_ctor(boolean,int,String,ProviderConnection,XMSPropertyContext)");
        } // constructor

        /*****************************************************
        * "IProviderDestination" methods... SPI stuff as opposed to 
        * IDestination methods API.
        */


        /// <summary> 
        ///Method to determine if the destination is 
        ///	scoped by the connection passed 
        ///       </summary>
        public virtual bool IsScopedBy(WmqCommonConnection conn)
        {
            // Compares by calling Equals on the argument, so conn must not be null or a
            // NullReferenceException is thrown.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsScopedBy(WMQCommonConnection)", conn);

            bool result = conn.Equals(connection);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "IsScopedBy(WMQCommonConnection)", result);

            return result;
        }



        /**
         * hashing function... 
         */
        public override bool Equals(Object o)
        {
            // Compares in this order: runtime type, destination kind and temporariness, then the
            // cached name field, and only after all of these match lets the base class compare the
            // properties; any mismatch returns false early.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Equals(Object)");

            bool isEqual = false;
            try
            {
                // Null or a non-WmqDestination object is never equal.
                if (o == null || !(o is WmqDestination))
                {
                    return false;
                }

                WmqDestination dest = (WmqDestination)o;
                if (this.destType != dest.destType || this.isTemporary != dest.isTemporary)
                {
                    return false;
                }

                // Exactly one side having a null name means not equal; both null falls through to
                // the base comparison.
                if (this.name == null && dest.name != null
                    || this.name != null && dest.name == null)
                {
                    return false;
                }

                // Case-sensitive string comparison of the two names.
                if (this.name != null && !this.name.Equals(dest.name))
                {
                    return false;
                }

                // Reached only when kind, temporariness and name all agree; the base class decides
                // on the property contents.
                isEqual = base.Equals(o);

            }
            finally
            {
                // Runs on every exit, including the early returns, so the exit trace always pairs
                // with the entry trace.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Equals(Object)");

            }
            return isEqual;

        }


        public virtual void CheckAccess(WmqCommonConnection connection)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CheckAccess(WmqCommonConnection)");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CheckAccess(WmqCommonConnection)");
        }

        public override int GetHashCode()
        {
            // Hashing is left entirely to the base property context, so destType and name do not
            // feed the hash.
            return base.GetHashCode();
        }

        /// <summary> Parse a boolean as an object</summary>
        protected internal bool ParseBoolean(Object obj, String name)
        {

            // Accepts a bool as is. Strings "true"/"false" in any case and "1"/"0" are normalised
            // to the text of the matching bool; any other string goes straight to
            // Convert.ToBoolean, which throws FormatException unless it parses as a boolean.
            // Example: "1" becomes "True", then true.
            if (obj != null)
            {
                if (obj is Boolean)
                    return (Boolean)obj;
                if (obj is String)
                {
                    String s = obj as String;
                    // String.Compare with ignoreCase true, so "TRUE" and "True" also match; "1"
                    // and "0" are compared exactly.
                    if ((String.Compare(s, "true", true) == 0) || (s == "1"))
                        s = Convert.ToString(true);
                    else if ((String.Compare(s, "false", true) == 0) || (s == "0"))
                        s = Convert.ToString(false);
                    return Convert.ToBoolean(s);
                }
                // Any other non-null type fails, so a boxed int 1 is rejected even though the
                // string "1" is accepted.
                throw NewBadConvertException(obj, name, "Boolean", null, null);
            }
            // Null is never accepted; the NullReferenceException carries the property name as its
            // message.
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ParseBoolean(): Retrieved object is null - " + name);
            throw new NullReferenceException(name);
        }

        /// <summary> Parse a byte as an object</summary>
        protected internal byte ParseByte(Object obj, String name)
        {
            String s;

            // Accepts a byte as is, a bool as 0 or 1, and a decimal string; everything else
            // non-null gets the bad-conversion exception and null throws NullReferenceException
            // with the property name.
            if (obj != null)
            {
                if (obj is byte)
                    return (byte)obj;
                if (obj is Boolean)
                    return Convert.ToByte((bool)obj);
                if (obj is String)
                {
                    s = obj as String;
                    try
                    {
                        // A leading minus sign is parsed as sbyte (-128..127) and the bits reused
                        // as a byte, so "-1" becomes 255 and "-128" becomes 128 in the default
                        // unchecked context. An empty string fails on s[0] with
                        // IndexOutOfRangeException, which is traced and rethrown like any parse
                        // error.
                        if (s[0].CompareTo('-') == 0)
                            return (byte)Convert.ToSByte(s, 10);
                        // Without a sign the text must fit 0..255, so "256" throws
                        // OverflowException.
                        return Convert.ToByte(s, 10);
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseByte(): Invalid conversion: " + e);
                        // Bare throw keeps the original exception and stack trace; only a debug
                        // trace is added.
                        throw;
                    }
                }
                // Non-string, non-numeric types end here: the exception is built, traced and then
                // thrown.
                XMSException ex = NewBadConvertException(obj, name, "Byte", null, null);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseByte(): Invalid conversion: " + ex);
                throw ex;
            }
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ParseByte(): Retrieved object is null - " + name);
            throw new NullReferenceException(name);
        }

        /// <summary> Parse a byte array as an object</summary>
        protected internal byte[] ParseBytes(Object obj, String name)
        {
            // Only byte arrays pass, returned as the same array reference. Unlike the other Parse
            // helpers, null returns null instead of throwing.
            if (obj != null)
            {
                if (obj is byte[])
                    return (byte[])obj;
                throw NewBadConvertException(obj, name, "Byte[]", null, null);
            }
            return null;
        }

        /// <summary> Parse a signed byte as an object</summary>
        protected internal sbyte ParseSignedByte(Object obj, String name)
        {
            String s;
            sbyte v;

            // Accepts an sbyte as is, a bool as 0 or 1, and a base-10 string in -128..127; "200"
            // throws OverflowException, other types get the bad-conversion exception and null
            // throws NullReferenceException.
            if (obj != null)
            {
                if (obj is sbyte)
                    return (sbyte)obj;
                if (obj is Boolean)
                    return Convert.ToSByte((bool)obj);
                if (obj is String)
                {
                    s = obj as String;
                    try
                    {
                        // Convert.ToSByte with base 10 rejects anything outside the sbyte range,
                        // and the exception is rethrown after tracing.
                        v = Convert.ToSByte(s, 10);
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseSignedByte(): Invalid conversion: " + e);
                        throw;
                    }
                }
                else
                {
                    XMSException e = NewBadConvertException(obj, name, "SignedByte", null, null);
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseByte(): Invalid conversion: " + e);
                    throw e;
                }
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseSignedByte(): Retrieved object is null - " + name);
                throw new NullReferenceException(name);
            }
            return v;
        }

        /// <summary> Parse a double as an object</summary>
        protected internal double ParseDouble(Object obj, string name)
        {
            string s;
            double v;

            if (obj != null)
            {
                if (obj is double)
                    return (double)obj;
                else if (obj is float)
                    return (float)obj;
                else if (obj is string)
                {
                    s = obj as String;
                    try
                    {
                        v = Convert.ToDouble(s);
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + e);
                        throw;
                    }
                }
                else
                {
                    XMSException e = NewBadConvertException(obj, name, "Double", null, null);
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + e);
                    throw e;
                }
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseDouble(): Retrieved object is null - " + name);
                throw new NullReferenceException(name);
            }
            return v;
        }

        /// <summary> Parse a float as an object</summary>
        protected internal float ParseSingle(Object obj, String name)
        {
            String s;
            float v;

            // Only a float or a string is accepted; a boxed double fails with the bad-conversion
            // exception even when its value fits in a float.
            if (obj != null)
            {
                if (obj is float)
                    return (float)obj;
                else if (obj is String)
                {
                    s = obj as String;
                    try
                    {
                        // Convert.ToSingle on a string follows the current culture's number
                        // format.
                        v = Convert.ToSingle(s);
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParsSingle(): Invalid conversion: " + e);
                        throw;
                    }
                }
                else
                {
                    XMSException e = NewBadConvertException(obj, name, "Single", null, null);
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseSingle(): Invalid conversion: " + e);
                    throw e;
                }
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseSingle(): Retrieved object is null - " + name);
                throw new NullReferenceException(name);
            }
            return v;
        }

        /// <summary> Parse a int as an object</summary>
        protected internal int ParseInt32(Object obj, String name)
        {
            String s;
            int v;

            // Accepts int as is; parses strings with Convert.ToInt32; widens bool, byte and short;
            // casts the DeliveryMode and AcknowledgeMode enums to their numbers; turns a
            // System.Text.Encoding into an MQ CCSID through WmqCcsid. A boxed long is not in the
            // list, so it fails even when small, which matters because SetParsedValue uses this
            // for most integer properties.
            if (obj != null)
            {
                if (obj is int)
                    return (int)obj;
                else if (obj is String)
                {
                    s = obj as String;
                    try
                    {
                        // Convert.ToInt32 throws FormatException for non-numeric text and
                        // OverflowException outside the int range; both are rethrown after
                        // tracing.
                        v = Convert.ToInt32(s);
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseInt32(): Invalid conversion: " + e);
                        throw;
                    }
                }
                else if (obj is Boolean)
                    return Convert.ToInt32((bool)obj);
                else if (obj is byte)
                    return Convert.ToInt32((byte)obj);
                else if (obj is short)
                    return Convert.ToInt32((short)obj);
                else if (obj is DeliveryMode)
                    return (int)((DeliveryMode)obj);
                else if (obj is System.Text.Encoding)
                    return WmqCcsid.GetMqCcsid((Encoding)obj);
                else if (obj is AcknowledgeMode)
                    return (int)((AcknowledgeMode)(obj));
                else
                {
                    XMSException e = NewBadConvertException(obj, name, "Int32", null, null);
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt32(): Invalid conversion: " + e);
                    throw e;
                }
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseInt32(): Retrieved object is null - " + name);
                // Null gets an XMS exception of type NullReferenceException built from the
                // INVALID_NULL_VALUE message with the property name, not a bare
                // NullReferenceException as in the byte and boolean helpers.
                throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                               "INVALID_NULL_VALUE_CWSMQ0200",
                                               new object[] { name },
                                               null,
                                               this,
                                               tc,
                                               null);
            }
            return v;
        }

        /// <summary> Parse a long as an object</summary>
        protected internal long ParseInt64(Object obj, String name)
        {
            String s;
            long v;

            // Accepts long as is, parses strings with Convert.ToInt64, and widens bool, byte,
            // short and int, so timeToLive can be set from an int as well as a long.
            if (obj != null)
            {
                if (obj is long)
                    return (long)obj;
                else if (obj is String)
                {
                    s = obj as String;
                    try
                    {
                        v = Convert.ToInt64(s);
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseInt64(): Invalid conversion: " + e);
                        throw;
                    }
                }
                else if (obj is Boolean)
                    return Convert.ToInt64((bool)obj);
                else if (obj is byte)
                    return Convert.ToInt64((byte)obj);
                else if (obj is short)
                    return Convert.ToInt64((short)obj);
                else if (obj is int)
                    return Convert.ToInt64((int)obj);
                else
                {
                    XMSException e = NewBadConvertException(obj, name, "Int64", null, null);
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt34(): Invalid conversion: " + e);
                    throw e;
                }
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseInt64(): Retrieved object is null - " + name);
                throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                               "INVALID_NULL_VALUE_CWSMQ0200",
                                               new object[] { name },
                                               null,
                                               this,
                                               tc,
                                               null);
            }
            return v;
        }

        /// <summary> Parse a short as an object</summary>
        protected internal short ParseInt16(Object obj, String name)
        {
            String s;
            short v;

            // Accepts short as is, parses strings into -32768..32767, and widens bool and byte; an
            // int is not accepted even when small.
            if (obj != null)
            {
                if (obj is short)
                    return (short)obj;
                else if (obj is String)
                {
                    s = obj as String;
                    try
                    {
                        v = Convert.ToInt16(s);
                    }
                    catch(Exception e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseInt16(): Invalid conversion: " + e);
                        throw;
                    }
                }
                else if (obj is Boolean)
                    return Convert.ToInt16((bool)obj);
                else if (obj is byte)
                    return Convert.ToInt16((byte)obj);
                else
                {
                    XMSException e = NewBadConvertException(obj, name, "Int16", null, null);
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt16(): Invalid conversion: " + e);
                    throw e;
                }
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseInt16(): Retrieved object is null - " + name);
                throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                               "INVALID_NULL_VALUE_CWSMQ0200",
                                               new Object[] { name },
                                               null,
                                               this,
                                               tc,
                                               null);
            }
            return v;
        }

        /// <summary> Parse a string as an object</summary>
        protected internal string ParseString(Object obj, String name)
        {
            // A byte array becomes upper-case hex, two characters per byte. Example: {0x0A, 0xFF}
            // gives "0AFF".
            if (obj is byte[])
            {
                byte[] bytes = (byte[])obj;
                // 1073741823 is the largest length whose doubled value still fits the
                // StringBuilder capacity, which is an int.
                if (bytes.Length > 1073741823)
                {
                    XMSException e = NewBadConvertException(obj, name, "String", null, null);
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt16(): Invalid conversion: " + e);
                    throw e;
                }
                StringBuilder sbuf = new StringBuilder(bytes.Length * 2);
                char[] hexchar = {'0', '1', '2', '3', '4', '5', '6', '7',
                                 '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
                foreach (byte x in bytes)
                {
                    // First character is the high four bits of the byte, second the low four bits.
                    sbuf.Append(hexchar[((x & 0xff) >> 4)]);
                    sbuf.Append(hexchar[(x & 0x0f)]);
                }
                return sbuf.ToString();
            }
            // d76355: return null if the value is null instead of throwing a NPE
            string val = obj as string;
            if ((val == null) && (obj != null))
            {
                val = obj.ToString();
            }
            return val;
        }

        /// <summary> Build the exception for a value that cannot be converted</summary>
        internal XMSException NewBadConvertException(Object obj, String propName, String dType,
                                                     TraceComponent callerTc, String trcMsg)
        {
            // Builds, but does not throw, the INVALID_TYPE_CONVERSION exception whose inserts are
            // the property name, the actual type name and the target type name. obj must be
            // non-null, since its type is read; every caller in this class checks for null first.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "NewBadConvertException(obj, propName, dType, callerTc,trcMsg)");

            XMSException ex;
            try
            {
                String typeName;
                // Byte arrays are reported as "Byte[]"; other values use the runtime type's short
                // name, for example "Int64".
                if (obj is byte[])
                    typeName = "Byte[]";
                else
                    typeName = obj.GetType().Name;

                Type exceptionType = typeof(XMSException);
                // A non-null callerTc selects the overload that also passes this object and the
                // caller's trace component; every caller in this class passes null, so the shorter
                // overload is the one used.
                if (callerTc != null)
                    ex = (XMSException)XMSErrUtils.NewException(exceptionType,
                                                                "INVALID_TYPE_CONVERSION_CWSMQ0105",
                                                                new Object[] { propName, typeName, dType },
                                                                null,
                                                                this,
                                                                callerTc,
                                                                null);
                else
                    ex = (XMSException)XMSErrUtils.NewException(exceptionType,
                                                                "INVALID_TYPE_CONVERSION_CWSMQ0105",
                                                                new Object[] { propName, typeName, dType },
                                                                null,
                                                                null);
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "NewBadConvertException(obj, propName, dType, callerTc,trcMsg)");
            }
            return ex;
        }


        /// <summary>
        /// Get the destination name
        /// </summary>
        public String Name
        {
            get
            {
                // Once the field is non-null it is returned without rereading the property.
                if (this.name != null)
                    return this.name;
                try
                {
                    // On success the value is cached in the field; a null property value leaves
                    // the field null, so the next call reads the property again.
                    this.name = this.GetStringProperty("XMSC_DESTINATION_NAME");
                    return this.name;
                }
                catch (XMSException ex)
                {
                    // A failed read is traced and reported as null rather than thrown; nothing is
                    // cached, so a later call retries.
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, ex);
                    return null;
                }
            }
        }




        /// <summary>
        /// Get the NP_HIGH support indicator
        /// </summary>
        public bool NPHighSupported
        {
            // Plain flag; the same field also backs IsNPHighCheckDone.
            get { return supportsNPHigh; }
            set { supportsNPHigh = value; }
        }


        /// <summary>
        /// Is the destination a queue 
        /// </summary>
        public bool IsQueue
        {
            get
            {
                // Any destType other than 1 makes this false, so a destination of unknown domain
                // is neither a queue nor a topic.
                return (destType == 1);
            }
        }


        /// <summary>
        /// Is the destination a temporary dest
        /// </summary>
        public bool IsTemporary
        {
            get
            {
                return isTemporary;
            }
        }

        /// <summary>
        /// Get the domain name of the queue
        /// manager that this destination is
        /// defined on.
        /// </summary>
        public String QueueManagerName
        {
            // Plain field, separate from both the XMSC_WMQ_QUEUE_MANAGER property and
            // queueManager_; setting one does not change the others.
            get { return queueManagerName; }
            set { queueManagerName = value; }
        }

        /// <summary>
        /// Is the destination a topic
        /// </summary>
        public bool IsTopic
        {
            get
            {
                // True only for destType 2.
                return (destType == 2);
            }
        }



        /// <summary>
        /// Delete a temporary destination
        /// </summary>
        public virtual void Delete()
        {
            // Only temporary destinations can be deleted. The owning connection, if set, is asked
            // to remove the destination before the deleted flag is raised.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Delete()");

            try
            {
                // A permanent destination fails with an IllegalStateException built from message
                // XMSCMQ0003, with the name field as insert.
                if (!isTemporary)
                {
                    Exception e = XMSErrUtils.NewException(typeof(IllegalStateException), 
                                                           "XMSCMQ0003",
                                                           new Object[] { name },
                                                           null,
                                                           this,
                                                           tc,
                                                           null);
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, e);
                    throw e;
                }
                // Without an owner connection only the local flag changes. If
                // DeleteTemporaryDestination throws, the flag stays false because the exception
                // leaves before the assignment below.
                if (connection != null)
                    connection.DeleteTemporaryDestination(this);
                hasBeenDeleted = true;

            }
            finally
            {
                // Exit trace runs on both the success and the exception path.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Delete()");
            }
        }




        /// <summary>
        /// Render the destination as a URI string
        /// </summary>
        public virtual String ToURI()
        {
            // Rebuilds lazily: base changes first refresh the parser's name and queue manager,
            // property changes replace the parser's property set, and the URI text is recomputed
            // only when one of these happened or no text is cached. Example:
            // SetCachedValue("priority", 5) puts priority into destProps and raises
            // destPropsChanged, so the next call rebuilds; a second call returns the cached
            // string.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "toURI()");

            // Have either the base properties or other parsed properties changed?

            if (destBaseChanged)
            {
                // Yes - update the URI parser from the base props
                if (this.IsQueue)
                {
                // FOR QUEUES THE QUEUEMANAGER NAME IS USED -- FOR TOPICS IT IS IGNORED
                    String qmName = cachedRemoteQueueManager.value == null ? "" : cachedRemoteQueueManager.value.ToString();
                    // A null cached queue manager becomes an empty string before it reaches the
                    // parser.
                    uriParser.QmName = qmName;
                }
                // The cached destination name is copied for both queues and topics; null becomes
                // an empty string.
                String dest = cachedDestinationName.value == null ? "" : cachedDestinationName.value.ToString();
                uriParser.DestinationName = dest;
                destBaseChanged = false;
                // Dropping the cached text forces the else-branch below to rebuild even if no
                // other property changed.
                parsedUri = null;
            }

            // - from the "destProps" map
            if (destPropsChanged)
            {
                // The parser's whole property set is replaced by destProps, which holds only
                // non-default cached values and unknown keys.
                uriParser.Props = destProps;
                destPropsChanged = false;
                // The parser rebuilds the URI from its current name, queue manager and properties.
                parsedUri = uriParser.URI;
            }
            else if (parsedUri == null)
            {
                // Reached after a base-only change, or on the first call for a destination whose
                // state has not changed since construction.
                parsedUri = uriParser.URI;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "toURI()", parsedUri);

            // The same string is returned on later calls until a change flag is raised again.
            return parsedUri;
        }




        /** R Parent methods */
 
        /// <summary>
        /// Copy the properties from another destination
        /// </summary>
        public void CopyProperties(ProviderDestination fromDest)
        {
            // The cast requires fromDest to be a WmqDestination; any other ProviderDestination
            // throws InvalidCastException. The copying itself is done by the base property
            // context.
            base.CopyProperties((WmqDestination)fromDest);
        }

        /**
        * Checks whether the NPHigh check has been performed for this destination.
        * 
        * @return boolean This value is true if xxxxxCheckDone has been performed.
        *
        */
        public bool IsNPHighCheckDone()
        {
       	    // Returns the same field that the NPHighSupported property reads and writes.
       	    return this.supportsNPHigh;
        }
        

        /**
         * 
         * return is destination member has been deleted?
         */
        public bool IsDeleted()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsDeleted()");

            // A temporary destination reports the flag set by Delete; a permanent one always
            // reports false. The last trace argument records which path was taken.
            if (isTemporary)
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsDeleted()", hasBeenDeleted, 1);

                return hasBeenDeleted;
            }
            else
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsDeleted()", false, 2);

                return false;
            }
        }


        /***************************************************
        ** These are the private methods...
        ***************************************************/
        private void InitialiseDefaultCacheProperties()
        {

            // Builds every cache entry with its default value. Each CacheProperty starts with
            // exists set, so GetCachedValue and ContainsCachedValue see the defaults before
            // anything is set. Only the destination name and the queue manager are flagged as base
            // properties, which route changes to destBaseChanged instead of destProps.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "InitialiseDefaultCacheProperties()");

            // Base property whose default is null yet still counts as existing, so GetCachedValue
            // returns null for it both before it is set and after it is cleared.
            cachedDestinationName = new CacheProperty("XMSC_DESTINATION_NAME", null, true);
            cachedPriority = new CacheProperty("priority", -2, false);
            // URI name "persistence" differs from the canonical "deliveryMode"; CheckForURIChange
            // keys destProps by this URI name.
            cachedDeliveryMode = new CacheProperty("deliveryMode", "persistence",
                                                   -2, false);
            // URI name "expiry" differs from the canonical "timeToLive".
            cachedTimeToLive = new CacheProperty("timeToLive", "expiry", -2, false);
            // Every entry below uses its canonical name as its URI name, and its default value is
            // the reference CheckForURIChange compares against by ToString text.
            cachedCCSID = new CacheProperty("CCSID", 1208, false);
            cachedDestDescription = new CacheProperty("destDescription", null, false);
            cachedEncoding = new CacheProperty("encoding", 546, false);
            cachedFailIfQuiesce = new CacheProperty("failIfQuiesce", 1, false);
            cachedMessageContext = new CacheProperty("mdMessageContext", 0, false);
            cachedMdWriteEnabled = new CacheProperty("mdWriteEnabled", false, false);
            cachedMdReadEnabled = new CacheProperty("mdReadEnabled", false, false);
            cachedMessageBodyStyle = new CacheProperty("messageBody", 2, false);
            cachedPutAsyncAllowed = new CacheProperty("putAsyncAllowed", -1, false);
            cachedReadAheadAllowed = new CacheProperty("readAheadAllowed", -1, false);
            cachedReadAheadClosePolicy = new CacheProperty("readAheadClosePolicy", 2, false);
            cachedTargetClient = new CacheProperty("targetClient", 0, false);
            cachedWildcardFormat = new CacheProperty("wildcardFormat", 0, false);
            // The "version" entry defaults to 7; it has no validator registered in the static
            // table.
            cachedVersion = new CacheProperty("version", 7, false);
            cachedReceiveCCSID = new CacheProperty("receiveCCSID", 1208, false);
            cachedReceiveConversion = new CacheProperty("receiveConversion", 1, false);
            // Second base property; its empty-string default is what ToURI passes to the parser
            // for a queue when nothing else was set.
            cachedRemoteQueueManager = new CacheProperty("XMSC_WMQ_QUEUE_MANAGER", "", true);

            // Default queue names for the broker subscriber queues; they pass the prefix rules of
            // their own validators.
            cachedBrokerCCDurSubQ = new CacheProperty("brokerCCDurSubQueue", "SYSTEM.JMS.D.CC.SUBSCRIBER.QUEUE", false);
            cachedBrokerDurSubQ = new CacheProperty("XMSC_WMQ_BROKER_DUR_SUBQ", "SYSTEM.JMS.D.SUBSCRIBER.QUEUE", false);
            cachedBrokerPubQ = new CacheProperty("XMSC_WMQ_BROKER_PUBQ", "", false);
            cachedBrokerPubQQMgr = new CacheProperty("XMSC_WMQ_BROKER_PUBQ_QMGR", "", false);
            cachedBrokerVersion = new CacheProperty("brokerVersion", 0, false);
            // Default -1 for multicast, one of the values its validator accepts (0, -1, 3, 5 and
            // 7).
            cachedMulticast = new CacheProperty("multicast", -1, false);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "InitialiseDefaultCacheProperties()");

        }

        public virtual bool ContainsAnyWildcard()
        {
            // Asks the parser whether the destination name holds any wildcard, passing the broker
            // version so the parser can judge by the syntax that version uses.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ContainsAnyWildcard()");

            bool containswc = false;
            int brokVersion = 0;
            try
            {
                // If the property cannot be read as an int, the XMSException is traced and version
                // 0 is used instead of failing.
                brokVersion = this.GetIntProperty("brokerVersion");
            }
            catch (XMSException e) { if (tc.DebugEnabled) Tr.Exception(tc, e); }

            containswc = uriParser.ContainsAnyWildcard(brokVersion);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ContainsAnyWildcard()", containswc);

            return containswc;
        }


        public virtual bool ContainsWildcard()
        {
            // Unlike ContainsAnyWildcard this passes no broker version; the parser decides alone.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ContainsWildcard()");

            bool containswc = false;

            containswc = uriParser.ContainsWildcard();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ContainsWildcard()", containswc);

            return containswc;
        }



        /**
         * PropertyContext overrides ...
         * maps to Cached durable properties...
         */

        /**
         * 
         * GetCachedValue
         * 
         * ACEESSOR
         */
        public override Object GetCachedValue(string key)
        {
            // Builds the default cache on first use, then returns the value of a known entry that
            // still exists. Unknown keys, cleared entries and entries holding null all give null,
            // so the result cannot tell these cases apart; ContainsCachedValue can.
            Object v = null;
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetCachedValue(Object)", key);

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            // Lookup is by exact canonical name; an admin alias such as "PRIORITY" finds nothing
            // and gives null.
            CacheProperty property = FindCacheProperty(key);
            if (property != null && property.exists)
                v = property.value;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetCachedValue(Object)", key, v);
            return v;
        }


        /**
         * setCachedValue ...
         * 
         * MUTATOR
         * 
         * set a property value and store it
         * 
         **/
        public override bool SetCachedValue(String key, Object value)
        {
            // Routes the value one of three ways: a known cached property stores it, a base one
            // raises destBaseChanged and any other records it through CheckForURIChange and raises
            // destPropsChanged; an unknown key other than the three connection/admin-object keys
            // is stored as text in destProps. The return value is true only for known cached
            // properties.
            bool result = false;
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetCachedValue(String, Object)", key, value);

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            CacheProperty property = FindCacheProperty(key);
            if (property != null)
            {
                // The Value setter also marks the entry as existing, even for a null value.
                property.Value = value;
                // Destination name and queue manager are rebuilt into the URI by ToURI from the
                // cache, not through destProps.
                if (property.baseProperty)
                {
                    // Base property changed requires URI to be rebuilt 
                    destBaseChanged = true;
                }
                else
                {
                    // If we are overwriting a previous value from destProps with a 
                    // non-defaulted one, need to update destProps URI. 
                    Object defaultObj = property.defaultValue;
                    // Example: setting priority to 5 against the default -2 stores
                    // destProps["priority"] = 5; setting it back to -2 compares "-2" with "-2" and
                    // removes the entry. For deliveryMode the key used is "persistence".
                    CheckForURIChange(property.uriName, value, (defaultObj == null) ? null : defaultObj.ToString());
                    destPropsChanged = true;
                }
                result = true;
            }
            else if (!key.Equals("XMSC_CONNECTION_TYPE_NAME") &&
                     !key.Equals("XMSC_CONNECTION_TYPE") &&
                     !key.Equals("XMSC_ADMIN_OBJECT_TYPE"))
            {

                // Unknown keys are not cached anywhere else; destProps is their only store and the
                // result stays false.
                if (destProps == null)
                    destProps = new Hashtable();

                // Stored as its ToString text, or as a null entry, so the parser receives unknown
                // properties as strings; a cached property set through CheckForURIChange keeps its
                // original object instead.
                destProps[key] = (value == null) ? null : value.ToString();
                destPropsChanged = true;
            }

            // Also set the fields that control the various behaviours.
            SetParsedValue(key, value);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetCachedValue(String, Object)");
            // Called for every key, known or not; keys it does not list leave the typed fields
            // alone. If the value cannot be converted, the exception leaves after the cache or
            // destProps has already been updated.
            return result;
        }


        /**
         * ClearCachedValue ...
         * 
         * emulates setting to null ... 
         * 
         */
        public override void ClearCachedValue(String key)
        {
            // Builds the cache on first use, then clears a known entry so it reports no value and
            // no longer counts as existing; for a base property the URI base is marked for
            // refresh.
            if (tc.EntryEnabled)
                Tr.Entry(tc, " ClearCachedValue(String)", key);

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            CacheProperty property = FindCacheProperty(key);
            if (property != null)
            {
                property.Clear();
                if (property.baseProperty)
                    destBaseChanged = true;
            }

            // Raised for every key, known or not, so the next ToURI hands destProps to the parser
            // again and rebuilds the URI text.
            destPropsChanged = true;

            if (tc.EntryEnabled)
                Tr.Exit(tc, " ClearCachedValue(String)");

        }


        /**
        * getCachedValueAll
        * 
        * This will return all default cached properties,
        * and locally modified ones... 
        */
        public override void GetCachedValueAll(Hashtable props)
        {
            // Copies every cache entry that still exists into props under its canonical name,
            // overwriting any value props already holds for that key. Cleared entries are left
            // out, and keys that live only in destProps are not included.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetCachedValueAll(Hashtable)");

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            // Defaults count as existing, so on a fresh destination all entries are copied,
            // including the destination name with its null default.
            if (cachedDestinationName.exists) props[cachedDestinationName.name] = cachedDestinationName.value;
            if (cachedPriority.exists) props[cachedPriority.name] = cachedPriority.value;
            if (cachedDeliveryMode.exists) props[cachedDeliveryMode.name] = cachedDeliveryMode.value;
            if (cachedTimeToLive.exists) props[cachedTimeToLive.name] = cachedTimeToLive.value;
            if (cachedCCSID.exists) props[cachedCCSID.name] = cachedCCSID.value;
            if (cachedDestDescription.exists) props[cachedDestDescription.name] = cachedDestDescription.value;
            if (cachedEncoding.exists) props[cachedEncoding.name] = cachedEncoding.value;
            if (cachedFailIfQuiesce.exists) props[cachedFailIfQuiesce.name] = cachedFailIfQuiesce.value;
            if (cachedMessageContext.exists) props[cachedMessageContext.name] = cachedMessageContext.value;
            if (cachedMdWriteEnabled.exists) props[cachedMdWriteEnabled.name] = cachedMdWriteEnabled.value;
            if (cachedMdReadEnabled.exists) props[cachedMdReadEnabled.name] = cachedMdReadEnabled.value;
            if (cachedMessageBodyStyle.exists) props[cachedMessageBodyStyle.name] = cachedMessageBodyStyle.value;
            if (cachedPutAsyncAllowed.exists) props[cachedPutAsyncAllowed.name] = cachedPutAsyncAllowed.value;
            if (cachedReadAheadAllowed.exists) props[cachedReadAheadAllowed.name] = cachedReadAheadAllowed.value;
            if (cachedReadAheadClosePolicy.exists) props[cachedReadAheadClosePolicy.name] = cachedReadAheadClosePolicy.value;
            if (cachedTargetClient.exists) props[cachedTargetClient.name] = cachedTargetClient.value;
            if (cachedWildcardFormat.exists) props[cachedWildcardFormat.name] = cachedWildcardFormat.value;
            if (cachedVersion.exists) props[cachedVersion.name] = cachedVersion.value;
            if (cachedReceiveCCSID.exists) props[cachedReceiveCCSID.name] = cachedReceiveCCSID.value;
            if (cachedReceiveConversion.exists) props[cachedReceiveConversion.name] = cachedReceiveConversion.value;
            if (cachedRemoteQueueManager.exists) props[cachedRemoteQueueManager.name] = cachedRemoteQueueManager.value;
            if (cachedBrokerCCDurSubQ.exists) props[cachedBrokerCCDurSubQ.name] = cachedBrokerCCDurSubQ.value;
            if (cachedBrokerDurSubQ.exists) props[cachedBrokerDurSubQ.name] = cachedBrokerDurSubQ.value;
            if (cachedBrokerPubQ.exists) props[cachedBrokerPubQ.name] = cachedBrokerPubQ.value;
            if (cachedBrokerPubQQMgr.exists) props[cachedBrokerPubQQMgr.name] = cachedBrokerPubQQMgr.value;
            if (cachedBrokerVersion.exists) props[cachedBrokerVersion.name] = cachedBrokerVersion.value;
            if (cachedMulticast.exists) props[cachedMulticast.name] = cachedMulticast.value;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetCachedValueAll(Hashtable)");

        }




        /**
        * clearCachedValueAll
        * 
        * clears Cached default properties
        */
        public override void ClearCachedValueAll()
        {
            // Builds the cache first so there is something to clear, then clears every entry.
            // Afterwards GetCachedValue returns null and ContainsCachedValue returns false for
            // every cached key; defaults are not restored until an entry is set again.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ClearCachedValueAll()");

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }
            cachedDestinationName.Clear();
            cachedDeliveryMode.Clear();
            cachedEncoding.Clear();
            cachedCCSID.Clear();
            cachedTargetClient.Clear();
            cachedPriority.Clear();
            cachedDestDescription.Clear();
            cachedFailIfQuiesce.Clear();
            cachedPutAsyncAllowed.Clear();
            cachedReadAheadAllowed.Clear();
            cachedReadAheadClosePolicy.Clear();
            cachedWildcardFormat.Clear();
            cachedTimeToLive.Clear();
            cachedMessageContext.Clear();
            cachedMdWriteEnabled.Clear();
            cachedMdReadEnabled.Clear();
            cachedMessageBodyStyle.Clear();
            cachedRemoteQueueManager.Clear();
            cachedBrokerCCDurSubQ.Clear();
            cachedBrokerDurSubQ.Clear();
            cachedBrokerPubQ.Clear();
            cachedBrokerPubQQMgr.Clear();
            cachedBrokerVersion.Clear();
            cachedMulticast.Clear();
            cachedVersion.Clear();
            cachedReceiveCCSID.Clear();
            cachedReceiveConversion.Clear();
      
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ClearCachedValueAll()");
        }



        /**
         * containsCachedValue
         * 
         * returns true/false if the property value has a value...
         * 
         */
        public override bool ContainsCachedValue(String key)
        {

            // True only for a known key whose entry still exists. Defaults count, so "priority" on
            // a fresh destination gives true although it was never set, while an admin alias such
            // as "PRI" gives false because lookup is by canonical name.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ContainsCachedValue(String)", key);

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            bool b = false;
            CacheProperty property = FindCacheProperty(key);
            if (property != null && property.exists)
                b = true;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ContainsCachedValue(String)");

            return b;
        }





        /**
        * FindCacheProperty
        * 
        * Find the cache property, given a name ...
        * shouldn't include any client mode defaults here, 
        * these will be set at destination opentime
        * depending on constructor / client mode 
        */
        private CacheProperty FindCacheProperty(String key)
        {
            // Exact, case-sensitive match of the key against each entry's canonical name, giving
            // null when nothing matches. It reads the cached fields directly, so the cache must
            // already be built, and a null key throws NullReferenceException; every caller in this
            // class builds the cache before calling.
            CacheProperty p = null;

            if (tc.EntryEnabled)
                Tr.Entry(tc, "FindCacheProperty(String)", key);

            // The chain tests entries one by one and stops at the first match; each canonical name
            // is distinct, so order does not change the result.
            if (key.Equals(cachedDestinationName.name)) p = cachedDestinationName;
            else
                if (key.Equals(cachedPriority.name)) p = cachedPriority;
                else
                    if (key.Equals(cachedDeliveryMode.name)) p = cachedDeliveryMode;
                    else
                        if (key.Equals(cachedTimeToLive.name)) p = cachedTimeToLive;
                        else
                            if (key.Equals(cachedTargetClient.name)) p = cachedTargetClient;
                            else
                                if (key.Equals(cachedEncoding.name)) p = cachedEncoding;
                                else
                                    if (key.Equals(cachedCCSID.name)) p = cachedCCSID;
                                    else
                                        if (key.Equals(cachedDestDescription.name)) p = cachedDestDescription;
                                        else
                                            if (key.Equals(cachedFailIfQuiesce.name)) p = cachedFailIfQuiesce;
                                            else
                                                if (key.Equals(cachedPutAsyncAllowed.name)) p = cachedPutAsyncAllowed;
                                                else
                                                    if (key.Equals(cachedReadAheadAllowed.name)) p = cachedReadAheadAllowed;
                                                    else
                                                        if (key.Equals(cachedReadAheadClosePolicy.name)) p = cachedReadAheadClosePolicy;
                                                        else
                                                            if (key.Equals(cachedWildcardFormat.name)) p = cachedWildcardFormat;
                                                            else
                                                                if (key.Equals(cachedMessageContext.name)) p = cachedMessageContext;
                                                                else
                                                                    if (key.Equals(cachedMdWriteEnabled.name)) p = cachedMdWriteEnabled;
                                                                    else
                                                                        if (key.Equals(cachedMdReadEnabled.name)) p = cachedMdReadEnabled;
                                                                        else
                                                                            if (key.Equals(cachedMessageBodyStyle.name)) p = cachedMessageBodyStyle;
                                                                            else
                                                                                if (key.Equals(cachedRemoteQueueManager.name)) p = cachedRemoteQueueManager;
                                                                                else
                                                                                    if (key.Equals(cachedBrokerCCDurSubQ.name)) p = cachedBrokerCCDurSubQ;
                                                                                    else
                                                                                        if (key.Equals(cachedBrokerDurSubQ.name)) p = cachedBrokerDurSubQ;
                                                                                        else
                                                                                            if (key.Equals(cachedBrokerPubQ.name)) p = cachedBrokerPubQ;
                                                                                            else
                                                                                                if (key.Equals(cachedBrokerPubQQMgr.name)) p = cachedBrokerPubQQMgr;
                                                                                                else
                                                                                                    if (key.Equals(cachedBrokerVersion.name)) p = cachedBrokerVersion;
                                                                                                    else
                                                                                                        if (key.Equals(cachedMulticast.name)) p = cachedMulticast;
                                                                                                        else
                                                                                                            if (key.Equals(cachedVersion.name)) p = cachedVersion;
                                                                                                            else
                                                                                                                if (key.Equals(cachedReceiveCCSID.name)) p = cachedReceiveCCSID;
                                                                                                                else
                                                                                                                    if (key.Equals(cachedReceiveConversion.name)) p = cachedReceiveConversion;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "FindCacheProperty(String)");

            return p;
        }

        /// <summary>
        /// Keeps the typed fields in step with the cache. Keys are matched exactly against
        /// canonical names, and each value goes through the matching Parse helper, so the accepted
        /// types are those helpers' types: "priority" with "7" gives 7, while a boxed long 7 throws
        /// the bad-conversion exception. Keys not listed here, including the broker properties,
        /// change no field.
        /// </summary>
        internal void SetParsedValue(String key, Object value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetParsedValue(String, Object)", key, value);

            // A null value throws here through ParseInt32; only the queue manager branch at the
            // end accepts null, through ParseString.
            if (key.Equals("priority"))
                priority_ = ParseInt32(value, key);
            else
                if (key.Equals("deliveryMode"))
                    deliveryMode_ = ParseInt32(value, key);
                else
                    if (key.Equals("timeToLive"))
                        timeToLive_ = ParseInt64(value, key);
                    else
                        if (key.Equals("targetClient"))
                            targetClient_ = ParseInt32(value, key);
                        else
                            if (key.Equals("encoding"))
                                encoding_ = ParseInt32(value, key);
                            else
                                if (key.Equals("CCSID"))
                                    ccsid_ = ParseInt32(value, key);
                                else
                                    if (key.Equals("failIfQuiesce"))
                                        failIfQuiesce_ = ParseInt32(value, key);
                                    else
                                        if (key.Equals("putAsyncAllowed"))
                                            putAsyncAllowed_ = ParseInt32(value, key);
                                        else
                                            if (key.Equals("readAheadAllowed"))
                                                readAheadAllowed_ = ParseInt32(value, key);
                                            else
                                                if (key.Equals("readAheadClosePolicy"))
                                                    readAheadClosePolicy_ = ParseInt32(value, key);
                                                else
                                                    if (key.Equals("wildcardFormat"))
                                                        wildCardFormat_ = ParseInt32(value, key);
                                                    else
                                                        if (key.Equals("mdMessageContext"))
                                                            mqmdMessageContext_ = ParseInt32(value, key);
                                                        else
                                                            if (key.Equals("mdWriteEnabled"))
                                                                mqmdWriteEnabled_ = ParseBoolean(value, key);
                                                            else
                                                                if (key.Equals("mdReadEnabled"))
                                                                    mqmdReadEnabled_ = ParseBoolean(value, key);
                                                                else
                                                                    if (key.Equals("messageBody"))
                                                                        messageBody_ = ParseInt32(value, key);
                                                                    else
                                                                        if (key.Equals("XMSC_WMQ_QUEUE_MANAGER"))
                                                                            queueManager_ = ParseString(value, key);

            // Exit trace only when no conversion threw above.
            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetParsedValue(String, Object)");
        }

        /// <summary>
        /// Keeps destProps holding only non-default values: a value equal to its default removes
        /// the entry and any other value stores it under the URI name. Example: CCSID set to 1208
        /// matches the default "1208" and is removed; CCSID 1000 is stored as destProps["CCSID"] =
        /// 1000.
        /// </summary>
        private void CheckForURIChange(String propName, Object val, String defaultVal)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CheckForURIChange(String,Object,String)", propName, val, defaultVal);

            // Created on first need, so SetCachedValue can reach here before any unknown key has
            // created the map.
            if (destProps == null)
                destProps = new Hashtable();

            // The reference test covers a null value against a null default; the ToString
            // comparison lets a boxed number match its default text, so 5 and the string "5" count
            // as the same.
            if (val == (Object)defaultVal || (val != null && val.ToString().Equals(defaultVal)))
            {
                // remove the property from destProps as it is set to its default again
                destProps.Remove(propName);
            }
            else
            {
                // The value is kept as the original object, not converted to text.
                destProps[propName] = val;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CheckForURIChange(String,Object,String)");
        }



        /// <summary> map from app-interface to internal values</summary>
        /// 
        public override Object MapFromCanonical(String keyIn, Object valueIn)
        {
            // Looks up the validator under keyIn, which can be any registered alias, and returns
            // only the Value part of what FromCanonical produces; the translated name is dropped.
            // A key without a validator, or an empty table, returns the input value unchanged.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MapFromCanonical(String,Object)", keyIn, valueIn);

            if (propertyValidators.Count > 0)
            {
                WmqStandardValidators.WmqPropertyValidator validator = (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];
                if (validator != null)
                {
                    // since fromCanonical returns the translated name, it must first extract the "Value" field
                    Object temp = validator.FromCanonical(keyIn, valueIn).Value;
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "MapFromCanonical(String,Object)", temp, 1);

                    return temp;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "MapFromCanonical(String,Object)", valueIn, 2);

                // Unknown keys such as application-defined names pass through with their value
                // untouched.
                return valueIn;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MapFromCanonical(String,Object)", valueIn, 3);

            return valueIn;

        }



        /// <summary> map to internal CannonicalName </summary>
        public override String GetCanonicalKey(String keyIn)
        {
            // Turns any registered alias into its canonical name by asking the alias's validator
            // for the canonical-domain name. Each validator here stores that name in domainNames
            // under the canonical domain, for example "priority" for the validator found under
            // "PRI". A key with no validator is returned unchanged.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetCanonicalKey(String)", keyIn);

            if (propertyValidators.Count > 0)
            {
                WmqStandardValidators.WmqPropertyValidator validator = (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];
                if (validator != null)
                {
                    String result = validator.GetDomainName(
                                      WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "GetCanonicalKey(String)", result, 1);

                    return result;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetCanonicalKey(String)", keyIn, 2);
                // Unknown keys are treated as already canonical.
                return keyIn;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetCanonicalKey(String)", keyIn, 3);
            return keyIn;
        }



        /// <summary> map to Canonical from internal CachedProperty</summary>
        public override ArrayList MapToCanonical(String keyIn, Object valueIn)
        {
            // Returns a two-element list: the canonical key first, then the value translated by
            // the validator. Without a validator both come back unchanged. The list is
            // synchronized and its capacity of 10 is only an initial size.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MapToCanonical(String,Object)", keyIn, valueIn);

            // new synchronized array [nameOfProperty, valueOfProperty]
            ArrayList list = ArrayList.Synchronized(new ArrayList(10));
            if (propertyValidators.Count > 0)
            {
                WmqStandardValidators.WmqPropertyValidator validator = (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];
                if (validator != null)
                {
                    // The validator supplies both the canonical name and the converted value in
                    // one result object.
                    WmqPropertyValidatorDataType output = validator.ToCanonical(keyIn, valueIn);
                    list.Add(output.Name); // key in canonical form
                    list.Add(output.Value); // value translated if appropriate
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "MapToCanonical(String,Object)", list, 1);

                    return list;
                }
                list.Add(keyIn);
                list.Add(valueIn);
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "MapToCanonical(String,Object)", list, 2);

                return list;
            }

            list.Add(keyIn);
            list.Add(valueIn);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "MapToCanonical(String,Object)", list, 3);

            return list;
        }


        /**
         * PropertyValidator implementation:
         * this governs the validation of properties 
         * types and values via the canonical names ... 
         */
        public override bool ValidateProperty(String name, Object value)
        {
            // Finds the validator registered under the name and asks it to check the value against
            // the base class's property context. A property with no validator, an empty table, or
            // validation switched off all count as valid. Most validators return false for a wrong
            // type or unparseable text but throw an XMSCMQ0004 exception for a number outside the
            // allowed range.
            bool isPropValid = false;
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ValidateProperty(String,Object)", name, value);

            if (validationEnabled && propertyValidators.Count > 0)
            {
                Object propVal = propertyValidators[name];
                if (propVal != null)
                {
                    // xmsPropertyContext is passed as the parent, so validators can read other
                    // properties if they need to.
                    isPropValid = ((WmqStandardValidators.WmqPropertyValidator)propVal).Validate(value, xmsPropertyContext);
 
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ValidateProperty(String,Object)", isPropValid, 1);

                    return isPropValid;
                }
                // Logged without a trace guard, then treated as valid.
                Tr.Debug(tc,
                      "Unable to find validator for property " + name + " - skipping validation");

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ValidateProperty(String,Object)", true, 2);

                return true;
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ValidateProperty(String,Object)", true, 3);

            return true;
        }


        /// <summary>
        /// CrossPropertyValidate ...
        /// go through every registered property validator
        /// and collect the names of the properties that fail
        /// </summary>
        public override String CrossPropertyValidate()
        {
            // Runs every registered validator's cross-property check against the property context
            // and collects the keys that fail. Because each alias has its own validator, one
            // failing setting can be listed several times, for example "readAheadAllowed,
            // READAHEADALLOWED, RAALD", in whatever order the Hashtable enumerates. Returns null
            // when nothing fails.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CrossPropertyValidate()");

            bool xpropOK = true;
            // Failing keys are appended with a trailing ", " each, which is cut off once at the
            // end.
            String badProperty = "";
            if (propertyValidators.Count > 0)
            {
                IEnumerator keys = propertyValidators.Keys.GetEnumerator();
                while (keys.MoveNext())
                {
                    Object key = keys.Current;
                    Object validator = propertyValidators[key];
                    if (validator != null)
                    {
                        // Starts true, so a validator that throws an XMSException is traced,
                        // warned about, and then counted as passing.
                        bool valid = true;
                        try
                        {
                            valid = ((WmqStandardValidators.WmqPropertyValidator)validator).CrossPropertyValidate(xmsPropertyContext);
                        }
                        catch (XMSException e)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, e);

                            if (tc.AuditEnabled)
                                Tr.Warning(tc, "CrossPropertyValidate()", e);
                        }
                        if (valid == false)
                        {
                            xpropOK = false;
                            badProperty = badProperty + key.ToString() + ", ";
                        }
                    }
                }
            }
            if (xpropOK)
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate()", null, 1);

                return null;
            }

            // Removes the last ", "; for a single failing key "priority, " gives "priority".
            String s = badProperty.Substring(0, badProperty.Length - 2);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "CrossPropertyValidate()", s, 2);

            return s;
        }



        /*******************************************************
        ************** INNER CLASSES ****************************/

        /**
         * 
         */
        [Serializable]
        internal class WmqAdminObjectPropertyValidator : WmqStandardValidators.WmqTrivialPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqAdminObjectPropertyValidator(int domain) : base(domain)
            {
                // Only the canonical name is set; this property has no admin or short admin
                // spelling.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_ADMIN_OBJECT_TYPE";
            }

            /// <summary>
            /// Map the key and value to their canonical form.
            /// </summary>
            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, Object valueIn)
            {
                return base.ToCanonical(keyIn, valueIn);
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqCCSIDPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqCCSIDPropertyValidator(int domain)
                : base(domain)
            {
                // Admin and canonical names are both "CCSID"; the short admin name is "CCS".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "CCSID";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "CCS";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "CCSID";
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Text is parsed as an int first; text that is not a number or overflows gives
                // false rather than an exception.
                if (value is String)
                {
                    try
                    {
                        value = Int32.Parse((String)value);
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                        return false;
                    }
                }
                // Ints and longs are checked; any other type, such as short or double, falls
                // through to false.
                if (value is int || value is long)
                {
                    int tempCCSID;
                    // Convert.ToInt32 throws OverflowException for a long outside the int range,
                    // which the XMSException catch below does not handle.
                    if (value is long)
                        tempCCSID = Convert.ToInt32(value);
                    else
                        tempCCSID = (int)value;

                    // A codeset of 0 can be supplied to override the default of UTF
                    // 16. This is effictively a 'do nothing' setting agreed with the
                    // MQ Messages client team.
                    try
                    {
                        // Negative values are rejected with an XMSCMQ0004 exception naming the
                        // property and the value; 0 and any positive number pass.
                        if (tempCCSID < 0)
                        {
                            Hashtable inserts = new Hashtable();
                            inserts["XMSC_INSERT_PROPERTY"] = "CCSID";
                            inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempCCSID);

                            Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                                   inserts);
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            throw e;
                        }
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        // Values from 0 upward, including 0, are accepted without checking them
                        // against any list of known codesets.
                        return true;
                    } // END try
                    catch (XMSException e)
                    {
                        // Only adds tracing before rethrowing the same exception.
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);

                        throw;
                    } // END catch
                } // END if (value is int//long)

                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);

                return false;
            }


            public override bool CrossPropertyValidate(Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "CrossPropertyValidate(Object)", parent);

                // Fails when CCSID is anything but 1208 while the connection mode is 0. Example:
                // 1208 passes in every mode; 1000 fails in mode 0 and passes in other modes.
                if ((((XmsPropertyContext)parent).GetIntProperty("CCSID") != 1208)
                      && (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE")
                           == 0))
                {
                    if (WmqDestination.tc.EntryEnabled)
                        Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", false, 1);
                    return false;
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 2);
                return true;
            }



            /// <summary>
            /// Map the key and value to their canonical form.
            /// </summary>
            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, Object valueIn)
            {
                return base.ToCanonical(keyIn, valueIn);
            }



        } // class CCSIDPropertyValidator


        /**
         * 
         */
        [Serializable]
        internal class WmqConnectionTypeNamePropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqConnectionTypeNamePropertyValidator(int domain) : base(domain)
            {
                // String property with only a canonical name; all checking comes from the base
                // string validator.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_CONNECTION_TYPE_NAME";
            }

            /// <summary>
            /// Map the key and value to their canonical form.
            /// </summary>
            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, Object valueIn)
            {
                return base.ToCanonical(keyIn, valueIn);
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqConnectionTypePropertyValidator : WmqStandardValidators.WmqIntPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqConnectionTypePropertyValidator(int domain)
                : base(domain)
            {
                // Integer property with only a canonical name; checking comes from the base int
                // validator.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_CONNECTION_TYPE";
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqDestDescriptionPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqDestDescriptionPropertyValidator(int domain)
                : base(domain)
            {
                // Free-text description with admin, short admin and canonical names; the base
                // string validator does the checking.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "DESCRIPTION";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "DESC";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "destDescription";
            }
        }
        /**
         * 
         */
        [Serializable]
        internal class WmqQueueManagerNamePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Compiled once and shared by every instance of this validator.
            /// </summary>
            private static Regex qmgrRegEx = new Regex(@"[A-Za-z0-9/._%]*");  // d76355

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqQueueManagerNamePropertyValidator(int domain) : base(domain)
            {
                // Only the canonical name is set; the queue manager is registered under no admin
                // alias.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_QUEUE_MANAGER";
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Only strings are considered; non-strings, including null, give false.
                if (value is String)
                {
                    String v = (String)value;                

                    // first test if Null or longer than MQ_Q_MGR_NAME_LENGTH
                    // or is made up of an illegal character 

                    if ((v == null) || (v.Length > 48))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "validate(Object,Object)", false, 1);

                        return false;
                    }

                    if (!qmgrRegEx.IsMatch(v))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                        return false;
                    }

                    if (WmqDestination.tc.EntryEnabled)
                        Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                    return true;
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);

                return false;
            }

        }




        /**
         * Validator for DestinationName
         * used by Admin for admin object creates & updates, as well as open() time.
         */
        [Serializable]
        internal class WmqDestinationNamePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqDestinationNamePropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "DESTNAME", short admin "NAME" and canonical names.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "DESTNAME";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "NAME";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_DESTINATION_NAME";
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    // When the validated object is a live destination, any string, including an
                    // empty one, passes.
                    if (parent is IDestination)
                    {
                        String v = (String)value;
                        if (v == null)
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    else
                    {
                        // For any other parent, such as an administered object, the value is first
                        // allowed as a full URI, then checked as a plain name.
                        String v = (String)value;
                        // check for backward compatibility with JMS AO URI support
                        if (Regex.IsMatch(((String)value).ToLower(), "^queue://.+$") 
                            || Regex.IsMatch(((String)value).ToLower(), "^topic://.+$"))
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 4);

                            return true;
                        }
                        // A plain name may contain only letters, digits, '/', '.', '_' and '%';
                        // "MY QUEUE" fails on the space. An empty string matches because the
                        // pattern allows zero characters.
                        if (!Regex.IsMatch((String)value, "^[A-Za-z0-9/._%]*$"))
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);

                            return false;
                        }
                        // Names over 48 characters fail; an empty name passes, since it met the
                        // pattern above.
                        if ((v == null) || (v.Length > 48))
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 6);

                            return false;
                        }
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 7);
                        return true;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 8);
                return false;
            }


        }


        /**
         * 
         */
        [Serializable]
        internal class WmqEncodingPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqEncodingPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "ENCODING", short admin "ENC" and canonical "encoding".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "ENCODING";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "ENC";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "encoding";

                // for normal and reversed integers
                Hashtable h1 = new Hashtable();
                h1["NATIVE"] = XMSC.WMQ_ENCODING_NATIVE;
                h1["N"] = XMSC.WMQ_ENCODING_INTEGER_NORMAL;
                h1["R"] = XMSC.WMQ_ENCODING_INTEGER_REVERSED;
                h1["3"] = XMSC.WMQ_ENCODING_FLOAT_S390;

                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();

            }


            /// <summary>
            /// Validate that the value for encoding only holds the
            /// integer, decimal and float encoding bits, given either
            /// as a number or as one of the admin names.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    // In the admin domains text must be one of the mapped words, matched
                    // case-sensitively by the Hashtable, so "n" fails while "N" is accepted. In
                    // other domains the text must parse as an int.
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) ||
                        (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN]).ContainsKey(value))
                            value = ((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                    }
                }

                // Numbers, whether given directly or produced from text above, are checked bit by
                // bit; other types give false.
                if (value is int || value is long)
                {
                    int temp;
                    if (value is long)
                        temp = (int)((long)value);
                    else
                        temp = (int)value;

                    // The accepted bits are the union of normal and reversed integer, decimal and
                    // IEEE float encodings.
                    int goodVal = XMSC.WMQ_ENCODING_INTEGER_NORMAL
                                | XMSC.WMQ_ENCODING_INTEGER_REVERSED
                                | XMSC.WMQ_ENCODING_DECIMAL_NORMAL
                                | XMSC.WMQ_ENCODING_DECIMAL_REVERSED
                                | XMSC.WMQ_ENCODING_FLOAT_IEEE_NORMAL
                                | XMSC.WMQ_ENCODING_FLOAT_IEEE_REVERSED;

                    // Any bit outside that union rejects the value: a combination such as
                    // INTEGER_NORMAL | FLOAT_IEEE_REVERSED passes, while a value with any other
                    // bit set throws XMSCMQ0004 with the value shown in hex.
                    if ((temp & ~goodVal) != 0)
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "encoding";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(temp, 16);

                        Exception e = NLSHelper.CreateException("XMSCMQ0004", inserts);

                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);

                        throw e;
                    }
                    if (WmqDestination.tc.EntryEnabled)
                        Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 4);
                    return true;
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;

            }

        }


        /**
         * 
         */
        [Serializable]
        internal class WmqFailIfQuiescePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqFailIfQuiescePropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "FAILIFQUIESCE", short admin "FIQ" and canonical "failIfQuiesce".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "FAILIFQUIESCE";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "FIQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "failIfQuiesce";

                // "YES" maps to 1 and "NO" to 0 in both admin domains.
                Hashtable h1 = new Hashtable();
                h1["YES"] = 1;
                h1["NO"] = 0;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Admin-domain text must be "YES" or "NO" exactly; other domains must supply a
                // number as text.
                if (value is String)
                {
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) ||
                        (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                       )
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])
                            .ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                    }
                }
                if (value is int || value is long)
                {
                    int temp;
                    if (value is long)
                        temp = (int)((long)value);
                    else
                        temp = (int)value;

                    // Only 0 and 1 are valid; any other number throws XMSCMQ0004 naming
                    // failIfQuiesce.
                    if ((temp == 1) ||
                        (temp == 0))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                        return true;

                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "failIfQuiesce";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(temp);

                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);

                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);

                        throw e;

                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);

                return false;
            }

        }



        /**
         * 
         */
        [Serializable]
        internal class WmqMessageContextPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqMessageContextPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "MDMSGCTX", short admin "MDCTX" and canonical "mdMessageContext"; it
                // has no word mapping, so admin text must also be numeric.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MDMSGCTX";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MDCTX";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "mdMessageContext";
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Text in any domain is parsed as an int; text that does not parse gives false.
                if (value is String)
                {
                    try
                    {
                        value = Int32.Parse((String)value);
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                        return false;
                    }
                }
                if (value is int || value is long)
                {
                    int tempVal;
                    if (value is long)
                        tempVal = (int)((long)value);
                    else
                        tempVal = (int)value;

                    // The unsigned cast accepts 0 to 4 in one comparison: -1 becomes 4294967295
                    // and fails, 5 fails, and 0 to 4 pass.
                    if (((uint)tempVal <= 4))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                        return true;
                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "mdMessageContext";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);

                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);

                        throw e;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                return false;
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqmdWriteEnabledPropertyValidator : WmqStandardValidators.WmqBooleanPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqmdWriteEnabledPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "MDWRITE", short admin "MDW" and canonical "mdWriteEnabled".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MDWRITE";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MDW";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "mdWriteEnabled";

                // "YES" and "NO" map to the texts of true and false, which the base boolean
                // validator then handles.
                Hashtable h1 = new Hashtable();
                h1["YES"] = Convert.ToString(true);
                h1["NO"] = Convert.ToString(false);
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqmdReadEnabledPropertyValidator : WmqStandardValidators.WmqBooleanPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqmdReadEnabledPropertyValidator(int domain)
                : base(domain)
            {
                // Same names scheme and YES/NO mapping as the write flag, for the read flag.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MDREAD";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MDR";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "mdReadEnabled";

                Hashtable h1 = new Hashtable();
                h1["YES"] = Convert.ToString(true);
                h1["NO"] = Convert.ToString(false);
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqMessageBodyStylePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqMessageBodyStylePropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "MSGBODY", short admin "MBODY" and canonical "messageBody".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MSGBODY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MBODY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "messageBody";

                // "JMS" maps to 0, "MQ" to 1 and "UNSPECIFIED" to 2.
                Hashtable h1 = new Hashtable();
                h1["JMS"] = 0;
                h1["MQ"] = 1;
                h1["UNSPECIFIED"] = 2;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Admin-domain text must be one of the three words; other domains must supply
                // numeric text.
                if (value is String)
                {
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN)
                         || (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])
                            .ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                    }
                }
                if (value is int || value is long)
                {
                    int tempVal;
                    if (value is long)
                        tempVal = (int)((long)value);
                    else
                        tempVal = (int)value;

                    // The unsigned cast accepts 0 to 2; -1 wraps to a large number and fails along
                    // with 3 and above.
                    if ((uint)tempVal <= 2)
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "messageBody";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004", inserts);

                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);

                        throw e;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);

                return false;
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqDeliveryModePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqDeliveryModePropertyValidator(int domain) : base(domain)
            {
                // Has a URI name as well, "persistence", alongside admin "PERSISTENCE", short
                // admin "PER" and canonical "deliveryMode".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "PERSISTENCE";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "PER";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI] = "persistence";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "deliveryMode";

                // "APP" is -2, "QDEF" -1, "NON" 1, "PERS" 2 and "HIGH" 3.
                Hashtable h1 = new Hashtable();
                h1["APP"] = -2;
                h1["QDEF"] = -1;
                h1["PERS"] = 2;
                h1["NON"] = 1;
                h1["HIGH"] = 3;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }

            /// <summary>
            /// Validate that the value for deliveryMode "persistence" is
            /// application-defined (-2), as queue definition (-1), non-persistent (1),
            /// persistent (2) or high (3), or one of the corresponding
            /// strings "APP", "QDEF", "NON", "PERS" or "HIGH"
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Admin-domain text must be one of the five words; URI and canonical domains must
                // supply numeric text.
                if (value is String)
                {
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) ||
                        (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                       )
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN]).ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                if (value is int || value is long)
                {
                    int tempVal;
                    if (value is long)
                        tempVal = (int)((long)value);
                    else
                        tempVal = (int)value;

                    // Two unsigned range checks: tempVal + 2 in 0..1 accepts -2 and -1, and
                    // tempVal - 1 in 0..2 accepts 1, 2 and 3. Example: 0 gives 2 and -1 as
                    // unsigned, so it fails both and throws.
                    if ((((uint)(tempVal + 2) <= 1) ||
                        (uint)(tempVal - 1) <= 2))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                        return true;
                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        // The insert names the URI spelling "persistence" rather than the
                        // canonical key.
                        inserts["XMSC_INSERT_PROPERTY"] = "persistence";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);

                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);

                        throw e;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);

                return false;
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqPriorityPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqPriorityPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "PRIORITY", short admin "PRI" and canonical "priority".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "PRIORITY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "PRI";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "priority";

                // Only the two special values have words: "APP" is -2 and "QDEF" is -1; numbers 0
                // to 9 must be given as digits even in the admin domains.
                Hashtable h1 = new Hashtable();
                h1["APP"] = -2;
                h1["QDEF"] = -1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }

            /// <summary>
            /// Validate that the value for priority is -2, -1 or 0 to 9,
            /// or one of the strings "APP" or "QDEF"
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // In the admin domains only "APP" and "QDEF" are accepted as text, so "5" fails
                // there; other domains parse the text as an int.
                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                        mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])
                            .ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];

                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                    }
                }
                if (value is int || value is long)
                {
                    int tempVal;
                    if (value is long)
                        tempVal = (int)((long)value);
                    else
                        tempVal = (int)value;

                    // Accepts -2, -1, or 0 to 9 through the unsigned cast; 10 and -3 both fail and
                    // throw.
                    if (tempVal == -2 ||
                        tempVal == -1 ||
                        ((uint)tempVal <= 9))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "priority";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);

                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);

                        throw e;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);

                return false;
            }

        }

        /**
         * 
         */
        [Serializable]
        internal class WmqPutAsyncAllowedPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqPutAsyncAllowedPropertyValidator(int domain) : base(domain)
            {
                // Holds admin "PUTASYNCALLOWED", short admin "PAALD" and canonical
                // "putAsyncAllowed".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "PUTASYNCALLOWED";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "PAALD";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "putAsyncAllowed";

                // "YES" is 1 and "NO" 0, while three different words all mean -1.
                Hashtable h1 = new Hashtable();
                h1["YES"] = 1;
                h1["NO"] = 0;
                h1["AS_DEST"] = -1;
                h1["AS_Q_DEF"] = -1;
                h1["AS_TOPIC_DEF"] = -1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }

            /// <summary>
            /// Validate that the value is -1, 0 or 1
            /// or one of the corresponding admin strings
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Admin-domain text must be one of the five words; other domains must supply
                // numeric text.
                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                        mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])
                            .ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];

                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                    }
                }
                if (value is int || value is long)
                {
                    int tempVal;
                    if (value is long)
                        tempVal = (int)((long)value);
                    else
                        tempVal = (int)value;

                    // Shifting by one and casting to unsigned accepts -1, 0 and 1 in one test; -2
                    // wraps to a large number and fails.
                    if (((uint)(tempVal + 1) <= 2))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "putAsyncAllowed";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);

                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);

                        throw e;
                    }
                }
                if (WmqDestination.tc.DebugEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);

                return false;
            }

        }


        /**
         * 
         */
        [Serializable]
        internal class WmqReadAheadAllowedPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqReadAheadAllowedPropertyValidator(int domain) 
                : base(domain)
            {
                // Holds admin "READAHEADALLOWED", short admin "RAALD" and canonical
                // "readAheadAllowed".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "READAHEADALLOWED";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "RAALD";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "readAheadAllowed";

                // Same words and values as put-async: "YES" 1, "NO" 0, and the three AS_ words -1.
                Hashtable h1 = new Hashtable();
                h1["YES"] = 1;
                h1["NO"] = 0;
                h1["AS_DEST"] = -1;
                h1["AS_Q_DEF"] = -1;
                h1["AS_TOPIC_DEF"] = -1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }
        
            /// <summary>
            /// Validate that the value is -1, 0 or 1
            /// or one of the corresponding admin strings
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) ||
                        (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                       )
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])
                            .ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];

                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;

                        }
                    }
                }
                if (value is int || value is long)
                {
                    int tempVal;
                    if (value is long)
                        tempVal = (int)((long)value);
                    else
                        tempVal = (int)value;

                    // Accepts -1, 0 and 1, the same range as putAsyncAllowed.
                    if (((uint)(tempVal + 1) <= 2))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "readAheadAllowed";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);

                        throw e;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);

                return false;
            }


            public override bool CrossPropertyValidate(Object parent)
            {
              if (WmqDestination.tc.EntryEnabled)
                Tr.Entry(WmqDestination.tc, "crossPropertyValidate(Object)", parent);

              // Only a value of 1 fails, and only when the connection mode is 0; -1 and 0 pass in
              // every mode.
              if ( (((XmsPropertyContext)parent).GetIntProperty("readAheadAllowed") != -1) &&
                   (((XmsPropertyContext)parent).GetIntProperty("readAheadAllowed") != 0) &&
                   (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 0) )
              {
                if (WmqDestination.tc.EntryEnabled)
                  Tr.Exit (WmqDestination.tc, "CrossPropertyValidate(Object)", false, 1);
                return false;
              }
              if (WmqDestination.tc.EntryEnabled)
                Tr.Exit (WmqDestination.tc, "CrossPropertyValidate(Object)", true, 2);
              return true;	
            }


        }

        /**
         * 
         */
        [Serializable]
        internal class WmqReadAheadClosePolicyPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqReadAheadClosePolicyPropertyValidator(int domain) 
                : base(domain)
            {
                // Holds admin "READAHEADCLOSEPOLICY", short admin "RACP" and canonical
                // "readAheadClosePolicy".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "READAHEADCLOSEPOLICY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "RACP";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "readAheadClosePolicy";

                // "DELIVER_ALL" is 2 and "DELIVER_CURRENT" 1.
                Hashtable h1 = new Hashtable();
                h1["DELIVER_ALL"] = 2;
                h1["DELIVER_CURRENT"] = 1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }

            /// <summary>
            /// Validate that the value is 1 or 2
            /// or one of the corresponding admin strings
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) || 
                        (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                       )
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])
                            .ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];

                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                    }
                }
                if (value is int || value is long)
                {
                    int tempVal;
                    if (value is long)
                        tempVal = (int)((long)value);
                    else
                        tempVal = (int)value;

                    // Subtracting one and casting to unsigned accepts 1 and 2; 0 becomes
                    // 4294967295 and fails.
                    if ((((uint)(tempVal - 1) <= 1)))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "readAheadClosePolicy";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);

                        throw e;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);

                return false;
            }


            public override bool CrossPropertyValidate(Object parent)
            {
              if (WmqDestination.tc.EntryEnabled)
                Tr.Entry(WmqDestination.tc, "CrossPropertyValidate(Object)", parent);

              // Any policy other than 2 fails when the connection mode is 0.
              if ((((XmsPropertyContext)parent).GetIntProperty("readAheadClosePolicy") != 2) &&
                  (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 0))
              {
                if (WmqDestination.tc.EntryEnabled)
                  Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", false, 1);

                return false;
              }
              if (WmqDestination.tc.EntryEnabled)
                Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 2);
      
                return true;
            }

            /// <summary>
            /// Map the key and value to their canonical form.
            /// </summary>
            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, Object valueIn)
            {
                return base.ToCanonical(keyIn, valueIn);
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqTargetClientPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqTargetClientPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "TARGCLIENT", short admin "TC" and canonical "targetClient".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "TARGCLIENT";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "TC";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "targetClient";

                // "JMS" is 0 and "MQ" 1.
                Hashtable h1 = new Hashtable();
                h1["JMS"] = 0;
                h1["MQ"] = 1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) ||
                        (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                       )
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])
                            .ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];

                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                    }
                }
                if (value is int || value is long)
                {
                    int tempVal;
                    if (value is long)
                        tempVal = (int)((long)value);
                    else
                        tempVal = (int)value;

                    // The unsigned cast accepts exactly 0 and 1.
                    if ((uint)tempVal <= 1)
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "targetClient";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);

                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);

                        throw e;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;

            }

            /// <summary>
            /// Map the key and value to their canonical form.
            /// </summary>
            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, Object valueIn)
            {
                return base.ToCanonical(keyIn, valueIn);
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqTimeToLivePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqTimeToLivePropertyValidator(int domain)
                : base(domain)
            {
                // Has the URI name "expiry" alongside admin "EXPIRY", short admin "EXP" and
                // canonical "timeToLive".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "EXPIRY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "EXP";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI] = "expiry";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "timeToLive";

                // "APP" is -2 and "UNLIM" is 0.
                Hashtable h1 = new Hashtable();
                h1["APP"] = -2;
                h1["UNLIM"] = 0;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Admin-domain text must be "APP" or "UNLIM"; other domains parse the text as a
                // long, so values beyond the int range are allowed here.
                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                        mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])
                            .ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];

                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int64.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                    }
                }
                // An int from the admin mapping widens to long, so both paths meet in the same
                // check.
                if (value is int || value is long)
                {
                    long tempVal;
                    if (value is long)
                        tempVal = (long)value;
                    else
                        tempVal = (int)value;

                    // Negative values fail except -2; 0 and every positive value pass.
                    if ((tempVal < 0) && (tempVal != -2L))
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "timeToLive";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);

                        throw e;
                    }
                    if (WmqDestination.tc.EntryEnabled)
                        Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 4);
                    return true;
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;

            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqUserPropsPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqUserPropsPropertyValidator(int domain) : base(domain)
            {
                // Only the canonical name "userProperties" exists.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "userProperties";
            }

            /// <summary>
            /// Validate that the value is a name/value collection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Only a NameValueCollection passes; any other type, including a Hashtable or a
                // string, gives false.
                if (value is NameValueCollection)
                {
                    if (WmqDestination.tc.EntryEnabled)
                        Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 1);

                    return true;
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                return false;
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqWildcardFormatPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqWildcardFormatPropertyValidator(int domain) : base(domain)
            {
                // Holds admin "WILDCARDFORMAT", short admin "WCFMT" and canonical
                // "wildcardFormat".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "WILDCARDFORMAT";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "WCFMT";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "wildcardFormat";

                // "CHAR_ONLY" is 1 and "TOPIC_ONLY" 0.
                Hashtable h1 = new Hashtable();
                h1["CHAR_ONLY"] = 1;
                h1["TOPIC_ONLY"] = 0;

                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = h1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = h1;
                ReverseValueMappings();

            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) || 
                        (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                       )
                    {
                        if (((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])
                            .ContainsKey(value))
                            value = (int)((Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN])[value];

                        else
                        {

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            return false;
                        }
                    }
                }
                if (value is int || value is long)
                {
                    int tempVal;
                    if (value is long)
                        tempVal = (int)((long)value);
                    else
                        tempVal = (int)value;

                    // Values outside 0..1 throw XMSCMQ0004.
                    if (tempVal < 0 || tempVal > 1)
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "wildcardFormat";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempVal);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                               inserts);
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                        throw e;
                    }
                    if (WmqDestination.tc.EntryEnabled)
                        Tr.Exit(WmqDestination.tc, "validate(Object,Object)", true, 4);

                    return true;
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "validate(Object,Object)", false, 5);

                return false;
            }

        }




        /**
         * 
         */
        [Serializable]
        internal class WmqBrokerCCDurSubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqBrokerCCDurSubQPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "BROKERCCDURSUBQ", short admin "CCDSUB" and canonical
                // "brokerCCDurSubQueue".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERCCDURSUBQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "CCDSUB";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "brokerCCDurSubQueue";
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    // The whole string may contain only letters, digits, '/', '.', '_', '%' and
                    // '*'.
                    if (!Regex.IsMatch((String)value, @"^[A-Za-z0-9/._%*]*$")) // d76355
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                        return false;
                    }
                    String v = (String)value;
                    // Must also be at most 48 characters and start with "SYSTEM.JMS.";
                    // "SYSTEM.JMS.D.CC.*" passes while "MY.Q" gives false. Unlike the numeric
                    // validators, a bad value gives false and nothing is thrown.
                    if ((v.Length <= 48) && v.StartsWith("SYSTEM.JMS."))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);

                        return true;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);

                return false;
            }

        }

        /**
         * 
         */
        [Serializable]
        internal class WmqBrokerCCSubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqBrokerCCSubQPropertyValidator(int domain)
                : base(domain)
            {
                // Only the names are set; checking comes from the base queue-name validator.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERCCSUBQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "CCSUB";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_CC_SUBQ";
            }
        }


        /**
         * 
         */
        [Serializable]
        internal class WmqBrokerDurSubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqBrokerDurSubQPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "BROKERDURSUBQ", short admin "BDSUB" and canonical
                // "XMSC_WMQ_BROKER_DUR_SUBQ".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERDURSUBQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BDSUB";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_DUR_SUBQ";
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    // Same character set as the CC durable queue, including '*'.
                    if (!Regex.IsMatch((String)value, @"^[A-Za-z0-9/._%*]*$")) // d76355
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                        return false;
                    }
                    String v = (String)value;
                    if (v.Length <= 48)
                    {
                        // Accepts names starting with either "SYSTEM.JMS." or "SYSTEM.BROKER",
                        // within 48 characters; the default "SYSTEM.JMS.D.SUBSCRIBER.QUEUE"
                        // passes.
                        if (v.StartsWith("SYSTEM.JMS.") || v.StartsWith("SYSTEM.BROKER"))
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);

                            return true;
                        }
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);

                return false;
            }

        }


        /**
         * 
         */
        [Serializable]
        internal class WmqBrokerPubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqBrokerPubQPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "BROKERPUBQ", short admin "BPUB" and canonical
                // "XMSC_WMQ_BROKER_PUBQ".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERPUBQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BPUB";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_PUBQ";
            }


            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    // Letters, digits, '/', '.', '_', '%' and '*' are allowed, with no required
                    // prefix; an empty string matches.
                    if (!Regex.IsMatch((String)value, @"^[A-Za-z0-9/._%*]*$")) // d76355
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                        return false;
                    }
                    String v = (String)value;
                    // Names over 48 characters fail.
                    if ((v == null) || (v.Length > 48))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                        return false;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);

                return true;
            }

        }

        /**
         * 
         */
        [Serializable]
        internal class WmqBrokerPubQQMgrPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqBrokerPubQQMgrPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "BROKERPUBQMGR", short admin "BPQM" and canonical
                // "XMSC_WMQ_BROKER_PUBQ_QMGR".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERPUBQMGR";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BPQM";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_PUBQ_QMGR";
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    String v;
                    // Unlike the queue-name patterns, '*' is not allowed in this name.
                    if (!Regex.IsMatch((String)value, @"^[A-Za-z0-9/._%]*$")) // d76355
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                        return false;
                    }
                    v = (String)value;
                    // Names over 48 characters fail; an empty string passes.
                    if ((v == null) || (v.Length > 48))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                        return false;
                    }
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);

                return true;
            }

        }


        /**
         * 
         */
        [Serializable]
        internal class WmqBrokerQMgrPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqBrokerQMgrPropertyValidator(int domain)
                : base(domain)
            {
                // Only the names are set; checking comes from the base queue-name validator.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERQMGR";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BQM";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_QMGR";
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqBrokerVersionPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqBrokerVersionPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "BROKERVER", short admin "BVER" and canonical "brokerVersion".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERVER";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BVER";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "brokerVersion";
            }

            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    // Int32.Parse is not guarded here, so text that is not a number throws
                    // FormatException to the caller instead of giving false.
                    value = Int32.Parse((String)value);
                }
                // Only a boxed int is range-checked; a long gives false.
                if (value is int)
                {
                    // Only 0 and 1 are valid; other ints throw XMSCMQ0004.
                    if (((int)value == 0)
                      || ((int)value == 1))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 1);

                        return true;
                    }
                    Hashtable inserts = new Hashtable();
                    inserts["XMSC_INSERT_PROPERTY"] = "brokerVersion";
                    inserts["XMSC_INSERT_VALUE"] = Convert.ToString((int)value);
                    Exception e = NLSHelper.CreateException("XMSCMQ0004", inserts);

                    if (WmqDestination.tc.DebugEnabled)
                        Tr.Exception(WmqDestination.tc, e);

                    if (WmqDestination.tc.EntryEnabled)
                        Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                    throw e;
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "validate(Object,Object)", false, 3);

                return false;
            }
            /// <summary>
            /// Check that the broker version fits the connection mode.
            /// </summary>
            /// <param name="parent"></param>
            /// <returns></returns>
            public override bool CrossPropertyValidate(Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "CrossPropertyValidate(Object)", parent);

                XmsPropertyContext pc = (XmsPropertyContext)parent;
                // Version 0 passes only with connection mode 0 or 1 and version 1 only with mode 2
                // or 4; any other version passes in every mode.
                if (pc.GetIntProperty("brokerVersion") == 0)
                {
                    if ((pc.GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 1)
                      || (pc.GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 0))
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 1);
                        return true;
                    }
                    else
                    {
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", false, 2);
                        return false;
                    }
                }
                else
                    if (pc.GetIntProperty("brokerVersion") == 1) // d81559
                    {
                        if ((pc.GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 4)
                          || (pc.GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 2))
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 3);
                            return true;
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", false, 4);
                            return false;
                        }
                    }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 5); // d81559
                return true;
            }
        }


        /**
         * 
         */
        [Serializable]
        internal class WmqMulticastPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqMulticastPropertyValidator(int domain) : base(domain)
            {
                // Holds admin "MULTICAST", short admin "MCAST" and canonical "multicast".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MULTICAST";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MCAST";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "multicast";
            }
            /// <summary>
            /// Validate that the value c.o.valueOf (value)
            /// can be converted to the correct type of property
            /// without loss in the connection.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Unguarded parse: non-numeric text throws FormatException to the caller.
                if (value is String)
                    value = Int32.Parse((String)value);

                if (value is int)
                {
                    // The allowed set is 0, -1, 3, 5 and 7; any other int throws XMSCMQ0004.
                    if (((int)value != 0)
                         && ((int)value != -1)
                         && ((int)value != 3)
                         && ((int)value != 5)
                         && ((int)value != 7))
                    {
                        Hashtable inserts = new Hashtable();
                        inserts["XMSC_INSERT_PROPERTY"] = "multicast";
                        inserts["XMSC_INSERT_VALUE"] = Convert.ToString((int)value);
                        Exception e = NLSHelper.CreateException("XMSCMQ0004", inserts);

                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                        throw e;
                    }
                    if (WmqDestination.tc.EntryEnabled)
                        Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                    return true;
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                return false;
            }

            /// <summary>
            /// Check that multicast fits the connection mode.
            /// </summary>
            /// <param name="parent"></param>
            /// <returns></returns>
            public override bool CrossPropertyValidate(Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "CrossPropertyValidate(Object)", parent);

                // Any nonzero multicast value fails unless the connection mode is 2; 0 passes in
                // every mode.
                if ((((XmsPropertyContext)parent).GetIntProperty("multicast") != 0) &&
                    (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") != 2))
                {
                    if (WmqDestination.tc.EntryEnabled)
                        Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", false, 1);

                    return false;
                }
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 2);
                return true;
            }
        }

        /**
         * 
         */
        [Serializable]
        internal class WmqReceiveCCSIDPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqReceiveCCSIDPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "RECEIVECCSID", short admin "RCCS" and canonical "receiveCCSID".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "RECEIVECCSID";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "RCCS";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "receiveCCSID";
            }

            /// <summary>
            /// Validate that the value is a positive integer
            /// OR a string holding one
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Anything that is not an int or long is first turned into text, so a short 5
                // becomes "5" and then 5, and null becomes an empty string that fails to parse.
                if (!(value is int) && !(value is long))
                    value = Convert.ToString(value);

                if (value is String)
                {
                    try
                    {
                        // Any parse exception, not only format and overflow, gives false.
                        value = Int32.Parse((String)value);
                    }
                    catch (Exception e)
                    {
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                        return false;
                    }
                }
                if (value is int || value is long)
                {
                    // Convert.ToInt32 throws OverflowException for a long outside the int range,
                    // which the XMSException catch below does not handle.
                    int tempCCSID = Convert.ToInt32(value);

                    // A codeset of 0 can be supplied to override the default of UTF
                    // 16. This is effictively a 'do nothing' setting agreed with the
                    // MQ Messages client team.
                    try
                    {
                        // Negative values throw XMSCMQ0004 with the insert name
                        // "WMQ_RECEIVE_CCSID"; 0 and positive values pass.
                        if (tempCCSID < 0)
                        {
                            Hashtable inserts = new Hashtable();
                            inserts["XMSC_INSERT_PROPERTY"] = "WMQ_RECEIVE_CCSID";
                            inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempCCSID);

                            Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                                   inserts);
                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            throw e;
                        }
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    } // END try
                    catch (XMSException e)
                    {
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                        throw;
                    } // END catch
                } // END if (value is int//long)
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }

        }

        /**
         * 
         */
        [Serializable]
        internal class WmqReceiveConversionPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="domain"></param>
            public WmqReceiveConversionPropertyValidator(int domain)
                : base(domain)
            {
                // Holds admin "RECEIVECONVERSION", short admin "RCNV" and canonical
                // "receiveConversion".
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "RECEIVECONVERSION";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "RCNV";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "receiveConversion";
            }

            /// <summary>
            /// Validate that the value is 1 or 2
            /// OR a string holding one of them
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", new Object[] { value, parent });

                // As with receiveCCSID, other types are turned into text and parsed, so a short 2
                // ends up as 2 and null ends up as false.
                if (!(value is Int64) && !(value is int))
                    value = Convert.ToString(value);
            
                if (value is String)
                {
                    try
                    {
                        value = Int32.Parse((String)value);
                    }
                    catch (Exception e)
                    {
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);

                        return false;
                    }
                }
                if (value is int || value is long)
                {
                    int tempConv = Convert.ToInt32(value);

                    try
                    {
                        // Only 1 and 2 pass; anything else throws XMSCMQ0004 with the insert name
                        // "RECEIVECONVERSION".
                        if ((tempConv != 1)
                           && (tempConv != 2))
                        {
                            Hashtable inserts = new Hashtable();
                            inserts["XMSC_INSERT_PROPERTY"] = "RECEIVECONVERSION";
                            inserts["XMSC_INSERT_VALUE"] = Convert.ToString(tempConv);

                            Exception e = NLSHelper.CreateException("XMSCMQ0004",
                                                                   inserts);

                            if (WmqDestination.tc.DebugEnabled)
                                Tr.Exception(WmqDestination.tc, e);

                            if (WmqDestination.tc.EntryEnabled)
                                Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);

                            throw e;
                        }
                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    } // END try
                    catch (XMSException e)
                    {
                        if (WmqDestination.tc.DebugEnabled)
                            Tr.Exception(WmqDestination.tc, e);

                        if (WmqDestination.tc.EntryEnabled)
                            Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                        throw;
                    } // END catch
                } // END if (value is int//long)
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }
        }


        /// <summary>
        /// One cached property: its canonical name, the name it carries in the URI, its current and
        /// default values, whether it belongs to the URI base, and whether it currently counts as
        /// set.
        /// </summary>
        internal sealed class CacheProperty
        {
            /// <summary>
            /// Canonical key; FindCacheProperty and GetCachedValueAll use it.
            /// </summary>
            internal String name;
            /// <summary>
            /// Key under which CheckForURIChange stores the value in destProps; it differs from
            /// name only for deliveryMode and timeToLive.
            /// </summary>
            internal String uriName; // Name of property in URI.
            internal Object value;
            /// <summary>
            /// Compared by ToString text in CheckForURIChange to decide whether the value still
            /// belongs in the URI.
            /// </summary>
            internal Object defaultValue;
            /// <summary>
            /// True only for the destination name and the queue manager, whose changes go to
            /// destBaseChanged instead of destProps.
            /// </summary>
            internal bool baseProperty = false;
            /// <summary>
            /// False only after Clear; the constructor and the Value setter both set it.
            /// </summary>
            internal bool exists = false;

            /// <summary> Constructor</summary>
            internal CacheProperty(String name, Object defaultValue, bool baseProperty) : this(name, name, defaultValue, baseProperty)
            {
            }

            /// <summary> Constructor</summary>
            internal CacheProperty(String name, String uriName, Object defaultValue, bool baseProperty)
            {
                this.name = name;
                // A null URI name falls back to the canonical name.
                this.uriName = (uriName == null) ? name : uriName;
                this.value = defaultValue;
                this.defaultValue = defaultValue;
                this.baseProperty = baseProperty;
                // Set at construction, so a default counts as an existing value until Clear is
                // called.
                exists = true;
            }

            /// <summary>
            /// Write-only; reads go through the value field. Setting null still leaves exists true,
            /// which differs from Clear.
            /// </summary>
            internal Object Value
            {
                set
                {
                    this.value = value;
                    exists = true;
                }
            } // mutator

            /// <summary> Clear the Object</summary>
            internal void Clear()
            {
                // Clear drops the value and the exists flag together, so GetCachedValue returns
                // null and ContainsCachedValue false for this entry.
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Entry(WmqDestination.tc, "Clear()");

                value = null;
                exists = false;
                if (WmqDestination.tc.EntryEnabled)
                    Tr.Exit(WmqDestination.tc, "Clear()");
            } // clear
        }

    } // class WmqDestination

}
