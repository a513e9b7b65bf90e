/*
 * Implements a one-way WCF output channel that sends messages to a URI with the "jms" scheme. The
 * constructor takes the encoder and buffer manager from the parent factory and builds an
 * output-role connection manager, which does the real open, send and close work. Open, Close and
 * Send each block on their Begin/End pair, so all of them run through asyncIOHelper_. That helper
 * runs the delegates, and the End methods turn any recorded failure into an exception through
 * ExceptionHelper. BeginSend needs the channel to be open first, and Abort fails pending
 * operations before it closes the connection manager.
 */
namespace IBM.XMS.WCF
{
	using System;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.Text;

	public class XmsOutputChannel : ChannelBase, IOutputChannel
	{
		private EndpointAddress remoteAddress_;
		private XmsChannelFactory<IOutputChannel> parent_;
		private BufferManager bufferManager_;
		private MessageEncoder encoder_;
		private Uri via_;
		private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsOutputChannel));
		/// <summary>
		/// Parsed from via_ in the constructor and handed to the connection manager.
		/// </summary>
		private JmsUri jmsUri_;
		/// <summary>
		/// Opened in the constructor, so it can already run the open task when the channel's Open
		/// is called.
		/// </summary>
		private AsyncIOHelper asyncIOHelper_;
		/// <summary>
		/// Does the open, send and close work; the rest of this class schedules those calls and
		/// reports their results.
		/// </summary>
		private IConnectionManager xmsConnectionManager_;

		/// <summary>
		/// The factory must be an XmsChannelFactory&lt;IOutputChannel&gt;, because the cast below
		/// reads its encoder factory, buffer manager, MaxConcurrentCalls and binding element.
		/// </summary>
		internal XmsOutputChannel(ChannelManagerBase factory, EndpointAddress remoteAddress, Uri via) : base(factory)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("<init>XmsOutputChannel(ChannelManagerBase,EndpointAddress,Uri)", new Object[] {factory, remoteAddress, via});
			if (factory == null || remoteAddress == null || via == null)
				FFDCHelper.WriteFFST("XmsOutputChannel.constructor",
				                     "WCF005001",
				                     this,
				                     new Object[] {factory, remoteAddress, via});
			// The comparison ignores case, so "JMS" is accepted. Any other scheme, such as "http",
			// throws ArgumentException before any field is assigned.
			if (!String.Equals(via.Scheme, "jms", StringComparison.InvariantCultureIgnoreCase))
			{
				Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_SCHEME_WCFCH0301", new Object[] {via.Scheme}, trace_, this);
				if (trace_.EntryEnabled)
					trace_.throwBlock("<init>XmsOutputChannel(ChannelManagerBase,EndpointAddress,Uri)", e);
				throw e;
			}
			jmsUri_ = new JmsUri(via);
			parent_ = (XmsChannelFactory<IOutputChannel>)(Object)factory;
			via_ = via;
			remoteAddress_ = remoteAddress;
			encoder_ = parent_.MessageEncoderFactory.Encoder;
			bufferManager_ = parent_.BufferManager;
			// The helper is created with the factory's MaxConcurrentCalls.
			asyncIOHelper_ = new AsyncIOHelper(parent_.MaxConcurrentCalls);
			asyncIOHelper_.Open();
			if (bufferManager_ == null || encoder_ == null)
				FFDCHelper.WriteFFST("XmsOutputChannel.constructor", "WCF005004",
				                     this,
				                     new Object[] {bufferManager_, encoder_});
			xmsConnectionManager_ = new XmsConnectionManager(XmsConnectionManager.Role.OUTPUT, jmsUri_, parent_.BindingElement, encoder_, bufferManager_, false, null, via_.OriginalString, remoteAddress_);
			if (trace_.EntryEnabled)
				trace_.Exit("<init>XmsOutputChannel(ChannelManagerBase,EndpointAddress,Uri)");
		}

		/// <summary>
		/// This is an explicit interface implementation, so it can only be reached through an
		/// IOutputChannel reference.
		/// </summary>
		EndpointAddress IOutputChannel.RemoteAddress
		{
			get { return remoteAddress_; }
		}

		Uri IOutputChannel.Via
		{
			get { return via_; }
		}

		/// <summary>
		/// Blocks by calling OnEndOpen right away, so a failure in the connection manager's Open is
		/// thrown here.
		/// </summary>
		protected override void OnOpen(TimeSpan timeout)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("OnOpen(TimeSpan)", new Object[] {timeout});
			IAsyncResult ar = OnBeginOpen(timeout, null, null);
			OnEndOpen(ar);
			if (trace_.EntryEnabled)
				trace_.Exit("OnOpen(TimeSpan)");
		}

		/// <summary>
		/// The aborted exception carries the via string and is handed to the helper, so operations
		/// still pending end with it. After that, the connection manager is closed with false,
		/// where a graceful close passes true.
		/// </summary>
		protected override void OnAbort()
		{
			if (trace_.EntryEnabled)
				trace_.Entry("OnAbort()");
			Exception ioe = ExceptionHelper.Create(typeof(CommunicationObjectAbortedException), "CHANNEL_ABORTED_WCFCH0330", new Object[] {via_.OriginalString}, trace_, null);
			asyncIOHelper_.Abort(ioe);
			xmsConnectionManager_.Close(false);
			if (trace_.EntryEnabled)
				trace_.Exit("OnAbort()");
		}

		/// <summary>
		/// Blocks on the same Begin/End close path that asynchronous callers use.
		/// </summary>
		protected override void OnClose(TimeSpan timeout)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("OnClose(TimeSpan)", new Object[] {timeout});
			IAsyncResult ar = OnBeginClose(timeout, null, null);
			OnEndClose(ar);
			if (trace_.EntryEnabled)
				trace_.Exit("OnClose(TimeSpan)");
		}

		/// <summary>
		/// Uses ChannelBase's DefaultSendTimeout.
		/// </summary>
		public void Send(Message message)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("Send(Message)", new Object[] {message});
			Send(message, DefaultSendTimeout);
			if (trace_.EntryEnabled)
				trace_.Exit("Send(Message)");
		}

		/// <summary>
		/// Blocks until the send task finishes; failures surface from EndSend.
		/// </summary>
		public void Send(Message message, TimeSpan timeout)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("Send(Message,TimeSpan)", new Object[] {message, timeout});
			IAsyncResult ar = BeginSend(message, timeout, null, null);
			EndSend(ar);
			if (trace_.EntryEnabled)
				trace_.Exit("Send(Message,TimeSpan)");
		}

		/// <summary>
		/// Only the helper's close begins here; the connection manager is not closed until
		/// OnEndClose.
		/// </summary>
		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, Object state)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", new Object[] {timeout, callback, state});
			ExceptionHelper.ValidateTimeout(timeout);
			IAsyncResult ar = asyncIOHelper_.BeginClose(timeout, callback, state);
			if (trace_.EntryEnabled)
				trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", ar);
			return ar;
		}

		/// <summary>
		/// Order matters here. If the helper's close reports an error or a timeout, the check below
		/// throws, and the connection manager is never closed on this path.
		/// </summary>
		protected override void OnEndClose(IAsyncResult result)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("OnEndClose(IAsyncResult)", new Object[] {result});
			Exception ex;
			String msg;
			asyncIOHelper_.EndClose(result, out ex, out msg);
			ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.CLOSE, ex, msg, via_.OriginalString);
			try
			{
				xmsConnectionManager_.Close(true);
			}
			catch (Exception e)
			{
				if (trace_.EntryEnabled)
					trace_.catchBlock("OnEndClose(IAsyncResult)", e);
				// Rewraps any failure from the connection manager's close as a close-type
				// communications exception that carries the via string.
				ExceptionHelper.ThrowCommsException(OperationType.CLOSE, e, via_.OriginalString);
			}
			if (trace_.EntryEnabled)
				trace_.Exit("OnEndClose(IAsyncResult)");
		}

		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, Object state)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", new Object[] {timeout, callback, state});
			ExceptionHelper.ValidateTimeout(timeout);
			// The delegate records success or failure on ar instead of throwing, so the error is
			// returned to OnEndOpen.
			AsyncIOOperation openTask =
				delegate(AsyncTimedResult ar, Object param)
				{
					if (trace_.EntryEnabled)
						trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new Object[] {ar, param});
					try
					{
						xmsConnectionManager_.Open();
						ar.SetCompletedAsSuccess(null, false);
					}
					catch (Exception e)
					{
						if (trace_.EntryEnabled)
							trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
						ar.SetCompletedAsFailure(e, false);
					}
					if (trace_.EntryEnabled)
						trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
					return;
				};
			// Runs with RunMode.Concurrent, and the timeout is given to the helper.
			IAsyncResult asyncResult = asyncIOHelper_.BeginAsync(openTask, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);
			if (trace_.EntryEnabled)
				trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", asyncResult);
			return asyncResult;
		}

		protected override void OnEndOpen(IAsyncResult result)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("OnEndOpen(IAsyncResult)", new Object[] {result});
			Exception ex;
			String msg;
			// The helper returns the recorded exception and message; the check below throws if
			// either one shows a failure or a timeout.
			asyncIOHelper_.EndAsync(result, out ex, out msg);
			ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.OPEN, ex, msg, via_.OriginalString);
			if (trace_.EntryEnabled)
				trace_.Exit("OnEndOpen(IAsyncResult)");
		}

		/// <summary>
		/// Same as the timed overload, using DefaultSendTimeout.
		/// </summary>
		public IAsyncResult BeginSend(Message message, AsyncCallback callback, Object state)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("BeginSend(Message,AsyncCallback,object)", new Object[] {message, callback, state});
			IAsyncResult ar = BeginSend(message, DefaultSendTimeout, callback, state);
			if (trace_.EntryEnabled)
				trace_.Exit("BeginSend(Message,AsyncCallback,object)", ar);
			return ar;
		}

		/// <summary>
		/// The open state, the timeout and a null message are checked before the task is queued.
		/// These errors are thrown straight from BeginSend rather than later from EndSend.
		/// </summary>
		public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, Object state)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("BeginSend(Message,TimeSpan,AsyncCallback,object)", new Object[] {message, timeout, callback, state});
			ThrowIfDisposedOrNotOpen();
			ExceptionHelper.ValidateTimeout(timeout);
			if (message == null)
			{
				Exception e = ExceptionHelper.Create(typeof(ArgumentNullException), "NULL_OBJECT_WCFCH0007", new Object[] {"message"}, trace_, null);
				if (trace_.EntryEnabled)
					trace_.throwBlock("BeginSend(Message,TimeSpan,AsyncCallback,object)", e);
				throw e;
			}
			AsyncIOOperation sendTask =
				delegate(AsyncTimedResult ar, Object param)
				{
					if (trace_.EntryEnabled)
						trace_.Entry("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new Object[] {ar, param});
					// param is the message passed to BeginAsync below.
					if (!(param is Message))
						FFDCHelper.WriteFFST("XmsOutputChannel.BeginSend", "WCF005002",
						                     this,
						                     new Object[] {param});
					Message msg = (Message)param;
					bool throwEx = false;
					try
					{
						xmsConnectionManager_.Send(msg, null, out throwEx);
						ar.SetCompletedAsSuccess(null, false);
					}
					catch (Exception e)
					{
						if (trace_.EntryEnabled)
							trace_.catchBlock("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
						ar.SetCompletedAsFailure(e, false);
					}
					if (trace_.EntryEnabled)
						trace_.Exit("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
					return;
				};
			// Passing the message as param lets EndSend get it back from the result.
			IAsyncResult asyncResult = asyncIOHelper_.BeginAsync(sendTask, (Object)message, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);
			if (trace_.EntryEnabled)
				trace_.Exit("BeginSend(Message,TimeSpan,AsyncCallback,object)", asyncResult);
			return asyncResult;
		}

		public void EndSend(IAsyncResult result)
		{
			if (trace_.EntryEnabled)
				trace_.Entry("EndSend(IAsyncResult)", new Object[] {result});
			Exception ex;
			String msg;
			Object param;
			// Unlike OnEndOpen, this overload also returns the param object, which is the message
			// that was sent.
			asyncIOHelper_.EndAsync(result, out ex, out msg, out param);
			if (!(param is Message))
				FFDCHelper.WriteFFST("XmsOutputChannel.EndSend", "WCF005003",
				                     this,
				                     new Object[] {param});
			// If the send failed or timed out, the message is closed before the exception is
			// rethrown. On success this method does not close it.
			try
			{
				ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.SEND, ex, msg, via_.OriginalString);
			}
			catch
			{
				((Message)param).Close();
				throw;
			}
			if (trace_.EntryEnabled)
				trace_.Exit("EndSend(IAsyncResult)");
		}
	}
}
