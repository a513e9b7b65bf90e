/*
 * Builds client channels for the jms transport and accepts only the output and request channel
 * shapes. The constructor checks the shape, copies limits from the binding element, creates a
 * buffer pool and picks at most one message encoder. It looks for that encoder in the binding
 * parameters first, then in the binding's own elements. If neither has one, it falls back to the
 * shared SOAP 1.1 UTF-8 text encoder. Each created channel is handed this factory, whose
 * properties expose the pool, the encoder factory and the copied settings. Opening does no work,
 * and closing clears the buffer pool after the base close logic.
 */
using System;
using System.Timers;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// TShape is checked once, in the constructor, so any instance that exists has an
    /// IOutputChannel or IRequestChannel shape.
    /// </summary>
    internal class XmsChannelFactory<TShape> : ChannelFactoryBase<TShape>
    {
        public XmsChannelFactory(SoapJmsIbmTransportBindingElement bindingElement, BindingContext context) :
            base (context.Binding)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>XmsChannelFactory(SoapJmsIbmTransportBindingElement,BindingContext)",
                    bindingElement, context);
            }
            // Any other shape fails here, which lets OnCreateChannel treat every non-output shape
            // as a request channel.
            if (typeof(TShape) != typeof(IOutputChannel) && typeof(TShape) != typeof(IRequestChannel))
            {
                Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException),
                               "INVALID_SHAPE_WCFCH0201", new object[] { typeof(TShape) }, trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("<init>XmsChannelFactory(SoapJmsIbmTransportBindingElement,BindingContext)", e, 1);
                }
                throw e;
            }

            bindingElement_ = bindingElement;
            // The cast is needed because BufferManager.CreateBufferManager takes its maximum
            // single-buffer size as an int.
            int maxMessageQueueSize = (int)bindingElement_.MaxReceivedMessageSize;
            // The first argument bounds the total memory the pool keeps; the second is the largest
            // buffer it will pool, set to the largest message this transport accepts.
            bufferManager_ = BufferManager.CreateBufferManager(bindingElement_.MaxBufferPoolSize, maxMessageQueueSize);
            scheme_ = bindingElement_.Scheme;

            // Encoding elements are searched for in BindingParameters first; the binding's element
            // collection is only consulted when that search finds none.
            Collection<MessageEncodingBindingElement> messageEncoderBindingElements =
                    context.BindingParameters.FindAll<MessageEncodingBindingElement>();
            // Mono: the encoding element does not add itself to BindingParameters; take it from the binding.
            if (messageEncoderBindingElements.Count == 0) messageEncoderBindingElements = context.Binding.Elements.FindAll<MessageEncodingBindingElement>();

            // Two or more encoding elements leave the encoder ambiguous, so construction stops
            // with an InvalidOperationException that carries the count found.
            if (messageEncoderBindingElements.Count > 1)
            {
                Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException),
                   "INVALID_ELEM_COUNT_WCFCH0202", new object[] { messageEncoderBindingElements.Count }, trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("<init>XmsChannelFactory(SoapJmsIbmTransportBindingElement,BindingContext)", e, 2);
                }
                throw e;
            }

            // Exactly one element supplies the encoder factory; zero elements fall back to the
            // default from XmsConstants, which writes SOAP 1.1 text in UTF-8.
            if (messageEncoderBindingElements.Count == 1)
            {
                messageEncoderFactory_ = messageEncoderBindingElements[0].CreateMessageEncoderFactory();
            }
            else
            {
                messageEncoderFactory_ = XmsConstants.DefaultMessageEncoderFactory;
            }

            // These values are copied once, so changing the binding element after construction
            // does not change what this factory reports.
            clientConnMode_ = bindingElement_.ClientConnectionMode;
            maxConcurrentCalls_ = bindingElement_.MaxConcurrentCalls;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>XmsChannelFactory(SoapJmsIbmTransportBindingElement,BindingContext)");
            }
        }

        public BufferManager BufferManager
        {
            get { return bufferManager_; }
        }

        public MessageEncoderFactory MessageEncoderFactory
        {
            get { return messageEncoderFactory_; }
        }

        public SoapJmsIbmTransportBindingElement BindingElement
        {
            get { return bindingElement_; }
        }

        public int ClientConnectionMode
        {
            get { return clientConnMode_; }
        }

        public int MaxConcurrentCalls
        {
            get { return maxConcurrentCalls_; }
        }

        /// <summary>
        /// Lookup order: the encoder is asked first and any non-null answer wins; a MessageVersion
        /// request the encoder leaves null gets the encoder's own MessageVersion; all other types
        /// go to the base class.
        /// </summary>
        public override T GetProperty<T>()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("GetProperty<T>()");
            }

            T retProperty = this.MessageEncoderFactory.Encoder.GetProperty<T>();

            if (retProperty != null)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Exit("GetProperty<T>()", retProperty, 1);
                }
                return retProperty;
            }
            if ((typeof(T) == typeof(MessageVersion)))
            {
                T retMsgVersion = (T)(object)this.MessageEncoderFactory.Encoder.MessageVersion;

                if (trace_.EntryEnabled)
                {
                    trace_.Exit("GetProperty<T>()", retMsgVersion, 2);
                }
                return retMsgVersion;
            }
            else
            {
                T retMsgVersion = base.GetProperty<T>();
                if (trace_.EntryEnabled)
                {
                    trace_.Exit("GetProperty<T>()", retMsgVersion, 3);
                }
                return retMsgVersion;
            }
        }

        /// <summary>
        /// OnCreateChannel passes this factory, the target address and the via URI to the channel;
        /// the else branch relies on the constructor having limited TShape to the two shapes.
        /// </summary>
        protected override TShape OnCreateChannel(EndpointAddress remoteAddress, Uri via)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnCreateChannel(EndpointAddress,Uri)", remoteAddress, via);
            }
            if (typeof(TShape) == typeof(IOutputChannel))
            {
                TShape outputChannel = (TShape)(object)new XmsOutputChannel(this, remoteAddress, via);

                if (trace_.EntryEnabled)
                {
                    trace_.Exit("OnCreateChannel(EndpointAddress,Uri)", outputChannel, 1);
                }
                return outputChannel;
            }
            else
            {
                TShape requestChannel = (TShape)(object)new XmsRequestChannel(this, remoteAddress, via);

                if (trace_.EntryEnabled)
                {
                    trace_.Exit("OnCreateChannel(EndpointAddress,Uri)", requestChannel, 2);
                }
                return requestChannel;
            }
        }

        protected override void OnClosed()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnClosed()");
            }
            // The base close logic runs before the pooled buffers are released.
            base.OnClosed();
            bufferManager_.Clear();
            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnClosed()");
            }
        }

        /// <summary>
        /// There is no connection to set up at the factory level, so the synchronous and
        /// asynchronous open paths only trace.
        /// </summary>
        protected override void OnOpen(TimeSpan timeout)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnOpen(TimeSpan)", timeout);
            }
            // *** Dummy, to allow the WCF Framework to open XmsChannelFactory behind the scenes. ***

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnOpen(TimeSpan)");
            }
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            }

            // *** Dummy, to allow the WCF Framework to open XmsChannelFactory behind the scenes. ***

            AsyncResult retAsyncResult = new AsyncResult(callback, state);
            // Because the open has no work, the result is completed before it is returned to the
            // caller.
            retAsyncResult.SetCompletedAsSuccess(null, false);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", retAsyncResult);
            }
            return retAsyncResult;
        }

        /// <summary>
        /// OnEndOpen casts the result to AsyncResult, so it expects the object that OnBeginOpen
        /// returned.
        /// </summary>
        protected override void OnEndOpen(IAsyncResult result)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnEndOpen(IAsyncResult)", result);
            }
            // *** Dummy, to allow the WCF Framework to open XmsChannelFactory behind the scenes. ***

            ((AsyncResult)result).End();
            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnEndOpen(IAsyncResult)");
            }
        }

        #region private & protected members

        /// <summary>
        /// The constructor creates this pool, channels read it through BufferManager, and OnClosed
        /// clears it.
        /// </summary>
        private BufferManager bufferManager_;
        private MessageEncoderFactory messageEncoderFactory_;
        private readonly string scheme_;
        /// <summary>
        /// A static field in a generic class is separate for each TShape, so output and request
        /// factories each hold their own TraceHelper.
        /// </summary>
        private static readonly TraceHelper trace_ =
                                    new TraceHelper(typeof(XmsChannelFactory<TShape>));
        private SoapJmsIbmTransportBindingElement bindingElement_;
        private int clientConnMode_;
        private int maxConcurrentCalls_;

        #endregion

    }
}
