/*
 * Wraps one value of any of the Java numeric kinds (byte, short, int, long, float, double), with
 * integral values in longVal and floating ones in doubleVal. Two tags work together. realType
 * keeps the kind given at construction and picks the boxed .NET value, its Type and its TypeCode.
 * type folds byte and short into INT and picks the field that reads, conversions and arithmetic
 * use. Arithmetic promotes both operands to the wider internal type, computes at that width and
 * returns a new instance, since fields are set only in constructors. Equals and hashing go through
 * CompareTo, so values of different kinds compare by number.
 */
using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Underlying class for the Java numeric wrappers (Integer, Float, etc.)
    /// This class can wrap any one of the Java numeric types (byte, short,
    /// int, long, float, double)
    /// </summary>
    public sealed class NumericValue : System.IConvertible, System.IComparable
    {
        // The contained value that admits longs and doubles. If the type
        // is an integral type, it is place in the longVal field, otherwise
        // it is placed in the double
        private long longVal;
        private double doubleVal;

        // This is the type of the value being wrapped.
        //
        // The assumption is made that the order in which these types are
        // declared is the precedence order used for numeric operations.
        // This means that INT < LONG < FLOAT < DOUBLE
        //
        private enum NumericType
        {
            /// <summary>
            /// BYTE and SHORT sit below INT but only ever reach realType; type holds INT for them,
            /// so the type &lt; FLOAT tests and Promote see just INT, LONG, FLOAT and DOUBLE.
            /// </summary>
            BYTE = -2,
            SHORT = -1,
            INT = 0,
            LONG = 1,
            FLOAT = 2,
            DOUBLE = 3
        }

        /// <summary>
        /// realType drives only StandardWrapperClass, ToStandardWrapper and GetTypeCode; type
        /// drives the value readers, conversions, arithmetic, CompareTo and ToString.
        /// </summary>
        private NumericType realType;      // real wrapper type
        private NumericType type;          // internal wrapper type

        // Default constructors: builds the appropriate wrapper around
        // a given basic value
        public NumericValue(byte val)
        {
            realType = NumericType.BYTE;
            type = NumericType.INT;
            // The cast makes the stored value signed, so byte 255 reads back from IntValue as -1.
            longVal = (sbyte) val;
        }

        public NumericValue(short val)
        {
            realType = NumericType.SHORT;
            type = NumericType.INT;
            longVal = val;
        }

        public NumericValue(int val)
        {
            realType = type = NumericType.INT;
            longVal = val;
        }

        public NumericValue(long val)
        {
            realType = type = NumericType.LONG;
            longVal = val;
        }

        public NumericValue(long val, bool mustBeLong)
        {
            longVal = val;
            // With mustBeLong false, a value inside int range becomes INT and anything wider
            // becomes LONG: 5 gives INT and 3000000000 gives LONG. With true, 5 stays LONG, which
            // the arithmetic methods rely on so a LONG result never narrows.
            type = (!mustBeLong && (val >= int.MinValue) && (val <= int.MaxValue))
                ? NumericType.INT : NumericType.LONG;
            realType = type;
        }

        public NumericValue(float val)
        {
            realType = type = NumericType.FLOAT;
            doubleVal = val;
        }

        public NumericValue(double val)
        {
            realType = type = NumericType.DOUBLE;
            doubleVal = val;
        }

        public NumericValue(IConvertible val)
        {
            // The runtime type is tested in this order; a boxed value of another kind, such as
            // uint, decimal or char, and a null argument match no branch and reach the
            // ArgumentException below.
            if (val is int) {
                realType = type = NumericType.INT;
                longVal = val.ToInt32(null);
            }
            else if (val is long) {
                realType = type = NumericType.LONG;
                longVal = val.ToInt64(null);
            }
            else if (val is short) {
                realType = NumericType.SHORT;
                type = NumericType.INT;
                longVal = val.ToInt64(null);
            }
            else if (val is byte) {
                // As in the byte constructor, the byte is read as signed, so 200 is stored as -56.
                realType = NumericType.BYTE;
                type = NumericType.INT;
                longVal = (sbyte) val.ToByte(null);
            }
            else if (val is Double) {
                realType = type = NumericType.DOUBLE;
                doubleVal = val.ToDouble(null);
            }
            else if (val is float) {
                realType = type = NumericType.FLOAT;
                doubleVal = val.ToDouble(null);
            }
            else {
                throw new ArgumentException();
            }
        }

        // Return the value wrapped by the NumericValue as a particular
        // basic numeric type.
        public byte ByteValue()
        {
            // Values are read with plain casts, which drop the fraction: DOUBLE 2.7 gives 2 here,
            // unlike the Convert-based To methods below, which round and throw on out-of-range
            // values.
            return type < NumericType.FLOAT
                ? (byte) longVal : (byte) doubleVal;
        }

        public short ShortValue()
        {
            return type < NumericType.FLOAT
                ? (short) longVal : (short) doubleVal;
        }

        public int IntValue()
        {
            return type < NumericType.FLOAT
                ? (int) longVal : (int) doubleVal;
        }

        public long LongValue()
        {
            return type < NumericType.FLOAT
                ? longVal : (long) doubleVal;
        }

        public float FloatValue()
        {
            // Float keeps 24 bits of precision, so INT 16777217 reads as 16777216.
            return type < NumericType.FLOAT
                ? (float) longVal : (float) doubleVal;
        }

        public double DoubleValue()
        {
            // A long beyond 2^53 may not be exact as a double: 9007199254740993 reads as
            // 9007199254740992.
            return type < NumericType.FLOAT
                ? (double) longVal : doubleVal;
        }

        // IConvertible methods:

        /// <summary>
        /// Returns the type code for a NumericValue's value
        /// </summary>
        public System.TypeCode GetTypeCode()
        {
            // The code follows realType through the boxed wrapper, so a value built from a short
            // reports TypeCode.Int16 even though type is INT.
            return ToStandardWrapper().GetTypeCode();
        }

        /// <summary>
        /// Converts numValue to a Sbyte object
        /// </summary>
        public SByte ToSByte(IFormatProvider Provider)
        {
            // Without a provider, Convert does the narrowing; with one, the stored long or double
            // is boxed and its own IConvertible does it. Either way, a value outside -128..127
            // throws OverflowException.
            if (Provider == null) {
                    return type < NumericType.FLOAT
                        ? Convert.ToSByte(longVal) : Convert.ToSByte(doubleVal);
            }
            else {
                    return type < NumericType.FLOAT
                        ? ((IConvertible) longVal).ToSByte(Provider)
                        : ((IConvertible) doubleVal).ToSByte(Provider);
            }
        }

        /// <summary>
        /// Converts numValue to a Byte object
        /// </summary>
        public Byte ToByte(IFormatProvider Provider)
        {
            if (Provider == null) {
                    // The value goes through SByte and is then cast, so a stored -56 (from byte
                    // 200) comes back as 200, while INT 200 throws OverflowException because it
                    // exceeds the SByte range.
                    return type < NumericType.FLOAT
                        ? (Byte) Convert.ToSByte(longVal) : (Byte) Convert.ToSByte(doubleVal);
            }
            else {
                    return type < NumericType.FLOAT
                        ? (Byte) ((IConvertible) longVal).ToSByte(Provider)
                        : (Byte) ((IConvertible) doubleVal).ToSByte(Provider);
            }
        }

        /// <summary>
        /// Converts numValue to a Int16 object
        /// </summary>
        public Int16 ToInt16(IFormatProvider Provider)
        {
            if (Provider == null) {
                    return type < NumericType.FLOAT
                        ? Convert.ToInt16(longVal) : Convert.ToInt16(doubleVal);
            }
            else {
                    return type < NumericType.FLOAT
                        ? ((IConvertible) longVal).ToInt16(Provider)
                        : ((IConvertible) doubleVal).ToInt16(Provider);
            }
        }

        /// <summary>
        /// Converts numValue to a Int32 object
        /// </summary>
        public Int32 ToInt32(IFormatProvider Provider)
        {
            if (Provider == null) {
                    // Convert rounds a double to the nearest integer with ties to even: 2.5 gives
                    // 2 and 3.5 gives 4, where IntValue would give 2 and 3.
                    return type < NumericType.FLOAT
                        ? Convert.ToInt32(longVal) : Convert.ToInt32(doubleVal);
            }
            else {
                    return type < NumericType.FLOAT
                        ? ((IConvertible) longVal).ToInt32(Provider)
                        : ((IConvertible) doubleVal).ToInt32(Provider);
            }
        }

        /// <summary>
        /// Converts numValue to a Int64 object
        /// </summary>
        public Int64 ToInt64(IFormatProvider Provider)
        {
            if (Provider == null) {
                    // A DOUBLE beyond the long range throws OverflowException, and NaN throws too.
                    return type < NumericType.FLOAT
                        ? Convert.ToInt64(longVal) : Convert.ToInt64(doubleVal);
            }
            else {
                    return type < NumericType.FLOAT
                        ? ((IConvertible) longVal).ToInt64(Provider)
                        : ((IConvertible) doubleVal).ToInt64(Provider);
            }
        }

        /// <summary>
        /// Converts numValue to a Single object
        /// </summary>
        public Single ToSingle(IFormatProvider Provider)
        {
            if (Provider == null) {
                    // Narrowing a DOUBLE to float does not throw; values too large become
                    // infinity.
                    return type < NumericType.FLOAT
                        ? Convert.ToSingle(longVal) : Convert.ToSingle(doubleVal);
            }
            else {
                    return type < NumericType.FLOAT
                        ? ((IConvertible) longVal).ToSingle(Provider)
                        : ((IConvertible) doubleVal).ToSingle(Provider);
            }
        }

        /// <summary>
        /// Converts numValue to a Double object
        /// </summary>
        public Double ToDouble(IFormatProvider Provider)
        {
            // FLOAT and DOUBLE return doubleVal as stored and ignore the provider; only integral
            // values pass through Convert or the boxed long.
            return type >= NumericType.FLOAT
                ? doubleVal :
                (Provider == null ? Convert.ToDouble(longVal)
                                  : ((IConvertible) longVal).ToDouble(Provider));
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public Boolean ToBoolean(IFormatProvider Provider)
        {
                // This and the other unsupported conversions throw, so for example
                // Convert.ToDecimal or Convert.ToBoolean on a NumericValue fails rather than
                // converting.
                throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public char ToChar(IFormatProvider Provider)
        {
          throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public DateTime ToDateTime(IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public Decimal ToDecimal(IFormatProvider Provider)
        {
                throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public String ToString(IFormatProvider Provider)
        {
                throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public Object ToType(Type ConversionType, IFormatProvider Provider)
        {
                throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public UInt16 ToUInt16(IFormatProvider Provider)
        {
                throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public UInt32 ToUInt32(IFormatProvider Provider)
        {
                throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public UInt64 ToUInt64(IFormatProvider Provider)
        {
                throw new NotSupportedException();
        }


        /// <returns>
        /// The type of the standard wrapper class for this value
        /// </returns>
        public Type StandardWrapperClass()
        {
            // Chosen from realType; the default branch is not reached through the constructors,
            // which each set realType to one of the six kinds or throw.
            switch (realType) {
                case NumericType.BYTE:
                    return typeof(SByte);

                case NumericType.SHORT:
                    return typeof(Int16);

                case NumericType.INT:
                    return typeof(Int32);

                case NumericType.LONG:
                    return typeof(Int64);

                case NumericType.FLOAT:
                    return typeof(Single);

                case NumericType.DOUBLE:
                    return typeof(Double);
                default:
                    throw new SystemException();
            }
        }

        /// <summary>
        /// Given a value represented using the internal NumericValue class
        /// this method returns a standard .NET 'type(wrapper)'
        /// </summary>
        /// <returns>
        /// The standard .NET equivalent value
        /// </returns>
        public IConvertible ToStandardWrapper()
        {
            switch (realType) {
                case NumericType.BYTE:
                    // longVal holds the byte as signed, and the cast back to Byte restores the
                    // unsigned value: stored -56 gives 200.
                    return (Byte) longVal;

                case NumericType.SHORT:
                    return (Int16) longVal;

                case NumericType.INT:
                    return (Int32) longVal;

                case NumericType.LONG:
                    return longVal;

                case NumericType.FLOAT:
                    return (Single) doubleVal;

                case NumericType.DOUBLE:
                    return doubleVal;
                default:
                    throw new SystemException();
            }
        }

        // Determines the type of the resulting operation value.
        private NumericType Promote(NumericValue other)
        {
            // Returns the wider internal type: INT with FLOAT gives FLOAT, LONG with INT gives
            // LONG; a byte or short counts as INT.
            return type < other.type ? other.type : type;
        }

        // Some basic numeric operations on NumericValues
        public NumericValue Neg()
        {
            // Negation keeps the operand's internal width: INT 5 gives INT -5, and the LONG case
            // passes true so LONG -5 does not narrow to INT.
            switch (type) {
                case NumericType.INT:
                    return new NumericValue(-ToInt32(null));

                case NumericType.LONG:
                    return new NumericValue(-ToInt64(null), true);

                case NumericType.FLOAT:
                    return new NumericValue(-ToSingle(null));

                case NumericType.DOUBLE:
                    return new NumericValue(-ToDouble(null));
                default:
                    throw new SystemException();
            }
        }

        public NumericValue Plus(NumericValue other)
        {
            // Both operands are read at the promoted width before combining: INT 2 plus FLOAT 0.5f
            // reads 2 as 2.0f and gives FLOAT 2.5f. The INT case adds in int and so never widens
            // to LONG.
            switch (Promote(other)) {
                case NumericType.INT:
                    return new NumericValue(ToInt32(null) + other.ToInt32(null));

                case NumericType.LONG:
                    return new NumericValue(ToInt64(null) + other.ToInt64(null), true);

                case NumericType.FLOAT:
                    return new NumericValue(ToSingle(null) + other.ToSingle(null));

                case NumericType.DOUBLE:
                    return new NumericValue(ToDouble(null) + other.ToDouble(null));
                default:
                    throw new SystemException();
            }
        }

        public NumericValue Times(NumericValue other)
        {
            switch (Promote(other)) {
                case NumericType.INT:
                    // As in Plus, INT times INT is computed in int, so a product past int range
                    // does not become a LONG.
                    return new NumericValue(this.ToInt32(null) * other.ToInt32(null));

                case NumericType.LONG:
                    return new NumericValue(this.ToInt64(null) * other.ToInt64(null), true);

                case NumericType.FLOAT:
                    return new NumericValue(this.ToSingle(null) * other.ToSingle(null));

                case NumericType.DOUBLE:
                    return new NumericValue(this.ToDouble(null) * other.ToDouble(null));
                default:
                    throw new SystemException();
            }
        }

        public NumericValue Minus(NumericValue other)
        {
            switch (Promote(other)) {
                case NumericType.INT:
                    return new NumericValue(ToInt32(null) - other.ToInt32(null));

                case NumericType.LONG:
                    return new NumericValue(ToInt64(null) - other.ToInt64(null), true);

                case NumericType.FLOAT:
                    return new NumericValue(ToSingle(null) - other.ToSingle(null));

                case NumericType.DOUBLE:
                    return new NumericValue(ToDouble(null) - other.ToDouble(null));
                default:
                    throw new SystemException();
            }
        }

        public NumericValue Div(NumericValue other)
        {
            switch (Promote(other)) {
                case NumericType.INT:
                    // Integral division truncates toward zero: 7 / 2 gives 3 and -7 / 2 gives -3.
                    // A zero divisor throws DivideByZeroException.
                    return new NumericValue(ToInt32(null) / other.ToInt32(null));

                case NumericType.LONG:
                    return new NumericValue(ToInt64(null) / other.ToInt64(null), true);

                case NumericType.FLOAT:
                    // Floating division by zero does not throw; it gives infinity or NaN as IEEE
                    // arithmetic does.
                    return new NumericValue(ToSingle(null) / other.ToSingle(null));

                case NumericType.DOUBLE:
                    return new NumericValue(ToDouble(null) / other.ToDouble(null));
                default:
                    throw new SystemException();
            }
        }

        public int CompareTo(Object o)
        {
            // A non-NumericValue argument throws InvalidCastException here; null passes the cast
            // but throws NullReferenceException in Promote.
            NumericValue otherVal = (NumericValue) o;

            switch (Promote(otherVal)) {
                case NumericType.INT:
                {
                    int iThis = ToInt32(null);
                    int iOther = otherVal.ToInt32(null);
                    // Both sides are read at the promoted width, so INT 3 against LONG 3 goes to
                    // the LONG case and compares equal.
                    return (iThis == iOther) ? 0 : ((iThis > iOther) ? 1 : -1);
                }

                case NumericType.LONG:
                {
                    long lThis = ToInt64(null);
                    long lOther = otherVal.ToInt64(null);
                    return (lThis == lOther) ? 0 : ((lThis > lOther) ? 1 : -1);
                }

                case NumericType.FLOAT:
                {
                    float fThis = ToSingle(null);
                    float fOther = otherVal.ToSingle(null);
                    // If either value is NaN, both tests are false and 1 is returned, so NaN sorts
                    // above every value and never compares equal, even to itself.
                    return (fThis < fOther) ? -1 : ((fThis == fOther) ? 0 : 1);
                }

                case NumericType.DOUBLE:
                {
                    double dThis = ToDouble(null);
                    double dOther = otherVal.ToDouble(null);
                    return (dThis < dOther) ? -1 : ((dThis == dOther) ? 0 : 1);
                }
                default:
                    throw new SystemException();
            }
        }

        public override bool Equals(Object o)
        {
            // Non-NumericValue and null arguments give false before CompareTo's cast; otherwise
            // equality is numeric across kinds.
            return (o is NumericValue) && (CompareTo(o) == 0);
        }

        public override int GetHashCode()
        {
            // Every type hashes its value as a float, so values that Equals reports equal, such as
            // INT 2 and DOUBLE 2.0, hash the same.
            return ToSingle(null).GetHashCode();
        }

        public override string ToString()
        {
            // Text follows the internal type, so a byte or short prints as a plain int. The
            // suffixes mark the kind: INT 5 gives 5, LONG 5 gives 5L and FLOAT 1.5 gives 1.5f.
            // Formatting uses the current culture.
            switch (type) {
                case NumericType.INT:
                    return ((int) longVal).ToString();

                case NumericType.LONG:
                    return longVal.ToString() + "L" ;

                case NumericType.FLOAT:
                    return ((float) doubleVal).ToString() + "f";

                case NumericType.DOUBLE:
                    return doubleVal.ToString();
                default:
                    throw new SystemException();
            }
        }
    }
}
