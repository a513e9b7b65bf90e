/*
 * Validates connection factory properties. Each nested class registers the names its property goes
 * by in the admin, short admin and canonical domains. Some classes override Validate to convert a
 * string to an int or bool and range-check it. Others override CrossPropertyValidate to check the
 * property against other properties in the parent context. Validate returns false for input that
 * cannot be parsed or has the wrong type, but throws XMSException when a parsed value is out of
 * range or a certificate store URI is malformed. The cross-property checks read the parent as an
 * XmsPropertyContext: the certificate store properties require a cipher suite, and a cipher suite
 * requires connection mode 1.
 */
using System;
using System.Collections;
using System.Xml.Xsl;
using System.Xml.XPath;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Client.WMQ;
using IBM.XMS.Client.WMQ.Common;

namespace IBM.XMS.Client.WMQ.Factories
{
  public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
  {
    /// <summary>
    /// Adds no Validate override, so values are checked only by the string validator it derives
    /// from; the constructor just registers the three names the receive exit init property goes by.
    /// </summary>
    internal class WMQReceiveExitInitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
    {
      public WMQReceiveExitInitPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "RECEXITINIT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "RCXI");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_RECEIVE_EXIT_INIT");
      }
    }

    /// <summary>
    /// Derives from the queue name validator, but its Validate never calls base.Validate, so only
    /// the integer rules written below apply to the rescan interval.
    /// </summary>
    internal class WMQRescanIntervalPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
    {
      public WMQRescanIntervalPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "RESCANINT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "RINT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_RESCAN_INTERVAL");
      }

      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
        {
          // Each Tr.Exit in this method passes a distinct number, 1 to 4, so a trace shows which
          // return path was taken.
          Tr.Entry(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });
        }

        // A string is converted first so that string and int input share the range check below;
        // the conversion only rebinds the local parameter and does not change the caller's value.
        if (value is string)
        {
          try
          {
            // FormatException and OverflowException are caught. A null string does not reach
            // this line because the is-check fails.
            value = System.Int32.Parse((string)value);
          }
          catch (Exception formatException) when (formatException is FormatException || formatException is OverflowException)
          {
            if (tc.DebugEnabled)
            {
              Tr.Exception(tc, formatException);
            }
            if (tc.EntryEnabled)
            {
              Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
            }
            // An unparseable string such as "abc", or one beyond int range such as "3000000000",
            // returns false here rather than throwing.
            return false;
          }
        }

        if (value is int)
        {
          int intValue = (int)value;
          // Zero is accepted. A negative value, whether passed as an int or parsed from "-5",
          // throws instead of returning false, so callers must handle both outcomes.
          if (intValue < 0)
          {
            XMSException exception = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { "XMSC_WMQ_RESCAN_INTERVAL", intValue }, null, null);
            if (tc.DebugEnabled)
            {
              Tr.Exception(tc, exception);
            }
            if (tc.EntryEnabled)
            {
              Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
            }
            throw exception;
          }

          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
          }
          return true;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
        }
        // Any other type falls through to false, including null, a long or a boxed short, because
        // the is int test matches only a boxed int.
        return false;
      }

    }

    /// <summary>
    /// Only registers names; security exit values are checked by the inherited string validation.
    /// </summary>
    internal class WMQSecurityExitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
    {
      public WMQSecurityExitPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SECEXIT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCX");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SECURITY_EXIT");
      }
    }

    /// <summary>
    /// Only registers names; security exit init values are checked by the inherited string
    /// validation.
    /// </summary>
    internal class WMQSecurityExitInitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
    {
      public WMQSecurityExitInitPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SECEXITINIT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCXI");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SECURITY_EXIT_INIT");
      }
    }

    /// <summary>
    /// Registers only admin and short admin names, with no canonical name, although the exception
    /// below still cites the canonical property name.
    /// </summary>
    internal class WMQSendCheckCountPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQSendCheckCountPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SENDCHECKCOUNT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCC");
      }

      /// <summary>
      /// Follows the same rules as the rescan interval check: "10" and 10 pass, "x", null and
      /// non-int types return false, and -1 throws.
      /// </summary>
      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });
        }

        if (value is string)
        {
          try
          {
            value = System.Int32.Parse((string)value);
          }
          catch (Exception formatException) when (formatException is FormatException || formatException is OverflowException)
          {
            if (tc.DebugEnabled)
            {
              Tr.Exception(tc, formatException);
            }
            if (tc.EntryEnabled)
            {
              Tr.Exit(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
            }
            return false;
          }
        }

        if (value is int)
        {
          int intValue = (int)value;
          if (intValue < 0)
          {
            XMSException exception = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { "XMSC_WMQ_SEND_CHECK_COUNT", intValue }, null, null);
            if (tc.DebugEnabled)
            {
              Tr.Exception(tc, exception);
            }
            if (tc.EntryEnabled)
            {
              Tr.Exit(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
            }
            throw exception;
          }

          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
          }
          return true;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
        }
        return false;
      }
    }

    /// <summary>
    /// Only registers names; send exit values are checked by the inherited string validation.
    /// </summary>
    internal class WMQSendExitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
    {
      public WMQSendExitPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SENDEXIT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SDX");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SEND_EXIT");
      }
    }

    /// <summary>
    /// Only registers names; send exit init values are checked by the inherited string validation.
    /// </summary>
    internal class WMQSendExitInitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
    {
      public WMQSendExitInitPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SENDEXITINIT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SDXI");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SEND_EXIT_INIT");
      }
    }

    /// <summary>
    /// Accepts the words YES and NO in the admin domains and the integers 0 and 1 everywhere; the
    /// words are mapped to those integers before the range check.
    /// </summary>
    internal class WMQShareConvAllowedPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQShareConvAllowedPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SHARECONVALLOWED");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCALD");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SHARE_CONV_ALLOWED");

        // One table instance is registered under both admin domains, so the lookup in Validate
        // through the admin key also serves the short admin domain.
        Hashtable canMappings = new Hashtable();
        canMappings["YES"] = 1;
        canMappings["NO"] = 0;

        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, canMappings);
        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, canMappings);

        // Runs only after both tables are registered, so whatever it derives from
        // valueToCanMappings sees the YES and NO entries.
        ReverseValueMappings();
      }

      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "WMQShareConvAllowedPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });
        }

        if (value is string)
        {
          // The conversion used depends on mapperDomain, inherited state set outside this method:
          // the admin-style domains accept only the words, and every other domain expects digits.
          if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
            mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
          {
            Hashtable canMappings = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];

            // Hashtable lookups on string keys are case-sensitive, so "YES" maps to 1, but "yes"
            // or "Yes" returns false at exit 1.
            if (canMappings.ContainsKey(value))
            {
              value = canMappings[value];
            }
            else
            {
              if (tc.EntryEnabled)
              {
                Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.validate(Object,Object)", new Object[] { false, 1 });
              }
              return false;
            }
          }
          else
          {
            try
            {
              // Outside the admin domains the string must be numeric, such as "1"; "YES" fails to
              // parse here and returns false at exit 2.
              value = System.Int32.Parse((string)value);
            }
            catch (Exception formatException) when (formatException is FormatException || formatException is OverflowException)
            {
              if (tc.DebugEnabled)
              {
                Tr.Exception(tc, formatException);
              }
              if (tc.EntryEnabled)
              {
                Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.validate(Object,Object)", new Object[] { false, 2 });
              }
              return false;
            }
          }
        }

        if (value is int)
        {
          int intValue = (int)value;
          // Only 0 and 1 pass; 2 or -1, whether parsed or passed as an int, throws XMSException
          // naming the canonical property.
          if (intValue < 0 || intValue > 1)
          {
            XMSException exception = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { "XMSC_WMQ_SHARE_CONV_ALLOWED", intValue }, null, null);
            if (tc.DebugEnabled)
            {
              Tr.Exception(tc, exception);
            }
            if (tc.EntryEnabled)
            {
              Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.validate(Object,Object)", new Object[] { false, 3 });
            }
            throw exception;
          }

          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.validate(Object,Object)", new Object[] { true, 4 });
          }
          return true;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.Validate(Object,Object)", new Object[] { false, 5 });
        }
        return false;
      }

      /// <summary>
      /// Accepts every parent without reading any property, and always traces exit number 2.
      /// </summary>
      public virtual bool crossPropertyValidate(Object parent)
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "WMQShareConvAllowedPropertyValidator.crossPropertyValidate(Object)", new Object[] { parent });
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.crossPropertyValidate(Object)", new Object[] { true, 2 });
        }

        return true;
      }
    }

    /// <summary>
    /// Registers a table mapping YES and NO to true and false for the admin domains, but Validate
    /// does not read that table and compares strings itself.
    /// </summary>
    internal class WMQSparseSubscriptionsPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQSparseSubscriptionsPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SPARSESUBS");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SSUBS");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SPARSE_SUBSCRIPTIONS");

        Hashtable canMappings = new Hashtable();
        canMappings["YES"] = true;
        canMappings["NO"] = false;

        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, canMappings);
        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, canMappings);

        ReverseValueMappings();
      }

      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "WMQSparseSubscriptionsPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });
        }

        if (value is string)
        {
          // The comparison upper-cases both sides, so "Yes", "TRUE" and "true" all become true;
          // inside the is string test the value is never null.
          if (value != null && ((string)value).ToUpper().Equals("true".ToUpper()) ||
               ((string)value).ToUpper().Equals("YES".ToUpper()))
          {
            value = true;
          }
          else if (value != null && ((string)value).ToUpper().Equals("false".ToUpper()) ||
               ((string)value).ToUpper().Equals("NO".ToUpper()))
          {
            value = false;
          }
        }

        // A string that matches none of the four words stays a string and returns false at exit 2;
        // a bool passed in directly is accepted as it is.
        if (value is bool)
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQSparseSubscriptionsPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
          }
          return true;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQSparseSubscriptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
        }
        return false;
      }
    }

    /// <summary>
    /// Applies the inherited string checks first and then also requires a non-empty value.
    /// </summary>
    internal class WMQSSLCipherSpecPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
    {
      public WMQSSLCipherSpecPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_CIPHER_SPEC");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLCIPHERSPEC");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCPH");
      }

      public override bool Validate(Object value, Object parent)
      {
        // If the inherited string check fails, this returns false at once, without tracing.
        if (!base.Validate(value, parent))
        {
          return false;
        }

        // Convert.ToString returns an empty string for null, so a null or empty value that the
        // base accepted still returns false here.
        if (Convert.ToString(value).Length > 0)
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Accepts a certificate store collection or no value, and does not inspect the collection's
    /// contents.
    /// </summary>
    internal class WMQSSLCertStoresColPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQSSLCertStoresColPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_CERT_STORES_COL");
      }

      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "WMQSSLCertStoresColPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });
        }

        // Any ICollection passes whatever its element type or count, so an empty list is valid.
        if (value is ICollection)
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
          }
          return true;
        }
        else if (value == null)
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
          }
          return true;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
        }
        return false;
      }

      public override bool CrossPropertyValidate(Object parent)
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "WMQSSLCertStoresColPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });
        }

        // Casts parent to XmsPropertyContext. A collection that is set while no cipher suite is
        // set returns false; an unset collection, or one with a cipher suite alongside, passes.
        if (((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CERT_STORES_COL") != null &&
            ((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CIPHER_SUITE") == null)
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
          }
          return false;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
        }
        return true;
      }
    }

    /// <summary>
    /// Checks a space-separated list of LDAP certificate store URIs, each with an optional numeric
    /// port. Any malformed entry throws XMSException; it does not return false.
    /// </summary>
    internal class WMQSSLCertStoresStrPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQSSLCertStoresStrPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_CERT_STORES_STR");
      }

      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "WMQSSLCertStoresStrPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });
        }

        if (value is string)
        {
          if ((string)value != null)
          {
            String ipaddr;
            int pIndex;
            // Entries are split on single spaces, so a leading or doubled space, or an empty input
            // string, yields an empty entry, which fails the protocol check and throws.
            String[] certStoreURIs = ((string)value).Split(' ');
            for (int j = 0; j < certStoreURIs.Length; j++)
            {
              ipaddr = "";
              string certStoreURI = certStoreURIs[j];

              // Check the URI protocol
              if (!(certStoreURI.ToUpper().StartsWith("LDAP://")))
              {
                Hashtable insertions = new Hashtable();
                insertions["XMSC_INSERT_VALUE"] = certStoreURI;
                insertions["XMSC_INSERT_NAME"] = "CertStore URI protocol";
                XMSException exception = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE",
                                                                                               insertions);
                if (tc.DebugEnabled)
                {
                  Tr.Exception(tc, exception);
                }
                throw exception;
              }

              // Check the port and grab the ip
              pIndex = certStoreURI.IndexOf(':', 7);

              // If we have a port
              if (pIndex != -1)
              {
                try
                {
                  // Check if it is a valid port number
                  System.Int32.Parse(certStoreURI.Substring(pIndex + 1));
                  ipaddr = certStoreURI.Substring(7, pIndex - 7);
                }
                catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                {
                  if (tc.DebugEnabled)
                  {
                    Tr.Exception(tc, fe);
                  }
                  Hashtable insertions = new Hashtable();
                  insertions["XMSC_INSERT_VALUE"] = certStoreURI;
                  insertions["XMSC_INSERT_NAME"] = "CertStore URI port";
                  XMSException exception = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE",
                                                                                                 insertions);
                  if (tc.DebugEnabled)
                  {
                    Tr.Exception(tc, exception);
                  }
                  throw exception;
                }
              }
              else
              {
                ipaddr = certStoreURI.Substring(7);
              }
              if (ipaddr.Length <= 0)
              {
                Hashtable insertions = new Hashtable();
                insertions["XMSC_INSERT_VALUE"] = certStoreURI;
                insertions["XMSC_INSERT_NAME"] = "CertStore URI port";
                XMSException exception = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE",
                                                                                               insertions);
                if (tc.DebugEnabled)
                {
                  Tr.Exception(tc, exception);
                }
                throw exception;
              }
            }
          }

          // Reached only when every entry has passed; any bad entry has already thrown.
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
          }
          return true;
        }
        else if (value == null)
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
          }
          return true;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
        }
        return false;
      }

      public override bool CrossPropertyValidate(Object parent)
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "WMQSSLCertStoresStrPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });
        }

        // Mirrors the collection form: a store string that is set while no cipher suite is set
        // returns false.
        if (((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CERT_STORES_STR") != null &&
            ((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CIPHER_SUITE") == null)
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
          }
          return false;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
        }
        return true;
      }
    }

    /// <summary>
    /// Inherits the string checks for the cipher suite and adds a rule tying it to the connection
    /// mode.
    /// </summary>
    internal class WMQSSLCipherSuitePropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
    {
      public WMQSSLCipherSuitePropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLCIPHERSUITE");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCPHS");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_CIPHER_SUITE");
      }

      public override bool CrossPropertyValidate(Object parent)
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "WMQSSLCipherSuitePropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });
        }

        // A cipher suite that is set requires XMSC_WMQ_CONNECTION_MODE to read as 1, and any other
        // mode returns false. When the suite is unset, && short-circuits, so the mode is not read
        // at all.
        if (((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CIPHER_SUITE") != null &&
            ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") != 1)
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "WMQSSLCipherSuitePropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
          }
          return false;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WMQSSLCipherSuitePropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
        }
        return true;
      }
    }
  }
}
