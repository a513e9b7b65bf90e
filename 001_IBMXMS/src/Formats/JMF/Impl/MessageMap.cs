/*
 * Works out, for one schema and one multichoice number, which case each variant takes and how each
 * present field is located in the encoding. The constructor first decodes the multichoice into
 * choiceCodes by walking the variants and dividing by each variant's count. It then scans the
 * fields in order: fixed-width primitives and enums add to a byte increment, and any other present
 * field starts a new offset-table slot. The static GetMultiChoice does the reverse and folds
 * per-variant choices back into a single number. A tuple box adds one to the reported multichoice
 * and may need one extra offset.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
    using IBM.XMS.Util;
    using System;

    /// <summary>
    /// MessageMap contains the logical multichoice code for the message,
    /// materialization choices made to fit the message to its encoding, and
    /// maps for converting between the message API and the encoding. These
    /// two key maps are maintained by the message.
    /// </summary>
    sealed class MessageMap
    {
        public BigInteger multiChoice;
        public int offsetsNeeded;
        /// <summary>
        /// Index of the first present field with a positive priority, or -1 if there is none.
        /// </summary>
        public int firstOrdinary = -1;
        /// <summary>
        /// One entry per schema variant, indexed by JSVariant.Index; -1 means that variant lies off
        /// the chosen path.
        /// </summary>
        public int[] choiceCodes;
        public Remap[] fields;

        private bool isTupleBox;

        public MessageMap(JSchema schema, BigInteger multiChoice, bool isTupleBox)
        {
            this.multiChoice = multiChoice;
            this.isTupleBox = isTupleBox;

            JSField[] flds = schema.Fields;
            choiceCodes = new int[schema.Variants.Length];
            for (int i = 0; i < choiceCodes.Length; i++)
            {
                choiceCodes[i] = -1;
            }
            fields = new Remap[flds.Length];

            if (choiceCodes.Length != 0)
            {
                SetChoices(multiChoice, schema);
            }

            // The code computes offsetIndex. It is a running total of
            // the number of elements that have varying size encodings.
            // Above, choices are set. In this loop, the
            // needed number of offsets and position within the offsets
            // are computed.

            int off = -1;       // The offset index
            int width = 0;      // The field width in the current vector
            int incr = 0;       // The running byte count in the current vector
            for (int i = 0; i < flds.Length; i++)
            {
                JSField f = flds[i];
                if (IsPresent(f, schema))
                {
                    if (firstOrdinary == -1 && f.Priority > 0)
                    {
                        firstOrdinary = i;
                    }
                    // Any indirection other than -1 makes the field varying, whatever its type.
                    if (f.Indirection != -1)
                    {
                        width = -1;
                    }
                    else if (f is JSPrimitive)
                    {
                        width = ((JSPrimitive)f).Length;
                    }
                    else if (f is JSEnum)
                    {
                        width = sizeof(Int32);
                    }
                    else
                    {
                        width = -1;
                    }
                    // For example, present fields int(4), string, int(4), int(4) give Remaps
                    // (-1,0), (-1,4), (0,0) and (0,4), where the string is the only varying field.
                    fields[i] = new Remap(off, incr, width == -1);
                    if (width == -1)
                    {
                        // Increment the offset index
                        off++;
                        // Reset the incremental offset
                        incr = 0;
                    }
                    else
                    {
                        // Increment the incremental offset
                        incr += width;
                    }
                }   // else leave it null to indicate that the field is not present
            }

            // With no varying field at all, no offset table is needed.
            if (off == -1)
            {
                offsetsNeeded = 0;
                return;
            }

            // width belongs to the last present field. If that field was varying, its own slot is
            // not needed, so off slots suffice, plus one for a tuple box; otherwise off+1 are
            // needed. In the example above, this gives 1.
            if (width == -1)
            {
                offsetsNeeded = off;
                if (isTupleBox)
                    offsetsNeeded+=1;
            }
            else
            {
                offsetsNeeded = off + 1;
            }
        }

        public MessageMap(JSchema schema, BigInteger multiChoice)
            : this(schema, multiChoice, false)
        {
        }

        internal long MultiChoice
        {
            get
            {
                // A tuple box reports its multichoice plus one.
                return isTupleBox ? multiChoice.ToLong() + 1 : multiChoice.ToLong();
            }
        }

        private void SetChoices(BigInteger multiChoice, JSchema schema)
        {
            JSType root = (JSType)schema.JMFType;
            JSVariant rootV = root as JSVariant;
            if (rootV != null)
            {
                SetChoices(multiChoice, schema, rootV);
            }
            else
            {
                JSTuple rootT = root as JSTuple;
                if (rootT != null)
                {
                    // A tuple root's dominated variants are decoded using the root's full count as
                    // the radix.
                    SetChoices(multiChoice, root.MultiChoiceCount, schema, rootT.DominatedVariants);
                }
            }
        }

        private void SetChoices(BigInteger multiChoice,
            JSchema schema, JSVariant var)
        {
            // Cases take consecutive ranges of multichoice numbers in case order. For example,
            // with counts 2, 3 and 1 and code 3: 3 ≥ 2 leaves 1, and 1 < 3 picks case 1 with
            // remainder 1.
            for (int i = 0; i < var.CaseCount; i++)
            {
                BigInteger multi = ((JSType)var.GetCase(i)).MultiChoiceCount;
                if (multiChoice >= multi)
                {
                    multiChoice -= multi;
                }
                else
                {
                    choiceCodes[var.Index] = i;
                    JSVariant[] vars = var.GetDominatedVariants(i);
                    SetChoices(multiChoice, multi, schema, vars);
                    return;
                }
            }
            // A code at or beyond the sum of the case counts fits no case.
            throw new Exception("Bad multiChoice code");
        }

        private void SetChoices(BigInteger multiChoice, BigInteger radix,
            JSchema schema, JSVariant[] vars)
        {
            for (int j = 0; j < vars.Length; j++)
            {
                // This is a mixed-radix split. For example, with counts 2 and 3, radix 6 and code
                // 4: the radix becomes 3, the first digit is 1 and the remainder is 1; then the
                // radix becomes 1 and the second digit is 1.
                radix /= vars[j].MultiChoiceCount;
                BigInteger code = multiChoice / radix;
                multiChoice %= radix;
                SetChoices(code, schema, vars[j]);
            }
        }

        private bool IsPresent(JSType testCase, JSchema schema)
        {
            JSType parent = (JSType)testCase.Parent;
            // Climbs past tuples to the nearest enclosing variant; in DMF, reaching the schema's
            // root type counts as present. A field with no variant above it is present.
            while (parent != null && !(parent is JSVariant))
            {
                // Look for parent tuple
                if (schema.IsDMF && testCase == schema.JMFType)
                {
                    return true;
                }
                else
                {
                    testCase = parent;
                    parent = (JSType)testCase.Parent;
                }
            }
            if (parent == null)
            {
                return true;
            }
            JSVariant var = (JSVariant)parent;
            // Present only if the enclosing variant chose the branch holding the field, and that
            // variant is itself present, checked recursively.
            if (choiceCodes[var.Index] != testCase.SiblingPosition)
            {
                return false;
            }
            else
            {
                return IsPresent(var, schema);
            }
        }

        internal static BigInteger GetMultiChoice(int[] choices, JSchema schema)
        {
            if (choices == null || choices.Length == 0)
            {
                return BigInteger.Zero;
            }
            JSType type = (JSType)schema.JMFType;
            JSVariant varType = type as JSVariant;
            JSTuple tupType = type as JSTuple;
            BigInteger mult = BigInteger.Zero;

            if (varType != null)
            {
                mult = GetMultiChoice(choices, schema, varType);
            }
            else if (tupType != null)
            {
                mult = GetMultiChoice(choices, schema, tupType.DominatedVariants);
            }
            return mult;
        }

        private static BigInteger GetMultiChoice(int[] choices,
            JSchema schema, JSVariant var)
        {
            // An unset choice (-1) on the chosen path raises an exception naming that variant's
            // path.
            int varChoice = choices[var.Index];
            if (varChoice == -1)
            {
                throw new JMFUninitializedAccessException(
                    schema.GetPathName(var));
            }
            BigInteger multi = BigInteger.Zero;
            // Reverses SetChoices by summing the counts of all earlier cases; for example, counts
            // 2, 3, 1 with choice 1 and a dominated value of 1 give 2+1=3.
            for (int i = 0; i < varChoice; i++)
            {
                multi += ((JSType)var.GetCase(i)).MultiChoiceCount;
            }
            JSVariant[] vars = var.GetDominatedVariants(varChoice);
            if (vars == null)
            {
                return multi;
            }
            else
            {
                return multi + GetMultiChoice(choices, schema, vars);
            }
        }

        private static BigInteger GetMultiChoice(int[] choices,
            JSchema schema, JSVariant[] vars)
        {
            BigInteger mult = BigInteger.Zero;
            for (int i = 0; i < vars.Length; i++)
            {
                // Horner-style fold; for example, digits 1 and 1 under counts 2 and 3 give
                // (0×2+1)×3+1=4, which matches SetChoices.
                mult = mult * vars[i].MultiChoiceCount +
                    GetMultiChoice(choices, schema, vars[i]);
            }
            return mult;
        }

        public sealed class Remap
        {
            /// <summary>
            /// offsetIndex is the offset slot a field is measured from (-1 before any varying
            /// field), fixedIncr is the byte count after that point, and varying tells whether the
            /// field itself has a varying length.
            /// </summary>
            public int offsetIndex;
            public int fixedIncr;
            public bool varying;

            internal Remap(int offsetIndex, int fixedIncr, bool varying)
            {
                this.offsetIndex = offsetIndex;
                this.fixedIncr = fixedIncr;
                this.varying = varying;
            }
        }
    }
}
