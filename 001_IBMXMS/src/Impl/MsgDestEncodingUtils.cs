/*
 * Converts a destination's properties to a compact byte form and rebuilds a queue or topic
 * destination from those bytes. GetInstance creates one shared encoder each for the WPM and WMQI
 * connection types. The constructor runs LoadProperties and LoadAndValidate, which fill a table of
 * property names (long name, short name, XMS name, default) and, for some properties, a table of
 * permitted values with their short forms; each property is checked against PropertyMapper first.
 * GetMessageRepresentationFromDest maps a destination's properties to native names, packs delivery
 * mode, priority and time to live into a two- or ten-byte header, then appends every non-default
 * property as a length-prefixed name and value. GetDestinationFromMsgRepresentation reverses this
 * through DecodeBasicInfo, DecodeDestProperties and SetDestinationProperty.
 */
using System;
using System.Collections;

using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// <p><code>MsgDestEncodingUtils</code> converts a destination into its compact
  /// byte representation for use in a message and back again.</p>
  /// 
  /// <ul>
  /// <li>The first byte holds the destination type (queue or topic) in its upper
  /// 4 bits and the delivery mode in its lower 4 bits.</li>
  /// 
  /// <li>The second byte holds the priority in its upper 4 bits and a flag in its
  /// lower 4 bits telling whether the timeToLive follows in the next 8 bytes.</li>
  /// 
  /// <li>Each other property is written either with its short name or, where no
  /// short name is known, with the <code>*</code> prefix and its full name, followed
  /// by the length and the value. Properties holding their default value are left out.</li>
  /// </ul>
  /// 
  /// <p>The UTF-8 encoding is used for all names and values.</p>
  /// 
  /// <p>Subclasses extend the encoding rules by overriding <code>LoadProperties()</code>
  /// and calling <code>LoadPropertyInfo()</code> for each property to be handled.</p>
  /// </summary>
  internal class MsgDestEncodingUtils : IMessageDestEncodingUtils
  {
    /// <summary>
    /// The '*' marker has two jobs. As the first byte of a record it means a full property name
    /// follows. As the first character of a value it means the value is plain ToString text, to be
    /// parsed back by the property's native type. For this reason no short name and no short value
    /// form may start with it.
    /// </summary>
    private const string DEFAULT_ENCODING_PREFIX = "*";
    /// <summary>
    /// One-byte array holding the marker character, added as-is to the output list when a property
    /// has no short name.
    /// </summary>
    private static readonly byte[] DEFAULT_ENCODING_BYTES
      = { (byte) DEFAULT_ENCODING_PREFIX[0] };

    /// <summary>
    /// The destination type sits in the upper nibble of the first header byte. Decoding reads an
    /// upper nibble of 0 as a queue and any other upper nibble as a topic.
    /// </summary>
    private const byte QUEUE_TYPE = 0;
    private const byte TOPIC_TYPE = 0x10;

    /// <summary>
    /// Delivery mode sits in the lower nibble of the first header byte. DecodeBasicInfo turns these
    /// three codes into DeliveryMode values -2, 2 and 1.
    /// </summary>
    private const byte DM_NOT_SET = 0;
    private const byte DM_PERSISTENT = 1;
    private const byte DM_NON_PERSISTENT = 2;

    /// <summary>
    /// Priority sits in the upper nibble of the second header byte, and an upper nibble of 15 means
    /// no priority. An encoded priority of 15 therefore reads back as unset.
    /// </summary>
    private const byte PRIORITY_NOT_SET = 0xF0;

    /// <summary>
    /// Lower nibble of the second header byte. TTL_SET means eight big-endian time-to-live bytes
    /// follow at offsets 2 to 9.
    /// </summary>
    private const byte TTL_NOT_SET = 0;
    private const byte TTL_SET = 1;

    private const string ENCODING = "UTF-8";
  
    /// <summary>
    /// Created on first request by GetInstance and returned on every later call for the same
    /// connection type.
    /// </summary>
    private static MsgDestEncodingUtils wpmDestEncoder;
    private static MsgDestEncodingUtils wmqiDestEncoder;
      
    /// <summary>
    /// Empty array used only as an identity marker. LoadPropertyInfo compares permittedValues to it
    /// by reference, and the value maps find it again through ArrayList.Contains. Because arrays
    /// compare by reference under Equals, no other empty array matches it.
    /// </summary>
    private static readonly object[] ANY_STRING = new object[] {};

    /// <summary>
    /// All entry, exit and debug tracing in the class goes through this component, guarded each
    /// time by Tr.IsEntryEnabled or Tr.IsDebugEnabled.
    /// </summary>
    private static readonly TraceComponent tc
          = Tr.Register(typeof(MsgDestEncodingUtils),
                  "XmsExternal",
                  "amqmxmsstd.NLS.CWSIAXMSMessages");

    /// <summary>
    /// Holds one row per property accepted by LoadPropertyInfo: long name, short name, XMS name and
    /// default value. Lookups here return the first matching row.
    /// </summary>
    private BiDirectionalMapping propertyNames_ = null;
    /// <summary>
    /// Keyed by long name, each entry is a BiDirectionalMapping of permitted long values to short
    /// forms, or the ANY_STRING marker map. Properties loaded without permitted values have no
    /// entry here, and their values fall back to the '*' text encoding.
    /// </summary>
    private IDictionary propertyValues_ = null;
    /// <summary>
    /// Cache from long property name to native Type, filled by GetNativePropertyType.
    /// LoadAndValidate seeds it for the three name properties.
    /// </summary>
    private IDictionary propertyTypes_ = null;

    /// <summary>
    /// UTF-8 codec used for every name and value, both when encoding and when decoding.
    /// </summary>
    private System.Text.Encoding encoding_;

    // The connection type so that any PropertyMapping for getting the native
    // property type will work correctly
    private ConnectionType connectionType_ = ConnectionType.WPM;

    /// <summary>
    /// The WMQI type gets a WmqiDestEncodingUtils instance in place of this class. Any other
    /// ConnectionType value matches no case, so destEncoder stays null and the caller gets null. If
    /// construction throws, the static field is not assigned and the next call tries again.
    /// </summary>
    internal static MsgDestEncodingUtils GetInstance(ConnectionType connectionType)
    {
      MsgDestEncodingUtils destEncoder = null;
      switch (connectionType)
      {
        case ConnectionType.WPM:
          if (wpmDestEncoder == null)
          {
            wpmDestEncoder =
              new MsgDestEncodingUtils(ConnectionType.WPM);
          }
          destEncoder = wpmDestEncoder;
          break;
        case ConnectionType.WMQI:
          if (wmqiDestEncoder == null)
          {
            wmqiDestEncoder = new WmqiDestEncodingUtils();
          }
          destEncoder = wmqiDestEncoder;
          break;
      }
      return destEncoder;
    }

    /// <summary>
    /// Four parallel lists kept in step, so index i of each list describes one entry. Lookups are
    /// linear IndexOf or Contains searches using Equals. When keys repeat, the first row added
    /// wins. An unknown key gives null rather than an exception.
    /// </summary>
    private class BiDirectionalMapping
    {
      private ArrayList shortKeys_;
      private ArrayList longKeys_;
      private ArrayList xmsKeys_;
      private ArrayList defaults_;

      public BiDirectionalMapping()
      {
        shortKeys_ = new ArrayList();
        longKeys_ = new ArrayList();
        xmsKeys_ = new ArrayList();
        defaults_ = new ArrayList();
      }

      /// <summary>
      /// Appends to all four lists together, with no duplicate check, so every index stays aligned
      /// across the lists.
      /// </summary>
      public void PutEntry(
          Object longKey,
          Object shortKey,
          Object xmsKey,
          Object defaultValue)
      {
        longKeys_.Add(longKey);
        shortKeys_.Add(shortKey);
        xmsKeys_.Add(xmsKey);
        defaults_.Add(defaultValue);
      }

      /// <summary>
      /// Finds the row of longKey and returns the short key at the same index. For example, with
      /// the row ("AlwaysOn", "N"), the key "AlwaysOn" gives "N".
      /// </summary>
      public Object GetShortKeyFromLong(
          Object longKey)
      {
        Object shortKey = null;
        int index = longKeys_.IndexOf(longKey);
        if (index != -1)
        {
          shortKey = shortKeys_[index];
        }
        return shortKey;
      }

      /// <summary>
      /// Mirror of GetShortKeyFromLong. With the same row, "N" gives "AlwaysOn".
      /// </summary>
      public Object GetLongKeyFromShort(
          Object shortKey)
      {
        Object longKey = null;
        int index = shortKeys_.IndexOf(shortKey);
        if (index != -1)
        {
          longKey = longKeys_[index];
        }
        return longKey;
      }

      /// <summary>
      /// Returns null both for an unknown key and for a row stored with no default, and callers
      /// cannot tell the two apart.
      /// </summary>
      public Object GetDefaultFromLongKey(
          Object longKey)
      {
        Object defaultValue = null;
        int index = longKeys_.IndexOf(longKey);
        if (index != -1)
        {
          defaultValue = defaults_[index];
        }
        return defaultValue;
      }

      public bool ContainsLongKey(Object longKey)
      {
        return longKeys_.Contains(longKey);
      }

      public bool ContainsShortKey(Object shortKey)
      {
        return shortKeys_.Contains(shortKey);
      }
    }

    /// <summary>
    /// LoadAndValidate must finish before the encoder can be used. An XMSException from any
    /// property check escapes the constructor, so no instance is produced.
    /// </summary>
    internal MsgDestEncodingUtils(ConnectionType connectionType)
    {
      try
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Entry(tc, "ctor()");
        }

        connectionType_ = connectionType;

        LoadAndValidate();
        // The arguments (false, true) mean no byte order mark, and invalid byte sequences throw
        // during decoding instead of being replaced.
        encoding_ = new System.Text.UTF8Encoding(false, true);
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "ctor()");
        }
      }
    }

    /// <summary>
    /// Virtual hook for connection-specific properties. It runs inside the base constructor through
    /// LoadAndValidate, so an override executes before any subclass constructor body. The arguments
    /// to LoadPropertyInfo are, in order: long name, XMS name, short name, default, permitted
    /// values and short forms. Every name passed must be known to PropertyMapper for
    /// connectionType_, or construction fails.
    /// </summary>
    internal virtual void LoadProperties()
    {
      // WPM encoded properties
      LoadPropertyInfo("priority",
          "priority",                                                // XMS name
          "pr",
          MessageDefaults.DefaultPriority,      // Default value
          null,
          null);

      LoadPropertyInfo("timeToLive",
          "timeToLive",                                              // XMS name
          "tl",
          MessageDefaults.DefaultTimeToLive,// Default value
          null,
          null);

      // GetEncodedBasicInfo takes deliveryMode, priority and timeToLive out of the property set
      // before the record loop, so these three travel in the header. Their rows still supply
      // defaults and let GetLongPropertyName map "pr", "tl" and "dm" when decoding.
      LoadPropertyInfo("deliveryMode",
          "deliveryMode",                                            // XMS name
          "dm",
          "Application", // Default value
          null,
          null);

      // Maps "AlwaysOff" to "F" and "AlwaysOn" to "N". The default "AsConnection" is never written
      // because it equals the default. Any other value makes ShortenValueEncoding throw while
      // encoding.
      LoadPropertyInfo("readAhead",
          "XMSC_WPM_READ_AHEAD",                                     // XMS name
          "ra",
          "AsConnection",            // Default value
          new object[] {"AlwaysOff",                  // Permitted values
                        "AlwaysOn"},
          new String[] {"F",                              // Short forms
                        "N" });
    }

    /// <summary>
    /// Builds fresh tables and loads every property. A failure on any property aborts the whole
    /// load.
    /// </summary>
    private void LoadAndValidate()
    {
      try
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Entry(tc, "LoadAndValidate()");
        }

        propertyNames_ = new BiDirectionalMapping();
        propertyValues_ = new Hashtable();

        propertyTypes_ = new Hashtable();

        // Connection-specific rows go in first. Because lookups return the first matching row,
        // those rows take precedence over the rows added below if they reuse a name.
        LoadProperties();

        // Seeding the type cache lets the three LoadPropertyInfo calls below pass
        // GetNativePropertyType without asking PropertyMapper. It also makes their values decode
        // as plain strings, so these entries must come before those calls.
        propertyTypes_["topicName"]  = typeof(System.String);
        propertyTypes_["topicSpace"] = typeof(System.String);

        propertyTypes_["queueName"] = typeof(System.String);

        // With no default, only a null value counts as default and is skipped. Any present value
        // is encoded, and ANY_STRING writes it as raw text without the '*' prefix.
        LoadPropertyInfo("topicName",
            "topicName",
            "tn",
            null,           // No default value
            ANY_STRING,     // Accepts any string
            null);

        // A topic space equal to "Default.Topic.Space" is left out of the encoding.
        LoadPropertyInfo("topicSpace",
            "topicSpace",                                 // XMS name
            "ts",
            "Default.Topic.Space",          // Default value
            ANY_STRING,                       // Accepts any string
            null);

        LoadPropertyInfo("queueName",
            "queueName",
            "qn",
            null,           // No default value
            ANY_STRING,     // Accepts any string
            null);
      }
      catch (XMSException xmse)
      {
        if(Tr.IsDebugEnabled(tc))
          Tr.Debug(tc, "LoadAndValidate(): Caught exception: " + xmse );
        throw;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "LoadAndValidate()");
        }
      }
    }

    /// <summary>
    /// Returns null when the property has no value map, and GetShortPropertyValue then falls back
    /// to the '*' encoding. For an ANY_STRING map it returns propVal.ToString() unchanged. For an
    /// enumerated map it returns the short form, so readAhead "AlwaysOff" gives "F". A value not in
    /// an enumerated map throws XMSException.
    /// </summary>
    private String ShortenValueEncoding(String longPropertyName,
                                              Object propVal)
    {
      try

      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Entry(tc, "ShortenValueEncoding()");
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "ShortenValueEncoding(): longPropertyName = " 
                       + longPropertyName);
          Tr.Debug(tc, "ShortenValueEncoding():          propVal = "
                       + propVal);
        }

        String shortValue = null;
        BiDirectionalMapping map = (BiDirectionalMapping)propertyValues_[longPropertyName];
        if (map != null)
        {
          // The marker row is checked first, so a free-text property never reaches the enumerated
          // lookup.
          if (map.ContainsLongKey(ANY_STRING))
          {
            if (Tr.IsDebugEnabled(tc))
            {
              Tr.Debug(tc, "ShortenValueEncoding(): ANY_STRING is allowed for this property.");
            }
            shortValue = propVal.ToString();
          }
          else if (map.ContainsLongKey(propVal))
          {
            if (Tr.IsDebugEnabled(tc))
            {
              Tr.Debug(tc, "ShortenValueEncoding(): The mapping contains " + propVal);
            }
            // Find the shortform.
            shortValue = (String)map.GetShortKeyFromLong(propVal);
          }
          else
          {
            throw XMSErrUtils.NewException(typeof(XMSException),
              "INTERNAL_ERROR_CWSIA0362",
              new Object[] { "MsgDestEncodingUtilsImpl.ShortenValueEncoding#1",
              longPropertyName, propVal },
              null,
              this,
              tc,
              "XMS_IMPL_23");
          }
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "ShortenValueEncoding(): Returns: " + shortValue);
        }

        return shortValue;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "ShortenValueEncoding()");
        }
      }
    }

    /// <summary>
    /// Inverse of ShortenValueEncoding: readAhead "N" gives "AlwaysOn", and ANY_STRING properties
    /// return the text as given. A property with no value map yields null. GetLongPropertyValue
    /// calls this only for values that do not start with '*'.
    /// </summary>
    private Object LengthenValueEncoding(String longPropertyName,
                                               String shortForm)
    {
      try
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Entry(tc, "LengthenValueEncoding()");
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "LengthenValueEncoding(): longPropertyName = "
                       + longPropertyName);
          Tr.Debug(tc, "LengthenValueEncoding():        shortForm = "
                       + shortForm);
        }

        Object longValue = null;
        BiDirectionalMapping map = (BiDirectionalMapping)propertyValues_[longPropertyName];

        if (map != null)
        {
          // ANY_STRING sits on both sides of the marker row, so the same Contains test works in
          // this direction.
          if (map.ContainsShortKey(ANY_STRING))
          {
            if (Tr.IsDebugEnabled(tc))
            {
              Tr.Debug(tc, "LengthenValueEncoding(): This property can be set to ANY_STRING");
            }
            longValue = shortForm;
          }
          else if (map.ContainsShortKey(shortForm))
          {
            if (Tr.IsDebugEnabled(tc))
            {
              Tr.Debug(tc, "LengthenValueEncoding(): Mapping contains the shortform.");
            }

            // Find the long value from this short form.
            longValue = map.GetLongKeyFromShort(shortForm);
          }
          else
          {
            throw XMSErrUtils.NewException(typeof(XMSException),
              "INTERNAL_ERROR_CWSIA0362",
              new Object[] { "MsgDestEncodingUtils.LengthenValueEncoding#1",
              longPropertyName, shortForm },
              null,
              this,
              tc,
              "XMS_IMPL_24");
          }
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "LengthenValueEncoding(): Returning: " 
                       + (longValue != null ? longValue.ToString() : null));
        }

        return longValue;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "LengthenValueEncoding()");
        }
      }
    }

    /// <summary>
    /// Registers one property in three steps: checks, then the name row, then the value map. All
    /// checks come before PutEntry, so a rejected property leaves no partial row. The short key
    /// should encode to exactly two UTF-8 bytes, because DecodeDestProperties reads a short name as
    /// two bytes. When permittedValues is given, shortForms needs at least as many entries, since
    /// they are read by the same index.
    /// </summary>
    protected void LoadPropertyInfo(
        String longKey,
        String xmsKey,
        String shortKey,
        object defaultValue,
        object[] permittedValues,
        String[] shortForms)
    {
      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "LoadPropertyInfo()");
      }

      try
      {

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "LoadPropertyInfo(): longKey = " + longKey);
          Tr.Debug(tc, "LoadPropertyInfo(): xmsKey = " + xmsKey);
          Tr.Debug(tc, "LoadPropertyInfo(): shortKey = " + shortKey);
          Tr.Debug(tc, "LoadPropertyInfo(): defaultValue = " + 
                       (defaultValue != null ? defaultValue.ToString() : null));
          if (permittedValues != null)
          {
            for (int i = 0; i < permittedValues.Length; i++)
            {
              Tr.Debug(tc, "LoadPropertyInfo(): permittedValues[" + i + "] = " +
                           permittedValues[i]);
            }
          }
          else
          {
            Tr.Debug(tc, "LoadPropertyInfo(): permittedValues = null");
          }
          if (shortForms != null)
          {
            for (int i = 0; i < shortForms.Length; i++)
            {
              Tr.Debug(tc, "LoadPropertyInfo(): shortForms[" + i + "] = " +
                           shortForms[i]);
            }
          }
          else
          {
            Tr.Debug(tc, "LoadPropertyInfo(): shortForms = null");
          }
        }

        // Check this one is permissable..
        if (shortKey.StartsWith(DEFAULT_ENCODING_PREFIX))
        {
          // A short name starting with '*' would be mistaken for the full-name marker when
          // DecodeDestProperties reads the record's first byte.
          throw XMSErrUtils.NewException(typeof(XMSException),
            "INTERNAL_ERROR_CWSIA0362",
            new Object[] { "MsgDestEncodingUtils.LoadPropertyInfo#1",
            longKey, shortKey },
            null,
            this,
            tc,
            "XMS_IMPL_25");
        }

        if (shortForms != null)
        {
          for (int i = 0; i < shortForms.Length; i++)
          {
            // A short form starting with '*' would be sent to GetDefaultValueDecoding by
            // GetLongPropertyValue instead of being looked up in the value map.
            if (shortForms[i].StartsWith(DEFAULT_ENCODING_PREFIX))
            {
              throw XMSErrUtils.NewException(typeof(XMSException),
                "INTERNAL_ERROR_CWSIA0362",
                new Object[] { "MsgDestEncodingUtils.LoadPropertyInfo#2",
                longKey + "shortForms[" + i + "]", shortForms[i] },
                null,
                this,
                tc,
                "XMS_IMPL_26");
            }
          }
        }

        // Check that the property supplied has a native setter/getter for it.
        // We need to use a try-catch here to work out when there is no
        // setter/getter for this long name
        try
        {
          // Only the exception matters here: it is raised when no native type is found for the
          // long name, and it is rethrown so that construction fails.
          GetNativePropertyType(longKey);
        }
        catch (XMSException)
        {
          if(Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "MsDestEncodingUtils.LoadPropertyInfo(): Property " + longKey + 
                         " does not have a setter!");
          }
          throw;
        }

        // Add the names to both Arraylist
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "LoadPropertyInfo(): Add the property association [" 
                       + longKey + ", " 
                       + shortKey + ", "
                       + (defaultValue != null ? defaultValue.ToString() : null) + "]");
        }
        // By this point the property has passed every check. Its row becomes visible to the name
        // and default lookups.
        propertyNames_.PutEntry(longKey, shortKey, xmsKey, defaultValue);

        // Reference comparison, so only the shared ANY_STRING array selects free text. Passing
        // null instead leaves no value map at all, as for priority and timeToLive.
        if (permittedValues == ANY_STRING)
        {
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "LoadPropertyInfo(): This property takes ANY_STRING as a value");
          }

          // This property takes ANY_STRING as a value.
          BiDirectionalMapping any_stringMap = new BiDirectionalMapping();
          // Both key sides hold the marker, so ShortenValueEncoding and LengthenValueEncoding can
          // each detect it with a Contains test.
          any_stringMap.PutEntry(ANY_STRING, ANY_STRING, ANY_STRING, null);
          
          propertyValues_[longKey] = any_stringMap;
        }
        else if (permittedValues != null)
        {
          // Now take care of the permitted values.
          BiDirectionalMapping enumerationMap = new BiDirectionalMapping();
          // Pairs permittedValues[i] with shortForms[i]. The map returns the first pair when
          // values repeat.
          for (int i = 0; i < permittedValues.Length; i++)
          {
            if (Tr.IsDebugEnabled(tc))
            {
              Tr.Debug(tc, "LoadPropertyInfo(): Add value association [" +
                           permittedValues[i] + ", " + 
                           shortForms[i] + "]");
            }
            enumerationMap.PutEntry(permittedValues[i], // long
                                    shortForms[i],      // short
                                    null,               // xms
                                    null);              // default
          }
          propertyValues_[longKey] = enumerationMap;
        }
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "LoadPropertyInfo()");
        }
      }
    }

    /// <summary>
    /// Produces the fallback text form: the '*' marker followed by the value's ToString. For
    /// example, a long of 5000 gives "*5000". A null propVal throws NullReferenceException.
    /// </summary>
    internal string GetDefaultValueEncoding(string longPropertyName,
                                              Object propVal) 
    {

      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "GetDefaultValueEncoding()");
      }


      String encodedStr = DEFAULT_ENCODING_PREFIX + propVal.ToString();

      if(Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetDefaultValueEncoding(): Returning: " + encodedStr);
      }

      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Exit(tc, "GetDefaultValueEncoding()");
      }

      return encodedStr;
    }

    /// <summary>
    /// Strips one leading '*', and also accepts text without it, then parses the rest by the
    /// property's native type. For example, with Int64 and "*5000" the result is 5000L. Only
    /// String, Int32, Int64, Boolean, Byte, Single, Double and Int16 are handled; any other type
    /// throws XMSException. Parse failures from Convert throw FormatException or OverflowException,
    /// which pass through the XMSException catch untraced.
    /// </summary>
    internal object GetDefaultValueDecoding(String longPropertyName, 
                                              String shortPropVal)
    {
      try
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Entry(tc, "GetDefaultValueDecoding()");
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetDefaultValueDecoding(): longPropertyName = " 
                       + longPropertyName);
          Tr.Debug(tc, "GetDefaultValueDecoding():     shortPropVal = " 
                       + shortPropVal);
        }

        Object propVal = null;
        Type type = GetNativePropertyType(longPropertyName);

        if(Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetDefaultValueDecoding(): Property type: " + type);
        }

        String shortVal = shortPropVal;
        if (shortPropVal.StartsWith(DEFAULT_ENCODING_PREFIX))
        {
          shortVal = shortPropVal.Substring(DEFAULT_ENCODING_PREFIX.Length);
        }

        if (type == typeof(System.String))
        {
          propVal = shortVal;
        }
        else if (type == typeof(Int32))
        {
          propVal = Convert.ToInt32(shortVal);
        }
        else if (type == typeof(Int64))
        {
          propVal = Convert.ToInt64(shortVal);
        }
        else if (type == typeof(System.Boolean))
        {
          // Normalises "true"/"false" in any letter case to the Boolean string constants before
          // conversion.
          if (String.Compare(shortVal, "true", true) == 0)
            shortVal = Boolean.TrueString;
          else if (String.Compare(shortVal, "false", true) == 0)
            shortVal = Boolean.FalseString;
          propVal = Convert.ToBoolean(shortVal);
        }
        else if (type == typeof(System.Byte))
        {
          propVal = Convert.ToByte(shortVal);
        }
        else if (type == typeof(System.Single))
        {
          propVal = Convert.ToSingle(shortVal);
        }
        else if (type == typeof(System.Double))
        {
          propVal = Convert.ToDouble(shortVal);
        }
        else if (type == typeof(System.Int16))
        {
          propVal = Convert.ToInt16(shortVal);
        }
        else
        {
          throw XMSErrUtils.NewException(typeof(XMSException),
            "INTERNAL_ERROR_CWSIA0362",
            new Object[]{"MsgDestEncodingUtils.GetDefaultValueDecoding#1",
            longPropertyName,
            type },
            null,
            this,
            tc,
            "XMS_IMPL_27");
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetDefaultValueDecoding(): Returning: " + propVal);
        }

        return propVal;
      }
      catch (XMSException exc)
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetDefaultValueDecoding(): Rethrowing caught exception: " + exc);
        }
        throw;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "GetDefaultValueDecoding()");
        }
      }
    }

    /// <summary>
    /// Looks the type up in propertyTypes_ first and asks PropertyMapper on a miss, storing the
    /// answer so that later calls for the same name use the cache. A null answer is stored as well,
    /// but because null still fails the cache check, the next call asks again. A name with no type
    /// throws XMSException.
    /// </summary>
    internal System.Type GetNativePropertyType(string longPropertyName)
    {
      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "GetNativePropertyType()");
      }

      try
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetNativePropertyType(): longPropertyName = " + longPropertyName);
        }

        System.Type nativePropertyType = null;

        // Look if we have already cached this Type
        if (propertyTypes_.Contains(longPropertyName))
        {
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "GetNativePropertyType(): Looking for property type in cache.");
          }

          nativePropertyType = (System.Type)propertyTypes_[longPropertyName];

          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "GetNativePropertyType(): Retrieved cached type: " + 
                         nativePropertyType);
          }
        }

        // If the cache did not contain the type, get it from the PropertyMapper
        //  and insert it into the cache
        if (nativePropertyType == null)
        {
          // Work out a XMS version of this property.
          nativePropertyType = 
            PropertyMapper.GetNativeType(longPropertyName, connectionType_, PropertyMapper.ObjectType.DestinationURI);

          // Store the type so we only have to look it up once
          propertyTypes_[longPropertyName] = nativePropertyType;
        }

        if (nativePropertyType == null)
        {
          // There is no property mapped to that name at all.
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "GetNativePropertyType(): Property " + longPropertyName + 
                         " was not found at all.");
          }
          throw XMSErrUtils.NewException(typeof(XMSException),
            "INTERNAL_ERROR_CWSIA0362",
            new Object[]{"MsgDestEncodingUtils.GetNativePropertyType#1",
            longPropertyName,
            null },
            null,
            this,
            tc,
            (string)null);
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetNativePropertyType(): Returns: " + nativePropertyType);
        }

        return nativePropertyType;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "GetNativePropertyType()");
        }
      }
    }

    /// <summary>
    /// Builds the header and removes deliveryMode, priority and timeToLive from destProps, changing
    /// the caller's dictionary. That removal keeps the record loop in
    /// GetMessageRepresentationFromDest from writing these three a second time. The result is 2
    /// bytes long, or 10 when a time to live is present.
    /// </summary>
    private byte[] GetEncodedBasicInfo(IDictionary destProps,
                                             bool isTopic)
    {
      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "GetEncodedBasicInfo()");
      }

      byte destTypeByte = QUEUE_TYPE;

      if (isTopic)
      {
        destTypeByte = TOPIC_TYPE;
      }

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetEncodeBasicInfo(): destTypeByte: " + destTypeByte 
                     + " (isTopic=" + isTopic + ")");
      }

      Object dm = destProps["deliveryMode"];
      destProps.Remove("deliveryMode");

      Object pri = destProps["priority"];
      destProps.Remove("priority");

      Object ttl = destProps["timeToLive"];
      destProps.Remove("timeToLive");

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetEncodedBasicInfo(): dm: " + dm);
        Tr.Debug(tc, "GetEncodedBasicInfo(): pri: " + pri);
        Tr.Debug(tc, "GetEncodedBasicInfo(): ttl: " + ttl);
      }

      byte[] basicInfo = null;
      byte ttlByte = TTL_NOT_SET;

      if (ttl != null)
      {
        ttlByte = TTL_SET;
        basicInfo = new byte[2 + 8];
        // The value must be a boxed long, since unboxing any other numeric type throws
        // InvalidCastException. The loop writes it big-endian: 1000 (0x3E8) becomes 00 00 00 00 00
        // 00 03 E8 at offsets 2 to 9.
        long ttlVal = (long) ttl;
        for (int i = 0; i < 8; i++)
        {
          int cur = (7-i) * 8;
          long andByte = 0xFFL << (cur);
          basicInfo[2 + i] = (byte) ((ttlVal & andByte) >> (cur));
        }
      }
      else
      {
        basicInfo = new byte[2];
      }

      byte deliveryModeByte = DM_NOT_SET;
      if (dm != null)
      {
        // The value must be a string. "Application" and any unrecognised string both leave code 0.
        string deliveryModeObj = (string)dm;
        if (deliveryModeObj == "Application")
        {
          deliveryModeByte = DM_NOT_SET;
        }
        else if (deliveryModeObj == "Persistent")
        {
          deliveryModeByte = DM_PERSISTENT;
        }
        else if (deliveryModeObj == "NonPersistent")
        {
          deliveryModeByte = DM_NON_PERSISTENT;
        }
      }

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetEncodedBasicInfo(): deliveryModeByte: " + deliveryModeByte);
      }

      byte priByte = PRIORITY_NOT_SET;
      if (pri != null)
      {
        // The value must be a boxed int. It is moved into the upper nibble, and the byte cast
        // keeps only its low four bits: 4 gives 0x40, while 15 gives 0xF0, which decodes as unset.
        priByte = (byte)(((byte)(int)pri) << 4);
      }

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetEncodedBasicInfo(): priorityByte: " + priByte);
      }

      // For example, a topic (0x10) with Persistent (1) gives 0x11, and priority 4 with time to
      // live present gives 0x41.
      basicInfo[0] = (byte)(destTypeByte | deliveryModeByte);
      basicInfo[1] = (byte)(priByte | ttlByte);

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetEncodedBasicInfo(): Basic data portion:");
        Tr.Debug(tc, "GetEncodedBasicInfo(): " + basicInfo);
      }

      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Exit(tc, "GetEncodedBasicInfo()");
      }

      return basicInfo;
    }

    /// <summary>
    /// Reads the header, then walks records until the array ends, with two record layouts told
    /// apart by the first byte. A full-name record is '*', a two-byte name length, the name, a
    /// two-byte value length and the value. A short-name record is a two-byte name, a two-byte
    /// value length and the value. Each decoded property is applied immediately, in the order it
    /// appears in the bytes.
    /// </summary>
    private void DecodeDestProperties(byte[] msgForm,
                                            IDestination newDest)
    {
      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "DecodeDestProperties()");
      }

      int nextStart = DecodeBasicInfo(msgForm, newDest);

      while (nextStart < msgForm.Length)
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "DecodeDestProperties(): nextStart offset: " + nextStart);
        }
        // Compares the byte with the marker's character code, which works because '*' is a single
        // byte in UTF-8.
        if (msgForm[nextStart] == DEFAULT_ENCODING_PREFIX[0])
        {
          // The property is encoded with its full name.
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): Default encoded property found");
          }

          // For the record '*',0,3,'a','b','c',0,2,'*','5': the name length is 3 and the name is
          // "abc" at offset +3. The value length sits at +6 and is 2, and the value "*5" follows
          // at +8.
          int nameLength =  ConvertBytesToInt(msgForm, nextStart + 1);
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): name length: " + nameLength);
          }

          string longName = encoding_.GetString(msgForm, nextStart + 3, nameLength);
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): name string: " + longName);
          }

          int valLengthOffset = nextStart+3+nameLength;
          int valLength = ConvertBytesToInt(msgForm, valLengthOffset);
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): value length: " + valLength);
          }

          string shortValue = encoding_.GetString(msgForm, valLengthOffset + 2, valLength );
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperty(): value string: " + shortValue);
          }

          Object longValue = GetLongPropertyValue(longName, shortValue);
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): long value: " + longValue);
          }

          SetDestinationProperty(newDest, longName, longValue);
          // Skips the marker byte, both length fields, the name and the value. In the example
          // above that is 1+2+3+2+2 = 10 bytes.
          nextStart += 1 + 2 + nameLength + 2 + valLength;

        }
        else
        {
          // The property is encoded using the shortform.
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): shortform property found");
          }

          // The short name is always taken as exactly two bytes. This is the rule LoadPropertyInfo
          // relies on when short keys are registered.
          String shortName = encoding_.GetString(msgForm, nextStart, 2);
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): shortName: " + shortName);
          }

          // The next two bytes hold the length of the value.
          int valLength = ConvertBytesToInt(msgForm, nextStart + 2);
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): value length: " + valLength);
          }

          String shortValue = encoding_.GetString(msgForm, nextStart + 4, valLength);
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): value string: " + shortValue);
          }

          // An unknown short name passes through unchanged as the long name. GetLongPropertyValue
          // and SetDestinationProperty then work with it as given.
          String longName = GetLongPropertyName(shortName);
          Object longValue = GetLongPropertyValue(longName, shortValue);
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeDestProperties(): longName: " + longName);
            Tr.Debug(tc, "DecodeDestProperties(): longValue: " + longValue);
          }
          SetDestinationProperty(newDest, longName, longValue);
          // For the record 't','n',0,5,'h','e','l','l','o' the value is "hello", and the offset
          // moves 4+5 = 9 bytes.
          nextStart += 4 + valLength;
        }
      }

      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Exit(tc, "DecodeDestProperties()");
      }
    }

    /// <summary>
    /// Converts a decoded native name and value through PropertyMapper.NativeToXms. If the
    /// destination's runtime type has a public setter called "set_" plus the capitalised native
    /// name, taking exactly the mapped value's type, that setter is invoked. Otherwise the mapped
    /// key and value go to SetObjectProperty. Every failure leaves this method as an XMSException.
    /// </summary>
    internal void SetDestinationProperty(
                                         IDestination newDest,
                                         string longName,
                                         Object longValue)
    {
      string setMethInfo = null;
      try
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Entry(tc, "SetDestinationProperty()");
        }

        DictionaryEntry entry = PropertyMapper.NativeToXms(longName,
                                                           longValue,
                                                           connectionType_, PropertyMapper.ObjectType.DestinationURI);

        Object value = entry.Value;

        System.Type destType = newDest.GetType();
        // A null mapped value throws NullReferenceException here, which the final catch wraps.
        System.Type valType  = value.GetType();

        // Get the normal setter method info and set the property using the normal methodInfo if one is found
        setMethInfo = GetSetMethodName(longName);
        // GetMethod requires an exact parameter type match. A value boxed as Int32 does not find a
        // setter declared for Int64 and falls back to SetObjectProperty.
        System.Reflection.MethodInfo methInfo = destType.GetMethod(setMethInfo, new System.Type[] {valType});

        if(methInfo != null)
        {
          // Found a specific method so just set the "normal part of the properties" straight on the destination
          if(Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "SetDestinationProperty(): Setting directly using c# property: " + setMethInfo);
          }
          methInfo.Invoke(newDest, new Object[] {value});
        }
        else
        {
          // Set the "special destination part of the properties"
          if(Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "SetDestinationProperty(): Setting as XMS prop: " + entry.Key);
          }
          newDest.SetObjectProperty((String)entry.Key, entry.Value);
        }
      }
      catch (System.Reflection.TargetInvocationException e)
      {
        // Reflection wraps exceptions thrown by the setter. An XMSException inside is rethrown as
        // itself so the caller sees the setter's own error.
        System.Exception targetE = e.InnerException;
        if(Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "SetDestinationProperty(): Caught TargetInvocationException - inner exception: " + targetE);
        }
        // If the inner exception is a XMSException, just re-throw that, otherwise wrap it in a XMSException.
        XMSException xmse = targetE as XMSException;
        if(xmse != null)
        {
          throw xmse;
        }
        else
        {
          throw XMSErrUtils.NewException(
              typeof(XMSException),
              "INTERNAL_ERROR_CWSIA0362",
              new Object[] { "MsgDestEncodingUtils.SetDestinationProperty#1",
              setMethInfo, "" },
              e,
              this,
              tc,
              "XMS_IMPL_30");
        }
      }
      catch (System.Exception exc)
      {
        // Wraps every other exception from this try block, including an XMSException raised
        // directly by NativeToXms or SetObjectProperty.
        throw XMSErrUtils.NewException(
            typeof(XMSException),
            "INTERNAL_ERROR_CWSIA0362",
            null,
            exc,
            this,
            tc,
            "XMS_IMPL_31");
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "SetDestinationProperty()");
        }
      }
    }

    /// <summary>
    /// Reads the two-byte header, plus eight time-to-live bytes when flagged, and applies delivery
    /// mode, priority and time to live to the destination. It returns the offset of the first
    /// property record, either 2 or 10.
    /// </summary>
    private int DecodeBasicInfo(
                                 byte[] msgForm,
                                 IDestination newDest)
    {
      try
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Entry(tc, "DecodeBasicInfo()");
        }

        byte baseByte = msgForm[0];

        // Use the first byte to work out the delivery mode. (last 4 bits)
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "DecodeBasicInfo(): DM byte: " + (baseByte & 0x0F));
        }
        // newDest must be a Destination; any other IDestination implementation throws
        // InvalidCastException.
        Destination newDestImpl = (Destination) newDest;

        // Lower-nibble codes 0, 1 and 2 become DeliveryMode -2, 2 and 1. Codes 3 to 15 leave
        // DeliveryMode untouched.
        if ((baseByte & 0x0F) == DM_NOT_SET)
        {
          newDestImpl.DeliveryMode = -2;
        }
        else if ((baseByte & 0x0F) == DM_PERSISTENT)
        {
          newDestImpl.DeliveryMode = 2;
        }
        else if ((baseByte & 0x0F) == DM_NON_PERSISTENT)
        {
          newDestImpl.DeliveryMode = 1;
        }

        // Use the second byte to work out priority (first 4 bits) and ttl use (last bit).
        byte priByte = msgForm[1];

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "DecodeBasicInfo(): Priority byte: " + (priByte & 0xF0));
        }

        // An upper nibble of 15 means unset and leaves Priority untouched. Otherwise the nibble
        // shifted down is the priority, so 0x41 gives 4.
        if ((priByte & 0xF0) != PRIORITY_NOT_SET)
        {
          int priority = (priByte & 0xF0) >> 4;
          // A priority value of f is not valid, all other values are valid so we only need to
          // check that we don't get an FF here.
          if(priority != 0x0F)
          {
            newDestImpl.Priority = priority;
          }
        }

        int nextOffset = 2;

        // Check the timeTOLiveInd to determine if its set.
        if ((priByte & 0x0F) == TTL_SET)
        {
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "DecodeBasicInfo(): TTL has been stored in the byte[]");
          }

          // TTL is set so convert the 8 bytes needed.
          long ttl = 0;
          // Reassembles the big-endian value: bytes 00 00 00 00 00 00 03 E8 give 0x3E8 = 1000.
          for (int i = 0; i < 8; i++)
          {
            long nextTtlByte = msgForm[2+i];
            nextTtlByte = nextTtlByte << ((7-i) * 8);
            ttl |= nextTtlByte;
          }
          newDestImpl.TimeToLive = (long) ttl;

          // The record walk starts after the eight time-to-live bytes.
          nextOffset = 10;
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "DecodeBasicInfo(): next offset is " + nextOffset);
        }
        return nextOffset;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "DecodeBasicInfo()");
        }
      }
    }

    private String GetSetMethodName(
                                    string longName)
    {
      // Builds the compiled name of a property setter; "timeToLive" gives "set_TimeToLive". An
      // empty name throws, because longName[0] does not exist.
      return "set_" + Char.ToUpper(longName[0]) + longName.Substring(1);
    }


    protected byte[] ConvertIntToBytes(int length)
    {
      // Writes the low 16 bits big-endian, so values must lie in 0 to 65535. For example, 300
      // gives 0x01, 0x2C; any higher bits are dropped.
      return new byte[] {(byte)((length&0xFF00)>>8),
                         (byte)(length&0x00FF)};
    }

    protected int ConvertBytesToInt(byte[] twoBytes, int offset)
    {
      // Reads two bytes big-endian as an unsigned value. 0x01, 0x2C gives 300, and the largest
      // result is 65535.
      int first = (twoBytes[offset] & 0xFF) << 8;
      int second = twoBytes[1 + offset] & 0xFF;
      return first | second;
    }

    #region IMessageDestEncodingUtils Members
    public virtual IDestination GetDestinationFromMsgRepresentation(
                                          byte[] msgForm)
    {
      try
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Entry(tc, "GetDestinationFromMsgRepresentation()");
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): parameter bytes:");
          Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): " + msgForm);
        }

        // A null array is rejected before indexing. The remaining code assumes at least the two
        // header bytes.
        if (msgForm == null)
        {
          throw XMSErrUtils.NewException(typeof(XMSException),
            "INTERNAL_INVALID_VALUE_CWSIA0361",
            new Object[]{"null", "GetDestinationFromMsgRepresentation(byte[])" },
            null,
            this,
            tc,
            "XMS_IMPL_22");
        }

        IDestination retVal = null;

        // Only an upper nibble of exactly 0 gives a queue; every other value, not only 0x10, gives
        // a topic. The new destination carries connectionType_ before any property is applied.
        if ((msgForm[0] & 0xF0) == QUEUE_TYPE)
        {
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): Queue type destination found.");
          }
          retVal = new Queue(connectionType_);
        }
        else
        {
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): Topic type destination found.");
          }
          retVal = new Topic(connectionType_);
        }

        //Decode the properties
        DecodeDestProperties(msgForm, retVal);

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): Returns: " + retVal);
        }

        return retVal;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "GetDestinationFromMsgRepresentation()");
        }
      }
    }

    public virtual byte[] GetMessageRepresentationFromDest(
                                              IDestination dest,
                                              bool fullEncode)
    {
      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "GetMessageRepresentationFromDest()");
      }

      try
      {

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetMessageRepresentationFromDest(): dest = " + dest);
        Tr.Debug(tc, "GetMessageRepresentationFromDest(): fullEncode = " 
                        + fullEncode);
      }

      byte[] retVal = null;

      // A null destination is rejected before its properties are read.
      if (dest == null)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
          "INTERNAL_INVALID_VALUE_CWSIA0361",
          new Object[]{"null", "IDestination" },
          null,
          this,
          tc,
          "XMS_IMPL_21");
      }

      // The removals and renames below act on this dictionary, not on the destination's own
      // properties.
      IDictionary destProps = ((Destination)dest).CopyOfProperties;

      // topicSpace is taken out at the property level. For topics it is recreated below from the
      // native DEST_NAME entry.
      destProps.Remove("topicSpace");

      // From here the keys are native names, such as DEST_NAME and DEST_DISCRIM, which the
      // renaming below depends on.
      destProps = PropertyMapper.XmsToNative(destProps, 
        connectionType_, PropertyMapper.ObjectType.DestinationURI);

      /* Always remove these Reply To fields from the Destination mapping */
      destProps.Remove("forwardRP");
      destProps.Remove("reverseRP");

      // If no full encoding is required, remove the properties not relevant.
      if (!fullEncode)
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetMessageRepresentationFromDest(): Removing reply header properties from list");
        }
        // Without full encoding the output keeps the delivery mode and the remaining properties
        // only. Priority is then written as unset (0xF0) and no time-to-live bytes appear.
        destProps.Remove("DEST_NAME");
        destProps.Remove("DEST_DISCRIM");
        destProps.Remove("priority");
        destProps.Remove("timeToLive");
        destProps.Remove("busName");
      }

      // Start the ArrayList. Encode the delivery mode, priority and ttl.

      ArrayList arrayList = new ArrayList();
      bool isTopic = (dest is ITopic);
      // Must run before the record loop: it writes the header first in the output and strips the
      // three header properties from destProps.
      byte[] basicInfo = GetEncodedBasicInfo(destProps, isTopic);
      arrayList.Add(basicInfo);

      if (isTopic)
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetMessageRepresentationFromDest(): Renaming topic specific properties");
        }

        // For topics, DEST_NAME becomes topicSpace ("ts") and DEST_DISCRIM becomes topicName
        // ("tn"), so both can use their short names.
        Object qMgr = destProps["DEST_NAME"];
        destProps.Remove("DEST_NAME");
        if (qMgr != null)
        {
          destProps["topicSpace"] = qMgr;
        }

        Object topic = destProps["DEST_DISCRIM"];
        destProps.Remove("DEST_DISCRIM");
        if (topic != null)
        {
          destProps["topicName"] = topic;
        }
      }
      else
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetMessageRepresentationFromDest(): Renaming queue specific properties");
        }

        // For queues, DEST_NAME becomes queueName ("qn").
        Object queue = destProps["DEST_NAME"];
        destProps.Remove("DEST_NAME");
        if (queue != null)
        {
          destProps["queueName"] = queue;
        }
      }

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetMessageRepresentationFromDest(): Properties for encoding: " 
                         + destProps);
      }

      // The loop only reads destProps, so enumerating its keys while looking up values is safe
      // from modification errors. Record order follows the dictionary's key order.
      IEnumerator enumer  = destProps.Keys.GetEnumerator();
      while (enumer.MoveNext())
      {
        string key = (string)enumer.Current;

        Object val = destProps[key];
        Object def = GetDefaultPropertyValue(key);

        // A property equal to its default is skipped: both values null, or the default Equals the
        // value. For example, topicSpace "Default.Topic.Space" produces no record.
        if ((def == null && def == val)
            || (def != null && def.Equals(val)))
        {
          // The default value needs no encoding.
          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "GetMessageRepresentationFromDest(): The default property value was supplied for " + key);
          }
        }
        else
        {
          // GetShortPropertyName returns the key itself when no short name is known. The string
          // comparison below uses that fact to choose between a two-byte short name and a
          // '*'-marked full name.
          String shortName = GetShortPropertyName(key);
          Object shortValueObject = GetShortPropertyValue(key, val);
          String shortValue = shortValueObject.ToString();

          if (Tr.IsDebugEnabled(tc))
          {
            Tr.Debug(tc, "GetMessageRepresentationFromDest() shortName for " 
              + key + " is: " + shortName);
            Tr.Debug(tc, "GetMessageRepresentationFromDest() shortValue for "
              + key + " is: " + shortValue);
          }

          // Find out if this needs to be encoded as a default or short.
          if (shortName != key)
          {
            // Its not a noDefault because we gave a shorter name
            arrayList.Add(encoding_.GetBytes(shortName));
          }
          else
          {
            // We have an extended name, so we have to encode the default on.
            arrayList.Add(DEFAULT_ENCODING_BYTES);
            // The full name is written after the marker with a two-byte length, which is the
            // layout DecodeDestProperties expects at offset +1.
            byte[] longName = encoding_.GetBytes(shortName);
            int length = longName.Length;
            byte[] lenBytes = ConvertIntToBytes(length);
            arrayList.Add(lenBytes);
            arrayList.Add(longName);
          }
          // Encode the value.
          byte[] encodedValue = encoding_.GetBytes(shortValue);
          // Every value gets a two-byte big-endian length, so its UTF-8 form must fit in 65535
          // bytes.
          int valueLength = encodedValue.Length;
          byte[] valLenBytes = ConvertIntToBytes(valueLength);
          arrayList.Add(valLenBytes);
          arrayList.Add(encodedValue);
        } // end else
      }  // end while

      // Two passes over the list: first sum the lengths, then copy each piece in order, header
      // first. For example, a queue with Persistent delivery, priority 4, no time to live and
      // queueName "Q1" gives 01 40 'q' 'n' 00 02 'Q' '1', eight bytes in all.
      int totalLength = 0;
      for (int i = 0; i < arrayList.Count; i++)
      {
        totalLength += ((byte[])arrayList[i]).Length;
      }

      retVal = new byte[totalLength];
      int cnt = 0;
      for (int i = 0; i < arrayList.Count; i++)
      {
        byte[] newBytes = (byte[])arrayList[i];
        for (int j = 0; j < newBytes.Length; j++)
        {
          retVal[cnt++] = newBytes[j];
        }
      }

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetMessageRepresentationFromDest(): Returning the following bytes");
        Tr.Debug(tc, "GetMessageRepresentationFromDest(): fullBytes = " + retVal);
      }
      return retVal;
      }
      catch (XMSException exc)
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetMessageRepresentationFromDest(): Caught exception: " + exc);
        }
        throw;
      }
      catch (System.Exception exc)
      {
        // Any non-XMSException is handed to FFDCFilter along with the destination and then
        // rethrown unchanged.
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetMessageRepresentationFromDest(): Caught exception: " + exc);
        }
        // Unlikely to catch anything apart from XMSException here.
        IBM.XMS.Util.FFDCFilter.ProcessException(exc,
                                        "IBM.XMS.Impl.MsgDestEncodingUtils.GetMessageRepresentationFromDest",
                                        "XMS_IMPL_21",
                                        this,
                                        new object[] { dest } );
        throw;
      }
      finally
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Exit(tc, "GetMessageRepresentationFromDest()");
        }
      }
    }
    #endregion

    /// <summary>
    /// Returns the long form of the property value given a longPropertyName 
    /// and its encoded long value.
    /// </summary>
    /// <param name="longPropertyName">long name of the property</param>
    /// <param name="shortPropVal">shortened form of the property value</param>
    /// <returns>
    /// returns the long form of the value of the property or the value 
    /// if it not recognised.
    /// </returns>
    public Object GetLongPropertyValue(string longPropertyName, 
                                         string shortPropVal)
    {
      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "GetLongPropertyValue()");
      }

      try
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetLongPropertyValue(): longPropertyName = "
              + longPropertyName);
          Tr.Debug(tc, "GetLongPropertyValue():      shortPropVal = "
              + shortPropVal);
        }

        Object longPropVal = null;

        // If its a default, start with '*', then use the default encode, 
        // otherwise lengthen
        if (shortPropVal.StartsWith(DEFAULT_ENCODING_PREFIX))
        {
          // A leading '*' means the value was written as text, so it is parsed by native type:
          // "*5000" for a long property gives 5000L. Without the marker the value goes through the
          // value map, and a property with no map then returns null.
          longPropVal = GetDefaultValueDecoding(longPropertyName, shortPropVal);
        }
        else
        {
          longPropVal = LengthenValueEncoding(longPropertyName, shortPropVal);
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetLongPropertyValue(): Returning: " + longPropVal);
        }

        return longPropVal;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "GetLongPropertyValue()");
        }
      }
    }

    /// <summary>
    /// Returns the default value if the property supplied has a default value associated 
    /// with it..
    /// </summary>
    /// <param name="longPropertyName">long name of the property</param>
    public Object GetDefaultPropertyValue(string longPropertyName)
    {
      try
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Entry(tc, "GetDefaultPropertyValue()");
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetDefaultPropertyValue(): longPropertyName = " 
                       + longPropertyName);
        }

        // Null for an unknown name as well as for a property with no default, so the encoder
        // treats a null value of an unknown property as a default too.
        Object defaultValue = propertyNames_.GetDefaultFromLongKey(longPropertyName);

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetDefaultPropertyValue(): Returning: " + defaultValue);
        }

        return defaultValue;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "GetDefaultPropertyValue()");
        }
      }
    }

    /// <summary>
    /// Maps the long name to a shortname if it does have an entry in the
    /// mapping.  Used by the encoder to map full property names to short ones.
    /// </summary>
    /// <param name="longPropertyName">a long name of a property</param>
    /// <returns>
    /// Returns the shortform using the association in the mapping or the 
    /// parameter name supplied if no entry exists in the mapping.
    /// </returns>
    public string GetShortPropertyName(string longPropertyName)
    {
      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "GetShortPropertyName()");
      }

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetShortPropertyName(): longPropertyName = " 
                       + longPropertyName);
      }

      // Falls back to the long name itself. GetMessageRepresentationFromDest relies on this
      // equality to choose the full-name record layout.
      String shortName = (String)propertyNames_.GetShortKeyFromLong(longPropertyName);

      if (shortName == null)
      {
        shortName = longPropertyName;
      }

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetShortPropertyName(): Returns: " + shortName);
      }

      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Exit(tc, "GetShortPropertyName()");
      }

      return shortName;
    }

    /// <summary>
    /// Returns the short form of the property value given a longPropertyName 
    /// and its long form property value.
    /// </summary>
    /// <param name="longPropertyName">long name of the property</param>
    /// <param name="propVal">long form of the property value</param>
    /// <returns>
    /// returns the shortened form of the value of the property or the default
    /// encoding if it not recognised. Default prefixed with '*'.
    /// </returns>
    public string GetShortPropertyValue(string longPropertyName, Object propVal)
    {
      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "GetShortPropertyValue()");
      }

      try
      {
        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetShortPropertyValue(): longPropertyName = "
                       + longPropertyName);
          Tr.Debug(tc, "GetShortPropertyValue():          propVal = "
                       + propVal);
        }

        // Null means the property has no value map, so the value becomes "*" plus its text; for
        // example, a long property of 5000 gives "*5000". Free-text and enumerated properties
        // return without the marker.
        String shortPropVal = ShortenValueEncoding(longPropertyName, propVal);

        // null means there was no mapping from long to short
        //  so we use the default encode
        if (shortPropVal == null)
        {
          shortPropVal = GetDefaultValueEncoding(longPropertyName, propVal);
        }

        if (Tr.IsDebugEnabled(tc))
        {
          Tr.Debug(tc, "GetShortPropertyValue(): Returning: " + shortPropVal);
        }

        return shortPropVal;
      }
      finally
      {
        if (Tr.IsEntryEnabled(tc))
        {
          Tr.Exit(tc, "GetShortPropertyValue()");
        }
      }
    }

    /// <summary>
    /// Maps a short property name to a longName if it exists in 
    ///  the mapping.
    /// </summary>
    /// <param name="shortPropertyName">a shortened name of a property</param>
    /// <returns>
    /// Returns the longform using the association in the mapping 
    /// otherwise the given shortPropertyName if there is no entry for it in
    /// the mapping.
    /// </returns>
    public string GetLongPropertyName(string shortPropertyName)
    {
      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Entry(tc, "GetLongPropertyName()");
      }

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetLongPropertyName(): shortPropertyName = " 
                     + shortPropertyName);
      }

      // An unrecognised short name comes back unchanged, so DecodeDestProperties passes it on as
      // if it were the long name.
      String longName = (String)propertyNames_.GetLongKeyFromShort(shortPropertyName);

      if (longName == null)
      {
        longName = shortPropertyName;
      }

      if (Tr.IsDebugEnabled(tc))
      {
        Tr.Debug(tc, "GetLongPropertyName(): Returns: " + longName);
      }

      if (Tr.IsEntryEnabled(tc))
      {
        Tr.Exit(tc, "GetLongPropertyName()");
      }

      return longName;
    }
  } // end class MsgDestEncodingUtils
}  // end namespace IBM.XMS.Impl
