/*
 * Wraps another XmsPropertyContext and forwards PropertyExists and every typed getter to it. Each
 * typed setter boxes its value and goes through SetObjectProperty before it reaches the same
 * wrapped context. The constructors put a fresh XmsPropertyContextImpl in place of a null
 * argument. The constructors and the PropertyContext setter give a wrapped object that implements
 * ProviderPropertyContextCallback a back-reference to this wrapper. The cache and validation
 * members keep no state and return fixed results, and Equals compares two wrappers by their full
 * set of property names and values.
 */
using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Common
{
    /// <summary>
    /// The WMQ implementation of the XMS PropertyContext.
    /// </summary>
    public class WmqPropertyContext : XmsPropertyContext, XmsReadablePropertyContext, IValidationInterface, IPropertyCache
    {
        /// <summary>
        /// Holds the actual property values; every read and write made through this wrapper ends up
        /// here.
        /// </summary>
        protected internal XmsPropertyContext xmsPropertyContext;
        /// <summary>
        /// Set only by the two-argument constructor; the other constructors leave it null.
        /// </summary>
        private Hashtable propertyValidators;

        // Tracing support
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqPropertyContext),
                                                                "XmsCommon",
                                                                "amqmxmsstd.NLS.CWSMQMessages");

        private WmqPropertyContext()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqPropertyContext_ctor()");
            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqPropertyContext_ctor()");
        }

        /// <summary>
        /// A null argument gets a new XmsPropertyContextImpl, so the delegating members have a
        /// target. A supplied context that implements ProviderPropertyContextCallback is given this
        /// wrapper as its ProviderPropertyContext, which links the two in both directions.
        /// </summary>
        protected internal WmqPropertyContext(XmsPropertyContext xmsProps)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqPropertyContext_ctor(XmsPropertyContext)");
            if (xmsProps == null)
            {
                xmsPropertyContext = new XmsPropertyContextImpl();
            }
            else
            {
                xmsPropertyContext = xmsProps;
                if (xmsProps is ProviderPropertyContextCallback)
                {
                    ((ProviderPropertyContextCallback)xmsProps).ProviderPropertyContext = this;
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqPropertyContext_ctor(XmsPropertyContext)");
        }

        /// <summary>
        /// Same wrapping rules as the one-argument constructor; it also keeps the supplied
        /// validator table as given, null included.
        /// </summary>
        protected internal WmqPropertyContext(XmsPropertyContext xmsProps, Hashtable propertyValidators)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqPropertyContext_ctor(XmsPropertyContext,Hashtable)");
            if (xmsProps == null)
            {
                xmsPropertyContext = new XmsPropertyContextImpl();
            }
            else
            {
                xmsPropertyContext = xmsProps;
                if (xmsProps is ProviderPropertyContextCallback)
                {
                    ((ProviderPropertyContextCallback)xmsProps).ProviderPropertyContext = this;
                }
            }
            this.propertyValidators = propertyValidators;
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "WmqPropertyContext_ctor(XmsPropertyContext,Hashtable)", null);
            }
        }

        public virtual IEnumerator PropertyNames
        {
            get
            {
                return xmsPropertyContext.PropertyNames;
            }
        }

        /// <summary>
        /// Write-only; hands the table straight to the wrapped context.
        /// </summary>
        public virtual Hashtable BatchProperties
        {
            set
            {
                xmsPropertyContext.BatchProperties = value;
            }
        }

        /// <summary>
        /// Re-links the new context back to this wrapper when it implements
        /// ProviderPropertyContextCallback. Unlike the constructors, a null value is stored as it
        /// is.
        /// </summary>
        public virtual XmsPropertyContext PropertyContext
        {
            set
            {
                xmsPropertyContext = value;
                if (value is ProviderPropertyContextCallback)
                {
                    ((ProviderPropertyContextCallback)value).ProviderPropertyContext = this;
                }
            }
        }

        /// <summary>
        /// Both wrapped contexts must be XmsPropertyContextImpl instances, or the casts throw
        /// InvalidCastException. XmsPropertyContextImpl.CopyProperties does the copy itself.
        /// </summary>
        public void CopyProperties(WmqPropertyContext fromPropContxt)
        {
            ((XmsPropertyContextImpl)xmsPropertyContext).CopyProperties(
                     (XmsPropertyContextImpl)fromPropContxt.xmsPropertyContext);
        }

        public virtual void ClearCachedValue(string key)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ClearCachedValue(String)");
            }
            // Do nothing...no cached items in C#.Net XMS for Properties (currently)

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ClearCachedValue(String)");
            }
        }

        /// <summary>
        /// Two wrappers are equal when they have the same number of names and every name of this
        /// one exists in the other with an equal value, compared by object.Equals, where null
        /// matches only null. Name order does not matter, so {a=1,b=2} equals {b=2,a=1}, but a
        /// boxed Int32 1 and a boxed Int64 1 differ. Any exception during the walk gives false.
        /// </summary>
        public override bool Equals(object o)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Equals(Object)");
            }

            if ((o == null) || !(o is WmqPropertyContext))
            {
                return false;
            }
            WmqPropertyContext that = (WmqPropertyContext)o;
            try
            {
                IEnumerator thisPropertyNames = PropertyNames;
                IEnumerator thatPropertyNames = that.PropertyNames;
                while (thisPropertyNames.MoveNext())
                {
                    // If 'that' has fewer elements then we will return false
                    if (!thatPropertyNames.MoveNext())
                    {
                        return false;
                    }
                    // Otherwise 'that' has at least the number of elements as 'this'.
                    object thatMoveItem = thatPropertyNames.Current;
                    string thisItemName = (string)thisPropertyNames.Current;
                    // Now check that 'that' has a property with the same name as this property...
                    if (!that.PropertyExists(thisItemName))
                    {
                        return false;
                    }
                    // Name exists in that, check for name='value' match
                    object value1 = this.GetObjectProperty(thisItemName);
                    object value2 = that.GetObjectProperty(thisItemName);
                    if ((value1 == null && value2 != null) || (value1 != null && value2 == null))
                    {
                        return false;
                    }
                    if (value1 != null && !value1.Equals(value2))
                    {
                        return false;
                    }
                }
                // 'this' has exhausted its list (without returning false)
                // so check whether there are more items in 'that''s list.
                // If there are then it has more properties, hence return false.
                if (thatPropertyNames.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                return false;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Equals(Object)");
                }
            }
            // Finally, all the elements in 'this' were found in that on an isomorphic name/value basis
            return true;
        }

        /// <summary>
        /// This and the other cache members keep no state: lookups return null, SetCachedValue
        /// reports false and GetCachedValueAll leaves the table untouched.
        /// </summary>
        public virtual Object GetCachedValue(String key)
        {
            return null;
        }

        public virtual void GetCachedValueAll(Hashtable props)
        {
        }

        public virtual string GetCanonicalKey(string keyIn)
        {
            return null;
        }

        public virtual object MapFromCanonical(string keyIn, object valueIn)
        {
            return null;
        }

        public virtual ArrayList MapToCanonical(string keyIn, object valueIn)
        {
            return null;
        }

        public virtual bool SetCachedValue(string key, object value)
        {
            return false;
        }

        /// <summary>
        /// Always throws. An XMSException passed in is rethrown unchanged. Anything else is wrapped
        /// in a new XMSException built for INVALID_VALUE_CWSMQ0003, with the name and value as
        /// inserts and the original as LinkedException.
        /// </summary>
        protected internal virtual void ThrowValidationException(string name, object value, Exception linkedException)
        {
            if (tc.DebugEnabled)
            {
                // Only the XMSC_PASSWORD name has its value replaced by asterisks in the trace;
                // every other name is traced with its value.
                if ("XMSC_PASSWORD".Equals(name))
                {
                    // Obscure Passwords
                    Tr.Debug(tc, "ThrowValidationException(String,Object,Exception) via WMQPropertyContext", name, "********", linkedException);
                }
                else
                {
                    // Publish other parameters
                    Tr.Debug(tc, "ThrowValidationException(String,Object,Exception) via WMQPropertyContext", name, value, linkedException);
                }

            }

            Exception ex = linkedException;

            // A null linkedException is not an XMSException, so it also takes this branch and
            // leaves LinkedException null.
            if (!(linkedException is XMSException))
            {
                XMSException xmsEx = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[] { name, value }, (Exception)null, (object)null);
                xmsEx.LinkedException = linkedException;
                ex = xmsEx;
            }
            XMSException jEx = (XMSException)ex;
            if (tc.DebugEnabled) Tr.Exception(tc, jEx);
            throw jEx;
        }

        public virtual bool ValidateProperty(string name, object value)
        {
            // This is a 'hookin' method whereby a client may add an implementation
            // to do validation.
            return true;
        }

        public virtual string CrossPropertyValidate()
        {
            // This is a 'hookin' method whereby a client may add an implementation
            // to do validation of empties instance, especially ones retrieved from an admin object
            return null;
        }

        public virtual void ClearCachedValueAll()
        {
            // This VC does not use an Hashtable to cache properties, so this method does nothing
        }


        public virtual bool ContainsCachedValue(string key)
        {
            // Hashtables are not used to cache WMQ XMS properties, so this method will always return false.
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Pass through calls to the contained XMSPropertyContext
        public virtual Boolean GetBooleanProperty(String name)
        {
            return xmsPropertyContext.GetBooleanProperty(name);
        }

        public virtual Byte GetByteProperty(String name)
        {
            return xmsPropertyContext.GetByteProperty(name);
        }

        public virtual byte[] GetBytesProperty(String name)
        {
            return xmsPropertyContext.GetBytesProperty(name);
        }

        public virtual Int16 GetSignedByteProperty(String name)
        {
            return xmsPropertyContext.GetSignedByteProperty(name);
        }

        public virtual Char GetCharProperty(String name)
        {
            return xmsPropertyContext.GetCharProperty(name);
        }

        public virtual Double GetDoubleProperty(String name)
        {
            return xmsPropertyContext.GetDoubleProperty(name);
        }

        public virtual Single GetFloatProperty(String name)
        {
            return xmsPropertyContext.GetFloatProperty(name);
        }

        public virtual Int32 GetIntProperty(String name)
        {
            return xmsPropertyContext.GetIntProperty(name);
        }

        public virtual Int64 GetLongProperty(String name)
        {
            return xmsPropertyContext.GetLongProperty(name);
        }

        /// <summary>
        /// Equals reads values from both wrappers through this method.
        /// </summary>
        public virtual object GetObjectProperty(String name)
        {
            return xmsPropertyContext.GetObjectProperty(name);
        }

        public virtual Int16 GetShortProperty(String name)
        {
            return xmsPropertyContext.GetShortProperty(name);
        }

        public virtual String GetStringProperty(String name)
        {
            return xmsPropertyContext.GetStringProperty(name);
        }

        public virtual Boolean PropertyExists(String name)
        {
            return xmsPropertyContext.PropertyExists(name);
        }

        /// <summary>
        /// Each typed setter boxes its value and calls the virtual SetObjectProperty, so an
        /// override of that one method sees every write. SetSignedByteProperty takes an Int16. The
        /// typed getters go straight to the wrapped context and leave any type conversion to it.
        /// </summary>
        public virtual void SetBooleanProperty(String name, Boolean value)
        { SetObjectProperty(name, value); }
        public virtual void SetByteProperty(String name, Byte value)
        { SetObjectProperty(name, value); }
        public virtual void SetBytesProperty(String name, byte[] value)
        { SetObjectProperty(name, value); }
        public virtual void SetSignedByteProperty(String name, Int16 value)
        { SetObjectProperty(name, value); }
        public virtual void SetCharProperty(String name, Char value)
        { SetObjectProperty(name, value); }
        public virtual void SetDoubleProperty(String name, Double value)
        { SetObjectProperty(name, value); }
        public virtual void SetFloatProperty(String name, Single value)
        { SetObjectProperty(name, value); }
        public virtual void SetShortProperty(String name, Int16 value)
        { SetObjectProperty(name, value); }
        public virtual void SetIntProperty(String name, Int32 value)
        { SetObjectProperty(name, value); }
        public virtual void SetLongProperty(String name, Int64 value)
        { SetObjectProperty(name, value); }
        public virtual void SetStringProperty(String name, String value)
        { SetObjectProperty(name, value); }

        /// <summary>
        /// Forwards the write unchanged to the wrapped context; no validation hook of this class is
        /// called on this path.
        /// </summary>
        public virtual void SetObjectProperty(string name, object value)
        {
            xmsPropertyContext.SetObjectProperty(name, value);
        }
    }
}
