/*
 * Checks property values for the WMQ connection factory, with one validator class per property.
 * Each constructor registers the property's admin, short-admin and canonical names in domainNames
 * and, where string aliases exist, an alias table in valueToCanMappings. The connection mode,
 * wildcard format and async exception checks return false for a wrong type or an unknown alias.
 * They throw an XMSException with INVALID_VALUE_CWSMQ0003 for a number outside their allowed set.
 * Several validators run the inherited string, int or boolean check first and add stricter rules
 * only when it passes. Reassigning the value parameter inside a check does not change the caller's
 * object.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Client.WMQ.Common;

using IBM.XMS.Provider;
using IBM.XMS.Util;
using static IBM.XMS.Client.WMQ.Common.WmqStandardValidators;

namespace IBM.XMS.Client.WMQ.Factories
{
    public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
    {

        //------------------------------------------------------------------
        // Structure/Class to assist in validating property data
        //------------------------------------------------------------------
        internal partial class WMQConnectionModePropertyValidator : WmqPropertyValidator
        {
            /// <summary>
            /// Turns the value into an int and accepts only 0, 1, 2, 4, 5 and 8. An int is used as
            /// is. A string is looked up in the admin alias table when mapperDomain is an admin
            /// domain, and is parsed as a decimal number otherwise. For example, the string "3"
            /// outside the admin domains parses to 3 and throws, while an unknown alias in an admin
            /// domain returns false.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                XmsPropertyContext pc = (XmsPropertyContext)parent;

                // Only int and string inputs are considered; anything else, including null and
                // long, falls through to the final false.
                if ((value is int) || (value is string))

                {
                    int intVal;
                    if (value is int)
                    {
                        intVal = (int)value;
                    }
                    else
                    {
                        // if we got here, its from the admin API, need to validate
                        // different values...

                        // NOTE: We thought we might be checking admintype to
                        // restrict which values we accept...but as at 23/03/2008
                        // we dont validate by admintype, and just validate on overall admin
                        if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN)
                            || (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                        {
                            // Handle strings
                            Hashtable ht = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                            // Both admin domains share the table stored under the ADMIN key, so a
                            // short-admin value is also looked up there.
                            if (ht.ContainsKey(value))
                            {
                                // The mapped value must be a boxed int, or this unboxing cast
                                // throws InvalidCastException.
                                intVal = (int)ht[value];
                            }
                            else
                            {
                                if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
                                return false;
                            }
                        }
                        else
                        {
                            // not an admin domain...convert directly from string->int
                            try
                            {
                                // FormatException and OverflowException (out-of-range digits)
                                // both return false.
                                intVal = Int32.Parse((string)value);
                            }
                            catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                            {
                                if (tc.DebugEnabled) Tr.Exception(tc, fe);
                                if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
                                return false;
                            }
                        }
                    }

                    // The try exists so the trace can record the exit when the switch throws an
                    // XMSException; the exception is then rethrown.
                    try
                    {

                        // Values 8, 0, 1, 5, 2 and 4 return true; any other int reaches default
                        // and throws, naming TransportType and the value.
                        switch (intVal)
                        {

                            case 8:
                                if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
                                return true;
                            case 0:
                            case 1:
                            case 5:
                                if (intVal == 1)
                                {
                                    int connOpts = 0;

                                    if (((connOpts & 8) == 8)
                                        || ((connOpts & 16) == 16))
                                    {
                                        // Invalid combinations of connection options and connection mode
                                        XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                            "INVALID_VALUE_CWSMQ0003",
                                            new Object[] { "XMSC_WMQ_CONNECT_OPTIONS", connOpts },
                                            null,
                                            null);

                                        if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                                        throw xmse;
                                    }
                                }
                                if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new object[] { true, 4 });
                                return true;
                            case 2:
                            case 4:
                                if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new object[] { true, 4 });
                                return true;
                            default:

                                XMSException xmse1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                "INVALID_VALUE_CWSMQ0003",
                                new Object[] { "TransportType", intVal },
                                null,
                                null);

                                if (tc.DebugEnabled) Tr.Exception(tc, xmse1);
                                throw xmse1;

                        }
                    }
                    catch (XMSException xx)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, xx);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new object[] { false, 5 });
                        // A bare throw keeps the original exception and its stack trace, so
                        // callers see the XMSException created in the switch.
                        throw;
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new object[] { false, 6 });
                return false;
            }

        }

        //------------------------------------------------------------------
        // Structure/Class to assist in validating property data
        //------------------------------------------------------------------
        internal class WMQConnectionPoolingPropertyValidator : WmqPropertyValidator
        {
            /// <summary>
            /// Registers the three names of the pooling property and a YES/NO alias table;
            /// ReverseValueMappings is called only after both tables are in place.
            /// </summary>
            public WMQConnectionPoolingPropertyValidator(int domain)
                : base(domain)
            {

                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "USECONNPOOLING");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "UCP");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_USE_CONNECTION_POOLING");

                // This one Hashtable object is stored under both admin keys, so a change to it
                // shows in both domains.
                Hashtable ht = new Hashtable();
                ht["YES"] = true;
                ht["NO"] = false;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, ht);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, ht);

                ReverseValueMappings();
            }


            /// <summary>
            /// Accepts any bool, and any string equal to true, yes, false or no in any letter case
            /// once it is converted to bool. For example, "Yes" becomes true and passes, while "on"
            /// stays a string and returns false. It returns false rather than throwing, and the
            /// converted bool is not handed back to the caller.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQConnectionPoolingPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                // BooleanPropertyValidator allows strings such as "true" and "false"
                // so handle those case insensitive values as well
                if (value is string)
                {
                    // Both sides are upper-cased with the current culture's rules before they are
                    // compared, so the match ignores letter case.
                    if ((value != null) && (((string)value).ToUpper().Equals("true".ToUpper()) || ((string)value).ToUpper().Equals("yes".ToUpper())))
                    {
                        value = true;
                    }
                    else if ((value != null) && (((string)value).ToUpper().Equals("false".ToUpper()) || ((string)value).ToUpper().Equals("no".ToUpper())))
                    {
                        value = false;
                    }
                }
                // Now check this value as a BooleanPropertyValidator
                // would
                if (value is bool)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionPoolingPropertyValidator.Validate(Object,Object)", new object[] { true, 1 });
                    return true;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionPoolingPropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
                return false;
            }

        }

        internal class WMQWildcardFormatPropertyValidator : WmqPropertyValidator
        {

            /// <summary>
            /// Registers only admin and short-admin names, with no canonical name, and maps
            /// CHAR_ONLY to 1 and TOPIC_ONLY to 0 in one table shared by both admin domains.
            /// </summary>
            public WMQWildcardFormatPropertyValidator(int domain)
                : base(domain)
            {

                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "WILDCARDFORMAT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "WCFMT");
                Hashtable ht = new Hashtable();
                ht["CHAR_ONLY"] = 1;
                ht["TOPIC_ONLY"] = 0;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, ht);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, ht);

                ReverseValueMappings();
            }

            /// <summary>
            /// Converts a string to an int, through the alias table in the admin domains or by
            /// parsing elsewhere. It then accepts ints from 0 to 2 and throws for any other int.
            /// For example, CHAR_ONLY in an admin domain becomes 1 and passes, "7" in another
            /// domain parses to 7 and throws, and an unknown alias or unparsable text returns
            /// false.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is string)
                {
                    // if we got here, its from the admin API, need to validate
                    // different values...
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN)
                             || (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                    {
                        // Handle strings
                        Hashtable ht = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        // An alias that isn't in the table returns false rather than throwing,
                        // unlike a number that is out of range.
                        if (ht.ContainsKey(value))
                        {
                            value = (int)ht[value];
                        }
                        else
                        {
                            if (tc.EntryEnabled) Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
                            return false;
                        }
                    }
                    else
                    {
                        // not an admin domain...convert directly from string->int
                        try
                        {
                            // As in the connection-mode check, an OverflowException from Parse
                            // returns false.
                            value = Int32.Parse((string)value);
                        }
                        catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, fe);
                            if (tc.EntryEnabled) Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
                            return false;
                        }
                    }
                }

                if (value is int)
                {
                    int wildcardValue = (int)value;
                    // The range also admits 2, which no alias maps to, so 2 can only arrive as an
                    // int or as parsed text.
                    if (wildcardValue < 0 || wildcardValue > 2)
                    {
                        XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                             "INVALID_VALUE_CWSMQ0003",
                             new Object[] { "wildcardFormat", wildcardValue },
                             null,
                             null);

                        if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new object[] { false, 3 });
                        throw xmse;

                    }

                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new object[] { true, 4 });
                    return true;
                }

                // Only values that are neither string nor int reach here, including null.
                if (tc.EntryEnabled) Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new object[] { false, 5 });
                return false;
            }

        }



        // ----------------------------------------------------------------------------
        // Validator for the connection type name property
        // ----------------------------------------------------------------------------
        internal class WMQConnectionTypeNamePropertyValidator : WmqStringPropertyValidator
        {
            /// <summary>
            /// Adds only the canonical name; all value checking comes from the inherited string
            /// validator.
            /// </summary>
            public WMQConnectionTypeNamePropertyValidator(int domain)
                : base(domain)
            {

                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_CONNECTION_TYPE_NAME");
            }
        }


        // ----------------------------------------------------------------------------
        // Validator for the connection type property
        // ----------------------------------------------------------------------------
        internal class WMQConnectionTypePropertyValidator : WmqIntPropertyValidator
        {
            /// <summary>
            /// Adds only the canonical name; values are checked by the inherited int validator.
            /// </summary>
            public WMQConnectionTypePropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_CONNECTION_TYPE");
            }
        }

        //-------------------------------------------------------
        // Structure/Class to assist in validating user password
        //
        // This structure/class provides name for password
        // property, and implementation to validate data
        //-------------------------------------------------------
        internal class WMQPasswordPropertyValidator : WmqStringPropertyValidator
        {
            /// <summary>
            /// Adds only the canonical name; the password value is checked by the inherited string
            /// validator.
            /// </summary>
            public WMQPasswordPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_PASSWORD");
            }

        }


        //-------------------------------------------------------
        // Structure/Class to assist in validating user id
        //
        // This structure/class provides name for user id
        // property, and implementation to validate data
        //-------------------------------------------------------
        internal class WMQUserIDPropertyValidator : WmqStringPropertyValidator
        {
            /// <summary>
            /// Adds only the canonical name; the user id value is checked by the inherited string
            /// validator.
            /// </summary>
            public WMQUserIDPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_USERID");
            }
        }

        //---------------------------------------------------------------
        // Structure to check valid data types on AsyncException Property
        //---------------------------------------------------------------
        internal class WMQAsyncExceptionsPropertyValidator : WmqPropertyValidator
        {
            /// <summary>
            /// Registers the three names but no alias table, so the Validate below parses every
            /// string as a number.
            /// </summary>
            public WMQAsyncExceptionsPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "ASYNCEXCEPTION");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "AEX");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_ASYNC_EXCEPTIONS");
            }

            /// <summary>
            /// Accepts only -1 or 1, given as an int, a long or a decimal string. For example, "1"
            /// parses and passes, "0" parses and throws, and "abc" returns false. Other types and
            /// null return false.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });


                if (value is string)
                {

                    try
                    {
                        // int.Parse with default settings allows surrounding whitespace and a
                        // leading sign but rejects a decimal point.
                        value = int.Parse((string)value);
                    }
                    catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, fe);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
                        return false;
                    }
                }

                if ((value is int) || (value is long))
                {
                    int actualValue;
                    if (value is long)
                    {
                        // The double cast first unboxes the long, because a boxed long can't be
                        // cast straight to int, and then narrows it to int.
                        actualValue = (int)(long)(value);
                    }
                    else
                    {
                        actualValue = (int)value;
                    }

                    // Both -1 and 1 pass; every other number, including 0, throws with the name
                    // AsyncExceptions and the value.
                    if ((actualValue != -1)
                       && (actualValue != 1))
                    {
                        XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                             "INVALID_VALUE_CWSMQ0003",
                             new Object[] { "AsyncExceptions", actualValue },
                             null,
                             null);

                        if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
                        throw xmse;

                    }
                    else
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
                        return true;
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new object[] { false, 4 });
                return false;

            }


        }

        internal class WMQClientReconnectionOptionsPropertyValidator : WmqIntPropertyValidator
        {

            public WMQClientReconnectionOptionsPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CLIENT_RECONNECT_OPTIONS");
            }

            /// <summary>
            /// Runs the inherited int check first and returns its false unchanged. A value that
            /// passes is accepted only if it equals 0, 2, 16777216 or 67108864 exactly, so a sum
            /// such as 2 + 16777216 returns false. An out-of-set value returns false rather than
            /// throwing.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQClientReconnectionOptionsPropertyValidator.Validate(Object,Object)");

                // The finally records the trace exit on every return path, including the early
                // false from the base check.
                try
                {
                    if (!base.Validate(value, parent))
                    {
                        return false;
                    }

                    int intVal = (int)value;

                    switch (intVal)
                    {
                        case 0:
                        case 2:
                        case 16777216:
                        case 67108864:
                            {
                                return true;
                            }
                        default:
                            {
                                return false;
                            }
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQClientReconnectionOptionsPropertyValidator.Validate(Object,Object)");
                }
            }

        }




        internal class WMQClientReconnectionTimeoutPropertyValidator : WmqIntPropertyValidator
        {

            public WMQClientReconnectionTimeoutPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CLIENT_RECONNECT_TIMEOUT");
            }

            /// <summary>
            /// Accepts any int, and any string that parses as a decimal int, with no range limit.
            /// For example, "-5" passes and "30s" returns false. It neither traces nor calls the
            /// inherited check.
            /// </summary>
            public bool Validate(Object value, Object parent)
            {

                if (value is string)
                {

                    try
                    {
                        value = int.Parse((string)value);
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        return false;
                    }
                }

                if (!(value is int))
                {
                    return false;
                }

                return true;
            }
        }



        internal class WMQConnectionNameListPropertyValidator : WmqStringPropertyValidator
        {
            public WMQConnectionNameListPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CONNECTION_NAME_LIST");
            }



            /// <summary>
            /// Defers wholly to the inherited string check and adds no rule of its own.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {

                return base.Validate(value, parent);
            }

        }


        internal class WMQSSLKeyRepositoryPropertyValidator : WmqStringPropertyValidator
        {
            /// <summary>
            /// Registers canonical, admin and short-admin names, with no alias table.
            /// </summary>
            public WMQSSLKeyRepositoryPropertyValidator(int domain)
                : base(domain)
            {

                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_KEY_REPOSITORY");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLKEYREPOSITORY");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SSLKEYR");

            }

            /// <summary>
            /// After the inherited string check passes, an empty string is also rejected;
            /// Convert.ToString turns the value into text first so the length test applies to any
            /// accepted value.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {

                if (!base.Validate(value, parent))
                {
                    return false;
                }

                if (Convert.ToString(value).Length <= 0)
                {
                    return false;
                }

                return true;
            }

        }

        internal class WMQSSLCertRevocationCheckPropertyValidator : WmqBooleanPropertyValidator
        {
            public WMQSSLCertRevocationCheckPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_CERT_REVOCATION_CHECK");
            }

            /// <summary>
            /// Adds nothing to the inherited boolean check; its result is returned as is.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (!base.Validate(value, parent))
                {
                    return false;
                }

                return true;
            }

        }


        internal class WMQSSLClientCertLabelPropertyValidator : WmqStringPropertyValidator
        {
            public WMQSSLClientCertLabelPropertyValidator(int domain)
                : base(domain)
            {

                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_CLIENT_CERT_LABEL");

            }

            /// <summary>
            /// Uses the same rule as the key repository check: the inherited string check must pass
            /// and the text must not be empty.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {

                if (!base.Validate(value, parent))
                {
                    return false;
                }

                if (Convert.ToString(value).Length <= 0)
                {
                    return false;
                }

                return true;
            }

        }

    }
}
