/*
 * Lets a WCF configuration file declare this transport as a binding element extension and carry
 * its four settings. When WCF reads the configuration it calls CreateBindingElement, which builds
 * a new SoapJmsIbmTransportBindingElement and passes the configured values into it through
 * ApplyConfiguration. InitializeFrom goes the other way, from an existing binding element back
 * into configuration, and CopyFrom copies between two configuration elements. The attribute names
 * and defaults are declared twice: in the property attributes and in the Properties collection.
 */
using System;
using System.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace IBM.XMS.WCF
{
    public class
    SoapJmsIbmTransportBindingElementConfig : BindingElementExtensionElement
    {
        /// <summary>Trace helper.</summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(SoapJmsIbmTransportBindingElementConfig));

        public
        SoapJmsIbmTransportBindingElementConfig()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>SoapJmsIbmTransportBindingElementConfig()");
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>SoapJmsIbmTransportBindingElementConfig()");
            }
        }


        // 
        // Configuration properties
        // 

        public override Type
        BindingElementType
        {
            get
            {
                // WCF uses this type to match the configuration element to the binding element it
                // produces.
                return typeof(SoapJmsIbmTransportBindingElement);
            }
        }

        protected override BindingElement
        CreateBindingElement()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("CreateBindingElement()");
            }

            SoapJmsIbmTransportBindingElement ret = new SoapJmsIbmTransportBindingElement();

            // Goes through ApplyConfiguration, so the binding element's own setter checks run on
            // the configured values.
            ApplyConfiguration(ret);

            // See the "Component Plug-in Model Covenant" for common issues when writing a binding element class.
            // http://go.microsoft.com/fwlink/?LinkId=86368

            if (trace_.EntryEnabled)
            {
                trace_.Exit("CreateBindingElement()", ret);
            }
            return  ret;
        }

        /// <summary>
        /// Default 65536; negative values fail validation.
        /// </summary>
        [ConfigurationProperty("maxBufferPoolSize", DefaultValue = 65536L)]
        [LongValidator(MinValue = 0L)]
        public long
        MaxBufferPoolSize
        {
            get
            {
                return (long)base["maxBufferPoolSize"];
            }
            set
            {
                base["maxBufferPoolSize"] = value;
            }
        }

        /// <summary>
        /// The attribute is named maxMessageSize while the property is MaxReceivedMessageSize. The
        /// default is 5242880 bytes (5 × 1048576) and the minimum is 1.
        /// </summary>
        [ConfigurationProperty("maxMessageSize", DefaultValue = 5242880)]
        [IntegerValidator(MinValue = 1)]
        public int
        MaxReceivedMessageSize
        {
            get
            {
                return (int)base["maxMessageSize"];
            }
            set
            {
                base["maxMessageSize"] = value;
            }
        }

        /// <summary>
        /// The range 0 to 1 matches the check in the binding element's setter.
        /// </summary>
        [ConfigurationProperty("clientConnectionMode", DefaultValue = 0)]
        [IntegerValidator(MinValue = 0, MaxValue = 1)]
        public int
        ClientConnectionMode
        {
            get
            {
                return (int)base["clientConnectionMode"];
            }
            set
            {
                base["clientConnectionMode"] = value;
            }
        }

        /// <summary>
        /// The default of 16 matches the binding element's constructor; zero is allowed.
        /// </summary>
        [ConfigurationProperty("maxConcurrentCalls", DefaultValue = 16)]
        [IntegerValidator(MinValue = 0)]
        public int
        MaxConcurrentCalls
        {
            get
            {
                return (int)base["maxConcurrentCalls"];
            }
            set
            {
                base["maxConcurrentCalls"] = value;
            }
        }


        // 
        // Methods
        // 

        public override void
        ApplyConfiguration(BindingElement bindingElement)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ApplyConfiguration(BindingElement)", bindingElement);
            }

            base.ApplyConfiguration(bindingElement);
            // The cast expects an element created by CreateBindingElement; any other
            // BindingElement type throws InvalidCastException.
            SoapJmsIbmTransportBindingElement soapBindingElement = (SoapJmsIbmTransportBindingElement)bindingElement;

            // MaxBufferPoolSize and MaxReceivedMessageSize are inherited TransportBindingElement
            // settings; the int configuration value widens to the long property.
            soapBindingElement.MaxBufferPoolSize       = this.MaxBufferPoolSize;
            soapBindingElement.MaxReceivedMessageSize  = this.MaxReceivedMessageSize;
            soapBindingElement.ClientConnectionMode    = this.ClientConnectionMode;
            soapBindingElement.MaxConcurrentCalls      = this.MaxConcurrentCalls;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ApplyConfiguration(BindingElement)");
            }
        }

        public override void
        CopyFrom(ServiceModelExtensionElement from)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("CopyFrom(ServiceModelExtensionElement)", from);
            }

            base.CopyFrom(from);
            // from must be this same configuration type, or the cast throws.
            SoapJmsIbmTransportBindingElementConfig soapConfigElement = (SoapJmsIbmTransportBindingElementConfig)from;

            MaxBufferPoolSize       = soapConfigElement.MaxBufferPoolSize;
            MaxReceivedMessageSize  = soapConfigElement.MaxReceivedMessageSize;
            ClientConnectionMode    = soapConfigElement.ClientConnectionMode;
            MaxConcurrentCalls      = soapConfigElement.MaxConcurrentCalls;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("CopyFrom(ServiceModelExtensionElement)");
            }
        }

        protected override void
        InitializeFrom(BindingElement bindingElement)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("InitializeFrom(BindingElement)", bindingElement);
            }

            base.InitializeFrom(bindingElement);
            SoapJmsIbmTransportBindingElement soapBindingElement = (SoapJmsIbmTransportBindingElement)bindingElement;

            MaxBufferPoolSize       = soapBindingElement.MaxBufferPoolSize;
            // The binding element holds this value as a long but the attribute is an int, hence
            // the cast.
            MaxReceivedMessageSize  = (int)soapBindingElement.MaxReceivedMessageSize;
            ClientConnectionMode    = soapBindingElement.ClientConnectionMode;
            MaxConcurrentCalls      = soapBindingElement.MaxConcurrentCalls;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("InitializeFrom(BindingElement)");
            }
        }

        protected override ConfigurationPropertyCollection
        Properties
        {
            get
            {
                // Adds the four attributes to the base collection so the configuration system
                // accepts them; the defaults are the same as in the property attributes above.
                ConfigurationPropertyCollection   properties = base.Properties;

                properties.Add(new ConfigurationProperty("maxBufferPoolSize",
                                                         typeof(long),
                                                         65536L,
                                                         null,
                                                         new LongValidator(0, long.MaxValue),
                                                         ConfigurationPropertyOptions.None));

                properties.Add(new ConfigurationProperty("maxMessageSize",
                                                         typeof(int),
                                                         5242880,
                                                         null,
                                                         new IntegerValidator(1, int.MaxValue),
                                                         ConfigurationPropertyOptions.None));

                properties.Add(new ConfigurationProperty("clientConnectionMode",
                                                         typeof(int),
                                                         0,
                                                         null,
                                                         null,
                                                         ConfigurationPropertyOptions.None));

                properties.Add(new ConfigurationProperty( "maxConcurrentCalls",
                                                         typeof(int),
                                                         16,
                                                         null,
                                                         null,
                                                         ConfigurationPropertyOptions.None));
                return properties;
            }
        }
    } // End of class SoapJmsIbmTransportBindingElementConfig
}
