/*
 * Holds read-only connection metadata as properties: the XMS version defined in this class, plus
 * the provider name and versions copied from the provider factory's metadata. The constructor
 * writes every value once and then sets isInitialized_. After that, ValidateProperty rejects every
 * change, and the getters simply read the stored values back.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;


namespace IBM.XMS.Client.Impl
{
    internal class XmsConnectionMetaDataImpl : XmsPropertyContextImpl, IConnectionMetaData
    {

        private static readonly TraceComponent tc = Tr.Register(typeof(XmsConnectionMetaDataImpl),
                   "XmsClientImpl",
                   "amqmxmsstd.NLS.CWSMQMessages");

        private const int MY_XMS_MAJOR_VERSION = 1;
        private const int MY_XMS_MINOR_VERSION = 1;
        /// <summary>
        /// Built from the two constants when the type is initialized, giving "1.1".
        /// </summary>
        private static readonly string MY_XMS_VERSION =
            MY_XMS_MAJOR_VERSION.ToString() + "." + MY_XMS_MINOR_VERSION.ToString();


        private ProviderMetaData providerMetaData_;
        private bool isInitialized_;
        protected internal XmsConnectionMetaDataImpl(ProviderFactoryFactory providerFactory)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsConnectionMetaData_ctor()");
            try
            {
                // A new instance always starts with isInitialized_ false, so this block runs on
                // every construction.
                if (!isInitialized_)
                {
                    // The provider metadata is kept so that JMSXPropertyNames can delegate to it
                    // later.
                    providerMetaData_ = providerFactory.MetaData;

                    SetStringProperty("XMSC_JMS_VERSION", MY_XMS_VERSION);
                    SetIntProperty("XMSC_JMS_MAJOR_VERSION", MY_XMS_MAJOR_VERSION);
                    SetIntProperty("XMSC_JMS_MINOR_VERSION", MY_XMS_MINOR_VERSION);

                    SetStringProperty("XMSC_PROVIDER_NAME", providerMetaData_.ProviderName);
                    SetStringProperty("XMSC_VERSION", providerMetaData_.ProviderVersion);
                    SetIntProperty("XMSC_MAJOR_VERSION", providerMetaData_.ProviderMajorVersion);
                    SetIntProperty("XMSC_MINOR_VERSION", providerMetaData_.ProviderMinorVersion);

                    // ValidateProperty accepts changes only until this flag is set, so it is set
                    // after every write above.
                    isInitialized_ = true;
                } //if (! isInitialized_)
            } finally {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsConnectionMetaData_ctor()");
            }
        }


        public override bool ValidateProperty(string name, object value)
        {
            bool isValid = false;
            if (tc.EntryEnabled) Tr.Entry(tc, "ValidateProperty(String,Object)");
            try
            {
                // Once the instance is initialized, any name or value throws, which keeps the
                // metadata read-only.
                if (isInitialized_)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException),
                                                "XmsConnectionMetaData is read-only, cannot modify properties.",
                                                new Object[] { name, value },
                                                null,
                                                null
                        );
                }
                else
                {
                    isValid = true;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)");
            }
            return isValid;
        }


        /// <summary>
        /// IConnectionMetaData implementation
        /// </summary> 
        //---------------------------------------------------------------
        // JMS functions

        public virtual string XMSVersion
        {
            get
            {
                return GetStringProperty("XMSC_JMS_VERSION");
            }
        }


        public virtual int XMSMajorVersion
        {
            get
            {
                return GetIntProperty("XMSC_JMS_MAJOR_VERSION");
            }
        }

        public virtual int XMSMinorVersion
        {
            get
            {
                return GetIntProperty("XMSC_JMS_MINOR_VERSION");
            }
        }

        //---------------------------------------------------------------
        // Non-standard

        public virtual string XMSProviderName
        {
            get
            {
                return GetStringProperty("XMSC_PROVIDER_NAME");
            }
        }

        public virtual string ProviderVersion
        {
            get
            {
                return GetStringProperty("XMSC_VERSION");
            }
        }


        public virtual int ProviderMajorVersion
        {
            get
            {
                return GetIntProperty("XMSC_MAJOR_VERSION");
            }
        }


        public virtual int ProviderMinorVersion
        {
            get
            {
                return GetIntProperty("XMSC_MINOR_VERSION");
            }
        }

        /// <summary>
        /// Not stored as a property; each read delegates to the provider metadata.
        /// </summary>
        public virtual IEnumerator JMSXPropertyNames
        {
            get
            {
                return providerMetaData_.JMSXPropertyNames;
            }
        }
    } // class
}
