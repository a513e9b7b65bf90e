/*
 * Lets a message encoded under one schema be read and written as if it had another, the access
 * schema, by translating each accessor through a CompatibilityMap before calling the encoded part.
 * Variant case numbers are translated as well, and accessors past the map's range are boxed
 * accessors served by a JSBoxManager. While map is non-null the object is a translating view. Some
 * operations make BecomeDelegator transcribe everything into a new part of the access schema: a
 * write to a field the encoding lacks, a box or tuple creation, Unassemble, or a write that
 * empties the encoding's contents. After that map is null and every call passes straight through.
 */
using System;
using System.Collections;


namespace IBM.XMS.Formats.JMF.Impl
{
	sealed class JSCompatibleMessageImpl : JMFMessage, JMFNativePart {
		/// <summary>
		/// Schema that callers address; every accessor passed in by a caller uses its numbering.
		/// </summary>
		JSchema access;
		/// <summary>
		/// The part that holds the data; it is in the encoding schema while map is set, and in the
		/// access schema after BecomeDelegator.
		/// </summary>
		JMFNativePart encoding;
		/// <summary>
		/// Maps access accessors to encoding accessors. Its indices hold -1 where the encoding has
		/// no counterpart, and encoding accessors at or above varBias are variants whose cases go
		/// through getCases on read and setCases on write. Null means translation has been dropped.
		/// </summary>
		CompatibilityMap map;
		/// <summary>
		/// Serves boxed accessors; it is null when the access schema has no boxed entries.
		/// </summary>
		JSBoxManager boxManager;

		/// <summary>
		/// Replaces the translated view with a real part of the access schema, and does nothing
		/// once map is null. Transcribe must run while encoding and map still describe the old
		/// part, which is why the swap and the clearing of map come last.
		/// </summary>
		private void BecomeDelegator() {
			if (map == null)
				return;

			JMFNativePart newEncoding = JMFRegistryFactory.Instance.NewNativePart(access);
			Transcribe(access, map, encoding, newEncoding);
			// Cached boxed values point into the old part, so the box manager starts over.
			if (boxManager != null)
				boxManager.Reset();

			// Transcribe carried the parent link over, so when there is a parent, its cache entry
			// for the old part is switched to the new part.
			if (((JSMessageData)newEncoding).Parent != null)
				((JSMessageData)newEncoding).Parent.UpdateCacheEntry(encoding, newEncoding);
			encoding = newEncoding;
			map = null;
		}

		/// <summary>
		/// Copies every present value of from into to. The target is laid out by toSchema, and map
		/// gives, for each toSchema accessor, the matching accessor of from. It runs three passes:
		/// variant cases, then fields, then defaults for variants still unset.
		/// </summary>
		internal static void Transcribe(JSchema toSchema, CompatibilityMap map, JMFNativePart from, JMFNativePart to) {
			if (((JSMessageData)from).Parent != null)
				((JSMessageData)to).Parent = ((JSMessageData)from).Parent;

			JSVariant[] variants = toSchema.Variants;
			// must assign the variants first to make sure that any constrained variant are set properly
			for (int i = 0; i < variants.Length; i++) {
				int accessor = variants[i].GetAccessor(toSchema);
				int otherAccessor = map.indices[accessor];
				// Source case numbers are translated with getCases; if that variant's table were
				// {1, 0}, a source case 0 would be stored as case 1.
				if (otherAccessor != -1 && from.IsPresent(otherAccessor))
					to.SetInt(accessor, map.getCases[otherAccessor - map.varBias][from.GetInt(otherAccessor)]);
			}

			JSField[] fields = toSchema.Fields;
			for (int i = 0; i < fields.Length; i++) {
				JSField f = fields[i];
				JSVariant v = f as JSVariant;
				if (v != null) {
					// A variant field holds a list of boxed values, which is reached through its
					// box accessor rather than its plain accessor.
					int accessor = v.GetBoxAccessor(toSchema);
					int otherAccessor = map.indices[accessor];
					if (otherAccessor != -1 && from.IsPresent(otherAccessor)) {
						IList fromList = (IList)from.GetValue(otherAccessor);
						// The target list is created from the source list, and a fresh map between
						// the two variants' boxed schemas is used to copy each element.
						IList toList = to.CreateBoxList(accessor, fromList);
						JSchema toVariantSchema = (JSchema)v.Boxed;
						CompatibilityMap varMap = ((JSchema)((JSVariant)from.JMFSchema.GetFieldDef(otherAccessor)).Boxed).GetCompatibility(toVariantSchema);
						TranscribeList(toVariantSchema, varMap, fromList, toList);
					}
				} else {
					int accessor = f.GetAccessor(toSchema);
					int otherAccessor = map.indices[accessor];
					// the field may not have a cached copy
					if (otherAccessor != -1 && from.IsPresent(otherAccessor))
						to.SetValue(accessor, from.GetValue(otherAccessor));
				}
			}

			// intialize unabled non-constrained variants to zero
			for (int i = 0; i < variants.Length; i++) {
				int accessor = variants[i].GetAccessor(toSchema);
				// A variant is set to case 0 only when it is still -1 after the copy, has no
				// source counterpart, and ConsistentChoice accepts its accessor minus the field
				// count.
				if (to.GetInt(accessor) == -1 && map.indices[accessor] == -1 && ((JSMessageImpl)to).ConsistentChoice(accessor - fields.Length))
					to.SetInt(accessor, 0);
			}
		}

		/// <summary>
		/// Walks the source and target lists in step, which relies on toList having been created
		/// from fromList with the same shape; message items are transcribed and nested lists are
		/// walked again.
		/// </summary>
		private static void TranscribeList(JSchema toSchema, CompatibilityMap map, IList fromList, IList toList) {
			for (int i = 0; i < fromList.Count; i++) {
				Object fromItem = fromList[i];
				Object toItem = toList[i];
				JMFNativePart nativeItem = fromItem as JMFNativePart;
				if (nativeItem != null)
					Transcribe(toSchema, map, nativeItem, (JMFNativePart)toItem);
				else
					TranscribeList(toSchema, map, (IList)fromItem, (IList)toItem);
			}
		}

		public JSCompatibleMessageImpl(JSchema access, JMFNativePart encoding) {
			this.access = access;
			this.encoding = encoding;
			// The map is keyed by accessors of access and points into the encoding's own schema.
			map = ((JSchema)encoding.EncodingSchema).GetCompatibility(access);
			int[][] boxed = access.Boxed;
			// With no boxed entries, boxManager stays null.
			if (boxed.Length != 0)
				boxManager = new JSBoxManager(this, boxed);
		}

		/// <summary>
		/// Called from Copy: it shares schema and map with the original but gets its own box
		/// manager, and it leaves encoding for Copy to set.
		/// </summary>
		JSCompatibleMessageImpl(JSCompatibleMessageImpl original) {
			access = original.access;
			map = original.map;
			if (original.boxManager != null)
				boxManager = new JSBoxManager(this, access.Boxed);
		}

		public short JMFEncodingVersion {
			get {
				return ((JMFMessage)encoding).JMFEncodingVersion;
			}
		}

		public JMFSchema[] Schemata {
			get {
				return ((JMFMessage)encoding).Schemata;
			}
		}

		public int EncodedLength {
			get {
				return ((JMFMessage)encoding).EncodedLength;
			}
		}

		public int DMFEncodedLength {
			get {
				return ((JMFMessage)encoding).DMFEncodedLength;
			}
		}

		public JMFSchema EncodingSchema {
			get {
				return encoding.EncodingSchema;
			}
		}

		public int ModelID {
			get {
				// Always 0 here, not taken from the encoding.
				return 0;
			}
		}

		public bool ATypicalChanges {
			get {
				return ((JMFMessage)encoding).ATypicalChanges;
			}
		}

		public bool IsChanged {
			get {
				return ((JMFMessage)encoding).IsChanged;
			}
		}

		public JMFSchema JMFSchema {
			get {
				return access;
			}
		}

		public int OriginalFrame
		{
		  get {
				return ((JMFMessage)encoding).OriginalFrame;
			}
		}

		public int ToByteArray(byte[] buffer, int offset, int length) {
			return ((JMFMessage)encoding).ToByteArray(buffer, offset, length);
		}

		public int ToDMFByteArray(byte[] buffer, int offset, int length) {
			return ((JMFMessage)encoding).ToDMFByteArray(buffer, offset, length);
		}

		public byte[] ToByteArray(int length) {
			return ((JMFMessage)encoding).ToByteArray(length);
		}

		public JMFNativePart NewNativePart(JMFSchema schema) {
			return encoding.NewNativePart(schema);
		}

		public JMFMessage Copy() {
			// Once delegating, the encoding's own copy is returned without a wrapper.
			if (map == null)
				return ((JMFMessage)encoding).Copy();

			JSCompatibleMessageImpl copy = new JSCompatibleMessageImpl(this);
			copy.encoding = ((JMFMessage)encoding).Copy();
			return copy;
		}

		public object GetValue(int accessor) {
			if (map == null)
				return encoding.GetValue(accessor);

			// Accessors from indices.Length up to AccessorCount are boxed ones, and the box
			// manager counts them from zero; with 10 mapped accessors, accessor 12 becomes boxed
			// index 2.
			if (accessor >= map.indices.Length)
			{
				if (accessor >= access.AccessorCount)
				{
					throw new IndexOutOfRangeException("accessor");
				}
				return boxManager.GetBoxedLValue(accessor - map.indices.Length);
			}
			else
			{
				int otherAccessor = map.indices[accessor];
				// A field that the encoding lacks cannot be read, so this throws rather than
				// returning a default.
				if (otherAccessor == -1)
				{
					throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
				}
				Object val = encoding.GetValue(otherAccessor);
				// The stored value is a case number of the encoding, and getCases converts it to
				// the access schema's case.
				if (otherAccessor >= map.varBias)
					return map.getCases[otherAccessor - map.varBias][(int)val];
				else if (val is JSVaryingListImpl) {
					JSVaryingListImpl valList = (JSVaryingListImpl)val;
					// Lists of variant elements are wrapped so that their items are seen through
					// the access schema's variant.
					if (valList.element is JSVariant)
					{
						return new JSCompatibleBoxList((JSVariant)access.GetFieldDef(accessor), valList);
					}
				}
				return val;
			}
		}

		public int GetInt(int accessor) {
			if (map == null)
				return encoding.GetInt(accessor);

			// An int at a variant accessor is a case number and is translated the same way as in
			// GetValue.
			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			int val = encoding.GetInt(otherAccessor);
			if (otherAccessor < map.varBias)
				return val;
			else
				return map.getCases[otherAccessor - map.varBias][val];
		}

		public bool IsPresent(int accessor) {
			if (map == null)
			{
				return encoding.IsPresent(accessor);
			}

			// A boxed accessor is checked through the accessor of its box, which the box manager
			// supplies.
			if (accessor >= map.indices.Length)
			{
				if (accessor >= access.AccessorCount)
				{
					throw new IndexOutOfRangeException("accessor");
				}
				accessor = boxManager.GetBoxAccessor(accessor - map.indices.Length);
			}
			int otherAccessor = map.indices[accessor];
			// A missing counterpart counts as absent rather than as an error.
			if (otherAccessor == -1)
				return false;

			return encoding.IsPresent(otherAccessor);
		}

		public void SetValue(int accessor, Object val) {
			if (map == null)
			{
				encoding.SetValue(accessor, val);
				return;
			}

			if (accessor >= map.indices.Length)
			{
				if (accessor >= access.AccessorCount)
				{
					throw new IndexOutOfRangeException("accessor");
				}
				boxManager.SetBoxedValue(accessor - map.indices.Length, val);
			}
			else
			{
				int otherAccessor = map.indices[accessor];
				// Writing a field that the encoding lacks forces conversion first; after that, the
				// caller's accessor is valid in the new part, so it is used untranslated.
				if (otherAccessor == -1) {
					BecomeDelegator(); 
					encoding.SetValue(accessor, val);
					return; // no further cache manipulation
				}
				// setCases works in the reverse direction of getCases: it maps the caller's case
				// number to the number stored in the encoding.
				if (otherAccessor >= map.varBias) // is this a constrained variant?
					val = map.setCases[otherAccessor - map.varBias][(int)val];

				encoding.SetValue(otherAccessor, val);
			}

			// This check also runs after boxed writes.
			if (((JSMessageData)encoding).contents == null)
				BecomeDelegator(); // has deleted the message's contents
		}

		public void SetInt(int accessor, int val) {
			if (map == null)
			{
				encoding.SetInt(accessor, val);
				return;
			}

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1) {
				BecomeDelegator();
				encoding.SetInt(accessor, val);
				return; // no further cache manipulation
			}
			// Uses the same case translation as SetValue for variant accessors.
			if (otherAccessor >= map.varBias) {// is this a constrained variant?
				val = map.setCases[otherAccessor - map.varBias][val];
			}
			encoding.SetInt(otherAccessor, val);

			if (((JSMessageData)encoding).contents == null)
				BecomeDelegator(); // has deleted the message's contents
		}

		public bool GetBoolean(int accessor) {
			if (map == null)
				return encoding.GetBoolean(accessor);

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			return encoding.GetBoolean(otherAccessor);
		}

		public byte GetByte(int accessor) {
			if (map == null)
				return encoding.GetByte(accessor);

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			return encoding.GetByte(otherAccessor);
		}

		public short GetShort(int accessor) {

			if (map == null)
				return encoding.GetShort(accessor);

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			return encoding.GetShort(otherAccessor);
		}

		public char GetChar(int accessor) {

			if (map == null)
				return encoding.GetChar(accessor);

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			return encoding.GetChar(otherAccessor);
		}

		public long GetLong(int accessor) {

			if (map == null)
				return encoding.GetLong(accessor);

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			return encoding.GetLong(otherAccessor);
		}

		public float GetFloat(int accessor) {

			if (map == null)
				return encoding.GetFloat(accessor);

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			return encoding.GetFloat(otherAccessor);
		}

		public double GetDouble(int accessor) {

			if (map == null)
				return encoding.GetDouble(accessor);

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			return encoding.GetDouble(otherAccessor);
		}

		public void SetBoolean(int accessor, bool val) {

			if (map == null)
			{
				encoding.SetBoolean(accessor, val);
				return;
			}

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1) {
				BecomeDelegator();
				encoding.SetBoolean(accessor, val);
				return; // no further cache manipulation
			}

			// Only SetInt and SetValue translate case numbers; the other typed setters only map
			// the accessor.
			encoding.SetBoolean(otherAccessor, val);

			if (((JSMessageData)encoding).contents == null)
				BecomeDelegator(); // has deleted the message's contents
		}

		public void SetByte(int accessor, byte val) {

			if (map == null)
			{
				encoding.SetByte(accessor, val);
				return;
			}

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1) {
				BecomeDelegator();
				encoding.SetByte(accessor, val);
				return; // no further cache manipulation
			}

			encoding.SetByte(otherAccessor, val);

			if (((JSMessageData)encoding).contents == null)
				BecomeDelegator(); // has deleted the message's contents
		}

		public void SetShort(int accessor, short val) {

			if (map == null)
			{
				encoding.SetShort(accessor, val);
				return;
			}

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1) {
				BecomeDelegator();
				encoding.SetShort(accessor, val);
				return; // no further cache manipulation
			}

			encoding.SetShort(otherAccessor, val);

			if (((JSMessageData)encoding).contents == null)
				BecomeDelegator(); // has deleted the message's contents
		}

		public void SetChar(int accessor, char val) {

			if (map == null)
			{
				encoding.SetChar(accessor, val);
				return;
			}

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1) {
				BecomeDelegator();
				encoding.SetChar(accessor, val);
				return; // no further cache manipulation
			}

			encoding.SetChar(otherAccessor, val);

			if (((JSMessageData)encoding).contents == null)
				BecomeDelegator(); // has deleted the message's contents
		}

		public void SetLong(int accessor, long val) {

			if (map == null)
			{
				encoding.SetLong(accessor, val);
				return;
			}

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1) {
				BecomeDelegator();
				encoding.SetLong(accessor, val);
				return; // no further cache manipulation
			}

			encoding.SetLong(otherAccessor, val);

			if (((JSMessageData)encoding).contents == null)
				BecomeDelegator(); // has deleted the message's contents
		}

		public void SetFloat(int accessor, float val) {

			if (map == null)
			{
				encoding.SetFloat(accessor, val);
				return;
			}

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1) {
				BecomeDelegator();
				encoding.SetFloat(accessor, val);
				return; // no further cache manipulation
			}

			encoding.SetFloat(otherAccessor, val);

			if (((JSMessageData)encoding).contents == null)
				BecomeDelegator(); // has deleted the message's contents
		}

		public void SetDouble(int accessor, double val) {

			if (map == null)
			{
				encoding.SetDouble(accessor, val);
				return;
			}

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1) {
				BecomeDelegator();
				encoding.SetDouble(accessor, val);
				return; // no further cache manipulation
			}

			encoding.SetDouble(otherAccessor, val);

			if (((JSMessageData)encoding).contents == null)
				BecomeDelegator(); // has deleted the message's contents
		}

		public JMFNativePart GetNativePart(int accessor, JMFSchema schema) {

			if (map == null)
				return encoding.GetNativePart(accessor, schema);

			// The nested part is fetched at the encoding's accessor, and schema is passed on
			// unchanged.
			if (map.indices[accessor] == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}
			return encoding.GetNativePart(map.indices[accessor], schema);
		}

		public JMFEncapsulation GetEncapsulation(int accessor, int modelID, JMFSchema schema) {

			if (map == null)
				return encoding.GetEncapsulation(accessor, modelID, schema);

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			// modelID and schema go through unchanged; only the accessor is translated.
			return encoding.GetEncapsulation(otherAccessor, modelID, schema);
		}

		public int GetModelID(int accessor) {

			if (map == null)
				return encoding.GetModelID(accessor);

			int otherAccessor = map.indices[accessor];
			if (otherAccessor == -1)
			{
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor.ToString());
			}

			return encoding.GetModelID(otherAccessor);
		}

		public void Unassemble() {
			// Forces full conversion, so later calls reach a part of the access schema directly.
			BecomeDelegator();
		}

		public JMFList CreateBoxList(int accessor, Object val) {
			// Conversion comes first so that the list is created in a part addressed by access
			// accessors, which matches the accessor the caller passed.
			if (map != null)
				BecomeDelegator();

			return encoding.CreateBoxList(accessor, val);
		}

		public JMFList CreateTupleBox(int accessor, Object val) {
			// Does the same conversion as CreateBoxList, for tuple boxes.
			if (map != null)
				BecomeDelegator();

			return encoding.CreateTupleBox(accessor, val);
		}
	}
}
