/*
 * Creates WCF output and request channels for the wmq transport and holds the resources those
 * channels share. The constructor accepts only the IOutputChannel and IRequestChannel shapes and
 * builds one buffer pool sized from the binding element. It then picks the message encoder factory
 * from the binding parameters, or falls back to the shared default in WmqConstants.
 * OnCreateChannel hands this factory to each channel it builds, and the request channel reads its
 * BufferManager, MessageEncoderFactory, WmqBindingElement and MaxConcurrentCalls. Opening needs no
 * work, so both open paths finish at once, and the buffer pool is cleared after the factory
 * closes.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

using IBM.XMS;

namespace IBM.WMQ.WCF {
    /// <summary>
    /// TShape must be IOutputChannel or IRequestChannel; any other type argument makes the
    /// constructor throw the exception built for INVALID_SHAPE_WCFCH0201, so no factory of another
    /// shape ever exists.
    /// </summary>
    public class WmqChannelFactory<TShape> : ChannelFactoryBase<TShape> {
        private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqChannelFactory.cs";
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqChannelFactory<TShape>));

        private BufferManager bufferManager_;
        private MessageEncoderFactory messageEncoderFactory_;
        private readonly string scheme_;
        private WmqIbmTransportBindingElement wmqBindingElement_;
        private string clientConnMode_;
        private int maxConcurrentCalls_;

        protected string objectId = string.Empty;

        public WmqChannelFactory(WmqIbmTransportBindingElement bindingElement, BindingContext context) : base(context.Binding) {
            if (trace_.EntryEnabled) {
                trace_.Entry("<init>WmqChannelFactory(WmqIbmTransportBindingElement,BindingContext)", new object[] { bindingElement, context });
            }

            // The identity is the runtime type name, '#', and the hash code as eight hex digits,
            // so a hash code of 255 gives the suffix 000000FF.
            objectId = this.GetType()?.ToString() + "#" + this.GetHashCode().ToString("X8");

            if (typeof(TShape) != typeof(IOutputChannel) && typeof(TShape) != typeof(IRequestChannel)) {
                Exception exc = WcfMQExceptionHelper.Create(typeof(InvalidOperationException), "INVALID_SHAPE_WCFCH0201", new object[] { typeof(TShape) }, this);
                if (trace_.EntryEnabled) {
                    trace_.throwBlock("<init>WmqChannelFactory(WmqIbmTransportBindingElement,BindingContext)", exc, 1);
                }
                throw exc;
            }

            wmqBindingElement_ = bindingElement;
            // CreateBufferManager takes the largest single buffer as an int, so
            // MaxReceivedMessageSize is cast down here, while the pool total comes from
            // MaxBufferPoolSize.
            int maxBufferSize = (int)wmqBindingElement_.MaxReceivedMessageSize;
            bufferManager_ = BufferManager.CreateBufferManager(wmqBindingElement_.MaxBufferPoolSize, maxBufferSize);

            scheme_ = wmqBindingElement_.Scheme;

            // Zero encoding elements fall back to the shared default factory, exactly one supplies
            // the factory, and two or more are rejected before any factory is chosen.
            System.Collections.ObjectModel.Collection<MessageEncodingBindingElement> messageBindingCollection = context.BindingParameters.FindAll<MessageEncodingBindingElement>();

            if (messageBindingCollection.Count > 1) {
                Exception exc = WcfMQExceptionHelper.Create(typeof(InvalidOperationException), "INVALID_ELEM_COUNT_WCFCH0202", new object[] { messageBindingCollection.Count }, this);
                if (trace_.EntryEnabled) {
                    trace_.throwBlock("<init>WmqChannelFactory(WmqIbmTransportBindingElement,BindingContext)", exc, 2);
                }
                throw exc;
            }

            if (messageBindingCollection.Count == 1) {
                messageEncoderFactory_ = messageBindingCollection[0].CreateMessageEncoderFactory();
            }
            else {
                messageEncoderFactory_ = WmqConstants.DefaultMessageEncoderFactory;
            }

            this.clientConnMode_ = bindingElement.ClientConnectionMode;

            this.maxConcurrentCalls_ = bindingElement.MaxConcurrentCalls;

            if (trace_.EntryEnabled) {
                trace_.Exit("<init>WmqChannelFactory(WmqIbmTransportBindingElement,BindingContext)");
            }
        }

        public BufferManager BufferManager {
            get { return bufferManager_; }
        }

        public MessageEncoderFactory MessageEncoderFactory {
            get { return messageEncoderFactory_; }
        }

        public WmqIbmTransportBindingElement WmqBindingElement {
            get { return wmqBindingElement_; }
        }

        public string ClientConnectionMode {
            get { return this.clientConnMode_; }
        }

        public int MaxConcurrentCalls {
            get { return this.maxConcurrentCalls_; }
        }

        /// <summary>
        /// The lookup order is the encoder's own property first, then the encoder's MessageVersion
        /// when T is MessageVersion, and only then the base class. An encoder that answers
        /// MessageVersion itself therefore wins over the fallback.
        /// </summary>
        public override T GetProperty<T>() {
            if (trace_.EntryEnabled) {
                trace_.Entry("GetProperty<T>()");
            }

            T property = this.MessageEncoderFactory.Encoder.GetProperty<T>();
            if (property != null) {
                if (trace_.EntryEnabled) {
                    trace_.Exit("GetProperty<T>()", property, 1);
                }
                return property;
            }
            if (typeof(T) == typeof(MessageVersion)) {
                T mv = (T)(object)this.MessageEncoderFactory.Encoder.MessageVersion;
                if (trace_.EntryEnabled) {
                    trace_.Exit("GetProperty<T>()", mv, 2);
                }
                return mv;
            }

            T t = base.GetProperty<T>();
            if (trace_.EntryEnabled) {
                trace_.Exit("GetProperty<T>()", t, 3);
            }
            return t;
        }

        /// <summary>
        /// Any TShape other than IOutputChannel builds a request channel, which is correct because
        /// the constructor has already limited TShape to the two shapes. The cast goes through
        /// object because a concrete channel type can't be converted straight to the generic
        /// TShape.
        /// </summary>
        protected override TShape OnCreateChannel(EndpointAddress remoteAddress, Uri via) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnCreateChannel(EndpointAddress,Uri)", new object[] { remoteAddress, via });
            }

            if (typeof(TShape) == typeof(IOutputChannel)) {
                IOutputChannel channel = new WmqOutputChannel(this, remoteAddress, via);
                if (trace_.EntryEnabled) {
                    trace_.Exit("OnCreateChannel(EndpointAddress,Uri)", channel, 1);
                }
                return (TShape)(object)channel;
            }
            else {
                IRequestChannel channel = new WmqRequestChannel(this, remoteAddress, via);
                if (trace_.EntryEnabled) {
                    trace_.Exit("OnCreateChannel(EndpointAddress,Uri)", channel, 2);
                }
                return (TShape)(object)channel;
            }
        }

        /// <summary>
        /// The base close runs before the pool is cleared. Channels built by this factory hold the
        /// same BufferManager instance, so clearing it affects them too.
        /// </summary>
        protected override void OnClosed() {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnClosed()");
            }

            base.OnClosed();
            bufferManager_.Clear();
            if (trace_.EntryEnabled) {
                trace_.Exit("OnClosed()");
            }
        }

        /// <summary>
        /// Nothing is opened at the factory level; the request channel opens its own connection in
        /// its OnBeginOpen.
        /// </summary>
        protected override void OnOpen(TimeSpan timeout) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnOpen(TimeSpan)", new object[] { timeout });
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("OnOpen(TimeSpan)");
            }
        }

        /// <summary>
        /// Returns a result that is already marked successful with no value, which matches the
        /// synchronous OnOpen that does nothing.
        /// </summary>
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", new object[] { timeout, callback, state });
            }

            AsyncResult ar = new AsyncResult(callback, state);
            ar.SetCompletedAsSuccess(null, false);
            IAsyncResult async = ar;

            if (trace_.EntryEnabled) {
                trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", async);
            }

            return async;
        }

        /// <summary>
        /// Expects the result from OnBeginOpen. The cast to AsyncResult fails for any other
        /// IAsyncResult, and End finishes the begin/end pair.
        /// </summary>
        protected override void OnEndOpen(IAsyncResult result) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnEndOpen(IAsyncResult)", new object[] { result });
            }

            ((AsyncResult)result).End();
            if (trace_.EntryEnabled) {
                trace_.Exit("OnEndOpen(IAsyncResult)");
            }
        }
    }
}
