/*
 * Presents a varying list of boxed variant values, stored under one schema, as a read-only list
 * seen through a variant of the access schema. Each element is wrapped when it is fetched: a
 * message element becomes a JSCompatibleMessageImpl over the variant's boxed schema, and a nested
 * list becomes another of these lists with the same variant. Count, Indirection, IsPresent and
 * Unassemble pass through to the underlying list. Every add, remove, clear and typed get or set
 * throws.
 */
using System;

using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
	class JSCompatibleBoxList : AbstractList, JSVaryingList {
		/// <summary>
		/// The underlying list that all reads go to.
		/// </summary>
		JSVaryingListImpl boxList_;
		/// <summary>
		/// Variant from the access schema; each message element is viewed through its Boxed schema,
		/// and the same variant is handed down unchanged to nested lists.
		/// </summary>
		JSVariant element_;

		public JSCompatibleBoxList(JSVariant element, JSVaryingListImpl boxList) {
			element_ = element;
			boxList_ = boxList;
		}

		public int Indirection {
			get {
				return boxList_.Indirection;
			}
		}

		public JSField ElementType {
			get {
				return element_;
			}
		}

		public override bool IsReadOnly {
			get {
				return true;
			}
		}

		/// <summary>
		/// A JMFException from GetValue is reported through FFDCFilter, and the indexer returns
		/// null for that element instead of throwing.
		/// </summary>
		protected override object GetListValue(int index) {
			try {
				return GetValue(index);
			} catch (JMFException e) {
				FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSCompatibleBoxList.GetListValue", "XMS_JMF_5", this, new Object[] { index });
				return null;
			}
		}

		protected override void SetListValue(int index, object value) {
			throw new NotSupportedException();
		}

		protected override void RemoveValueFromList(int index) {
			throw new NotSupportedException();
		}

		protected override void RemoveValueFromList(object value) {
			throw new NotSupportedException();
		}

		protected override void ClearList() {
			throw new NotSupportedException();
		}

		protected override int AddValueToList(object value) {
			throw new NotSupportedException();
		}

		public override bool IsFixedSize {
			get {
				return true;
			}
		}

		public override int Count {
			get {
				return boxList_.Count;
			}
		}

		public object GetValue(int accessor) {
			Object o = boxList_.GetValue(accessor);
			// A new wrapper is built on each call, so two reads of the same index give distinct
			// objects over the same element; any element that is not a JSMessageImpl is cast to
			// JSVaryingListImpl as a deeper level of boxing.
			if (o is JSMessageImpl) {
				return new JSCompatibleMessageImpl((JSchema)element_.Boxed, (JSMessageImpl)o);
			} else
				return new JSCompatibleBoxList(element_, (JSVaryingListImpl)o);
		}

		/// <summary>
		/// Primitive access has no meaning for a list of boxed messages, so every typed getter and
		/// setter throws a schema violation.
		/// </summary>
		public bool GetBoolean(int accessor) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public byte GetByte(int accessor) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public short GetShort(int accessor) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public char GetChar(int accessor) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public int GetInt(int accessor) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public long GetLong(int accessor) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public float GetFloat(int accessor) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public double GetDouble(int accessor) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		/// <summary>
		/// Presence is asked of the underlying list with the same accessor, untranslated.
		/// </summary>
		public bool IsPresent(int accessor) {
			return boxList_.IsPresent(accessor);
		}

		public void SetValue(int accessor, Object val) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public void SetBoolean(int accessor, bool val) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public void SetByte(int accessor, byte val) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public void SetShort(int accessor, short val) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public void SetChar(int accessor, char val) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public void SetInt(int accessor, int val) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public void SetLong(int accessor, long val) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public void SetFloat(int accessor, float val) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public void SetDouble(int accessor, double val) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public JMFNativePart GetNativePart(int accessor, JMFSchema schema) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public JMFEncapsulation GetEncapsulation(int accessor, int modelID, JMFSchema schema) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public int GetModelID(int accessor) {
			throw new JMFSchemaViolationException("Operation not supported for boxed variants.");
		}

		public void Unassemble() {
			boxList_.Unassemble();
		}
	}
}
