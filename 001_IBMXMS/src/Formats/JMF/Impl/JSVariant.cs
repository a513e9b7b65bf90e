/*
 * Models a variant (choice) node in a JMF schema tree as an ordered array of case types. Each case
 * is given this variant as its parent and its array position as its sibling position. The variant
 * computes its multichoice count, which is the number of distinct case selections below it, and
 * the variants each case dominates; MessageMap uses both to turn one multichoice number into a
 * choice for each variant. Box builds, once per variant, a separate schema that wraps the cases.
 * Values of the variant are then encoded as a 4-byte length followed by a message of that boxed
 * schema. The variant also writes its own type description in both the plain and the DMF type
 * encodings.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
    using System;
    using System.Text;
    using System.Collections;
    using InvalidOperationException = System.InvalidOperationException;
    using IBM.XMS.Util;


    /// <summary>
    /// A variant type within a schema.
    /// </summary>
    sealed class JSVariant : JSField, JMFVariantType
    {
        /// <summary>
        /// Case types in order; the array position of each case is its sibling position and is also
        /// the choice code stored for this variant.
        /// </summary>
        JSType[] cases;
        JSchema boxed;
        JSVariant boxedBy;
        /// <summary>
        /// Position of this variant within its schema, set through SetIndex; MessageMap indexes its
        /// choiceCodes array with this value.
        /// </summary>
        int index;
        /// <summary>
        /// Lazily filled cache of GetDominatedVariants results, with one slot per case.
        /// </summary>
        JSVariant[][] dominated;

        ///<SATTRIB Purpose="Where this variant is boxed, the accessors for each containing schemas.">
        FieldAccessor boxAccessor = null;

        /// <summary>
        /// Starting from an empty array gives a CaseCount of 0 and lets AddCase grow the array from
        /// length zero.
        /// </summary>
        public JSVariant() { cases = new JSType[0]; }

        /// <SATTRIB Purpose="Is this a FORM2 optional data definition?">
        public bool IsOptionalData() {
            // True only for exactly two cases where the first is a tuple with no fields, that is,
            // an empty alternative beside one other case.
            return
                cases != null &&
                cases.Length == 2 &&
                cases[0] is JSTuple &&
                ((JSTuple)cases[0]).FieldCount == 0;
        }

        // Override JMFVariantType methods

        public int CaseCount
        { get { return cases == null ? 0 : cases.Length; } }

        public JMFType GetCase(int position)
        {
            if (position >= CaseCount)
            {
                throw new ArgumentException("Invalid variant position");
            }
            return cases[position];
        }

        public void AddCase(JMFType theCase)
        {
            if (theCase == null)
            {
                throw new ArgumentNullException("Variant case cannot be null.");
            }

            // The cast requires every case to be a JSType. Each add copies the existing cases into
            // an array one element longer.
            JSType _theCase = (JSType)theCase;
            if (cases == null)
            {
                cases = new JSType[1];
            }
            else
            {
                JSType[] oldCases = cases;
                cases = new JSType[oldCases.Length + 1];
                Array.Copy(oldCases, 0, cases, 0, oldCases.Length);
            }
            // The new case records this variant as its parent and its final index as its sibling
            // position; MessageMap.IsPresent compares that position with the stored choice code.
            _theCase.parent = this;
            _theCase.siblingPosition = cases.Length - 1;
            cases[_theCase.siblingPosition] = _theCase;
        }

        protected override BigInteger SetMultiChoiceCountInternal()
        {
            // Exactly one case is chosen, so an unboxed variant's count is the sum of its cases'
            // counts; for example, cases with counts 1, 2 and 3 give 6. A boxed variant returns
            // its stored count as it stands.
            if (boxed == null)
            {
                multiChoiceCount = BigInteger.Zero;
                for (int i = 0; i < cases.Length; i++)
                {
                    multiChoiceCount += cases[i].SetMultiChoiceCount();
                }
            }
            return multiChoiceCount;
        }
        public JSVariant[] GetDominatedVariants(int i)
        {
            // Each case is examined on first request and the result is cached: a variant case
            // dominates itself, a tuple case supplies its own dominated variants, and any other
            // case dominates none.
            if (dominated == null)
            {
                dominated = new JSVariant[cases.Length][];
            }
            if (dominated[i] == null)
            {
                JSType _case = cases[i];
                if (_case is JSVariant)
                {
                    dominated[i] = new JSVariant[] { (JSVariant)_case };
                }
                else if (_case is JSTuple)
                {
                    dominated[i] = ((JSTuple)_case).DominatedVariants;
                }
                else
                {
                    dominated[i] = new JSVariant[0];
                }
            }
            return dominated[i];
        }

        public int Index
        { get { return index; } }

        // Override JMFVariantType methods

        public JMFSchema Boxed
        { get { return boxed; } }

        /// <summary>
        /// Returns the variant of which this ia a boxed version.
        /// </summary>
        public JSVariant BoxedBy
        { get { return boxedBy; } }

        /// <summary>
        /// Boxing is shared through the context dictionary. A temporary variant holding the same
        /// cases array is used as the key, and because Equals and GetHashCode use that array's
        /// reference, any variant over the same array finds the same schema.
        /// </summary>
        internal JSchema Box(IDictionary context)
        {
            if (boxed != null) return boxed;
            JSVariant temp = new JSVariant();
            temp.cases = cases;
            temp.boxedBy = this;
            boxed = (JSchema)context[temp];
            if (boxed == null)
            {
                // A new schema is built around the temporary variant, and the cases are reparented
                // to it, so their parent chain now ends inside the box instead of at this variant.
                boxed = new JSchema(temp, context, this.IsDMF);
                for (int i = 0; i < cases.Length; i++)
                {
                    cases[i].parent = temp;
                }

                // This may already be there, if the boxing is in
                // the middle of a box
                if (context.Contains(temp))
                {
                    // Replace it with the box
                    context[temp] = boxed;
                }
                else
                {
                    // Add is reached only when the key is absent, because adding a duplicate key
                    // throws; the branch above handles the case where building the schema already
                    // entered temp into the context.
                    context.Add(temp, boxed);
                }
            }
            return boxed;
        }

        internal void SetIndex(int NewIndex)
        {
            index = NewIndex;
        }

        public int BoxAccessor
        {
            get
            {
                // Reports the accessor of the most recently added entry, or -1 when there is none.
                if (boxAccessor == null) return -1;
                return boxAccessor.accessor;
            }
        }

        public int GetBoxAccessor(JMFSchema schema)
        {
            // Walks the linked accessor list and matches the schema by reference; -1 means this
            // variant has no accessor in that schema.
            FieldAccessor f = boxAccessor;
            while (f != null)
            {
                if (schema == f.schema)
                {
                    return f.accessor;
                }
                f = f.next;
            }
            return -1;
        }

        internal void SetBoxAccessor(int accessor, JMFSchema schema)
        {
            // Prepends the new entry, so the newest accessor heads the list and is the one
            // BoxAccessor reports.
            boxAccessor = new FieldAccessor(accessor, schema, boxAccessor);
        }

        public override void SetPriority(int NewPriority)
        {
            // Priority is pushed down to every case as well.
            base.SetPriority(NewPriority);
            if (cases != null)
            {
                for (int i = 0; i < cases.Length; i++)
                {
                    cases[i].SetPriority(NewPriority);
                }
            }
        }

        public override void Format(StringBuilder fmt, Hashtable done, Hashtable toDo, int indention)
        {
            FormatName(fmt, indention);
            fmt.Append("{\n");
            for (int i = 0; i < cases.Length; i++)
            {
                // Cases are separated by " |" lines, except in DMF form, where they are simply
                // listed one after another.
                if (i > 0 && !IsDMF)
                {
                    fmt.Append(" |\n");
                }
                cases[i].Format(fmt, done, toDo, indention + 2);
            }
            fmt.Append("\n");
            Indent(fmt, indention);
            fmt.Append("}");
            FormatPriority(fmt);
        }

        // Read the internal representation

        internal JSVariant(byte[] frame, int[] limits, bool isDMF)
        {
            // Reads the case count, then reads that many case types in sequence, setting parent
            // and sibling position the same way AddCase does.
            int c = JSType.GetCount(frame, limits, isDMF);
            cases = new JSType[c];
            for (int i = 0; i < c; i++)
            {
                cases[i] = JSType.CreateJSType(frame, limits, isDMF);
                cases[i].parent = this;
                cases[i].siblingPosition = i;
            }
        }

        // Encoding methods

        public override int GetEncodedLength(object val, int indirect, JMFMessage message)
        {
            // The variant encodes a length (=4)
            // followed by a value, which MUST be a message.

            var mval = (JSMessageImpl)val;
            // For example, a boxed message of 20 encoded bytes takes 24.
            return sizeof(int) + mval.EncodedLength;
        }

        public override int GetDMFEncodedLength(object val, int indirect, JMFMessage message)
        {
            // Similar to above
            return sizeof(int) + ((JSMessageImpl)val).EncodedLength;
        }

        public override object Validate(object val, int indirect)
        {
            // Must be a message
            JSMessageImpl m = val as JSMessageImpl;
            if (m != null)
            {
                // Requires that Box has already run. The schema is compared by ID, so a message of
                // any other schema is refused.
                if (boxed.ID != m.JMFSchema.ID)
                {
                    throw new JMFSchemaViolationException("Incorrect schema for boxed variant.");
                }
                return val;
            }
            else throw new JMFSchemaViolationException
                (val == null ? "null" : val.GetType().FullName);
        }

        public override int Encode(byte[] frame, int offset, object val, int indirect, JMFMessage message)
        {
            // Write the length
            JSMessageImpl m = (JSMessageImpl)val;
            int valLength = m.EncodedLength;
            ArrayUtil.WriteInt(frame, offset, valLength);
            // Write the message
            m.ToByteArray(frame, offset + 4, valLength);
            // Returns the offset just past the written data, which is offset + 4 + the message
            // length.
            return offset + 4 + valLength;
        }

        public override int EncodeDMF(byte[] frame, int offset, object val, int indirect, JMFMessage message)
        {
            // Write the length
            JSMessageImpl m = (JSMessageImpl)val;
            int valLength = m.EncodedLength;
            ArrayUtil.WriteInt(frame, offset, valLength);
            // Write the message
            m.ToByteArray(frame, offset + 4, valLength);
            return offset + 4 + valLength;
        }

        public override object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            // Read the length and value
            int length = ArrayUtil.ReadInt(frame, offset);
            // The length is checked against the frame before a message view over the frame from
            // offset+4 is created with the boxed schema.
            JSListCoder.SanityCheck(length, frame, offset);
            return new JSMessageImpl(boxed, frame, offset + 4, length, false);
        }

        public override object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            // Read the length and value
            int length = ArrayUtil.ReadInt(frame, offset);
            JSListCoder.SanityCheck(length, frame, offset);
            return new JSMessageImpl(boxed, frame, offset + 4, length, false);
        }

        public override object Copy(object val, int indirect)
        {
            // Copy the boxed message
            return ((JSMessageImpl)val).GetCopy();
        }

        public override int EncodedTypeLength()
        {
            // Type code + count.
            int len = sizeof(byte) + sizeof(short);
            // Counts one type-code byte and a two-byte count, plus the type length of each case;
            // for example, two cases of 3 bytes each give 3 + 6 = 9.
            for (int i = 0; i < cases.Length; i++)
            {
                len += cases[i].EncodedTypeLength();
            }
            return len;
        }


        public override void EncodeType(byte[] frame, int[] limits)
        {
            EncodePriority(frame, limits);
            // A variant writes type code 4, followed by the case count and then each case's type.
            JSType.SetByte(frame, limits, 4);
            JSType.SetCount(frame, limits, CaseCount);
            if (cases != null)
            {
                for (int i = 0; i < cases.Length; i++)
                {
                    cases[i].EncodeType(frame, limits);
                }
            }
        }

        public override int EncodedDMFTypeLength()
        {
            // Type code + indirection + count.
            int len = sizeof(byte) + sizeof(short) + DMFPriorityLength;
            for (int i = 0; i < cases.Length; i++)
            {
                len += cases[i].EncodedDMFTypeLength();
            }
            return len;
        }


        public override void EncodeDMFType(byte[] frame, int[] limits)
        {
            EncodeDMFPriority(frame, limits);
            JSType.SetByte(frame, limits, 0);
            JSType.SetByte(frame, limits, 1);
            JSType.SetDMFCount(frame, limits, CaseCount);
            if (cases != null)
            {
                for (int i = 0; i < cases.Length; i++)
                {
                    cases[i].EncodeDMFType(frame, limits);
                }
            }
        }

        public override void UpdateAssociations(JMFType type)
        {
            base.UpdateAssociations(type);
            // The other type must be a JSVariant with the same number of cases; associations are
            // then updated case by case, matched by position.
            if (CaseCount != ((JSVariant)type).CaseCount)
            {
                throw new InvalidOperationException();
            }
            if (cases != null)
            {
                for (int i = 0; i < cases.Length; i++)
                {
                    cases[i].UpdateAssociations(((JSVariant)type).GetCase(i));
                }
            }
        }

        public override bool Equals(object o)
        {
            // Equality compares the references of the cases arrays, not the case contents. This is
            // what lets the temporary key in Box match any variant that shares this array.
            return o is JSVariant && this.cases == ((JSVariant)o).cases;
        }

        public override int GetHashCode()
        {
            return cases == null ? base.GetHashCode() : cases.GetHashCode();
        }
    }
}
