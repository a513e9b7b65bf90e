/*
 * Turns a JMS-style WCF endpoint URI into the XMS destination and connection-factory objects plus
 * validated send options. The constructor checks the fixed prefix and that the destination key
 * comes first, splits the query into a key/value table, insists on the connection factory and
 * initial context factory keys, and then assigns each value through a private setter that checks
 * and normalizes it. Every failure becomes an ArgumentException built by ExceptionHelper from a
 * message key. Values can only be set during construction, because all setters are private.
 */
using System;
using System.Collections;
using System.ServiceModel.Channels;
using System.Text;
using IBM.XMS;
using IBM.XMS.WCF.NLS;
using IBM.XMS.Util;

namespace IBM.XMS.WCF
{
	/// <summary>
	/// Allow access to the underlying Uri components of an XMS WCF JmsEndpointListenerUri.
	/// While this class does not usually provide normal access to all aspects of a Uri
	/// class instance, it is used here to simplify access to the constituent parts of
	/// a XMS WCF URI.
	/// </summary>
	public class JmsUri
	{
		/// <summary>
		/// Shared by all instances; every Entry, Exit and throwBlock call is guarded by
		/// EntryEnabled, so tracing costs nothing when it is off.
		/// </summary>
		private static readonly TraceHelper trace_ =
			new TraceHelper(typeof(JmsUri));

		// Internal Jms URI Properties
		internal const string URI_JMS_DESTINATION			= "destination";
		internal const string URI_JMS_CONNFACT				= "connectionFactory";
		internal const string URI_JMS_INITCONTEXTFACT		= "initialContextFactory";
		internal const string URI_JMS_TIMEOUT				= "timeout";
		internal const string URI_JMS_TARGETSERVICE			= "targetService";
		internal const string URI_JMS_TIMETOLIVE			= "timeToLive";
		internal const string URI_JMS_PERSISTENCE			= "persistence";
		internal const string URI_JMS_PRIORITY				= "priority";
		internal const string URI_JMS_REPLYDEST				= "replyDestination";
		internal const string URI_JMS_REPLYMSGFORMAT		= "replyMessageFormat";

		// Internal Jms URI Values
		internal const string URI_JMS_INITCONTEXTFACT_NOJNDI= "com.ibm.mq.jms.Nojndi";
		internal const string URI_JMS_REPLYDEST_DEFAULT		= "SYSTEM.SOAP.RESPONSE.QUEUE";

		
		// Internal Jms URI defaults
		internal const string URI_JMS_TIMEOUT_DEFAULT			= null;
		internal const string URI_JMS_TARGETSERVICE_DEFAULT		= "";
		internal const string URI_JMS_PRIORITY_DEFAULT			= "0";
		/// <summary>
		/// The Persistence setter maps both an empty value and "0" to this default, so "0" is never
		/// stored.
		/// </summary>
		internal const string URI_JMS_PERSISTENCE_DEFAULT		= "-1";
		internal const string URI_JMS_TIMETOLIVE_DEFAULT		= "0";
		internal const string URI_JMS_REPLY_MSG_FORMAT_DEFAULT	= "";

		
		// Internal Jms URI props
		String					uri_					= "";
		String					jmsTargetService_		= "";
		String					jmsTimeToLive_			= URI_JMS_TIMETOLIVE_DEFAULT;
		String					jmsPersistence_			= URI_JMS_PERSISTENCE_DEFAULT;
		String					jmsPriority_			= URI_JMS_PRIORITY_DEFAULT;
		String					jmsReplyMsgFromat_		= "";


		IDestination			jmsDestination_;
		IConnectionFactory[]	jmsConnfact_;
		String					jmsInitialContextFact_;
		/// <summary>
		/// Stays null unless a non-empty timeout is given.
		/// </summary>
		String					jmsTimeout_;
		IDestination			jmsReplyDestination_;
		
		public JmsUri(Uri uri)
		{
			if(trace_.EntryEnabled)
			{
				trace_.Entry("<init>JmsUri(Uri)", uri);
			}

			// Kept as written so that error messages and ToString show exactly what the caller
			// passed.
			uri_ = uri.OriginalString;

			// MANDITORY BASE URI should be jms:/queue
			String baseUri = Constants.BaseURI + "?";
			if (!uri.OriginalString.StartsWith(baseUri))
			{
				Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_START_STRING_WCFCH0101", new Object[]{uri_, baseUri}, trace_, this);
			
				if(trace_.EntryEnabled)
				{
					trace_.throwBlock("<init>JmsUri(Uri)", e, 1);
				}

				throw e;
			}

			// First JMS prop must be destiantion
			if (!uri.OriginalString.StartsWith(Constants.BaseURI+"?"+URI_JMS_DESTINATION))
			{
				// This is a plain prefix test on the raw string, done before any parsing, so the
				// destination key must be the first query item.
				Exception e = ExceptionHelper.Create(typeof(ArgumentException), "BAD_FIRST_PARM_WCFCH0106", new Object[]{uri_, URI_JMS_DESTINATION}, trace_, this);
			
				if(trace_.EntryEnabled)
				{
					trace_.throwBlock("<init>JmsUri(Uri)", e, 2);
				}

				throw e;
			}

			// Throws if any query item lacks a key, before the mandatory keys are checked.
			Hashtable propTable = CreatePropHashtable(uri);
			// connection factory and initial context factory are mandatory
			if (!propTable.Contains(URI_JMS_CONNFACT))
			{
				Exception e = ExceptionHelper.Create(typeof(ArgumentException), "NO_PARM_VALUE_WCFCH0102", new Object[]{uri_, URI_JMS_CONNFACT}, trace_, this);

				if(trace_.EntryEnabled)
				{
					trace_.throwBlock("<init>JmsUri(Uri)", e, 3);
				}

				throw e;
			}
			if (!propTable.Contains(URI_JMS_INITCONTEXTFACT))
			{
				Exception e = ExceptionHelper.Create(typeof(ArgumentException), "NO_PARM_VALUE_WCFCH0102", new Object[]{uri_, URI_JMS_INITCONTEXTFACT}, trace_, this);
			
				if(trace_.EntryEnabled)
				{
					trace_.throwBlock("<init>JmsUri(Uri)", e, 4);
				}

				throw e;
			}

			// The order matters: each setter can throw, so a bad value stops construction and
			// leaves any later property unassigned. The initial context factory must equal the
			// Nojndi constant exactly, or the setter throws.
			Destination			= CreateWMQDestination((String)propTable[URI_JMS_DESTINATION], URI_JMS_DESTINATION, uri_);
			ConnectionFactory	= CreateWMQConnectionFactory((String)propTable[URI_JMS_CONNFACT], uri_);
			InitialContextFactory = (String)propTable[URI_JMS_INITCONTEXTFACT];
			if (propTable.Contains(URI_JMS_TARGETSERVICE)) TargetService	= (String)propTable[URI_JMS_TARGETSERVICE];
			if (propTable.Contains(URI_JMS_REPLYMSGFORMAT)) ReplyMsgFormat	= (String)propTable[URI_JMS_REPLYMSGFORMAT];
			if (propTable.Contains(URI_JMS_TIMEOUT))		Timeout			= (String)propTable[URI_JMS_TIMEOUT];
			if (propTable.Contains(URI_JMS_TIMETOLIVE))		TimeToLive		= (String)propTable[URI_JMS_TIMETOLIVE];
			if (propTable.Contains(URI_JMS_PERSISTENCE))	Persistence		= (String)propTable[URI_JMS_PERSISTENCE];
			if (propTable.Contains(URI_JMS_PRIORITY))		Priority		= (String)propTable[URI_JMS_PRIORITY];
			// When no reply destination is given, the fixed default queue name is used, so
			// ReplyDestination is never null after construction.
			if (propTable.Contains(URI_JMS_REPLYDEST))
			{
				ReplyDestination = CreateWMQDestination((String)propTable[URI_JMS_REPLYDEST], URI_JMS_REPLYDEST, uri_);
			}
			else
			{
				ReplyDestination = CreateWMQDestination(URI_JMS_REPLYDEST_DEFAULT, URI_JMS_REPLYDEST, uri_);
			}
			
			if(trace_.EntryEnabled)
			{
				trace_.Exit("<init>JmsUri(Uri)");
			}
		}

		public IDestination Destination
		{
			get
			{
				return this.jmsDestination_;
			}
			private set
			{
				jmsDestination_ = value;
			}
		}

		public IConnectionFactory[] ConnectionFactory
		{
			get
			{
				return this.jmsConnfact_;
			}
			private set
			{
				jmsConnfact_ = value;
			}
		}

		public String InitialContextFactory
		{
			get
			{
				return this.jmsInitialContextFact_;
			}
			private set
			{
				// String.Compare is case-sensitive here, so any difference in case is rejected; an
				// empty value also compares unequal and throws.
				if (String.Compare(value, URI_JMS_INITCONTEXTFACT_NOJNDI) != 0)
				{
					throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_PARM_VALUE_WCFCH0103", new Object[]{uri_, URI_JMS_INITCONTEXTFACT, URI_JMS_INITCONTEXTFACT_NOJNDI}, trace_, this);
				}
				
				jmsInitialContextFact_ = value;
			}
		}

		public String Timeout
		{
			get
			{
				return this.jmsTimeout_;
			}
			private set
			{
				// Empty or null means no timeout and is stored as null. Otherwise the value must
				// parse as Int32 and be at least -1: "-1" passes, while "-2", "abc" or
				// "99999999999" (overflow) throw. The original text is stored, so "007" stays
				// "007".
				if (value != null && value.Length > 0)
				{
					int i = 0;
					Exception e = null;
					try
					{
						i = Convert.ToInt32(value);
					}
					catch (Exception ex)
					{
						e = ex;
					}
					if (e != null || i < -1)
					{
						throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new Object[]{uri_, URI_JMS_TIMEOUT, value}, trace_, this);
					}
				}
				else
				{
					value = null;
				}
				jmsTimeout_ = value;
			}
		}

		public String TargetService
		{
			get
			{
				return this.jmsTargetService_;
			}
			private set
			{
				jmsTargetService_ = (value == null || value.Length == 0)? "" : value;
			}
		}

		public String ReplyMsgFormat
		{
			get
			{
				return this.jmsReplyMsgFromat_;
			}
			private set
			{
				// Only MQSTR in any case, or an empty or null value, is accepted; "mqstr" is
				// stored as "MQSTR", and empty or null is stored as "".
				if (value != null && (value.ToUpper() != "MQSTR") && (value != ""))
				{
					throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new Object[]{uri_, URI_JMS_REPLYMSGFORMAT, value}, trace_, this);
				}
				else
				{
					if(trace_.EntryEnabled)
					{
						trace_.Exit("Setting replyMessageFormat to:"+value);
					}
				}
				jmsReplyMsgFromat_ = (value == null || value.Length == 0)? "" : value.ToUpper();
			}
		}

		public String TimeToLive
		{
			get
			{
				return this.jmsTimeToLive_;
			}
			private set
			{
				if (value != null && value.Length > 0)
				{
					int i = 0;
					Exception e = null;
					try
					{
						i = Convert.ToInt32(value);
					}
					catch (Exception ex)
					{
						e = ex;
					}
					// Must parse as a non-negative Int32; empty or null becomes "0".
					if (e != null || i < 0)
					{
						throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new Object[]{uri_, URI_JMS_TIMETOLIVE, value}, trace_, this);
					}
				}
				else
				{
					value = URI_JMS_TIMETOLIVE_DEFAULT;
				}
				jmsTimeToLive_ = value;
			}
		}

		public String Persistence
		{
			get
			{
				return this.jmsPersistence_;
			}
			private set
			{
				if (value != null && value.Length > 0)
				{
					int i = 0;
					Exception e = null;
					try
					{
						i = Convert.ToInt32(value);
					}
					catch (Exception ex)
					{
						e = ex;
					}
					// Only 0 to 2 are accepted. "0" is then replaced by "-1", so "0" yields "-1"
					// while "2" stays "2".
					if (e != null || i < 0 || i > 2)
					{
						throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new Object[]{uri_, URI_JMS_PERSISTENCE, value}, trace_, this);
					}
					if (i == 0) value = URI_JMS_PERSISTENCE_DEFAULT;
				}
				else
				{
					value = URI_JMS_PERSISTENCE_DEFAULT;
				}
				jmsPersistence_ = value;
			}
		}

		public String Priority
		{
			get
			{
				return this.jmsPriority_;
			}
			private set
			{
				if (value != null && value.Length > 0)
				{
					int i = 0;
					Exception e = null;
					try
					{
						i = Convert.ToInt32(value);
					}
					catch (Exception ex)
					{
						e = ex;
					}
					// Must be 0 to 9; empty or null becomes "0". The text is stored as given, for
					// example "5".
					if (e != null || i < 0 || i > 9)
					{
						throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new Object[]{uri_, URI_JMS_PRIORITY, value}, trace_, this);
					}
				}
				else
				{
					value = URI_JMS_PRIORITY_DEFAULT;
				}
				jmsPriority_ = value;
			}
		}

		public IDestination ReplyDestination
		{
			get
			{
				return this.jmsReplyDestination_;
			}
			private set
			{
				jmsReplyDestination_ = value;
			}
		}

		public override String ToString()
		{
			if(trace_.EntryEnabled)
			{
				trace_.Entry("ToString()");
			}
			// The null branch only matters if OriginalString is null, because uri_ starts as ""
			// and is always assigned in the constructor.
			String rc = uri_ == null ? "<null>" : uri_;
			if(trace_.EntryEnabled)
			{
				trace_.Exit("ToString()", rc);
			}
			return rc;
		}

		private static Hashtable CreatePropHashtable(Uri uri)
		{
			Hashtable propTable = new Hashtable();
			// The query is unescaped before it is split, so percent-encoded characters are decoded
			// first.
			String query = uri.GetComponents(UriComponents.Query, UriFormat.Unescaped);
			if (query != null && query.Length > 0)
			{
				// Strips a single leading '?' if the returned component has one.
				if (query.StartsWith("?")) query = query.Substring(1);
				String[] props = query.Split('&');
				for (int i = 0; i < props.Length; ++i)
				{
					// k > 0 needs a non-empty key. "=x", "flag" and the empty item left by a
					// trailing "&" all throw, while "a=" gives key "a" with value "".
					int k = props[i].IndexOf('=');
					if (k > 0)
					{
						// The indexer overwrites, so with a repeated key the last value wins;
						// IndexOf finds the first '=', so the value may itself contain '='.
						propTable[props[i].Substring(0, k)] = props[i].Substring(k+1);
					}
					else
					{
						System.Exception e = ExceptionHelper.Create(typeof(ArgumentException), "BAD_URI_FORMAT_WCFCH0112", new Object[]{uri.OriginalString}, trace_, null);

						if(trace_.EntryEnabled)
						{
							trace_.throwBlock("CreatePropHashtable(Uri)", e);
						}

						throw e;
					}
				}
			}
			return propTable;
		}

		private static IConnectionFactory[] CreateWMQConnectionFactory(String cfString, String uri)
		{
			return new WmqConnFact(cfString, uri).WMQConnectionFactory;
		}

		private static IDestination CreateWMQDestination(String destString, String jmsPropName, String uri)
		{
			// A missing or empty destination is rejected here, which also covers
			// "replyDestination=".
			if (destString == null || destString.Length == 0)
			{
				System.Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new Object[]{uri, jmsPropName, destString}, trace_, null);

				if(trace_.EntryEnabled)
				{
					trace_.throwBlock("CreateWMQDestination(String,String,String)", e, 1);
				}

				throw e;
			}

			String wmqDestString;
			int destDelimPos = destString.IndexOf('@');
			int remQMLen = destString.Length - destDelimPos - 1;
			if (destDelimPos != -1)
			{
				// Remote destination specified
				if (destDelimPos == 0 || remQMLen == 0)
				{
					System.Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_NAME_WCFCH0105", new Object[]{uri, jmsPropName}, trace_, null);

					if(trace_.EntryEnabled)
					{
						trace_.throwBlock("CreateWMQDestination(String,String,String)", e, 2);
					}

					throw e;
				}
				wmqDestString = new StringBuilder().AppendFormat("queue://{0}/{1}", destString.Substring(destDelimPos+1, remQMLen), destString.Substring(0, destDelimPos)).ToString();
			}
			else
			{
				// local destination specified
				wmqDestString = "queue:///" + destString;
			}
			return XMSFactoryFactory.GetInstance(XMSC.CT_WMQ).CreateQueue(wmqDestString);
		}
	}
}
