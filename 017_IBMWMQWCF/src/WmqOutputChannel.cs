/*
 * Sends WCF messages to an IBM MQ destination named by a "wmq" Via URI. The constructor checks its
 * arguments and the scheme, then takes the encoder and buffer manager from the parent factory. It
 * also creates and opens an AsyncIOHelper sized by the factory's MaxConcurrentCalls, and builds an
 * output-role connection manager. Synchronous Open, Close and Send each call their own Begin/End
 * pair, so open and send work runs as delegates through the helper under a timeout. Each delegate
 * records success or failure on its AsyncTimedResult. Each End method fetches that outcome and
 * hands it to CheckAsyncOpExceptionAndTimeout, and the connection manager is closed only after the
 * helper has finished closing.
 */
using System;
using System.IO;
using System.Runtime;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Xml.Serialization;
using System.ServiceModel.Description;
using System.Xml.Schema;

namespace IBM.WMQ.WCF
{
	/// <summary>
	/// Output channel over IBM MQ; one instance sends to the single destination parsed from its
	/// Via.
	/// </summary>
	internal class WmqOutputChannel : ChannelBase, IOutputChannel
	{
		#region Constants

		public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqOutputChannel.cs";

		#endregion

		#region Instance Fields

		/// <summary>
		/// The remote address is kept only to return it and to pass it to the connection manager;
		/// sends are addressed from wmqUri_ instead.
		/// </summary>
		private EndpointAddress remoteAddress_;
		private WmqChannelFactory<IOutputChannel> parent_;
		private BufferManager bufferManager_;
		private WmqMsgEncoder encoder_;
		private Uri via_;
		/// <summary>
		/// Parsed once in the constructor; it supplies the destination, the reply destination and
		/// the MQMD template for every send.
		/// </summary>
		private WmqUri wmqUri_;
		/// <summary>
		/// Open and send delegates and the close sequence all go through this helper, which is
		/// created and opened in the constructor, not in OnOpen.
		/// </summary>
		private AsyncIOHelper asyncIOHelper_;
		/// <summary>
		/// Created in the constructor but not connected there; OnBeginOpen's delegate opens it, and
		/// OnEndClose or OnAbort closes it.
		/// </summary>
		private IWmqConnectionManager mqConnectionManager_;

		/// <summary>
		/// Built from the runtime type and the hash code as eight hex digits, for example
		/// "IBM.WMQ.WCF.WmqOutputChannel#0012AB34".
		/// </summary>
		protected string objectId = string.Empty;
		private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqOutputChannel));

		#endregion

		#region Constructors

		internal WmqOutputChannel(ChannelManagerBase factory,
								EndpointAddress remoteAddress,
								Uri via)
			: base(factory)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("<init>WmqOutputChannel(ChannelManagerBase,EndpointAddress,Uri)",
							 new object[] { factory, remoteAddress, via });
			}

			// Get objectId so that we can trace proper using hash codes
			objectId = this.GetType() + "#" + this.GetHashCode().ToString("X8");

			// All three arguments are required, and the check comes before any of them is
			// dereferenced below.
			if (factory == null || remoteAddress == null || via == null)
			{
				Exception exc = WcfMQExceptionHelper.Create(typeof(WmqOutputChannel),
														   "NULL_OBJECT_WCFCH0007",
														   new object[] { factory, remoteAddress, via },
														   this,
														   null,
														   "WCF005001",
														   "WmqOutputChannel",
														   "%C%");
				if (trace_.EntryEnabled)
				{
					trace_.throwBlock("<init>WmqOutputChannel(ChannelManagerBase,EndpointAddress,Uri)", exc, 1);
				}
				throw exc;
			}

			// The scheme comparison ignores case, so "WMQ" passes, while "http" raises an
			// ArgumentException built by the helper.
			if (!string.Equals(via.Scheme, "wmq", StringComparison.InvariantCultureIgnoreCase))
			{
				Exception exc = WcfMQExceptionHelper.Create(typeof(System.ArgumentException),
														   "INVALID_SCHEME_WCFCH0301",
														   new object[] { via.Scheme },
														   this);
				if (trace_.EntryEnabled)
				{
					trace_.throwBlock("<init>WmqOutputChannel(ChannelManagerBase,EndpointAddress,Uri)", exc, 2);
				}
				throw exc;
			}

			wmqUri_ = new WmqUri(via);

			// The cast assumes the factory is a WmqChannelFactory<IOutputChannel>; any other
			// ChannelManagerBase throws InvalidCastException here, and the same holds for the
			// encoder cast below.
			parent_ = (WmqChannelFactory<IOutputChannel>)factory;
			via_ = via;
			remoteAddress_ = remoteAddress;
			encoder_ = (WmqMsgEncoder)parent_.MessageEncoderFactory.Encoder;
			bufferManager_ = parent_.BufferManager;

			asyncIOHelper_ = new AsyncIOHelper(parent_.MaxConcurrentCalls);
			asyncIOHelper_.Open();

			// This check runs after the helper has already been created and opened.
			if (bufferManager_ == null || encoder_ == null)
			{
				Exception exc = WcfMQExceptionHelper.Create(GetType(),
														   "NULL_OBJECT_WCFCH0007",
														   new object[] { bufferManager_, encoder_ },
														   this,
														   null,
														   "WCF005004",
														   "WmqOutputChannel",
														   "%C%");
				if (trace_.EntryEnabled)
				{
					trace_.throwBlock("<init>WmqOutputChannel(ChannelManagerBase,EndpointAddress,Uri)", exc, 3);
				}
				throw exc;
			}

			// Role.OUTPUT marks this manager as the sending side; the Via's original string and
			// the remote address are passed for its own use.
			mqConnectionManager_ = new WmqConnectionManager
														(WmqConnectionManager.Role.OUTPUT,
														 wmqUri_,
														 parent_.WmqBindingElement,
														 encoder_,
														 bufferManager_,
														 false,
														 null,
														 via_.OriginalString,
														 remoteAddress_) as IWmqConnectionManager;

			if (trace_.EntryEnabled)
			{
				trace_.Exit("<init>WmqOutputChannel(ChannelManagerBase,EndpointAddress,Uri)");
			}
		}

		#endregion

		#region IOutputChannel Members

		EndpointAddress IOutputChannel.RemoteAddress
		{
			get { return remoteAddress_; }
		}

		Uri IOutputChannel.Via
		{
			get { return via_; }
		}

		#endregion


		#region ChannelBase Sync Methods

		/// <summary>
		/// Runs the asynchronous pair back to back, so the open still happens in a helper delegate
		/// with the timeout passed to the helper.
		/// </summary>
		protected override void OnOpen(TimeSpan timeout)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("OnOpen(TimeSpan)", new object[] { timeout });
			}

			IAsyncResult asyncResult = OnBeginOpen(timeout, null, null);
			OnEndOpen(asyncResult);

			if (trace_.EntryEnabled)
			{
				trace_.Exit("OnOpen(TimeSpan)");
			}
		}

		/// <summary>
		/// The abort exception names the Via, and the helper receives it for its pending
		/// operations. Close(false) is then used, unlike the Close(true) in OnEndClose.
		/// </summary>
		protected override void OnAbort()
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("OnAbort()");
			}

			// We don't really have a way to abort connection
			Exception exc = WcfMQExceptionHelper.Create(typeof(CommunicationObjectAbortedException),
													   "CHANNEL_ABORTED_WCFCH0330",
													   new object[] { via_.OriginalString },
													   this);
			asyncIOHelper_.Abort(exc);

			mqConnectionManager_.Close(false);

			if (trace_.EntryEnabled)
			{
				trace_.Exit("OnAbort()");
			}

		}

		/// <summary>
		/// Blocks by calling OnBeginClose and then OnEndClose directly.
		/// </summary>
		protected override void OnClose(TimeSpan timeout)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("OnClose(TimeSpan)", new object[] { timeout });
			}

			IAsyncResult asyncResult = OnBeginClose(timeout, null, null);
			OnEndClose(asyncResult);

			if (trace_.EntryEnabled)
			{
				trace_.Exit("OnClose(TimeSpan)");
			}

		}

		/// <summary>
		/// Uses ChannelBase's DefaultSendTimeout.
		/// </summary>
		public void Send(Message message)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("Send(Message)", new object[] { message });
			}

			Send(message, DefaultSendTimeout);

			if (trace_.EntryEnabled)
			{
				trace_.Exit("Send(Message)");
			}
		}


		/// <summary>
		/// A synchronous send is a BeginSend immediately followed by EndSend, so failures surface
		/// from EndSend.
		/// </summary>
		public void Send(Message message, TimeSpan timeout)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("Send(Message,TimeSpan)", new object[] { message, timeout });
			}

			IAsyncResult asyncResult = BeginSend(message, timeout, null, null);
			EndSend(asyncResult);

			if (trace_.EntryEnabled)
			{
				trace_.Exit("Send(Message,TimeSpan)");
			}
		}

		#endregion

		#region ChannelBase Async Methods

		/// <summary>
		/// The timeout is validated before the helper is asked to close; no connection work happens
		/// here.
		/// </summary>
		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)",
							 new object[] { timeout, callback, state });
			}

			// Validate the timeout
			WcfMQExceptionHelper.ValidateTimeout(timeout);

			//Performs nonblocking data transfer. 
			IAsyncResult result = asyncIOHelper_.BeginClose(timeout, callback, state);

			if (trace_.EntryEnabled)
			{
				trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", result);
			}

			return result;
		}

		/// <summary>
		/// The helper's close outcome is checked first, and if that check throws, the connection
		/// manager is never closed.
		/// </summary>
		protected override void OnEndClose(IAsyncResult result)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("OnEndClose(IAsyncResult)", new object[] { result });
			}

			// Attempt to end the success IO operation
			Exception exc;
			string name;
			asyncIOHelper_.EndClose(result, out exc, out name);
			WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.CLOSE,
																exc,
																name,
																via_.OriginalString,
																this);

			// Now close the connection
			try
			{
				// Any exception from the connection close is traced and replaced by the exception
				// that ThrowCommsException returns, which this method then throws.
				mqConnectionManager_.Close(true);
			}
			catch (Exception e)
			{
				if (trace_.EntryEnabled)
				{
					trace_.catchBlock("OnEndClose(IAsyncResult)", e);
				}

				Exception exc2 = WcfMQExceptionHelper.ThrowCommsException(OperationType.CLOSE, e, via_.OriginalString, this);
				if (trace_.EntryEnabled)
				{
					trace_.throwBlock("OnEndClose(IAsyncResult)", exc2);
				}
				throw exc2;
			}


			if (trace_.EntryEnabled)
			{
				trace_.Exit("OnEndClose(IAsyncResult)");
			}

		}

		/// <summary>
		/// Only schedules the connect; the connection manager is opened inside the delegate.
		/// </summary>
		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)",
							 new object[] { timeout, callback, state });
			}

			// Validate the timeout
			WcfMQExceptionHelper.ValidateTimeout(timeout);

			// A failure to open is recorded on the result rather than thrown, so it surfaces when
			// OnEndOpen checks the outcome.
			AsyncIOOperation action = delegate (AsyncTimedResult ar, object param)
			{
				if (trace_.EntryEnabled)
				{
					trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)]" +
								 "(AsyncTimedResult,object)",
								 new object[] { ar, param });
				}
				try
				{
					mqConnectionManager_.Open();
					ar.SetCompletedAsSuccess(null, false);
				}
				catch (Exception e)
				{
					if (trace_.EntryEnabled)
					{
						trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)]" +
										  "(AsyncTimedResult,object)",
										  e);
					}
					ar.SetCompletedAsFailure(e, false);
				}
				if (trace_.EntryEnabled)
				{
					trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)]" +
								"(AsyncTimedResult,object)");
				}
			};

			// Unlike the send, this call passes no parameter object, so OnEndOpen uses the
			// EndAsync overload without one.
			IAsyncResult result = asyncIOHelper_.BeginAsync(action,
														   AsyncIOHelper.RunMode.Concurrent,
														   timeout,
														   callback,
														   state);

			if (trace_.EntryEnabled)
			{
				trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", result);
			}

			return result;
		}

		/// <summary>
		/// Fetches the delegate's recorded exception and the operation name, then lets
		/// CheckAsyncOpExceptionAndTimeout decide whether to throw.
		/// </summary>
		protected override void OnEndOpen(IAsyncResult result)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("OnEndOpen(IAsyncResult)", new object[] { result });
			}

			// Attempt to end the success IO operation
			Exception exc;
			string name;
			asyncIOHelper_.EndAsync(result, out exc, out name);
			WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.OPEN,
																exc,
																name,
																via_.OriginalString,
																this);
			if (trace_.EntryEnabled)
			{
				trace_.Exit("OnEndOpen(IAsyncResult)");
			}
		}

		#endregion

		#region IOutputChannel Async Methods

		/// <summary>
		/// Forwards with ChannelBase's DefaultSendTimeout.
		/// </summary>
		public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("BeginSend(Message,AsyncCallback,object)",
							 new object[] { message, callback, state });
			}

			IAsyncResult result = BeginSend(message, DefaultSendTimeout, callback, state);

			if (trace_.EntryEnabled)
			{
				trace_.Exit("BeginSend(Message,AsyncCallback,object)", result);
			}

			return result;
		}

		/// <summary>
		/// The checks run in order: channel state, then timeout, then null message. All of them
		/// throw on the caller's thread before any work is scheduled.
		/// </summary>
		public IAsyncResult BeginSend(Message message,
									  TimeSpan timeout,
									  AsyncCallback callback,
									  object state)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("BeginSend(Message,TimeSpan,AsyncCallback,object)",
							 new object[] { message, timeout, callback, state });
			}

			ThrowIfDisposedOrNotOpen();

			// Validate the timeout
			WcfMQExceptionHelper.ValidateTimeout(timeout);

			// Throw exception if the message is null
			if (message == null)
			{
				Exception exc = WcfMQExceptionHelper.Create(typeof(ArgumentNullException),
														   "NULL_OBJECT_WCFCH0007",
														   new object[] { "message" });
				if (trace_.EntryEnabled)
				{
					trace_.throwBlock("BeginSend(Message,TimeSpan,AsyncCallback,object)", exc);
				}
				throw exc;
			}

			// Define the delegate for what this non-blocking call will do
			AsyncIOOperation action = delegate (AsyncTimedResult result, object param)
			{
				if (trace_.EntryEnabled)
				{
					trace_.Entry("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)]" +
								 "(AsyncTimedResult,object)",
								 new object[] { result, param });
				}
				// The message comes in as the helper's parameter object, and this check guards the
				// cast below.
				if (!(param is Message))
				{
					Exception exc = WcfMQExceptionHelper.Create(GetType(),
															   "NULL_OBJECT_WCFCH0007",
															   new object[] { param },
															   this,
															   null,
															   "WCF005002",
															   "BeginSend",
															   "%C%");
					if (trace_.EntryEnabled)
					{
						trace_.throwBlock("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)]" +
										  "(AsyncTimedResult,object)",
										  exc);
					}
					throw exc;
				}

				Message wcfMessage = (Message)param;
				// The out value from Send is stored here.
				bool multipleMq = false;

				try
				{
					// The destination, reply destination and message descriptor fields all come
					// from the parsed wmq URI, so every send on this channel goes to the same
					// queue. The multipleMq flag is written here and not read afterwards.
					// A copy of the parsed MQMD is used, so fields set for one message do not carry over.
					byte[] structbuffer = new byte[wmqUri_.UriParsedMQMD.GetLength()];
					wmqUri_.UriParsedMQMD.WriteStruct(structbuffer, 0);
					MQMessageDescriptor uriMQMD = new MQMessageDescriptor();
					uriMQMD.ReadStruct(structbuffer, 0);
					mqConnectionManager_.Send(wcfMessage,
											  wmqUri_.Destination,
											  wmqUri_.ReplyDestination,
											  uriMQMD,
											  out multipleMq);
					// Success is recorded only after the connection manager's Send returns without
					// throwing.
					result.SetCompletedAsSuccess(null, false);
				}
				catch (Exception e)
				{
					if (trace_.EntryEnabled)
					{
						trace_.catchBlock("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)]" +
										  "(AsyncTimedResult,object)",
										  e);
					}
					// Send failures are stored on the result and rethrown from EndSend through the
					// outcome check.
					result.SetCompletedAsFailure(e, false);
				}
				if (trace_.EntryEnabled)
				{
					trace_.Exit("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)]" +
								"(AsyncTimedResult,object)");
				}
			};

			// Force run concurrently even with limit of 1 call
			IAsyncResult asyncResult = asyncIOHelper_.BeginAsync(action,
																	   (Object)message,
																	   AsyncIOHelper.RunMode.Concurrent,
																	   timeout,
																	   callback,
																	   state);
			if (trace_.EntryEnabled)
			{
				trace_.Exit("BeginSend(Message,TimeSpan,AsyncCallback,object)", asyncResult);
			}

			return asyncResult;
		}

		/// <summary>
		/// Completes a send started by BeginSend and gets back the message that was passed as the
		/// parameter object.
		/// </summary>
		public void EndSend(IAsyncResult result)
		{
			if (trace_.EntryEnabled)
			{
				trace_.Entry("EndSend(IAsyncResult)", new object[] { result });
			}

			// Attempt to end the success IO operation
			Exception exc;
			string name;
			Object param;
			asyncIOHelper_.EndAsync(result, out exc, out name, out param);
			// A parameter that is not a Message means the result did not come from this channel's
			// BeginSend.
			if (!(param is Message))
			{
				Exception exc2 = WcfMQExceptionHelper.Create(GetType(),
															"NULL_OBJECT_WCFCH0007",
															new object[] { param },
															this,
															null,
															"WCF005003",
															"EndSend",
															"%C%");
				if (trace_.EntryEnabled)
				{
					trace_.throwBlock("EndSend(IAsyncResult)", exc2, 1);
				}
				throw exc2;
			}

			// If an exception occurs it is our responsibility to close the
			// message (if the stream is MQStream).  If the exception does
			// not occur then the client is responsible for closing the message
			try
			{
				WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.SEND,
																	exc,
																	name,
																	via_.OriginalString,
																	this);
			}
			catch
			{
				((Message)param).Close();
				// A bare throw rethrows the original exception from the outcome check, after the
				// message has been closed.
				throw;
			}

			if (trace_.EntryEnabled)
			{
				trace_.Exit("EndSend(IAsyncResult)");
			}
		}

		#endregion
	}
}
