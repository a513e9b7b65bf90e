using System;
using System.IO;
using System.Xml;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using System.ServiceModel.Description;
using System.Net.Security;
using System.Web.Services.Description;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ComponentModel;
using System.Configuration;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// It represents the binding element for the WMQ WCF Transport.
    /// This class is used to create all channel factories and channel listeners for the WMQ WCF Transport.
    /// A canonical binding will not have this class because it is for custom binding use.
    /// </summary>
    public class WmqIbmTransportBindingElement : TransportBindingElement, IPolicyExportExtension, IWsdlExportExtension
    {
        public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqIbmTransportBindingElement.cs";
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqIbmTransportBindingElement));
        protected static string objectId = String.Empty;

        #region Constructors

        public WmqIbmTransportBindingElement() :
            base()
        {
            if (trace_.EntryEnabled) { trace_.Entry("<init>WmqIbmTransportBindingElement()"); }

            // An empty mode passes the check in the ClientConnectionMode setter and stands for
            // "not specified".
            clientConnectionMode_ = "";
            // This default of 16 matches the DefaultValue of the maxConcurrentCalls config
            // attribute, so code-built and config-built elements start the same.
            maxConcurrentCalls_ = 16;

            bindingType_ = true;
            if (trace_.EntryEnabled) { trace_.Exit("<init>WmqIbmTransportBindingElement()"); }

        } // WmqIbmTransportBindingElement constructor

        protected WmqIbmTransportBindingElement(WmqIbmTransportBindingElement other) :
            base(other)
        {
            if (trace_.EntryEnabled) { trace_.Entry("<init>WmqIbmTransportBindingElement(WmqIbmTransportBindingElement)", other); }

            // objectId is static, so this string is shared by every instance and holds the text of
            // the latest copy.
            objectId = this.GetType().ToString() + "#" + this.GetHashCode().ToString("X8");
            // Both transport-specific settings are copied field by field, so the setters and their
            // checks are not run again on the copy.
            this.clientConnectionMode_ = other.clientConnectionMode_;
            this.maxConcurrentCalls_   = other.maxConcurrentCalls_;
            this.bindingType_          = true;

            if (trace_.EntryEnabled) { trace_.Exit("<init>WmqIbmTransportBindingElement(WmqIbmTransportBindingElement)"); }

        } // WmqIbmTransportBindingElement.constructor

        #endregion

        #region Properties
        private string clientConnectionMode_;
        /// <summary>
        /// This is the clientConnectionMode option that the user can specify in app.config and it defines connection mode with queue manager.
        /// Default is "MQSeries Client" when not specified.
        /// </summary>
        public string ClientConnectionMode
        {
            get { return this.clientConnectionMode_; }
            set
            {
                // Matching ignores case, so "ManagedClient" and "managedclient" both map to
                // "MQSeries Managed Client". The config words are turned into the longer internal
                // mode names here.
                if (value.ToLower().Equals("managedclient"))
                    {
                        clientConnectionMode_ = "MQSeries Managed Client";
                    }
                    else if (value.ToLower().Equals("xaclient"))
                    {
                        clientConnectionMode_ = "MQSeries XA Client";
                    }
                else if (value.ToLower().Equals("server"))
                    {
                        clientConnectionMode_ = "MQSeries Bindings";
                    }
                else if (value.ToLower().Equals("unmanagedclient"))
                    {
                        clientConnectionMode_ = "MQSeries Client";
                    }
                else
                    {
                        clientConnectionMode_ = value;
                    }

                // After the mapping the field must hold either "" or one of the four internal
                // names; any other content makes this throw ArgumentException.
                if (clientConnectionMode_ != "" && clientConnectionMode_ != "MQSeries Client" && clientConnectionMode_ != "MQSeries Bindings" && clientConnectionMode_ != "MQSeries Managed Client" && clientConnectionMode_ != "MQSeries XA Client")
                   {
                       throw WcfMQExceptionHelper.Create(typeof(ArgumentException), "INVALID_PROP_WCFCH0501", new Object[] { "clientConnectionMode", value }, this);
                   }
            }
        }

        private int maxConcurrentCalls_;
        /// <summary>
        /// This is the minimum number of threads that should be running to listen to MQ Queues.
        /// </summary>
        public int MaxConcurrentCalls
        {
            get { return this.maxConcurrentCalls_; }
            set
            {
                // Zero is accepted and only negatives are refused, which matches the
                // IntegerValidator(MinValue = 0) on the config attribute.
                if (value < 0)
                    throw WcfMQExceptionHelper.Create(
                        typeof(ArgumentException), "INVALID_PROP_WCFCH0501",
                        new Object[] { "maxConcurrentCalls", value }, this);
                maxConcurrentCalls_ = value;
            }
        }

        internal bool bindingType_;

        #endregion

        #region Overrides
        /// <summary>
        /// This is the Scheme property for the WMQ WCF Transport
        /// </summary>
        public override string Scheme
            {
                get { return "wmq"; }
            }

            /// <summary>
            /// Get the a property of a specific type from this class.
            /// </summary>
            /// <exception cref="ArgumentNullException"> if argument context is null </exception>
            public override T GetProperty<T>(BindingContext context)
            {
                if (trace_.EntryEnabled) { trace_.Entry("GetProperty<T>(BindingContext)", context); }

                T value;
                // A null context is reported as ArgumentNullException before any lookup; a
                // non-null context passes the request down to the inner elements.
                if (context == null)
                {
                    Exception e = WcfMQExceptionHelper.Create(
                        typeof(ArgumentNullException), "NO_CONTEXT_WCFCH0401",
                        null, this, null, "WCF009001");
                    if (trace_.EntryEnabled) { trace_.throwBlock("GetProperty<T>(BindingContext)", e); }
                    throw e;
                }
                // This element adds no properties of its own, so every query is answered by the
                // elements below it in the stack.
                value = context.GetInnerProperty<T>();

                if (trace_.EntryEnabled) { trace_.Exit("GetProperty<T>(BindingContext)", value); }

                return value;

            } // GetProperty()

            /// <summary>
            /// Creates a channel factory for this Binding Element for the WMQ Channel Factory of type WmqChannelFactory.
            /// This method is called by Binding.CreateBindingElements through Binding.BuildChannelFactory.
            /// </summary>
            /// <exception cref="ArgumentNullException"> if argument context is null </exception>
            /// <exception cref="ArgumentException"> 
            /// if context doesn't contain the binding elements needed by the WMQ Channel Factory.
            /// </exception>
            public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
            {
                if (trace_.EntryEnabled) { trace_.Entry("BuildChannelFactory<TChannel>(BindingContext)", context); }

                IChannelFactory<TChannel> channelFactory;
                if (context == null)
                {
                    Exception e = WcfMQExceptionHelper.Create(
                        typeof(ArgumentNullException), "NO_CONTEXT_WCFCH0401",
                        new Object[] { context }, this, null, "WCF009002", "BuildChannelFactory", "%C%");
                    if (trace_.EntryEnabled) { trace_.throwBlock("BuildChannelFactory<TChannel>(BindingContext)", e, 1); }
                    throw e;
                }
                // Only the two sending shapes named in CanBuildChannelFactory pass this check; any
                // other TChannel is refused here before a factory is made.
                if (!CanBuildChannelFactory<TChannel>(context))
                {
                    Exception e = WcfMQExceptionHelper.Create(
                        typeof(ArgumentException), "INVALID_CHANNEL_TYPE_WCFCH0402",
                        new Object[] { typeof(TChannel).Name }, this);
                    if (trace_.EntryEnabled) { trace_.throwBlock("BuildChannelFactory<TChannel>(BindingContext)", e, 2); }
                    throw e;
                }

                // The factory gets this element itself, so it sees the ClientConnectionMode and
                // MaxConcurrentCalls values set at this point.
                channelFactory = new WmqChannelFactory<TChannel>(this, context);

                if (trace_.EntryEnabled) { trace_.Exit("BuildChannelFactory<TChannel>(BindingContext)", channelFactory); }

                return channelFactory;

            } // BuildChannelFactory<TChannel>()

            /// <summary>
            /// Creates a channel listener for this Binding Element for the WMQ Channel Listener of type WmqChannelListener.
            /// This method is called by Binding.CreateBindingElements through Binding.BuildChannelListener.
            /// </summary>
            /// <exception cref="ArgumentNullException"> if argument context is null </exception>
            /// <exception cref="ArgumentException"> 
            /// if context doesn't contain the binding elements needed by the WMQ Channel Listener.
            /// </exception>
            public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
            {
                if (trace_.EntryEnabled) { trace_.Entry("BuildChannelListener<TChannel>(BindingContext)", context); }

                IChannelListener<TChannel> channelListener;
                if (context == null)
                {
                    Exception e = WcfMQExceptionHelper.Create(
                        typeof(ArgumentNullException), "NO_CONTEXT_WCFCH0401",
                        null, this, null, "WCF009003", "BuildChannelListener<TChannel>", "%C%");
                    if (trace_.EntryEnabled) { trace_.throwBlock("BuildChannelListener<TChannel>(BindingContext)", e, 1); }
                    throw e;
                }
                // Only IInputChannel and IReplyChannel get past this check, which mirrors the
                // factory side for receiving.
                if (!CanBuildChannelListener<TChannel>(context))
                {
                    Exception e = WcfMQExceptionHelper.Create(
                        typeof(ArgumentException), "INVALID_CHANNEL_TYPE_WCFCH0402",
                        new Object[] { typeof(TChannel).Name }, this);
                    if (trace_.EntryEnabled) { trace_.throwBlock("BuildChannelListener<TChannel>(BindingContext)", e, 2); }
                    throw e;
                }

                // The listener gets this element, so the values of ClientConnectionMode and
                // MaxConcurrentCalls must already be set when the binding is built.
                channelListener = new WmqChannelListener<TChannel>(this, context);

                if (trace_.EntryEnabled) { trace_.Exit("BuildChannelListener<TChannel>(BindingContext)", channelListener); }

                return channelListener;

            } // BuildChannelListener<TChannel>()

            /// <summary>
            /// Determine if this binding can build the channel factory specified in the context.
            /// For the WMQ WCF Transport, it allows IOutputChannel and IRequestChannel.
            /// </summary>
            public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
            {
                if (trace_.EntryEnabled) { trace_.Entry("CanBuildChannelFactory<TChannel>(BindingContext)", context); }

                bool canBuild = typeof(TChannel) == typeof(IOutputChannel) ||
                    typeof(TChannel) == typeof(IRequestChannel);

                if (trace_.EntryEnabled) { trace_.Exit("CanBuildChannelFactory<TChannel>(BindingContext)", canBuild); }

                return canBuild;

            } // CanBuildChannelFactory<TChannel>()

            /// <summary>
            /// Determine if this binding can build the channel listener specified in the context.
            /// For the WMQ WCF Transport, it allows IInputChannel and IReplyChannel.
            /// </summary>
            public override bool CanBuildChannelListener<TChannel>(BindingContext context)
            {
                if (trace_.EntryEnabled) { trace_.Entry("CanBuildChannelListener<TChannel>(BindingContext)", context); }

                bool canBuild = typeof(TChannel) == typeof(IInputChannel) ||
                    typeof(TChannel) == typeof(IReplyChannel);

                if (trace_.EntryEnabled) { trace_.Exit("CanBuildChannelListener<TChannel>(BindingContext)", canBuild); }

                return canBuild;

            } // CanBuildChannelListener<TChannel>()

            /// <summary>
            /// Returns a deep copy of this binding element.
            /// </summary>
            public override BindingElement Clone()
            {
                if (trace_.EntryEnabled) { trace_.Entry("Clone()"); }

                // Cloning goes through the copy constructor, so any new transport setting must
                // also be copied there or clones will lose it.
                BindingElement be = new WmqIbmTransportBindingElement(this);

                if (trace_.EntryEnabled) { trace_.Exit("Clone()", be); }

                return be;

            } // Clone()

            #endregion

            #region IPolicyExportExtension Members

            void IPolicyExportExtension.ExportPolicy(MetadataExporter exporter, PolicyConversionContext context)
            {
                if (trace_.EntryEnabled) { trace_.Entry("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", exporter, context); }

                if (exporter == null)
                {
                    Exception e = WcfMQExceptionHelper.Create(
                        typeof(ArgumentNullException), "NO_EXPORTER_WCFCH0403",
                        null, this, null, "WCF009004");
                    if (trace_.EntryEnabled) { trace_.throwBlock("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", e, 1); }
                    throw e;
                }
                if (context == null)
                {
                    Exception e = WcfMQExceptionHelper.Create(
                        typeof(ArgumentNullException), "NO_CONTEXT_WCFCH0401",
                        null, this, null, "WCF009005", "IPolicyExportExtension.ExportPolicy", "%C%");
                    if (trace_.EntryEnabled) { trace_.throwBlock("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", e, 2); }
                    throw e;
                }

                // This is an optional binding element, so it can be null.
                // (We don't have to have a binding assertion in the policy).
                // The only reason we have this implementation of export policy
                // is to support the convention of the WSA00/ WSA10 policy assertions following
                // the encoding.
                PolicyAssertionCollection assertions = context.GetBindingAssertions();

                // Dummy assertion to generate non-empty PortType policies.
                // We need to generate non-empty PortType polices to push out the nested WSDL operations.
                XmlDocument document = new XmlDocument();
                // The namespace is the same one used as SoapBinding.Transport in ExportEndpoint,
                // so policy and WSDL name one transport.
                assertions.Add(document.CreateElement("ibmwmq", "ibmwmq", "http://www.mqvendor.example/xmlns/prod/wmq/wcf/soapwmqibm"));

                // Export the underlying message encoding element.
                bool ownedByTransportBindingElement = false;
                // When the stack has its own encoding element, that element exports its own
                // policy, so it is not exported here a second time.
                MessageEncodingBindingElement messageEncodingBindingElement =
                    context.BindingElements.Find<MessageEncodingBindingElement>();
                if (messageEncodingBindingElement == null)
                {
                    ownedByTransportBindingElement = true;
                    // With no encoding element in the stack, a default one stands in, and this
                    // method must export its policy because nothing else will.
                    messageEncodingBindingElement = new WmqMsgEncodingBindingElement();
                }
                // If we own the encoding element.. we are responsible for exporting it's polices.. 
                if (ownedByTransportBindingElement && messageEncodingBindingElement is IPolicyExportExtension)
                {
                    ((IPolicyExportExtension)messageEncodingBindingElement).ExportPolicy(exporter, context);
                }

                // Export the addressing assertion.
                AddWSAddressingAssertion(context, messageEncodingBindingElement.MessageVersion.Addressing);

                if (trace_.EntryEnabled) { trace_.Exit("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)"); }

            } // IPolicyExportExtension.ExportPolicy()

            private static void AddWSAddressingAssertion(PolicyConversionContext context, AddressingVersion addressing)
            {
                XmlElement wsAddressingAssertion = null;
                // WS-Addressing 1.0 and the August 2004 draft each get their own UsingAddressing
                // element in their own namespace.
                if (addressing == AddressingVersion.WSAddressing10)
                {
                    wsAddressingAssertion = XmlDoc.CreateElement("wsaw", "UsingAddressing", "http://www.w3.org/2006/05/addressing/wsdl");
                }
                else if (addressing == AddressingVersion.WSAddressingAugust2004)
                {
                    wsAddressingAssertion = XmlDoc.CreateElement("wsap", "UsingAddressing", "http://schemas.xmlsoap.org/ws/2004/08/addressing/policy");
                }
                else if (addressing == AddressingVersion.None)
                {
                    // With no addressing, no assertion is added and nothing is thrown.
                    wsAddressingAssertion = null;
                }
                else
                {
                    // Any other addressing version cannot be described, so export stops with
                    // InvalidOperationException.
                    Exception e = WcfMQExceptionHelper.Create(
                        typeof(InvalidOperationException), "INVALID_ADDRESSING_WCFCH0404",
                        new Object[] { addressing });
                    if (trace_.EntryEnabled) { trace_.throwBlock("AddWSAddressingAssertion(PolicyConversionContext,AddressingVersion)", e); }
                    throw e;
                }

                if (wsAddressingAssertion != null)
                {
                    context.GetBindingAssertions().Add(wsAddressingAssertion);
                }

            } // AddWSAddressingAssertion()

            #endregion

            #region IWsdlExportExtension Members

            public void ExportContract(WsdlExporter exporter, WsdlContractConversionContext context)
            {
                if (trace_.EntryEnabled) { trace_.Entry("ExportContract(WsdlExporter,WsdlContractConversionContext)", exporter, context); }

    #pragma warning disable 1591

                // DOESN'T DO ANYTHING

    #pragma warning restore 1591

                if (trace_.EntryEnabled) { trace_.Exit("ExportContract(WsdlExporter,WsdlContractConversionContext)"); }

            } // ExportContract()

            public void ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context)
            {
                if (trace_.EntryEnabled) { trace_.Entry("ExportEndpoint(WsdlExporter,WsdlEndpointConversionContext)", exporter, context); }

                // This is an optional binding element, so it can be null.
                MessageEncodingBindingElement messageEncodingBindingElement =
                    context.Endpoint.Binding.CreateBindingElements().Find<MessageEncodingBindingElement>();
                if (messageEncodingBindingElement == null)
                {
                    messageEncodingBindingElement = new WmqMsgEncodingBindingElement();
                }

                SoapBinding soapBinding = GetSoapBinding(context, exporter);
                if (soapBinding != null)
                {
                    // Setting the transport URI tells WSDL readers that this SOAP binding runs
                    // over the queue transport rather than HTTP.
                    soapBinding.Transport = "http://www.mqvendor.example/xmlns/prod/wmq/wcf/soapwmqibm";
                }

                // Some exports have no port; then no address is written.
                if (context.WsdlPort != null)
                {
                    AddAddressToWsdlPort(context.WsdlPort, context.Endpoint.Address, messageEncodingBindingElement.MessageVersion.Addressing);
                }

                if (trace_.EntryEnabled) { trace_.Exit("ExportEndpoint(WsdlExporter,WsdlEndpointConversionContext)"); }

            } // ExportEndpoint

            private static void AddAddressToWsdlPort(
                Port wsdlPort,
                EndpointAddress endpointAddress,
                AddressingVersion addressing)
            {
                // Without addressing there is no endpoint reference to write, so the port gets no
                // address extension.
                if (addressing == AddressingVersion.None)
                {
                    return;
                }

                MemoryStream stream = new MemoryStream();
                XmlWriter xmlWriter = XmlWriter.Create(stream);
                // The wrapper element "temp" exists only to carry the namespace declaration, so
                // the endpoint reference written inside it uses a fixed prefix.
                xmlWriter.WriteStartElement("temp");
                if (addressing == AddressingVersion.WSAddressing10)
                {
                    xmlWriter.WriteAttributeString("xmlns", "wsa10", null, "http://www.w3.org/2005/08/addressing");
                }
                else if (addressing == AddressingVersion.WSAddressingAugust2004)
                {
                    xmlWriter.WriteAttributeString("xmlns", "wsa", null, "http://schemas.xmlsoap.org/ws/2004/08/addressing");
                }
                else
                {
                    Exception e = WcfMQExceptionHelper.Create(
                        typeof(InvalidOperationException), "INVALID_ADDRESSING_WCFCH0404",
                        new Object[] { addressing });
                    if (trace_.EntryEnabled) { trace_.throwBlock("AddAddressToWsdlPort(WsdlNS.Port,EndpointAddress,AddressingVersion)", e); }

                    throw e;
                }

                // The endpoint address is written in the form of the chosen addressing version,
                // inside the wrapper.
                endpointAddress.WriteTo(addressing, xmlWriter);
                xmlWriter.WriteEndElement();
                // Flushing before rewinding makes sure every written byte is in the stream before
                // it is read back.
                xmlWriter.Flush();

                // The stream is read back from the start so the XML can be parsed into a node
                // owned by the shared document.
                stream.Seek(0, SeekOrigin.Begin);
                XmlReader reader = XmlReader.Create(stream);
                reader.MoveToContent();
                // Only the first child is kept, which is the endpoint reference without the
                // wrapper; it keeps the declarations it needs from the wrapper.
                XmlElement element = (XmlElement)XmlDoc.ReadNode(reader).ChildNodes[0];

                wsdlPort.Extensions.Add(element);

            } // AddAddressToWsdlPort()

            private static SoapBinding GetSoapBinding(WsdlEndpointConversionContext endpointContext, WsdlExporter exporter)
            {
                EnvelopeVersion envelopeVersion = null;
                SoapBinding soapBinding = null;
                object temp = null;
                object obj = new object();
                
                if (exporter.State.TryGetValue(obj, out temp) &&
                    temp != null)
                {
                    // The state value is expected to map each WSDL binding to its SOAP envelope
                    // version; the entry for this binding decides what follows.
                    if (((Dictionary<System.Web.Services.Description.Binding, EnvelopeVersion>)temp).ContainsKey(endpointContext.WsdlBinding))
                    {
                        envelopeVersion = ((Dictionary<System.Web.Services.Description.Binding, EnvelopeVersion>)temp)[endpointContext.WsdlBinding];
                    }
                }
                // A binding without a SOAP envelope has no SoapBinding to change, so null is
                // returned and ExportEndpoint leaves the transport URI alone.
                if (envelopeVersion == EnvelopeVersion.None)
                {
                    // GetSoapBinding must only be called when MultipleBindingsMode.Propagate and bindingElement is SOAP/binding.
                    return null;
                }

                // If the WSDL binding holds more than one SoapBinding extension, the last one
                // found is returned.
                foreach (object ext in endpointContext.WsdlBinding.Extensions)
                {
                    if (ext is SoapBinding)
                    {
                        soapBinding = (SoapBinding)ext;
                    }
                }

                return soapBinding;

            } // GetSoapBinding

            #endregion

            /// <summary>
            /// One document is created on first use and shared by every export, so elements made by
            /// it all come from the same name table.
            /// </summary>
            private static XmlDocument XmlDoc
            {
                get
                {
                    if (xmlDocument == null)
                    {
                        // * Create a NameTable used for optimization by the XmlDocument
                        // * This NameTable has Policy defined, need to add ExactlyOne and All
                        NameTable nt = new System.Xml.NameTable();
                        // The policy names are added to the name table in advance so element names
                        // made later reuse these same string instances.
                        nt.Add("Policy");
                        nt.Add("All");
                        nt.Add("ExactlyOne");
                        nt.Add("PolicyURIs");
                        nt.Add("Id");
                        // "UsingAddressing" is added twice, once for each addressing version; the
                        // second Add returns the string already stored.
                        nt.Add("UsingAddressing");  // Constants.WSA10
                        nt.Add("UsingAddressing");  // Constants.WSAAugust2004

                        xmlDocument = new XmlDocument(nt);
                    }
                    return xmlDocument;
                }
            }

            private static XmlDocument xmlDocument;
            }

            /// <summary>
            /// A configuration element that enables configuration of the 
            /// WmqIbmTransportBindingElement.
            /// 
            /// This class represents the &lt;wmqIbmTransport&gt; element in the 
            /// configuration file.
            /// 
            /// It allows the user to specify the configuration attributes maxBufferPoolSize
            /// and maxReceivedMessageSize as well as WMQ WCF Transport specific attributes.
            /// </summary>
            public class WmqIbmTransportBindingElementConfig : BindingElementExtensionElement
            {
                public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqIbmTransportBindingElementConfig.cs";
                private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqIbmTransportBindingElementConfig));

                protected string objectId = String.Empty;

                #region Constructors

                public WmqIbmTransportBindingElementConfig()
                : base()
                {
                    if (trace_.EntryEnabled) { trace_.Entry("<init>WmqIbmTransportBindingElementConfig()"); }
                    // Mono's ConfigurationElement.GetHashCode throws while the element is being built: the identity hash instead.
                    objectId = this.GetType().ToString() + "#" + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this).ToString("X8");
                    if (trace_.EntryEnabled) { trace_.Exit("<init>WmqIbmTransportBindingElementConfig()"); }
                }

                #endregion

                #region Configuration Element Properties

                /// <summary>
                /// The configuration system uses this type to know which binding element a
                /// &lt;wmqIbmTransport&gt; element produces.
                /// </summary>
                public override Type BindingElementType
                {
                    get { return typeof(WmqIbmTransportBindingElement); }
                }

                /// <summary>
                /// This method is called when the user app.config has a custom binding made with the "wmqIbmTransport" element.
                /// </summary>
                /// <returns>Returns a new WmqIbmTransportBindingElement binding element.</returns>
                protected override BindingElement CreateBindingElement()
                {
                    if (trace_.EntryEnabled) { trace_.Entry("CreateBindingElement()"); }

                    WmqIbmTransportBindingElement element = new WmqIbmTransportBindingElement();
                    // Values come from the config attributes, so any attribute left out gets its
                    // DefaultValue rather than the constructor default.
                    ApplyConfiguration(element);

                    if (trace_.EntryEnabled) { trace_.Exit("CreateBindingElement()", element); }

                    return element;
                }

                /// <summary>
                /// 65536 is 64 × 1024, that is 64 KiB; the validator allows zero but no negative
                /// size.
                /// </summary>
                [ConfigurationProperty("maxBufferPoolSize", DefaultValue=65536L)]
                [LongValidator(MinValue=0L)]
                public long MaxBufferPoolSize
                {
                    get { return (long)base["maxBufferPoolSize"]; }
                    set { base["maxBufferPoolSize"] = value; }
                }
            
                /// <summary>
                /// The attribute is named maxMessageSize but feeds MaxReceivedMessageSize; 5242880
                /// is 5 × 1024 × 1024, that is 5 MiB, and it must be at least 1.
                /// </summary>
                [ConfigurationProperty("maxMessageSize", DefaultValue=5242880)]
                [IntegerValidator(MinValue=1)]
                public int MaxReceivedMessageSize
                {
                    get { return (int)base["maxMessageSize"]; }
                    set { base["maxMessageSize"] = value; }
                }

                /// <summary>
                /// This is the configuration attribute that represents the WmqTransportBindingElement property ClientConnectionMode.
                /// The design time element in this case "clientConnectionMode" is mapped to the WmqIbmTransportBindingElement element "clientConnectionMode".
                /// </summary>
                [ConfigurationProperty("clientConnectionMode", DefaultValue = "")]
                public string ClientConnectionMode
                {
                    get { return (string)base["clientConnectionMode"]; }
                    set { base["clientConnectionMode"] = value; }
                }

                /// <summary>
                /// This is the configuration attribute that represents the WmqTransportBindingElement property MaxConcurrentCalls.
                /// The design time element in this case "maxConcurrentCalls" is mapped to the WmqIbmTransportBindingElement element "maxConcurrentCalls".
                /// </summary>
                [ConfigurationProperty("maxConcurrentCalls", DefaultValue = 16)]
                [IntegerValidator(MinValue = 0)]
                public int MaxConcurrentCalls
                {
                    get { return (int)base["maxConcurrentCalls"]; }
                    set { base["maxConcurrentCalls"] = value; }
                }

                #endregion

                #region Configuration Element functions

                /// <summary>
                /// This method is called when the application is using a custom binding that was made in the app.config file with the "wmqIbmTransport" element.
                /// The method applies to WCF Client and WCF Service applications.
                /// It basically sets the values specified by the user in app.config to the recently created WmqIbmTransportBindingElement element.
                /// </summary>
                /// <param name="bindingElement">WmqIbmTransportBindingElement element that is the real object to be used by WCF Client or WCF Service.</param>
                public override void ApplyConfiguration(BindingElement bindingElement)
                {
                    if (trace_.EntryEnabled) { trace_.Entry("ApplyConfiguration(BindingElement)", bindingElement); }
                    
                    // The base call copies the shared transport settings first; the four values
                    // below are then set over them.
                    base.ApplyConfiguration(bindingElement);
                    // The cast assumes this config element only ever builds
                    // WmqIbmTransportBindingElement, as BindingElementType states.
                    WmqIbmTransportBindingElement element = (WmqIbmTransportBindingElement)bindingElement;
                    element.MaxBufferPoolSize = this.MaxBufferPoolSize;
                    element.MaxReceivedMessageSize = this.MaxReceivedMessageSize;
                    // Assigning through the setter maps the config word to the internal mode name
                    // and rejects values it cannot map.
                    element.ClientConnectionMode = this.ClientConnectionMode;
                    element.MaxConcurrentCalls = this.MaxConcurrentCalls;

                    if (trace_.EntryEnabled) { trace_.Exit("ApplyConfiguration(BindingElement)"); }

                } // ApplyConfiguration()

                /// <summary>
                /// This function is called by the .NET framework when qualifying configuration values for the binding element.
                /// The function sets the values specified in the "from" argument to the caller binding element.
                /// </summary>
                public override void CopyFrom(ServiceModelExtensionElement from)
                {
                    if (trace_.EntryEnabled) { trace_.Entry("CopyFrom(ServiceModelExtensionElement)", from); }

                    base.CopyFrom(from);
                    // The cast assumes the source is the same config type.
                    WmqIbmTransportBindingElementConfig config = (WmqIbmTransportBindingElementConfig)from;
                    this.MaxBufferPoolSize = config.MaxBufferPoolSize;
                    this.MaxReceivedMessageSize = config.MaxReceivedMessageSize;
                    this.ClientConnectionMode = config.ClientConnectionMode;
                    this.MaxConcurrentCalls = config.MaxConcurrentCalls;

                    if (trace_.EntryEnabled) { trace_.Exit("CopyFrom(ServiceModelExtensionElement)"); }

                }

                /// <summary>
                /// This method is called to transform a bindingElement from a binding that was not built from configuration into 
                /// one WmqIbmTransportBindingElementConfig which is what is used for manipulation in the Service Model Configurations (not used in MQ WCF Transport case, therefore rarely used)
                /// For example, this function is called to transform a hardcoded binding ( use C# binding instead of app.config ) to a WmqIbmTransportBindingElementConfig binding element object.
                /// </summary>
                /// <param name="bindingElement">This is the binding element that will be transformed.</param>
                protected override void InitializeFrom(BindingElement bindingElement)
                {
                    if (trace_.EntryEnabled) { trace_.Entry("InitializeFrom(BindingElement)", bindingElement); }

                    base.InitializeFrom(bindingElement);
                    WmqIbmTransportBindingElement element = (WmqIbmTransportBindingElement)bindingElement;
                    this.MaxBufferPoolSize = element.MaxBufferPoolSize;
                    // MaxReceivedMessageSize is a long on the binding element but an int attribute
                    // here, so the value is narrowed by the cast.
                    this.MaxReceivedMessageSize = (int)element.MaxReceivedMessageSize;
                    this.ClientConnectionMode = element.ClientConnectionMode;
                    this.MaxConcurrentCalls = element.MaxConcurrentCalls;

                    if (trace_.EntryEnabled) { trace_.Exit("InitializeFrom(BindingElement)"); }

                }

                /// <summary>
                /// This function is used by the .NET framework when qualifying the configuration of the binding element.
                /// It is used to know which attributes the class <c>WmqIbmTransportBindingElementConfig</c> is supposed to handle. 
                /// All the attributes are sent in a ConfigurationPropertyCollection object.
                /// </summary>
                protected override ConfigurationPropertyCollection Properties
                {
                    get
                    {
                        // The four transport attributes are added to the base collection so the
                        // configuration system accepts them on the element.
                        ConfigurationPropertyCollection properties = base.Properties;
                        properties.Add(new ConfigurationProperty("maxBufferPoolSize", typeof(long), 65536L,
                            null, new LongValidator(0, Int64.MaxValue), ConfigurationPropertyOptions.None));
                        // The defaults and validators here repeat those in the property attributes
                        // above, so a change to one must be made in both places.
                        properties.Add(new ConfigurationProperty("maxMessageSize", typeof(int), 5242880,
                            null, new IntegerValidator(1, Int32.MaxValue), ConfigurationPropertyOptions.None));
                        properties.Add(new ConfigurationProperty("clientConnectionMode", typeof(string), "",
                            null, null, ConfigurationPropertyOptions.None));
                        // This entry has no validator, unlike the MaxConcurrentCalls property
                        // attribute, so the limit of zero or more is checked there and by the
                        // binding element setter.
                        properties.Add(new ConfigurationProperty("maxConcurrentCalls", typeof(int), 16,
                            null, null, ConfigurationPropertyOptions.None));
                        return properties;
                    }
                }

                #endregion

            } // WmqIbmTransportBindingElementConfig class

        } // WMQ.WCF namespace
