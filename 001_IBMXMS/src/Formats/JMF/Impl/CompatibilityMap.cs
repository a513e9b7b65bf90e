using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
	/**
	 * A record of field/variant count and ordering differences between accessor and encoding
	 * that must be bridged. The accessor and encoding schemas must already be known not to be
	 * hard conflicting by using SchemaValidation.
	 *
	 * Usage notes (apply to JThings doc too):
	 * - Not threadsafe
	 * - Some values use 0 as the special case, and all of the helpers have to know this assumption.
	 *
	 * We can extend this map to use a number of special values:
	 * - -1 for "non determinate" for indices where an int datatype is allowed to not occur (eg string field
	 *      defaulted to the empty string if not an int).
	 */
	internal sealed class CompatibilityMap : HashedArray.Element
	{
        /// <summary>
        /// The map is keyed by the accessor schema id, so one map serves each accessor schema
        /// within a HashedArray.
        /// </summary>
        public long Index
        { get { return accessSchemaId; } }

        public int firstBoxed = -1;

		/** Accessor schema for relevant encoding schema */
		public long accessSchemaId;

		/** Index map to use for each normal (non-variant) field */
		public int[] indices;

		/** Bias for index of a variant/union variable. */
		public int varBias;
		/** Index maps for variant/unions. Col 1 is the field/variable, col 2 the cases. */
		public int[][] setCases;
		/** Index maps for variant/unions. Col 1 is the field/variable, col 2 the cases. */
		public int[][] getCases;

		/// <summary>
		/// This holds the bytes the map was read from, or the bytes built on the first
		/// ToEncodedForm call. The fields are never re-encoded after that, so any later change to
		/// them is not reflected.
		/// </summary>
		byte[] encodedForm;

		public CompatibilityMap(byte[] frame, int offset, int length, bool isDMF)
		{
			// The map's slice is copied so the cached form does not depend on the caller's frame
			// being left unchanged.
			encodedForm = new byte[length];
			Array.Copy(frame, offset, encodedForm, 0, length);

			// The first 8 bytes hold the accessor schema id, so the counts start at offset + 8.
			accessSchemaId = ArrayUtil.ReadLong(frame, offset);

			// limits are start and end of map area
			int[] limits = [offset + 8, offset + length];
			// Each count is checked against the bytes left in the area before it sizes an array,
			// so a corrupt frame cannot make this allocate a huge array.
			indices = new int[ReadCount(frame, limits, isDMF, false)];
			for (int i = 0; i < indices.Length; i++)
			{
				indices[i] = JSType.GetCount(frame, limits, isDMF);
			}

			varBias = JSType.GetCount(frame, limits, isDMF);
			setCases = new int[ReadCount(frame, limits, isDMF, false)][];
			for (int i = 0; i < setCases.Length; i++)
			{
				int count = ReadCount(frame, limits, isDMF, true);
				// A count of -1 marks a variant with no case map, and the entry stays null; Encode
				// writes -1 for null entries to match.
				if (count != -1)
				{
					int[] setCase = new int[count];
					for (int j = 0; j < count; j++)
					{
						setCase[j] = JSType.GetCount(frame, limits, isDMF);
					}
					setCases[i] = setCase;
				}
			}
			getCases = new int[ReadCount(frame, limits, isDMF, false)][];
			for (int i = 0; i < getCases.Length; i++)
			{
				int count = ReadCount(frame, limits, isDMF, true);
				if (count != -1)
				{
					int[] getCase = new int[count];
					for (int j = 0; j < count; j++)
					{
						getCase[j] = JSType.GetCount(frame, limits, isDMF);
					}
					getCases[i] = getCase;
				}
			}
		}

		/**
		 * Read a count that sizes an array, checking that it is not negative (other than -1 where
		 * an absent entry is allowed) and that it does not exceed the bytes left in the map area.
		 */
		private static int ReadCount(byte[] frame, int[] limits, bool isDMF, bool allowAbsent)
		{
			int count = JSType.GetCount(frame, limits, isDMF);
			// Every count takes at least one byte, so a count larger than the bytes remaining
			// cannot be valid. For example, with 10 bytes left, 11 is rejected.
			if ((count == -1 && allowAbsent) || (count >= 0 && count <= limits[1] - limits[0]))
			{
				return count;
			}
			throw new JMFSchemaViolationException("Invalid count " + count + " in compatibility map");
		}

		public byte[] ToEncodedForm()
		{
			if (encodedForm == null)
			{
				// Encode must write exactly EncodedSize() bytes, because the limits end at the
				// array length.
				encodedForm = new byte[EncodedSize()];
				ArrayUtil.WriteLong(encodedForm, 0, accessSchemaId);
				// The write order must match the order the byte constructor reads in: indices,
				// varBias, setCases, then getCases.
				Encode(encodedForm, new int[] { 8, encodedForm.Length });
			}
			return encodedForm;
		}

		/**
		 * Encode the compatibility map into the byte array.  Limits[0] is the start index to use,
		 * the end index is read from limits[1].
		 */
		private void Encode(byte[] frame, int[] limits)
		{
			JSType.SetCount(frame, limits, indices.Length);
			for (int i = 0; i < indices.Length; i++)
			{
				JSType.SetCount(frame, limits, indices[i]);
			}
			JSType.SetCount(frame, limits, varBias);
			JSType.SetCount(frame, limits, setCases.Length);
			for (int i = 0; i < setCases.Length; i++)
			{
				int[] setCase = setCases[i];
				if (setCase == null)
				{
					JSType.SetCount(frame, limits, -1);
				}
				else
				{
					JSType.SetCount(frame, limits, setCase.Length);
					for (int j = 0; j < setCase.Length; j++)
					{
						JSType.SetCount(frame, limits, setCase[j]);
					}
				}
			}
			JSType.SetCount(frame, limits, getCases.Length);
			for (int i = 0; i < getCases.Length; i++)
			{
				int[] getCase = getCases[i];
				if (getCase == null)
				{
					JSType.SetCount(frame, limits, -1);
				}
				else
				{
					JSType.SetCount(frame, limits, getCase.Length);
					for (int j = 0; j < getCase.Length; j++)
					{
						JSType.SetCount(frame, limits, getCase[j]);
					}
				}
			}
		}

		/**
		 * The size in bytes of the binary encoded form of this object.
		 */
		private int EncodedSize()
		{
            // The 16 bytes are the 8-byte id plus four 2-byte counts (indices length, varBias,
            // setCases length, getCases length). Each entry is then 2 bytes. For example, 3
            // indices and no variants give 16 + 6 = 22.
            int n = 16 + 2 * indices.Length;
            int[][] setCases = this.setCases;
            for (int i = 0; i < setCases.Length; i++)
            {
                int[] setCase = setCases[i];
                // Each case row always costs its 2-byte length, or the -1 marker when it is null.
                n += 2;
                if (setCase != null)
                {
                    n += 2 * setCase.Length;
                }
            }
            int[][] getCases = this.getCases;
            for (int j = 0; j < getCases.Length; j++)
            {
                int[] getCase = getCases[j];
                n += 2;
                if (getCase != null)
                {
                    n += 2 * getCase.Length;
                }
            }
            return n;
		}

        /** Compute a compatibility map between a specific accessor schema and specific
         * encoding schema that must already be known to be compatible.
         * @param access the required accessor schema
         * @param encoding a specific binary encoding schema */
        public CompatibilityMap(JSchema access, JSchema encoding)
		{
			accessSchemaId = access.ID;
			// Fields and variants share one index space. A -1 entry means no encoding counterpart
			// was found for that accessor.
			indices = new int[access.Fields.Length + access.Variants.Length];
			// Variant positions in the encoding come after all its fields, so subtracting varBias
			// turns a variant accessor into a row of setCases or getCases.
			varBias = encoding.Fields.Length;
			setCases = new int[encoding.Variants.Length][];
			getCases = new int[setCases.Length][];
			for (int i = 0; i < indices.Length; i++)
			{
				indices[i] = -1;
			}

			// This walk throws JMFSchemaViolationException on the first incompatible pair, and no
			// partially built map is returned.
			RecordCompatibilityInfo(access.JMFType, access, encoding.JMFType, encoding);
		}

		private static void Violation(JMFType from, JMFType to)
		{
			throw new JMFSchemaViolationException(from.FeatureName + " not compatible with " + to.FeatureName);
		}

		private void RecordCompatibilityInfo(JMFType access, JSchema accSchema, JMFType encoding, JSchema encSchema)
		{
			if (access is JSPrimitive)
			{
				if (encoding is JSPrimitive)
				{
					RecordCompatibilityInfo((JSPrimitive)access, accSchema, (JSPrimitive)encoding, encSchema);
				}
				else if (encoding is JSVariant)
				{
					// A non-variant on one side can only match a variant on the other when that
					// variant just makes the value optional, which CheckForDeletingVariant checks.
					CheckForDeletingVariant(access, (JSVariant)encoding, false, accSchema, encSchema);
				}
				else
				{
					Violation(access, encoding);
				}
			}
			else if (access is JSEnum)
			{
				if (encoding is JSEnum)
				{
					RecordCompatibilityInfo((JSEnum)access, accSchema, (JSEnum)encoding, encSchema);
				}
				else if (encoding is JSVariant)
				{
					CheckForDeletingVariant(access, (JSVariant)encoding, false, accSchema, encSchema);
				}
				else
				{
					Violation(access, encoding);
				}
			}
			else if (access is JSDynamic)
			{
				if (encoding is JSDynamic)
				{
					// Dynamic fields are paired as they stand, with no further type check.
					RecordOnePair((JSField)access, accSchema, (JSField)encoding, encSchema);
				}
				else if (encoding is JSVariant)
				{
					CheckForDeletingVariant(access, (JSVariant)encoding, false, accSchema, encSchema);
				}
				else
				{
					Violation(access, encoding);
				}
			}
			else if (access is JSRepeated)
			{
				if (encoding is JSRepeated)
				{
					// Repeated types match by comparing their item types. The repetition itself
					// adds no index.
					RecordCompatibilityInfo(((JSRepeated)access).ItemType, accSchema,
					((JSRepeated)encoding).ItemType, encSchema);
				}
				else if (encoding is JSVariant)
				{
					CheckForDeletingVariant(access, (JSVariant)encoding, false, accSchema, encSchema);
				}
				else
				{
					Violation(access, encoding);
				}
			}
			else if (access is JSTuple)
			{
				if (encoding is JSTuple)
				{
					RecordCompatibilityInfo((JSTuple)access, accSchema, (JSTuple)encoding, encSchema);
				}
				else if (encoding is JSVariant)
				{
					CheckForDeletingVariant(access, (JSVariant)encoding, false, accSchema, encSchema);
				}
				else
				{
					Violation(access, encoding);
				}
			}
			else if (access is JSVariant)
			{
				JSVariant acc = (JSVariant)access;
				if (encoding is JSVariant)
				{
					JSVariant enc = (JSVariant)encoding;
					RecordCompatibilityInfo(acc, accSchema, enc, encSchema);
				}
				else
				{
					// The arguments are swapped here so that the variant is the one passed as the
					// variant on the accessor side.
					CheckForDeletingVariant(encoding, acc, true, accSchema, encSchema);
				}
			}
		}

		private void RecordCompatibilityInfo(JSPrimitive access, JSchema accSchema, JSPrimitive encoding, JSchema encSchema)
		{
			if (access.TypeCode == encoding.TypeCode)
			{
				RecordOnePair(access, accSchema, encoding, encSchema);
			}
			else
			{
				Violation(access, encoding);
			}
		}

		private void RecordCompatibilityInfo(JSEnum access, JSchema accSchema, JSEnum encoding, JSchema encSchema)
		{
			if (access.EnumeratorCount == encoding.EnumeratorCount)
			{
				RecordOnePair(access, accSchema, encoding, encSchema);
			}
			else
			{
				Violation(access, encoding);
			}
		}

		/** Add mapping from access schema index to encoding schema index for a pair of corresponding fields */
		private void RecordOnePair(JSField access, JSchema accSchema, JSField encoding, JSchema encSchema)
		{
			int accIndex = access.GetAccessor(accSchema);
			// Accessors at or beyond the size of indices cannot be reached through this map, so
			// they are skipped rather than raising an error.
			if (accIndex >= indices.Length)
			{
				// Ignore fields which are not accessible.
				return;
			}
			indices[accIndex] = encoding.GetAccessor(encSchema);
		}

		private bool IsEmpty(JMFType toTest)
		{
			return (toTest is JSTuple) && (((JSTuple)toTest).FieldCount == 0);
		}

		private void CheckForDeletingVariant(JMFType nonVar, JSVariant var, bool varIsAccess, JSchema accSchema, JSchema encSchema)
		{
			// Only a two-case variant can stand in for a plain value.
			if (var.CaseCount != 2)
			{
				if (varIsAccess)
				{
					Violation(var, nonVar);
				}
				else
				{
					Violation(nonVar, var);
				}
			}

			JMFType second = var.GetCase(0);
			// The variant qualifies only when case 0 is an empty tuple; the real type in case 1 is
			// then matched against the plain value.
			if (IsEmpty(second))
			{
				JMFType first = var.GetCase(1);
                if (varIsAccess)
                    RecordCompatibilityInfo(first, accSchema, nonVar, encSchema);
                else
                    RecordCompatibilityInfo(nonVar, accSchema, first, encSchema);
            }
			else
			{
				if (varIsAccess)
				{
					Violation(var, nonVar);
				}
				else
				{
					Violation(nonVar, var);
				}
			}
		}

		private void RecordCompatibilityInfo(JSVariant access, JSchema accSchema, JSVariant encoding, JSchema encSchema)
		{
			// Deal with the "boxing morphing" cases - boxed case, or unboxed case to boxed case:
			int accessorDiscriminator = access.GetBoxAccessor(accSchema);
			int encodingDiscriminator = encoding.GetBoxAccessor(encSchema);
			if (accessorDiscriminator != -1 && encodingDiscriminator != -1)
			{	// Boxed in the access. Also boxed in the write, because of hard compatibility constraints.
				// A boxed discriminator out of range of indices is skipped, for the same reason as
				// in RecordOnePair.
				if (accessorDiscriminator < indices.Length)
				{
					indices[accessorDiscriminator] = encodingDiscriminator;
				}
			}
			else if (accessorDiscriminator != -1 || encodingDiscriminator != -1)
			{	// At least one is boxed, the other can't be, because of hard compatibility constraints.
				Violation(access, encoding);
			}
			else
			{	// Neither is boxed.  Treat the discriminator as a normal field
				RecordOnePair(access, accSchema, encoding, encSchema);
			}

			// Record the variant elements...

			int accVarCount = access.CaseCount;
			int encVarCount = encoding.CaseCount;
			if (accVarCount != encVarCount)
			{	// The case counts differ; the first cases must both be empty
				// Different case counts are allowed only when both first cases are empty tuples.
				if (!IsEmpty(access.GetCase(0)) || !IsEmpty(encoding.GetCase(0)))
				{
					Violation(access, encoding);
				}
			}

			// setCases used to convert a less variant into a more variant, getCases for the reverse situation.

			int encIndex = encoding.GetAccessor(encSchema) - varBias;
			int[] setCase = null;
			int[] getCase = null;
			// The rows are allocated only for variants reachable in the encoding; nested cases are
			// still walked either way.
			if (encIndex < getCases.Length)
			{
				getCases[encIndex] = getCase = new int[encVarCount];
				setCases[encIndex] = setCase = new int[accVarCount];
			}
			// Only the shared leading cases map to each other one-to-one. Extra cases keep the
			// default 0 in the wider array.
			for (int i = 0; i < (accVarCount > encVarCount ? encVarCount : accVarCount); i++)
			{
				if (setCase != null)
				{
					setCase[i] = i;
					getCase[i] = i;
				}
				RecordCompatibilityInfo(access.GetCase(i), accSchema, encoding.GetCase(i), encSchema);
			}
		}

		private void RecordCompatibilityInfo(JSTuple access, JSchema accSchema, JSTuple encoding, JSchema encSchema)
		{
			int numFields = access.FieldCount;
			int numEncFields = encoding.FieldCount;
			int minFields = numFields < numEncFields ? numFields : numEncFields;
			// The tuple with more fields must have every extra field be a variant whose case 0 is
			// an empty tuple, so the missing value can default.
			if (numFields > minFields)
			{
				CheckExtraFields(access, minFields, numFields);
			}
			else if (numEncFields > minFields)
			{
				CheckExtraFields(encoding, minFields, numEncFields);
			}
			// else they are the same and so we omit the check!
			for (int i = 0; i < minFields; i++)
			{
				RecordCompatibilityInfo(access.GetField(i), accSchema, encoding.GetField(i), encSchema);
			}
		}

		private static void CheckExtraFields(JSTuple tuple, int startCol, int count)
		{
			for (int i = startCol; i < count; i++)
			{
				JMFType f = tuple.GetField(i);
                bool ok = false;
                if (f is JSVariant)
                {
                    JSVariant var = (JSVariant)f;
                    JMFType c = var.GetCase(0);
                    // This repeats the IsEmpty test inline because this method is static.
                    if ((c is JSTuple) && ((JSTuple)c).FieldCount == 0)
                    {
                        ok = true;
                    }
                }
                if (!ok)
                {
                    throw new JMFSchemaViolationException(f.FeatureName + " not defaulting variant");
                }
            }
		}
	}
}
