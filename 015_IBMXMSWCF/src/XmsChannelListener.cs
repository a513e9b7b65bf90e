/*
 * Listens on a jms: address for a WCF service, handing out input or reply channels that all share
 * one connection manager opened and closed with the listener. The constructor checks the channel
 * shape, encoder and address, then builds the buffer pool, transaction manager and connection
 * manager. Accept and wait requests go through begin/end pairs, and the synchronous overrides call
 * those same pairs. Under thisLock_, numChannels and channelOpenPending_ limit live channels:
 * requests that cannot be served at once are queued as timed results. Each channel's Opened and
 * Closed events drain those queues.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Collections.ObjectModel;

using IBM.XMS;
/**
 * Channel shape specific implementation of Listener.
 * @see ChannelListenerBase
 */


namespace IBM.XMS.WCF {
	class XmsChannelListener<TShape> : ChannelListenerBase<TShape> where TShape : class, IChannel {
		private static readonly TraceHelper trace_ = new TraceHelper
			(typeof(XmsChannelListener<TShape>));
		/// <summary>
		/// Timed accept results waiting for a free channel place, dequeued in arrival order by
		/// OnChannelOpened.
		/// </summary>
		private Queue pendingAcceptResults_ = new Queue();
		/// <summary>
		/// Timed wait results queued while a new channel is still opening; OnChannelOpened releases
		/// one of them.
		/// </summary>
		private Queue pendingWaitResults_   = new Queue();
		private BufferManager bufferManager_;
		private readonly string scheme_;
		private Uri listenBaseUri_;
		private string listenRelativeUri_;
		private ListenUriMode listenMode_;
		private Uri uri_;
		private EndpointAddress uriAsEndpointAddress_;
		private JmsUri jmsUri_;
		private IConnectionManager xmsConnectionManager_;
		/// <summary>
		/// Set only after the connection manager opens successfully, so CloseInternal closes it
		/// only if it was opened.
		/// </summary>
		private bool xmsConnectionManagerActive_;
		private AsyncIOHelper asyncIOHelper_;
		private object thisLock_;
		private int maxReceivedMessageSize_;
		private MessageEncoderFactory messageEncoderFactory_;
		private SoapJmsIbmTransportBindingElement bindingElement_;
		private AdditionalBindingParameters bindingParameters_;
		private int clientConnMode_;
		private int maxConcurrentCalls_;
		private LocalTransactionManager transactionManager_;
		/// <summary>
		/// Live channels created by CreateChannelInstance and not yet closed; read and changed
		/// under thisLock_.
		/// </summary>
		private int numChannels = 0;
		/// <summary>
		/// True from handing out a channel until an Opened or Closed event is processed; while set,
		/// further accepts are queued rather than served.
		/// </summary>
		private bool channelOpenPending_ = false;
		internal XmsChannelListener(SoapJmsIbmTransportBindingElement bindingElement,
			BindingContext context) : base(context.Binding) {
			if (trace_.EntryEnabled) trace_.Entry("<init>XmsChannelListener" +
				"(SoapJmsIbmTransportBindingElement,BindingContext)", new object[2] {
					bindingElement, context
				});
			// Only input and reply shapes are built by CreateChannelInstance, so any other shape
			// is refused before any resource is made.
			if (typeof(TShape) != typeof(IInputChannel) && typeof(TShape) != typeof(IReplyChannel)) {
				Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
					"INVALID_SHAPE_WCFCH0201", new object[1] {
						typeof(TShape)
					}, trace_, this);
				if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelListener" +
					"(SoapJmsIbmTransportBindingElement,BindingContext)", e, 1);
				throw e;
			}
			bindingElement_ = bindingElement;
			// The same size limit sets the largest buffer the pool hands out.
			maxReceivedMessageSize_ = (int) bindingElement_.MaxReceivedMessageSize;
			bufferManager_ = BufferManager.CreateBufferManager(bindingElement.MaxBufferPoolSize,
				maxReceivedMessageSize_);
			scheme_ = bindingElement_.Scheme;
			Collection<MessageEncodingBindingElement> messageEncoderBindingElements =
				context.BindingParameters.FindAll<MessageEncodingBindingElement>();
			// Mono: the encoding element does not add itself to BindingParameters; take it from the binding.
			if (messageEncoderBindingElements.Count == 0) messageEncoderBindingElements = context.Binding.Elements.FindAll<MessageEncodingBindingElement>();
			// More than one encoding element is ambiguous and is refused; with none the default
			// encoder factory is used.
			if (messageEncoderBindingElements.Count > 1) {
				Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
					"INVALID_ELEM_COUNT_WCFCH0202", new object[1] {
						messageEncoderBindingElements.Count
					}, trace_, this);
				if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelListener" +
					"(SoapJmsIbmTransportBindingElement,BindingContext)", e, 2);
				throw e;
			} else if (messageEncoderBindingElements.Count == 1) {
				messageEncoderFactory_ = messageEncoderBindingElements[0].
					CreateMessageEncoderFactory();
			} else {
				messageEncoderFactory_ = XmsConstants.DefaultMessageEncoderFactory;
			}
			clientConnMode_ = bindingElement_.ClientConnectionMode;
			// Clamped so a configured value of 0 or below still allows one channel, e.g.
			// MaxConcurrentCalls 0 gives 1.
			maxConcurrentCalls_ = Math.Max(1, bindingElement_.MaxConcurrentCalls);
			// Only an explicit listen address is supported, because the JMS address is built from
			// the base and relative parts given here.
			if (context.ListenUriMode != ListenUriMode.Explicit) {
				Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
					"URI_NOT_EXPLICIT_WCFCH0203", null, trace_, this);
				if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelListener" +
					"(SoapJmsIbmTransportBindingElement,BindingContext)", e, 3);
				throw e;
			}
			listenMode_ = context.ListenUriMode;
			listenBaseUri_ = context.ListenUriBaseAddress;
			listenRelativeUri_ = context.ListenUriRelativeAddress;
			bindingParameters_ = context.BindingParameters.Find<AdditionalBindingParameters>();
			// The relative part is resolved against the base address; the result must use the jms
			// scheme, in any letter case.
			uri_ = new Uri(listenBaseUri_, listenRelativeUri_);
			if (!String.Equals(uri_.Scheme, "jms", StringComparison.InvariantCultureIgnoreCase)) {
				Exception e = ExceptionHelper.Create(typeof(ArgumentException),
					"INVALID_SCHEME_WCFCH0301", new object[1] {
						uri_.Scheme
					}, trace_, this);
				if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelListener" +
					"(SoapJmsIbmTransportBindingElement,BindingContext)", e, 4);
				throw e;
			}
			jmsUri_ = new JmsUri(uri_);
			uriAsEndpointAddress_ = new EndpointAddress(uri_.ToString());
			thisLock_ = new object();
			asyncIOHelper_ = new AsyncIOHelper(0);
			// Opened here, before OnOpen, because the open itself runs as an operation on this
			// helper.
			asyncIOHelper_.Open();
			transactionManager_ = new LocalTransactionManager((AdditionalBindingParameters)
					bindingParameters_);
			// The connection manager's role follows the channel shape: input for IInputChannel,
			// reply otherwise.
			XmsConnectionManager.Role role = (typeof(TShape) == typeof(IInputChannel)) ?
				XmsConnectionManager.Role.INPUT : XmsConnectionManager.Role.REPLY;
			xmsConnectionManager_ = new XmsConnectionManager(role, jmsUri_, bindingElement_,
				messageEncoderFactory_.Encoder, bufferManager_,
				transactionManager_.IsEnabled, null, uri_.OriginalString, null);
			if (trace_.EntryEnabled) trace_.Exit("<init>XmsChannelListener" +
				"(SoapJmsIbmTransportBindingElement,BindingContext)");
		}

		internal IConnectionManager ConnectionManager {
			get {
				return xmsConnectionManager_;
			}
		}

		internal LocalTransactionManager LocalTransactionManager {
			get {
				return transactionManager_;
			}
		}

		internal TimeSpan InternalReceiveTimeout {
			get {
				return DefaultReceiveTimeout;
			}
		}

		public MessageEncoderFactory MessageEncoderFactory {
			get {
				return messageEncoderFactory_;
			}
		}

		public BufferManager BufferManager {
			get {
				return bufferManager_;
			}
		}

		/// <summary>
		/// Always "jms", matching the scheme the constructor requires of the listen address.
		/// </summary>
		public string Scheme {
			get {
				return "jms";
			}
		}

		public override Uri Uri {
			get {
				return uri_;
			}
		}

		public SoapJmsIbmTransportBindingElement BindingElement {
			get {
				return bindingElement_;
			}
		}

		public int ClientConnectionMode {
			get {
				return clientConnMode_;
			}
		}

		public int MaxConcurrentCalls {
			get {
				return maxConcurrentCalls_;
			}
		}

		/// <summary>
		/// Lookup order is transaction notifications, then the encoder's own property, then
		/// MessageVersion from the encoder, then the base class; the first non-null answer wins.
		/// </summary>
		public override T GetProperty<T>() {
			if (trace_.EntryEnabled) trace_.Entry("GetProperty<T>()");
			object propertyResult = LocalTransactionNotifications.
				ProcessListenerNotification(typeof(T), transactionManager_);
			if (propertyResult != null) {
				T returnValue = (T) propertyResult;
				if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", returnValue, 1);
				return returnValue;
			}
			T iface = null;
			// Mono: MessageEncoder.GetProperty is not implemented; no encoder property then.
			try { iface = MessageEncoderFactory.Encoder.GetProperty<T>(); } catch (NotImplementedException) { }
			if (iface != null) {
				if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", iface, 2);
				return iface;
			} else if (typeof(T) == typeof(MessageVersion)) {
				T returnValue = (T) (object) MessageEncoderFactory.Encoder.MessageVersion;
				if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", returnValue, 3);
				return returnValue;
			} else {
				T returnValue = base.GetProperty<T>();
				if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", returnValue, 4);
				return returnValue;
			}
		}

		/// <summary>
		/// The synchronous open runs the asynchronous pair and blocks in OnEndOpen, so both paths
		/// share one implementation.
		/// </summary>
		protected override void OnOpen(TimeSpan timeout) {
			if (trace_.EntryEnabled) trace_.Entry("OnOpen(TimeSpan)", new object[1] {
				timeout
			});
			IAsyncResult result = OnBeginOpen(timeout, null, null);
			OnEndOpen(result);
			if (trace_.EntryEnabled) trace_.Exit("OnOpen(TimeSpan)");
			return;
		}

		protected override void OnAbort() {
			if (trace_.EntryEnabled) trace_.Entry("OnAbort()");
			// The connection is closed with exceptions disabled, so a close failure is only traced
			// and the pending operations are still aborted.
			CloseInternal(false);
			Exception e = ExceptionHelper.Create(typeof(CommunicationObjectAbortedException),
				"CHANNEL_ABORTED_WCFCH0330", new object[1] {
					uri_.OriginalString
				}, trace_, null);
			// Pending accept and wait operations end with this aborted exception instead of
			// waiting for their timeouts.
			asyncIOHelper_.Abort(e);
			if (trace_.EntryEnabled) trace_.Exit("OnAbort()");
			return;
		}

		/// <summary>
		/// OnBeginClose does the work synchronously, so this only completes and ends an already
		/// finished result.
		/// </summary>
		protected override void OnClose(TimeSpan timeout) {
			if (trace_.EntryEnabled) trace_.Entry("OnClose(TimeSpan)", new object[1] {
				timeout
			});
			IAsyncResult result = OnBeginClose(timeout, null, null);
			OnEndClose(result);
			if (trace_.EntryEnabled) trace_.Exit("OnClose(TimeSpan)");
		}

		protected override void OnClosed() {
			if (trace_.EntryEnabled) trace_.Entry("OnClosed()");
			base.OnClosed();
			if (bufferManager_ != null) {
				// Cleared after the base has handled the close, releasing pooled buffers once no
				// channel should be taking new ones.
				bufferManager_.Clear();
			}
			if (trace_.EntryEnabled) trace_.Exit("OnClosed()");
		}

		protected override TShape OnAcceptChannel(TimeSpan timeout) {
			if (trace_.EntryEnabled) trace_.Entry("OnAcceptChannel(TimeSpan)", new object[1] {
				timeout
			});
			IAsyncResult result = OnBeginAcceptChannel(timeout, null, null);
			TShape returnValue = OnEndAcceptChannel(result);
			if (trace_.EntryEnabled) trace_.Exit("OnAcceptChannel(TimeSpan)", returnValue);
			return returnValue;
		}

		protected override bool OnWaitForChannel(TimeSpan timeout) {
			if (trace_.EntryEnabled) trace_.Entry("OnWaitForChannel(TimeSpan)", new object[1] {
				timeout
			});
			IAsyncResult result = OnBeginWaitForChannel(timeout, null, null);
			bool returnValue = OnEndWaitForChannel(result);
			if (trace_.EntryEnabled) trace_.Exit("OnWaitForChannel(TimeSpan)", returnValue);
			return returnValue;
		}

		/// <summary>
		/// Opening the connection manager runs on asyncIOHelper_ in concurrent mode under the given
		/// timeout; the outcome is recorded on the timed result for OnEndOpen.
		/// </summary>
		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback,
			Object state) {
			if (trace_.EntryEnabled) trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback," +
				"object)", new object[3] {
					timeout, callback, state
				});
			ExceptionHelper.ValidateTimeout(timeout);
			AsyncIOOperation operation = delegate (AsyncTimedResult ar, Object param) {
				if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[OnBeginOpen" +
							"(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
							new object[2] {
								ar, param
							});
				try {
					xmsConnectionManager_.Open();
					xmsConnectionManagerActive_ = true;
					ar.SetCompletedAsSuccess(null, false);
				} catch (Exception e) {
					if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[OnBeginOpen" +
								"(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
					// A failed open leaves xmsConnectionManagerActive_ false, so a later close
					// does not try to close the manager.
					ar.SetCompletedAsFailure(e, false);
				}
				if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[OnBeginOpen" +
							"(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
				return;
			};
			IAsyncResult returnValue = asyncIOHelper_.BeginAsync(operation,
				AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);
			if (trace_.EntryEnabled) trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)",
				returnValue);
			return returnValue;
		}

		protected override void OnEndOpen(IAsyncResult result) {
			if (trace_.EntryEnabled) trace_.Entry("OnEndOpen(IAsyncResult)", new object[1] {
				result
			});
			Exception e;
			string errorCode;
			asyncIOHelper_.EndAsync(result, out e, out errorCode);
			// Turns a recorded error or an expired timeout into the exception thrown to the caller
			// of the open.
			ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.OPEN, e, errorCode,
				uri_.OriginalString);
			if (trace_.EntryEnabled) trace_.Exit("OnEndOpen(IAsyncResult)");
			return;
		}

		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback,
			Object state) {
			if (trace_.EntryEnabled) trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback" +
				",object)", new object[3] {
					timeout, callback, state
				});
			ExceptionHelper.ValidateTimeout(timeout);
			// Closing happens here with exceptions enabled, so a close failure reaches the caller
			// of BeginClose directly.
			CloseInternal(true);
			IAsyncResult returnValue = new AsyncResult(callback, state);
			((AsyncResult) returnValue).SetCompletedAsSuccess(null, true);
			if (trace_.EntryEnabled) trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)",
				returnValue);
			return returnValue;
		}

		protected override void OnEndClose(IAsyncResult result) {
			if (trace_.EntryEnabled) trace_.Entry("OnEndClose(IAsyncResult)", new object[1] {
				result
			});
			// Passes null rather than the aborted exception used by OnAbort, ending operations
			// still pending on the helper.
			asyncIOHelper_.Abort(null);
			if (trace_.EntryEnabled) trace_.Exit("OnEndClose(IAsyncResult)");
			return;
		}

		/// <summary>
		/// Four cases, decided under thisLock_: listener not open gives an at once completed result
		/// with a null channel; no free place, or a channel still opening, queues a timed result;
		/// otherwise a channel is created now.
		/// </summary>
		protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout,
			AsyncCallback callback, Object state) {
			if (trace_.EntryEnabled) trace_.Entry("OnBeginAcceptChannel(TimeSpan," +
				"AsyncCallback,object)", new object[3] {
					timeout, callback, state
				});
			AsyncResult asyncResult = null;
			ExceptionHelper.ValidateTimeout(timeout);
			TShape channel = default(TShape);
			bool channelIsAccepted = false;
			lock (thisLock_) {
				if (State != CommunicationState.Opened) {
					asyncResult = new AsyncResult(callback, state);
					channelIsAccepted = true;
				} else if (!CanCreateChannel()) {
					asyncResult = asyncIOHelper_.BeginAsync(timeout, callback, state);
					pendingAcceptResults_.Enqueue(asyncResult);
					channelIsAccepted = false;
				} else if (channelOpenPending_) {
					asyncResult = asyncIOHelper_.BeginAsync(timeout, callback, state);
					pendingAcceptResults_.Enqueue(asyncResult);
					channelIsAccepted = false;
				} else {
					// Uses TimeSpan.MaxValue because this result is completed just below, so it
					// should not expire first.
					asyncResult = asyncIOHelper_.BeginAsync(TimeSpan.MaxValue, callback, state);
					channel = CreateChannelInstance(ref channelIsAccepted);
					// Later accepts are queued until this channel raises Opened, which serializes
					// channel creation.
					channelOpenPending_ = true;
					channelIsAccepted = true;
				}
			}
			if (channelIsAccepted) {
				// A false result means no caller will take the channel, so it is aborted rather
				// than left unowned.
				if (!asyncResult.SetCompletedAsSuccess(channel, true)) {
					channel.Abort();
				}
			}
			IAsyncResult returnValue = asyncResult;
			if (trace_.EntryEnabled) trace_.Exit("OnBeginAcceptChannel(TimeSpan," +
						"AsyncCallback,object)", returnValue);
			return returnValue;
		}

		protected override TShape OnEndAcceptChannel(IAsyncResult result) {
			if (trace_.EntryEnabled) trace_.Entry("OnEndAcceptChannel(IAsyncResult)",
				new object[1] {
					result
				});
			TShape returnValue = default(TShape);
			// A plain AsyncResult comes only from the listener-not-open case and carries a null
			// channel; timed results go through asyncIOHelper_ so errors and timeouts are turned
			// into exceptions.
			if (!(result is AsyncTimedResult) && result is AsyncResult) {
				returnValue = (TShape) ((AsyncResult) result).End();
			} else {
				Exception e;
				string errorCode;
				returnValue = (TShape) asyncIOHelper_.EndAsync(result, out e, out errorCode);
				ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.NONE, e, errorCode,
					uri_.OriginalString);
			}
			if (trace_.EntryEnabled) trace_.Exit("OnEndAcceptChannel(IAsyncResult)", returnValue);
			return returnValue;
		}

		/// <summary>
		/// Mirrors OnBeginAcceptChannel but creates no channel: it completes with true at once when
		/// the listener is not open or a place is free, and waits otherwise.
		/// </summary>
		protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout,
			AsyncCallback callback, Object state) {
			if (trace_.EntryEnabled) trace_.Entry("OnBeginWaitForChannel(TimeSpan," +
				"AsyncCallback,object)", new object[3] {
					timeout, callback, state
				});
			ExceptionHelper.ValidateTimeout(timeout);
			AsyncResult asyncResult = null;
			bool completedSynchronously = false;
			lock (thisLock_) {
				if (State != CommunicationState.Opened) {
					asyncResult = new AsyncResult(callback, state);
					completedSynchronously = true;
				} else if (!CanCreateChannel()) {
					asyncResult = asyncIOHelper_.BeginAsync(timeout, callback, state);
					completedSynchronously = false;
				} else if (channelOpenPending_) {
					asyncResult = asyncIOHelper_.BeginAsync(timeout, callback, state);
					// Only waits blocked on an opening channel are queued, so OnChannelOpened
					// releases them when no accept takes the free place.
					pendingWaitResults_.Enqueue(asyncResult);
					completedSynchronously = false;
				} else {
					asyncResult = asyncIOHelper_.BeginAsync(TimeSpan.MaxValue, callback, state);
					completedSynchronously = true;
				}
			}
			if (completedSynchronously) {
				asyncResult.SetCompletedAsSuccess(true, true);
			}
			IAsyncResult returnValue = asyncResult;
			if (trace_.EntryEnabled) trace_.Exit("OnBeginWaitForChannel(TimeSpan,AsyncCallback" +
				",object)", returnValue);
			return returnValue;
		}

		protected override bool OnEndWaitForChannel(IAsyncResult result) {
			if (trace_.EntryEnabled) trace_.Entry("OnEndWaitForChannel(IAsyncResult)",
				new object[1] {
					result
				});
			bool returnValue = false;
			if (!(result is AsyncTimedResult) && result is AsyncResult) {
				((AsyncResult)result).End();
				returnValue = true;
			} else {
				// A timed wait counts as successful only when the helper returns a non-null value;
				// OnChannelOpened completes these with true.
				returnValue = (bool)(asyncIOHelper_.EndAsync(result) != null);
			}
			if (trace_.EntryEnabled) trace_.Exit("OnEndWaitForChannel(IAsyncResult)", returnValue);
			return returnValue;
		}

		/// <summary>
		/// Freeing the place and setting channelOpenPending_ makes the following OnChannelOpened
		/// pass serve the oldest live queued accept with a new channel.
		/// </summary>
		private void OnChannelClosed(Object sender, System.EventArgs args) {
			if (trace_.EntryEnabled) trace_.Entry("OnChannelClosed(object,EventArgs)",
				new object[2] {
					sender, args
				});
			// The closed channel frees its place (Mono's dispatcher closes the reply channel after
			// every request): a queued accept gets a new channel, as when a channel opens.
			lock (thisLock_) { numChannels--; channelOpenPending_ = true; }
			OnChannelOpened(sender, args);
			if (trace_.EntryEnabled) trace_.Exit("OnChannelClosed(object,EventArgs)");
		}

		private void OnChannelFaulted(Object sender, System.EventArgs args) {
			if (trace_.EntryEnabled) trace_.Entry("OnChannelFaulted(object,EventArgs)",
				new object[2] {
					sender, args
				});
			// One faulted channel faults the whole listener.
			Fault();
			if (trace_.EntryEnabled) trace_.Exit("OnChannelFaulted(object,EventArgs)");
		}

		private void OnChannelOpened(Object sender, System.EventArgs args) {
			if (trace_.EntryEnabled) trace_.Entry("OnChannelOpened(object,EventArgs)",
				new object[2] {
					sender, args
				});
			// Steps run under thisLock_ so the queues and counters change together; result
			// completion happens after the lock is released, so callbacks never run while it is
			// held.
			AsyncTimedResult asyncResult = null;
			AsyncTimedResult asyncWaitResult = null;
			TShape channelCreated = default(TShape);
			bool channelCreated2 = false;
			bool channelWaitCreated = false;
			lock (thisLock_) {
				if (channelOpenPending_ && CanCreateChannel()) {
					// Dequeues until one live accept is found; each dequeued timer is disabled,
					// and results already completed, for example by timeout, are dropped.
					while (pendingAcceptResults_.Count > 0 && !channelCreated2) {
						asyncResult = (AsyncTimedResult)pendingAcceptResults_.Dequeue();
						asyncResult.DisableTimer();
						if (!asyncResult.IsCompleted) {
							if (State == CommunicationState.Opened) {
								channelCreated2 = true;
								channelCreated = CreateChannelInstance(ref channelCreated2);
							} else {
								channelCreated2 = true;
								channelCreated = default(TShape);
							}
						}
					}
				}
				// When no accept took a channel, the pending flag is cleared and at most one live
				// queued wait is released to report a free place.
				if (!channelCreated2 || (object)channelCreated == null) {
					channelOpenPending_ = false;
					if (CanCreateChannel()) {
						while (pendingWaitResults_.Count > 0 && !channelWaitCreated) {
							asyncWaitResult = (AsyncTimedResult)pendingWaitResults_.Dequeue();
							asyncWaitResult.DisableTimer();
							if (!asyncWaitResult.IsCompleted) {
								channelWaitCreated = true;
							}
						}
					}
				}
			}
			if (channelCreated2) {
				// A false result means the accept was already finished, so the new channel is
				// aborted instead of being leaked.
				if (!asyncResult.SetCompletedAsSuccess(channelCreated, false)) {
					channelCreated.Abort();
				}
			}
			if (channelWaitCreated) {
				asyncWaitResult.SetCompletedAsSuccess(true, false);
			}
			if (trace_.EntryEnabled) trace_.Exit("OnChannelOpened(object,EventArgs)");
		}

		/// <summary>
		/// Sets channelCreated true only when a place is free and a channel was built; otherwise it
		/// returns default(TShape) with the flag false.
		/// </summary>
		private TShape CreateChannelInstance(ref bool channelCreated) {
			if (trace_.EntryEnabled) trace_.Entry("CreateChannelInstance(ref bool)",
				new object[1] {
					channelCreated
				});
			TShape channel = default(TShape);
			channelCreated = false;
			lock (thisLock_) {
				if (CanCreateChannel()) {
					if (typeof(TShape) == typeof(IInputChannel)) {
						channel = (TShape) (Object) new XmsInputChannel(this);
					} else {
						channel = (TShape) (Object) new XmsReplyChannel(this);
					}
					// The listener's handlers keep numChannels and the queues in step with each
					// channel's lifetime.
					channel.Closed  += new EventHandler(OnChannelClosed);
					channel.Faulted += new EventHandler(OnChannelFaulted);
					channel.Opened  += new EventHandler(OnChannelOpened);
					// OnChannelClosed gives the place back.
					numChannels++;
					channelCreated = true;
				}
			}
			if (trace_.EntryEnabled) trace_.Exit("CreateChannelInstance(ref bool)", channel);
			return channel;
		}

		/// <summary>
		/// Without transactions only one channel may exist; with transactions up to
		/// MaxConcurrentCalls, e.g. 4 allows channels while numChannels is 0 through 3.
		/// </summary>
		private bool CanCreateChannel() {
			if (trace_.EntryEnabled) trace_.Entry("CanCreateChannel()");
			int numChannelsAllowed =
				(transactionManager_.IsEnabled ? maxConcurrentCalls_ : 1);
			bool returnValue = (numChannels < numChannelsAllowed);
			if (trace_.EntryEnabled) trace_.Exit("CanCreateChannel()", returnValue);
			return returnValue;
		}

		/// <summary>
		/// Closes the shared connection manager once; throwExceptions chooses between raising a
		/// wrapped error and only tracing it.
		/// </summary>
		protected void CloseInternal(bool throwExceptions) {
			if (trace_.EntryEnabled) trace_.Entry("CloseInternal(bool)", new object[1] {
				throwExceptions
			});
			try {
				if (xmsConnectionManagerActive_) {
					// Cleared before Close, so a later abort after a failed close does not close
					// the manager again.
					xmsConnectionManagerActive_ = false;
					xmsConnectionManager_.Close(throwExceptions);
				}
			} catch (Exception firstEx) {
				if (trace_.EntryEnabled) trace_.catchBlock("CloseInternal(bool)", firstEx);
				if (throwExceptions) {
					// The original failure is kept as the inner exception of the
					// CommunicationException raised to the caller.
					Exception e = ExceptionHelper.Create(typeof(CommunicationException),
						"CLOSE_ERROR_WCFCH0308", new object[1] {
							uri_.OriginalString
						}, trace_, null, firstEx);
					if (trace_.EntryEnabled) trace_.throwBlock("CloseInternal(bool)", e);
					throw e;
				} else if (trace_.DebugEnabled) trace_.Debug("Exception ignored",
					new object[1] {
						firstEx
					});
			}
			if (trace_.EntryEnabled) trace_.Exit("CloseInternal(bool)");
			return;
		}
	}
}
