/*
 * Lets configuration files add the WMQ message encoding to a custom binding. CreateBindingElement
 * makes a new WmqMsgEncodingBindingElement and passes it through ApplyConfiguration, which reads
 * the messageVersion attribute and sets the matching MessageVersion on the element by name.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ComponentModel;
using System.Configuration;

namespace IBM.WMQ.WCF
{
    public class WmqMsgEncodingElement : BindingElementExtensionElement
    {
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqMsgEncodingElement));

        /// <summary>
        /// Configuration uses this type to match the element to the binding element it produces.
        /// </summary>
        public override Type BindingElementType
        {
            get { return typeof(WmqMsgEncodingBindingElement); }
        }

        protected override BindingElement CreateBindingElement()
        {
            if (trace_.EntryEnabled) trace_.Entry("CreateBindingElement()");

            // Every call returns a new binding element carrying the currently configured version.
            WmqMsgEncodingBindingElement be = new WmqMsgEncodingBindingElement();
            ApplyConfiguration(be);
            
            if (trace_.EntryEnabled) trace_.Exit("CreateBindingElement()", be);

            return be ;
        }

        /// <summary>
        /// When the attribute is absent the value is "None", the only version the binding element
        /// accepts.
        /// </summary>
        [ConfigurationProperty("messageVersion", DefaultValue="None")]
        public string SerializationFormt
        {
            get {
                // The value lives in the configuration property bag under "messageVersion", not in
                // a field.
                return (string) base["messageVersion"];
            }
            set { 
                base["messageVersion"] = value;
            }
        }

        public override void CopyFrom(ServiceModelExtensionElement from)
        {
            if (trace_.EntryEnabled) trace_.Entry("CopyFrom(ServiceModelExtensionElement)",
                                                  new Object[] { from});

            base.CopyFrom(from);

            if (trace_.EntryEnabled) trace_.Exit("CopyFrom(ServiceModelExtensionElement)");
        }

        public override void ApplyConfiguration(BindingElement bindingElement)
        {
            if (trace_.EntryEnabled) trace_.Entry("ApplyConfiguration(BindingElement)",
                                                  new Object[] { bindingElement});

            // Any other binding element type fails this cast with InvalidCastException.
            WmqMsgEncodingBindingElement wmqBindElement = (WmqMsgEncodingBindingElement)bindingElement;
            // Read but never used.
            PropertyInformationCollection properties = ElementInformation.Properties;

            base.ApplyConfiguration(wmqBindElement);
            // The attribute names a MessageVersion property ("None", "Soap12", ...); the binding
            // element rejects any version but None, and an unknown name, with ArgumentException.
            wmqBindElement.MessageVersion = (MessageVersion)typeof(MessageVersion).GetProperty(SerializationFormt)?.GetValue(null, null);

            if (trace_.EntryEnabled) trace_.Exit("ApplyConfiguration(BindingElement)");
        }
    }
}
