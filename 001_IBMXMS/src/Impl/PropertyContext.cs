using System;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    internal abstract class PropertyContext : IPropertyContext
    {
        // Turn on FFST Trace
        static private readonly TraceComponent tc = Tr.Register(typeof(PropertyContext), "XmsExternal",
                    "amqmxmsstd.NLS.CWSIAXMSMessages");

        protected static Hashtable xmsPropertyNames_;

        static PropertyContext()
        {
            xmsPropertyNames_ = new Hashtable(100);
            xmsPropertyNames_["XMSC_ACKNOWLEDGE_MODE"] = true;
            xmsPropertyNames_["XMSC_CLIENT_ID"] = true;
            xmsPropertyNames_["XMSC_CONNECTION_TYPE"] = true;
            xmsPropertyNames_["deliveryMode"] = true;
            xmsPropertyNames_["XMSC_DISABLE_MSG_ID"] = true;
            xmsPropertyNames_["XMSC_DISABLE_MSG_TS"] = true;
            xmsPropertyNames_["XMSC_IC_PROVIDER_URL"] = true;
            xmsPropertyNames_["XMSC_IC_SECURITY_AUTHENTICATION"] = true;
            xmsPropertyNames_["XMSC_IC_SECURITY_CREDENTIALS"] = true;
            xmsPropertyNames_["XMSC_IC_SECURITY_PRINCIPAL"] = true;
            xmsPropertyNames_["XMSC_IC_SECURITY_PROTOCOL"] = true;
            xmsPropertyNames_["XMSC_IC_URL"] = true;
            xmsPropertyNames_["XMSC_IS_SUBSCRIPTION_MULTICAST"] = true;
            xmsPropertyNames_["XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST"] = true;
            xmsPropertyNames_["JMSCorrelationID"] = true;
            xmsPropertyNames_["JMSDeliveryMode"] = true;
            xmsPropertyNames_["JMSDestination"] = true;
            xmsPropertyNames_["JMSExpiration"] = true;
            xmsPropertyNames_["JMS_IBM_Character_Set"] = true;
            xmsPropertyNames_["JMS_IBM_Encoding"] = true;
            xmsPropertyNames_["JMS_IBM_ExceptionMessage"] = true;
            xmsPropertyNames_["JMS_IBM_ExceptionProblemDestination"] = true;
            xmsPropertyNames_["JMS_IBM_ExceptionReason"] = true;
            xmsPropertyNames_["JMS_IBM_ExceptionTimestamp"] = true;
            xmsPropertyNames_["JMS_IBM_Feedback"] = true;
            xmsPropertyNames_["JMS_IBM_Format"] = true;
            xmsPropertyNames_["JMS_IBM_Last_Msg_In_Group"] = true;
            xmsPropertyNames_["JMS_IBM_MsgType"] = true;
            xmsPropertyNames_["JMS_IBM_PutApplType"] = true;
            xmsPropertyNames_["JMS_IBM_PutDate"] = true;
            xmsPropertyNames_["JMS_IBM_PutTime"] = true;
            xmsPropertyNames_["JMS_IBM_Report_COA"] = true;
            xmsPropertyNames_["JMS_IBM_Report_COD"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Discard_Msg"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Exception"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Expiration"] = true;
            xmsPropertyNames_["JMS_IBM_Report_NAN"] = true;
            xmsPropertyNames_["JMS_IBM_Report_PAN"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Pass_Correl_ID"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Pass_Msg_ID"] = true;
            xmsPropertyNames_["JMS_IBM_System_MessageID"] = true;
            xmsPropertyNames_["XMSC_JMS_MAJOR_VERSION"] = true;
            xmsPropertyNames_["JMSMessageID"] = true;
            xmsPropertyNames_["XMSC_JMS_MINOR_VERSION"] = true;
            xmsPropertyNames_["JMSPriority"] = true;
            xmsPropertyNames_["JMSRedelivered"] = true;
            xmsPropertyNames_["JMSReplyto"] = true;
            xmsPropertyNames_["JMSTimestamp"] = true;
            xmsPropertyNames_["JMSType"] = true;
            xmsPropertyNames_["XMSC_JMS_VERSION"] = true;
            xmsPropertyNames_["JMSXAppID"] = true;
            xmsPropertyNames_["JMSXDeliveryCount"] = true;
            xmsPropertyNames_["JMSXGroupID"] = true;
            xmsPropertyNames_["JMSXGroupSeq"] = true;
            xmsPropertyNames_["JMSXUserID"] = true;
            xmsPropertyNames_["XMSC_MAJOR_VERSION"] = true;
            xmsPropertyNames_["XMSC_MINOR_VERSION"] = true;
            xmsPropertyNames_["XMSC_NOLOCAL"] = true;
            xmsPropertyNames_["XMSC_PASSWORD"] = true;
            xmsPropertyNames_["priority"] = true;
            xmsPropertyNames_["XMSC_PROVIDER_NAME"] = true;
            xmsPropertyNames_["XMSC_RTT_BROKER_PING_INTERVAL"] = true;
            xmsPropertyNames_["XMSC_RTT_CONNECTION_PROTOCOL"] = true;
            xmsPropertyNames_["XMSC_RTT_HOST_NAME"] = true;
            xmsPropertyNames_["XMSC_RTT_LOCAL_ADDRESS"] = true;
            xmsPropertyNames_["multicast"] = true;
            xmsPropertyNames_["XMSC_RTT_PORT"] = true;
            xmsPropertyNames_["timeToLive"] = true;
            xmsPropertyNames_["XMSC_TRANSACTED"] = true;
            xmsPropertyNames_["XMSC_USERID"] = true;
            xmsPropertyNames_["XMSC_VERSION"] = true;
            xmsPropertyNames_["busName"] = true;
            xmsPropertyNames_["XMSC_WPM_CONNECTION_PROTOCOL"] = true;
            xmsPropertyNames_["XMSC_WPM_CONNECTION_PROXIMITY"] = true;
            xmsPropertyNames_["durableSubscriptionHome"] = true;
            xmsPropertyNames_["XMSC_WPM_HOST_NAME"] = true;
            xmsPropertyNames_["XMSC_WPM_INHIBIT_DESTINATION"] = true;
            xmsPropertyNames_["XMSC_WPM_LOCAL_ADDRESS"] = true;
            xmsPropertyNames_["XMSC_WPM_ME_NAME"] = true;
            xmsPropertyNames_["multicast"] = true;
            xmsPropertyNames_["XMSC_WPM_NON_PERSISTENT_MAP"] = true;
            xmsPropertyNames_["XMSC_WPM_PERSISTENT_MAP"] = true;
            xmsPropertyNames_["XMSC_WPM_PORT"] = true;
            xmsPropertyNames_["XMSC_WPM_PROVIDER_ENDPOINTS"] = true;
            xmsPropertyNames_["XMSC_WPM_READ_AHEAD"] = true;
            xmsPropertyNames_["XMSC_WPM_TARGET_GROUP"] = true;
            xmsPropertyNames_["XMSC_WPM_TARGET_SIGNIFICANCE"] = true;
            xmsPropertyNames_["XMSC_WPM_TARGET_TRANSPORT_CHAIN"] = true;
            xmsPropertyNames_["XMSC_WPM_TARGET_TYPE"] = true;
            xmsPropertyNames_["XMSC_WPM_TEMP_Q_PREFIX"] = true;
            xmsPropertyNames_["XMSC_WPM_TEMP_TOPIC_PREFIX"] = true;
            xmsPropertyNames_["topicSpace"] = true;
        }

        internal virtual bool IsMessageProperty
        {
            get
            {
                return (false);
            }
        }

        internal object this[string name]
        {
            get
            {
                return (GetObjectProperty(name));
            }

            set
            {
                SetObjectProperty(name, value);
            }
        }
        #region implementing IPropertyContext interface
        public virtual byte[] GetBytesProperty(string name)
        {
            return (ParseBytes(GetObjectProperty(name), name));
        }

        public virtual bool GetBooleanProperty(string name)
        {
            return (ParseBoolean(GetObjectProperty(name), name));
        }

        public virtual byte GetByteProperty(string name)
        {
            return (ParseByte(GetObjectProperty(name), name));
        }

        public virtual short GetSignedByteProperty(string name)
        {
            return (ParseSignedByte(GetObjectProperty(name), name));
        }

        public virtual char GetCharProperty(string name)
        {
            return (ParseChar(GetObjectProperty(name), name));
        }

        public virtual short GetShortProperty(string name)
        {
            return (ParseInt16(GetObjectProperty(name), name));
        }

        public virtual int GetIntProperty(string name)
        {
            return (ParseInt32(GetObjectProperty(name), name));
        }

        public virtual long GetLongProperty(string name)
        {
            return (ParseInt64(GetObjectProperty(name), name));
        }

        public virtual float GetFloatProperty(string name)
        {
            return (ParseSingle(GetObjectProperty(name), name));
        }

        public virtual double GetDoubleProperty(string name)
        {
            return (ParseDouble(GetObjectProperty(name), name));
        }

        public virtual string GetStringProperty(string name)
        {
            return (ParseString(GetObjectProperty(name), name));
        }

        public abstract object GetObjectProperty(string name);

        public virtual void SetBytesProperty(string name, byte[] value)
        {
            SetObjectProperty(name, value);
        }

        public virtual void SetBooleanProperty(string name, bool value)
        {
            SetObjectProperty(name, value);
        }

        public virtual void SetByteProperty(string name, byte value)
        {
            SetObjectProperty(name, value);
        }

        public virtual void SetSignedByteProperty(string name, short value)
        {
            SetByteProperty(name, unchecked((byte)(sbyte)value));
        }

        public virtual void SetCharProperty(string name, char value)
        {
            SetObjectProperty(name, value);
        }

        public virtual void SetShortProperty(string name, short value)
        {
            SetObjectProperty(name, value);
        }

        public virtual void SetIntProperty(string name, int value)
        {
            SetObjectProperty(name, value);
        }

        public virtual void SetLongProperty(string name, long value)
        {
            SetObjectProperty(name, value);
        }

        public virtual void SetFloatProperty(string name, float value)
        {
            SetObjectProperty(name, value);
        }

        public virtual void SetDoubleProperty(string name, double value)
        {
            SetObjectProperty(name, value);
        }

        public virtual void SetStringProperty(string name, string value)
        {
            SetObjectProperty(name, value);
        }

        public abstract void SetObjectProperty(string name, object value);
        #endregion implementing IPropertyContext interface

        #region  Helper functions
        internal string GetBadConvertMessage(object obj, string propName, string dType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetBadConvertMessage");
            string bType = null;
            if (!(obj is byte[]))
                bType = obj.GetType().Name;
            else
                bType = "Byte[]";

            string msg = XMSErrUtils.NLS.FormatResString("INVALID_TYPE_CONVERSION_CWSIA0104", propName, bType, dType);
            if (tc.EntryEnabled) Tr.Exit(tc, "GetBadConvertMessage");
            return msg;
        }

        internal XMSException NewBadConvertException(object obj, string propName, string dType, TraceComponent callerTc, string trcMsg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NewBadConvertException");
            string bType = null;
            if (!(obj is byte[]))
                bType = obj.GetType().Name;
            else
                bType = "Byte[]";

            Type exceptionType = typeof(XMSException);
            if (IsMessageProperty)
                exceptionType = typeof(MessageFormatException);
            XMSException ex = null;

            if (tc != null)
                ex = (XMSException)XMSErrUtils.NewException(exceptionType, "INVALID_TYPE_CONVERSION_CWSIA0104", new object[] { propName, bType, dType }, null, this, tc, null);
            else
                ex = (XMSException)XMSErrUtils.NewException(exceptionType, "INVALID_TYPE_CONVERSION_CWSIA0104", new object[] { propName, bType, dType }, null, null);

            if (tc.EntryEnabled) Tr.Exit(tc, "NewBadConvertException");
            return ex;
        }

        private void CheckSettablePropertyName(string propertyName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckSettablePropertyName()");
            if (tc.DebugEnabled) Tr.Debug(tc, "CheckSettablePropertyName(): Property Name : " + propertyName);

            try
            {
                if (xmsPropertyNames_.ContainsKey(propertyName))
                    return;

                // This section is based on:
                //        http://java.sun.com/j2se/1.3/docs/api/java/lang/Character.html#isJavaIdentifierStart(char)
                //        http://java.sun.com/j2se/1.3/docs/api/java/lang/Character.html#isJavaIdentifierPart(char)
                if (propertyName == null || !IsJavaIdentifierStart(propertyName[0]))
                    throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_PROPNAME_CWSIA0112", new object[] { propertyName }, null, this, tc, null);

                int strLen = propertyName.Length;
                for (int i = 0; i < strLen; i++)
                {
                    if (!IsJavaIdentifierPart(propertyName[i]))
                        throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_PROPNAME_CWSIA0112", new object[] { propertyName }, null, this, tc, null);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckSettablePropertyName()");
            }
        }

    internal static bool IsJavaIdentifierStart(char c)
    {
        if (char.IsLetter(c))
            return true;

        UnicodeCategory uCategory = char.GetUnicodeCategory(c);
        if (uCategory == UnicodeCategory.CurrencySymbol ||
             uCategory == UnicodeCategory.ConnectorPunctuation)
            return true;

        return false;
    }

    internal static bool IsJavaIdentifierPart(char c)
    {
        if (char.IsLetter(c))
            return true;

        UnicodeCategory uCategory = char.GetUnicodeCategory(c);
        if (uCategory == UnicodeCategory.CurrencySymbol ||
            uCategory == UnicodeCategory.ConnectorPunctuation ||
            uCategory == UnicodeCategory.DecimalDigitNumber ||
            uCategory == UnicodeCategory.LetterNumber ||
            uCategory == UnicodeCategory.SpacingCombiningMark ||
            uCategory == UnicodeCategory.NonSpacingMark)
            return true;

        // UnicodeCategory.Control
        if (c >= '\u0000' && c <= '\u0008')
            return true;
        if (c >= '\u000E' && c <= '\u001B')
            return true;
        if (c >= '\u007F' && c <= '\u009f')
            return true;

        // UnicodeCategory.Format
        if (uCategory == UnicodeCategory.Format)
            return true;

        return false;
    }

    protected virtual void CheckNotNullPropName(string name, string callingMethodName)
    {
        bool nameIsNull = (name == null);
        if (nameIsNull || name == "")
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "CheckPropName(): Invalid field name: " + name + " as parameter to " + callingMethodName);
            throw XMSErrUtils.NewException(nameIsNull ? typeof(System.ArgumentNullException) : typeof(System.ArgumentException), "INVALID_PROPNAME_CWSIA0112", new object[] { nameIsNull ? "null" : "\"\"" }, null, this, tc, null);
        }
    }

    protected virtual void CheckPropName(string name, string callingMethodName)
    {
      CheckNotNullPropName(name, callingMethodName);
      CheckSettablePropertyName(name);
    }

        #endregion Internal methods

        #region Protected

        #region Parsing methods
        protected internal bool ParseBoolean(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseBoolean");
            try
            {
                bool retBool = false;
                if (obj != null)
                {
                    if (obj is bool)
                        retBool = (bool)obj;
                    else
                    {
                        if (obj is string)
                        {
                            string s = obj as string;

                            if ((string.Compare(s, "true", true) == 0) ||
                                (s == "1"))
                                s = bool.TrueString;
                            else
                                if ((string.Compare(s, "false", true) == 0) ||
                                    (s == "0"))
                                s = bool.FalseString;

                            retBool = System.Convert.ToBoolean(s);
                        }
                        else
                            throw NewBadConvertException(obj, name, "Boolean", null, null);
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ParseBoolean(): Retrieved object is null - " + name);
                    throw new System.NullReferenceException(name);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ParseBoolean(): Result = " + retBool.ToString());
                return retBool;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseBoolean");
            }
        }

        protected internal byte ParseByte(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseByte");
            try
            {
                byte retByte = 0;

                if (obj != null)
                {
                    if (obj is System.Byte)
                        retByte = (byte)obj;
                    else if (obj is bool)
                        retByte = System.Convert.ToByte((bool)obj);
                    else if (obj is string)
                    {
                        try
                        {
                            retByte = System.Convert.ToByte(obj as string, 10);
                        }
                        catch (System.Exception ex)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Exception while converting to Byte");
                                Tr.Exception(tc, ex);
                            }
                            throw;
                        }
                    }
                    else
                    {
                        Exception ex = (Exception)NewBadConvertException(obj, name, "Byte", null, null);
                        if (tc.DebugEnabled) Tr.Debug(tc, "ParseByte(): Invalid conversion: " + ex);
                        throw ex;
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ParseByte(): Retrieved object is null - " + name);
                    throw new System.NullReferenceException(name);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ParseByte(): Result = " + retByte.ToString());
                return retByte;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseByte");
            }
        }

        protected internal sbyte ParseSignedByte(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseSignedByte(obj,name)");
            try
            {
                sbyte retSByte = 0;

                if (obj != null)
                {
                    if (obj is Byte)
                        retSByte = (sbyte)((Byte)obj);
                    else if (obj is bool)
                        retSByte = System.Convert.ToSByte((bool)obj);
                    else
                        if (obj is String)
                    {
                        try
                        {
                            retSByte = System.Convert.ToSByte(obj as string, 10);
                        }
                        catch (System.Exception ex)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Exception while converting to SignedByte");
                                Tr.Exception(tc, ex);
                            }
                            throw;
                        }
                    }
                    else
                    {
                        Exception ex = (Exception)NewBadConvertException(obj, name, "SignedByte", null, null);
                        if (tc.DebugEnabled) Tr.Debug(tc, "ParseByte(): Invalid conversion: " + ex);
                        throw ex;
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ParseSignedByte(): Retrieved object is null - " + name);
                    throw new System.NullReferenceException(name);
                }

                return retSByte;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseSignedByte(obj,name)");
            }
        }

        protected internal char ParseChar(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseChar");
            try
            {
                char retChar = (char)0;

                if (obj != null)
                {
                    if (obj is char)
                        retChar = (char)obj;
#if !COMPACTXMS71
                    else
                      if (obj is string)
                    {
                        try
                        {
                            retChar = System.Convert.ToChar(obj as string);
                        }
                        catch (System.Exception ex)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Exception while converting to Char");
                            if (tc.DebugEnabled) Tr.Exception(tc, ex);
                            throw;
                        }
                    }
#endif
                    else if (obj is short)
                    {
                        retChar = unchecked((char)(short)obj);
                    }
                    else
                    {
                        Exception ex = (Exception)NewBadConvertException(obj, name, "Char", null, null);
                        if (tc.DebugEnabled) Tr.Debug(tc, "ParseChar(): Invalid conversion: " + ex);
                        throw ex;
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ParseChar(): Retrieved object is null - " + name);
                    throw new System.NullReferenceException(name);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ParseChar(): Result = " + retChar.ToString());
                return retChar;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseChar");
            }
        }

        protected internal double ParseDouble(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseDouble");
            try
            {
                double retDouble = 0.0;

                if (obj != null)
                {
                    if (obj is double)
                        retDouble = (double)obj;
                    else if (obj is float)
                        retDouble = System.Convert.ToDouble((float)obj);
#if !COMPACTXMS71
                    else
                      if (obj is string)
                    {
                        try
                        {
                            retDouble = System.Convert.ToDouble(obj as string);
                        }
                        catch (System.Exception ex)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Exception while converting to Double");
                            if (tc.DebugEnabled) Tr.Exception(tc, ex);
                            throw;
                        }
                    }
#endif
                    else
                    {
                        Exception ex = (Exception)NewBadConvertException(obj, name, "Double", null, null);
                        if (tc.DebugEnabled) Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + ex);
                        throw ex;
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ParseDouble(): Retrieved object is null - " + name);
                    throw new System.NullReferenceException(name);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ParseDouble(): Result = " + retDouble.ToString());
                return retDouble;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseDouble");
            }
        }

        protected internal float ParseSingle(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseSingle");
            try
            {
                float retFloat = 0f;

                if (obj != null)
                {
                    if (obj is float)
                        retFloat = (float)obj;
#if !COMPACTXMS71
                    else
                      if (obj is string)
                    {
                        try
                        {
                            retFloat = System.Convert.ToSingle(obj as string);
                        }
                        catch (System.Exception ex)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Exception while converting to ToSingle");
                            if (tc.DebugEnabled) Tr.Exception(tc, ex);
                            throw;
                        }
                    }
#endif
                    else
                        throw NewBadConvertException(obj, name, "Single", null, null);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ParseSingle(): Retrieved object is null - " + name);
                    throw new System.NullReferenceException(name);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ParseSingle(): Result = " + retFloat.ToString());
                return retFloat;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseSingle");
            }
        }

        protected internal int ParseInt32(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseInt32");
            try
            {
                int retInt = 0;

                if (obj != null)
                {
                    if (obj is int)
                        retInt = (int)obj;
#if !COMPACTXMS71
                    else if (obj is string)
                    {
                        try
                        {
                            retInt = System.Convert.ToInt32(obj as string);
                        }
                        catch (System.Exception ex)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Exception while converting to Int32");
                            if (tc.DebugEnabled) Tr.Exception(tc, ex);
                            throw;
                        }
                    }
#endif
                    else if (obj is bool)
                      retInt = System.Convert.ToInt32((bool)obj);
                    else if (obj is byte)
                      retInt = System.Convert.ToInt32((byte)obj);
                    else if (obj is short)
                            retInt = System.Convert.ToInt32((short)obj);
                    else
                        throw NewBadConvertException(obj, name, "Int32", null, null);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ParseInt32(): Retrieved object is null - " + name);
                    throw new System.NullReferenceException(name);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ParseInt32(): Result = " + retInt.ToString());
                return retInt;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseInt32");
            }
        }

        protected internal long ParseInt64(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseInt64");
            try
            {
                long retInt64 = 0;
                if (obj != null)
                {
                    if (obj is long)
                        retInt64 = (long)obj;
#if !COMPACTXMS71
                    else if (obj is string)
                    {
                        try
                        {
                            retInt64 = System.Convert.ToInt64(obj as string);
                        }
                        catch (System.Exception ex)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Exception while converting to Int64");
                            if (tc.DebugEnabled) Tr.Exception(tc, ex);
                            throw;
                        }
                    }
#endif
                    else if (obj is bool)
                        retInt64 = System.Convert.ToInt64((bool)obj);
                    else if (obj is byte)
                        retInt64 = System.Convert.ToInt64((byte)obj);
                    else if (obj is short)
                        retInt64 = System.Convert.ToInt64((short)obj);
                    else if (obj is int)
                        retInt64 = System.Convert.ToInt64((int)obj);
                    else
                        throw NewBadConvertException(obj, name, "Int64", null, null);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ParseInt64(): Retrieved object is null - " + name);
                    throw new System.NullReferenceException(name);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ParseInt64(): Result = " + retInt64.ToString());
                return retInt64;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseInt64");
            }
        }

        protected internal short ParseInt16(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseInt16");
            try
            {
                short retInt16 = 0;

                if (obj != null)
                {
                    if (obj is short)
                        retInt16 = (short)obj;
#if !COMPACTXMS71
                    else
                      if (obj is string)
                    {
                        try
                        {
                            retInt16 = System.Convert.ToInt16(obj as string);
                        }
                        catch (System.Exception ex)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Exception while converting to Int16");
                            if (tc.DebugEnabled) Tr.Exception(tc, ex);
                            throw;
                        }
                    }
#endif
                    else if (obj is bool)
                        retInt16 = System.Convert.ToInt16((bool)obj);
                    else
                      if (obj is byte)
                        retInt16 = System.Convert.ToInt16((byte)obj);
                    else
                        throw NewBadConvertException(obj, name, "Int16", null, null);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ParseInt16(): Retrieved object is null - " + name);
                    throw new System.NullReferenceException(name);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ParseInt16(): Result = " + retInt16.ToString());
                return retInt16;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseInt16");
            }
        }

        protected internal string ParseString(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseString");
            try
            {
                string retStr = null;
                if (obj is byte[])
                {
                    byte[] bytes = (byte[])obj;
                    if (bytes.Length > (Int32.MaxValue / 2))
                    {
                        throw NewBadConvertException(obj, name, "String", null, null);
                    }
                    StringBuilder sb = new StringBuilder(bytes.Length * 2);
                    char[] hex = new char[] {
                    '0', '1', '2', '3', '4', '5', '6', '7',
                    '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

                    foreach (byte b in bytes)
                    {
                        sb.Append(hex[b >>> 4]);
                        sb.Append(hex[b & 0xf]);
                    }

                    retStr = sb.ToString();
                }
                else
                {
                    retStr = obj as string;
                    if (retStr == null)
                    {
                        if (obj != null)
                            retStr = obj.ToString();
                    }
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "ParseString(): Result = " + retStr);
                return retStr;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseString");
            }
        }

        protected internal byte[] ParseBytes(object obj, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseBytes");
            try
            {
                byte[] retBytes = null;

                if (obj != null)
                {
                    if (obj is byte[])
                        retBytes = (byte[])obj;
                    else
                        throw NewBadConvertException(obj, name, "Byte[]", null, null);
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "ParseBytes(): Result = " + retBytes);
                return retBytes;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseBytes");
            }
        }

        protected internal object ParseObjectAsType(object obj, Type type, string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseObjectAsType");
            try
            {
                object outObj = null;

                if (obj != null)
                {
                    if (type == typeof(System.String))
                    {
                        if (obj is System.Byte[])
                            outObj = System.Text.Encoding.UTF8.GetString((byte[])obj);
                        else
                            outObj = ParseString(obj, name);
                    }
                    else if (type == typeof(bool))
                        outObj = ParseBoolean(obj, name);
                    else if (type == typeof(byte))
                        outObj = ParseByte(obj, name);
                    else if (type == typeof(byte[]))
                        outObj = ParseBytes(obj, name);
                    else if (type == typeof(char))
                        outObj = ParseChar(obj, name);
                    else if (type == typeof(short))
                        outObj = ParseInt16(obj, name);
                    else if (type == typeof(int))
                        outObj = ParseInt32(obj, name);
                    else if (type == typeof(long))
                        outObj = ParseInt64(obj, name);
                    else if (type == typeof(float))
                        outObj = ParseSingle(obj, name);
                    else if (type == typeof(double))
                        outObj = ParseDouble(obj, name);
                    else
                        throw NewBadConvertException(obj, name, type.ToString(), null, null);
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "ParseObjectAsType(): Result = " + ((outObj != null) ? outObj.ToString() : null));
                return outObj;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseObjectAsType");
            }
        }

        #endregion Parsing Methods

        #endregion Protected

        #region Message Property methods
        public virtual bool PropertyExists(string propertyName)
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "PropertyExists");
          bool res = (GetObjectProperty(propertyName) != null);
          if (tc.DebugEnabled) Tr.Debug(tc, "PropertyExists(): Result = " + res);
          if (tc.EntryEnabled) Tr.Exit(tc, "PropertyExists");
          return res;
        }

        #endregion Message Property Methods
    }
}
