using IBM.XMS.Util;
using System;
using System.Collections;

namespace IBM.XMS.Formats.JMF.Impl
{
	/// <summary>
	/// A list whose elements all share one field definition and indirection level. Count is the
	/// element count read at decode or taken from the aggregate; no shown member changes it.
	/// </summary>
	internal abstract class JSListImpl : JSMessageData, JMFList
	{
		//
		// Constructors for use by coders. Aggregate list from user.
		// 
		public JSListImpl(JSField element, int indirect, Object values) : base()
		{
			this.element = element;
			this.indirect = indirect;
			if (values == null) return;
			// The cache is sized from the aggregate's count, including MISSING entries. A skipped
			// MISSING leaves a null slot at its own index, and Encode then throws for it.
			cacheSize = GetSize(values);
			cache = new Object[cacheSize];
			IEnumerator enumer = GetEnumerator(values);
			int i = 0;
			while (enumer.MoveNext())
			{
				Object val = enumer.Current;
				// MISSING entries are skipped but still advance i, so later values keep their
				// positions.
				if (val != JMFList_Fields.MISSING) SetValue(i, val);
				i++;
			}
		}

		//
		// Constructor for use by coders at decode. 
		//
		public JSListImpl(byte[] contents, int offset, JSField element, int indirect, bool isDMF) : base()
		{
			this.contents = contents;
			// The stored offset points past the 8-byte header (total length, then count), so
			// offset is where the element data begins.
			this.offset = offset + 8;
			this.element = element;
			this.indirect = indirect;
			// A DMF list with no indirection carries no length or count header here, so cacheSize
			// stays 0 and the cache stays null.
			if (!isDMF || indirect > 0)
			{
				length = ArrayUtil.ReadInt(contents, offset);
				JSListCoder.SanityCheck(length, contents, offset);
				// The stored length counts the 4-byte count field. For example, a stored 20 with
				// count 3 leaves 16 bytes of element data.
				length -= 4; // Subtract size of count field.
				cacheSize = ArrayUtil.ReadInt(contents, offset + 4);
				// Every element takes at least one byte, so a count above the data length means
				// the buffer is corrupt.
				if (cacheSize > length) throw new JMFMessageCorruptionException("List size: " + cacheSize);
				if (cacheSize > 0) cache = new Object[cacheSize];
			}
		}

		//
		// Copy constructor for use by coders only. 
		// Does not copy field values.
		//
		public JSListImpl(JSListImpl original) : base()
		{
			// Only the layout is copied. contents, cache and indirect are left for the coder to
			// fill, for example through LazyCopy.
			this.offset = original.offset;
			this.length = original.length;
			this.element = original.element;
		}

		// Instances of this class must implement all members inherited from JMFLIst, JMFMessageData (except Change).

		#region JMFMessageData members
		//
		public override int EncodedLength
		{
			get
			{
				// When unassembled, the length is recomputed from the cache and stored back, so
				// the Encode that follows writes a matching header.
				if (contents == null) length = ComputeLengthFromCache();
				// For example, 16 bytes of element data plus the 8 header bytes gives 24.
				return length + 8; // For total length, and count fields.
			}
		}
		//
		public override int DMFEncodedLength
		{
			get
			{
				// The DMF form adds the total length and count fields, so 16 bytes of data gives 24.
				if (contents == null) length = ComputeDMFLengthFromCache();
				return length + 8; // For total length, and count fields.
			}
		}
		#endregion

		#region Internal Implementation of Abstract MessageData Methods
		//
		// These methodas must be overwritten in the core list coders.
		// Not trivially inherited from this class becasue they access coder state.
		protected abstract int ComputeLengthFromCacheInternal();
		protected abstract int ComputeDMFLengthFromCacheInternal();
		protected abstract int EncodeOffsetTableInternal(byte[] frame, int next);
		protected override JSField GetFieldDefInternal(int index, bool mustBePresent)
		{
			return element;
		}
		//
		protected override bool AssembledForFieldInternal(int index)
		{
			return (contents != null);
		}
		#endregion

		#region Type Management
		//
		// Interface used to report from coders to report the element type.
		//
		public virtual void CheckType(JSField elem, int indir)
		{
			// Element types must match by kind, by type code for primitives, and by boxed ID for
			// variants and tuples. Otherwise the list cannot be shared between the two schemas.
			if (!EquivFields(element, elem) || (indir != indirect))
				throw new JMFSchemaViolationException("Incorrect list element types.");
		}
		//
		private bool EquivFields(JSField one, JSField two)
		{
			if (one is JSDynamic) return (two is JSDynamic);
			if (one is JSEnum) return (two is JSEnum);
			if (one is JSPrimitive) return ((two is JSPrimitive) && (((JSPrimitive)one).TypeCode == ((JSPrimitive)two).TypeCode));
			if (one is JSVariant) return ((two is JSVariant) && ((JSVariant)one).Boxed.ID == ((JSVariant)two).Boxed.ID);
			return ((one is JSTuple) && (two is JSTuple) && ((JSTuple)one).Boxed.ID == ((JSTuple)two).Boxed.ID);
		}
		#endregion

		#region Implementation of JMFList
		//
		public int Count
		{
			get
			{
				return cacheSize;
			}
		}

		public int Add(object Value)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(object Value)
		{
			throw new NotSupportedException();
		}

		public int IndexOf(object Value)
		{
			throw new NotSupportedException();
		}

		public void Insert(int Index, object Value)
		{
			// This overwrites the existing slot rather than inserting and shifting, because the
			// list size is fixed.
			this[Index] = Value;
			return;
		}

		public void Remove(object Value)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int Index)
		{
			// This sets the slot to null, which SetValue stores as the null marker. The element
			// stays, so Count does not change.
			this[Index] = null;
		}

		public bool IsFixedSize
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		public bool IsReadOnly
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		//
		public object this[int index]
		{
			get
			{
				try
				{
					// A missing element reads as null. Other JMF failures are logged and also read
					// as null, so a caller of the indexer cannot tell the two cases apart.
					return GetValue(index);
				}
				//
				catch (JMFUninitializedAccessException) { }
				catch (JMFException jmfe)
				{
					FFDCFilter.ProcessException(jmfe, "IBM.XMS.Formats.JMF.Impl.JSListImpl[]", "XMS_JMF_7", this, new object[] { index });
				}
				return null;
			}
			//
			set
			{
				try
				{
					// The explicit index check lets an out-of-range index reach the caller as
					// IndexOutOfRangeException. Only JMF exceptions are caught and logged below.
					CheckIndex(index);
					SetValue(index, value);
				}
				catch (JMFException jmfe)
				{
					FFDCFilter.ProcessException(jmfe, "IBM.XMS.Formats.JMF.Impl.JSListImpl[]", "XMS_JMF_8", this, new object[] { index });
				}
			}
		}
		//
		public bool IsSynchronized
		{
			get
			{
				return true; // Coders hack.
			}
		}
		//
		public object SyncRoot
		{
			get
			{
				return this; // Coders hack.
			}
		}
		//
		public void CopyTo(Array array, int index)
		{
			int i = index;
			IEnumerator iter = GetEnumerator();
			// Copying stops at the end of the array, so a short target array receives a truncated
			// copy without any exception.
			while (i < array.Length && iter.MoveNext())
			{
				array.SetValue(iter.Current, i++);
			}
			return;
		}
		#region Iterator for JMFList CopyTo
		//
		private class ListImplEnum : IEnumerator
		{
			//
			private JSListImpl List;
			private int Index = -1;
			//
			public ListImplEnum(JSListImpl EnumList)
			{
				List = EnumList;
			}
			public object Current
			{
				get
				{
					if (Index < 0) throw new System.InvalidOperationException();
					// Reading through the indexer means missing or failed elements come back as
					// null instead of throwing.
					return List[Index];
				}
			}
			public bool MoveNext()
			{
				Index++;
				return Index < List.Count;
			}
			public void Reset()
			{
				Index = -1;
			}
		}
		//
		public IEnumerator GetEnumerator()
		{
			return new ListImplEnum(this);
		}
		//
		#endregion

		#endregion

		// Group of methods for use by coders. Used for encoding buffer allocation, padding
		// count adjustment, and trailing alignment.

		#region Methods used by list coders.
		//
		internal int ComputeLengthFromCache()
		{
			return ComputeLengthFromCacheInternal();
		}
		//
		internal int ComputeDMFLengthFromCache()
		{
			return ComputeDMFLengthFromCacheInternal();
		}
		//
		internal int EncodeOffsetTable(byte[] frame, int next)
		{
			return EncodeOffsetTableInternal(frame, next);
		}
		//
		#endregion
		//
		#region Data Opacity and Ownership
		//
		// Supports copy-on-write for objects encoded in shared buffers. The NIO buffers
		// can only be shared if they are read-only, and the read only contents can be removed.
		//
		//
		//
		protected override int ReallocateInternal(int fieldOffset)
		{
			// Do not reallocate the whole buffer. Just this field.
			byte[] oldContents = contents;
			int oldOffset = offset;
			// Only this list's own bytes are copied into a new buffer of exactly length bytes, so
			// offsets inside the list rebase to 0.
			contents = new byte[length];
			Array.Copy(oldContents, offset, contents, 0, length);
			offset = 0;
			// The result is the field's offset relative to the start of the old list data, which
			// is now also its offset in the new buffer.
			return fieldOffset - oldOffset; // Relative shift new to old.
		}
		//
		// Called if this object was decoded from a byte[]
		protected internal override void ReallocatedInternal(byte[] newContents, int newOffset)
		{
			// The buffer is only swapped if this list was still assembled. An unassembled list
			// keeps its cache as the source of truth.
			if (contents != null)
			{
				contents = newContents;
				offset = newOffset;
				//
				sharedContents = false;
			}
			if (cache != null)
			{
				for (int i = 0; i < cache.Length; i++)
				{
					try
					{
						Object cacheEntry = cache[i];
						// Nested parts decoded from the old buffer must be moved to the same bytes
						// in the new buffer, otherwise they would keep reading the stale array.
						if (cacheEntry != null && cacheEntry is JSMessageData)
						{
							((JSMessageData)cacheEntry).ReallocatedInternal(newContents, GetAbsoluteOffset(i));
						}
					}
					catch (JMFUninitializedAccessException) { }
				}
			}
		}
		//
		#endregion

		#region Encode
		///<summary>
		/// Write the encoded value of this object into the specified buffer.
		/// 
		/// Precondition:
		///  There is a frame large enough to encode new content.
		///  
		/// Postcondition:
		///  The encoded value has been written to the frame, not including the tag, field id,
		///  or array count.
		/// 
		/// Return: offset of next unencoded byte in buffer.
		/// </summary>
		//
		public virtual int Encode(byte[] frame, int offset)
		{
			// This header must match what the decode constructor reads: total length including the
			// 4-byte count, then the count.
			ArrayUtil.WriteInt(frame, offset, length + 4); // + 4 for count field.  
			ArrayUtil.WriteInt(frame, offset + 4, cacheSize);
			if (contents != null)
			{
				// An assembled list copies its bytes verbatim without decoding any element.
				Array.Copy(contents, this.offset, frame, offset + 8, length);
				return offset + 8 + length;
			}
			// Tons of factored-out common code here.
			int valOffset = offset + 8;
			valOffset = EncodeOffsetTable(frame, valOffset);
			for (int i = 0; i < cacheSize; i++)
			{
				Object val = cache[i];
				// A null slot means the element was never set. It must not be confused with an
				// explicit null, which is stored as the null marker.
				if (val == null) throw new JMFUninitializedAccessException("List element " + i + " is missing.");
				//
				if (val == nullIndicator) val = null;
				//
				valOffset = element.EncodeValue(frame, valOffset, val, indirect, master);
			}
			return valOffset;
		}
		///<summary>
		///  Write the DMF encoded value of this object into the specified buffer.
		///  
		///  Precondition:
		///  There is a frame large enough to encode new content.
		///  
		///  Postcondition:
		///  The encoded value has been written to the frame, not including the tag, field id,
		///  or array count.
		/// 
		///  Return: offset of next unencoded byte in buffer.
		/// </summary>
		//
		public virtual int EncodeDMF(byte[] frame, int offset)
		{
			// Level 1 shortens: total encoded length, level 2 shortens: count.
			// The count is fixed by the schema.
			ArrayUtil.WriteInt(frame, offset, length + 4); //+ 4 for count field.
			// The same 8-byte header as the non-DMF form is written here, and
			// DMFEncodedLength counts all 8 header bytes.
			ArrayUtil.WriteInt(frame, offset + 4, cacheSize);
			// Tons of factored-out common code here.
			if (contents != null)
			{
				Array.Copy(contents, this.offset, frame, offset + 8, length);
				return offset + 8 + length;
			}
			int valOffset = offset + 8;
			valOffset = EncodeOffsetTable(frame, valOffset);
			for (int i = 0; i < cacheSize; i++)
			{
				Object val = cache[i];
				if (val == null) throw new JMFUninitializedAccessException("List element " + i + " is missing.");
				//
				if (val == nullIndicator) val = null;
				//
				valOffset = element.EncodeDMFValue(frame, valOffset, val, indirect, master);
			}
			return valOffset;
		}
		#endregion

		#region Internal helpers for lists, no access counts, etc. Factored out common code
		internal static int GetSize(Object agg)
		{
			// Only collections and object arrays can supply a count up front. Any other aggregate,
			// including null, is a schema violation.
			if (agg is ICollection) return ((ICollection)agg).Count;
			if (agg is Object[]) return ((Object[])agg).Length;
			//
			throw new JMFSchemaViolationException(agg == null ? "null" : agg.GetType().FullName);
		}
		internal static IEnumerator GetEnumerator(Object agg)
		{
			if (agg is IEnumerable) return ((IEnumerable)agg).GetEnumerator();
			//
			throw new JMFSchemaViolationException(agg == null ? "null" : agg.GetType().FullName);
		}
		#endregion
		//
		protected internal override void SetChanged()
		{
			// A list reports its change under its element field definition, not under an index.
			if (parent != null) parent.Changed(element);		
		}

		#region Fields
		internal int offset;
		internal int length;
		internal JSField element;
		#endregion
	}



}
