/*
 * Browses a queue without removing its messages. Each read of Enumeration opens a browse-only
 * handle on the destination and wraps it in a WmqQueueEnumImpl, which shares this browser's
 * selector and single base message. Every enumerator handed out is kept in a list so that Close,
 * through Dispose, can close their queue handles. A failure closing one is traced, and the rest
 * are still closed.
 */
using System;
using System.Collections;
using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Client;
using IBM.XMS.Client.WMQ;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Provider;


namespace IBM.XMS.Client.WMQ.MqV6Impl
{
	internal sealed class WmqV6QueueBrowser : WmqPropertyContext, ProviderQueueBrowser
	{


		// Creating the Trace component for this class
		private static readonly TraceComponent tc =
			Tr.Register(typeof(WmqV6QueueBrowser),
				WmqConstants.XmsTraceGroup, //"WMQClient"
				WmqConstants.ResourceBundleName); //"amqmxmsstd.NLS.CWSMQMessages"


        private readonly WmqSelector messageSelector_;

		private readonly string selectorString_;

		private readonly ProviderDestination destination_;

		private readonly WmqMsg baseMessage_;

		private readonly WmqV6Session session_;

		// Store References to all the Enumerations created
        private readonly ArrayList   wmqQueueEnumerators_ = new ArrayList();

		private readonly Hashtable properties_ = new Hashtable(5);

		/// <summary>
		/// Passed to the base class, the base message and every enumerator, so all of them use the
		/// same property context.
		/// </summary>
		public XmsPropertyContext propContext;

		// Constructor
		internal WmqV6QueueBrowser(ProviderDestination dest, string selector,
			WmqV6Session s, XmsPropertyContext props) : base(props)
		{
			// NOTE: No Entry trace because that would explode into 
			// needless oblivion this core function.

			destination_    = dest;
			messageSelector_ = new WmqSelector();
			selectorString_ = selector;
            propContext = props;

			// Only a non-empty selector string is parsed; a null or empty one skips parsing.
			if (selector != null && selector.Length > 0)
			{
				// Parse and validate the selector string
				messageSelector_.SetSelector(selector, baseMessage_, new MQGetMessageOptions());
			}
			session_ = s;
			// This one message buffer is handed to every enumerator, so all enumerations from this
			// browser reuse and overwrite the same MQMessage.
			baseMessage_ = new WmqMsg(new MQMessage(), propContext);
		}

		public string MessageSelector
		{
			get
			{
				return selectorString_;
			}
		}

		public ProviderDestination Queue
		{
			get { return destination_; }
		}

		public void Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close");

			Dispose();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Close");
		}

		public IEnumerator Enumeration
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Enumeration.Get()");

				MQQueue queue = null;
				WmqQueueEnumImpl wmqEnum = null;

				try
				{
					// Only queues can be browsed; any other destination fails with
					// InvalidDestinationException before a handle is opened.
					if (destination_.IsQueue == false)
					{
						Exception ex = XMSErrUtils.NewException(
						typeof(InvalidDestinationException),
						XMSError.BROWSER_INVALID_DESTINATION_CWSMQ0162, null, null, null, tc, null);
						if (tc.DebugEnabled) Tr.Exception(tc, ex);
						throw ex;
					}
					else
					{
                        string destName = destination_.Name;
						string qMgrName = destination_.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");

						// Browse-only open. When Fiq is 1, MQOO_FAIL_IF_QUIESCING makes the open
						// fail while the queue manager is quiescing.
						int openOptions = MQC.MQOO_BROWSE;

						if (session_.Fiq == 1)
						{
							openOptions |= MQC.MQOO_FAIL_IF_QUIESCING;
						}

						try
						{
							// Each call opens a fresh handle, and the enumerator starts with
							// BROWSE_FIRST, so every enumeration restarts at the head of the
							// queue.
							queue =
								session_.QueueManager.
									AccessQueue(destName, openOptions, qMgrName, null, null);

							// Storing the enumerator before returning it is what lets Dispose
							// close its handle later. Nothing removes entries, so every
							// enumeration handed out stays listed until disposal.
							wmqEnum = new WmqQueueEnumImpl(session_, queue, messageSelector_,
								 baseMessage_, propContext);

							// store the enumeration created in a list
							wmqQueueEnumerators_.Add(wmqEnum);
							return wmqEnum;
						}
						catch (MQException mqe)
						{
							// An MQException from opening the queue is wrapped, with the original
							// also set as the linked exception.
							XMSException ex = (XMSException) XMSErrUtils.NewException(
							typeof(XMSException),
							XMSError.EXCEPTION_RECEIVED_CWSMQ0006,
							new Object[] { mqe, "WmqV6QueueBrowser.Enumeration.Get()"},
							mqe, this, tc, null);

							ex.LinkedException = mqe;
							throw ex;
						} // catch
					} // isQueue
				}
				finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "Enumeration.Get()");
				}
			}
		}

		/// <summary>
		/// Destination hash plus 11 times the selector hash; for example 5 and 2 give 5 + 22 = 27,
		/// and a null part adds nothing.
		/// </summary>
		public override int GetHashCode()
		{
			int hashcode = 0;

			if (destination_ != null)
			{
				hashcode += destination_.GetHashCode();
			}

			if (messageSelector_ != null)
			{
				hashcode += 11 * messageSelector_.GetHashCode();
			}

			return hashcode;
		}

		private void Dispose(bool disposing)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Dispose(bool)");

			if (tc.DebugEnabled)
				Tr.Debug(tc,
						 "Dispose(bool): Param = " +
						 disposing.ToString());

			// When disposing is false, nothing is closed. Enumerators whose queue is already null
			// or closed return without action.
			if (disposing &&
				wmqQueueEnumerators_.Count > 0)
			{
				foreach (WmqQueueEnumImpl enumerator in wmqQueueEnumerators_)
				{
					// Now close the browser/enumerator
					try
					{
						((WmqQueueEnumImpl ) enumerator).Close();
					}
					catch (MQException mqe)
					{
						// The wrapped exception is only traced, not thrown, so the loop goes on to
						// close the remaining enumerators.
						XMSException ex = (XMSException) XMSErrUtils.NewException(
						typeof(XMSException),
						XMSError.EXCEPTION_RECEIVED_CWSMQ0006,
						new Object[] { mqe, "WmqV6QueueBrowser.Dispose"},
						mqe, this, tc, null);

						ex.LinkedException = mqe;

						if (tc.DebugEnabled)
							Tr.Debug(tc,
									 "Exception caught closing the QueueBrowser : " + ex);
					}
				}
			} // if

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Dispose(bool)");
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	} // Class
} // Namespace
