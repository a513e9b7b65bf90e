/*
 * Binds the WMQ channel stack under the "wmq" URI scheme. Each CreateBindingElements call builds a
 * new message encoding element and a new transport element, keeps them in fields, and hands the
 * caller a clone of the collection.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.ServiceModel;


namespace IBM.WMQ.WCF
{
    /// <summary>
    /// This is the binding implementation for WMQ binding.  
    /// The binding makes use of IBM's implementation of transport binding elements.  
    /// </summary>
    public sealed class WmqBinding : Binding
    {
        private WmqIbmTransportBindingElement wmqIbmTransportBindingElement_;
        private WmqMsgEncodingBindingElement msgEnc_;
        
        private BindingElementCollection bindingElementCollection_;

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqBinding));

        public override BindingElementCollection CreateBindingElements()
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>CreateBindingElements()");

            wmqIbmTransportBindingElement_ = new WmqIbmTransportBindingElement();
            msgEnc_ = new WmqMsgEncodingBindingElement();

            bindingElementCollection_ = new BindingElementCollection();
            // Encoding goes before transport because WCF builds channels from the top of the
            // collection down and expects the transport element last.
            bindingElementCollection_.Add(msgEnc_);
            bindingElementCollection_.Add(wmqIbmTransportBindingElement_);

            if (trace_.EntryEnabled)
                trace_.Exit("<init>CreateBindingElements()");
            
            return bindingElementCollection_.Clone();

        }

        public override string Scheme
        {
            get
            { 
                // Endpoint addresses used with this binding must carry this scheme.
                return "wmq";
            }
        }
    }
}
