/*
 * Forms the encoding layer of the WMQ binding. It creates a new WmqMsgEncoderFactory on each
 * CreateMessageEncoderFactory call. When the channel stack is built, it adds itself to the binding
 * parameters before building the layer below it. Its message version is fixed at None.
 */
using System;
using System.ServiceModel.Channels;

namespace IBM.WMQ.WCF
{
    public sealed class WmqMsgEncodingBindingElement : MessageEncodingBindingElement
    {
        /// <summary>
        /// Holds the most recently created factory; each call to CreateMessageEncoderFactory
        /// replaces it.
        /// </summary>
        private WmqMsgEncoderFactory msgFac;
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqMsgEncodingBindingElement));
        
        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            if (trace_.EntryEnabled) trace_.Entry("CreateMessageEncoderFactory()");

            msgFac = new WmqMsgEncoderFactory();

            if (trace_.EntryEnabled) trace_.Exit("CreateMessageEncoderFactory()", msgFac);

            return msgFac;
        }

        public override MessageVersion MessageVersion 
        {
            // We will always return .NET None message version since
            //we don't use any XML constructs
            get { return MessageVersion.None; }

            set
            {
                // Setting None is accepted and changes nothing; any other version, including null,
                // throws.
                if (value != MessageVersion.None)
                {
                    throw new ArgumentException("Invalid message version");
                }
            }
        }

        public override BindingElement Clone()
        {
            if (trace_.EntryEnabled) trace_.Entry("Clone()");

            // The copy starts without a factory; one is created when CreateMessageEncoderFactory
            // is next called on it.
            BindingElement be = new WmqMsgEncodingBindingElement();

            if (trace_.EntryEnabled) trace_.Exit("Clone()", be);

            return be;
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("BuildChannelFactory<TChannel>(BindingContext)",
                                                  new Object[] { context});

            // WCF transport elements find the encoder through BindingParameters, so this element
            // is added before the inner channel factory is built.
            context.BindingParameters.Add(this);
            IChannelFactory<TChannel> icf = context.BuildInnerChannelFactory<TChannel>();

            if (trace_.EntryEnabled) trace_.Exit("BuildChannelFactory<TChannel>(BindingContext)", icf);

            return icf;
            
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("BuildChannelListener<TChannel>(BindingContext)",
                                                  new Object[] { context });
            // Same order as for the channel factory, on the receiving side.
            context.BindingParameters.Add(this);
            IChannelListener<TChannel> icl = context.BuildInnerChannelListener<TChannel>();

            if (trace_.EntryEnabled) trace_.Exit("BuildChannelListener<TChannel>(BindingContext)", icl);

            return icl;
        }
    }
}
