using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Client.WMQ.Common;

namespace IBM.XMS.Client.WMQ.Factories
{
    #region WMQConnectionFactory
    /// <summary>
    /// WMQ Connection Factory
    /// </summary>
    public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
    {
        //--------------------------------------------------------------------------
        // Inner Classes
        //--------------------------------------------------------------------------
        /// <summary>
        /// WMQConnTagPropertyValidator
        /// </summary>
        internal partial class WMQConnTagPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// toCanonical
            /// </summary>
            /// <param name="keyIn">The key in.</param>
            /// <param name="valueIn">The value in.</param>
            /// <returns></returns>
            public virtual WmqPropertyValidatorDataType toCanonical(String keyIn, Object valueIn)
            {
                // The canonical key is read from domainNames and used only to tag the returned
                // pair. The value is built below.
                String canKey = (String)domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL];

                /* The connection tag is 128 bytes -- pad a shorter tag with MQCT_NONE and truncate a longer one to length 128 */
                sbyte[] connTagValue = (sbyte[])valueIn;
                // The value must be an sbyte array, otherwise the cast throws
                // InvalidCastException. The result is always exactly 128 bytes, whatever the input
                // length.
                int valLength = connTagValue.Length;

                sbyte[] canValue;
                if (valLength == 128)
                {
                    // An input of exactly 128 bytes is returned as the same array instance, not a
                    // copy. Later changes to the caller's array therefore show in the canonical
                    // value.
                    canValue = (sbyte[])valueIn;
                }
                else if (valLength < 128)
                {
                    // For a shorter tag a fresh array is built. For example, a 100-byte tag keeps
                    // bytes 0 to 99, and the remaining 28 bytes are filled below.
                    canValue = new sbyte[128];
                    Array.Copy(connTagValue, 0, canValue, 0, valLength);
                    // The padding is read from the start of MQCT_NONE, so MQCT_NONE must hold at
                    // least 128 - valLength bytes or Array.Copy throws.
                    Array.Copy(IBM.WMQ.MQC.MQCT_NONE, 0, canValue, valLength, 128 - valLength);
                }
                else
                {
                    // For a longer tag only the first 128 bytes are kept. For example, a 200-byte
                    // tag loses its last 72 bytes without any error.
                    canValue = new sbyte[128];
                    Array.Copy(connTagValue, 0, canValue, 0, 128);
                }


                // The result pairs the canonical key with a value of exactly 128 bytes.
                return new WmqPropertyValidatorDataType(canKey, canValue);


            }
        }

        /// <summary>
        /// WMQCFDescriptionPropertyValidator
        /// </summary>
        internal class WMQCFDescriptionPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WMQCFDescriptionPropertyValidator"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            public WMQCFDescriptionPropertyValidator(int domain)
                : base(domain)
            {
            }
        }

        /// <summary>
        /// WMQDirectAuthPropertyValidator
        /// </summary>
        internal class WMQDirectAuthPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WMQDirectAuthPropertyValidator"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            public WMQDirectAuthPropertyValidator(int domain) : base(domain)
            {
                // The admin and short admin domains accept the same keywords. Only the property
                // names differ.
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "DIRECTAUTH");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "DAUTH");
                Hashtable mappings = new Hashtable();
                mappings["BASIC"] = WmqConstants.WMQ_DIRECTAUTH_BASIC;
                mappings["CERTIFICATE"] = WmqConstants.WMQ_DIRECTAUTH_CERTIFICATE;
                // The same Hashtable instance is registered for both admin domains, so a change to
                // one changes the other.
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, mappings);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, mappings);

                // This must run after valueToCanMappings is filled, so that the reverse (canonical
                // to keyword) tables include every keyword above.
                ReverseValueMappings();
            }

            /// <summary>
            /// Validates a property based on its key and value.
            /// </summary>
            /// <param name="value">The value to be validated.</param>
            /// <param name="parent">The generic parent Object, generally a ConnectionFactory, allows otherfields in the
            ///                       XMSCOnnectionFactory Object to be read.</param>
            /// <exception cref="IBM.XMS.XMSException">When the value is of the wrong type  or can not be validated against.</exception>
            /// <exception cref="IBM.XMS.XMSException"></exception>
            /// <returns></returns>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[]{value, parent});
                if (value is String)
                {
                    // Only the admin domains accept keywords. Every other domain expects the
                    // string to hold a number.
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) || (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                    {
                        // The ADMIN table is read even for SHORTADMIN. This works only because
                        // both domains were given the same table in the constructor.
                        Hashtable mappings = (Hashtable) valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        // Hashtable keys compare with the default string equality, so "basic" does
                        // not match "BASIC" and the method returns false.
                        if (mappings.ContainsKey(value))
                        {
                            value = (int) mappings[value];
                        }
                        else
                        {
                            if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{false, 1});
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Int32.Parse failures of type FormatException or OverflowException
                            // return false.
                            value = Int32.Parse((String) value);
                        }
                        catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, fe);
                            if (tc.EntryEnabled) Tr.Exit(tc, "validate(Object,Object)", new Object[]{false, 2});
                            return false;
                        }
                    }
                }
                // Strings converted above are now boxed ints and continue into this check. Any
                // other type skips it and returns false.
                if (value is int)
                {
                    // Net: Replace casting with more concise code block.  Updated to
                    // C# 10
                    if (value is not System.Int32 directValue) {
                        return false;
                    }

                    int canValue = directValue;
                    // Only the two exact constants pass. An int of the right type but an unknown
                    // value throws instead of returning false. So a wrong type or an unknown
                    // keyword gives false, while a bad number gives an exception.
                    if ((canValue != WmqConstants.WMQ_DIRECTAUTH_BASIC) && (canValue != WmqConstants.WMQ_DIRECTAUTH_CERTIFICATE))
                    {
                        XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"DirectAuth", canValue}, null, null);
                        if (tc.DebugEnabled) Tr.Exception(tc, xe);
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{false, 3});
                        throw xe;
                    }
                    else
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "validate(Object,Object)", new Object[]{true, 4});
                        return true;
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "validate(Object,Object)", new Object[]{false, 5});
                return false;
            }

            /// <summary>
            /// Performs cross property validations across different properties.
            /// </summary>
            /// <param name="parent">The generic parent Object, generally a ConnectionFactory, allows otherfields in the
            ///                       XMSCOnnectionFactory Object to be read.</param>
            /// <exception cref="IBM.XMS.XMSException">When the value is of the wrong type  or can not be validated against.</exception>
            /// <exception cref="IBM.XMS.XMSException"></exception>
            /// <returns></returns>
            public override bool CrossPropertyValidate(Object parent)
            {
                // DirectAuth has no rule that involves other properties.
                if (tc.EntryEnabled) Tr.Entry(tc, "crossPropertyValidate(Object)", new Object[]{parent});
                if (tc.EntryEnabled) Tr.Exit(tc, "crossPropertyValidate(Object)", new Object[]{true, 2});
                // This always succeeds, whatever the parent holds.
                return true;
            }
        }


        /// <summary>
        /// WMQFailIfQuiescePropertyValidator
        /// </summary>
        internal class WMQFailIfQuiescePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WMQFailIfQuiescePropertyValidator"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            public WMQFailIfQuiescePropertyValidator(int domain)
                : base(domain)
            {
                // The canonical name is registered here along with the two admin names.
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "FAILIFQUIESCE");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "FIQ");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "failIfQuiesce");
                Hashtable mappings = new Hashtable();
                mappings["YES"] = WmqConstants.WMQ_FIQ_YES;
                mappings["NO"] = WmqConstants.WMQ_FIQ_NO;
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, mappings);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, mappings);

                // This runs last so the reverse tables see both admin domains' mappings.
                ReverseValueMappings();
            }

            /// <summary>
            /// Validates a property based on its key and value.
            /// </summary>
            /// <param name="value">The value to be validated.</param>
            /// <param name="parent">The generic parent Object, generally a ConnectionFactory, allows otherfields in the
            ///                       XMSCOnnectionFactory Object to be read.</param>
            /// <exception cref="IBM.XMS.XMSException">When the value is of the wrong type  or can not be validated against.</exception>
            /// <exception cref="IBM.XMS.XMSException"></exception>
            /// <returns></returns>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", new Object[]{value, parent});
                if (value is String)
                {
                    // Keyword mapping applies only in the admin domains. Other domains parse the
                    // string as a number.
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) || (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                    {
                        // The ADMIN table serves SHORTADMIN too, because the constructor
                        // registered one table for both.
                        Hashtable mappings = (Hashtable) valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (mappings.ContainsKey(value))
                        {
                            value = (int) mappings[value];
                        }
                        else
                        {
                            if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{false, 1});
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // A FormatException or OverflowException returns false.
                            value = Int32.Parse((String) value);
                        }
                        catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, fe);
                            if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{false, 2});
                            return false;
                        }
                    }
                }
                if (value is int)
                {
                    // Net: Replace direct cast with more concise code block.  Updated to C# 10.
                    if (value is not System.Int32 directValue) {
                        return false;
                    }

                    int canValue = directValue;
                    // Every integer from WMQ_FIQ_NO to WMQ_FIQ_YES inclusive is accepted, not just
                    // the two end values. Values outside that range throw.
                    if ((canValue >= WmqConstants.WMQ_FIQ_NO) && (canValue <= WmqConstants.WMQ_FIQ_YES))
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{true, 2});
                        return true;
                    }
                    XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"failIfQuiesce", canValue}, null, null);
                    if (tc.DebugEnabled) Tr.Exception(tc, xe);
                    if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{false, 3});
                    throw xe;
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{false, 4});
                // Types other than string or int return false without an exception.
                return false;
            }
        }

        /// <summary>
        /// WMQHostnamePropertyValidator
        /// </summary>
        internal class WMQHostnamePropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WMQHostnamePropertyValidator"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            public WMQHostnamePropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "HOSTNAME");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "HOST");
                // No value mappings are added, so the host name is kept as given.
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_HOST_NAME");
            }

            /// <summary>
            /// Performs cross property validations across different properties.
            /// </summary>
            /// <param name="parent">The generic parent Object, generally a ConnectionFactory, allows otherfields in the
            ///                       XMSCOnnectionFactory Object to be read.</param>
            /// <exception cref="IBM.XMS.XMSException">When the value is of the wrong type  or can not be validated against.</exception>
            /// <exception cref="IBM.XMS.XMSException"></exception>
            /// <returns></returns>
            public virtual bool crossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "crossPropertyValidate(Object)", new Object[]{parent});
                // A host name other than exactly "localhost" (case-sensitive) conflicts with
                // bindings mode. In bindings mode no remote host can be used.
                if (!((XmsPropertyContext) parent).GetStringProperty(XMSC.WMQ_HOST_NAME).Equals("localhost"))
                {
                    // The check fails only when both hold: a non-localhost host and a connection
                    // mode of WMQ_CM_BINDINGS.
                    if (((XmsPropertyContext) parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == WmqConstants.WMQ_CM_BINDINGS)
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "crossPropertyValidate(Object)", new Object[]{false, 1});
                        return false;
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "crossPropertyValidate(Object)", new Object[]{true, 2});
                return true;
            }
        }

        /// <summary>
        /// WMQLocalAddressPropertyValidator
        /// </summary>
        internal class WMQLocalAddressPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WMQLocalAddressPropertyValidator"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            public WMQLocalAddressPropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "LOCALADDRESS");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "LA");
                // No value mappings are added. The local address is kept as free text.
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_LOCAL_ADDRESS");
            }

            /// <summary>
            /// Validates a property based on its key and value.
            /// </summary>
            /// <param name="value">The value to be validated.</param>
            /// <param name="parent">The generic parent Object, generally a ConnectionFactory, allows otherfields in the
            ///                       XMSCOnnectionFactory Object to be read.</param>
            /// <exception cref="IBM.XMS.XMSException">When the value is of the wrong type  or can not be validated against.</exception>
            /// <exception cref="IBM.XMS.XMSException"></exception>
            /// <returns></returns>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", new Object[]{value, parent});

                //Generic API might pass us null, change it to ""
                if (value == null)
                {
                    // Null is treated as an empty local address, so it passes as a string below
                    // rather than failing the type check.
                    value = "";
                }

                if (value is String)
                {
                    // Any string, including the empty one, is accepted here. Its content is not
                    // examined in this method.
                    String canValue = (String) value;
                    try
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{true, 1});
                        return true;
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.DumpEnabled) Tr.Dump(tc, "FAILED validation of firewall property.", null);
                        // The error reports the property by its canonical name together with the
                        // rejected value.
                        XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"XMSC_WMQ_LOCAL_ADDRESS", (String) value}, null, null);
                        if (tc.DebugEnabled) Tr.Exception(tc, xe);
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{false, 2});
                        throw xe;
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{false, 3});
                // Types other than string, after the null substitution, return false.
                return false;
            }

            /// <summary>
            /// Performs cross property validations across different properties.
            /// </summary>
            /// <param name="parent">The generic parent Object, generally a ConnectionFactory, allows otherfields in the
            ///                       XMSCOnnectionFactory Object to be read.</param>
            /// <exception cref="IBM.XMS.XMSException">When the value is of the wrong type  or can not be validated against.</exception>
            /// <exception cref="IBM.XMS.XMSException"></exception>
            /// <returns></returns>
            public virtual bool crossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "crossPropertyValidate(Object)", new Object[]{parent});
                // Only an empty local address is allowed in bindings mode. Any non-empty value,
                // even whitespace, counts as set.
                if (!(((XmsPropertyContext) parent).GetStringProperty(XMSC.WMQ_LOCAL_ADDRESS).Equals("")))
                {
                    // A non-empty local address together with WMQ_CM_BINDINGS fails, because a
                    // local address applies only to network connections.
                    if (((XmsPropertyContext) parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == WmqConstants.WMQ_CM_BINDINGS)
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "crossPropertyValidate(Object)", new Object[]{false, 1});
                        return false;
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "crossPropertyValidate(Object)", new Object[]{true, 2});
                return true;
            }
        }

        /// <summary>
        /// WMQMapmsgNameStylePropertyValidator
        /// </summary>
        internal class WMQMapmsgNameStylePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WMQMapmsgNameStylePropertyValidator"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            public WMQMapmsgNameStylePropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "MAPNAMESTYLE");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "MNST");
                Hashtable mappings = new Hashtable();
                // STANDARD maps to true and COMPATIBLE maps to false. The canonical form is a
                // nullable bool, not an int.
                mappings["STANDARD"] = (System.Boolean?)WmqConstants.TRUE;
                mappings["COMPATIBLE"] = (System.Boolean?)WmqConstants.FALSE;
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, mappings);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, mappings);

                // This runs after both admin domains are registered, so true and false map back to
                // the keywords.
                ReverseValueMappings();
            }

            /// <summary>
            /// Validates a property based on its key and value.
            /// </summary>
            /// <param name="value">The value to be validated.</param>
            /// <param name="parent">The generic parent Object, generally a ConnectionFactory, allows otherfields in the
            ///                       XMSCOnnectionFactory Object to be read.</param>
            /// <exception cref="IBM.XMS.XMSException">When the value is of the wrong type  or can not be validated against.</exception>
            /// <exception cref="IBM.XMS.XMSException"></exception>
            /// <returns></returns>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", new Object[]{value, parent});
                if (value is String)
                {
                    // The comparison is case-insensitive through ToUpper. TRUE_STR and "standard"
                    // both give true.
                    if ((value) != null && (((String)value).ToUpper().Equals(WmqConstants.TRUE_STR.ToUpper())) || (value) != null && (((String)value).ToUpper().Equals("standard".ToUpper())))
                    {
                        value = (System.Boolean?)WmqConstants.TRUE;
                    }
                    else if ((value) != null && (((String)value).ToUpper().Equals(WmqConstants.FALSE_STR.ToUpper())) || (value) != null && (((String)value).ToUpper().Equals("compatible".ToUpper())))
                    {
                        value = (System.Boolean?)WmqConstants.FALSE;
                    }
                }
                // Any bool is accepted, since both values are meaningful.
                if (value is bool)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{true, 1});
                    return true;
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[]{false, 2});
                return false;
            }
        }

        /// <summary>
        /// WMQMaxBufferSizePropertyValidator
        /// </summary>
        internal class WMQMaxBufferSizePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WMQMaxBufferSizePropertyValidator"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            public WMQMaxBufferSizePropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "MAXBUFFSIZE");
                // Only admin names are registered here. The value stays a plain integer with no
                // keyword forms.
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "MBSZ");

                //No valueToCanMappings or DefaultValuesForKey since it is an integer
            }

            /// <summary>
            /// Validates a property based on its key and value.
            /// </summary>
            /// <param name="value">The value to be validated.</param>
            /// <param name="parent">The generic parent Object, generally a ConnectionFactory, allows otherfields in the
            ///                       XMSCOnnectionFactory Object to be read.</param>
            /// <exception cref="IBM.XMS.XMSException">When the value is of the wrong type  or can not be validated against.</exception>
            /// <exception cref="IBM.XMS.XMSException"></exception>
            /// <returns></returns>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)", new Object[]{value, parent});
                if (value is String)
                {
                    try
                    {
                        // Numeric strings in any domain are parsed. A FormatException or
                        // OverflowException returns false.
                        value = Int32.Parse((String) value);
                    }
                    catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, fe);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)", new Object[]{false, 1});
                        return false;
                    }
                }
                if (value is int)
                {
                    // Net: Replace direct cast with more concise code block.  Updated to
                    // C# 10
                    if (value is not System.Int32 directValue) {
                        return false;
                    }

                    int canValue = directValue;

                    // Zero is accepted. Only negative sizes are rejected, and they throw rather
                    // than return false.
                    if (canValue < 0)
                    {
                        // The error names the property by its canonical name and includes the
                        // rejected number.
                        XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"XMSC_WMQ_MAX_BUFFER_SIZE", canValue}, null, null);
                        if (tc.DebugEnabled) Tr.Exception(tc, xe);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)", new Object[]{false, 2});
                        throw xe;
                    }
                    else
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)", new Object[]{true, 3});
                        return true;
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)", new Object[]{false, 4});
                return false;
            }
        }

        /// <summary>
        /// WMQMessageSelectionPropertyValidator
        /// </summary>
        internal class WMQMessageSelectionPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WMQMessageSelectionPropertyValidator"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            public WMQMessageSelectionPropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "MSGSELECTION");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "MSEL");
                // All three names are registered, so this property can be looked up in the
                // canonical domain too.
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_MESSAGE_SELECTION");
                Hashtable mappings = new Hashtable();
                // CLIENT and BROKER map to the two ends of the range checked in Validate.
                mappings["CLIENT"] = WmqConstants.WMQ_MSEL_CLIENT;
                mappings["BROKER"] = WmqConstants.WMQ_MSEL_BROKER;
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, mappings);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, mappings);

                ReverseValueMappings();
            }

            /// <summary>
            /// Validates a property based on its key and value.
            /// </summary>
            /// <param name="value">The value to be validated.</param>
            /// <param name="parent">The generic parent Object, generally a ConnectionFactory, allows otherfields in the
            ///                       XMSCOnnectionFactory Object to be read.</param>
            /// <exception cref="IBM.XMS.XMSException">When the value is of the wrong type  or can not be validated against.</exception>
            /// <exception cref="IBM.XMS.XMSException"></exception>
            /// <returns></returns>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[]{value, parent});
                if (value is String)
                {
                    // Keywords apply only in the admin domains. Elsewhere the string must be
                    // numeric.
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN) || (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                    {
                        // One table serves both admin domains, as registered in the constructor.
                        Hashtable mappings = (Hashtable) valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (mappings.ContainsKey(value))
                        {
                            value = (int) mappings[value];
                        }
                        else
                        {
                            if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[]{false, 1});
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // A FormatException or OverflowException returns false.
                            value = Int32.Parse((String) value);
                        }
                        catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, fe);
                            if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[]{false, 2});
                            return false;
                        }
                    }
                }
                if (value is int)
                {
                    // Net: Replace casting with more concise code block.  Updated to
                    // C# 10
                    if (value is not System.Int32 directValue) {
                        return false;
                    }

                    int canValue = directValue;
                    // The range from WMQ_MSEL_CLIENT to WMQ_MSEL_BROKER is inclusive. Any integer
                    // inside it passes, and any integer outside it throws.
                    if ((canValue >= WmqConstants.WMQ_MSEL_CLIENT) && (canValue <= WmqConstants.WMQ_MSEL_BROKER))
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[]{true, 3});
                        return true;
                    }
                    XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"XMSC_WMQ_MESSAGE_SELECTION", canValue}, null, null);
                    if (tc.DebugEnabled) Tr.Exception(tc, xe);
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[]{false, 4});
                    throw xe;
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[]{false, 4});
                // Types other than string or int return false.
                return false;
            }
        }


        /// <summary>
        /// WMQConnectionOptionsPropertyValidator
        /// </summary>
        internal partial class WMQConnectionOptionsPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WMQConnectionOptionsPropertyValidator"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            public WMQConnectionOptionsPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CONNOPT");
                // These are the admin names. No canonical name is registered in this constructor.
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CNOPT");
                Hashtable mappings = new Hashtable();
                // Each keyword maps to a single MQCNO option value. A keyword names one option,
                // not a combination.
                mappings["STANDARD"] = WmqConstants.MQCNO_NONE;
                // SHARED, ISOLATED and FASTPATH select how the binding is shared with the queue
                // manager process.
                mappings["SHARED"] = WmqConstants.MQCNO_SHARED_BINDING;
                mappings["ISOLATED"] = WmqConstants.MQCNO_ISOLATED_BINDING;
                mappings["FASTPATH"] = WmqConstants.MQCNO_FASTPATH_BINDING;
                // The SERIAL and RESTRICT keywords set how the connection tag from the connection
                // tag property is used, at queue manager or queue sharing group scope.
                mappings["SERIALQM"] = WmqConstants.MQCNO_SERIALIZE_CONN_TAG_QMGR;
                mappings["SERIALQSG"] = WmqConstants.MQCNO_SERIALIZE_CONN_TAG_QSG;
                mappings["RESTRICTQM"] = WmqConstants.MQCNO_RESTRICT_CONN_TAG_QMGR;
                mappings["RESTRICTQSG"] = WmqConstants.MQCNO_RESTRICT_CONN_TAG_QSG;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, mappings);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, mappings);

                // This runs after both admin tables are added. Without it, canonical option values
                // would have no keyword to map back to. With no Validate override, the base
                // validator checks these values.
                ReverseValueMappings();
            }
        }



    }
    #endregion
}
