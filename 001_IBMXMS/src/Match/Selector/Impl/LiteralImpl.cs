/*
 * A constant selector leaf. The constructor sets its selector type from the runtime type of the
 * value, and ToString renders the value back as selector source text.
 */
using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// A selector node holding a constant value.
    /// </summary>
    internal class LiteralImpl : SelectorImpl, ILiteral
    {
        private object value_;

        internal LiteralImpl(object value)
        {
            value_ = value;
            // The first matching type wins. Anything else, including null, short or decimal, is
            // typed OBJECT.
            if (value is string) type_ = SelectorConstants.STRING;
            else if (value is bool) type_ = SelectorConstants.BOOLEAN;
            else if (value is int) type_ = SelectorConstants.INT;
            else if (value is long) type_ = SelectorConstants.LONG;
            else if (value is float) type_ = SelectorConstants.FLOAT;
            else if (value is double) type_ = SelectorConstants.DOUBLE;
            else type_ = SelectorConstants.OBJECT;
        }

        public virtual object Value
        {
            get { return value_; }
        }

        public override string ToString()
        {
            // A string is quoted with inner quotes doubled, so it's prints as 'it''s'. Numbers use
            // the invariant culture, so 1.5 prints as 1.5 under any locale. A null value prints as
            // NULL.
            return value_ is string ? "'" + ((string)value_).Replace("'", "''") + "'"
                 : value_ is bool ? ((bool)value_ ? "TRUE" : "FALSE")
                 : value_ == null ? "NULL" : Convert.ToString(value_, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
