using IBM.XMS.Util;
using System;

namespace IBM.XMS.Formats.JMF.Impl
{
	/// <summary>
	/// The base for encoded message data. Field values live in the encoded bytes (contents) and are
	/// decoded on demand into cache. In a cache slot, null means not yet decoded or missing, and
	/// nullIndicator means an explicit null. Both the byte array and the cache can be shared
	/// copy-on-write.
	/// </summary>
	internal abstract class JSMessageData : JMFMessageData
	{
		//
		internal static readonly Object nullIndicator = new Object();
		//
		public abstract int EncodedLength { get; }
		public abstract int DMFEncodedLength { get; }
		protected internal abstract void SetChanged();
		//
		// Constructor for use by one of the coders.
		//
		protected JSMessageData() : base()
		{
			// Can't do anything now. The indirect dispatches just don't work.
		}

		#region Opacity
		//
		internal JSMessageData Parent
		{
			get { return parent; }
			set { SetParentInternal(value); }
		}
		//
		protected virtual void SetParentInternal(JSMessageData Parent)
		{
			parent = Parent;
			// A child takes its master from its parent, so the parent must already have its master
			// set when it is attached.
			master = Parent.master;
		}
		//
		internal int GetAbsoluteOffset(int Accessor)
		{
			return GetAbsoluteOffsetInternal(Accessor);		
		}
		protected abstract int GetAbsoluteOffsetInternal(int accessor);
		//
		// Return the field def for the specified accessor.
		//
		internal JSField GetFieldDef(int accessor, bool mustBePresent)
		{
			return GetFieldDefInternal(accessor, mustBePresent);
		}
		protected abstract JSField GetFieldDefInternal(int accessor, bool mustBePresent);
		//
		// Has this instance allocated a buffer to encode field.
		//
		internal bool AssembledForField(int accessor)
		{
			return AssembledForFieldInternal(accessor);
		}
		protected abstract bool AssembledForFieldInternal(int accessor);
		//
		internal bool IsFieldVarying(int accessor)
		{
			return IsFieldVaryingInternal(accessor);
		}
		protected abstract bool IsFieldVaryingInternal(int accessor);
		//
		internal JSMessageData GetCopy()
		{
			return GetCopyInternal();	
		}	
		protected abstract JSMessageData GetCopyInternal();	
		//
		// Find a new offset for this specified object in the current
		// contents buffer, or allocate a new contents buffer and encode this
		// value there. Return the offset where field should be encoded.
		// offset -1 is used to signify in a recursive call that a new buffer
		// has been allocated and encoding is done.
		//
		internal int Reallocate(int offset)
		{
			return ReallocateInternal(offset);		
		}
		protected abstract int ReallocateInternal(int offset);	
		// Reallocation in the MessageInstanceImpl starts at the root contents array,
		// and descends to find the offset where join occurs.
		// At this value decode the member on the original root contents buffer.
		//
		internal void Reallocated(byte[] newContents, int newOffset)
		{
			ReallocatedInternal(newContents, newOffset);
		}
		protected internal abstract void ReallocatedInternal(byte[] newContents, int newOffset);	
		//
		// Remove this object from its existing buffer, a new one will have to be
		// created when the object is encoded again.
		//
		public virtual void Unassemble()
		{
			// Unassembling marks every ancestor first, because this object's bytes are embedded in
			// theirs and would go stale there too.
			if (parent != null) parent.Unassemble();
			// In all cases decode all field values and remove byte[].
			// First copy all shared cache values so to not corrupt own cache.
			if (sharedCache) CopyCache();
			//
			for (int index = 0; index < cacheSize; index++)
			{
				Object value = cache[index];
				if (value == null)
				{
					JSField fieldDesc = GetFieldDef(index, true);
					if (fieldDesc != null)
					{
						// Every field not yet decoded must be decoded before contents is dropped,
						// otherwise its value would be lost.
						value = Ownership(fieldDesc.DecodeValue(contents, GetAbsoluteOffset(index), indirect, master), sharedContents);
						// The null marker keeps a decoded null distinct from an empty slot once
						// the bytes are gone.
						if (value == null) value = nullIndicator; // Used for force null onto contents.
						cache[index] = value;
					}
				}
			}
			//
			contents = null;
			sharedContents = false;
			//
			return;
		}
		//
		public bool IsUnassembled
		{
			get
			{
				return contents == null;
			}
		}
		#region Ownership Handling private a helper.
		//
		// Set the owheners of the values ot the part.
		//
		private Object Ownership(Object val, bool forceShared)
		{
			JSMessageData msgData = val as JSMessageData;
			if (msgData != null)
			{
				// Making this object the owner lets a later change to the value propagate up
				// through Changed and Unassemble.
				msgData.Parent = this;
				// A value decoded from a shared buffer is shared too, so it copies before any
				// write of its own.
				if (forceShared) msgData.sharedContents = true;
			}
			else
			{
				JMFEncapsulation encap = val as JMFEncapsulation;
				if (encap != null) encap.ContainingMessageData = this;
			}
			//
			return val;
		}
		#endregion
		//
		// Used by core encoders to change the allocation of CoderTuple and CoderVector
		// buffers, during a value change.
		//
		internal int Reallocate(int index, int offset, int oldLen, int newLen)
		{
			return ReallocateInternal(index, offset, oldLen, newLen);
		}
		protected virtual int ReallocateInternal(int index, int offset, int oldLen, int newLen)
		{
			throw new System.InvalidOperationException();
		}
		//
		#endregion
		
		#region Set/Get Common
		///<summary>
		///
		///  Retrieve the decoded value at the specified index.
		///
		///  Precondition:
		///     index is non-negative and less than JMFMessageHeader.Count
		///  Postcondition:
		///    Retrieved any value from the cache or from the byte[] contents ond cached the value.
		///  Exception:
		///    IndexOutOfRnageException if value of index not within bounds.
		///    JMFUninitializedAccessException value is missing.
		///  Returns: the object value.
		/// 
		/// </summary>
		public virtual Object GetValue(int index)
		{
			CheckIndex(index);
			Object ret = GetInternal(index);
			// A null slot after a decode attempt means the field is absent, and that is reported
			// as an exception rather than as null.
			if (ret == null) throw new JMFUninitializedAccessException("Field at index " + index + "is missing.");
			if (ret == nullIndicator) return null;
			return ret;
		}
		//
		internal Object GetInternal(int index)
		{
			return GetInternalInternal(index);
		}
		//
		protected virtual Object GetInternalInternal(int index)
		{
			Object ret = cache[index];
			if (ret == null && contents != null)
			{
				JSField fieldDesc = GetFieldDef(index, true);
				// No field definition means the field is absent from the encoding, so the slot
				// stays null and later reads retry the lookup.
				if (fieldDesc == null) return null; // Is necessary for compatibility from old formatters.
				ret = Ownership(fieldDesc.DecodeValue(contents, GetAbsoluteOffset(index), indirect, master), sharedContents);
				if (ret == null) ret = nullIndicator; // Object to commnicate that null exists, not missing.
				cache[index] = ret;
			}
			// Deal with shared values (copy on write). This is necessary to stop other threads
			// silently changing this object.
			if (sharedCache && (ret is JSMessageData || ret is JMFEncapsulation))
			{
				CopyCache();
				ret = cache[index];
			}
			return ret;
		}
		//
		//
		internal void CheckIndex(int index)
		{
			CheckIndexInternal(index);
		}
		protected virtual void CheckIndexInternal(int index)
		{
			if (index < 0 || index >= cacheSize) throw new IndexOutOfRangeException(index.ToString());
		}
		//
		private bool IsNumber(Object o)
		{
			if (o == null) return false;
			if (o is byte) return true;
			if (o is short) return true;
			if (o is int) return true;
			if (o is long) return true;
			if (o is float) return true;
			if (o is double) return true;
			if (o is BigDecimalHolder) return true;
			if (o is BigInteger) return true;
			return false;
		}
		/// <summary>
		/// Set the value of a JMF field at the specified index.
		///
		///  Precondition:
		///     Value is the only right type for the field.
		///  Postcondition:
		///    Cache contains the new field value, the contents is invalidated if the value
		///    was already encoded.
		/// 
		///  Exception: IndexOutOfRnageException if index not within bounds.
		/// </summary>
		public virtual void SetValue(int index, Object value)
		{
			CheckIndex(index);
			if (value == null)
			{
				// Setting null onto an existing explicit null is a no-op and raises no change.
				if (cache[index] == nullIndicator) return;
			}
			else if(IsNumber(value) || value is Boolean)
			{
				// Boxed numbers and booleans are compared by value; other values are compared by
				// reference.
				if (value.Equals(cache[index])) return;
			}
			else if (cache[index] == value) return; // do nothing changes.. from too frequent.

			// If Type safe accessors are used, note setting the same value.
			JSField fieldDef = GetFieldDef(index, false);
			// Validation may convert the value. Ownership is set before the write, so that the new
			// child reports its changes to this object.
			value = Ownership(fieldDef.ValidateValue(value, indirect), false); // Sets the owener first.. That way owner unassembles itself.
			//
			if (value is JMFPart && master != null) master.InvalidateSchemaCache();
			//
			if (sharedCache) CopyCache();
			//
			if (value == null) cache[index] = nullIndicator;
			else cache[index] = value;

			if (AssembledForField(index))
			{
				int offset = GetAbsoluteOffset(index);
				if (IsFieldVarying(index))
				{
					int len;
					if (!fieldDef.IsDMF)
					{
						// The length stored in the buffer excludes the 4-byte count, so the new
						// length is reduced the same way before the comparison below.
						len = fieldDef.GetEncodedValueLength(value, indirect, master) - 4; // Remove count of array length.
					}
					else
					{ // This is a DMF Array.
						if (this is JSVaryingListImpl)
						{
							len = fieldDef.GetDMFEncodedValueLength(value, indirect, master) - 4; // Remove count of array length.
							offset = ((JSVaryingListImpl)this).offset - 8; // Hack.
						}
						else
						{
							len = fieldDef.GetDMFEncodedValueLength(value, indirect, master) - 4; // Remove count of array length.
						}
					}
					int oldlen = ArrayUtil.ReadInt(contents, offset); // Don't remove the count, it is already removed.
					// A stored -1 marks an unassigned list and counts as zero bytes.
					if (oldlen == -1) oldlen = 0; // Fix up for unassigned list lengths.
					JSListCoder.SanityCheck(oldlen, contents, offset);
					//
					if (len != oldlen)
					{
						// A nested object whose size changes cannot resize its bytes in place. It
						// drops its bytes and leaves re-encoding to the whole message.
						if (parent != null) //has no schema.
						{
							Unassemble();
							return;
						}
						offset = Reallocate(index, offset, oldlen, len);
					}
				}
				// A shared buffer must be copied before writing. A result of -1 means the object
				// was unassembled instead, and the value now lives only in the cache.
				if (sharedContents) offset = CopyContents(offset);
				//
				// Only encode if still assemebled.
				//
				if (offset != -1)	// A hack to take care of index not found.
				{
					if (!fieldDef.IsDMF)
					{
						fieldDef.EncodeValue(contents, offset, value, indirect, master);
					}
					else
					{
						fieldDef.EncodeDMFValue(contents, offset, value, indirect, master);
					}
				}
			}

			Changed(fieldDef);
		}

		//
		internal void Changed(JSField field)
		{
			// Use this mechanistic nomenclature throughout the code. It is extra typing,
			// but helps make everything understandable.
			if (master == this)
			{
				// Once any changed field has a priority above 0, atypicalChanges stays true.
				// Nothing shown here clears either flag.
				atypicalChanges = atypicalChanges || (field.Priority > 0);
				changes = true;
			}
			else SetChanged();
		}
		//
		public virtual void Changed(JSMessageData child)
		{
			parent.Changed(this);
		}
		///<summary>
		///  If possible return the presence status of a field for a specified accessor
		///  without causing an exception.
		///
		///  Precondition:
		///     accessor is one of those used in the schema for the message.
		///  Postcondition:
		///  Exception:
		///  Returns: true if the field is present.
		///</summary>
		public virtual bool IsPresent(int accessor)
		{
			CheckIndex(accessor);
			if (cache[accessor] != null) return true;
			if (contents == null) return false;
			return (GetFieldDef(accessor, true) != null);
		}

		#region Inlined Primitive access

		///<summary>
		/// Retrieve a boolean value of a JMF field at the specified accessor.
		///
		/// Precondition:
		///    A boolean field exists at the fieldID specified.
		///
		/// Postcondition:
		///
		/// Exception: JMFTypeException if the specified field does not exist or is not the right type.
		///
		/// Returns: The value of the decoded field.
		///</summary>
		public virtual bool GetBoolean(int accessor)
		{
			if (contents != null)
			{
				CheckIndex(accessor);
				CheckPrimitiveType(accessor, TypeCodeType.BOOLEAN);
				return (contents[GetAbsoluteOffset(accessor)] != 0);
			}
			else
			{
				Object value = GetValue(accessor);
				return ((IConvertible)value).ToBoolean(null);
			}
		}
		//
		public virtual byte GetByte(int accessor)
		{
			if (contents != null)
			{
				CheckIndex(accessor);
				CheckPrimitiveType(accessor, TypeCodeType.BYTE);
				return contents[GetAbsoluteOffset(accessor)];
			}
			else
			{
				Object value = GetValue(accessor);
				return ((IConvertible)value).ToByte(null);
			}
		}
		//
		public virtual short GetShort(int accessor)
		{
			if (contents != null)
			{
				CheckIndex(accessor);
				CheckPrimitiveType(accessor, TypeCodeType.SHORT);
				return ArrayUtil.ReadShort(contents, GetAbsoluteOffset(accessor));
			}
			else
			{
				Object value = GetValue(accessor);
				return ((IConvertible)value).ToInt16(null);
			}
		}
		//
		public virtual char GetChar(int accessor)
		{
			if (contents != null)
			{
				CheckIndex(accessor);
				CheckPrimitiveType(accessor, TypeCodeType.CHAR);
				return (char)ArrayUtil.ReadShort(contents, GetAbsoluteOffset(accessor));
			}
			else
			{
				Object value = GetValue(accessor);
				return ((IConvertible)value).ToChar(null);
			}
		}
		//
		public virtual int GetInt(int accessor)
		{
			if (contents != null)
			{
				CheckIndex(accessor);
				CheckPrimitiveType(accessor, TypeCodeType.INT);
				return ArrayUtil.ReadInt(contents, GetAbsoluteOffset(accessor));
			}
			else
			{
				Object value = GetValue(accessor);
				return ((IConvertible)value).ToInt32(null);
			}
		}
		//
		public virtual long GetLong(int accessor)
		{
			if (contents != null)
			{
				CheckIndex(accessor);
				CheckPrimitiveType(accessor, TypeCodeType.LONG);
				return ArrayUtil.ReadLong(contents, GetAbsoluteOffset(accessor));
			}
			else
			{
				Object value = GetValue(accessor);
				return ((IConvertible)value).ToInt64(null);
			}
		}
		//
		public virtual float GetFloat(int accessor)
		{
			if (contents != null)
			{
				CheckIndex(accessor);
				CheckPrimitiveType(accessor, TypeCodeType.FLOAT);
				return BitConverter.ToSingle(BitConverter.GetBytes(ArrayUtil.ReadInt(contents, GetAbsoluteOffset(accessor))), 0);
			}
			else
			{
				Object value = GetValue(accessor);
				return ((IConvertible)value).ToSingle(null);
			}
		}
		//
		public virtual double GetDouble(int accessor)
		{
			if (contents != null)
			{
				CheckIndex(accessor);
				CheckPrimitiveType(accessor, TypeCodeType.DOUBLE);
				return BitConverter.Int64BitsToDouble(ArrayUtil.ReadLong(contents, GetAbsoluteOffset(accessor)));
			}
			else
			{
				Object value = GetValue(accessor);
				return ((IConvertible)value).ToDouble(null);
			}
		}
		//
		private void CheckPrimitiveType(int accessor, TypeCodeType typeCode)
		{
			JSField field = GetFieldDef(accessor, true);
			if (field == null) throw new JMFUninitializedAccessException("Value at accessor " + accessor + " should not be present.");
			//
			if (field is JSPrimitive)
			{
				if (((JSPrimitive)field).TypeCode != typeCode) throw new JMFSchemaViolationException("Value at accessor " + accessor + " is incorrect type.\nExpected type " + typeCode + 
					" found " + ((JSPrimitive)field).TypeCode);
			}
			else if(field is JSEnum && typeCode == TypeCodeType.INT)
			{
				return; // An Ok combination.
			}
			else
			{
				throw new JMFSchemaViolationException("Value at accessor " + accessor + " is incorrect type.");
			}
		}
		//
		//
		///<summary>
		/// Set the value of a JMF field at the specified accessor with a value that is passed as a primitive.
		///
		/// Precondition:
		///
		/// Postcondition:
		///
		/// Exception: JMFTypeException if the specified field does not exist or is not the right type.
		///</summary>
		public virtual void SetBoolean(int index, bool val)
		{
			SetValue(index, val);
		}
		//
		public virtual void SetByte(int index, byte val)
		{
			SetValue(index, val);
		}
		//
		public virtual void SetShort(int index, short val)
		{
			SetValue(index, val);
		}
		//
		public virtual void SetChar(int index, char val)
		{
			SetValue(index, val);
		}
		//
		public virtual void SetInt(int index, int val)
		{
			SetValue(index, val);
		}
		//
		public virtual void SetLong(int index, long val)
		{
			SetValue(index, val);
		}
		//
		public virtual void SetFloat(int index, float val)
		{
			SetValue(index, val);
		}
		//
		public virtual void SetDouble(int index, double val)
		{
			SetValue(index, val);
		}
		#endregion

		#region Composites
		///<summary>
		/// Return the native part of a message constructed transparently by the
		/// message infrastructure.  If an application sets an encapsulation, then
		/// returns the native part of that encapsulation. The part may be returned
		/// as a different native version of the message as supported by the schema,
		/// if this message data schema is a different version than the part schema.
		///
		/// It is allowable to form new messages out of native parts of different
		/// schema versions.
		/// The native part of the encapsulation is returned (or constructed from arguments)
		/// in the following ways:
		/// 	1. When the accessor is not assigned a value then the native part of the encapsulation is returned.
		/// 	   The schema of the message part is the same as the encapsulation part.
		/// 	2. When the accessor is initialized by a native part (with default or otherwise schema version) that
		/// 	   native part is returned, and if necessary converted using the schema version passed to this method.
		/// 	3. When the accessor is initialized by an encapsulation, the the encapuslations
		/// 	   native part is returned. Typically an encapsulation is used to compose
		/// 	   a message to be sent to a foreign type of destination, such as a JMS compliant destination.
		///
		/// If initialized with an encapsulation of a different type than modelID, then
		/// that exception is thrown.
		///
		/// Precondition:
		/// 	An application or valueAccessor implementation set the accessor value to
		/// 	the native part of a message or an encapsulation.
		///
		/// Postcondition:
		/// 	Returns the underlying message part to its container
		///
		/// Exception: JMFSchemaViolationException if fieldID does not exist in the message header or if
		///                                      the field is not a composite or dynamic message part field (not supposed to
		///                                      be the case) or if schema is not the 0 version.
		///
		/// Exception: JMFUninitializedException if encapsulation or message part has not been set.
		///
		/// Exception: If there were coversion problems (e.g. version were not compatible)
		///         a JMFSchemaViolationException is thrown.
		///</summary>
		public virtual JMFNativePart GetNativePart(int accessor, JMFSchema schema)
		{
			// Read in a dynamic, or get an encapsulation.
			CheckIndex(accessor);
			JMFPart ret = GetDynamic(accessor);
			JMFNativePart nativePart;
			if (ret is JMFEncapsulation)
			{
				nativePart = (((JMFEncapsulation)ret).NativePart);
			}
			else
			{
				nativePart = (JMFNativePart)ret;
			}
			if (schema == null) return nativePart;
			// The part is converted only when its schema ID differs from the requested one.
			if (nativePart.JMFSchema.ID == schema.ID) return nativePart;
			return new JSCompatibleMessageImpl((JSchema)schema, nativePart);
		}

		///<summary>
		/// Returns the value of a JMF encapsulation field at the specified accessor.
		///
		/// Precondition:
		///
		/// Postcondition:
		///
		/// Exception: JMFSchemaViolationException if fieldID is not an accessor for a composite or dynamic message part field.
		///
		/// Exception: If there were coversion problems (e.g. version were not compatible)
		///         or the native part was uninitialized a JMFSchemaViolationException is thrown.
		///</summary>
		public virtual JMFEncapsulation GetEncapsulation(int accessor, int modelID, JMFSchema schema)
		{
			if (modelID == 0) throw new JMFSchemaViolationException("Field at accessor " + accessor + " is not an encapsulation.");
			CheckIndex(accessor);
			JMFPart ret = GetDynamic(accessor);
			if (schema != null && schema.ID != ret.JMFSchema.ID)
			{
				JMFNativePart nativePart = (ret is JMFNativePart) ? ((JMFNativePart)ret) : ((JMFEncapsulation)ret).NativePart;
				ret = new JSCompatibleMessageImpl((JSchema)schema, nativePart);
			}
			// If uninitialized then attempt to create the original model.
			if (ret.ModelID == modelID) return ((JMFEncapsulation)ret);
			//
			JMFEncapsulationManager encapMgr = JMFRegistryFactory.Instance.Retrieve(modelID);
			if (encapMgr == null)
			{
				throw new JMFModelNotImplementedException("Not encapsulation manager for model: " + modelID);
			}
			JMFEncapsulation encap = encapMgr.GetEncapsulation(ret, master);
			encap.ContainingMessageData = this;
			//
			return encap;
		}
		//
		//
		private JMFPart GetDynamic(int accessor)
		{
			CheckDynamic(accessor);
			JMFPart part = (JMFPart)GetInternal(accessor);
			if (part == null) throw new JMFUninitializedAccessException("Dynamic value at accessor " + accessor + " is missing.");
			return part;
		}
		//
		///<summary>
		/// Returns the model ID of the encapsulation field at the specified accessor.
		///
		/// Precondition:
		///
		/// Postcondition:
		///
		/// Exception: JMFSchemaViolationException if fieldID does not exist in the message header or if the field is not a dynamic message part field.
		///</summary>
		public virtual int GetModelID(int accessor)
		{
			CheckIndex(accessor);
			CheckDynamic(accessor);
			if (cache[accessor] != null) return ((JMFPart)cache[accessor]).ModelID;
			if (contents == null) throw new JMFUninitializedAccessException("Dynamic value at accessor " + accessor + " is missing.");
			int offset = GetAbsoluteOffset(accessor);
			// For an undecoded dynamic field, the model ID is the second int of its encoding, read
			// without decoding the part.
			return ArrayUtil.ReadInt(contents, offset + 4); // MFE
		}
		//
		private void CheckDynamic(int accessor)
		{
			if (GetFieldDef(accessor, false) is JSDynamic) return;
			throw new JMFSchemaViolationException("Field type at accessor " + accessor + " is not Dynamic.");
		}
		#endregion
		#endregion

		#region Sharing and Copying
		//
		//
		// Call when an attempt to write to a shared object is found.
		//
		internal int CopyContents(int offset)
		{
			if (sharedContents)
			{
				// This instance is the owner of the shared buffer.
				// To permit copies of this instance to reuse what remains
				// of the contents buffer, do a partial reallocation, from the
				// offset of the message data where this value is written.
				// Since this is an incremental backward change, it is safe.
				int ret = -1;
				// A root message under 4096 bytes copies only its own span of the buffer. Anything
				// else is unassembled and re-encoded in full later.
				if (parent == null && EncodedLength < 4096)
				{
					ret = Reallocate(offset);
				}
				else
				{
					// This is the condition where we need to reallocate the entire contents
					// as the offsets have become invalid. At this point, it is not a big
					// deal as we are going to have to reencode the entire byte[] when this is done anyway.
					Unassemble();
				}
				sharedContents = false;
				return ret;
			}
			return offset;
		}
		//
		//
		internal void CopyCache()
		{
			if (sharedCache)
			{
				Object[] replacementCache = new Object[cacheSize];
				for (int i = 0; i < cacheSize; i++)
				{
					Object val = cache[i];
					if (val != null && val != nullIndicator)
					{
						// An encapsulation already owned by this object is copied into the old
						// cache, so the other sharers get the copy and this object keeps the
						// original.
						Object cacheCopy = GetFieldDef(i, false).CopyValue(val, indirect);
						// NB: Check against this avoids null pointer exception if val is not encap.
						if (val is JMFEncapsulation && ((JMFEncapsulation)val).ContainingMessageData == this)
						{
							// If ContainingMessageData == this, encapsulation is from original cache, and
							// does not need to be copied in this object.
							cache[i] = cacheCopy;
						}
						else
						{
							// Other parts are copied into the replacement cache and taken over by
							// this object, so the original stays with the other sharers.
							val = Ownership(GetFieldDef(i, false).CopyValue(val, indirect), false);
						}
					}
					replacementCache[i] = val;
				}
				cache = replacementCache;
				sharedCache = false;
			}
		}

		//
		//
		internal void LazyCopy(JSMessageData original)
		{
			cacheSize = original.cacheSize;
			indirect = original.indirect;
			//
			// Copy-on-write is used on the byte[]
			if (original.contents == null)
			{
				// The original has been changed but not encoded yet.
				// Do not use lazy evaluation, we might as well share all the necessary data.
				contents = null;
				// With no encoded bytes, the cache itself is shared. Both sides are marked shared,
				// so whichever writes first copies the cache.
				cache = original.cache; // copy on write can be used on the cache.
				sharedCache = original.sharedCache = true;
			}
			else
			{
				// Use shared copy without unassembling of original.
				contents = original.contents;
				// With encoded bytes, the copy gets a fresh empty cache and decodes lazily from
				// the shared buffer. Both sides must copy the buffer before writing to it.
				cache = new Object[cacheSize];
				sharedContents = original.sharedContents = true;
			}
		}
		#region Tuple, Vector replacements.
		// True when change priority >0
		internal bool atypicalChanges;
		// True when any field has changed
		internal bool changes;
		#endregion
		//
		//
		internal void UpdateCacheEntry(Object from, Object to)
		{
			// Every slot holding the same reference is replaced, not just the first.
			for (int i = 0; i < cache.Length; i++)
			{
				if (cache[i] == from) cache[i] = to;
			}
		}
		#endregion
		#region Fields

		internal Object[] cache;
		internal int cacheSize;
		internal byte[] contents;
		protected internal bool sharedCache;
		protected internal bool sharedContents; // Contents and this are both shared buffers.
		/// <summary>
		/// A value of -1 until a coder constructor or LazyCopy sets it.
		/// </summary>
		internal int indirect = -1; // This does not work if this is set by the constructor.
		protected internal JSMessageData parent;
		internal JSMessageImpl master;
		#endregion
	}
}
