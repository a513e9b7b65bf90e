/*
 * Defines property validators nested in WmqConnectionFactory. Every one registers its property
 * under admin, short admin and canonical names, and some also register a table from admin keywords
 * to canonical values. Validate checks one value: strings are parsed or looked up, numbers outside
 * a checked range raise an XMSException, and unsupported types return false. The
 * CrossPropertyValidate overrides for FIPS, peer name and reset count fail when their setting is
 * present but XMSC_WMQ_SSL_CIPHER_SUITE is null, so they read both values from the parent property
 * context. Any value Validate converts stays in its local parameter; the caller gets only the bool
 * or the exception.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Provider;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;

#nullable disable warnings

namespace IBM.XMS.Client.WMQ.Factories
{
  public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
  {

    #region class WMQSSLFipsRequiredPropertyValidator
    /// <summary>
    /// Validator for a yes/no setting that accepts a bool, true/false or YES/NO text, or null, and
    /// cross-checks it against the cipher suite property.
    /// </summary>
    internal class WMQSSLFipsRequiredPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQSSLFipsRequiredPropertyValidator(int domain) : base(domain)
      {
        // Registers the same property under the admin, short admin and canonical naming domains.
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLFIPSREQUIRED");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SFIPS");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_FIPS_REQUIRED");

        // One table object serves both admin domains, mapping the keywords YES and NO to the
        // canonical booleans true and false.
        Hashtable adminValues = new Hashtable();
        adminValues["YES"] = true;
        adminValues["NO"] = false;

        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, adminValues);
        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, adminValues);

        // Runs after both tables are added, so it sees the admin and short admin entries.
        ReverseValueMappings();
      }

      /// <summary>
      /// Returns true for a bool or null and false for anything else. Strings are first turned into
      /// bools by a case-insensitive match, so "yes", "True" and "NO" pass while "1" or "on" stay
      /// strings and fail.
      /// </summary>
      public override bool Validate(Object value, Object parent)
      {
        // The second element of each exit trace array numbers the branch taken, 1 to 3 here, so a
        // trace shows which return path ran.
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

        if (value is String)
        {
          // Both sides are upper-cased, so Boolean.TrueString ("True") becomes "TRUE" and any
          // casing of true or yes matches.
          if (((String)value).ToUpper().Equals((Boolean.TrueString).ToUpper()) ||
             ((String)value).ToUpper().Equals("YES"))
          {
            value = true;
          }
          else if (((String)value).ToUpper().Equals((Boolean.FalseString).ToUpper()) ||
             ((String)value).ToUpper().Equals("NO"))
          {
            value = false;
          }
        }

        // A string that matched above is now a bool and returns true here; an unmatched string
        // skips both branches below and returns false.
        if (value is Boolean)
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { true, 1});
          return true;
        }
        else if (value == null)
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { true, 2});
          return true;
        }
        else
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { false, 3});
          return false;
        }
      } // Validate

      ///<summary><p>Performs cross-property checks</p></summary>
      public override bool CrossPropertyValidate(Object parent)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQSSLFipsRequiredPropertyValidator.CrossPropertyValidate(Object)", new Object[] {parent});

        // Fails only when FIPS is required and no cipher suite object is stored. The parent must
        // be an XmsPropertyContext, or the cast throws InvalidCastException. Example: FIPS true
        // with a null cipher suite returns false; FIPS false with no cipher suite returns true.
        if (((XmsPropertyContext)parent).GetBooleanProperty("XMSC_WMQ_SSL_FIPS_REQUIRED") &&
            ((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CIPHER_SUITE") == null)
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
          return false;
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
         return true;
      } // CrossPropertyValidate

    } // Class WMQSSLFipsRequiredPropertyValidator
    #endregion WMQSSLFipsRequiredPropertyValidator

    #region class WMQSSLPeerNamePropertyValidator
    /// <summary>
    /// Peer name validator with no value table, so text is checked only for its type, never mapped.
    /// </summary>
    internal class WMQSSLPeerNamePropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQSSLPeerNamePropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLPEERNAME");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SPEER");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_PEER_NAME");
      }

      ///<summary><p>Performs cross-property checks</p></summary>
      public override bool CrossPropertyValidate(Object parent)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQSSLPeerNamePropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

        // A peer name set without a cipher suite makes the combination invalid; a null peer name
        // always passes, whatever the cipher suite.
        if (((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_PEER_NAME") != null &&
            ((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CIPHER_SUITE") == null)
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQSSLPeerNamePropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
          return false;
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "WMQSSLPeerNamePropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
        return true;
      } // CrossPropertyValidate

      /// <summary>
      /// No tracing here. Null and any string, including the empty string, return true; every other
      /// type returns false. The string content is not checked.
      /// </summary>
      public override bool Validate(Object value, Object propContext)
      {
        if (value == null)
          return true;
        if (!(value is String))
          return false;
        return true;
      }

    } // Class WMQSSLPeerNamePropertyValidator
    #endregion WMQSSLPeerNamePropertyValidator

    #region class WMQSSLResetCountPropertyValidator
    /// <summary>
    /// Validator for the reset count, an int that must lie between 0 and 999,999,999 inclusive.
    /// </summary>
    internal class WMQSSLResetCountPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQSSLResetCountPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLRESETCOUNT");
        domainNames.Add (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SRC");
        domainNames.Add (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_KEY_RESETCOUNT");
      }

      /// <summary>
      /// Two failure modes: text that does not parse returns false, while a parsed or supplied int
      /// outside the range throws an XMSException. Callers must handle both.
      /// </summary>
      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

        if (value is String)
        {
          try
          {
            // Int32.Parse uses the current culture. "12345" becomes 12345, "abc" raises
            // FormatException and "99999999999" raises OverflowException; the catch below turns
            // both exceptions into a false result.
            value = Int32.Parse ((String)value);
          }
          catch (Exception e) when (e is FormatException || e is OverflowException)
          {
            if (tc.DebugEnabled)
              Tr.Exception(tc, e);

            if (tc.EntryEnabled)
              Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] {false, 1});
            return false;
          }
        }

        // Only a boxed int qualifies; a boxed long or short is not an int here and falls through
        // to false.
        if (value is int)
        {
          int val = (Int32)value;
          // Worked limits: 0 and 999999999 pass, while -1 and 1000000000 throw. The exception
          // names the property and the rejected value.
          if(val < 0 || val > 999999999)
          {
            XMSException iX = (XMSException) XMSErrUtils.NewException (typeof (XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { "XMSC_WMQ_SSL_KEY_RESETCOUNT", val }, null, null);
            
            if (tc.DebugEnabled)
              Tr.Exception(tc, iX);

            if (tc.EntryEnabled)
              Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] {false, 2});
            throw iX;
          }

          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] {true, 3});
          return true;
        }

        // Null is accepted as unset.
        if (value == null)
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] {true, 4});
          return true;
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] {false, 5});
        return false;
      } // Validate


      ///<summary><p>Performs cross-property checks</p></summary>
      public override bool CrossPropertyValidate(Object parent)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQSSLResetCountPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

        // The stored count is compared with 0, so a count of zero never needs a cipher suite,
        // while any nonzero count without one fails.
        if (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_SSL_KEY_RESETCOUNT") != 0 &&
            ((XmsPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CIPHER_SUITE") == null)
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
          return false;
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
        return true;
      } // CrossPropertyValidate
    } // Class WMQSSLResetCountPropertyValidator
    #endregion WMQSSLResetCountPropertyValidator

    #region class WMQStatusRefreshIntervalPropertyValidator
    /// <summary>
    /// Validator for the status refresh interval, a plain int with no keyword table and no
    /// cross-property check.
    /// </summary>
    internal class WMQStatusRefreshIntervalPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQStatusRefreshIntervalPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "STATREFRESHINT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SRI");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_STATUS_REFRESH_INTERVAL");
      }

      /// <summary>
      /// Unlike the reset count validator, this one does not accept null: null is neither string
      /// nor int, so it reaches the final false.
      /// </summary>
      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

        if (value is String)
        {
          try
          {
            // Parse failures return false rather than throwing; only a parsed value below -1
            // reaches the exception below.
            value = Int32.Parse((String)value);
          }
          catch (Exception e) when (e is FormatException || e is OverflowException)
          {
            if (tc.DebugEnabled)
              Tr.Exception(tc, e);

            if (tc.EntryEnabled)
              Tr.Exit(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
            return false;
          }
        }

        if (value is int)
        {
          int val = (Int32)value;
          // The test rejects only values below -1: the first clause lets -1 through and the second
          // lets 0 or more through. So -1, 0 and 5000 pass, and -2 throws.
          if (val != -1 && val < 0)
          {
            XMSException iX = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { "XMSC_WMQ_STATUS_REFRESH_INTERVAL", val }, null, null);

            if (tc.DebugEnabled)
              Tr.Exception(tc, iX);

            if (tc.EntryEnabled)
              Tr.Exit(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
            throw iX;
          }

          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
          return true;
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
        return false;
      } // Validate
    } // Class WMQStatusRefreshIntervalPropertyValidator
    #endregion WMQStatusRefreshIntervalPropertyValidator

    #region class WMQSubscriptionStorePropertyValidator
    /// <summary>
    /// Validator for the subscription store, whose three admin keywords map to the ints 0 to 2.
    /// </summary>
    internal class WMQSubscriptionStorePropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQSubscriptionStorePropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SUBSTORE");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SS");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SUBSCRIPTION_STORE");

        // MIGRATE, QUEUE and BROKER map to 2, 0 and 1, and the range check in Validate accepts
        // exactly these three values.
        Hashtable adminValues = new Hashtable();
        adminValues["MIGRATE"] = 2;
        adminValues["QUEUE"]   = 0;
        adminValues["BROKER"]  = 1;

        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, adminValues);
        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, adminValues);

        ReverseValueMappings();
      }

      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

        if (value is String)
        {
          // mapperDomain decides how text is read: the admin and short admin domains treat it as a
          // keyword, and any other domain treats it as a number.
          if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
              mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
          {
            // Always reads the admin table, which is the same Hashtable object registered for
            // short admin, so both domains share the keywords. Hashtable string keys are
            // case-sensitive, so "queue" is not found and returns false.
            Hashtable adminMap = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
            if (adminMap.ContainsKey(value))
            {
              // Unboxes the stored int, so "BROKER" becomes 1.
              value = (int)adminMap[value];
            }
            else
            {
              if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
              return false;
            }
          }
          else
          {
            try
            {
              // In other domains "2" becomes 2. Text that does not parse returns false rather than
              // throwing.
              value = Int32.Parse((String)value);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
              if (tc.DebugEnabled)
                Tr.Exception(tc, e);

              if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
              return false;
            }
          }
        }

        // Both the keyword path and the numeric path meet here.
        if (value is int)
        {
          int val = (Int32)value;
          // For example, "3" in the canonical domain parses to 3 and throws, as does a supplied
          // int of -1. Keyword results are always 0 to 2 and pass.
          if (val < 0 || val > 2)
          {
            XMSException iX = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { "XMSC_WMQ_SUBSCRIPTION_STORE", val }, null, null);

            if (tc.DebugEnabled)
              Tr.Exception(tc, iX);

            if (tc.EntryEnabled)
              Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
            throw iX;
          }

          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
          return true;
        }

        // Null and other types end here with false.
        if (tc.EntryEnabled)
          Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
        return false;
      } // Validate

    } // Class WMQSubscriptionStorePropertyValidator
    #endregion WMQSubscriptionStorePropertyValidator

    #region class WMQSyncpointAllGetsPropertyValidator
    /// <summary>
    /// Sets only names and a YES/NO table; Validate and any cross-property check come from
    /// WmqBooleanPropertyValidator.
    /// </summary>
    internal class WMQSyncpointAllGetsPropertyValidator : WmqStandardValidators.WmqBooleanPropertyValidator
    {
      public WMQSyncpointAllGetsPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SYNCPOINTALLGETS");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SPAG");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SYNCPOINT_ALL_GETS");

        // The same YES/NO table object serves both admin domains.
        Hashtable adminValues = new Hashtable();
        adminValues["YES"] = true;
        adminValues["NO"] = false;

        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, adminValues);
        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, adminValues);

        ReverseValueMappings();
      }


    } // Class WMQSyncpointAllGetsPropertyValidator
    #endregion WMQSyncpointAllGetsPropertyValidator

    #region class WMQTargetClientMatchingPropertyValidator
    /// <summary>
    /// Its canonical name is "targetClient" rather than an XMSC_ name, so lookups by canonical key
    /// must use that exact string.
    /// </summary>
    internal class WMQTargetClientMatchingPropertyValidator : WmqStandardValidators.WmqBooleanPropertyValidator
    {
      public WMQTargetClientMatchingPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TARGCLIENTMATCHING");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TCM");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "targetClient");

        Hashtable adminValues = new Hashtable();
        adminValues["YES"] = true;
        adminValues["NO"] = false;

        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, adminValues);
        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, adminValues);

        ReverseValueMappings();
      }
    } // Class WMQTargetClientMatchingPropertyValidator
    #endregion WMQTargetClientMatchingPropertyValidator

    #region class WMQTemporaryModelPropertyValidator
    /// <summary>
    /// Queue-name rules come from WmqQueueNamePropertyValidator; this class adds its three names
    /// and entry/exit tracing.
    /// </summary>
    internal class WMQTemporaryModelPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
    {
      public WMQTemporaryModelPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TEMPMODEL");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TM");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_TEMPORARY_MODEL");
      }

      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQTemporaryModelPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

        // Returns the base result unchanged; any exception the base throws passes through without
        // the exit trace.
        bool rc = base.Validate(value, parent);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "WMQTemporaryModelPropertyValidator.Validate(Object,Object)", new Object[] { rc });
        return rc;
      } // Validate
    } // Class WMQTemporaryModelPropertyValidator
    #endregion WMQTemporaryModelPropertyValidator

    #region class WMQTempTopicPrefixPropertyValidator
    /// <summary>
    /// Validator for the temporary topic prefix, which rejects text containing topic wildcard or
    /// separator characters.
    /// </summary>
    internal class WMQTempTopicPrefixPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQTempTopicPrefixPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TEMPTOPICPREFIX");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TTP");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_TEMP_TOPIC_PREFIX");
      }

      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

        // Only strings are examined; null and other types fall to the final false.
        if (value is String)
        {
          // The pattern matches any string that contains at least one '#', '+', '/', '*' or '?'
          // anywhere. So "SALES" passes, while "SALES/" or "A+B" throws. The empty string contains
          // none of these and passes. A new Regex is built on every call.
          Regex topicFragRE =
            new Regex(".*((#+)|(\\++)|(/+)|(\\*+)|(\\?+)).*");

          // A match is an error that throws, not a false result, so callers see an XMSException
          // naming the property and the text.
          if (topicFragRE.IsMatch((String)value))
          {
            XMSException iX = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { "XMSC_WMQ_TEMP_TOPIC_PREFIX", value }, null, null);

            if (tc.DebugEnabled)
              Tr.Exception(tc, iX);

            if (tc.EntryEnabled)
              Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
            throw iX;
          }
          
          if (tc.EntryEnabled)
            Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
          return true;
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
        return false;
      } // Validate

    } // Class WMQTempTopicPrefixPropertyValidator
    #endregion WMQTempTopicPrefixPropertyValidator

    #region class WMQTempQPrefixPropertyValidator
    /// <summary>
    /// Validator for the temporary queue prefix: empty, or 2 to 33 characters ending in '*'.
    /// </summary>
    internal class WMQTempQPrefixPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public WMQTempQPrefixPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TEMPQPREFIX");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TQP");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_TEMP_Q_PREFIX");
      }

      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

        // Null is replaced by the empty string, so an unset prefix takes the same accepted path as
        // "".
        if (value == null)
        {
          value = "";
        }

        if (value is String)
        {
          String valueS = (String)value;
          try
          {
            // The empty string returns true before any length or suffix test.
            if (valueS == null || valueS.Equals(""))
            {
              if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
              return true;
            }

            int length = 0;
            length = valueS.Length;

            // Substring(Length - 1, Length - (Length - 1)) reduces to Substring(Length - 1, 1),
            // the last character. A non-empty prefix must be 2 to 33 characters and end in '*':
            // "AMQ.*" passes, "*" is too short, "AMQ." lacks the star, and a 34-character value
            // throws.
            if (length < 2 ||
              length > 33 ||
              (!(valueS.Substring(valueS.Length - 1, valueS.Length - (valueS.Length - 1)).Equals("*"))))
            {
              String valueS2 = valueS;

              if (valueS2 == null)
                valueS2 = "<null>";

              // The exception carries the property name and the rejected text.
              XMSException iX = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { "XMSC_WMQ_TEMP_Q_PREFIX", valueS2 }, null, null);

              if (tc.DebugEnabled)
                Tr.Exception(tc, iX);


              throw iX;
            }

            if (tc.EntryEnabled)
              Tr.Exit(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
            return true;
          }
          catch (XMSException xmse)
          {
            if (tc.DebugEnabled)
              Tr.Exception(tc, xmse);

            if (tc.EntryEnabled)
              Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
            throw;
          }
        }

        // Non-string values such as an int return false; null never gets here because it was
        // turned into "".
        if (tc.EntryEnabled)
          Tr.Exit(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
        return false;
      } // Validate

    } // Class WMQTempQPrefixPropertyValidator
    #endregion WMQTempQPrefixPropertyValidator

    #region class WMQConnectionModePropertyValidator
    internal partial class WMQConnectionModePropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      /// <summary>
      /// This part of the partial class registers only the three names and the keyword table, and
      /// defines no Validate override.
      /// </summary>
      public WMQConnectionModePropertyValidator(int domain) : base(domain)
      {
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CONNECTION_MODE");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TRANSPORT");
        domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TRAN");

        // Keyword codes: BIND 0, CLIENT 1, DIRECT 2, DIRECTHTTP 4, UNMANAGED 5,
        // BINDINGS_THEN_CLIENT 8. The codes are not contiguous, so no keyword maps to 3, 6 or 7.
        Hashtable adminValues = new Hashtable();
        adminValues["CLIENT"]                 = 1;
        adminValues["BIND"]                   = 0;
        adminValues["DIRECT"]                 = 2;
        adminValues["DIRECTHTTP"]             = 4;
        adminValues["BINDINGS_THEN_CLIENT"]   = 8;
        adminValues["UNMANAGED"]              = 5;

        // The admin and short admin domains share this one table, so both accept the same
        // keywords.
        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, adminValues);
        valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, adminValues);

        ReverseValueMappings();
      } //Constructor
   } // Class WMQConnectionModePropertyValidator
    #endregion
  }
}
