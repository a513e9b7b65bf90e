using IBM.XMS.Util;
using IBM.XMS;
using System;
using System.Collections;
using System.Threading;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
	/// <summary>
	/// This class ensures that there is a Cleanup instance per QM.
	/// New connections are added using this class.
	/// 
	/// @see WmqCleanup
	/// 
	/// </summary>
	internal sealed class WmqCleanupHandle
	{
		private readonly static TraceComponent tc = Tr.Register(typeof(WmqCleanupHandle),
			"WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

		/// <summary>
		/// Update lock
		/// </summary>
		private readonly static object updateLock_ = new object();

		/// <summary>
		/// QM Name->Cleanup Map
		/// Note: Do not change the CSharp Hashtable to a Generic collection to avoid any
		/// cross-platform issues. The cleanups_ aren't being retrieved by position, but by key. Hence 
		/// this works in any implementation.
		/// </summary>
		private readonly static Hashtable  cleanups_ = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// The used handles per connection.
		/// </summary>
		private readonly static Hashtable  handles_ = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// The QuM for which this cleanup handle is associated to
		/// </summary>
		private readonly string  queueManagerName_;
		/// <summary>
		/// The interval time for which this cleanup to check for connection handles to be deleted
		/// from the queues
		/// </summary>
		private readonly long timeInterval_;

		/// <summary>
		/// The cleanup instance for this queue manager
		/// </summary>
		private WmqCleanup cleanupInstance_;

		/// <summary>
		/// The private constructor of this class.
		/// </summary>
		private WmqCleanupHandle(string QmgrName, long interval)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ctor()");
			this.queueManagerName_ = QmgrName;
			this.timeInterval_ = interval;

			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "ctor() : Cleaup instantiated with QmgrName " + queueManagerName_);
				Tr.Debug(tc, "ctor() : Cleaup instantiated with timeInterval " + timeInterval_);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ctor()");
		}

		/// <summary>
		/// A wrapper method to delegate to the cleanup object for running the cleanup process
		/// </summary>
		/// <param name="cleanup">The cleanup to act On</param>
        internal void Run(WmqCleanup cleanup)
        {
            cleanup.Run();
        }

		/// <summary>
		/// Reduces the number of instances associated with this handle by one.
		/// </summary>
		internal void Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close()");

			RemoveCleanupHandle(this);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Close()");
		}

		internal static WmqCleanupHandle CreateCleanUpHandle(WmqV6Connection c, string resolvedQMName)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateCleanUpHandle(conn, qmName)");

			try
			{
				// When no resolved name is given, the configured queue manager property is used.
				// The name is trimmed so that keys differing only by surrounding spaces match.
				if (resolvedQMName == null)
					resolvedQMName = c.GetStringProperty(XMSC.WMQ_QUEUE_MANAGER);
				if (resolvedQMName != null)
					resolvedQMName = resolvedQMName.Trim();

				string key = null;
				int check = c.GetIntProperty(XMSC.WMQ_CONNECTION_MODE);
				switch ( check )
				{
					case XMSC.WMQ_CM_BINDINGS:
						key = resolvedQMName;
						break;
					case XMSC.WMQ_CM_CLIENT:
					case XMSC.WMQ_CM_CLIENT_UNMANAGED:
						// Client connections are keyed by name, host and port, so the same queue
						// manager name reached through different listeners gets separate cleanups.
						// For example, "QM1", " myhost " and 1414 give "QM1:myhost:1414".
						key = resolvedQMName + ":" +
							(c.GetStringProperty(XMSC.WMQ_HOST_NAME)).Trim() + ":" +
							c.GetIntProperty(XMSC.WMQ_PORT);
						break;
					default:
						// Only bindings and the two client modes are accepted. Any other mode
						// fails before a handle is created.
						throw XMSErrUtils.NewException(typeof(XMSException),
						"INVALID_TRANSPORT_MODE_CWSMQ0010", new object[0], null, null, null, "XMS_WMQ_200");
				}

				WmqCleanupHandle ch = new WmqCleanupHandle(key, 6000000000L);


				//We need to attach a new cleanup instance to the handle
				ch.cleanupInstance_ = ObtainCleanupInstance(key, c);

				AddCleanupHandle(ch);
				return ch;
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled)
				{
					Tr.Exception(tc, e);
				}
				// The exception is rethrown unchanged after tracing, so callers see the original
				// failure.
				throw;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CreateCleanUpHandle(conn, qmName)");
			}
		}


		/// <summary>
		/// Obtains the instance of Cleanup thread.
		/// </summary>
		/// <param name="key">the queue manager name</param>
		/// <returns>The cleanup instance for this queue manager</returns>
		private static WmqCleanup ObtainCleanupInstance(string key, WmqV6Connection c)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ObtainCleanupInstance(key, conn)");

			try
			{
				WmqCleanup cleanup = null;

				// Lookup and insert share one lock, so two connections with the same key always
				// get the same WmqCleanup instance.
				lock(updateLock_)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "ObtainCleanupInstance(key, conn) : Got updateLock");

					cleanup = (WmqCleanup)cleanups_[key];
					if( cleanup == null ) 
					{
						// Client keys carry host and port after the name, so only the text before
						// the first colon is passed on as the queue manager name. For example,
						// "QM1:host:1414" gives "QM1", while a bindings key such as "QM1" is used
						// whole.
						int pos = key.IndexOf(":");
						if (pos != -1 )
						{
							cleanup = new WmqCleanup(c, key.Substring(0, pos));
						}
						else
						{
							cleanup = new WmqCleanup(c, key);
						}
						cleanups_.Add( key, cleanup);
					}
				}
				return  cleanup;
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
					Tr.Exit(tc, "ObtainCleanupInstance(key, conn)");
			}
		}
		


		/// <summary>
		/// Adds another caller to this WmqCleanup object.  There is one WmqCleanup 
		/// created/initialized per QM, so many applications share the instance in
		/// a concurrent manner.
		/// </summary>
		/// <param name="ch">the cleanup handle associated with a connection</param>
		private static void AddCleanupHandle(WmqCleanupHandle ch)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "AddCleanupHandle()");

			try
			{
				bool start = false;

				lock(updateLock_)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "AddCleanupHandle() : Got updateLock");

					// A handle whose cleanup is already registered is added and returns here
					// without changing the interval, and no second thread is started for it.
					if(handles_.ContainsValue(ch.cleanupInstance_))
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "AddCleanupHandle() : Cleanup already exists so not starting new thread");

						handles_.Add( ch, ch.cleanupInstance_ );
						ch = null;
						return;
					}
					handles_.Add( ch, ch.cleanupInstance_ );
					ch.cleanupInstance_.SetCleanupInterval(ch.timeInterval_);
					int currentCleanups = handles_.Count;
					if (tc.DebugEnabled && (ch != null))
						Tr.Debug(tc, "AddCleanupHandle() : Now " + currentCleanups +
							" users with key " + ch.queueManagerName_);
					// The thread is started for the first handle of each cleanup. It is started
					// after the lock is released, so thread creation never runs while updateLock_
					// is held.
					start = true;
				}
				if (tc.DebugEnabled)
					Tr.Debug(tc, "AddCleanupHandle() : Released updateLock");

				if (start)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "AddCleanupHandle() : Starting Cleanup");

					WmqThread thread = WmqV6XMSUtil.CreateThread(ch.cleanupInstance_,
						"Cleanup(" + ch.queueManagerName_ + ")", true);
					thread.Start();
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
					Tr.Exit(tc, "AddCleanupHandle()");
			}
		}
		


		/// <summary>
		/// Reduces the count of active users of this Wmqcleanup instance for a particular queue manager
		/// </summary>
		/// <param name="ch">the current cleanup handle that is doing the close</param>
		private static void RemoveCleanupHandle(WmqCleanupHandle ch)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "RemoveCleanupHandle()");

			try
			{
				bool stop = false;

				lock(updateLock_)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "RemoveCleanupHandle() : Got updateLock");

					//Remove the key corresponding to queueManagerName_
					handles_.Remove(ch);

					// The shared cleanup is dropped and stopped only once no handles using it
					// remain.
					int currentCleanups = handles_.Count;
					if (handles_.ContainsValue(ch.cleanupInstance_))
					{
						ch.cleanupInstance_.SetCleanupInterval(ch.timeInterval_);
					}
					else
					{
						// The cleanup is removed from the map inside the lock, so a concurrent
						// CreateCleanUpHandle builds a new instance instead of reusing the one
						// being stopped.
						cleanups_.Remove(ch.queueManagerName_);
						stop = true;
					}
					if (tc.DebugEnabled && (ch != null))
						Tr.Debug(tc, "RemoveCleanupHandle() : Now " + currentCleanups +
							" users with key " + ch.queueManagerName_);
				}

				if (tc.DebugEnabled)
					Tr.Debug(tc, "RemoveCleanupHandle() : Released updateLock");

				if (stop)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "RemoveCleanupHandle() : Stopping Cleanup");

					// Stop runs outside the lock, so it never blocks other threads from
					// registering or closing handles.
					ch.cleanupInstance_.Stop();
				}
				return;
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "RemoveCleanupHandle() : Ignoring exception.");
					Tr.Exception(tc, e);
				}
				return;
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "RemoveCleanupHandle()");
				}
			}
		}
	}

}
