/*
 * Plugs a transport with the jms URI scheme into the WCF binding stack and describes it in
 * exported metadata. When WCF builds a binding it checks CanBuildChannelFactory or
 * CanBuildChannelListener, which accept only a few channel shapes, and then builds
 * XmsChannelFactory or XmsChannelListener around this element. Clone copies the two tunable
 * settings so each copy of a binding carries its own values. On metadata export, ExportPolicy adds
 * a marker assertion that SoapJmsIbmTransportBindingElementImporter looks for, plus a
 * WS-Addressing assertion that matches the message encoding. ExportEndpoint sets the soap:binding
 * transport URI and writes an endpoint reference into the WSDL port. Addressing elements are
 * created through one lazily built static XmlDocument shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using WsdlNS = System.Web.Services.Description;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// Holds two settings of its own beside the inherited transport settings: clientConnectionMode
    /// must be 0 or 1, and maxConcurrentCalls must not be negative. Both rules are enforced in the
    /// property setters, so values set in code and values applied from configuration pass the same
    /// check.
    /// </summary>
    public class SoapJmsIbmTransportBindingElement : TransportBindingElement, IPolicyExportExtension, IWsdlExportExtension
    {
        /// <summary>
        /// Shared by all instances; each method checks EntryEnabled first, so trace arguments are
        /// built only when tracing is on.
        /// </summary>
        private static readonly TraceHelper                    trace_ = new TraceHelper(typeof(SoapJmsIbmTransportBindingElement));

        /// <summary>
        /// Only 0 or 1, as enforced by the ClientConnectionMode setter.
        /// </summary>
        private        int                                     clientConnectionMode_;
        private        int                                     maxConcurrentCalls_;
        /// <summary>
        /// Created on first use by XmlDoc and shared by every instance. The shown code only creates
        /// elements from it or reads nodes through it, and never appends anything to it.
        /// </summary>
        private static XmlDocument                             xmlDocument;

        public
        SoapJmsIbmTransportBindingElement()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>SoapJmsIbmTransportBindingElement()");
            }

            // These defaults match those of the configuration element (0 and 16), so an element
            // built in code behaves like one built from a configuration entry that sets no
            // attributes.
            clientConnectionMode_ = 0;
            maxConcurrentCalls_   = 16;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>SoapJmsIbmTransportBindingElement()");
            }
        }

        /// <summary>
        /// Used by Clone. base(other) copies the inherited TransportBindingElement settings, such
        /// as buffer pool size and maximum received message size; the two settings local to this
        /// class are copied after it.
        /// </summary>
        protected
        SoapJmsIbmTransportBindingElement(SoapJmsIbmTransportBindingElement other)
            : base(other)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>SoapJmsIbmTransportBindingElement(SoapJmsIbmTransportBindingElement)", other);
            }

            clientConnectionMode_ = other.clientConnectionMode_;
            maxConcurrentCalls_   = other.maxConcurrentCalls_;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>SoapJmsIbmTransportBindingElement(SoapJmsIbmTransportBindingElement)");
            }
        }

        public int
        ClientConnectionMode
        {
            get
            {
                return clientConnectionMode_;
            }
            set
            {
                // Only 0 and 1 pass. For example, setting 2 throws through ExceptionHelper, with
                // the property name and the rejected value as message arguments.
                if (value != 0 && value != 1)
                {
                    throw ExceptionHelper.Create(typeof(ArgumentException),
                                                 "INVALID_PROP_WCFCH0501",
                                                 new object[] { "clientConnectionMode", value },
                                                 trace_, this);
                }
                clientConnectionMode_ = value;
            }
        }

        public int
        MaxConcurrentCalls
        {
            get
            {
                return maxConcurrentCalls_;
            }
            set
            {
                // Zero is accepted; only negative values such as -1 are rejected.
                if (value < 0)
                {
                    throw ExceptionHelper.Create(typeof(ArgumentException),
                                                 "INVALID_PROP_WCFCH0501",
                                                 new object[] { "maxConcurrentCalls", value },
                                                 trace_, this);
                }
                maxConcurrentCalls_ = value;
            }
        }

        // 
        // Methods
        // 
        public override string
        Scheme
        {
            get
            {
                // WCF requires an endpoint address's scheme to match the binding's scheme, so
                // addresses used with this transport must start with jms:.
                return "jms";
            }
        }

        public override T
        GetProperty<T>(BindingContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("GetProperty<T>(BindingContext)", context);
            }

            // A null context fails before any lookup is made.
            if (context == null)
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                                                      "NO_CONTEXT_WCFCH0401",
                                                      null,
                                                      trace_, this, null, "WCF009001");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("GetProperty<T>(BindingContext)", ex);
                }
                throw ex;
            }
            // This element adds no properties of its own, so every query is passed on to the
            // elements below it in the context.
            T ret = context.GetInnerProperty<T>();

            if (trace_.EntryEnabled)
            {
                trace_.Exit("GetProperty<T>(BindingContext)", ret);
            }
            return ret;
        }

        public override IChannelFactory<TChannel>
        BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("BuildChannelFactory<TChannel>(BindingContext)", context);
            }

            if (context == null)
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                                                      "NO_CONTEXT_WCFCH0401",
                                                      null,
                                                      trace_, this, null, "WCF009002");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("BuildChannelFactory<TChannel>(BindingContext)", ex, 1);
                }
                throw ex;
            }

            // Checked here too because a caller can call Build without asking CanBuild first. An
            // unsupported shape such as IDuplexChannel fails before any factory is created.
            if (!this.CanBuildChannelFactory<TChannel>(context))
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentException),
                                                      "INVALID_CHANNEL_TYPE_WCFCH0402",
                                                      new object[] { typeof(TChannel).Name },
                                                      trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("BuildChannelFactory<TChannel>(BindingContext)", ex, 2);
                }
                throw ex;
            }

            // The factory is given this element itself together with the context.
            IChannelFactory<TChannel> newChannelFactory = new XmsChannelFactory<TChannel>(this, context);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BuildChannelFactory<TChannel>(BindingContext)", newChannelFactory);
            }
            return newChannelFactory;
        }

        public override IChannelListener<TChannel>
        BuildChannelListener<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("BuildChannelListener<TChannel>(BindingContext)", context);
            }

            if (context == null)
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                                                      "NO_CONTEXT_WCFCH0401",
                                                      null,
                                                      trace_, this, null, "WCF009003");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("BuildChannelListener<TChannel>(BindingContext)", ex, 1);
                }
                throw ex;
            }

            if (!this.CanBuildChannelListener<TChannel>(context))
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentException),
                                                      "INVALID_CHANNEL_TYPE_WCFCH0402",
                                                      new object[] { typeof(TChannel).Name },
                                                      trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("BuildChannelListener<TChannel>(BindingContext)", ex, 2);
                }
                throw ex;
            }

            IChannelListener<TChannel> newChannelListener = new XmsChannelListener<TChannel>(this, context);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BuildChannelListener<TChannel>(BindingContext)", newChannelListener);
            }
            return newChannelListener;
        }

        public override bool
        CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("CanBuildChannelFactory<TChannel>(BindingContext)", context);
            }

            // On the client side only one-way output and request-reply shapes are accepted;
            // session and duplex shapes give false.
            bool ret = (typeof(TChannel) == typeof(IOutputChannel)
                        || typeof(TChannel) == typeof(IRequestChannel));

            if (trace_.EntryEnabled)
            {
                trace_.Exit("CanBuildChannelFactory<TChannel>(BindingContext)", ret);
            }
            return ret;
        }

        public override bool
        CanBuildChannelListener<TChannel>(BindingContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("CanBuildChannelListener<TChannel>(BindingContext)", context);
            }

            // The service side mirrors the client: input for one-way messages and reply for
            // request-reply.
            bool ret = (typeof(TChannel) == typeof(IInputChannel)
                        || typeof(TChannel) == typeof(IReplyChannel));

            if (trace_.EntryEnabled)
            {
                trace_.Exit("CanBuildChannelListener<TChannel>(BindingContext)", ret);
            }
            return ret;
        }

        public override BindingElement
        Clone()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Clone()");
            }

            // Goes through the copy constructor, so the clone carries clientConnectionMode and
            // maxConcurrentCalls as well as the base transport settings.
            BindingElement newBindingElement = new SoapJmsIbmTransportBindingElement(this);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Clone()", newBindingElement);
            }
            return newBindingElement;
        }

        void
        IPolicyExportExtension.ExportPolicy(MetadataExporter exporter, PolicyConversionContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", exporter, context);
            }

            // Both arguments are checked before anything is added to the policy, so a failed call
            // leaves the assertions untouched.
            if (exporter == null)
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                                                      "NO_EXPORTER_WCFCH0403",
                                                      null,
                                                      trace_, this, null, "WCF009004");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", ex, 1);
                }
                throw ex;
            }

            if (context == null)
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                                                      "NO_CONTEXT_WCFCH0401",
                                                      null,
                                                      trace_, this, null, "WCF009005");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", ex, 2);
                }
                throw ex;
            }

            // Tell the bindings in the policy that we are using the
            // JMS transport
            PolicyAssertionCollection bindingAssertions = context.GetBindingAssertions();
            // A separate document used only to create the marker element; the element is added to
            // the assertions without being attached to this document.
            XmlDocument               assertionDocument = new XmlDocument();

            // The importer's ImportPolicy removes an assertion with exactly this local name and
            // namespace to recognise the transport, so the two must stay the same.
            bindingAssertions.Add(assertionDocument.CreateElement("ibmxms",
                                                                  "ibmxms",
                                                                  "http://www.ibm.com/xmlns/prod/wmq/xms/wcf/soapjmsibm"));

            // Find the MessageEncodingBindingElement. If there is none, create a new
            //  TextMessageEncodingBindingElement and export its policies for the WSAdressing
            bool teMessageEncodingCreated = false;
            // The cast lets the generic Find be used on the context's binding element list.
            MessageEncodingBindingElement messageEncoding = ((BindingElementCollection)context.BindingElements).Find<MessageEncodingBindingElement>();
            if (messageEncoding == null)
            {
                teMessageEncodingCreated = true;
                messageEncoding = new TextMessageEncodingBindingElement();
            }

            // Only an encoder created here has its policy exported from this method; an encoder
            // that is really part of the binding is exported by WCF as its own binding element.
            if (teMessageEncodingCreated && messageEncoding is IPolicyExportExtension)
            {
                ((IPolicyExportExtension)             messageEncoding).ExportPolicy(exporter, context);
            }

            // Find out the type of addressing and add a corresponding assertion
            AddWSAddressingAssertion(context, messageEncoding.MessageVersion.Addressing);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)");
            }
        }

        /// <summary>
        /// Maps the encoder's addressing version to a policy assertion: WSAddressing10 gives
        /// wsaw:UsingAddressing, August2004 gives wsap:UsingAddressing, None adds nothing, and any
        /// other version throws InvalidOperationException.
        /// </summary>
        private static void
        AddWSAddressingAssertion(PolicyConversionContext context, AddressingVersion addressing)
        {
            XmlElement elem = null;

            if (addressing == AddressingVersion.WSAddressing10)
            {
                elem = XmlDoc.CreateElement("wsaw",
                                            "UsingAddressing",
                                            "http://www.w3.org/2006/05/addressing/wsdl");
            }
            else if (addressing == AddressingVersion.WSAddressingAugust2004)
            {
                elem = XmlDoc.CreateElement("wsap",
                                            "UsingAddressing",
                                            "http://schemas.xmlsoap.org/ws/2004/08/addressing/policy");
            }
            else if (addressing == AddressingVersion.None)
            {
                elem = null;
            }
            else
            {
                // The method is static, so no instance is passed for tracing.
                Exception ex = ExceptionHelper.Create(typeof(InvalidOperationException),
                                                      "INVALID_ADDRESSING_WCFCH0404",
                                                      new object[] { addressing },
                                                      trace_, null);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("AddWSAddressingAssertion(PolicyConversionContext,AddressingVersion)", ex);
                }
                throw ex;
            }

            if (elem != null)
            {
                context.GetBindingAssertions().Add(elem);
            }
        }

        /// <summary>
        /// Nothing is exported per contract; this method only traces. All transport metadata is
        /// written by ExportPolicy and ExportEndpoint.
        /// </summary>
        public void
        ExportContract(WsdlExporter exporter, WsdlContractConversionContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ExportContract(WsdlExporter,WsdlContractConversionContext)", exporter, context);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ExportContract(WsdlExporter,WsdlContractConversionContext)");
            }
        }

        public void
        ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ExportEndpoint(WsdlExporter,WsdlEndpointConversionContext)", exporter, context);
            }

            // Same fallback as ExportPolicy. With no encoder in the binding, the default message
            // version of the text encoder (WS-Addressing 1.0) decides the addressing form, so the
            // port's endpoint reference agrees with the exported policy.
            MessageEncodingBindingElement messageEncoding = (context.Endpoint.Binding.CreateBindingElements())
                                                               .Find<MessageEncodingBindingElement>();
            if (messageEncoding == null)
            {
                messageEncoding = new TextMessageEncodingBindingElement();
            }

            // Null when the binding is recorded as non-SOAP or has no soap:binding extension; then
            // no transport URI is written.
            SoapBinding soapBinding = GetSoapBinding(context, exporter);

            if (soapBinding != null)
            {
                // The same URI as the namespace of the policy marker.
                soapBinding.Transport = "http://www.ibm.com/xmlns/prod/wmq/xms/wcf/soapjmsibm";
            }

            // Without a port there is nowhere to attach the endpoint reference.
            if (context.WsdlPort != null)
            {
                AddAddressToWsdlPort(context.WsdlPort, context.Endpoint.Address, messageEncoding.MessageVersion.Addressing);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ExportEndpoint(WsdlExporter,WsdlEndpointConversionContext)");
            }
        }

        /// <summary>
        /// Serialises the endpoint address as a WS-Addressing EndpointReference into a wrapper
        /// element in memory. It then reads the result back as a DOM node, because the port's
        /// extension list receives an XmlElement.
        /// </summary>
        private static void
        AddAddressToWsdlPort(WsdlNS.Port                      wsdlPort,
                             System.ServiceModel.EndpointAddress endpointAddress,
                             AddressingVersion                addressing)
        {
            // No addressing means no EndpointReference form exists, so nothing is added to the
            // port.
            if (addressing == AddressingVersion.None)
            {
                return;
            }
            MemoryStream outStream = new MemoryStream();
            XmlWriter    writer    = XmlWriter.Create(outStream);

            // The wrapper carries the namespace declaration, so the EndpointReference is written
            // with the wsa10 or wsa prefix instead of a generated one; only the wrapper's first
            // child is kept.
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
                Exception ex = ExceptionHelper.Create(typeof(InvalidOperationException),
                                                      "INVALID_ADDRESSING_WCFCH0404",
                                                      new object[] { addressing },
                                                      trace_, null);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("AddAddressToWsdlPort(WsdlNS.Port,EndpointAddress,AddressingVersion)", ex);
                }
                throw ex;
            }

            // Writes the EndpointReference element inside the wrapper, using the namespace of the
            // given addressing version.
            endpointAddress.WriteTo(addressing, writer);
            writer.WriteEndElement();
            // Flushing before the rewind puts all written bytes in the stream, and the rewind lets
            // the reader start at the wrapper.
            writer.Flush();
            outStream.Seek(0, SeekOrigin.Begin);
            XmlReader reader = XmlReader.Create(outStream);

            reader.MoveToContent();
            // ReadNode returns the temp wrapper; its first child is the EndpointReference that
            // ends up on the port.
            XmlElement addressElem = (XmlElement)(XmlDoc.ReadNode(reader).ChildNodes[0]);

            wsdlPort.Extensions.Add(addressElem);
        }

        /// <summary>
        /// Finds the soap:binding extension of the WSDL binding being exported, so ExportEndpoint
        /// can set its transport.
        /// </summary>
        private static SoapBinding
        GetSoapBinding(WsdlEndpointConversionContext endpointContext, WsdlExporter exporter)
        {
            EnvelopeVersion          evnelopeVersion     = null;
            SoapBinding              soapBinding         = null;
            object                   bindingsTableObj    = null;
            object                   wsdlBindingKey      = new object();

            if (exporter.State.TryGetValue(wsdlBindingKey, out bindingsTableObj)
                && bindingsTableObj != null
                && ((Dictionary<WsdlNS.Binding, EnvelopeVersion>)bindingsTableObj).ContainsKey(endpointContext.WsdlBinding))
            {
                Dictionary<WsdlNS.Binding, EnvelopeVersion> bindingsTable = (Dictionary<WsdlNS.Binding, EnvelopeVersion>)bindingsTableObj;

                evnelopeVersion = bindingsTable[endpointContext.WsdlBinding];
            }

            // Returning null here makes ExportEndpoint leave the transport attribute unset.
            if (evnelopeVersion == EnvelopeVersion.None)
            {
                // jms binding, but non SOAP
                return null;
            }

            // Soap12Binding derives from SoapBinding, so SOAP 1.2 bindings match too. If several
            // match, the last one found is returned; if none match, null is returned.
            foreach (object obj in endpointContext.WsdlBinding.Extensions)
            {
                if (obj is SoapBinding)
                {
                    soapBinding = (SoapBinding)obj;
                }
            }
            return soapBinding;
        }

        // 
        // Helper methods
        // 

        private static XmlDocument
        XmlDoc
        {
            get
            {
                // Built once on first access and then reused for every element created and every
                // node read in this class.
                if (xmlDocument == null)
                {
                    // We need to use a single name-table object for all the XmlElements we
                    // create.
                    NameTable nameTable = new NameTable();

                    nameTable.Add("Policy");
                    nameTable.Add("All");
                    nameTable.Add("ExactlyOne");
                    nameTable.Add("PolicyURIs");
                    nameTable.Add("Id");
                    nameTable.Add("UsingAddressing");
                    nameTable.Add("UsingAddressing");
                    xmlDocument = new XmlDocument(nameTable);
                }
                return xmlDocument;
            }
        }
    } // End of class SoapJmsIbmTransportBindingElement
}
