/*
 * Holds a table of named properties and reads them back as typed values. Most typed getters fetch
 * the raw object through GetObjectProperty and decide from IsDefaultProperty what an absent name
 * means. They then hand the value to a Parse helper, which accepts the stored type, a few related
 * types and strings, and otherwise throws an exception built by NewBadConvertException. The table
 * is either a fresh synchronized Hashtable or, when a constructor is told not to copy, the very
 * table passed in, so several contexts can share one. Equality compares the string form of every
 * value, and ToString lists name and value pairs with the password masked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using IBM.XMS.Client;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{

	/// <summary>
	/// The getters are virtual, and GetObjectProperty is the one lookup every typed getter goes
	/// through, so a subclass that overrides it changes what all of them return.
	/// </summary>
	public class XmsReadablePropertyContextImpl : XmsReadablePropertyContext
	{
		#region Static strings and constants

		/// <summary>
		/// IsDefaultProperty treats names that begin with any of these three prefixes as default
		/// properties. For such names, GetBooleanProperty and GetIntProperty return false or 0 when
		/// the name is absent instead of throwing.
		/// </summary>
		private const string XMSC_PREFIX = "XMSC_";
		private const string JMSX_PREFIX = "JMSX";
		private const string JMS_IBM_PREFIX = "JMS_IBM_";
		
		#endregion Static strings and constants

		/// <summary>
		/// Tracing
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(XmsReadablePropertyContextImpl),
																"XmsClientImpl",
																"amqmxmsstd.NLS.CWSMQMessages");

		/// <summary>
		/// properties_ container 
		/// </summary>
		internal Hashtable properties_;

		/// <summary>
		/// Constructor
		/// </summary>
		public XmsReadablePropertyContextImpl()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "XmsReadablePropertyContextImpl_ctor()");

			// The synchronized wrapper makes each single Hashtable call thread-safe. The readers
			// below also lock this object around their reads. The copy constructor may replace
			// this table with the caller's own.
			properties_ = Hashtable.Synchronized(new Hashtable());

			//creating a synchronized properties list- also ensures act as  
			// as a synchronized object for synchronization.


			if (tc.EntryEnabled)
				Tr.Exit(tc, "XmsReadablePropertyContextImpl_ctor()");

		} // XmsReadablePropertyContextImpl

		/// <summary>
		/// Constructor
		/// </summary>
		public XmsReadablePropertyContextImpl(Hashtable propsTable, bool doCopy)
			: this()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "XmsReadablePropertyContextImpl_ctor(propsTable, doCopy)", doCopy);

			try
			{
				// Holding the source table's monitor during the copy means any code that also
				// locks that table object cannot change it halfway through.
				lock (propsTable)
				{
					// With doCopy true, this context gets its own table holding the same entries.
					// Later puts or removes on either table do not affect the other.
					if (doCopy)
					{
						IEnumerator iter = propsTable.Keys.GetEnumerator();
						while (iter.MoveNext())
						{
							Object key = iter.Current;
							// Only the entries are copied, not the values. Reference-type values,
							// such as byte arrays, are the same objects in both tables.
							properties_[key] = propsTable[key];
						}
					}
					else
					{
						// Without copying, this context uses the caller's table itself and drops
						// the synchronized wrapper made by this(). Changes through either holder
						// are seen by both, and the table is synchronized only if the caller's
						// table was.
						properties_ = propsTable;
					}
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "XmsReadablePropertyContextImpl_ctor(propsTable, doCopy)");
			}

		} // XmsReadablePropertyContextImpl

		/// <summary>
		/// Uses the other context's table under the same doCopy rule. With doCopy false, the two
		/// contexts read and write one shared table.
		/// </summary>
		public XmsReadablePropertyContextImpl(XmsReadablePropertyContextImpl other, bool doCopy)
			: this(other.properties_, doCopy) { }


		/// <summary>
		/// Returns false here. A subclass that returns true makes NewBadConvertException build a
		/// MessageFormatException instead of a plain XMSException.
		/// </summary>
		internal virtual bool IsMessageProperty {
			get{ return false; }
		} // IsMessageProperty

		/// <summary>
		/// Returns the live table rather than a copy, so a caller that changes it changes this
		/// context.
		/// </summary>
		protected internal virtual Hashtable Properties {
			get { return properties_; }

		} // Properties


		#region XmsReadablePropertyContext methods

		/// <summary>
		/// Check if IBM specific
		/// </summary>
		public virtual bool IsDefaultProperty(String name) {
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "IsDefaultProperty(String)", name);
			}

			// A null name is never a default property. Each test compares only the first
			// prefix-length characters, case-sensitively. A name beginning with JMSX matches,
			// while one beginning with jmsx, or one shorter than the prefix, does not.
			bool res = false;
			if (name != null)
			{
				if (String.Compare(name, 0, XmsReadablePropertyContextImpl.XMSC_PREFIX, 0, XmsReadablePropertyContextImpl.XMSC_PREFIX.Length ) == 0
					|| String.Compare(name, 0, XmsReadablePropertyContextImpl.JMSX_PREFIX, 0, XmsReadablePropertyContextImpl.JMSX_PREFIX.Length) == 0
					|| String.Compare(name, 0, XmsReadablePropertyContextImpl.JMS_IBM_PREFIX, 0, XmsReadablePropertyContextImpl.JMS_IBM_PREFIX.Length) == 0)
				{
					res = true;
				}
			}

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "IsDefaultProperty(String)", name, res);
			}

			return res;
		} // IsDefaultProperty

		/// <summary>
		/// Gets a property for the specified name.
		/// </summary>
		public virtual object GetObjectProperty(String name)
		{
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetObjectProperty(String)", name);
			}

			object res = null;
			lock (properties_)
			{
				// A missing name and a name stored with a null value both give null here;
				// PropertyExists tells them apart. A null name makes the Hashtable indexer throw
				// ArgumentNullException.
				res = properties_[name];
			}

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "GetObjectProperty(String)", name, res);
			}

			return res;

		} // GetObjectProperty

		/// <summary>
		/// Gets a property to the specified name of type byte[] 
		/// </summary>
		public virtual byte[] GetBytesProperty(String name)
		{
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetBytesProperty(String)", name);
			}

			Object obj = null;
			byte[] res = null;
			try
			{
				obj = GetObjectProperty(name);
				// An absent name returns null rather than throwing, whether or not it has a
				// default prefix.
				if (obj == null)
				{
					res = null;
				}
				else if (obj is byte[])
				{
					// Returns a fresh copy, so writes into the returned array do not change the
					// stored property.
					byte[] bobj = (byte[])obj;
					res = new byte[bobj.Length];
					Buffer.BlockCopy(bobj, 0, res, 0, bobj.Length);
				}
				else
				{
					// Any other stored type, including a string, is rejected. The target type name
					// is passed as null.
					throw NewBadConvertException(obj, name, null, null, null);
				}

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetBytesProperty(String)", name, res);
				}
			}

			return res;
		} // GetBytesProperty

		public virtual bool GetBooleanProperty(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetBooleanProperty(String)", name);
			}

			Object obj = GetObjectProperty(name);
			Boolean res = false;
			try
			{

				// An absent name is an error unless it has a default prefix. In that case false is
				// returned and the finally block still traces the exit.
				if (obj == null && !IsDefaultProperty(name))
				{
					throw ExceptionHelper.Create(typeof(NullReferenceException), 
						"XMSCC0084", 
						new Object[]{ name },
						tc.NLSHelper );
				}
				if (obj == null && IsDefaultProperty(name))
				{
					return false;
				}

				// A stored non-null value may be a Boolean or one of the strings that ParseBoolean
				// recognises.
				res = ParseBoolean(obj, name);

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetBooleanProperty(String)", name, res);
				}

			}
			return res;
		} // GetBooleanProperty

		public virtual byte GetByteProperty(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetByteProperty(String)", name);
			}

			byte res = 0;
			try
			{
				Object obj = GetObjectProperty(name);
				// Only an absent non-default name fails here. An absent default-prefixed name
				// still reaches ParseByte as null, and ParseByte raises its own null-value
				// exception.
				if (obj == null && !IsDefaultProperty(name))
				{
					throw ExceptionHelper.Create(typeof(NullReferenceException), 
						"XMSCC0084", 
						new Object[]{ name },
						tc.NLSHelper);

				}


				// Stored byte, sbyte, bool and decimal strings are accepted; see ParseByte for how
				// negative values wrap.
				res = ParseByte(obj, name);

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetByteProperty(String)", name, res);
				}

			}

			return res;
		} // GetByteProperty

		public virtual char GetCharProperty(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetCharProperty(String)", name);
			}

			char res = ' ';
			try
			{
				Object obj = GetObjectProperty(name);
				// As in GetByteProperty, an absent default-prefixed name reaches ParseChar as null
				// and fails there.
				if (obj == null && !IsDefaultProperty(name))
				{
					throw ExceptionHelper.Create(typeof(NullReferenceException), 
						"XMSCC0084", 
						new Object[]{ name },
						tc.NLSHelper);

				}


				res = ParseChar(obj, name);

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetCharProperty(String)", name, res);
				}

			}

			return res;
		} // GetCharProperty

		public virtual short GetShortProperty(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetShortProperty(String)", name);
			}

			short res = 0;
			try
			{
				Object obj = GetObjectProperty(name);
				// As in GetByteProperty, an absent default-prefixed name reaches ParseInt16 as
				// null and fails there.
				if (obj == null && !IsDefaultProperty(name))
				{
					throw ExceptionHelper.Create(typeof(NullReferenceException), 
						"XMSCC0084", 
						new Object[]{ name },
						tc.NLSHelper);

				}


				res = ParseInt16(obj, name);

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetShortProperty(String)", name, res);
				}

			}

			return res;
		} // GetShortProperty

		public virtual int GetIntProperty(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetIntProperty(String)", name);
			}

			Object obj = GetObjectProperty(name);
			int res = 0;
			try
			{


				if (obj == null && !IsDefaultProperty(name))
				{
					throw ExceptionHelper.Create(typeof(NullReferenceException), 
						"XMSCC0084", 
						new Object[]{ name },
						tc.NLSHelper);
				}
				// This mirrors GetBooleanProperty: an absent default-prefixed name reads as 0
				// instead of reaching ParseInt32.
				if (obj == null && IsDefaultProperty(name))
				{
					return 0;
				}


				// Accepts int, strings, bool, byte, short and the enum-typed settings that
				// ParseInt32 lists. A stored long is rejected.
				res = ParseInt32(obj, name);

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetIntProperty(String)", name, res);
				}

			}

			return res;
		} // GetIntProperty


		public virtual long GetLongProperty(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetLongProperty(String)", name);
			}

			long res = 0L;
			try
			{
				Object obj = GetObjectProperty(name);
				// As in GetByteProperty, an absent default-prefixed name reaches ParseInt64 as
				// null and fails there.
				if (obj == null && !IsDefaultProperty(name))
				{
					throw ExceptionHelper.Create(typeof(NullReferenceException), 
						"XMSCC0084", 
						new Object[]{ name },
						tc.NLSHelper);

				}


				res = ParseInt64(obj, name);

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetLongProperty(String)", name, res);
				}

			}

			return res;
		} // GetLongProperty

		public virtual float GetFloatProperty(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetFloatProperty(String)", name);
			}

			float res = 0f;
			try
			{
				Object obj = GetObjectProperty(name);
				// As in GetByteProperty, an absent default-prefixed name reaches ParseSingle as
				// null and fails there.
				if (obj == null && !IsDefaultProperty(name))
				{
					throw ExceptionHelper.Create(typeof(NullReferenceException), 
						"XMSCC0084", 
						new Object[]{ name },
						tc.NLSHelper);

				}


				res = ParseSingle(obj, name);

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetFloatProperty(String)", name, res);
				}

			}

			return res;
		} // GetFloatProperty

		public virtual double GetDoubleProperty(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, " GetDoubleProperty(String)", name);
			}

			double res = 0;
			try
			{
				Object obj = GetObjectProperty(name);
				// As in GetByteProperty, an absent default-prefixed name reaches ParseDouble as
				// null and fails there.
				if (obj == null && !IsDefaultProperty(name))
				{
					throw ExceptionHelper.Create(typeof(NullReferenceException), 
						"XMSCC0084", 
						new Object[]{ name },
						tc.NLSHelper);

				}


				res = ParseDouble(obj, name);

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, " GetDoubleProperty(String)", name, res);
				}

			}

			return res;
		}// GetDoubleProperty



		public virtual short GetSignedByteProperty(String name) {
  
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetSignedByteProperty(String)", name);
			}

			short res = 0;
			try
			{
				Object obj = GetObjectProperty(name);
				if (obj == null && !IsDefaultProperty(name))
				{
					throw ExceptionHelper.Create(typeof(NullReferenceException), 
						"XMSCC0084", 
						new Object[]{ name },
						tc.NLSHelper);

				}


				// The sbyte from ParseSignedByte is widened to short, so the result always lies in
				// -128..127.
				res = ParseSignedByte(obj, name);

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetSignedByteProperty(String)", name, res);
				}

			}

			return res;
		} // GetSignedByteProperty

		public virtual String GetStringProperty(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "GetStringProperty(String)", name);
			}

			string res = null;
			try
			{
				Object obj = GetObjectProperty(name);

				// An absent name gives null, default or not.
				if (obj == null)
				{
					res = null;
				}
				else if (obj is String)
				{
					res = (String)obj;
				}
				else
				{
					// Non-string values are rendered by ParseString. A byte array {0x01, 0xFF}
					// becomes "01FF"; other types use their own ToString, so an Int32 5 gives "5".
					res = ParseString(obj, name);
				}
			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "GetStringProperty(String)", name, res);
				}
			}

			return res;
		} // GetStringProperty

		public virtual bool PropertyExists(String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "PropertyExists(String)", name);
			}

			bool res = false;

			lock (properties_)
			{
				// Contains checks keys only, so a name stored with a null value counts as
				// existing.
				res = properties_.Contains(name);
			}

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "PropertyExists(String)", name, res);
			}

			return res;

		} // PropertyExists

		public virtual IEnumerator PropertyNames {
			get {

				IEnumerator names = null;
				lock (properties_)
				{				
					// The enumerator walks the live key collection after the lock is released. As
					// with any Hashtable, adding or removing an entry before enumeration ends
					// makes MoveNext throw InvalidOperationException.
					names = properties_.Keys.GetEnumerator();
				}

				return names;
			}
		} // PropertyNames

		#endregion XmsReadablePropertyContext methods

		#region Exception and conversions methods

		internal XMSException NewBadConvertException(Object obj, String propName, String dType, Object callerTc, String trcMsg) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "NewBadConvertException", obj, propName, dType);
			}

			String className = null;

			// GetType is called on obj, so obj must be non-null; every shown caller reaches this
			// only with a value it has already checked. Byte arrays get a fixed display name.
			if (!(obj is byte[]))
			{
				className = obj.GetType().Name;
			}
			else
			{
				className = "Byte[]";
			}

			Type t = typeof(XMSException);
			// The exception type depends only on IsMessageProperty, so the same bad conversion
			// surfaces differently for message properties.
			if (IsMessageProperty)
			{
				t = typeof(MessageFormatException);
			}

			XMSException ex = null;
			if (tc != null)
			{
				// The message arguments are the property name, the stored value's type name and
				// the requested type name. For example, a stored Int64 read as a Boolean gives the
				// name, Int64 and Boolean.
				ex = (XMSException)(object)XMSErrUtils.NewException(t, 
					"INVALID_TYPE_CONVERSION_CWSMQ0009",
					new Object[] { propName, className, dType },
					(Exception)null, this, tc, null);
			}
			else
			{				
				ex = (XMSException)(object)XMSErrUtils.NewException(t, 
					"INVALID_TYPE_CONVERSION_CWSMQ0009",
					new Object[] { propName, className, dType },
					(Exception)null, (object)null);
			}


			if (tc.EntryEnabled) {
				Tr.Exit(tc, "NewBadConvertException");
			}

			return ex;
		} // NewBadConvertException


		#endregion Exception and conversions methods

		#region Parsing helpers

		protected internal bool ParseBoolean(Object obj, String name) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "ParseBoolean(obj, name)", obj, name);
			}

			bool res = false;
			try
			{
				if (obj != null) {

					// Only a real Boolean or a string converts; any other type, including an Int32
					// 1, is rejected below.
					if (obj is Boolean) {
						res = (bool)obj;
					} else {

						if (obj is String) {
							String str = (String)obj;


							// The text "TRUE", "true" and "1" all become True, and "FALSE" and "0"
							// become False. The comparison ignores case, but the digit forms must
							// match exactly.
							if (String.Compare(str, "true", true) == 0 || str == "1")
							{
								str = Boolean.TrueString;
							}
							else if (String.Compare(str, "false", true) == 0 || str == "0")
							{
								str = Boolean.FalseString;
							}

							// Any other string goes to Convert.ToBoolean, which accepts only True
							// or False in any case, with surrounding spaces allowed. Anything
							// else, such as "yes", throws FormatException.
							res = Convert.ToBoolean(str);
						} else {
							if (tc.DebugEnabled) {
								Tr.Debug(tc, "ParseBoolean(): Throwing  NewBadConvertException() ");
							}
							throw NewBadConvertException(obj, name, "Boolean", null, null);
						}

					}
				} else {
					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseBoolean(): Retrieved object is null. Throwing exception - " + name);
					}				

					// A null value is reported as a NullReferenceException-type error carrying the
					// property name, not as a conversion error.
					throw XMSErrUtils.NewException(typeof(NullReferenceException), 
						"INVALID_NULL_VALUE_CWSMQ0200", 
						new Object[] { name },
						(Exception)null, this, tc, null);

				}

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "ParseBoolean(obj, name)", name, res);
				}

			}

			return res;

		} // ParseBoolean

		protected internal byte ParseByte(Object obj, String name)  {

			byte res = 0;
			if (obj != null) {

				if (obj is byte) {
					return (byte)obj;
				}
				if (obj is sbyte) {
					// An sbyte is reinterpreted bit for bit, so -1 becomes 255.
					return (byte)(sbyte)obj;
				}
				if (obj is Boolean) {
					// true becomes 1 and false becomes 0.
					return Convert.ToByte((bool)obj);
				}

				String str = obj as String;
				if (str != null) {
					try {
						// Strings are parsed as signed decimal bytes in -128..127 and then
						// reinterpreted. "-1" yields 255, while "200" throws OverflowException
						// from Convert.ToSByte.
						res = (byte)Convert.ToSByte(str, 10);
					} catch (Exception e) {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "ParseByte(): Convert.ToSByte(str, 10) thrown exception " + name);
							Tr.Exception(tc, e);
						}
						// A bare throw rethrows the original FormatException or OverflowException
						// with its stack intact.
						throw;
					}
				} else {
					XMSException badConvExc = NewBadConvertException(obj, name, "Byte", null, null);

					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseByte(): Invalid conversion: " + badConvExc);
					}
					throw badConvExc;
				}
			} else {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "ParseByte(): Retrieved object is null - " + name);
				}
				throw XMSErrUtils.NewException(typeof(NullReferenceException), 
					"INVALID_NULL_VALUE_CWSMQ0200", 
					new Object[] { name },
					(Exception)null, this, tc, null);
			}

			return res;

		} // ParseByte

		protected internal sbyte ParseSignedByte(Object obj , String name ) {
			sbyte res = 0;
			if (obj != null) {
				if (obj is sbyte) {
					return (sbyte)obj;
				}
				if (obj is byte) {
					// A byte is reinterpreted bit for bit, so 200 becomes -56.
					return (sbyte)(byte)obj;
				}
				if (obj is Boolean) {
					return Convert.ToSByte((bool)obj);
				}

				String str = obj as String;
				if (str != null) {
					try {
						// Decimal text must lie in -128..127; otherwise Convert.ToSByte throws
						// OverflowException.
						res = Convert.ToSByte(str, 10);
					} catch (Exception e) {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "ParseSignedByte(): Invalid conversion: " + e);
						}
						throw;
					}
				} else {
					XMSException badConvExc = NewBadConvertException(obj, name, "SignedByte", null, null);
					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseSignedByte(): Invalid conversion: " + badConvExc);
					}
					throw badConvExc;
				}
			} else {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "ParseSignedByte(): Retrieved object is null - " + name);
				}
				throw XMSErrUtils.NewException(typeof(NullReferenceException), 
					"INVALID_NULL_VALUE_CWSMQ0200", 
					new Object[] { name },
					(Exception)null, this, tc, null);
			}
			return res;

		} // ParseSignedByte

		protected internal char ParseChar(Object obj , String name ) {
			char res = ' ';
			if (obj != null) {
				if (obj is char) {
					return (char)obj;
				}
				if (obj is short) {
					return (char)(short)obj;
				}

				String str = obj as String;
				if (str != null) {
					try {
						// Convert.ToChar needs a string of exactly one character. An empty or
						// longer string throws FormatException.
						res = Convert.ToChar(str);
					} catch (Exception e) {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "ParseChar(): Invalid conversion: " + e);
						}
						throw;
					}
				} else {
					XMSException badConvExc = NewBadConvertException(obj, name, "Char", null, null);
					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseChar(): Invalid conversion: " + badConvExc);
					}
					throw badConvExc;
				} 
			} else {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "ParseChar(): Retrieved object is null - " + name);
				}
				throw XMSErrUtils.NewException(typeof(NullReferenceException), 
					"INVALID_NULL_VALUE_CWSMQ0200", 
					new Object[] { name },
					(Exception)null, this, tc, null);
			}
			return res;

		} // ParseChar

		protected internal double ParseDouble(Object obj , String name ) {
			double res = 0;
			if (obj != null) {
				if (obj is double) {
					return (double)obj;
				}
				if (obj is float) {
					// A float widens to double without loss. Other numeric types, such as Int32,
					// fall through to the conversion error.
					return (float)obj;
				}

				String str = obj as String;
				if (str != null) {
					try {
						// The text is parsed with the current culture's number format, so the
						// decimal separator depends on the thread culture.
						res = Convert.ToDouble(str);
					} catch (Exception e) {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + e);
						}
						throw;
					}
				} else {
					XMSException badConvExc = NewBadConvertException(obj, name, "Double", null, null);
					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + badConvExc);
					}
					throw badConvExc;
				} 
			} else {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "ParseDouble(): Retrieved object is null - " + name);
				}
				throw XMSErrUtils.NewException(typeof(NullReferenceException), 
					"INVALID_NULL_VALUE_CWSMQ0200",
					new Object[] { name },
					(Exception)null, this, tc, null);
			}
			return res;
		} // ParseDouble

		protected internal float ParseSingle(Object obj , String name ) {
			float res = 0;
			if (obj != null) {
				// Only float and strings are accepted; a stored double is rejected rather than
				// narrowed.
				if (obj is float) {
					return (float)obj;
				}

				String str = obj as String;
				if (str != null) {
					try {
						res = Convert.ToSingle(str);
					} catch (Exception e) {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "ParseSingle(): BadConversion " + e);
						}
						throw;
					}
				} else {
					XMSException badConvExc = NewBadConvertException(obj, name, "Single", null, null);
					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseSingle(): BadConversion " + badConvExc);
					}
					throw badConvExc;
				}
			} else {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "ParseSingle(): Retrieved object is null - " + name);
				}
				throw XMSErrUtils.NewException(typeof(NullReferenceException),  
					"INVALID_NULL_VALUE_CWSMQ0200", 
					new Object[] { name },
					(Exception)null, this, tc, null);
			}
			return res;
		} // ParseSingle

		protected internal int ParseInt32(Object obj , String name ) {
			int res = 0;
			if (obj != null) {
				if (obj is int ) {
					return (int)obj;
				}

				String str = obj as String;
				if (str != null) {
					try {
						// Convert.ToInt32 parses optionally signed text using the current culture.
						// A value outside the Int32 range throws OverflowException.
						res = Convert.ToInt32(str);
					} catch (Exception e) {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "ParseInt32(): Convert from string failed - " + e);
						}
						throw;
					}
				} else {
					// Only widening sources are accepted: true becomes 1, and byte and short are
					// converted exactly.
					if (obj is Boolean) {
						return Convert.ToInt32((bool)obj);
					}
					if (obj is byte) {
						return Convert.ToInt32((byte)obj);
					}
					if (obj is short) {
						return Convert.ToInt32((short)obj);
					}
					// These enum-typed values are converted to their underlying integer code.
					if (obj is DeliveryMode) {
						return (int)obj;
					}
					if (obj is Encoding) {
						return (int)obj;
					}
					if (obj is AcknowledgeMode) {
						return (int)(AcknowledgeMode)obj;
					}

					XMSException badConvExc = NewBadConvertException(obj, name, "Int32", null, null);
					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseInt32() failed - " + badConvExc);
					}
					throw badConvExc;
				} 
			} else {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "ParseInt32(): Retrieved object is null - " + name);
				}
				throw XMSErrUtils.NewException(typeof(NullReferenceException),
					"INVALID_NULL_VALUE_CWSMQ0200",
					new Object[] { name },
					(Exception)null, this, tc, null);
			}
			return res;
		} // ParseInt32

		protected internal long ParseInt64(Object obj , String name ) {
			long res = 0;
			if (obj != null) {
				if (obj is long) {
					return (long)obj;
				}

				String str = obj as String;
				if (str != null) {
					try {
						// Convert.ToInt64 parses optionally signed text using the current culture.
						// A value outside the Int64 range throws OverflowException.
						res = Convert.ToInt64(str);
					} catch (Exception e) {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "ParseInt64(): Convert from string failed - " + e);
						}
						throw;
					}
				} else {
					// Every smaller signed and unsigned type handled here widens exactly; sbyte,
					// float and double are rejected.
					if (obj is Boolean) {
						return Convert.ToInt64((bool)obj);
					}
					if (obj is byte) {
						return Convert.ToInt64((byte)obj);
					}
					if (obj is short) {
						return Convert.ToInt64((short)obj);
					}
					if (obj is int) {
						return Convert.ToInt64((int)obj);
					}

					XMSException badConvExc = NewBadConvertException(obj, name, "Int64", null, null);
					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseInt64(): failed - " + badConvExc);
					}
					throw badConvExc;
				} 
			} else {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "ParseInt64(): Retrieved object is null - " + name);
				}
				throw XMSErrUtils.NewException(typeof(NullReferenceException), 
					"INVALID_NULL_VALUE_CWSMQ0200",
					new Object[] { name },
					(Exception)null, this, tc, null);
			}
			return res;
		}// ParseInt64

		protected internal short ParseInt16(Object obj, String name)  {
			short res = 0;
			if (obj != null) {
				if (obj is short) {
					return (short)obj;
				}

				String str = obj as String;
				if (str != null) {
					try {
						// Text outside -32768..32767 throws OverflowException.
						res = Convert.ToInt16(str);
					} catch (Exception e) {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "ParseInt16(): Convert from string failed - " + e);
						}
						throw;
					}
				} else {
					// Only bool and byte widen to short; int and sbyte are rejected even when the
					// value fits.
					if (obj is Boolean) {
						return Convert.ToInt16((bool)obj);
					}
					if (obj is byte) {
						return Convert.ToInt16((byte)obj);
					}

					XMSException badConvExc = NewBadConvertException(obj, name, "Int16", null, null);
					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseInt16(): failed - " + badConvExc);
					}
					throw badConvExc;
				} 
			} else {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "ParseInt16(): Retrieved object is null - " + name);
				}
				throw XMSErrUtils.NewException(typeof(NullReferenceException), 
					"INVALID_NULL_VALUE_CWSMQ0200", 
					new Object[] { name },
					(Exception)null, this, tc, null);
			}
			return res;
		} // ParseInt16


		protected internal String ParseString(Object obj , String name )
		{
			if (obj is byte[]) {

				byte[] bObj = (byte[])obj;

				// The builder capacity below is twice the array length. Any length above
				// Int32.MaxValue / 2 (1,073,741,823) would overflow that product, so such arrays
				// are rejected first.
				if (bObj.Length > Int32.MaxValue / 2)
				{
					XMSException badConvExc = NewBadConvertException(obj, name, "String", null, null);
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ParseString(): failed. Bytes length more than the max value - " + badConvExc);
					}
					throw badConvExc;

				}


				// Each byte becomes exactly two characters, so the capacity is exact.
				StringBuilder tmpStrBuffer = new StringBuilder(bObj.Length * 2);
				char[] dig = {'0', '1', '2', '3', '4', '5', '6', '7',
                    '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};



				/* Put to stringBuffer */
				foreach (byte b in bObj) {
					// The high nibble is emitted first and then the low one, so 0x3C gives "3C".
					// The output is uppercase with no separators.
					tmpStrBuffer.Append(dig[(b&0xF0) >>> 4]);
					tmpStrBuffer.Append(dig[b&0x0F]);
				}

				return tmpStrBuffer.ToString();

			} else {
				String sObj = obj as String;
				// Null returns null, a string returns itself, and any other value is rendered by
				// its ToString.
				if (sObj == null && obj != null) {
					return obj.ToString();
				}
				return sObj;
			}
		} // ParseString
 
		protected internal byte[] ParseBytes(Object obj, String name )
		{
			if (obj != null)
			{
				if (obj is byte[])
				{
					// Returns the stored array itself, not a copy, unlike GetBytesProperty.
					return (byte[])obj;
				}
				XMSException badConvExc = NewBadConvertException(obj, name, "Byte[]", null, null);                           
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ParseBytes(): failed. Exception: " + badConvExc);
				}
				throw badConvExc;
			}
			else
			{
				// Unlike the other Parse helpers, null is returned instead of throwing.
				return null;
			}
		}


		/// <summary>
		/// Converts a value to the requested target type by delegating to the matching Parse
		/// helper.
		/// </summary>
		protected internal Object ParseObjectAsType(Object obj, Type type , String name ) {
			if (obj != null) {
				if (type == typeof(String))	{
					if (obj is byte[]) {
						// For a string target, byte arrays are decoded as UTF-8 text.
						// GetStringProperty, by contrast, renders them as hex through ParseString.
						return Encoding.UTF8.GetString((byte[])obj);
					} else {
						return ParseString(obj, name);
					}
				}
				if (type == typeof(bool))	{
					return ParseBoolean(obj, name);
				}
				if (type == typeof(byte))	{
					return ParseByte(obj, name);
				}
				if (type == typeof(byte[]))	{
					return ParseBytes(obj, name);
				}
				if (type == typeof(char))	{
					return ParseChar(obj, name);
				}
				if (type == typeof(short))	{
					return ParseInt16(obj, name);
				}
				if (type == typeof(int))	{
					return ParseInt32(obj, name);
				}
				if (type == typeof(long))	{
					return ParseInt64(obj, name);
				}
				if (type == typeof(float))	{
					return ParseSingle(obj, name);
				}
				if (type == typeof(double))	{
					return ParseDouble(obj, name);
				}
 
				{
					// A target type not listed above, such as sbyte or a user type, always fails,
					// with the type's full name in the message.
					XMSException badConvExc = NewBadConvertException(obj, name, type.ToString(), null, null);
					if (tc.DebugEnabled) {
						Tr.Debug(tc, "ParseObjectAsType(): failed. Exception: " + badConvExc);
					}
					throw badConvExc;
				}
			}                 
			// A null value gives null for every target type, even value types.
			return null;
		} // ParseObjectAsType

		#endregion Parsing helpers

		/// <override/>
		public override bool Equals(Object obj) {

			bool res = true;
			if (obj == null)
			{
				return false;
			}

			// Both objects must have the same runtime type name, so a subclass instance never
			// equals a base instance.
			if (GetType().FullName.Equals(obj.GetType().FullName))
			{
				try
				{
					res = CompareContexts(this, (XmsReadablePropertyContextImpl)obj);
				}
				catch (Exception)
				{
					// Any failure while comparing, such as a non-string key failing the cast or a
					// property that cannot be read, makes the objects unequal instead of throwing.
					res = false;
				}
			}
			else
			{
				res = false;
			}
			return res;

		} // Equals

		
		private bool CompareContexts(XmsReadablePropertyContextImpl a,
									 XmsReadablePropertyContextImpl b)
		{

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "CompareContexts(XmsReadablePropertyContextImpl a, XmsReadablePropertyContextImpl b)");
			}

			try
			{
				// The same instance is equal to itself without inspecting the tables. Two contexts
				// sharing one table still take the full comparison.
				if ((object)b == (object)a)
				{
					return true;
				}

				Hashtable props1 = a.properties_ ;
				Hashtable props2 = b.properties_ ;

				// Equal counts, together with every key of a being matched in b, imply the key
				// sets are the same.
				if (props1.Count != props2.Count) {
					return false;
				}

				try {
					IEnumerator iter = props1.Keys.GetEnumerator();

					while (iter.MoveNext()) {
						Object tmp = iter.Current;
						// Values are compared by their string form. An Int32 5 in one context
						// equals a String "5" in the other, and byte arrays match when their hex
						// text is equal.
						String str = a.GetStringProperty((String)tmp);

						if (str == null) {
							// A null value in a matches only when b holds the same key, also with
							// a null value.
							if ((b.GetStringProperty((String)tmp) != null) || (!props2.Contains(tmp))) {
								return false;

							}

						} else {

							// String.Equals is ordinal and case-sensitive, so "True" and "true"
							// differ.
							if (!str.Equals(b.GetStringProperty((String)tmp))) {
								return false;
							}

						}

					}

				} catch (NullReferenceException) {
					// This reports inequality rather than letting a null dereference escape.
					return false;

				}

				return true;

			}
			finally
			{
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "CompareContexts(XmsReadablePropertyContextImpl a, XmsReadablePropertyContextImpl b)");
				}
			}

		} //CompareContexts


		/// <override/>
		public override String ToString() {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "ToString()");
			}

			StringBuilder buf = new StringBuilder();

			String name;
			Object value = null;

			try
			{
				lock (properties_)
				{

					foreach (DictionaryEntry d in properties_)
					{
						name = d.Key.ToString();

						// The password value is never written out. Its name appears with a fixed
						// mask instead.
						if (name == "XMSC_PASSWORD")
						{
							buf.Append(name + " : ********" + System.Environment.NewLine);
						}
						else
						{
							value = properties_[name];
							// Entries holding null are left out entirely. Output order follows
							// Hashtable enumeration, which is not insertion order.
							if (value != null)
							{
								buf.Append(name + " : " + value.ToString() + System.Environment.NewLine);
							}
						}
					}
				}
			}
			finally {
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "ToString()");
				}
			}
			return buf.ToString();

		} // ToString

		/// <override/>
		public override int GetHashCode() {
			return base.GetHashCode();
		} // GetHashCode

	} // class XmsReadablePropertyContextImpl

} // namespace IBM.XMS.Client.Impl
