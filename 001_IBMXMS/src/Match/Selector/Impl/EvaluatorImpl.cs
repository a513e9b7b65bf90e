namespace IBM.XMS.Match.Selector.Impl
{
	using System;
    using IBM.XMS.Util;

    /// <summary> This object provides methods for evaluating selectors.
    /// There is one evaluator instance per matching engine.
    /// </summary>
    sealed internal class EvaluatorImpl : IEvaluator
    {
        // Numeric ranks used when promoting numbers in arithmetic and comparisons.
        private const int BYTE = -2;
        /// <summary>
        /// The order of these ranks drives promotion: the higher rank of the two operands picks the
        /// arithmetic type, e.g. INT with FLOAT is done as float.
        /// </summary>
        private const int SHORT = -1;
        private const int INT = 0;
        private const int LONG = 1;
        private const int FLOAT = 2;
        private const int DOUBLE = 3;

        /// <summary> This method computes the value of a selector according to the rules
        /// of the selector language for a particular message and returns the result.
        /// A value of null is used to denote 'unknown'.
        /// </summary>
        /// <param name="sel">           the selector to be evaluated.
        /// </param>
        /// <param name="msg">           the match space key to be used as a map. An IllegalStateException is
        /// thrown if the identifier is undefined in the match space
        /// key.
        /// </param>
        /// <param name="cache">         the cache of evaluated expressions - can't be null
        /// </param>
        /// <param name="permissive">    the permissive value indicates whether selector values are allowed
        /// to mismatch the declared type of their keys (returns null) or must match
        /// (throw MatchingException).  Permissive is true for topic publish, and false
        /// for subscribe and queue operations. 
        /// </param>
        /// <returns> the value of the selector expression.
        /// </returns>
        public System.Object Eval(ISelector sel, IMatchSpaceKey msg, IEvalCache cache, bool permissive)
        {
            // An invalid selector must never be evaluated.
            if (sel.Type == SelectorConstants.INVALID) throw new System.ArgumentException();
            System.Object val = null;
            // A zero UniqueId marks an expression that is not shared, so it is neither cached nor
            // looked up.
            if (sel.UniqueId != 0)
            {
                val = cache.GetExprValue(sel.UniqueId);
                // A cached null cannot be told apart from a miss, so unknown results are always
                // evaluated again.
                if (val != null) return val;
            }
            val = EvalInternal(sel, msg, cache, permissive);
            if (sel.UniqueId != 0)
            {
                cache.SaveExprValue(sel.UniqueId, val);
            }
            return val;
        }

        /// <summary> This method computes the value of a selector according to the rules
        /// of the selector language for a nil match space key and no evaluation cache,
        /// and returns the result.
        /// A value of null is used to denote 'unknown'.
        /// </summary>
        /// <param name="sel">the selector to be evaluated.
        /// </param>
        /// <returns> the value of the selector expression.
        /// </returns>
        public System.Object Eval(ISelector sel)
        {
	        try
	        {
		        // With the key that binds nothing, every identifier is unknown, so only constant
		        // expressions give a definite result.
		        return Eval(sel, MatchSpaceKey_Fields.DUMMY, EvalCache_Fields.DUMMY, false);
	        }
	        catch (BadMessageFormatMatchingException e)
	        {
		        FFDCFilter.ProcessException(e,"IBM.XMS.Match.Selector.Impl.IEvaluator.Eval", "XMS_MATCH_3",sel);
		        throw new System.InvalidOperationException();
	        }
        }

        private System.Object EvalInternal(ISelector sel, IMatchSpaceKey bind, IEvalCache cache, bool permissive)
        {
            if (sel is ILiteral)
            {
                return ((ILiteral) sel).Value;
            }
            if (sel is Identifier)
            {
                Identifier id = (Identifier) sel;
                // In permissive mode a typed identifier's value is coerced to its declared type,
                // and a value that cannot be converted becomes unknown.
                if (permissive && id.Type != SelectorConstants.IDENTIFIER)
                {
                    System.Object val = bind.GetIdentifierValue(id, true);
                    if (val == null) return null;
                    switch (id.Type)
                    {
                        case SelectorConstants.BOOLEAN:
                            if (val is System.Boolean) return val;
                            return CastToBoolean(val);
                        case SelectorConstants.STRING:
                            return val.ToString();
                        case SelectorConstants.NUMERIC:
                            if (val is System.ValueType && !(val is System.Boolean)) return val;
                            return CastToNumber(val);
                    }
                    return null;
                }
                return bind.GetIdentifierValue(id, false);
            }
            IOperator oper = (IOperator) sel;
            // Operands are always evaluated in strict mode; only this operator's own coercions
            // follow the permissive flag.
            System.Object val0 = Eval(oper.Operands[0], bind, cache, false);
            // For a unary operator the second value stays null.
            System.Object val1 = oper.Operands.Length == 1?null:Eval(oper.Operands[1], bind, cache, false);
            switch (oper.Op)
            {
                case SelectorConstants.NOT:
                    if (val0 is System.Boolean)
                        return Not(val0);
                    else if (permissive && val0 != null)
                        return Not(CastToBoolean(val0));
                    else
                        return null;

                case SelectorConstants.NEG:
                    if (!(val0 is System.ValueType) || val0 is System.Boolean)
                    {
                        if (permissive && val0 != null)
                        {
                            val0 = CastToNumber(val0);
                            if (val0 == null) return null;
                        }
                        else
                            return null;
                    }
                    return Neg((System.ValueType) val0);

                case SelectorConstants.ISNULL:
                    // This test is never unknown: it yields true or false even when the operand is
                    // unknown.
                    return (val0 == null);

                case SelectorConstants.LIKE:
                case SelectorConstants.TOPIC_LIKE:
                    if (!(val0 is System.String))
                    {
                        if (permissive && val0 != null)
                            val0 = val0.ToString();
                        else
                            return null;
                    }
                    return ((LikeOperatorImpl) oper).InternalPattern.Match((System.String) val0);

                case SelectorConstants.NE:
                    // Each comparison maps onto EQ or "less than": for example a >= b is computed
                    // as NOT(a < b), and an unknown result stays unknown through Not.
                    return Not(Compare(val0, val1, false, permissive));

                case SelectorConstants.EQ:
                    return Compare(val0, val1, false, permissive);

                case SelectorConstants.GT:
                    return Compare(val1, val0, true, permissive);

                case SelectorConstants.LT:
                    return Compare(val0, val1, true, permissive);

                case SelectorConstants.GE:
                    return Not(Compare(val0, val1, true, permissive));

                case SelectorConstants.LE:
                    return Not(Compare(val1, val0, true, permissive));

                case SelectorConstants.PLUS:
                case SelectorConstants.MINUS:
                case SelectorConstants.TIMES:
                case SelectorConstants.DIV:
                    return PromoteAndEvaluate(oper.Op, val0, val1, permissive);

                case SelectorConstants.AND:
                case SelectorConstants.OR:
                    // AND and OR do not short-circuit here; the tables give false AND unknown =
                    // false and true OR unknown = true.
                    if (!(val0 is System.Boolean))
                    {
                        if (permissive && val0 != null)
                            val0 = CastToBoolean(val0);
                    }
                    if (!(val1 is System.Boolean))
                    {
                        if (permissive && val1 != null)
                            val1 = CastToBoolean(val1);
                    }
                    return ((oper.Op == SelectorConstants.AND)?And(val0, val1):Or(val0, val1));
            }
            throw new System.InvalidOperationException();
        }

	    private static System.ValueType CastToNumber(System.Object val)
	    {
		    if (!(val is System.String))
			    return null; // nothing else allowed
		    System.String valstr = (System.String) val;
		    if (valstr.Length == 0)
			    return null;
		    try
		    {
			    // The string is not empty here, so its last character can be read.
			    switch (valstr[valstr.Length - 1])
			    {
				    // A suffix selects the type, as in literals: "5L" gives a long, "2.5f" a float
				    // and "2.5d" a double.
				    case 'L':
				    case 'l':
					    valstr = valstr.Substring(0, (valstr.Length - 1) - (0));
					    return (System.ValueType) System.Int64.Parse(valstr);
				    case 'F':
				    case 'f':
					    valstr = valstr.Substring(0, valstr.Length - 1);
					    return (System.ValueType) System.Single.Parse(valstr, System.Globalization.CultureInfo.InvariantCulture);
				    case 'D':
				    case 'd':
					    valstr = valstr.Substring(0, valstr.Length - 1);
					    return (System.ValueType) System.Double.Parse(valstr, System.Globalization.CultureInfo.InvariantCulture);
				    default:
				    {
                        try
                        {
                            // Without a suffix, integer text becomes a long and anything else is
                            // parsed as a double, e.g. "3" gives 3L and "3.5" gives 3.5.
                            return (System.ValueType)System.Int64.Parse(valstr);
                        }
                        catch (FormatException)
                        {
                            return (System.ValueType)System.Double.Parse(valstr, System.Globalization.CultureInfo.InvariantCulture);
                        }
				    }
			    }
		    }
		    catch (System.FormatException)
		    {
			    return null;
		    }
	    }

	    private static System.Object CastToBoolean(System.Object val)
	    {
		    if (!(val is System.String))
			    return null; // nothing else allowed
		    System.String valstr = (System.String) val;
		    // The match ignores case, so "TRUE" and "False" both convert; any other string becomes
		    // unknown.
		    if (valstr.ToUpper().Equals("true".ToUpper()))
		    {
			    return true;
		    }
		    else if (valstr.ToUpper().Equals("false".ToUpper()))
		    {
			    return false;
		    }
		    return null;
	    }

	    private static System.Object Compare(System.Object val0, System.Object val1, bool lessThan, bool permissive)
	    {
		    // Category codes: 0 number, 1 boolean, 2 string, 3 serializable, 4 anything else or
		    // null; booleans are checked first because they are value types too.
		    int type0 = (val0 is System.Boolean)?1:((val0 is System.ValueType)?0:((val0 is System.String)?2:((val0 is System.Runtime.Serialization.ISerializable)?3:4)));
		    int type1 = (val1 is System.Boolean)?1:((val1 is System.ValueType)?0:((val1 is System.String)?2:((val1 is System.Runtime.Serialization.ISerializable)?3:4)));
		    if (type0 > 3 || type1 > 3)
			    return null;
		    // The two codes are packed into one case value, e.g. number against string is 0*4+2 =
		    // 2.
		    int type = type0 * 4 + type1;
		    if (permissive)
		    {
			    switch (type)
			    {
				    case 0: // do nothing
					    break;

				    case 5: // do nothing
					    break;

				    case 10: // do nothing
					    break;

				    case 15: // do nothing
					    break;

				    // In permissive mode a string on either side is converted to the other side's
				    // number or boolean; if that fails the result is unknown.
				    case 2: // convert my val1 to a number
					    val1 = CastToNumber(val1);
					    if (val1 == null)
						    return null;
					    type = 0; // numeric vs. numeric
					    break;

				    case 6: // convert my val1 to a boolean
					    val1 = CastToBoolean(val1);
					    if (val1 == null)
						    return null;
					    type = 5; // bool vs. bool
					    break;

				    case 8: // convert my val0 to a number
					    val0 = CastToNumber(val0);
					    if (val0 == null)
						    return null;
					    type = 0; // numeric vs. numeric
					    break;

				    case 9: // convert my val0 to a boolean
					    val0 = CastToBoolean(val0);
					    if (val0 == null)
						    return null;
					    type = 5; // bool vs. bool
					    break;

				    // Any other pair of categories, such as number against boolean, is unknown.
				    default: // unknown
					    return null;
		    
			    }
		    }
		    switch (type)
		    {
			    case 0:
			    {
				    // both numbers
				    int cmp = Compare((System.ValueType) val0, (System.ValueType) val1);
				    // Callers get "greater than" by swapping operands, so only < and = are needed
				    // here.
				    if (lessThan)
					    return (cmp < 0)?true:false;
				    return (cmp == 0)?true:false;
			    }
			
			    case 5:
                case 10:
			    case 15:
				    // booleans, strings or serializable - only consider '=' or '<>'
				    if (lessThan)
					    return null;
				    return val0.Equals(val1);
			}
		    // In strict mode, mismatched categories fall through to here and give unknown.
		    return null;
	    }

        private static System.Object PromoteAndEvaluate(int op, System.Object val0, System.Object val1, bool permissive)
        {
            // In strict mode any non-numeric operand gives unknown; in permissive mode a string is
            // parsed, and a failed parse is caught just below.
            if (!(val0 is System.ValueType) || val0 is System.Boolean)
            {
                if (permissive && val0 != null)
                {
                    val0 = CastToNumber(val0);
                }
                else
                    return null;
            }
            if (!(val1 is System.ValueType) || val1 is System.Boolean)
            {
                if (permissive && val1 != null)
                {
                    val1 = CastToNumber(val1);
                }
                else
                    return null;
            }
            if (val0 == null || val1 == null) return null;
            switch (op)
            {
                case SelectorConstants.PLUS:
                    return Plus((System.ValueType) val0, (System.ValueType) val1);

                case SelectorConstants.MINUS:
                    return Minus((System.ValueType) val0, (System.ValueType) val1);

                case SelectorConstants.TIMES:
                    return Times((System.ValueType) val0, (System.ValueType) val1);

                case SelectorConstants.DIV:
                    return Div((System.ValueType) val0, (System.ValueType) val1);
            }

            throw new System.InvalidOperationException();
        }

        /*
        * This method is used in evaluating logical expressions consisting of booleans and unknowns.
        * It returns 0 for true, 1 for false, and 2 for an unknown.
        */

        public static int ttIndex(System.Object bVal)
        {
            int idx = 2; // unknown
            // A value that is not a Boolean, such as a string or a number, is unknown.
            if (bVal is System.Boolean)
            {
                if (((System.Boolean) bVal))
                {
                    idx = 0;
                }
                else
                {
                    idx = 1;
                }
            }
            return idx;
        }

        // This table is indexed by 
        // [0-true,1-false,2-unknown] vs [0-true,1-false,2-unknown]
        readonly private static System.Object[][] andTable = new System.Object[][]{
                                                                                      new System.Object[]{true, false, null},
                                                                                      new System.Object[]{false, false, false},
                                                                                      new System.Object[]{null, false, null}
                                                                                  };
        // This table is indexed by 
        // [0-true,1-false,2-unknown] vs [0-true,1-false,2-unknown]
        readonly private static System.Object[][] orTable = new System.Object[][]{
                                                                                     new System.Object[]{true, true, true},
                                                                                     new System.Object[]{true, false, null},
                                                                                     new System.Object[]{true, null, null}
                                                                                 };

        // Perform a simple boolean and, use the table specific to three-valued
        // logic if either a or b is unknown.
        public static System.Object And(System.Object a, System.Object b)
        {
            // Indexing by ttIndex: for example true AND unknown is andTable[0][2], which is null.
            return andTable[ttIndex(a)][ttIndex(b)];
        }

        // Perform a simple boolean or, use the table specific to three-valued
        // logic if either a or b is unknown.
        public static System.Object Or(System.Object a, System.Object b)
        {
            return orTable[ttIndex(a)][ttIndex(b)];
        }

        // Perform a simple boolean not
        public static System.Object Not(System.Object bVal)
        {
            if (bVal == null)
                return null;
            if (bVal.Equals(true))
                return false;
            if (bVal.Equals(false))
                return true;
            return null;
        }

        // Generic code to compare two numbers and return -1, 0, or 1 if the
        // first number is less than, equal to, or greater than the second.
        public static int Compare(System.ValueType a, System.ValueType b)
        {
            int t0 = GetType(a);
            int t1 = GetType(b);
            // Both operands are compared in the wider type; byte and short widen to int.
            int t = (t0 >= t1)?t0:t1;
            switch (t)
            {
                case BYTE:
                case SHORT:
                case INT: // byte, short, int
                {
                    int i0 = System.Convert.ToInt32(a);
                    int i1 = System.Convert.ToInt32(b);
                    if (i0 < i1)
                        return -1;
                    else if (i0 > i1)
                        return 1;
                    else
                        return 0;
                }

                case LONG:
                {
                    long i0 = System.Convert.ToInt64(a);
                    long i1 = System.Convert.ToInt64(b);
                    if (i0 < i1)
                        return -1;
                    else if (i0 > i1)
                        return 1;
                    else
                        return 0;
                }

                case FLOAT:
                {
                    float i0 = System.Convert.ToSingle(a);
                    float i1 = System.Convert.ToSingle(b);
                    if (i0 < i1)
                        return -1;
                    else if (i0 == i1)
                        return 0;
                    else
                        return 1;
                }

                case DOUBLE:
                {
                    double i0 = System.Convert.ToDouble(a);
                    double i1 = System.Convert.ToDouble(b);
                    if (i0 < i1)
                        return -1;
                    else if (i0 == i1)
                        return 0;
                    else
                        return 1;
                }
            }

            throw new System.InvalidOperationException();
        }

        // Return the numeric rank of a number's type, used for promotion.
        public static int GetType(System.ValueType val)
        {
            if (val is System.Int32)
                return INT;
            else if (val is System.Int64)
                return LONG;
            else if (val is System.Int16)
                return SHORT;
            else if (val is System.Byte)
                return BYTE;
            else if (val is System.SByte)
                return BYTE;
            else if (val is System.Double)
                return DOUBLE;
            else if (val is System.Single)
                return FLOAT;
            else throw new System.ArgumentException("Expected numeric type, but found " + val.GetType());
        }

        // arbitrary numeric negation
        private static System.ValueType Neg(System.ValueType n)
        {
            switch (GetType(n))
            {
                case BYTE:
                case SHORT:
                case INT: // byte, short, int
                    return -System.Convert.ToInt32(n);

                case LONG:
                    return -System.Convert.ToInt64(n);

                case FLOAT:
                    return -System.Convert.ToSingle(n);

                case DOUBLE:
                    return -System.Convert.ToDouble(n);
            }
            throw new System.InvalidOperationException();
        }

        // Add two numbers. Return the result as the more specific type.
        // For integral types this means promoting byte to short to int.
        // For nonintegral types this means promoting float to double.
        // For mixtures of integral and non-integral types, integral is promoted
        // to non-integral.
        private static System.ValueType Plus(System.ValueType a, System.ValueType b)
        {
            int t0 = GetType(a);
            int t1 = GetType(b);
            int t = (t0 >= t1)?t0:t1;
            switch (t)
            {
                case BYTE:
                case SHORT:
                case INT: // byte, short, int
                    // Integer arithmetic is not checked, so overflow wraps around silently.
                    return System.Convert.ToInt32(a) + System.Convert.ToInt32(b);

                case LONG:
                    return System.Convert.ToInt64(a) + System.Convert.ToInt64(b);

                case FLOAT:
                    return System.Convert.ToSingle(a) + System.Convert.ToSingle(b);

                case DOUBLE:
                    return System.Convert.ToDouble(a) + System.Convert.ToDouble(b);
            }
            throw new System.InvalidOperationException();
        }

        // Same as Plus but for TIMES instead.
        private static System.ValueType Times(System.ValueType a, System.ValueType b)
        {
            int t0 = GetType(a);
            int t1 = GetType(b);
            int t = (t0 >= t1)?t0:t1;
            switch (t)
            {
                case BYTE:
                case SHORT:
                case INT: // byte, short, int
                    return System.Convert.ToInt32(a) * System.Convert.ToInt32(b);

                case LONG:
                    return System.Convert.ToInt64(a) * System.Convert.ToInt64(b);

                case FLOAT:
                    return System.Convert.ToSingle(a) * System.Convert.ToSingle(b);

                case DOUBLE:
                    return System.Convert.ToDouble(a) * System.Convert.ToDouble(b);
            }
            throw new System.InvalidOperationException();
        }

        // Same as Plus but for MINUS instead.
        private static System.ValueType Minus(System.ValueType a, System.ValueType b)
        {
            int t0 = GetType(a);
            int t1 = GetType(b);
            int t = (t0 >= t1)?t0:t1;
            switch (t)
            {
                case BYTE:
                case SHORT:
                case INT: // byte, short, int
                    return System.Convert.ToInt32(a) - System.Convert.ToInt32(b);

                case LONG:
                    return System.Convert.ToInt64(a) - System.Convert.ToInt64(b);

                case FLOAT:
                    return System.Convert.ToSingle(a) - System.Convert.ToSingle(b);

                case DOUBLE:
                    return System.Convert.ToDouble(a) - System.Convert.ToDouble(b);
            }
            throw new System.InvalidOperationException();
        }

        // Same as Plus but for DIV instead.
        private static System.ValueType Div(System.ValueType a, System.ValueType b)
        {
            int t0 = GetType(a);
            int t1 = GetType(b);
            int t = (t0 >= t1)?t0:t1;
            switch (t)
            {
                case BYTE:
                case SHORT:
                case INT: // byte, short, int
                    // Integer division by zero throws DivideByZeroException, while float and
                    // double give infinity or NaN.
                    return System.Convert.ToInt32(a) / System.Convert.ToInt32(b);

                case LONG:
                    return System.Convert.ToInt64(a) / System.Convert.ToInt64(b);

                case FLOAT:
                    return System.Convert.ToSingle(a) / System.Convert.ToSingle(b);

                case DOUBLE:
                    return System.Convert.ToDouble(a) / System.Convert.ToDouble(b);
            }
            throw new System.InvalidOperationException();
        }

        // Compute a hashcode for a selector value.
        public static int Hash(System.Object val)
        {
            int res;
            if (val is System.ValueType)
            {
                long lval;
                if (GetType((System.ValueType) val) > LONG)
                {
                    double from = System.Convert.ToDouble((System.ValueType) val);
                    // Non-integral numbers that hold a whole value hash the same as the matching
                    // integer, e.g. 3.0 and 3 both hash as 3L, which keeps Hash consistent with
                    // Equals.
                    lval = (long) from;
                    // We want this hashcode to hash 3.0 and 3 to the same value.
                    if (from != lval)
                    {
                        // Fractional values hash their IEEE bit pattern instead.
                        lval = System.BitConverter.ToInt64(System.BitConverter.GetBytes(from), 0);
                    }
                }
                else
                    lval = System.Convert.ToInt64((System.ValueType) val);
                // The high and low 32 bits are folded together, as with Int64 hashing.
                res = (int) (lval ^ (lval >> 32));
            }
            else
                res = val.GetHashCode();
            return res;
        }

        // Compare two values for equality. This is not the same as Object.equals - in
        // particular, 3 (with type INT) and 3 (with type LONG, because it's promoted)
        // are equal.
        public static bool Equals(System.Object a, System.Object b)
        {
            // Numbers are equal across types once promoted, so 3 and 3L are equal; a null in a
            // throws here.
            if (a is System.ValueType)
                return b is System.ValueType && Compare((System.ValueType) a, (System.ValueType) b) == 0;
            else
                return a.Equals(b);
        }
    }
}
