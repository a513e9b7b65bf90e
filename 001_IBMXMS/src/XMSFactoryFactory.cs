using System;
using System.Collections;
using System.Reflection;
using IBM.XMS.Util;

namespace IBM.XMS
{
	/// <summary>
	/// Defines a factory that is used when instantiating XMS administrative objects.
	/// It replaces the generic JNDI lookup.
	/// </summary>
	public abstract class XMSFactoryFactory
	{
		private	const string WPM_FACTORY_FACTORY = "IBM.XMS.Impl.WpmFactoryFactoryImpl";
		private const string WMQI_FACTORY_FACTORY = "IBM.XMS.Impl.WmqiFactoryFactoryImpl";
		private const string XMS_CLIENT_FACTORY_FACTORY = "IBM.XMS.Client.Impl.XmsFactoryFactoryImpl";
		private const string XMS_IMPL_ASSEMBLY = "IBM.XMS.Impl";
		private const string XMS_CLIENT_IMPL_ASSEMBLY = "IBM.XMS.Client.Impl";
		private const string XMS_UTIL_ASSEMBLY = "amqmxmsstd";
		private const string XMS_API_RESOURCE_BUNDLE = "IBM.XMS.XMSAPMessages";

		/// <summary>
		/// Shared by every caller once set. It is cached only for CT_WMQ, so the first factory
		/// created is the one returned afterwards.
		/// </summary>
		private static XMSFactoryFactory		xmsFacFac_ = null;

		/// <summary>
		/// Creates a new XMSFactoryFactory if necessary and returns it.
		/// </summary>
		/// <param name="connectionType"> Type of connection this factory will create.
		/// </param>
		/// <returns>	An instance of VendorFactory
		/// </returns>
		/// <exception cref="XMSException">Generic XMSException</exception>
		public static XMSFactoryFactory GetInstance(int connectionType)
		{
			// Only CT_WMQ is accepted. Any other value throws without creating or caching a
			// factory.
			if (connectionType == XMSC.CT_WMQ)
			{
				// This check-then-set has no lock, so two threads racing on the first call may
				// each build a factory, and the last one written stays cached.
				if (xmsFacFac_ == null)
				{
					xmsFacFac_ = IBM.XMS.Client.Impl.XmsFactoryFactoryImpl.GetClientFactory(connectionType);
				}
				return xmsFacFac_;
			}
			else
			{
				// The error carries the rejected connectionType as its message parameter, and a
				// NotSupportedException is linked so the cause shows up in the exception chain.
				XMSException xmse = (XMSException)IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "UNSUPPORTED_FUNC_CWSMQ0008", new object[1]
					{  connectionType  }
					, null, null);
				xmse.LinkedException = new NotSupportedException("Connection type " + connectionType + " is not supported");
				throw xmse;
			}
		}

		/// <summary>
		/// Reaches the client implementation through reflection by assembly display name, so this
		/// class has no compile-time reference to that assembly.
		/// </summary>
		private static XMSFactoryFactory GetXmsFactory(int connectionType)
		{
			try
			{
				Assembly assembly = Assembly.Load(
					"IBM.XMS.Client.Impl" +
					",PublicKeyToken=" + "d2666ab12fca862b" +
					",Version=" + "@#_VRMFDOT_#@" +
					",Culture=Neutral");

				// Assembly.Load throws rather than returning null when it fails, so in practice
				// failures reach the catch block below.
				if (assembly == null)
				{
					throw new Exception("Could not load assembly IBM.XMS.Impl");
				}

				Type factoryFactoryType = assembly.GetType(
					XMS_CLIENT_FACTORY_FACTORY,
					true);	// Throw on error

				Type[] argTypes = new Type[1];
				argTypes[0] = typeof(int);

				// Finds the static GetClientFactory(int) overload through its exact parameter
				// types. If the signature changes, GetMethod returns null and the call throws.
				return (XMSFactoryFactory)factoryFactoryType.GetMethod("GetClientFactory", argTypes).Invoke(null,
					new object[] { connectionType });
			}
			catch (Exception e)
			{
				// Any load, lookup or invoke failure is rethrown as a plain Exception, with the
				// original kept as InnerException.
				throw new Exception("Fatal error. Failed to initialize XMSFactoryFactory", e);
			}
		}

		/// <summary>
		/// The assemblyName argument is used as a type name inside IBM.XMS.Impl. That type must
		/// expose a static Instance property.
		/// </summary>
		private static XMSFactoryFactory GetFactory(string assemblyName)
		{
			try
			{
				Assembly assembly = Assembly.Load(
					"IBM.XMS.Impl" +
					",PublicKeyToken=" + "d2666ab12fca862b" +
					",Version=" + "@#_VRMFDOT_#@" +
					",Culture=Neutral");

				if (assembly == null)
				{
					throw new Exception("Could not load assembly IBM.XMS.Impl");
				}

				Type factoryFactoryType = assembly.GetType(
					assemblyName,
					true);	// Throw on error

				return (XMSFactoryFactory)factoryFactoryType.GetProperty("Instance").GetGetMethod().Invoke(null,
					new object[] { });
			}
			catch (Exception e)
			{
				throw new Exception("Fatal error. Failed to initialize XMSFactoryFactory", e);
			}
		}

		/// <summary>
		/// Builds an exception through IBM.XMS.Util.ExceptionHelper.Create, passing the API
		/// resource bundle name so the message text is looked up there.
		/// </summary>
		internal static Exception CreateXMSAPIException(
			Type classType,
			string messageName,
			object[] messageParams,
			object caller,
			Exception caughtException,
			string probeId)
		{
			Exception ex = null;

			try
			{
				// We use reflection here because the util may be in a different assembly.
				// ExceptionHelper is built into amqmxmsstd, which has no strong name or version.
				Assembly assembly = Assembly.Load(XMS_UTIL_ASSEMBLY);

				if (assembly == null)
				{
					throw new Exception("Could not load assembly " + XMS_UTIL_ASSEMBLY);
				}

				Type exHelper = assembly.GetType("IBM.XMS.Util.ExceptionHelper", true);

				// The order here must match the Create signature exactly. The resource bundle name
				// sits in the string slot, after messageParams.
				Type[] argTypes = new Type[] {typeof(Type), typeof(string), typeof(object[]),
											typeof(string), typeof(object), typeof(Exception), typeof(String)};

				MethodInfo mi = exHelper.GetMethod("Create", argTypes);

				if (mi == null)
				{
					throw new Exception("Could not find required method in assembly "+ XMS_UTIL_ASSEMBLY);
				}

				object[] args = new object[] { classType, messageName, messageParams,
						XMS_API_RESOURCE_BUNDLE, caller, caughtException, probeId };

				ex = (Exception) mi.Invoke(null, args);
			}
			catch (Exception e)
			{
				// If the helper itself fails, the caller gets a generic Exception instead of the
				// requested type, and messageName is kept for diagnosis.
				throw new Exception("Internal error. Failed to create exception for error condition " + messageName, e);
			}

			return ex;
		}

		/// <summary>
		/// Returns the <code>ConnectionMetaData</code>.
		/// </summary>
		/// <returns>The ConnectionMetaData</returns>
		public abstract IConnectionMetaData MetaData
		{
			get;
		}
		/// <summary>
		/// Creates a <code>ConnectionFactory</code> instance.
		/// </summary>
		/// <returns>The created ConnectionFactory</returns>
		/// <exception cref="XMSException">Generic XMSException</exception>
		public abstract IConnectionFactory CreateConnectionFactory();
		
		/// <summary>
		/// Creates a <code>Queue</code> instance.
		/// </summary>
		/// <param name="name">The name of the queue</param>
		/// <returns>The created queue</returns>
		/// <exception cref="XMSException">Generic XMSException</exception>
		public abstract IDestination CreateQueue(string name);
		/// <summary>
		/// Creates a <code>Topic</code> instance.
		/// </summary>
		/// <param name="name">The name of the topic</param>
		/// <returns>The created topic</returns>
		/// <exception cref="XMSException">Generic XMSException</exception>
		public abstract IDestination CreateTopic(string name);
	}
}
