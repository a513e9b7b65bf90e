/*
 * Turns a reference to an administered object, identified by its class name, into a matching XMS
 * object built through reflection. The static constructor fills a shared name table once, before
 * any call to GetObject. GetObject maps the reference's class name to an XMS type name and creates
 * that type through its parameterless constructor, but only if it implements XmsPropertyContext. A
 * connection factory whose TRAN property resolves to 2 is dropped. The reference's properties are
 * then copied onto the new object through PropertyMapper.
 */
using System;
using System.Collections;

using IBM.XMS.Admin;
using IBM.XMS.Util;
using IBM.XMS.Admin.Objects;

namespace IBM.XMS.Client.Impl
{
	class WmqFactoryFactoryImpl : XmsFactoryFactoryImpl
	{
		#region Private Data Members
	   
		private static readonly TraceComponent tc =
			Tr.Register(typeof(WmqFactoryFactoryImpl),                  
			"XmsExternal",
			"amqmxmsstd.NLS.CWSMQMessages");
		#endregion
        
		#region ctor

		public WmqFactoryFactoryImpl()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WmqFactoryFactoryImpl()");
			}
            
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WmqFactoryFactoryImpl()");
			}
		}
		#endregion

		#region initilization
		/// <summary>
		/// Keyed by the reference's class name, valued by the XMS type name to create; in the code
		/// shown it is written only by InitializeTypeMappings and afterwards only read by
		/// GetObject.
		/// </summary>
		private static Hashtable typeMappings_ = new Hashtable();
		static WmqFactoryFactoryImpl()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WmqFactoryFactoryImpl()_ctor(static)");
			}

			if (tc.DebugEnabled)
			{
				Tr.Debug(tc,"@(#) 1.6 clients/dotnetclient/src/code/ClientImpl/Admin/WmqFactoryFactoryImpl.cs, netClient, nn00 09/11/17 05:22:55");
			}

			InitializeTypeMappings();

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WmqFactoryFactoryImpl()_ctor(static)");  
			}
		}
		private static void InitializeTypeMappings()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "InitializeTypeMappings()");
			}

			// class representing connection factory
			typeMappings_["com.ibm.mq.jms.MQConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
			// The XA, topic and queue variants all resolve to the same connection factory type, so
			// GetObject treats them alike.
			typeMappings_["com.ibm.mq.jms.MQXAConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
			typeMappings_["com.ibm.mq.jms.MQTopicConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
			typeMappings_["com.ibm.mq.jms.MQXATopicConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
			typeMappings_["com.ibm.mq.jms.MQQueueConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
			typeMappings_["com.ibm.mq.jms.MQXAQueueConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";

			// class representing destination
			typeMappings_["com.ibm.mq.jms.MQQueue"] = "IBM.XMS.Admin.Objects.MQQueue";
			typeMappings_["com.ibm.mq.jms.MQTopic"] = "IBM.XMS.Admin.Objects.MQTopic";

			// BaseJMS classes
			typeMappings_["com.ibm.ejs.jms.JMSConnectionFactoryHandle"] =
				"IBM.XMS.Admin.Objects.MQConnectionFactory";
			typeMappings_["com.ibm.ejs.jms.JMSQueueConnectionFactoryHandle"] =
				"IBM.XMS.Admin.Objects.MQConnectionFactory";
			typeMappings_["com.ibm.ejs.jms.JMSTopicConnectionFactoryHandle"] =
				"IBM.XMS.Admin.Objects.MQConnectionFactory";

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "InitializeTypeMappings()");
			}
		}
		#endregion

		#region public methods
		public static object GetObject(IBM.XMS.Admin.Reference refObj)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "GetObject(IBM.XMS.Admin.Reference)");
			}

			object returnValue = null;

			try
			{
				string names = refObj.ClassName;

				// A class name with no entry yields null rather than an exception; the finally
				// block still traces the exit.
				if (!typeMappings_.ContainsKey(names))
				{
					return null;
				}

				// Use the mapped type name if one is available.
				if (typeMappings_[refObj.ClassName] != null)
				{
					names = (string)typeMappings_[refObj.ClassName];
				}                
                
				// Type.GetType with a name that is not assembly-qualified searches only the
				// calling assembly and mscorlib, and returns null if the type is not found, which
				// leaves the result null.
				Type type = Type.GetType(names);

				// create an instance of the class asked for
				if ((type != null) && type.GetInterface("IBM.XMS.XmsPropertyContext") != null)
				{
					XmsPropertyContext context = (XmsPropertyContext)type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] {}, new System.Reflection.ParameterModifier[] {}).Invoke(new object[] { });                

					// Make sure we have an object
					if (context != null)
					{                    
						// If it is a Connection Factory, look at the transport type from the map
						if (context is IConnectionFactory && refObj.Properties.ContainsKey("TRAN"))
						{
							object nativeValue = refObj.Properties["TRAN"];

							// if the value is string convert it to integer
							int transportType = 2;
							if (nativeValue is String)
							{
								transportType = Convert.ToInt32((string)nativeValue);
							}
							else if (nativeValue is int)
							{
								transportType = (int)nativeValue;
							}

							// Transport type 2 - BASE JMS does not have a direct JMS equivalent
							// do not create a CF in this scenario
							if (transportType == 2)
							{
								context = null;
							}
						}

						// Set the properties of the newly created CF only if CF was created
						if (context != null)
						{
							// Native property names are translated to XMS names first. A property
							// the object rejects with an XMSException is skipped, so the remaining
							// ones are still applied.
							foreach (DictionaryEntry entry in PropertyMapper.NativeToXms(
									refObj.Properties,
									PropertyMapper.ObjectType.AdminObject,
								true))
							{
								try
								{
									context.SetObjectProperty((string)entry.Key, entry.Value);
								}
								catch (XMSException)
								{ 
									if (tc.EntryEnabled)
									{
										Tr.Debug(tc, "Ignoring property " + entry.Key + " whose value is " + entry.Value);
									}
								}
							}
						}
					}

					// This is null when TRAN resolved to 2; if the type was not found or lacks the
					// interface, this line is never reached and the result stays null.
					returnValue = context;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "GetObject(IBM.XMS.Admin.Reference)");
				}
			}
			
			return returnValue;
		}
		#endregion

	}
}
