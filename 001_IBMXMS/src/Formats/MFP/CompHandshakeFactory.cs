using System;
using System.Reflection;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
	/// <summary>
	/// Creates one handshake component for each supported connection type, loading the
	/// implementation class by name the first time it is needed.
	/// </summary>
	public abstract class CompHandshakeFactory
	{
		/** tracing */
		private static readonly TraceComponent tc = Tr.Register(
			typeof(CompHandshakeFactory),
			"XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

		/*
		 * Array containing the single instance of the
		 * CompHandshake object, indexed by connection type.
		 */
		private static object[] instance_ = new object[3];

		private static System.Exception[] createException_ =
			new System.Exception[3];

		public static Object GetInstance(ConnectionType connType)
		{
			if (connType != ConnectionType.WPM && 
				connType != ConnectionType.WMQI)
			{
				throw new System.NotSupportedException();
			}
			// The array slot is the connection type's byte value minus one, so the connection type
			// values must fall within the three slots.
			int provider = (byte) connType - 1;
			if (instance_[provider] != null)
			{
				return instance_[provider];
			}
			// A failed creation is remembered, so later calls throw the same exception and do not
			// try again.
			if (createException_[provider] != null)
			{
				throw createException_[provider];
			}
			try
			{
				/* need to do most of the work in a separate class that's not
				 * loaded till needed               
				 */
				ConstructorInfo ctr =
					Type.GetType("IBM.XMS.Formats.MFP.CompHandshakeImpl").GetConstructor(
		             new System.Type[] {typeof (ConnectionType)});
				// Nothing here locks, so calls made at the same moment may each build an instance,
				// and the last one stored is kept.
				instance_[provider] = ctr.Invoke(
					new object[] {(object)connType});
			}
			catch (System.Exception t)
			{
				FFDCFilter.ProcessException(t,
					"IBM.XMS.Formats.MFP.CompHandshakeFactory.GetInstance", "XMS_MFP_1");
				Tr.Error(tc, "UNABLE_TO_CREATE_COMPHANDSHAKE_CWSIF0051", t);
				createException_[provider] = t;
				throw;
			}
			return instance_[provider];
		}
	}
}
