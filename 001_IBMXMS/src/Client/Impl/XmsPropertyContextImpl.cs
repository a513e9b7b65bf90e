using IBM.XMS;
using IBM.XMS.Util;
using System;
using System.Collections;
using System.Diagnostics;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// Implementation of the XMSClient XmsPropertyContext interface
  /// </summary>
  [Serializable]
  public class XmsPropertyContextImpl : XmsReadablePropertyContextImpl, XmsPropertyContext, IBM.XMS.Provider.ProviderPropertyContextCallback
  {

    #region Instance variables

    private static readonly TraceComponent tc = Tr.Register(typeof(XmsPropertyContextImpl), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

    private XmsPropertyContext providerPropertyContext_;
    private bool providerCacheSynched_;

    private static readonly Hashtable readOnlyConnectionProperties;
    private static readonly Hashtable readOnlyConsumerProperties;
    private static readonly Hashtable readOnlySessionProperies;
    private bool providerPropertyContextOtherThanDestinationAndConnectionFactory;

    // Should be set through a mutator.
    private bool providerPropertyContextTypeProviderSession;

    // Should be set through a mutator.
    private bool providerPropertyContextTypeProviderMessageConsumer;

    // Should be set through a mutator.
    private bool providerPropertyContextTypeProviderConnection;

    // Should be set through a mutator.
    private bool providerPropertyContextTypeProviderDestination;

    // Should be set through a mutator.
    private bool providerPropertyContextTypeProviderConnectionFactory;

    // Should be set through a mutator
    private bool providerCachingEnabled;

    #endregion

    #region Static initilaizer

    static XmsPropertyContextImpl()
    {
      readOnlyConnectionProperties = new System.Collections.Hashtable(10);
      readOnlyConsumerProperties = new System.Collections.Hashtable(5);
      readOnlySessionProperies = new System.Collections.Hashtable(5);

      readOnlyConnectionProperties.Add("XMSC_JMS_MAJOR_VERSION", "XMSC_JMS_MAJOR_VERSION");
      readOnlyConnectionProperties.Add("XMSC_JMS_MINOR_VERSION", "XMSC_JMS_MINOR_VERSION");
      readOnlyConnectionProperties.Add("XMSC_MAJOR_VERSION", "XMSC_MAJOR_VERSION");
      readOnlyConnectionProperties.Add("XMSC_MINOR_VERSION", "XMSC_MINOR_VERSION");
      readOnlyConnectionProperties.Add("XMSC_JMS_VERSION", "XMSC_JMS_VERSION");
      readOnlyConnectionProperties.Add("XMSC_VERSION", "XMSC_VERSION");
      readOnlyConnectionProperties.Add("XMSC_PROVIDER_NAME", "XMSC_PROVIDER_NAME");

      readOnlyConsumerProperties.Add("XMSC_NOLOCAL", "XMSC_NOLOCAL");

      readOnlySessionProperies.Add("XMSC_TRANSACTED", "XMSC_TRANSACTED");
      readOnlySessionProperies.Add("XMSC_ACKNOWLEDGE_MODE", "XMSC_ACKNOWLEDGE_MODE");
    }

    #endregion

    #region Constructors
    /// <summary>
    /// Create XmsPropertyContextImpl
    /// </summary>
    public XmsPropertyContextImpl()
      : base()
    {
    }

    /// <summary>
    /// Create XmsPropertyContextImpl
    /// </summary>
    /// <param name="propsTable"></param>
    /// <param name="doCopy"></param>
    public XmsPropertyContextImpl(Hashtable propsTable, bool doCopy)
      : base(propsTable, doCopy)
    {
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Copy all properties from another context
    /// </summary>
    /// <param name="fromPropContxt"></param>
    public void CopyProperties(XmsPropertyContextImpl fromPropContxt)
    {
      {
        Hashtable properties = fromPropContxt.Properties;

        System.Collections.IEnumerator iterator = properties.Keys.GetEnumerator();
        while (iterator.MoveNext())
        {
          Object key = iterator.Current;
          // Only values that differ by reference are written, and each write goes through the
          // provider context with its own validation.
          if (providerPropertyContext_.GetObjectProperty(key.ToString()) != properties[key])
          {
            providerPropertyContext_.SetObjectProperty(key.ToString(),
                         properties[key]);
          }
        }
      }
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Set the XmsPropertyContext
    /// </summary>
    /// <remarks>Set the provider context property collection</remarks>
    public virtual XmsPropertyContext ProviderPropertyContext
    {
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ProviderPropertyContext.set()");

        providerPropertyContext_ = value;

        // Only the first matching provider type sets its flag; the flags are never cleared, so
        // assigning a different context later keeps earlier flags.
        if (providerPropertyContext_ is IBM.XMS.Provider.ProviderConnection)
        {
          providerPropertyContextTypeProviderConnection = true;
        }
        else if (providerPropertyContext_ is IBM.XMS.Provider.ProviderSession)
        {
          providerPropertyContextTypeProviderSession = true;
        }
        else if (providerPropertyContext_ is IBM.XMS.Provider.ProviderMessageConsumer)
        {
          providerPropertyContextTypeProviderMessageConsumer = true;
        }
        else if (providerPropertyContext_ is IBM.XMS.Provider.ProviderConnectionFactory)
        {
          providerPropertyContextTypeProviderConnectionFactory = true;
        }
        else if (providerPropertyContext_ is IBM.XMS.Provider.ProviderDestination)
        {
          providerPropertyContextTypeProviderDestination = true;
        }

        if (!providerPropertyContextTypeProviderDestination && !providerPropertyContextTypeProviderConnectionFactory)
        {
          providerPropertyContextOtherThanDestinationAndConnectionFactory = true;
        }

        // Caching is turned on only for destinations and factories that also implement
        // IPropertyCache, and existing local values are then pushed into the cache.
        if (providerPropertyContextTypeProviderDestination || providerPropertyContextTypeProviderConnectionFactory)
        {
          if (providerPropertyContext_ is IPropertyCache)
            providerCachingEnabled = true;
        }

        if (ProviderCachingEnabled)
          InitCache();

        if (tc.EntryEnabled)
          Tr.Exit(tc, "ProviderPropertyContext.set()");
      }
    }

    /// <summary>
    /// Batch set properties from collection
    /// </summary>
    public virtual Hashtable BatchProperties
    {
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "BatchProperties.set()");

        try
        {
          Hashtable oldProperties = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
          System.Collections.IEnumerator iterator = null;
          string crossPropertyException = null;

          // The first pass writes every incoming value without validation, so cross-field checks
          // in the second pass see the whole batch applied together; the previous values are kept
          // in oldProperties so the batch can be undone.
          lock (value)
          {
            // Copy current properties and set up for the set using their Raw Value
            iterator = value.Keys.GetEnumerator();
            while (iterator.MoveNext())
            {
              Object key = iterator.Current;
              Object obj = GetObjectProperty(((string)key));
              try
              {
                SetObjectPropertyInternal(((string)key), value[key], false /*Don't perform validation*/);
              }
              catch (Exception)
              {
                System.Collections.IEnumerator restore = oldProperties.Keys.GetEnumerator();
                while (restore.MoveNext())
                {
                  SetObjectPropertyInternal(((string)restore.Current), oldProperties[restore.Current], false /*Don't perform validation*/);
                }
                throw;
              }
              oldProperties[key] = obj;
            }
          }

          bool validationSucceeded = true;
          ArrayList validationFailed = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(10));

          lock (value)
          {
            iterator = value.Keys.GetEnumerator();
            while (iterator.MoveNext())
            {
              Object key = iterator.Current;

              // Destinations and factories validate through the provider directly, and a null
              // value is skipped rather than treated as invalid; other contexts go through
              // ValidateProperty, which reports failure by returning false or by throwing.
              if (providerPropertyContextTypeProviderDestination || providerPropertyContextTypeProviderConnectionFactory)
              {
                bool valid = true;
                try
                {
                  if (value[key] != null)
                  {
                    valid = providerPropertyContext_.ValidateProperty((string)key, value[key]);
                  }
                  else
                  {
                	  if(tc.DebugEnabled) Tr.Debug(tc, "Ignoring key " + key.ToString() + " since value[" + key.ToString() + "] is NULL");
                  }
                }
                catch (XMSException)
                {
                  valid = false;
                }

                if (!valid)
                {
                  validationSucceeded = false;
                  validationFailed.Add(key + " (" + value[key] + ")");
                }
              }
              else
              {
                try
                {
                  if (!ValidateProperty(((string)key), value[key]))
                  {
                    validationSucceeded = false;
                    validationFailed.Add(key + " (" + value[key] + ")");
                  }
                }
                catch (XMSException)
                {
                  validationSucceeded = false;
                  validationFailed.Add(key + " (" + value[key] + ")");
                }
              }
            }

            // validation of properties
            if (providerPropertyContext_ is IBM.XMS.Provider.ProviderDestination || providerPropertyContext_ is IBM.XMS.Provider.ProviderConnectionFactory
            )
            {
              crossPropertyException = ((IValidationInterface)providerPropertyContext_).CrossPropertyValidate();
            }
          }

          // Any single-property failure restores every key touched by the batch to its earlier
          // value before throwing, so a failed batch leaves the context as it was.
          if (!validationSucceeded)
          {
            iterator = oldProperties.Keys.GetEnumerator();
            while (iterator.MoveNext())
            {
              Object key = iterator.Current;
              Object obj = oldProperties[key];
              SetObjectPropertyInternal(((string)key), obj, false /*Don't perform validation*/);
            }
            // The list is empty when the provider returned false without throwing only for
            // null-free keys, so the message joins every failed key with its value, for example
            // "Validation failed for A (1), B (x)".
            if (validationFailed.Count > 0)
            {
              string str = "Validation failed for ";
              for (int i = 0; i < validationFailed.Count; i++)
              {
                str += validationFailed[i];
                if ((i + 1) < validationFailed.Count)
                  str += ", ";
              }

              throw new XMSException(str);
            }
          }

          // Cross-property failure is checked only after per-property checks pass, and it also
          // restores the earlier values before throwing.
          if (crossPropertyException != null)
          {
            iterator = oldProperties.Keys.GetEnumerator();
            while (iterator.MoveNext())
            {
              Object key = iterator.Current;
              Object obj = oldProperties[key];
              SetObjectPropertyInternal(((string)key), obj, false /*Don't perform validation*/);
            }
            string message = "Cross-property validation failed for " + crossPropertyException;
            System.Collections.Hashtable inserts = new System.Collections.Hashtable();
            inserts.Add("XMSC_INSERT_PROPERTY", message);

            // cross-property validation exception.
            throw IBM.XMS.Util.XMSErrUtils.NewException(typeof(IBM.XMS.XMSException),
                                "",
                                new object[] { inserts },
                                null,
                                null);
          }
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "BatchProperties.set_()");
        }
      }
    }

    /// <summary>
    /// Get property collection
    /// </summary>
    protected internal override Hashtable Properties
    {
      get
      {
        // Reading the table pulls cached provider values back first, so callers see values set
        // through the cache.
        if (ProviderCachingEnabled && !providerCacheSynched_)
        {
          FlushCache();
        }
        return this.properties_;
      }
    }

    /// <summary>
    /// Indexer for the XmsPropertyContext
    /// </summary>
    /// <remarks>Provides an indexer method to retrieve (get) and modify (set) the properties</remarks>
    internal virtual object this[string name]
    {
      get { return GetObjectProperty(name); }
      set { SetObjectProperty(name, value); }
    }

    /// <summary>
    /// Indicates whether caching is enabled
    /// </summary>
    private bool ProviderCachingEnabled
    {
      get { return providerCachingEnabled; }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Determine if a property name exists in the context
    /// </summary>
    /// <returns>true if exists, false otherwise</returns>
    /// <param name="name">short name of the property.</param>
    public override bool PropertyExists(string name)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "PropertyExits(String)", name);

      bool exists = false;
      // check cached props before input ones
      if (providerPropertyContext_ is IPropertyCache)
      {
        exists = ((IPropertyCache)providerPropertyContext_).ContainsCachedValue(name);
      }
      if (!exists)
      {
        exists = base.PropertyExists(name);
      }
      if (tc.EntryEnabled)
        Tr.Exit(tc, "PropertyExits(String)", name, exists);
      return exists;
    }

    #endregion

    #region object based mutators

    /// <summary>
    /// set as a byte array
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetBytesProperty(string name, byte[] value)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetBytesProperty(String,byte[])", name, value);

      SetObjectProperty(name, value);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "SetBytesProperty(String,byte[])");
    }

    /// <summary>
    /// set a boolean property
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetBooleanProperty(string name, bool value)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetBooleanProperty(String,bool)", name, value);

      SetObjectProperty(name, value);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "SetBooleanProperty(String,bool)");
    }

    /// <summary>
    /// set a byte value
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetByteProperty(string name, byte value)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetByteProperty(String,byte)", name, value);

      SetObjectProperty(name, value);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "SetByteProperty(String,byte)");
    }

    /// <summary>
    /// set a signed byte property
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetSignedByteProperty(string name, short value)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetSignedByteProperty(String,Int16)", name, value);

      // Accepts only the sbyte range -128 to 127; for example -1 is stored as byte 255 through the
      // sbyte cast.
      if (value < -128 || value > 127)
      {
        System.Collections.Hashtable inserts = new System.Collections.Hashtable();
        inserts["XMSC_INSERT_VALUE"] = value;
        inserts["XMSC_INSERT_TYPE"] = name;
        Exception e = IBM.XMS.Util.XMSErrUtils.NewException(typeof(IBM.XMS.XMSException), // Exception to be thrown
          "INVALID_VALUE_CWSMQ0007", // Resource bundle key
          new Object[] { inserts },    // Inserts
          null, // No Cause exception
          this, // context on which to log error
          tc,   // context trace component
          null);

        if (tc.DebugEnabled)
          Tr.Exception(tc, e);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetSignedByteProperty(String,Int16)", e);
        throw e;
      }

      SetByteProperty(name, (byte)(sbyte)value);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "SetSignedByteProperty(String,Int16)");
    }

    /// <summary>
    /// set a character value
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetCharProperty(string name, char value)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetCharProperty(String,Char)", name, value);

      SetObjectProperty(name, value);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "SetCharProperty(String,Chat)");
    }

    /// <summary>
    /// set a short property
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetShortProperty(string name, short value)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetShortProperty(String,byte[])", name, value);

      SetObjectProperty(name, value);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "SetShortProperty(String,byte[])");
    }

    /// <summary>
    /// set an int property
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetIntProperty(string name, int value)
    {
      SetObjectProperty(name, value);
    }

    /// <summary>
    /// set a long property
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetLongProperty(string name, long value)
    {
      SetObjectProperty(name, value);
    }

    /// <summary>
    /// set a float property
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetFloatProperty(string name, float value)
    {
      SetObjectProperty(name, value);
    }

    /// <summary>
    /// set a double property
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetDoubleProperty(string name, double value)
    {
      SetObjectProperty(name, value);
    }

    /// <summary>
    /// set a string property
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetStringProperty(string name, string value)
    {
      SetObjectProperty(name, value);
    }

    /// <summary>
    /// set an object property
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">value to set</param>
    public virtual void SetObjectProperty(string name, object value)
    {
      SetObjectPropertyInternal(name, value, true);
    }

    private void SetObjectPropertyInternal(string name, object value, bool validationEnabled)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetObjectPropertyInternal(name, value,validationEnabled)", name, value);

      try
      {
        // user cannot change read-only property
        if (IsReadOnlyProperty(name))
        {
          XMSException e = new XMSException(
            "XMSCC0045: trying to set value on read only property: " + name
            );
          if (tc.DebugEnabled) Tr.Exception(tc, e);
          throw e;
        }

        // validate the property - check name and value compatibility
        if (validationEnabled && !ValidateProperty(name, value))
        {
          XMSException e = new XMSException("Value " + (value == null ? "<null>" : value.ToString()) + " not valid for property: " + name);
          if (tc.DebugEnabled) Tr.Debug(tc, "Validation failed. Throwing exception : " + e);
          throw e;
        }

        // For destinations and factories the name and value are first mapped to canonical form;
        // the provider cache takes the value if it accepts it, otherwise it is stored locally so
        // names the provider does not know are still kept.
        if (providerPropertyContextTypeProviderDestination || providerPropertyContextTypeProviderConnectionFactory)
        {
          string canonicalKey = name;
          Object canonicalValue = value;
          ArrayList canonicalList = ((IValidationInterface)providerPropertyContext_).MapToCanonical(name, value);
          if (canonicalList != null)
          {
            canonicalKey = (string)canonicalList[0];
            canonicalValue = canonicalList[1];
          }

          bool cached = false;
          lock (providerPropertyContext_)
          {
            cached = ((IPropertyCache)providerPropertyContext_).SetCachedValue(canonicalKey, canonicalValue);
          }
          if (!cached)
          {
            lock (properties_)
            {
              // Added so that properties that are not supported by
              // provider context can be added.
              if (properties_.Contains(canonicalKey))
                properties_[canonicalKey] = canonicalValue;
              else
                properties_.Add(canonicalKey, canonicalValue);
            }
          }
          else
          {
            // A value held only in the provider cache makes properties_ stale until FlushCache
            // copies the cache back.
            providerCacheSynched_ = false;
          }
        }
        else
        {
          lock (properties_)
            properties_[name] = value;
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetObjectPropertyInternal(name, value,validationEnabled)");
      }
    }

    /// <summary>
    /// check whether property is readonly
    /// </summary>
    /// <param name="property">short name of the property.</param>
    /// <returns> true if ropperty readonly, false otherwise</returns>
    private bool IsReadOnlyProperty(string property)
    {
      bool readOnly = false;

      if (tc.EntryEnabled)
        Tr.Entry(tc, "IsReadOnlyProperty(property)", property);

      // A property counts as read-only only once it already exists, so the first value can still
      // be written when the context is set up.
      if (providerPropertyContextTypeProviderConnection)
      {
        if (readOnlyConnectionProperties.ContainsKey(property) && PropertyExists(property))
        {
          readOnly = true;
        }
      }
      else if (providerPropertyContextTypeProviderMessageConsumer)
      {
        if (readOnlyConsumerProperties.ContainsKey(property) && PropertyExists(property))
        {
          readOnly = true;
        }
      }
      else if (providerPropertyContextTypeProviderSession)
      {
        if (readOnlySessionProperies.ContainsKey(property) && PropertyExists(property))
        {
          readOnly = true;
        }
      }
      if (tc.EntryEnabled)
        Tr.Exit(tc, "IsReadOnlyProperty(property)", property, readOnly);

      return readOnly;
    }

    /// <summary>
    /// Get an object property.
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <returns> value of the object property named, null otherwise</returns>
    public override object GetObjectProperty(string name)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetObjectProperty(name)", name);

      object propValue = null;

      try
      {
        // Connections, sessions and consumers never use the cache, so their values come from the
        // base table, apart from the two resolved queue manager values taken live from the
        // connection.
        if (providerPropertyContextOtherThanDestinationAndConnectionFactory)
        {
          if (providerPropertyContextTypeProviderConnection)
          {
            // in case of connection return a copy of the connection properties
            if (name == "XMSC_WMQ_RESOLVED_QUEUE_MANAGER")
            {
              propValue = ((IBM.XMS.Provider.ProviderConnection)providerPropertyContext_).ConnectionName;
              return propValue;
            }
            if (name == "XMSC_WMQ_RESOLVED_QUEUE_MANAGER_ID")
            {
              propValue = ((IBM.XMS.Provider.ProviderConnection)providerPropertyContext_).ConnectionUId;
              return propValue;
            }
          }

          propValue = base.GetObjectProperty(name);
          return propValue;
        }

        // Lookup order is the plain name in the cache, then the canonical key in the cache, then
        // the canonical key in the local table; the result is mapped back to the form of the
        // requested name.
        if (providerPropertyContext_ != null)
        {
          Object obj = ((IPropertyCache)providerPropertyContext_).GetCachedValue(name);
          if (obj != null)
          {
            propValue = obj;
            return propValue;
          }

          string canonicalKey = ((IValidationInterface)providerPropertyContext_).GetCanonicalKey(name);
          Object objCanonicalValue =
            ((IPropertyCache)providerPropertyContext_).GetCachedValue(canonicalKey);
          if (objCanonicalValue == null)
          {
            objCanonicalValue = properties_[canonicalKey];
          }

          propValue = ((IValidationInterface)providerPropertyContext_).MapFromCanonical(name, objCanonicalValue);

          return propValue;
        }

        propValue = base.GetObjectProperty(name);
        return propValue;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetObjectProperty(name)", name, propValue);
      }
    }

    /// <summary>
    /// validate a property Name and Value
    /// </summary>
    /// <param name="name">short name of the property.</param>
    /// <param name="value">property value to validate</param>
    /// <returns> true if valid, false otherwise</returns>
    public virtual bool ValidateProperty(string name, object value)
    {
      // With no provider context every value is accepted.
      if (providerPropertyContext_ != null)
      {
        return providerPropertyContext_.ValidateProperty(name, value);
      }
      return true;
    }

    /// <summary>
    /// Initialize the provider context cache
    /// </summary>
    protected internal virtual void InitCache()
    {
      // Copies every local value into the provider cache without canonical mapping or validation.
      Hashtable props = this.properties_;
      System.Collections.IEnumerator iterator = props.Keys.GetEnumerator();
      while (iterator.MoveNext())
      {
        Object key = iterator.Current;
        Object value = props[key];
        ((IPropertyCache)providerPropertyContext_).SetCachedValue(((string)key), value);
      }
    }

    /// <summary>
    /// Flush the caches
    /// </summary>
    protected internal virtual void FlushCache()
    {
      // Copies all cached values into properties_ and marks them in step until the next cached
      // write.
      if (ProviderCachingEnabled && !providerCacheSynched_)
      {
        {
          Hashtable props = this.properties_;
          ((IPropertyCache)providerPropertyContext_).GetCachedValueAll(props);
          providerCacheSynched_ = true;
        }
      }
    }

    #endregion

    public virtual void Clear()
    {
      // Clears the provider cache as well as the local table so a later FlushCache cannot bring
      // old values back.
      if (providerPropertyContext_ is IPropertyCache)
        ((IPropertyCache)providerPropertyContext_).ClearCachedValueAll();
      properties_.Clear();
    }

    public virtual bool Contains(Object key)
    {
      return (properties_.Contains(key));
    }


    public virtual bool ContainsValue(Object value)
    {
      return (properties_.ContainsValue(value));
    }

    public virtual bool IsEmpty()
    {
      return (properties_.Count == 0);
    }

    public void Add(Object key, Object value)
    {
      // Adding goes through SetObjectProperty, so read-only and validation rules apply, and an
      // existing key is replaced rather than rejected.
      SetObjectProperty(key.ToString(), value);
    }

    public System.Collections.IEnumerator GetEnumerator()
    {
      return properties_.Keys.GetEnumerator();
    }

    /// <summary>
    /// Removes only from the local table; a value still held by the provider cache stays readable
    /// through GetObjectProperty.
    /// </summary>
    public Object Remove(Object key)
    {
      Object value = null;
      if (properties_.ContainsKey(key))
      {
        value = properties_[key];
        properties_.Remove(key);
      }

      return value;
    }

    public System.Collections.IEnumerator Keys
    {
      get { return properties_.Keys.GetEnumerator(); }
    }


    public bool IsReadOnly
    {
      get { return properties_.IsReadOnly; }
    }


    public bool IsFixedSize
    {
      get { return properties_.IsFixedSize; }
    }


    public void CopyTo(Array array, int index)
    {
      properties_.CopyTo(array, index);
    }

    public Object SyncRoot
    {
      get { return properties_.SyncRoot; }
    }


    public bool IsSynchronized
    {
      get { return properties_.IsSynchronized; }
    }


    public virtual int Count
    {
      get { return properties_.Count; }
    }

    public virtual System.Collections.ICollection Values
    {
      get { return properties_.Values; }
    }

    // Return a List to mantain the existing implementation used with Java.
    public virtual System.Collections.IList EntrySet
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "EntrySet.get_()");

        // The list holds DictionaryEntry items from the live table, not a copy of the table
        // itself.
        Hashtable copy = properties_;
        System.Collections.IEnumerator iterator = copy.GetEnumerator();
        System.Collections.ArrayList list = new System.Collections.ArrayList();
        try
        {
          while (iterator.MoveNext())
          {
            list.Add(iterator.Current);
          }
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "EntrySet.get_()");
        }
        return (list);
      }
    }

  }
}
