/*
 * Defines a WCF transport binding element for the "jms" scheme. It carries two settings: a client
 * connection mode of 0 or 1, and a non-negative concurrent-call limit. On the client side it
 * builds an XmsChannelFactory for output or request channels. On the service side it builds an
 * XmsChannelListener for input or reply channels. During metadata export, ExportPolicy adds a
 * custom assertion, the default encoder's policy when the binding has no encoder, and a
 * WS-Addressing assertion, while ExportEndpoint sets the SOAP binding transport URI and writes the
 * endpoint address into the WSDL port.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Xml;
using System.IO;
using System.Web.Services.Description;


namespace IBM.WMQ.WCF
{
    /// <summary>
	/// The binding element to enable the vendor-specific JMS messaging transport.
	/// The scheme is "jms"
	/// This will be used by a WCF client and server to enable the IBM MQ JMS provider.
    /// </summary>
    public class SoapJmsIbmTransportBindingElement : TransportBindingElement, IPolicyExportExtension, IWsdlExportExtension
    {
        /// <summary>
        /// The property setter accepts only 0 or 1; the constructor starts it at 0.
        /// </summary>
        private int clientConnectionMode_;
        /// <summary>
        /// Starts at 16; the setter rejects negative values but accepts 0.
        /// </summary>
        private int maxConcurrentCalls_;

        /// <summary>
        /// Shared by every instance; each trace call is guarded by EntryEnabled, so its argument
        /// arrays are built only when entry tracing is on.
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(SoapJmsIbmTransportBindingElement));

        public SoapJmsIbmTransportBindingElement()
            : base()
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>SoapJmsIbmTransportBindingElement()");
                  
            clientConnectionMode_ = 0;
            maxConcurrentCalls_ = 16;

            // UsingXms is set through the TraceHelper type rather than an instance, so creating
            // any instance of this element sets it for all TraceHelper users.
            TraceHelper.UsingXms = true;

            if (trace_.EntryEnabled) trace_.Exit("<init>SoapJmsIbmTransportBindingElement()");
        }

        /// <summary>
        /// Copy constructor used by Clone; base(other) copies the base transport settings, and both
        /// fields are copied here so a clone keeps the same mode and call limit.
        /// </summary>
        protected SoapJmsIbmTransportBindingElement(SoapJmsIbmTransportBindingElement other)
            : base(other)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>SoapJmsIbmTransportBindingElement(SoapJmsIbmTransportBindingElement)", other);

            clientConnectionMode_ = other.clientConnectionMode_;
            maxConcurrentCalls_ = other.maxConcurrentCalls_;

            TraceHelper.UsingXms = true;

            if (trace_.EntryEnabled) trace_.Exit("<init>SoapJmsIbmTransportBindingElement(SoapJmsIbmTransportBindingElement)");
        }

        public int ClientConnectionMode
        {
            get
            {
                return clientConnectionMode_;
            }
            set
            {
                // Any other value, such as 2 or -1, raises ArgumentException with the property
                // name and the rejected value as inserts, and the field keeps its previous value.
                if (value != 0 && value != 1)
                {
                    throw ExceptionHelper.Create(typeof(ArgumentException),
                        "INVALID_PROP_WCFCH0501", new object[] { "clientConnectionMode", value }, trace_, this);
                }
                clientConnectionMode_ = value;
            }
        }

        public int MaxConcurrentCalls
        {
            get
            {
                return maxConcurrentCalls_;
            }
            set
            {
                // Zero passes this check; only negative values raise ArgumentException.
                if (value < 0)
                {
                    throw ExceptionHelper.Create(typeof(ArgumentException),
                        "INVALID_PROP_WCFCH0501", new object[] { "maxConcurrentCalls", value }, trace_, this);
                }
                maxConcurrentCalls_ = value;
            }
        }

        public override string Scheme
        {
            // Endpoint addresses used with this transport must use this scheme.
            get { return "jms"; }
        }

        public override T GetProperty<T>(BindingContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetProperty<T>(BindingContext)", context);

            // Each null-context check passes its own probe id string, so the failing call site can
            // be told apart in reports.
            if (context == null) 
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentNullException),
                    "NO_CONTEXT_WCFCH0401", null, trace_, this, null, "WCF009001");

                if (trace_.EntryEnabled) trace_.throwBlock("GetProperty<T>(BindingContext)", e);

                throw e;
            }

            // The element contributes no properties of its own; every query is passed down to the
            // inner binding elements.
            T property = context.GetInnerProperty<T>();

            if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>(BindingContext)", property);
            return property;
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("BuildChannelFactory<TChannel>(BindingContext)", context);

            if (context == null) 
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentNullException),
                    "NO_CONTEXT_WCFCH0401", null, trace_, this, null, "WCF009002");

                if (trace_.EntryEnabled) trace_.throwBlock("BuildChannelFactory<TChannel>(BindingContext)", e, 1);
                
                throw e;
            }

            // Any channel shape that CanBuildChannelFactory refuses is rejected here, before a
            // factory is created.
            if (!CanBuildChannelFactory<TChannel>(context))
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                    "INVALID_CHANNEL_TYPE_WCFCH0402", new object[] { typeof(TChannel).Name }, trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("BuildChannelFactory<TChannel>(BindingContext)", e, 2);

                throw e;
            }

            // The factory gets a reference to this element and the binding context, so it can read
            // the connection mode and call limit.
            IChannelFactory<TChannel> factory = new XmsChannelFactory<TChannel>(this, context);

            if (trace_.EntryEnabled) trace_.Exit("BuildChannelFactory<TChannel>(BindingContext)", factory);
            return factory;
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("BuildChannelListener<TChannel>(BindingContext)", context);

            if (context == null) 
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentNullException),
                    "NO_CONTEXT_WCFCH0401", null, trace_, this, null, "WCF009003");

                if (trace_.EntryEnabled) trace_.throwBlock("BuildChannelListener<TChannel>(BindingContext)", e, 1);

                throw e;
            }

            if (!CanBuildChannelListener<TChannel>(context))
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                    "INVALID_CHANNEL_TYPE_WCFCH0402", new object[] { typeof(TChannel).Name }, trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("BuildChannelListener<TChannel>(BindingContext)", e, 2);

                throw e;
            }
            IChannelListener<TChannel> listener = new XmsChannelListener<TChannel>(this, context);

            if (trace_.EntryEnabled) trace_.Exit("BuildChannelListener<TChannel>(BindingContext)", listener);
            return listener;
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("CanBuildChannelFactory<TChannel>(BindingContext)", context);

            // The client side supports only the one-way output and request-reply shapes; session
            // or duplex channel types return false.
            bool can = (typeof(TChannel) == typeof(IOutputChannel) || typeof(TChannel) == typeof(IRequestChannel));

            if (trace_.EntryEnabled) trace_.Exit("CanBuildChannelFactory<TChannel>(BindingContext)", can);
            return can;
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("CanBuildChannelListener<TChannel>(BindingContext)", context);

            // The service side mirrors the client side: input pairs with output, and reply pairs
            // with request.
            bool can = (typeof(TChannel) == typeof(IInputChannel) || typeof(TChannel) == typeof(IReplyChannel));

            if (trace_.EntryEnabled) trace_.Exit("CanBuildChannelListener<TChannel>(BindingContext)", can);
            return can;
        }

        public override BindingElement Clone()
        {
            if (trace_.EntryEnabled) trace_.Entry("Clone()");

            // The copy constructor copies both fields, so the clone is independent of later
            // property changes on this instance.
            BindingElement clone = new SoapJmsIbmTransportBindingElement(this);

            if (trace_.EntryEnabled) trace_.Exit("Clone()", clone);
            return clone;
        }

        #region IPolicyExportExtension Members

        /// <summary>
        /// Order matters here: the custom assertion is added first, then the encoder policy when it
        /// is needed, and finally the addressing assertion, which depends on the encoder found or
        /// substituted.
        /// </summary>
        void IPolicyExportExtension.ExportPolicy(MetadataExporter exporter, PolicyConversionContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", exporter, context);

            if (exporter == null)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentNullException),
                    "NO_EXPORTER_WCFCH0403", null, trace_, this, null, "WCF009004");

                if (trace_.EntryEnabled) trace_.throwBlock("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", e, 1);

                throw e;
            }

            if (context == null)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentNullException),
                    "NO_CONTEXT_WCFCH0401", null, trace_, this, null, "WCF009005");

                if (trace_.EntryEnabled) trace_.throwBlock("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", e, 2);

                throw e;
            }

            // All assertions added by this method and by AddWSAddressingAssertion go into the
            // binding-level assertion collection.
            PolicyAssertionCollection assertions = context.GetBindingAssertions();
            XmlDocument xmlDoc = new XmlDocument();

            // add the ibmxms policyassertion to the collection
            assertions.Add(xmlDoc.CreateElement("ibmxms", "ibmxms", "http://messaging.example/xmlns/prod/wmq/xms/wcf/soapjms"));

            //add encoding policy in (except when the context element has one)
            bool addencoding = false;
            // When the binding already has an encoder, that encoder's policy is left alone here;
            // only the default encoder substituted below is exported by this method.
            MessageEncodingBindingElement encoding_ = context.BindingElements.Find<MessageEncodingBindingElement>();
            if (encoding_ == null)
            {
                addencoding = true;
                // This fallback applies when the binding has no encoder. Its message version then
                // decides which addressing assertion is added.
                encoding_ = new TextMessageEncodingBindingElement();
            }

            if (addencoding && encoding_ is IPolicyExportExtension)
            {
                IPolicyExportExtension extn = encoding_ as IPolicyExportExtension;
                // The is-check above already guarantees the cast, so the null test is only a
                // guard.
                if (extn != null)
                    extn.ExportPolicy(exporter, context);
            }

            // add any addressing policy
            AddWSAddressingAssertion(context, encoding_.MessageVersion.Addressing);

            if (trace_.EntryEnabled) trace_.Exit("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)");
        }

        /// <summary>
        /// Maps the addressing version to at most one UsingAddressing assertion. WS-Addressing 1.0
        /// and August 2004 each get an element in their own policy namespace, None adds nothing,
        /// and any other version throws InvalidOperationException.
        /// </summary>
        static void AddWSAddressingAssertion(PolicyConversionContext context, AddressingVersion addressing)
        {
            XmlElement assertion = null;

            if (addressing == AddressingVersion.WSAddressing10)
            {
                // The element is created from the shared XmlDoc, not from the document that
                // ExportPolicy creates.
                assertion = XmlDoc.CreateElement("wsaw", "UsingAddressing", "http://www.w3.org/2006/05/addressing/wsdl");
            }
            else if (addressing == AddressingVersion.WSAddressingAugust2004)
            {
                assertion = XmlDoc.CreateElement("wsap", "UsingAddressing", "http://schemas.xmlsoap.org/ws/2004/08/addressing/policy");
            }
            else if (addressing == AddressingVersion.None)
            {
                assertion = null;
            }
            else
            {
                Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "INVALID_ADDRESSING_WCFCH0404", new object[] { addressing }, trace_, null);

                if (trace_.EntryEnabled) trace_.throwBlock("AddWSAddressingAssertion(PolicyConversionContext,AddressingVersion)", e);

                throw e;
            }

            if (assertion != null)
            {
                // The collection is fetched again from the context because only the context is
                // passed to this static helper.
                context.GetBindingAssertions().Add(assertion);
            }
        }

        #endregion
        #region WSDL Export Members

        /// <summary>
        /// This method only traces entry and exit; it adds nothing to the contract's WSDL.
        /// </summary>
        public void ExportContract(WsdlExporter exporter, WsdlContractConversionContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("ExportContract(WsdlExporter,WsdlContractConversionContext)", exporter, context);

            if (trace_.EntryEnabled) trace_.Exit("ExportContract(WsdlExporter,WsdlContractConversionContext)");
        }

        public void ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("ExportEndpoint(WsdlExporter,WsdlEndpointConversionContext)", exporter, context);

            // The encoder is read from a fresh set of the endpoint binding's elements. Without
            // one, the text encoder default is assumed, matching ExportPolicy.
            MessageEncodingBindingElement encoding_ = context.Endpoint.Binding.CreateBindingElements().Find<MessageEncodingBindingElement>();
            if (encoding_ == null)
            {
                encoding_ = new TextMessageEncodingBindingElement();
            }

            // Set the soap transport
            SoapBinding soapBinding = GetSoapBinding(context, exporter);
            // The result is null when no SOAP binding extension exists or the envelope version is
            // None; the transport URI is then left unchanged.
            if (soapBinding != null)
            {
                soapBinding.Transport = "http://messaging.example/xmlns/prod/wmq/xms/wcf/soapjms";
            }

            // Set the address of the port
            if (context.WsdlPort != null)
            {
                // Ports that are absent from the export context get no address element.
                AddAddressToWsdlPort(context.WsdlPort, context.Endpoint.Address, encoding_.MessageVersion.Addressing);
            }

            if (trace_.EntryEnabled) trace_.Exit("ExportEndpoint(WsdlExporter,WsdlEndpointConversionContext)");
        }

        /// <summary>
        /// Serialises the endpoint address inside a throwaway temp element that declares the
        /// addressing prefix. That element is read back into the shared XmlDoc, and its first
        /// child, the address element, is added to the port's extensions. For None the method
        /// returns without adding anything, and an unknown version throws
        /// InvalidOperationException.
        /// </summary>
        static void AddAddressToWsdlPort(Port wsdlPort, EndpointAddress endpointAddress, AddressingVersion addressing)
        {
            if (addressing == AddressingVersion.None)
            {
                return;
            }

            MemoryStream stream = new MemoryStream();
            XmlWriter writer = XmlWriter.Create(stream);
            // The wrapper gives the address element a parent that carries the namespace
            // declaration; the wrapper is dropped when ChildNodes[0] is taken.
            writer.WriteStartElement("temp");

            if (addressing == AddressingVersion.WSAddressing10)
            {
                writer.WriteAttributeString("xmlns", "wsa10", null, "http://www.w3.org/2005/08/addressing");
            }
            else if (addressing == AddressingVersion.WSAddressingAugust2004)
            {
                writer.WriteAttributeString("xmlns", "wsa", null, "http://schemas.xmlsoap.org/ws/2004/08/addressing");
            }
            else
            {
                Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "INVALID_ADDRESSING_WCFCH0404", new object[] { addressing }, trace_, null);

                if (trace_.EntryEnabled) trace_.throwBlock("AddAddressToWsdlPort(WsdlNS.Port,EndpointAddress,AddressingVersion)", e);

                throw e;
            }

            // Writes the address in the format of the chosen addressing version as a child of the
            // temp element.
            endpointAddress.WriteTo(addressing, writer);
            writer.WriteEndElement();
            // The writer must be flushed before rewinding, or the stream may not yet hold the
            // whole element.
            writer.Flush();

            // Rewinds so the reader starts at the beginning of the written XML.
            stream.Seek(0, SeekOrigin.Begin);
            XmlReader xmlReader = XmlReader.Create(stream);
            // Skips any XML declaration so that ReadNode reads the temp element itself.
            xmlReader.MoveToContent();

            // The node becomes owned by the shared XmlDoc, which lets it be added as a port
            // extension.
            XmlElement addressElement = (XmlElement)XmlDoc.ReadNode(xmlReader).ChildNodes[0];
            wsdlPort.Extensions.Add(addressElement);
        }

        /// <summary>
        /// Looks up the envelope version for this WSDL binding in the exporter's State. If that
        /// version is None, the method returns null; otherwise it returns the last SoapBinding
        /// among the binding's extensions, or null. When no State entry is found, message stays
        /// null, which is not EnvelopeVersion.None, so the extensions are still searched.
        /// </summary>
        static SoapBinding GetSoapBinding(WsdlEndpointConversionContext endpointContext, WsdlExporter exporter)
        {
            EnvelopeVersion message = null;
            SoapBinding soapBinding = null;

            object extension = null;
            object key = new object();

            if (exporter.State.TryGetValue(key, out extension) &&
                extension != null && ((Dictionary<System.Web.Services.Description.Binding, EnvelopeVersion>)extension).ContainsKey(endpointContext.WsdlBinding))
            {
                message = ((Dictionary<System.Web.Services.Description.Binding, EnvelopeVersion>)extension)[endpointContext.WsdlBinding];
            }

            if (message == EnvelopeVersion.None)
            {
                return null;
            }

            foreach (object binding in endpointContext.WsdlBinding.Extensions)
            {
                // If several SOAP binding extensions are present, the last one wins.
                if (binding is SoapBinding)
                    soapBinding = (SoapBinding)binding;
            }
            return soapBinding;
        }

        #endregion

        /// <summary>
        /// Lazily creates one XmlDocument shared by every instance, with a name table seeded with
        /// policy and addressing names. It owns the assertion and address elements created by the
        /// static helpers.
        /// </summary>
        private static XmlDocument XmlDoc
        {
            get
            {
                if (xmlDocument == null)
                {
                    NameTable nt = new NameTable();
                    nt.Add("Policy");
                    nt.Add("All");
                    nt.Add("ExactlyOne");
                    nt.Add("PolicyURIs");
                    nt.Add("Id");
                    nt.Add("UsingAddressing");
                    nt.Add("UsingAddressing");
                    xmlDocument = new XmlDocument(nt);
                }

                return xmlDocument;
            }
        }
        private static XmlDocument xmlDocument;

    }
}
