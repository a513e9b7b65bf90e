using System;
using System.Collections;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
	/// <summary>
	/// Queue or topic destination that hands naming and URIs to a provider destination, holds
	/// default delivery settings and counts its users.
	/// </summary>
	public class XmsDestinationImpl : XmsPropertyContextImpl, IDestination, IDisposable
	{
		#region Local Private Data Members
		internal ProviderDestination providerDestination_;

		/// <summary>
		/// Number of current users; changed only through Interlocked, and it must never go below
		/// zero.
		/// </summary>
		private int useCount_ = 0;
		private readonly Object useCountLock_ = new Object();

		//------------------------------------
		// Configure trace with MSResources   
		//------------------------------------
		private static readonly TraceComponent tc =
			Tr.Register(typeof(XmsDestinationImpl),
				"XmsClientImpl",
				"amqmxmsstd.NLS.CWSMQMessages");

		#endregion

		#region Constructors
		public XmsDestinationImpl()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "XmsDestinationImpl()");
			try
			{
				Initialise(null);
			}
			catch (XMSException e)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, e);
				throw;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "XmsDestinationImpl()");
			}
		}

		public XmsDestinationImpl(String name)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "XmsDestinationImpl(String)", name);
			try
			{
				// Temporary destinations may be built without a name; every other destination
				// needs a real name.
				if (!(this is XmsTemporaryQueueImpl)&&
					!(this is XmsTemporaryTopicImpl))
				{
					// A bare scheme prefix with nothing after it counts as having no name.
					if (name == null ||
						name.Length == 0 ||
						name.Equals("queue://")||
						name.Equals("topic://"))
					{
							throw new XMSException("UNEXPECTED ERROR");
					}
				}
				
				Initialise(name);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "XmsDestinationImpl(String)");
			}
		}
		#endregion

		#region Public
		public virtual String DestinationName
		{
			get
			{
				return ToURI();
			}
		}

		public virtual int UseCount
		{
			get
			{
				return useCount_;
			}
		}

		public virtual String Name
		{
			get
			{
				// The provider destination's name takes priority over the stored property.
				if (providerDestination_ != null)
				{
					string value = providerDestination_.Name;
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Name.get(), value = " + value);
					return value;
				}
				//
				// Try and get the string from our properties as the destination might have been null
				// or constructed with a default construtor
				//

				try
				{
					string value = GetStringProperty("XMSC_DESTINATION_NAME");
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Name.get(), value = " + value);
					return value;
				}
				catch (XMSException ex)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, ex);
					// A missing name property is returned as null rather than thrown.
					return null;
				}
			}
			set
			{
				SetStringProperty("XMSC_DESTINATION_NAME", value);
			}
		}

		public virtual DestinationType TypeId
		{
			get
			{
				// Queue is the fallback, so any type that is not a topic counts as a queue.
				if ((this is XmsTopic) || (this is XmsTemporaryTopicImpl))
					return DestinationType.Topic;
				else
					return DestinationType.Queue;
			}
		}

		//------------------------------------------------------------------------------
		// Method: XmsDestinationImpl.initialise
		//------------------------------------------------------------------------------ 
		///<summary>
		/// This method initialises an XmsDestinationImpl.
		///
		/// <para> </para>
		///</summary>
		/// <param name="name"></param>
		public virtual void Initialise(String name)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Initialise(String)", name);
			try {
				// Defaults go in first so that the provider destination built next already sees
				// them.
				SetDefaultProperties();

				if (name == null)
				{
					SetProviderDestination();
				}
				else
				{
					SetProviderDestination(name);
				}
			} finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Initialise(String)");
			}
		}

		//------------------------------------------------------------------------------
		// Method: XmsDestinationImpl.copyProperties
		//------------------------------------------------------------------------------ 
		///<summary>
		/// This method copies all the properties from one XmsDestinationImpl to another.
		///
		/// <para> </para>
		///</summary>
		/// <param name="fromDest"></param>
		public void CopyProperties(XmsDestinationImpl fromDest)
		{
			// Copied entries overwrite existing keys; keys only this destination has are kept.
			Hashtable fromProperties = fromDest.Properties;
			foreach (DictionaryEntry kvp in fromProperties)
			{

				properties_[kvp.Key.ToString()] = fromProperties[kvp.Key];
			}
			//
			// Only need to copy the provider destination XmsDestinationImpl,
			// the provider destination will hold the 
			// XmsDestinationImpl that set it. 
			//
			providerDestination_.CopyProperties(fromDest.providerDestination_);
		}
		//------------------------------------------------------------------------------
		// Method: XmsDestinationImpl.setProviderDestination
		//------------------------------------------------------------------------------ 
		///<summary>
		/// Create the provider level object. This is called to construct 
		/// the provider object to which 
		/// the XmsDestinationImpl itself delegates. 
		///
		/// <para> </para>
		///</summary>
		public virtual void SetProviderDestination()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetProviderDestination()");

			try
			{
				SetProviderDestination((String)null);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "SetProviderDestination()");
			}
		}
		//------------------------------------------------------------------------------
		// Method: XmsDestinationImpl.setProviderDestination
		//------------------------------------------------------------------------------ 
		///<summary>
		/// Create the provider level object. This is called to construct 
		/// the provider object to which 
		/// the XmsDestinationImpl itself delegates. 
		///
		/// <para> </para>
		///</summary>        
		public virtual void SetProviderDestination(String name)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetProviderDestination(String)", name);

			try
			{
				// A provider destination that already exists is kept, so a name passed on later
				// calls is ignored.
				if (providerDestination_ == null)
				{
					ProviderFactoryFactory factories = ((XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory("IBM.XMS.Client.WMQ")).ProviderFactoryFactory;
					// 1 selects a queue and 2 a topic; any other subclass keeps the unknown type.
					int type = ProviderConstants.PROVIDER_DESTINATION_TYPE_UNKNOWN;
					if ((this is XmsQueue) || (this is XmsTemporaryQueueImpl))
					{
						type = 1;
					}
					else if ((this is XmsTopic) || (this is XmsTemporaryTopicImpl))
					{
						type = 2;
					}

					SetProviderDestination(factories.CreateProviderDestination(type,
						name, this));
				}
			} finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "SetProviderDestination(String)");
			}
		}

		//------------------------------------------------------------------------------
		// Method: XmsDestinationImpl.setProviderDestination
		//------------------------------------------------------------------------------ 
		///<summary>
		/// Sets the provider level object to which 
		/// the XmsDestinationImpl itself delegates. 
		///
		/// <para> </para>
		///</summary>
		public virtual void SetProviderDestination(ProviderDestination providerDest)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetProviderDestination(ProviderDestination)");
			providerDestination_ = providerDest;

			if (tc.EntryEnabled) Tr.Exit(tc, "SetProviderDestination(ProviderDestination)");
		}

		//------------------------------------------------------------------------------
		// Method: XmsDestinationImpl.getProviderDestination
		//------------------------------------------------------------------------------ 
		///<summary>
		/// Retrieve the provider level object.
		///
		/// <para> </para>
		///</summary>
		public virtual ProviderDestination GetProviderDestination()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetProviderDestination()");
			try
			{
				// Builds the provider destination on first use, so the result is never null unless
				// the factory returns null.
				SetProviderDestination();
				return providerDestination_;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "GetProviderDestination()");
			}
		}

		public override string ToString()
		{    
			if (tc.EntryEnabled) Tr.Entry(tc, "ToString()"); 
			String atoString = null;
			try
			{
				atoString = ToURI();
				
				// If our XmsDestinationImpl does not return a valid uri then we need to use
				// the default toString() impl
				atoString = atoString == null ? base.ToString() : atoString;

				return atoString;
			} 
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ToString()", atoString);
			}
		}

		protected internal virtual string ToURI()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ToURI()");

			string atoURI = null;
			
			try
			{
				// Delegate to our provider destination
				if (providerDestination_ != null)
				{   
					atoURI = providerDestination_.ToURI();        
				}              
			}
			catch (XMSException x)
			{
			if (tc.DebugEnabled) Tr.Exception(tc, x);
				throw;
			} 
			finally
			{      
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ToURI()", atoURI);
			}

			return atoURI;
		}

		public virtual void IncrementUseCount()
		{        
			if (tc.EntryEnabled)
				Tr.Entry(tc, "IncrementUseCount()");

			//
			// use interlocked class to increment the wait count
			//         
			System.Threading.Interlocked.Increment(ref useCount_);
					
			if (tc.DebugEnabled)
				Tr.Debug(tc, "The usecount of destination after increment", useCount_);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "IncrementUseCount()");

		}

		public virtual void DecrementUseCount()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "DecrementUseCount()");

			// use interlocked class to decrement the wait count        
			System.Threading.Interlocked.Decrement(ref useCount_);

			if (tc.DebugEnabled)
				Tr.Debug(tc, "The usecount of destination after decrement", useCount_);


			// Reaching below zero means more decrements than increments; the count stays negative
			// after the throw.
			if (useCount_ < 0)
			{
				throw XMSErrUtils.NewException(typeof(XMSException),
					"XJ005001 - UseCount on Destination is invalid", new object[]{useCount_},
					null, null);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "DecrementUseCount()");
		}
		#endregion

		#region Protected
        //------------------------------------------------------------------------------
        // Method: XmsDestinationImpl.setDefaultValues
        //------------------------------------------------------------------------------ 
        ///<summary>
        /// This method sets the default values of the properties of the destination
        /// 
        /// <para> </para>
        ///</summary>
		protected virtual void SetDefaultProperties()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetDefaultProperties()");
			try
			{

				// Sets the admin object type: 33 for queues, 34 for topics, 36 for everything
				// else.
				if (this is XmsQueue)
				{
					SetShortProperty("XMSC_ADMIN_OBJECT_TYPE", 33);
				}
				else if (this is XmsTopic)
				{
					SetShortProperty("XMSC_ADMIN_OBJECT_TYPE", 34);
				}
				else
				{
					SetShortProperty("XMSC_ADMIN_OBJECT_TYPE", 36);
				}

				// -2 means "not set by the destination", so the producer's own value applies;
				// ProducerProperties checks for this same value.
				SetIntProperty("deliveryMode", -2);

				SetLongProperty("timeToLive", -2L);

				SetIntProperty("priority", -2);
			}
			catch (XMSException e)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, e);
				throw XMSErrUtils.NewException(typeof(XMSException),
					"XJ005008",
					new object[] { "Exception Received", e}, e, null);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "SetDefaultProperties()");
			}
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Dispose()");
			try
			{
				Dispose(true);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Dispose()");
			}
		}

		#endregion

		#region Protected Dispose
		protected virtual void Dispose(bool disposing)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Dispose(disposing)", disposing);
			try
			{
				if (disposing)
				{
					// Disposing deletes temporary destinations only; permanent ones have nothing
					// to release.
					if (this is TemporaryDestinationInternal)
					{
						((TemporaryDestinationInternal)this).Delete();
					}
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Dispose(disposing)");
			}
		}
		#endregion
	}
}
