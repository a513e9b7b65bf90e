/*
 * Defines nested property validators that register admin, short-admin and canonical names for
 * broker, queue and application properties, plus the factory's own property-mapping, validation
 * and connection-setup helpers. MapToCanonical and ValidateProperty look up a validator in
 * propertyValidators by the property name, and fall back to passing the pair through or accepting
 * it when none is found. CrossPropertyValidate runs every registered validator against
 * xmsPropertyContext and joins the keys of those that fail. The helpers check whether a connection
 * supports version-7 features and gate client connections on a property. They also load the base
 * MQ assembly, initialise common services once behind a static flag, and trace the connection mode
 * and whether the host is local.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using IBM.XMS.Client.WMQ.Common;
using static IBM.XMS.Client.WMQ.Common.WmqStandardValidators;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.WMQ.Nmqi;



namespace IBM.XMS.Client.WMQ.Factories{
	public partial class WmqConnectionFactory 	: WmqPropertyContext , ProviderConnectionFactory {

		/// <summary>
		/// Registers only a canonical name for the admin object type; all validation behaviour is
		/// inherited from WmqTrivialPropertyValidator.
		/// </summary>
		internal class WMQAdminObjectPropertyValidator : WmqTrivialPropertyValidator {
			public WMQAdminObjectPropertyValidator(int domain) : base(domain){
				// Only the canonical domain is added, so this property has no admin or short-admin
				// alias here.
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL ,"XMSC_ADMIN_OBJECT_TYPE");
			}
		}

		/// <summary>
		/// Inherits queue-name domain handling, but its Validate override replaces the base rule
		/// with a plain length limit.
		/// </summary>
		internal class WMQApplicationNamePropertyValidator : WmqQueueNamePropertyValidator {
			
			public WMQApplicationNamePropertyValidator( int domain ): base(domain)
			{
					// The admin, short-admin and canonical names all map to this one validator, so
					// "APPNAME" and "XMSC_WMQ_APPNAME" are checked by the same rule.
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ,"APPLICATIONNAME");
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN ,"APPNAME");
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL ,"XMSC_WMQ_APPNAME");
			}

			/// <summary>
			/// Accepts any string of at most 28 characters, the empty string included; non-strings
			/// fail. For example, a 28-character name returns true and a 29-character one returns
			/// false. base.Validate is never called, so no queue-name character rules apply.
			/// </summary>
			public override bool Validate(object value, object parent) {
				if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);
			
		
				if ( value is String ) { 
					String stringVal = (String)value;
					// After the `is String` test stringVal cannot be null, so in practice only the
					// length decides.
					if ((stringVal != null) && (stringVal.Length <= 28)) {
						if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", true, 1);
						return true;
					}
				} 
				if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", false, 2);
				return false;
			}
		}        

		/// <summary>
		/// Registers only admin and short-admin names; this validator adds no canonical name.
		/// </summary>
		internal class WMQBrokerCCSubQPropertyValidator : WmqQueueNamePropertyValidator {
			
			public WMQBrokerCCSubQPropertyValidator( int domain ): base(domain)
			{
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ,"BROKERCCDURSUBQ");
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN ,"CCDSUB");
			}

			/// <summary>
			/// Replaces the base queue-name check entirely. For example, "SYSTEM.JMS.D.MYSUBS"
			/// passes when it is within INITIAL_CAPACITY, while "MY.QUEUE" fails because it lacks
			/// the prefix.
			/// </summary>
			public override bool Validate(object value, object parent) {
				if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);
				
		
				if ( value is String ) { 
					String stringVal = (String)value;
					// Accepts the empty string, or a name that begins with "SYSTEM.JMS.D." and is
					// no longer than INITIAL_CAPACITY. Any other name fails.
					if ((stringVal != null) && 
						(stringVal.Length <= INITIAL_CAPACITY) && 
						(stringVal.StartsWith("SYSTEM.JMS.D.") || stringVal.Equals(""))) {
						if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", true, 1);
						return true;
					}
				} 
				if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", false, 2);
				return false;
			}
		}        

		/// <summary>
		/// The control queue name is checked only by the inherited queue-name rule; this class adds
		/// its three names.
		/// </summary>
		internal class WMQBrokerControlQPropertyValidator : WmqQueueNamePropertyValidator {
			
			public WMQBrokerControlQPropertyValidator( int domain ): base(domain) {
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ,"BROKERCONQ");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN ,"BCON");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL ,"XMSC_WMQ_BROKER_CONTROLQ");
			}

			/// <summary>
			/// Delegates the decision to WmqQueueNamePropertyValidator and only wraps it in trace
			/// calls that carry a class-qualified method name.
			/// </summary>
			public override bool Validate(object value, object parent) {
				if (tc.EntryEnabled) Tr.Entry(tc, "WMQBrokerControlQPropertyValidator.Validate(Object,Object)", value, parent);
				
				bool result = base.Validate(value, parent);
				
				if (tc.EntryEnabled) Tr.Exit(tc, "WMQBrokerControlQPropertyValidator.Validate(Object,Object)", result);
				return result;
			}
		}        

		internal class WMQBrokerPubQPropertyValidator : WmqQueueNamePropertyValidator 
		{	
			private const long serialVersionUID = 595921449503109875L;

			public WMQBrokerPubQPropertyValidator( int domain ): base(domain)
			{
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ,"BROKERPUBQ");
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN ,"BPUB");
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL ,"XMSC_WMQ_BROKER_PUBQ");
			}

			/// <summary>
			/// Same delegation as the control-queue validator: the result is exactly the base
			/// queue-name verdict.
			/// </summary>
			public override bool Validate(object value, object parent) {
				if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);
				bool result = base.Validate(value, parent);
				if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", result);
				return result;
			}
		}        

		/// <summary>
		/// The broker queue manager name is validated with the same inherited queue-name rule as
		/// the broker queues.
		/// </summary>
		internal class WMQBrokerQMgrPropertyValidator : WmqQueueNamePropertyValidator {
			
			public WMQBrokerQMgrPropertyValidator( int domain ): base(domain)
			{
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ,"BROKERQMGR");
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN ,"BQM");
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL ,"XMSC_WMQ_BROKER_QMGR");
			}

			/// <summary>
			/// Returns the base verdict unchanged; the override only adds entry and exit tracing.
			/// </summary>
			public override bool Validate(object value, object parent) {
				if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);
				bool result = base.Validate(value, parent);
				if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", result);
				return result;
			}
		}        

		internal class WMQBrokerSubQPropertyValidator : WmqQueueNamePropertyValidator {
			
			public WMQBrokerSubQPropertyValidator( int domain ): base(domain)
			{
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ,"BROKERSUBQ");
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN ,"BSUB");
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL ,"XMSC_WMQ_BROKER_SUBQ");
			}

			/// <summary>
			/// Mirrors the CC durable-subscription validator but requires the prefix
			/// "SYSTEM.JMS.ND.". A name such as "SYSTEM.JMS.D.X" therefore fails here, because it
			/// differs from the prefix at the twelfth character.
			/// </summary>
			public override bool Validate(object value, object parent) {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);
                if (value is String)
                {
                    String stringVal = (String)value;
                    // Accepts the empty string, or a name prefixed
                    // with "SYSTEM.JMS.ND." and within INITIAL_CAPACITY.
                    if ((stringVal != null) && 
                       (stringVal.Length <= INITIAL_CAPACITY) && 
                       (stringVal.StartsWith("SYSTEM.JMS.ND.") || stringVal.Equals(""))) 
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", true, 1);
                            return true;
                    }
                }                                                     
                if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", false, 2);
                return false;
			}
		}        
		internal partial class WMQBrokerVersionPropertyValidator : WmqPropertyValidator {
			
			/// <summary>
			/// Enumerated property: admin and short-admin string values are translated to integers
			/// through valueToCanMappings.
			/// </summary>
			public WMQBrokerVersionPropertyValidator( int domain ): base(domain) {
	
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ,"BROKERVER");						
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN ,"BVER");						
					domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL ,"brokerVersion");						

					// One table h0 serves both domains, so "V1" maps to 0, "V2" to 1 and
					// "UNSPECIFIED" to -1 whichever admin name form is used. The canonical domain
					// gets no value table here.
					Hashtable h0 = new Hashtable();
					h0["V1"]			= 0;
					h0["V2"]			= 1;
					h0["UNSPECIFIED"]	= -1;
					valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ,h0);
					valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN ,h0);

					ReverseValueMappings(); //Create the reverse map
		    }
		}

        /// <summary>
        /// Creates the environment lazily on first read from propertyStore and caches it in
        /// nmqiEnvironment, so later reads return the same instance.
        /// </summary>
        public NmqiEnvironment NmqiEnvironment {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "NmqiEnvironment.get()");
                if (nmqiEnvironment == null) {
                    // The cast requires propertyStore to be an NmqiPropertyHandler; any other
                    // store type makes this getter throw InvalidCastException.
                    nmqiEnvironment = NmqiFactory.GetInstance((NmqiPropertyHandler)propertyStore);
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "NmqiEnvironment.get()");
                return nmqiEnvironment;
            }
        }

       /// <summary>
       /// Reads Environment.UserName on every access, so it reports the account the process runs
       /// under at that moment. It is virtual, so subclasses can supply another value.
       /// </summary>
       protected internal virtual String ProcessUserId{
            get{
                if (tc.EntryEnabled) Tr.Entry(tc, "GetProcessUserId()");
                String procUserID = System.Environment.UserName;
                if (tc.EntryEnabled) Tr.Exit(tc, "GetProcessUserId()", procUserID);
                return procUserID;
            }
        }

		/// <summary>
		/// Returns a two-element list of [name, value]. When a validator is registered under keyIn,
		/// its ToCanonical mapping supplies both entries; otherwise keyIn and valueIn come back
		/// unchanged. For example, a key with no validator, such as "FOO", yields ["FOO", valueIn].
		/// </summary>
		public override ArrayList MapToCanonical(String keyIn,Object valueIn) {
			if (tc.EntryEnabled) Tr.Entry(tc, "MapToCanonical(String,Object)");
			try {
				ArrayList result = new ArrayList();
		
				// An empty table and a null lookup both lead to the same pass-through result; the
				// count test only skips the lookup.
				if( propertyValidators.Count > 0 ) {
					WmqPropertyValidator validator = (WmqPropertyValidator) propertyValidators[keyIn];
					if(validator != null) {
						WmqPropertyValidatorDataType mapping = validator.ToCanonical(keyIn,valueIn);
						result.Add(mapping.Name);
						result.Add(mapping.Value);
						return result;
					} else {
						result.Add(keyIn);
						result.Add(valueIn);
						return result;
					}
				}
				
				result.Add(keyIn);
				result.Add(valueIn);
				return result;
			} 
			finally {
				if (tc.EntryEnabled) Tr.Exit(tc, "MapToCanonical(String,Object)");		
			}
		}

		/// <summary>
		/// Returns the registered validator's verdict, passing xmsPropertyContext as the parent
		/// argument. Names without a validator, and every name when the table is empty, are
		/// accepted, so unknown properties are never rejected here.
		/// </summary>
		public override bool ValidateProperty(String name,Object value) {	
			if (tc.EntryEnabled) Tr.Entry(tc, "ValidateProperty(String,Object)");

			if( propertyValidators.Count > 0 ) {
				Object val = propertyValidators[name];
				if(val != null) {
					WmqPropertyValidator validator = (WmqPropertyValidator) val;
					bool validated = validator.Validate(value, xmsPropertyContext);
					if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)");
					return validated;
				} else {
					if (tc.DebugEnabled) Tr.Debug(tc, "Unable to find validator for property " + name + " - skipping validation");
					if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)");
					return true;					
				}
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)", name, value);
			return true;
		}	

		/// <summary>
		/// Returns null when every validator passes; otherwise it returns a comma-separated list of
		/// failing keys. For example, if keys "A" and "B" fail, failedProperties becomes "A, B, "
		/// and the result is "A, B". Key order follows the table's enumeration order.
		/// </summary>
		public override String CrossPropertyValidate() {
			if (tc.EntryEnabled) Tr.Entry(tc, "CrossPropertyValidate()");
			bool allValid = true;
			String failedProperties = "";

			if( propertyValidators.Count > 0 ) {
				foreach (Object key in propertyValidators.Keys) {
					Object val = propertyValidators[key];
					if(val != null) {
						bool valid = true;
						try {
							valid = ((WmqPropertyValidator) val).CrossPropertyValidate(xmsPropertyContext);
						} catch (XMSException ex) {
							if (tc.DebugEnabled) Tr.Exception(tc, ex);
						}
						if (!valid) {
							allValid = false;
							failedProperties = failedProperties + key.ToString() + ", ";
						}
					}
				}
			}

			if (allValid) {
				if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate()");
				return null;
			}

			// Strips the trailing ", " left after the last key. When allValid is false at least
			// one key was appended, so the string is at least two characters long.
			String result = failedProperties.Substring(0, failedProperties.Length - 2);
			if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate()");
			return result;
		}

		/// <summary>
		/// Decides from the connection's command level and its sharing-conversations value. A level
		/// below 700 fails, and a sharing value of exactly 0 fails; anything else passes, -1
		/// included. Failures throw when throwException is true and return false otherwise. For
		/// example, level 710 with sharing 10 returns true, and level 600 with throwException false
		/// returns false.
		/// </summary>
		private bool CheckConnectionV7Capable(WmqConnection connection, String requestedProviderVersion, bool throwException)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CheckConnectionV7Capable(WmqConnection,String,bool)");
			bool v7connectionsAllowed = false;

			int cmdLevel = 0;
			int sharingConversations = 0;
			try {
				cmdLevel = connection.CMDLevel;
				sharingConversations = connection.SharingConversations;
				if (tc.DebugEnabled){
					Tr.Debug(tc, "CMD Level = " + cmdLevel.ToString());
					Tr.Debug(tc, "SharingConversations = " + sharingConversations.ToString());  
				}
			} catch(NmqiException ex) {
				if (tc.DebugEnabled) Tr.Exception(tc, ex);
				XMSException exception = (XMSException) XMSErrUtils.NewException(typeof(global::IBM.XMS.XMSException), "XMSFMQ6312", null);         
				IBM.WMQ.MQException mqException = new IBM.WMQ.MQException(ex.CompCode, ex.Reason, ex);
				exception.LinkedException = mqException;
			}
			
			try {		
				// The trace text treats command levels under 700 as queue managers that are not
				// version-7 capable.
				if (cmdLevel < 700)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "CheckConnectionV7Capable(WmqConnection,String,bool) , CmdLevel < 700; not a v7 capable QM");
					if (throwException){
						 throw XMSErrUtils.NewException(typeof(global::IBM.XMS.XMSException), "XMSFMQ0003",
									new object[] { requestedProviderVersion, cmdLevel }); 
					}
					v7connectionsAllowed = false;
				}
				else if (sharingConversations != -1 && sharingConversations == 0)
				{
					// The -1 test in the condition cannot change the outcome, so only a value of
					// exactly 0 reaches this branch.
					if (tc.DebugEnabled) Tr.Debug(tc, "CheckConnectionV7Capable(WmqConnection,String,bool),sharingConversations == 0; not a v7 capable client connection");
					if (throwException)
					{
						 throw XMSErrUtils.NewException(typeof(global::IBM.XMS.XMSException), "XMSFMQ0004",
									new object[] { requestedProviderVersion, sharingConversations }); 
					}
					v7connectionsAllowed = false;
				}
				else
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "CheckConnectionPV7Capable(WmqConnection) v7 capable QM and/or connection");
					v7connectionsAllowed = true;
				}
			}
			finally {
				// Runs on both the return and the throw paths, so exit tracing pairs with the
				// entry trace even when an XMSException escapes.
				if (tc.EntryEnabled) Tr.Exit(tc, "CheckConnectionV7Capable(WmqConnection,String,bool)");	        
			}
			
			return v7connectionsAllowed;
		}
		
		/// <summary>
		/// Returns normally only when the boolean property XMSC_WMQ_FORCEALLOWCLIENTCONNECTION is
		/// true; otherwise it throws INVALID_TRANSPORT_MODE_CWSMQ0010. The exit trace is written
		/// only on the success path.
		/// </summary>
		private void CheckClientConnectionAllowed()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CheckClientConnectionAllowed()");	
			bool forceAllowClientConnection = false;

			forceAllowClientConnection = propertyStore.GetBooleanProperty("XMSC_WMQ_FORCEALLOWCLIENTCONNECTION");
			if (tc.DebugEnabled) Tr.Debug(tc, "forceAllowClientConnection = " + forceAllowClientConnection.ToString());
			if (forceAllowClientConnection)
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CheckClientConnectionAllowed()");
			}
			else
			{
				throw (XMSException)XMSErrUtils.NewException(typeof(global::IBM.XMS.XMSException), "INVALID_TRANSPORT_MODE_CWSMQ0010", null);
			}
		}
		
        /// <summary>
        /// Loads each listed assembly by its full name, in array order. Assembly.Load reports its
        /// own failures by throwing, so the loop stops at the first name that cannot be loaded; the
        /// null check is a fallback that raises TypeLoadException.
        /// </summary>
        private static void LoadMqiAssemblies()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "LoadMqiAssemblies()");

            try
            {
                // Only the base MQ assembly is listed; adding names here loads them in sequence
                // under the same error handling.
                String[] assemblies = new String[] {                    
                    IBM_WMQ_BASE_ASSEMBLY_FULLNAME                                                          
                };
                String assembly = null;

                for (int i = 0; i < assemblies.Length; ++i)
                {
                    assembly = assemblies[i];
                    if (tc.DebugEnabled) Tr.Debug(tc, "Trying to load assembly: " + assembly);

                    // The following statement will throw meaningful exceptions, so we don't get explicit.
                    if (Assembly.Load(XMSClasses.GetAssemblyFullName(assembly)) == null)
                    {
                        throw XMSErrUtils.NewException(typeof(System.TypeLoadException), "CF_LOAD_ASSEMBLY_CWSMQ0021",
                            new object[] { assembly }, null, null, tc, null);                        
                    }
                    if (tc.DebugEnabled) Tr.Debug(tc, "Successfully loaded assembly: " + assembly);
                }

            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "LoadMqiAssemblies()");
            }
        }
    
       /// <summary>
       /// Sets mqiCommonServicesType_ as the CommonServices class, constructs an MQMessage to
       /// trigger initialisation, and then sets the static flag so later calls return early.
       /// transportType affects only which trace lines are written.
       /// </summary>
       private static void LoadMqiCommonServices(int transportType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "LoadMqiCommonServices()");

            if (loadedMqiCommonServices_)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "LoadMqiCommonServices(): Early return, already loaded MQI CommonServices");
                if (tc.EntryEnabled) Tr.Exit(tc, "LoadMqiCommonServices()");
                return;
            }

            // Must come before the MQMessage construction, because that construction initialises
            // the CommonServices instance from whichever class is set at that point.
            IBM.WMQ.CommonServices.CommonServicesClass = mqiCommonServicesType_;
            new IBM.WMQ.MQMessage(); // this triggers loading and initialization of CommonServices instance with
            // appropriate Common Services class.

            loadedMqiCommonServices_ = true;
            if (tc.DebugEnabled)
            {
                // Any non-null NMQ_CS_CLASS value counts as an override in the trace messages
                // below; the variable is read only when debug tracing is on.
                String commonServicesEnvVarValue = Environment.GetEnvironmentVariable("NMQ_CS_CLASS");
                bool commonServicesEnvVarOverriden = (commonServicesEnvVarValue != null);
                // Only WMQ_CM_CLIENT is traced as the managed stack; every other mode, bindings
                // included, is described as unmanaged.
                if (transportType == XMSC.WMQ_CM_CLIENT)
                {
                    if (commonServicesEnvVarOverriden)
                    {
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Managed stack: This is XMS trace only.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Managed stack: Base .NET trace will be routed to common services in effect due to env var.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Managed stack: Common services in effect = " + commonServicesEnvVarValue);
                    }
                    else
                    {
                        Tr.Debug(tc, "LoadMqiCommonServices(): Managed stack: Base .NET trace will be 'completely' interleaved with XMS trace.");
                    }
                }
                else
                {
                    if (commonServicesEnvVarOverriden)
                    {
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Unmanaged stack: This is XMS trace only.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Unmanaged stack: Base .NET trace will be routed to common services in effect due to env var.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Unmanaged stack: Common services in effect = " + commonServicesEnvVarValue);
                    }
                    else
                    {
                        Tr.Debug(tc, "LoadMqiCommonServices(): Unmanaged stack: Base .NET trace will be 'partially' interleaved with XMS trace.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): Unmanaged stack: Trace from managed base .NET code will be interleaved.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): Unmanaged stack: Trace from unmanaged base .NET code will be handled by standard MQ tracing utility.");
                    }
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "LoadMqiCommonServices()");
        }
        
        /// <summary>
        /// Throws an XMSException naming XMSC_WMQ_CONNECTION_MODE for any mode other than client,
        /// unmanaged client or bindings. This check runs even when tracing is off. With debug
        /// tracing on, it then logs the mode and whether hostName looks local.
        /// </summary>
        private void TraceConnectionInfo(int connectionMode, String hostName)
        {            
            switch (connectionMode)
            {
                case XMSC.WMQ_CM_CLIENT:
                case XMSC.WMQ_CM_CLIENT_UNMANAGED:                    
                case XMSC.WMQ_CM_BINDINGS:
                    break;
                default:
                    // The exception is built, written to trace, and then thrown, so an invalid
                    // mode never reaches the logging switch below.
                    XMSException xmsException = (XMSException) XMSErrUtils.NewException(typeof(global::IBM.XMS.XMSException), "INVALID_VALUE_CWSMQ0007", 
                        new Object[] { "XMSC_WMQ_CONNECTION_MODE", connectionMode});
                    if (tc.DebugEnabled) Tr.Debug(tc, 
                        "CreateConnection(String, String): Invalid WMQ connection mode specified. Value = " + connectionMode.ToString());
                    if (tc.DebugEnabled) Tr.Exception(tc, xmsException);
                    throw xmsException;                                                            
            }

            if (tc.DebugEnabled)
            {
                switch (connectionMode)
                {
                    case XMSC.WMQ_CM_CLIENT:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Fully Mananged Client");
                        break;
                    case XMSC.WMQ_CM_CLIENT_UNMANAGED:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Unmananged Client");
                        break;
                    case XMSC.WMQ_CM_BINDINGS:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Bindings");
                        break;
                    default:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Unknown");
                        break;
                }                

                // hostName can be null with connection mode bindings (it would come from qarams), but we are
                // just requiring to print information here.

                try
                {

                    // Check if the client is going to connect to a local queue manager.
                    String localHostName = Environment.MachineName;
                    // The comparisons short-circuit, so the DNS lookups run only when the literal
                    // checks fail. A null hostName fails the equality tests and reaches
                    // GetIPAddress; any exception from that point is swallowed by the catch below.
                    if (hostName == "localhost" ||
                        hostName == "127.0.0.1" ||
                        // We could also go through all aliases returned by Dns.GetHostEntry() function
                        // and compare if hostName matches any of the IP addresses but again it doesn't
                        // make a whole lot of a difference.
                        hostName == localHostName ||
                        InternetProtocol.GetIPAddress(hostName).ToString() == InternetProtocol.GetIPAddress(localHostName).ToString())
                    {
                        // Host name corresponds to local computer.
                        XmsManagedCommonServices commonServices = new XmsManagedCommonServices();
                        // XmsManagedCommonServices is created here only to read the installed MQ
                        // version details for the trace.
                        Tr.Debug(tc, "CreateConnection(String, String): Connecting to a 'local' queue manager");
                        Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: Version = " + commonServices.MQVersion.ToString());
                        Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: Release = " + commonServices.MQRelease.ToString());
                        // Versions up to 5 are traced with their CSD level, and later versions
                        // with their VRMF string.
                        if (commonServices.MQVersion <= 5) 
                        {
                            Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: CSD applied = " + commonServices.MQCSDApplied.ToString());
                        } 
                        else 
                        {
                            Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: VRMF = " + commonServices.MQVRMF);
                        }
                    }
                    else
                    {
                        // Host name corresponds to remote computer
                        Tr.Debug(tc, "CreateConnection(String, String): Connecting to a 'remote' queue manager");
                        // For remote hosts only the supplied name is traced; no version query is
                        // made.
                        Tr.Debug(tc, "CreateConnection(String, String): Remote queue manager: Host name = " + hostName);
                    }
                }
                catch
                {
                    // Eat-up any exceptions. No big deal.
                }                
            }
        }        
	}
}
