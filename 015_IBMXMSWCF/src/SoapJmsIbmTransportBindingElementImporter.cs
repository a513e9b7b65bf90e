/*
 * Reads this transport back out of imported metadata, so a client generated from that metadata
 * gets the JMS binding element and its address. ImportPolicy looks for the ibmxms marker assertion
 * written by SoapJmsIbmTransportBindingElement.ExportPolicy. It removes the marker so it is not
 * reported as unhandled, and adds a new transport element with default settings. ImportEndpoint
 * acts only on bindings whose transport is that element, and takes the endpoint address from the
 * WSDL port, preferring a WS-Addressing endpoint reference over soap:address. BeforeImport and
 * ImportContract only trace.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;

namespace IBM.XMS.WCF
{
    internal class SoapJmsIbmTransportBindingElementImporter : IPolicyImportExtension, IWsdlImportExtension
    {
        private static readonly TraceHelper                    trace_ = new TraceHelper(typeof(SoapJmsIbmTransportBindingElementImporter));

        public SoapJmsIbmTransportBindingElementImporter()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>SoapJmsIbmTransportBindingElementImporter()");
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>SoapJmsIbmTransportBindingElementImporter()");
            }
        }

        void
        IPolicyImportExtension.ImportPolicy(MetadataImporter importer, PolicyConversionContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)",
                              importer, context);
            }

            // Both arguments are checked before the assertions are touched, so a failed call
            // leaves the marker in place.
            if (importer == null)
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                                                      "NO_IMPORTER_WCFCH0405",
                                                      null,
                                                      trace_, this, null, "WCF010001");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)", ex, 1);
                }
                throw ex;
            }

            if (context == null)
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                                                      "NO_CONTEXT_WCFCH0401",
                                                      null,
                                                      trace_, this, null, "WCF010002");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)", ex, 2);
                }
                throw ex;
            }

            // we don't support encodings currently, so this is simple, if it
            // contains the policy assertion we add the binding element, otherwise we don't.
            SoapJmsIbmTransportBindingElement transport = null;

            // Remove returns the removed element or null, so one call both detects and consumes
            // the marker; the name and namespace must match what ExportPolicy adds.
            if (context.GetBindingAssertions().Remove("ibmxms",
                                                       "http://www.ibm.com/xmlns/prod/wmq/xms/wcf/soapjmsibm") != null)
            {
                // Built with constructor defaults (clientConnectionMode 0, maxConcurrentCalls 16).
                // The exported policy carries only the marker, so these settings are not restored
                // from metadata.
                transport = new SoapJmsIbmTransportBindingElement();
            }

            if (transport != null)
            {
                // Without this element the binding assembled from the policy has no JMS transport,
                // and ImportEndpoint then does nothing for it.
                context.BindingElements.Add(transport);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)");
            }
        }

        /// <summary>
        /// No preparation of the WSDL, schemas or policy is needed before import; this method only
        /// traces.
        /// </summary>
        public void
        BeforeImport(ServiceDescriptionCollection wsdlDocuments,
                     XmlSchemaSet                 xmlSchemas,
                     ICollection<XmlElement>      policy)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("BeforeImport(WsdlNS.ServiceDescriptionCollection,System.Xml.Schema.XmlSchemaSet,ICollection<XmlElement>)",
                              wsdlDocuments, xmlSchemas, policy);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BeforeImport(WsdlNS.ServiceDescriptionCollection,System.Xml.Schema.XmlSchemaSet,ICollection<XmlElement>)");
            }
        }

        /// <summary>
        /// Contracts need no transport-specific handling; this method only traces.
        /// </summary>
        public void
        ImportContract(WsdlImporter                   importer,
                       WsdlContractConversionContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ImportContract(WsdlImporter,WsdlContractConversionContext)", importer, context);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ImportContract(WsdlImporter,WsdlContractConversionContext)");
            }
        }

        public void
        ImportEndpoint(WsdlImporter                    importer,
                       WsdlEndpointConversionContext   context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)", importer, context);
            }

            if (context == null)
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                                                      "NO_CONTEXT_WCFCH0401",
                                                      null,
                                                      trace_, this, null, "WCF010003");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)", ex, 1);
                }
                throw ex;
            }

            // Without a binding there is no transport to test, so this case is rejected.
            if (context.Endpoint.Binding == null)
            {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                                                      "NO_ENDPOINT_BINDING_WCFCH0406",
                                                      null,
                                                      trace_, this, null, "WCF010004");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)", ex, 2);
                }
                throw ex;
            }

            // Find returns the first TransportBindingElement in the binding. The address is read
            // from the port only when that element is the JMS transport.
            TransportBindingElement transportBE = context.Endpoint.Binding.CreateBindingElements().Find<TransportBindingElement>();

            if (transportBE is SoapJmsIbmTransportBindingElement)
            {
                ImportAddress(context);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)");
            }
        }

        /// <summary>
        /// Picks the endpoint address from the port's extensions. When none of the three forms is
        /// present, the endpoint keeps the address it already had.
        /// </summary>
        private void
        ImportAddress(WsdlEndpointConversionContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ImportAddress(WsdlEndpointConversionContext)", context);
            }

            EndpointAddress endpointAddress = null;

            if (context.WsdlPort != null)
            {
                // These local names and namespaces match the EndpointReference elements that
                // AddAddressToWsdlPort writes for WSAddressing10 and August2004.
                XmlElement wsa10Element = context.WsdlPort.Extensions.Find("EndpointReference", "http://www.w3.org/2005/08/addressing");
                XmlElement wsa04Element = context.WsdlPort.Extensions.Find("EndpointReference", "http://schemas.xmlsoap.org/ws/2004/08/addressing");
                // The cast gives null when the port has no SoapAddressBinding.
                SoapAddressBinding soapAddressBinding = (SoapAddressBinding)context.WsdlPort.Extensions.Find(typeof(SoapAddressBinding ));

                // Precedence: a 2004/08 reference overrides a WS-Addressing 1.0 reference, and
                // soap:address is used only when no endpoint reference exists. So when both a 1.0
                // reference and soap:address are present, the 1.0 reference wins.
                if (wsa10Element != null)
                {
                    // The reader is created over the found element only, so ReadFrom parses just
                    // that endpoint reference.
                    endpointAddress = EndpointAddress.ReadFrom(AddressingVersion.WSAddressing10, new XmlNodeReader(wsa10Element));
                }
                if (wsa04Element != null)
                {
                    endpointAddress = EndpointAddress.ReadFrom(AddressingVersion.WSAddressingAugust2004, new XmlNodeReader(wsa04Element));
                }
                else if (endpointAddress == null && soapAddressBinding != null)
                {
                    // Built from the location URI alone, so it has no reference parameters or
                    // identity.
                    endpointAddress = new EndpointAddress(soapAddressBinding.Location);
                }
            }

            if (endpointAddress != null)
            {
                // The endpoint's address is replaced only when one of the forms was found.
                context.Endpoint.Address = endpointAddress;
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ImportAddress(WsdlEndpointConversionContext)");
            }
        }
    } // End of class SoapJmsIbmTransportBindingElementImporter
}
