using System;

using IBM.XMS.Util;
using IBM.WMQ;

namespace IBM.XMS.Client.WMQ.Messages
{
	public abstract class WmqMessageHeader : WmqMessageProps
	{
    #region Class Variabls
    // Trace component and file
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageHeader), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");
    // Possible values of jmsDeliveryMode field
		internal const DeliveryMode DEFAULT_DELIVERY_MODE = DeliveryMode.DELIVERY_MODE_NONE;

		// Default priority value as defined in MQ spec
		internal const int DEFAULT_PRIORITY = 4;

		// Default values of standard JMS headers
		internal const long DEFAULT_TIMESTAMP = 0;
		internal const long DEFAULT_TIME_TO_LIVE = 0L;
		internal const long DEFAULT_EXPIRATION = 0L;
		internal const bool DEFAULT_REDELIVERED = false;
		internal const WmqPersistenceType DEFAULT_PERSISTENCE = WmqPersistenceType.AS_Q_DEF;

		internal const string MCD_URI_PREFIX = "mcd://";

		// Indicates that MQMD.CorrelId contains a string which should be
		// interpreted as a 24-byte binary value
		// Maintain case of these characters 'ID:'
		internal const string ID_STRING = "ID:";
		#endregion

		#region Instance variables
		// Instance variables
		private byte[] jmsMessageIDAsBytes = new byte[24];
		private String jmsCorrelationID_;
		private byte[] jmsCorrelationIDAsBytes_;
		private String jmsDestinationAsString_;
		private long jmsExpiration_;
		private String jmsMessageID_;
		private int jmsPriority_ = DEFAULT_PRIORITY;
		private bool jmsRedelivered_;
		private String jmsReplyToAsString_;
		private long jmsTimestamp_;
		private String jmsType_;
		private long timeToLive_;
		private WmqPersistenceType persistence_ = DEFAULT_PERSISTENCE;
		internal string jmsType_Domain;
		internal string jmsType_Set;
		internal string jmsType_Type;
		internal string jmsType_Format;
		internal string messageClass_ = WmqMessage.CLASS_NONE;
		internal bool hideDeliveryMode;
		#endregion

		#region Constructors
		public WmqMessageHeader() : base()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
			if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
		}
		#endregion

		#region Properties
		public String JMSCorrelationID
		{
			get
			{
			// The string form is rebuilt lazily from the bytes only when bytes exist. The bytes
			// setter clears the cached string so that it is regenerated here.
			if (jmsCorrelationID_ == null && CorrelIdIsNative)
                {
					jmsCorrelationID_ = WmqXmsUtils.IdToString(jmsCorrelationIDAsBytes_);
				}
				return jmsCorrelationID_;
			}
			set
			{
				if (value == null)
				{
					jmsCorrelationID_ = null;
					jmsCorrelationIDAsBytes_ = null;
				}
				else if (value.StartsWith(ID_STRING))
				{
					bool hasUpper = false;
					int len = value.Length;
					// The prefix is three characters, so an even total length means an odd count
					// of hex digits, which cannot form whole bytes. For example, "ID:abc" (length
					// 6) is rejected and "ID:abcd" (length 7) is accepted.
					if (len%2 == 0)
					{
						if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_() : Bad hex string : " + value);
						throw new ArgumentException();
					}

					// Every character after the "ID:" prefix must parse as a single hex digit,
					// otherwise ArgumentException is thrown. The loop runs from index 3 because
					// the prefix is three characters long.
					for(int i=3;i<len;i++)
					{
						char c = value[i];
						try
						{
							Convert.ToInt32(c.ToString(), 16);
						}
						catch (Exception)
						{
							if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_(): Invalid hex digit in " + value);
							throw new ArgumentException();
						}
						if (char.IsUpper(c)) 
						{
							hasUpper = true;
						}
					}
					if (hasUpper)
					{
						// Hex digits are lowercased so that the same bytes always give the same
						// string. The "ID:" prefix keeps its case.
						value = ID_STRING + value.Substring(3).ToLower();
					}
					jmsCorrelationID_ = value;
					// The byte form is decoded starting at offset 3, so the prefix is skipped.
					// After this, CorrelIdIsNative reports true.
					jmsCorrelationIDAsBytes_ = HexToBin.Convert(jmsCorrelationID_, 3);
				}
				else
				{
                    jmsCorrelationID_ = value;

					// In MQ can not convert our JMSCorrelationId to a ccsid of 0 so just set the MQCsrcId to a null byte[]
					jmsCorrelationIDAsBytes_ = null;
				}
			}
			}

		public byte[] JMSCorrelationIDAsBytes
		{
			get
			{
			return jmsCorrelationIDAsBytes_;
			}
			set
			{
				if (value == null)
				{
					jmsCorrelationID_ = null;
					jmsCorrelationIDAsBytes_ = null;
				}
				else
				{
	                // The caller's array is copied, so later changes the caller makes to it do not
	                // alter the stored ID.
	                jmsCorrelationIDAsBytes_ = new byte[value.Length];
	                Array.Copy(value, 0, jmsCorrelationIDAsBytes_, 0, value.Length);
					jmsCorrelationID_ = null;
				}
			}
		}

		public DeliveryMode JMSDeliveryMode
		{
			get
			{
				DeliveryMode returnValue;
				// Only the persistent and non-persistent values map to real delivery modes. HIGH
				// and NORMAL read back as DELIVERY_MODE_NONE but stay visible. Any other value
				// sets hideDeliveryMode as a side effect of this getter.
				switch(Persistence)
				{
				case WmqConstants.MQPER_PERSISTENT:
					returnValue = DeliveryMode.Persistent;
					hideDeliveryMode = false;
					break;
				case WmqConstants.MQPER_NOT_PERSISTENT:
					returnValue = DeliveryMode.NonPersistent;
					hideDeliveryMode = false;
					break;
				case (int)WmqPersistenceType.HIGH:
					returnValue = DeliveryMode.DELIVERY_MODE_NONE;
					hideDeliveryMode = false;
					break;
				case (int)WmqPersistenceType.NORMAL:
					returnValue = DeliveryMode.DELIVERY_MODE_NONE;
					hideDeliveryMode = false;
					break;
				default:
					returnValue = DeliveryMode.DELIVERY_MODE_NONE;
					hideDeliveryMode = true;
					break;
				}
				return returnValue;
			}
			set
			{
				switch(value)
				{
					case DeliveryMode.NonPersistent: 
						Persistence = WmqConstants.MQPER_NOT_PERSISTENT; 
						break;
					case DeliveryMode.Persistent: 
						Persistence = WmqConstants.MQPER_PERSISTENT;
						break;
					case DeliveryMode.DELIVERY_MODE_NONE: 
						// DELIVERY_MODE_NONE is stored as NORMAL, so reading it back gives
						// DELIVERY_MODE_NONE with hideDeliveryMode false.
						Persistence = (int)WmqPersistenceType.NORMAL;
						break;
					default:
						throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
							new Object[]{"JMSDeliveryMode", value.ToString("X")}, null, this, tc);
				}
			}
		}

		public string JMSDestinationAsString
		{
			get
			{
				return jmsDestinationAsString_;
			}
			set
			{
				jmsDestinationAsString_ = value;
			}
		}

		public long JMSExpiration
		{
			get
			{
				return jmsExpiration_;
			}
			set
			{
				jmsExpiration_ = value;
			}
		}

		public string JMSMessageID
		{
			get
			{
				return jmsMessageID_;
			}
			set
			{
				jmsMessageID_ = value;
			}
		}

		public byte[] JMSMessageIDAsBytes
		{
			get
			{
			return jmsMessageIDAsBytes;
			}
			set
			{
				// The stored ID is always exactly 24 bytes. Longer input is truncated and shorter
				// input is zero-padded; a 10-byte input keeps bytes 0 to 9 and zeroes bytes 10 to
				// 23. A null value throws on the Length read.
				byte[] tempArray = new byte[24];
				int length = value.Length;
				if (length > 24)
				{
					length = 24;
				}
				Array.Copy(value, 0, tempArray, 0, length);
				for(int i=length;i<24;i++)
				{
					tempArray[i] = 0;
				}
				jmsMessageIDAsBytes = tempArray;
			}
		}

		// returns the JMS Priority (4 by default).
		public int JMSPriority
		{
			get
			{
				return jmsPriority_;
			}
			set
			{
				jmsPriority_ = value;
			}
		}

		public bool JMSRedelivered
		{
			get
			{
				return jmsRedelivered_;
			}
			set
			{
				jmsRedelivered_ = value;
			}
		}
		
		public string JMSReplyToAsString
		{
			get
			{
				return jmsReplyToAsString_;
			}
			set
			{
				jmsReplyToAsString_ = value;
			}
		}

		public long JMSTimestamp
		{
			get
			{
				return jmsTimestamp_;
			}
			set
			{
				jmsTimestamp_ = value;
			}
		}

		public String JMSType
		{
			get
			{
				return jmsType_;
			}
			set
			{
				// Here we allow only the scenario
				//      a) where the user it setting the value to null
				//      or
				//      b) the JMSType doesn't start with mcd
				//      or
				//      c) the JMSType starts with mcd and the message class is bytes or text
				if(value != null && value.StartsWith(MCD_URI_PREFIX) && 
				   !messageClass_.Equals(WmqMessage.CLASS_BYTES) && !messageClass_.Equals(WmqMessage.CLASS_TEXT))
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "JMSType.set(): Invalid value, throwing exception.");
						Tr.Debug(tc, "JMSType.set(): Invalid value = " + value + ", messageClass_ = " + messageClass_);
					}
					throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
							new object[]{"JMSType", value}, null, this, tc);
				}
				// Parse on the basis of "format=" rather
				// than assuming it at a certain place in the string
				else if(value != null && value.StartsWith(MCD_URI_PREFIX))
				{
					string domain = null;
					string set = null;
					string type = null;
					string format = null;
					int i = MCD_URI_PREFIX.Length; // 6;

					//Things like message refs etc (the stuff after the '?')
					//won't change, so let's strip those off to make life easier as 
					//the rest of it is going to be variable in length
					int dataEnd = value.IndexOf('?', i);
					string errorCheck;
					if (dataEnd == -1)
					{
						errorCheck = value;
					}
					else
					{
						errorCheck = value.Substring(0, dataEnd);
					}

					//Find the domain
					int j = errorCheck.IndexOf('/', i);
					if (j == -1)
					{
						if (errorCheck.Length <= MCD_URI_PREFIX.Length)
						{
							//An empty domain is not allowed
							throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
								new object[]{"JMSType", value}, null, this, tc);
						}

						domain = errorCheck.Substring(i);
					}
					else
					{					
						if (j == i)
						{
							//An empty domain is not allowed
							throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
								new object[]{"JMSType", value}, null, this, tc);
						}

						domain = errorCheck.Substring(i, j-i);
						i = j+1;

						//Find the set
						j = errorCheck.IndexOf('/', i);
						if (j == -1)
						{
							set = errorCheck.Substring(i);
						}
						else
						{
							set = errorCheck.Substring(i, j - i);
							i = j + 1;

							//find the type
							type = errorCheck.Substring(i);
						}
					}

					//See if there's a format in there.
					if (dataEnd > 0)
					{
						// The '?' must be followed directly by "format=". The format runs to the
						// end of the string and may not contain a further '&' parameter.
						if (value.Length >= dataEnd + 8 && value.Substring(dataEnd, 8).Equals("?format="))
						{
							format = value.Substring(dataEnd+8);
							//But only up to a certian point
							if(format.IndexOf('&') != -1)
							{
								throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
									new object[]{"JMSType", value}, null, this, tc);
							}
						}
						else
						{
							//We had a '?', but it wasn't followed by a format
							throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
								new object[]{"JMSType", value}, null, this, tc);
						}
					}

					jmsType_Domain = domain;
					jmsType_Set = set;
					jmsType_Type = type;
					jmsType_Format = format;
				}

				jmsType_ = value;
			}
		}

		public long TimeToLive
		{
			get
			{
				return timeToLive_;
			}
			set
			{
				// A zero TTL means no expiry. Any other value is added to the current time in
				// milliseconds, so a TTL of 5000 at time 1000 gives an expiration of 6000. The
				// expiration is taken when the TTL is set, not when the message is sent.
				if (value == 0)
                {
                    JMSExpiration = 0;
				}
				else
				{
					long current = Time.CurrentTimeMillis();
					JMSExpiration = value + current;
				}
				if (tc.DebugEnabled) Tr.Debug(tc, "TimeToLive.set(): Expiration = " + jmsExpiration_);
				timeToLive_ = value;
			}
		}

		public int Persistence
		{
			get
			{
				return (int)persistence_;
			}
			set
			{
				// The int is cast to the enum without a range check. Unknown values are kept and
				// later read back through JMSDeliveryMode's default case.
				persistence_ = (WmqPersistenceType)value;
			}
		}

		public bool CorrelIdIsNative
		{
			get
			{
				return jmsCorrelationIDAsBytes_ != null;
			}
		}
		#endregion
	}
}
