/*
 * Checks candidate values for connection-factory properties, and checks combinations of properties
 * that are already set. Each nested validator registers its admin, short-admin and canonical
 * property names in domainNames. Validators with keyword values also register a string-to-int
 * table for both admin domains in valueToCanMappings. Validate turns a string into a number,
 * either through that table when mapperDomain is an admin domain or by parsing it, and then
 * range-checks the number. It returns false for input it cannot use and throws XMSException for a
 * number of the right type that is out of range. CrossPropertyValidate reads the finished settings
 * from the parent XmsPropertyContext and returns false when two of them conflict.
 */
using System;
using System.Collections;
using System.Globalization;
using IBM.XMS;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Factories
{
    public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
    {
        internal partial class WMQBrokerVersionPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Turns the value into an int, through the admin keyword table or by parsing, and then
            /// decides on that int. It accepts -1 and 1. It accepts 0 unless the parent's transport
            /// type is 4 or 2. Any other int throws. Example: canonical "1" parses to 1 and returns
            /// true, while canonical "3" parses to 3 and throws the bad-value exception.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                // Trace calls are guarded by tc's flags, so the argument arrays are built only
                // when tracing is on. The second value in each exit trace tags which return path
                // was taken.
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", new object[2]
                    {
                        value,
                        parent
                    });
                if (value is string)
                {
                    // In either admin domain a string is treated as a keyword, not a number. In
                    // every other domain it is parsed as text.
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        // Both admin domains read the table stored under the ADMIN key, so a
                        // short-admin keyword is looked up in the same table. The Hashtable uses
                        // its default comparer, so the key must match exactly, including case.
                        Hashtable hashtable = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (hashtable.ContainsKey(value))
                        {
                            // The mapped object replaces the string and goes on to the int check
                            // below. An entry that is not a boxed int would skip that check and
                            // end at the final false.
                            value = hashtable[value];
                        }
                        else
                        {
                            // An unknown keyword is reported as a plain false, with exit tag 1,
                            // and no exception is thrown.
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                {
                                    false,
                                    1
                                });
                            return false;
                        }
                    }
                    else
                    {
                        // In the canonical domain, numeric text is parsed as an int; text that
                        // is not a number or overflows int returns false. A null string is never
                        // reached, because "is string" is false for null.
                        try
                        {
                            value = int.Parse((string)value);
                        }
                        catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, ex);
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                {
                                    false,
                                    2
                                });
                            return false;
                        }
                    }
                }
                // An int passed in directly skips the conversion above. A boxed long or any other
                // type falls through to the false at the end.
                if (value is int)
                {
                    int num = (int)value;
                    switch (num)
                    {
                        case -1:
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                {
                                    true,
                                    3
                                });
                            return true;
                        case 0:
                            {
                                // The parent must be an MQConnectionFactory at this point; any
                                // other parent object makes the cast throw InvalidCastException.
                                int tmpTransportType = ((MQConnectionFactory)parent).TransportType;
                                // Zero is refused only for transport types 4 and 2; with every
                                // other transport type it passes.
                                if (tmpTransportType == 4 || tmpTransportType == 2)
                                {
                                    // The exception is traced and then thrown, so a caller sees an
                                    // exception rather than false for this combination.
                                    XMSException ex2 = (XMSException)(object)IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[2]
                                    {
                                        num,
                                        "BrokerVersion"
                                    }, (Exception)null, (object)null);
                                    if (tc.DebugEnabled)
                                        Tr.Exception(tc, ex2);
                                    if (tc.EntryEnabled)
                                        Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                        {
                                            false,
                                            4
                                        });
                                    throw ex2;
                                }
                                if (tc.EntryEnabled)
                                    Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                    {
                                        true,
                                        5
                                    });
                                return true;
                            }
                        case 1:
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                {
                                    true,
                                    6
                                });
                            return true;
                        // Any int other than -1, 0 or 1 is a bad value. The message inserts go
                        // into a Hashtable keyed by insert name, and the number is rendered with
                        // Convert.ToString, so 5 becomes "5".
                        default:
                            {
                                Hashtable hashtable2 = new Hashtable();
                                hashtable2["XMSC_INSERT_VALUE"] = Convert.ToString(num);
                                hashtable2["XMSC_INSERT_NAME"] = "brokerVersion";
                                XMSException ex3 = (XMSException)(object)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", hashtable2);
                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, ex3);
                                if (tc.EntryEnabled)
                                    Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                    {
                                        false,
                                        7
                                    });
                                throw ex3;
                            }
                    }
                }
                // Reached when value is null or is neither a string nor an int.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                    {
                        false,
                        8
                    });
                return false;
            }
        }

        /// <summary>
        /// Validates the CCSID property: any non-negative number on its own, and a CCSID that must
        /// match the connection mode across properties.
        /// </summary>
        internal class WMQQMgrCCSIDPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Registers the property name for each of the three domains. No keyword table is
            /// registered, so admin-domain strings are parsed as numbers as well.
            /// </summary>
            public WMQQMgrCCSIDPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CCSID");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CCS");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_QMGR_CCSID");
            }

            /// <summary>
            /// Accepts any non-negative int or numeric string. For example, "1208" becomes 1208 and
            /// returns true, and "0" returns true. "-5" becomes -5 and throws. "abc" and
            /// "3000000000" fail int.Parse and return false.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", new object[2]
                    {
                        value,
                        parent
                    });
                // Parsing uses the current culture's number format through int.Parse, and only
                // format and overflow errors are caught.
                if (value is string)
                {
                    try
                    {
                        value = int.Parse((string)value);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                            {
                                false,
                                1
                            });
                        return false;
                    }
                }
                if (value is int)
                {
                    int num = (int)value;
                    // The negative-value exception is raised inside this try, so the catch below
                    // writes the failure exit trace (tag 3) before rethrowing the same exception
                    // with throw.
                    try
                    {
                        if (num < 0)
                        {
                            XMSException ex2 = (XMSException)(object)IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[2]
                            {
                                "CCSID",
                                num
                            }, (Exception)null, (object)null);
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, ex2);
                            throw ex2;
                        }
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                            {
                                true,
                                2
                            });
                        return true;
                    }
                    catch (XMSException ex3)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex3);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                            {
                                false,
                                3
                            });
                        throw;
                    }
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                    {
                        false,
                        4
                    });
                return false;
            }

            /// <summary>
            /// Fails when the CCSID is not 819 while the connection mode is 0, so in mode 0 only
            /// 819 passes. In any other mode every CCSID passes. Example: CCSID 1208 in mode 0
            /// returns false, and CCSID 1208 in mode 1 returns true.
            /// </summary>
            public override bool CrossPropertyValidate(object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new object[1]
                    {
                        parent
                    });
                // Both properties are read from the parent as ints, after casting it to
                // XmsPropertyContext.
                if (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_QMGR_CCSID") != 819 && ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 0)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CrossPropertyValidate(Object)", new object[2]
                        {
                            false,
                            1
                        });
                    return false;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate(Object)", new object[2]
                    {
                        true,
                        2
                    });
                return true;
            }
        }

        /// <summary>
        /// Validates the CCDT URL property, both its prefix and its pairing with the channel and
        /// connection mode.
        /// </summary>
        internal class WMQCCDTURLPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQCCDTURLPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CCDTURL");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CCDT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CCDTURL");
            }

            public override bool Validate(object value, object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "validate(Object,Object)", new object[2]
                    {
                        value,
                        parent
                    });
                CultureInfo currentCulture = CultureInfo.CurrentCulture;
                if (value != null && value is string && (((string)value).StartsWith("ftp://", true, currentCulture) || ((string)value).StartsWith("http://", true, currentCulture) || ((string)value).StartsWith("file://", true, currentCulture)))
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "validate(Object,Object)", new object[2]
                        {
                            true,
                            1
                        });
                    return true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "validate(Object,Object)", new object[2]
                    {
                        false,
                        2
                    });
                return false;
            }

            /// <summary>
            /// Applies only when a CCDT URL is set. In that case it passes only when the connection
            /// mode is 1 and the channel is exactly "SYSTEM.DEF.SVRCONN". With no URL set it always
            /// passes.
            /// </summary>
            public override bool CrossPropertyValidate(object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "crossPropertyValidate(Object)", new object[1]
                    {
                        parent
                    });
                if (((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_CCDTURL") != null)
                {
                    // The == on strings compares by ordinal, including case, so
                    // "system.def.svrconn" does not count as the default channel here.
                    if (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 1 && ((XmsPropertyContext)parent).GetStringProperty("XMSC_WMQ_CHANNEL") == "SYSTEM.DEF.SVRCONN")
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "crossPropertyValidate(Object)", new object[2]
                            {
                                true,
                                1
                            });
                        return true;
                    }
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "crossPropertyValidate(Object)", new object[2]
                        {
                            false,
                            2
                        });
                    return false;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "crossPropertyValidate(Object)", new object[2]
                    {
                        true,
                        3
                    });
                return true;
            }
        }

        /// <summary>
        /// Inherits Validate from WmqChannelNamePropertyValidator and adds only the domain names
        /// and the cross-property rule.
        /// </summary>
        internal class WMQChannelPropertyValidator : WmqStandardValidators.WmqChannelNamePropertyValidator
        {
            public WMQChannelPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CHANNEL");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CHAN");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CHANNEL");
            }

            /// <summary>
            /// The channel "SYSTEM.DEF.SVRCONN" always passes. Any other channel passes only in
            /// connection mode 1 with no CCDT URL. A custom channel together with a URL therefore
            /// fails here and also in the CCDT check. Example: channel "APP.SVRCONN" in mode 1 with
            /// URL null returns true; the same settings with a URL set return false.
            /// </summary>
            public override bool CrossPropertyValidate(object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new object[1]
                    {
                        parent
                    });
                // Equals is case-sensitive, so only this exact spelling takes the early pass.
                if (!((XmsPropertyContext)parent).GetStringProperty("XMSC_WMQ_CHANNEL").Equals("SYSTEM.DEF.SVRCONN"))
                {
                    if (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 1 && ((XmsPropertyContext)parent).GetStringProperty("XMSC_WMQ_CCDTURL") == null)
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "CrossPropertyValidate(Object)", new object[2]
                            {
                                true,
                                1
                            });
                        return true;
                    }
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CrossPropertyValidate(Object)", new object[2]
                        {
                            false,
                            2
                        });
                    return false;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate(Object)", new object[2]
                    {
                        true,
                        3
                    });
                return true;
            }
        }

        /// <summary>
        /// Validates the cleanup interval as a non-negative long and ties a non-default interval to
        /// the cleanup level.
        /// </summary>
        internal class WMQCleanupIntervalPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQCleanupIntervalPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CLEANUPINT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CLINT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CLEANUP_INTERVAL");
            }

            /// <summary>
            /// Brings the value to a long: strings are parsed as long and ints are widened. A long
            /// below zero throws and any other long passes. Examples: "600000" gives 600000L and
            /// returns true; an int 42 gives 42L and returns true; "-1" throws; "1.5" fails to
            /// parse and returns false. "5000000000" also passes because the parse is to long, not
            /// int.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", new object[2]
                    {
                        value,
                        parent
                    });
                if (value is string)
                {
                    try
                    {
                        value = long.Parse((string)value);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                            {
                                false,
                                1
                            });
                        return false;
                    }
                }
                if (value is int)
                {
                    try
                    {
                        // Widening is needed because the range check below tests only for a boxed
                        // long; a boxed int would otherwise reach the final false.
                        value = (long)(int)value;
                    }
                    catch (FormatException ex2)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex2);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                            {
                                false,
                                2
                            });
                        return false;
                    }
                }
                // Both a parsed string and a widened int arrive here as a boxed long. A long
                // passed in directly comes straight here.
                if (value is long)
                {
                    long num = (long)value;
                    if (num < 0)
                    {
                        XMSException ex3 = (XMSException)(object)IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[2]
                        {
                            "XMSC_WMQ_CLEANUP_INTERVAL",
                            num
                        }, (Exception)null, (object)null);
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex3);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                            {
                                false,
                                3
                            });
                        throw ex3;
                    }
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                        {
                            true,
                            4
                        });
                    return true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                    {
                        false,
                        5
                    });
                return false;
            }

            /// <summary>
            /// Fails when the interval is not 3600000 while the cleanup level is 0, so a custom
            /// interval needs a nonzero level. Both properties are read with GetIntProperty.
            /// </summary>
            public override bool CrossPropertyValidate(object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new object[1]
                    {
                        parent
                    });
                if (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CLEANUP_INTERVAL") != 3600000 && ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CLEANUP_LEVEL") == 0)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CrossPropertyValidate(Object)", new object[2]
                        {
                            false,
                            1
                        });
                    return false;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate(Object)", new object[2]
                    {
                        true,
                        2
                    });
                return true;
            }
        }

        /// <summary>
        /// Validates the cleanup level, given as a keyword in the admin domains or as a number
        /// elsewhere.
        /// </summary>
        internal class WMQCleanupLevelPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQCleanupLevelPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CLEANUP");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CL");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CLEANUP_LEVEL");
                // One keyword table serves both admin domains: "SAFE", "ASPROP", "NONE" and
                // "STRONG" map to ints inside the range that Validate accepts. The same Hashtable
                // instance is registered under both keys, so a change to it affects both domains.
                Hashtable hashtable = new Hashtable();
                hashtable["SAFE"] = 1;
                hashtable["ASPROP"] = -1;
                hashtable["NONE"] = 0;
                hashtable["STRONG"] = 2;
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, hashtable);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, hashtable);
                // Runs after both tables are registered, so the reverse mapping is built from the
                // complete entries.
                ReverseValueMappings();
            }

            /// <summary>
            /// Examples: admin "STRONG" maps to 2 and returns true. Admin "strong" is not in the
            /// table and returns false. Canonical "4" returns true, and canonical "5" throws.
            /// Canonical "SAFE" fails to parse and returns false.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "validate(Object,Object)", new object[2]
                    {
                        value,
                        parent
                    });
                if (value is string)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable hashtable = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (hashtable.ContainsKey(value))
                        {
                            // The cast unboxes the entry. Every entry put in this table by the
                            // constructor is an int, so the cast succeeds for these keys.
                            value = (int)hashtable[value];
                        }
                        else
                        {
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                {
                                    false,
                                    1
                                });
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = int.Parse((string)value);
                        }
                        catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, ex);
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "validate(Object,Object)", new object[2]
                                {
                                    false,
                                    2
                                });
                            return false;
                        }
                    }
                }
                if (value is int)
                {
                    int num = (int)value;
                    // The range is -1 through 4 inclusive. 3 and 4 pass even though no keyword
                    // maps to them, so they can only be reached as numbers.
                    if (num >= -1 && num <= 4)
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "validate(Object,Object)", new object[2]
                            {
                                true,
                                3
                            });
                        return true;
                    }
                    XMSException ex2 = (XMSException)(object)IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[2]
                    {
                        "XMSC_WMQ_CLEANUP_LEVEL",
                        num
                    }, (Exception)null, (object)null);
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, ex2);
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                        {
                            false,
                            4
                        });
                    throw ex2;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "validate(Object,Object)", new object[2]
                    {
                        false,
                        5
                    });
                return false;
            }
        }

        /// <summary>
        /// Validates the client ID property and limits a set client ID to one connection mode.
        /// </summary>
        internal class WMQClientIDPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQClientIDPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CLIENTID");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CID");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_CLIENT_ID");
            }

            /// <summary>
            /// A client ID that is set is allowed only in connection mode 1. With no client ID, any
            /// mode passes. The presence check uses GetObjectProperty, so any non-null value
            /// counts.
            /// </summary>
            public override bool CrossPropertyValidate(object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new object[1]
                    {
                        parent
                    });
                if (((XmsPropertyContext)parent).GetObjectProperty("XMSC_CLIENT_ID") != null && ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") != 1)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CrossPropertyValidate(Object)", new object[2]
                        {
                            false,
                            1
                        });
                    return false;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate(Object)", new object[2]
                    {
                        true,
                        2
                    });
                return true;
            }

            /// <summary>
            /// Accepts null or any string, including an empty one, and rejects every other type.
            /// Unlike the other validators here, it writes no trace.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                if (!(value is string) && value != null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Validates the clone-support switch, which takes a keyword in the admin domains or a
        /// number elsewhere.
        /// </summary>
        internal class WMQCloneSupportPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQCloneSupportPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CLONESUPP");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CLS");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CLONE_SUPPORT");
                // "DISABLED" maps to 0 and "ENABLED" to 1, which are the only two values Validate
                // accepts.
                Hashtable hashtable = new Hashtable();
                hashtable["DISABLED"] = 0;
                hashtable["ENABLED"] = 1;
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, hashtable);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, hashtable);
                ReverseValueMappings();
            }

            /// <summary>
            /// Examples: admin "ENABLED" maps to 1 and returns true; canonical "1" returns true;
            /// canonical "2" throws; admin "YES" is not in the table and returns false.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "validate(Object,Object)", new object[2]
                    {
                        value,
                        parent
                    });
                if (value is string)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable hashtable = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (hashtable.ContainsKey(value))
                        {
                            value = (int)hashtable[value];
                        }
                        else
                        {
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                {
                                    false,
                                    1
                                });
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = int.Parse((string)value);
                        }
                        catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, ex);
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                                {
                                    false,
                                    2
                                });
                            return false;
                        }
                    }
                }
                if (value is int)
                {
                    int num = (int)value;
                    // Any int other than 0 or 1 is out of range and throws below rather than
                    // returning false.
                    if (num == 0 || num == 1)
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                            {
                                true,
                                2
                            });
                        return true;
                    }
                    XMSException ex2 = (XMSException)(object)IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[2]
                    {
                        "XMSC_WMQ_CLONE_SUPPORT",
                        num
                    }, (Exception)null, (object)null);
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, ex2);
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                        {
                            false,
                            3
                        });
                    throw ex2;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new object[2]
                    {
                        false,
                        4
                    });
                return false;
            }
        }

        internal partial class WMQConnTagPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Registers the connection-tag property name for each domain; no keyword table is
            /// used.
            /// </summary>
            public WMQConnTagPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CONNTAG");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CNTAG");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CONNECTION_TAG");
            }

            /// <summary>
            /// A value typed as sbyte[] passes whatever its length or content. Null, strings and
            /// other types return false.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "validate(Object,Object)", new object[2]
                    {
                        value,
                        parent
                    });
                if (value is sbyte[])
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "validate(Object,Object)", new object[2]
                        {
                            true,
                            1
                        });
                    return true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "validate(Object,Object)", new object[2]
                    {
                        false,
                        2
                    });
                return false;
            }
        }
    }
}
