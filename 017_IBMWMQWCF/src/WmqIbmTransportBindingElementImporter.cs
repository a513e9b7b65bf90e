/*
 * Plugs into WCF metadata import so that WSDL carrying the MQ transport policy assertion produces
 * a binding with WmqIbmTransportBindingElement and an endpoint address read from the port.
 * ImportPolicy runs per binding: when it finds and removes the assertion, it adds a new transport
 * element. ImportEndpoint then checks whether the endpoint's binding uses that transport and, if
 * so, ImportAddress sets the address from a WS-Addressing endpoint reference or the SOAP address.
 * BeforeImport and ImportContract only trace. Null arguments that the import needs are rejected
 * with ArgumentNullException built by WcfMQExceptionHelper.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Web.Services.Description;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Configuration;

namespace IBM.WMQ.WCF
{
  public class WmqIbmTransportBindingElementImporter : IWsdlImportExtension, IPolicyImportExtension
  {
    public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqIbmTransportBindingElementImporter.cs";
    
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqIbmTransportBindingElementImporter));
    
    /// <summary>
    /// Per-instance identifier made of the runtime type name and the hash code. It is set once in
    /// the constructor.
    /// </summary>
    protected string objectId = String.Empty;
    
    public WmqIbmTransportBindingElementImporter()
    {
      if (trace_.EntryEnabled)
        trace_.Entry("WmqIbmTransportBindingElementImporter()");
      
      // The hash is written as eight upper-case hex digits, so a hash of 255 gives "...#000000FF".
      this.objectId = this.GetType()?.ToString() + "#" + this.GetHashCode().ToString("X8");
      
      if (trace_.EntryEnabled)
        trace_.Exit("WmqIbmTransportBindingElementImporter()");
    }

    /// <summary>
    /// Both arguments are checked for null before the assertion lookup, and each failure carries
    /// its own probe id.
    /// </summary>
    void IPolicyImportExtension.ImportPolicy(MetadataImporter importer, PolicyConversionContext context)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)", new object[2]
        {
          (object) importer,
          (object) context
        });
      
      if (importer == null)
      {
        Exception exception = WcfMQExceptionHelper.Create(typeof (ArgumentNullException), "NO_IMPORTER_WCFCH0405", (object[]) null, (object) this, (Exception) null, "WCF010001", "IPolicyImportExtension.ImportPolicy", "%C%");
        if (trace_.EntryEnabled)
          trace_.throwBlock("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)", exception, 1);
        throw exception;
      }
      else if (context == null)
      {
        Exception exception = WcfMQExceptionHelper.Create(typeof (ArgumentNullException), "NO_CONTEXT_WCFCH0401", (object[]) null, (object) this, (Exception) null, "WCF010002", "IPolicyImportExtension.ImportPolicy", "%C%");
        if (trace_.EntryEnabled)
          trace_.throwBlock("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)", exception, 2);
        throw exception;
      }
      else
      {
        WmqIbmTransportBindingElement ibmTransportBindingElement = (WmqIbmTransportBindingElement) null;
        // Remove returns the assertion only if it was present, and removing it marks it as
        // consumed. Assertions left in the collection are reported by WCF as not imported. When
        // the assertion is absent, nothing is added.
        if (context.GetBindingAssertions().Remove("ibmwmq", "http://www.ibm.com/xmlns/prod/wmq/wcf/soapwmqibm") != null)
          ibmTransportBindingElement = new WmqIbmTransportBindingElement();
        if (ibmTransportBindingElement != null)
          context.BindingElements.Add((BindingElement) ibmTransportBindingElement);
        if (trace_.EntryEnabled)
          trace_.Exit("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)");
      }
    }

    /// <summary>
    /// Takes part in the import only to satisfy IWsdlImportExtension; it changes no documents,
    /// schemas or policy.
    /// </summary>
    public void BeforeImport(ServiceDescriptionCollection wsdlDocuments, XmlSchemaSet xmlSchemas, ICollection<XmlElement> policy)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("BeforeImport(WsdlNS.ServiceDescriptionCollection,System.Xml.Schema.XmlSchemaSet,ICollection<XmlElement>)", new object[3]
        {
          (object) wsdlDocuments,
          (object) xmlSchemas,
          (object) policy
        });
      if (trace_.EntryEnabled)
        trace_.Exit("BeforeImport(WsdlNS.ServiceDescriptionCollection,System.Xml.Schema.XmlSchemaSet,ICollection<XmlElement>)");
    }

    /// <summary>
    /// Contracts need no transport-specific handling; the call is only traced.
    /// </summary>
    public void ImportContract(WsdlImporter importer, WsdlContractConversionContext context)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("ImportContract(WsdlImporter,WsdlContractConversionContext)", new object[2]
        {
          (object) importer,
          (object) context
        });
      if (trace_.EntryEnabled)
        trace_.Exit("ImportContract(WsdlImporter,WsdlContractConversionContext)");
    }

    /// <summary>
    /// Acts only on endpoints whose binding includes this transport, so endpoints for other
    /// transports in the same WSDL keep their addresses.
    /// </summary>
    public void ImportEndpoint(WsdlImporter importer, WsdlEndpointConversionContext context)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)", new object[2]
        {
          (object) importer,
          (object) context
        });
      if (context == null)
      {
        Exception exception = WcfMQExceptionHelper.Create(typeof (ArgumentNullException), "NO_CONTEXT_WCFCH0401", (object[]) null, (object) this, (Exception) null, "WCF010003", "ImportEndPoint", "%C%");
        if (trace_.EntryEnabled)
          trace_.throwBlock("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)", exception, 1);
        throw exception;
      }
      else
      {
        // The binding is built during policy import, so its absence means the endpoint cannot be
        // examined at all.
        if (context.Endpoint.Binding == null)
        {
          Exception exception = WcfMQExceptionHelper.Create(typeof (ArgumentNullException), "NO_ENDPOINT_BINDING_WCFCH0406", (object[]) null, (object) this, (Exception) null, "WCF010004", "ImportEndPoint", "%C%");
          if (trace_.EntryEnabled)
            trace_.throwBlock("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)", exception, 2);
          throw exception;
        }
        else
        {
          // CreateBindingElements builds a new collection on each call, and Find returns null when
          // there is no transport element, in which case the "is" test is false and the address is
          // not imported.
          if (context.Endpoint.Binding.CreateBindingElements().Find<TransportBindingElement>() is WmqIbmTransportBindingElement)
            this.ImportAddress(context);
          if (trace_.EntryEnabled)
            trace_.Exit("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)");
        }
      }
    }

    /// <summary>
    /// The WS-Addressing 2004/08 reference wins over the 1.0 reference when both are present,
    /// because it is read second and overwrites the first. The SOAP address is used only when no
    /// endpoint reference exists.
    /// </summary>
    private void ImportAddress(WsdlEndpointConversionContext context)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("ImportAddress(WsdlEndpointConversionContext)", new object[1]
        {
          (object) context
        });
      EndpointAddress address = (EndpointAddress) null;
      // Without a WSDL port there is nothing to read, and the endpoint keeps the address it
      // already had.
      if (context.WsdlPort != null)
      {
        XmlElement wsa10Reference = context.WsdlPort.Extensions.Find("EndpointReference", "http://www.w3.org/2005/08/addressing");
        XmlElement wsa2004Reference = context.WsdlPort.Extensions.Find("EndpointReference", "http://schemas.xmlsoap.org/ws/2004/08/addressing");
        // Used only as the last fallback, and its Location is taken as the URI text.
        SoapAddressBinding soapAddress = (SoapAddressBinding) context.WsdlPort.Extensions.Find(typeof (SoapAddressBinding));
        if (wsa10Reference != null)
          address = EndpointAddress.ReadFrom(AddressingVersion.WSAddressing10, (XmlReader) new XmlNodeReader((XmlNode) wsa10Reference));
        if (wsa2004Reference != null)
          address = EndpointAddress.ReadFrom(AddressingVersion.WSAddressingAugust2004, (XmlReader) new XmlNodeReader((XmlNode) wsa2004Reference));
        else if (address == (EndpointAddress) null && soapAddress != null)
          address = new EndpointAddress(soapAddress.Location);
      }
      // An endpoint whose port has no reference or SOAP address keeps its current address rather
      // than being cleared.
      if (address != (EndpointAddress) null)
        context.Endpoint.Address = address;
      if (trace_.EntryEnabled)
        trace_.Exit("ImportAddress(WsdlEndpointConversionContext)");
    }
  }
}
