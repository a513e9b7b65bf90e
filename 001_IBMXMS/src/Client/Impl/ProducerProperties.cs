using System;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
	/// <summary>
	/// Object to cache per-producer properties in a locally indexable form.
	/// </summary>
	internal class ProducerProperties
	{

		//------------------------------------
		// Configure trace with MSResources   
		//------------------------------------
		private static readonly TraceComponent tc = Tr.Register(
													typeof(ProducerProperties), 
													"XmsClientImpl", 
													"amqmxmsstd.NLS.CWSMQMessages");

		/// <summary>
		/// int.MinValue marks an override as unset; a real destination value can never equal it.
		/// </summary>
		private int unsetDeliveryMode = int.MinValue;
		private int unsetPriority = int.MinValue;
		/// <summary>
		/// Kept as int.MinValue even though the field is long, so that it matches the int
		/// sentinels.
		/// </summary>
		private long unsetTTL = int.MinValue;

		private XmsDestinationImpl dest_;
		private XmsMessageProducerImpl enclosingInstance_;

		private int inDeliveryModeOverride_;
		private int inPriorityOverride_;
		private long inTTLOverride_;

		private int inDeliveryMode_;
		private int inPriority_;
		private long inTTL_;

		/// <summary>
		///  Constructor
		/// </summary>
		/// <param name="myInstance">parent instance this object belongs to</param>
		internal ProducerProperties(XmsMessageProducerImpl myInstance)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ProducerProperties_ctor()");

			enclosingInstance_ = myInstance;

			if (tc.EntryEnabled) Tr.Exit(tc, "ProducerProperties_ctor()");
		}

		/// <summary>
		/// EffectiveDeliveryMode gets the delivery mode for this objects
		/// </summary>
		internal virtual int EffectiveDeliveryMode
		{
			get
			{
				if (inDeliveryModeOverride_ != unsetDeliveryMode)
				{
					return inDeliveryModeOverride_;
				}
				else return inDeliveryMode_;
			}
		}

		/// <summary>
		/// EffectivePriority gets the priority for this destination and producer
		/// </summary>
		internal virtual int EffectivePriority
		{
			get
			{
				if (inPriorityOverride_ != unsetPriority)
				{
					return inPriorityOverride_;
				}
				else return inPriority_;
			}
		}

		/// <summary>
		///EffectiveTTL gets the time-to-live for this destination and producer
		/// </summary>
		internal virtual long EffectiveTTL
		{
			get
			{
				if (inTTLOverride_ != unsetTTL)
				{
					return inTTLOverride_;
				}
				else
				{
					return inTTL_;
				}
			}
		}

		/// <summary>
		/// Updates the Cached copy if the properties have changed.
		/// </summary>
		/// <param name="dest"></param>
		/// <param name="deliveryMode"></param>
		/// <param name="priority"></param>
		/// <param name="ttl"></param>
		internal void Update(
			IDestination dest,
			int deliveryMode,
			int priority,
			long ttl)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Update(IDestination, int, int, long)", dest, deliveryMode, priority, ttl);
			// dest must be an XmsDestinationImpl, otherwise the cast throws InvalidCastException.
			dest_ = (XmsDestinationImpl)dest;

			inDeliveryMode_ = deliveryMode;
			inPriority_ = priority;
			inTTL_ = ttl;

			//
			//  Reset the overidden priority as may not need to do it later
			//
			inDeliveryModeOverride_ = unsetDeliveryMode;
			inPriorityOverride_ = unsetPriority;
			inTTLOverride_ = unsetTTL;

			CalcOverrides();
			if (tc.EntryEnabled) Tr.Exit(tc, "Update(IDestination, int, int, long)");
		}

		/// <summary>
		/// Checks to see if any of the override priority calues are set i.e. the
		/// destination overrides a value for the producer
		/// </summary>
		private void CalcOverrides()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CalcOverrides()");

			// Cache the overriden value only if set
			int deliveryModeOverride = dest_.ParseInt32(dest_.Properties["deliveryMode"], "deliveryMode");
			// Only delivery modes 1 and 2 override; -2 or any other value leaves the producer's
			// mode in force.
			if ((deliveryModeOverride == 1) ||
				(deliveryModeOverride == 2))
			{
				inDeliveryModeOverride_ = deliveryModeOverride;
			}

			// Cache the overridden value only if set 
			int priorityOverride = dest_.ParseInt32(dest_.Properties["priority"], "priority");
			// Any priority except -2 overrides the producer's value.
			if (priorityOverride != -2)
			{
				inPriorityOverride_ = priorityOverride;
			}

			// Cache the overridden value only if it is set 
			long ttlOverride = dest_.ParseInt64(dest_.Properties["timeToLive"], "timeToLive");
			// Any TTL except -2, including 0, overrides the producer's value.
			if (ttlOverride != -2L)
			{
				inTTLOverride_ = ttlOverride;
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "CalcOverrides()");
		}
		 
	}
}
