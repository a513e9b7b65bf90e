/*
 * Holds one schema message in one of two forms. The first is encoded bytes: a schemata header, a
 * multi-choice value, an offset table and field data. The second is a per-field cache plus a
 * choice cache, and the message switches between the two forms. Decoding reads only the header and
 * offset table, and field positions are worked out on demand from the message map. A choice
 * change, or access to a field outside the current layout, calls Unassemble, which drops the map
 * and offset table but keeps the current choices in choiceCache. Encoding rebuilds the map from
 * choiceCache via EncodedLength or DMFEncodedLength, writes the bytes and adopts the buffer as the
 * new contents. Accessors fall into three ranges: schema fields, then variant case selectors, then
 * boxed values handled by JSBoxManager.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
  using System;
  using System.Collections;
  using IBM.XMS.Formats.JMF;
  using IBM.XMS.Util;
  internal sealed class JSMessageImpl : JSMessageData, JMFMessage
  {
    private JSchema schema;
    /// <summary>
    /// Field definitions indexed by accessor; its length is also cacheSize, so there is one cache
    /// slot per field.
    /// </summary>
    private JSField[] fields;
    /// <summary>
    /// Variant definitions by variant index; variant index i is reached through accessor cacheSize
    /// + i.
    /// </summary>
    private JSVariant[] variants;
    private int firstBoxed;        // Limit for variants
    /// <summary>
    /// One past the last boxed accessor; GetValue, SetValue and IsPresent reject accessors at or
    /// beyond it.
    /// </summary>
    private int accessorLimit;
    /// <summary>
    /// Created only when the schema has boxed entries, so it stays null otherwise.
    /// </summary>
    private JSBoxManager boxManager;
    /// <summary>
    /// Absolute indices into contents: where the message starts, where its offset table starts and
    /// where its field data starts.
    /// </summary>
    private int messageOffset;
    private int tableOffset;
    private int dataOffset;
    /// <summary>
    /// Set once contents is replaced by a private array, after which OriginalFrame reports -1.
    /// </summary>
    private bool reallocated;
    /// <summary>
    /// Encoded length in bytes of this message within contents.
    /// </summary>
    private int length;
    /// <summary>
    /// This message's schema at index 0, then the nested schemata; null until read from the header
    /// or computed by Schemata.
    /// </summary>
    private JMFSchema[] schemata;
    /// <summary>
    /// Layout for the current choices: per-field remaps, offset count and choice codes; null while
    /// choices live only in choiceCache.
    /// </summary>
    private MessageMap map;
    /// <summary>
    /// Entry k is the data-relative end of the k-th varying field written, which later fields use
    /// as their base.
    /// </summary>
    private int[] oTable;
    /// <summary>
    /// Chosen case per variant index, -1 for none; consulted while map is null.
    /// </summary>
    private int[] choiceCache;
    private int[][] boxTupleMap;    // Posn of each inline box
    private bool isBox;
    /// <summary>
    /// Builds the empty, unassembled form. Example: 5 fields, 2 variants and 3 boxes give accessors
    /// 0..4 for fields, 5..6 for cases and 7..9 for boxes, so firstBoxed is 7 and accessorLimit is
    /// 10.
    /// </summary>
    public JSMessageImpl(JSchema schema)
    {
      this.schema = schema;
      fields = schema.Fields;
      cacheSize = fields.Length;
      cache = new Object[cacheSize];
      variants = schema.Variants;
      firstBoxed = cacheSize + variants.Length;
      int[][] boxed = schema.Boxed;
      if (boxed.Length != 0)
        boxManager = new JSBoxManager(this, boxed);
      boxTupleMap = schema.BoxTupleMap;
      accessorLimit = firstBoxed + boxed.Length;
      master = this;
      changes = atypicalChanges = true; // Until there is something to compare to
    }
    public JSMessageImpl(JSchema schema, Byte[] contents, int offset, int length, bool readSchemata)
    : this(schema, contents, offset, length, readSchemata, false)
    {
    }

    /// <summary>
    /// Decodes only the header of a message starting at offset; field values are found later
    /// through the map and offset table.
    /// </summary>
    public JSMessageImpl(JSchema schema,
                         Byte[] contents,
                         int    offset,
                         int    length,
                         bool   readSchemata,
                         bool   isBox) : this (schema)
    {
      this.contents = contents;
      this.messageOffset = offset;
      this.length = length;
      this.IsBox = isBox;
      try
      {
        BigInteger multiChoice;
        // The header holds a 2-byte count n and then n 8-byte schema IDs; the check makes sure
        // they fit before reading. Example: n 3 needs offset + 26 bytes.
        if (readSchemata)
        {
          short n = ArrayUtil.ReadShort(contents, offset);
          if (n < 0 || offset + 2 + n * 8 > contents.Length)
            throw new JMFMessageCorruptionException("Bad schemata length: " + n + "at offset "+ offset);
          offset += 2;
          schemata = new JMFSchema[n+1];
          schemata[0] = schema;
          for (int i = 0; i < n; i++)
          {
            long id = ArrayUtil.ReadLong(contents, offset);
            offset += 8;
            schemata[i+1] = JMFRegistryFactory.Instance.Retrieve(id);
          }
        }
        // The multi-choice value fixes the case of every variant: a 2-byte length plus bytes for
        // the normal form, a fixed 8-byte long for DMF.
        if (!schema.IsDMF)
        {
          short len = ArrayUtil.ReadShort(contents, offset);
          offset += 2;
          Byte[] b = ArrayUtil.ReadBytes(contents, offset, len);
          offset += len;
          multiChoice = new BigInteger(b);
        }
        else
        {
          long mc = ArrayUtil.ReadLong(contents, offset);
          offset += 8;
          multiChoice = BigInteger.ValueOf(mc);
        }
        // The map for these choices says how many 4-byte offset entries follow; field data starts
        // right after them.
        map = JSchemaInterpreterImpl.GetMessageMap(schema, multiChoice, isBox);
        tableOffset = offset;
        oTable = new int[map.offsetsNeeded];
        for (int i = 0; i < oTable.Length; i++)
        {
          oTable[i] = ArrayUtil.ReadInt(contents, offset);
          offset += 4;
        }
        dataOffset = offset;
      }
      catch (System.IndexOutOfRangeException e)
      {
        // Reads past the end of the array surface as IndexOutOfRangeException and are logged, then
        // turned into a corruption exception.
        FFDCFilter.ProcessException(e,
                                    "IBM.XMS.Formats.JMF.Impl.JSMessageImpl.JSMessageImpl",
                                    "XMS_JMF_9" , this);
        throw new JMFMessageCorruptionException("Attempt to read beyond end of data buffer", e);
      }
      // Freshly decoded bytes count as unchanged, unlike the empty form set up by the chained
      // constructor.
      changes = atypicalChanges = false;
    }
    /// <summary>
    /// Used by GetCopyInternal. It shares the schema data, map and schemata references but clones
    /// oTable and choiceCache, so later edits to one message do not alter the other's arrays. The
    /// box manager is rebuilt for the new instance.
    /// </summary>
    private JSMessageImpl(JSMessageImpl original)
    {
      this.schema = original.schema;
      this.fields = original.fields;
      this.variants = original.variants;
      this.firstBoxed = original.firstBoxed;
      this.boxTupleMap = original.boxTupleMap;
      this.accessorLimit = original.accessorLimit;
      this.isBox = original.isBox;
      if (original.boxManager != null)
        boxManager = new JSBoxManager(this, schema.Boxed);
      this.schemata = original.schemata;
      this.messageOffset = original.messageOffset;
      this.tableOffset = original.tableOffset;
      this.dataOffset = original.dataOffset;
      this.reallocated = original.reallocated;
      this.length = original.length;
      this.map = original.map;
      if (original.oTable != null)
      {
        oTable = new int[original.oTable.Length];
        Array.Copy( original.oTable, 0, oTable, 0, oTable.Length);
      }
      if (original.choiceCache != null)
      {
        this.choiceCache = new int[original.choiceCache.Length];
        Array.Copy(original.choiceCache, 0, this.choiceCache, 0, this.choiceCache.Length);
      }
      this.atypicalChanges = original.atypicalChanges;
      this.changes = original.changes;
      if (boxManager != null)
        boxManager.Reset();
    }
    /// <summary>
    /// Position in contents: dataOffset, plus the table entry for the preceding varying field (0
    /// when offsetIndex is negative), plus fixedIncr. Example: dataOffset 40, oTable[1] 12,
    /// fixedIncr 4 give 56. A field with no remap is not laid out under the current choices, so it
    /// throws.
    /// </summary>
    protected override int GetAbsoluteOffsetInternal(int index)
    {
      MessageMap.Remap m = map.fields[index];
      if (m == null)
        throw new JMFUninitializedAccessException(schema.GetPathName(fields[index]) + " Schema: " + schema.Name);
      int nonfixedOffset = m.offsetIndex;
      nonfixedOffset = nonfixedOffset < 0 ? 0 : oTable[nonfixedOffset];
      return dataOffset + nonfixedOffset + m.fixedIncr;
    }
    /// <summary>
    /// With mustBePresent, null means there is no map or the field is not laid out under it.
    /// </summary>
    protected override JSField GetFieldDefInternal(int accessor, bool mustBePresent)
    {
      if (mustBePresent)
        if (map == null || map.fields[accessor] == null)
          return null;
      return fields[accessor];
    }
    /// <summary>
    /// Returns true only when the encoded bytes already hold the field. Otherwise the message moves
    /// to or stays in the cache form, the cases enclosing the field are chosen, and caches that no
    /// longer fit are cleared before returning false.
    /// </summary>
    protected override bool AssembledForFieldInternal(int index)
    {
      if (contents != null)
      {
        if (map.fields[index] != null)
          return true; // No need to do anything
        Unassemble();
      }
      else
      {
        if (choiceCache == null)
          MakeChoiceCache();
        // The map stops matching once choices can change; it is rebuilt from choiceCache when
        // encoding.
        map = null;
      }
      if (SetDominatingCases(fields[index]))
        UnsetCachesByCases();
      return false;
    }
    /// <summary>
    /// Runs after a choice changed. It first resets choices whose enclosing case is no longer
    /// chosen, then clears cached values lying inside an unchosen case, so values under an old case
    /// are not kept.
    /// </summary>
    private void UnsetCachesByCases()
    {
      // A shared cache is copied before any entries are cleared.
      if (sharedCache)
        CopyCache();
      for (int i = 0; i < choiceCache.Length; i++)
        if (choiceCache[i] != -1 && !ConsistentChoice(i) )
          choiceCache[i] = -1;
      for (int i = 0; i < cache.Length; i++)
      {
        if (cache[i] != null && !ConsistentCache(i))
        {
          cache[i] = null;
          if (fields[i] is JSVariant)
            boxManager.CleanupBoxedCache(i);
        }
      }
    }
    /// <summary>
    /// A choice stays valid only if the case holding the variant is the one chosen in its parent
    /// variant, and so on up the chain; an inconsistent parent is reset to -1 on the way. Example:
    /// variant B inside case 2 of variant A is consistent only while choiceCache[A] is 2.
    /// </summary>
    internal bool ConsistentChoice(int varIndex)
    {
      JSType c = FindDominatingCase(variants[varIndex]);
      JSVariant p = c == null ? null : (JSVariant)c.Parent;
      if (p == null)
        return true; // No active case
      int pIndex = p.Index;
      if (choiceCache[pIndex] != c.SiblingPosition)
        return false;
      if (!ConsistentChoice(pIndex))
      {
        choiceCache[pIndex] = -1;
        return false;
      }
      return true;
    }
    /// <summary>
    /// Walks up from field until the next ancestor is a variant and returns that ancestor's child,
    /// the case containing field. It returns null when the walk reaches the schema's root type with
    /// no variant above; for DMF schemata the walk also stops at the root type.
    /// </summary>
    private JSType FindDominatingCase(JSType field)
    {
      for (JSType c = (JSType)field.Parent; c != null && !(c is JSVariant); c = (JSType)field.Parent)
      {
        if (schema.IsDMF && field == schema.JMFType)
          break;
        field = c;
      }
      if (!(field is JSVariant) && field == schema.JMFType) // field is direct child of message schema
        field = null;
      return field;
    }
    /// <summary>
    /// A cached value survives when its field is outside every variant or its enclosing case is the
    /// chosen one.
    /// </summary>
    private bool ConsistentCache(int accessor)
    {
      JSType dominatingCase = FindDominatingCase(fields[accessor]);
      JSVariant dc = dominatingCase == null ? null : (JSVariant)dominatingCase.Parent;
      return (dc == null || choiceCache[dc.Index] == dominatingCase.SiblingPosition);
    }
    protected override bool IsFieldVaryingInternal(int index)
    {
       return map.fields[index].varying;
    }
    public JMFSchema JMFSchema
    {
      get {return schema;}
    }
    public int ModelID
    {
      get {return 0; } // Must be 0 for empty message part
    }
    public JMFSchema EncodingSchema
    {
      get { return schema; }
    }
    public short JMFEncodingVersion
    {
      get {  return (short) JMFRegistryFactory.JMFEncodingVersion; }
    }
    /// <summary>
    /// Length of the message as first decoded, or -1 once it was built from the cache or moved to a
    /// private array.
    /// </summary>
    public int OriginalFrame
    {
      get
      {
        if (contents == null || reallocated)
          return -1;
        return length;
      }
    }

    /// <summary>
    /// Built on first use from this message's schema plus each distinct nested schema found by
    /// GetSchemata. The HashSet drops duplicates, and its enumeration order fixes the order of the
    /// IDs the encoders write.
    /// </summary>
    public JMFSchema[] Schemata
    {
      get
      {
        if (schemata == null)
        {
          HashSet accum = new HashSet();
          GetSchemata(accum, false);
          schemata = new JMFSchema[1 + accum.Count];
          schemata[0] = schema;
          IEnumerator it = accum.GetEnumerator();
          int i = 1;
          while (it.MoveNext())
          {
            schemata[i] = (JMFSchema)it.Current;
            i++;
          }
        }
        return schemata;
      }
    }
    /// <summary>
    /// Uses the fields present in the map when assembled, otherwise the non-null cache entries.
    /// Dynamic field values add their own schema (addThis true); variant field values contribute
    /// only what they contain.
    /// </summary>
    private void GetSchemata( ISet accum, Boolean addThis)
    {
      if (addThis)
        accum.Add(schema);
      if (map != null)
      {
        for (int i = 0; i < fields.Length; i++)
        {
          if (map.fields[i] != null)
          {
            JSField f = fields[i];
            if (f is JSDynamic)
              GetSchemata(accum, true, GetInternal(i));
            else if (f is JSVariant)
              GetSchemata(accum, false, GetInternal(i));
          }
        }
      }
      else
      {
        for (int i = 0; i < fields.Length; i++)
        {
          if (cache[i] != null)
          {
            if (fields[i] is JSDynamic)
              GetSchemata(accum, true, cache[i]);
            else if (fields[i] is JSVariant)
              GetSchemata(accum, false, cache[i]);
          }
        }
      }
    }
    /// <summary>
    /// Lists recurse per element, nested messages recurse through the instance method, and any
    /// other value is cast to an encapsulation that reports its own schemata; null adds nothing.
    /// </summary>
    private void GetSchemata(ISet accum, Boolean addThis, Object obj)
    {
      if (obj == null)
        return;
      if (obj is JMFList)
      {
        IList l = (IList) obj;
        for (int i = 0; i < ((IList) obj).Count; i++)
          GetSchemata(accum, addThis, l[i]);
      }
      else if (obj is JSMessageImpl)
        ((JSMessageImpl) obj).GetSchemata(accum, addThis);
      else
        ((JMFEncapsulation) obj).GetSchemata(accum);
    }
    /// <summary>
    /// Unassemble calls this on the master so the list is recomputed on next use.
    /// </summary>
    public void InvalidateSchemaCache()
    {
      schemata = null;
    }
    /// <summary>
    /// Returns the stored length when bytes exist; otherwise it sums 4 bytes per offset entry, each
    /// laid-out field, the multi-choice bytes plus 2, and for the master 2 plus 8 per nested
    /// schema. Example: 3 offsets, 20 field bytes, 1 choice byte and 2 nested schemata give
    /// 12+20+3+2+16 = 53.
    /// </summary>
    public override int EncodedLength
    {
      get
      {
        if (contents != null)
          return length;
        // Need to compute length from the cache
        if (map == null)
          map = JSchemaInterpreterImpl.GetMessageMap(schema, choiceCache, isBox);
        int l = map.offsetsNeeded * 4;
        for (int i = 0; i < fields.Length; i++)
          if (map.fields[i] != null)
            l += GetLength(cache[i], fields[i]);
        l += map.multiChoice.ToByteArray().Length + 2;
        if (master == this)
        { // can't have nested schemata
          l += 2;  // For number of schemata serialized
          if (schemata == null)
            schemata = this.Schemata;
          l += (schemata.Length - 1) * 8; // For each nested schema
        }
        return l;
      }
    }
    /// <summary>
    /// Same sum as EncodedLength for the DMF form, except the multi-choice value takes a fixed 8
    /// bytes and box-mapped fields are measured from the box manager's tuple value.
    /// </summary>
    public override int DMFEncodedLength
    {
      get
      {
        if (contents != null)
          return length;
        // Need to compute length from the cache
        if (map == null)
          map = JSchemaInterpreterImpl.GetMessageMap(schema, choiceCache, isBox);
        int l = map.offsetsNeeded * 4;
        for (int i = 0; i < fields.Length; i++)
          if (map.fields[i] != null)
          {
            Object val;
            if (boxTupleMap[i] == null)
              val = cache[i];
            else
              val = boxManager.GetBoxedTupleLValue(boxTupleMap[i][0]);
            l += GetDMFLength(val, fields[i]);
          }
        l += 8; // For multi-choice vector
        if (master == this)
        { // can't have nested schemata
          l += 2;  // For number of schemata serialized
          if (schemata == null)
            schemata = this.Schemata;
          l += (schemata.Length - 1) * 8; // For each nested schema
        }
        return l;
      }
    }
    internal bool IsBox
    {
      get { return isBox; }
      set { isBox = value; }
    }
    /// <summary>
    /// A null slot means the field was never set and cannot be encoded; nullIndicator marks an
    /// explicit null and is measured as null.
    /// </summary>
    private int GetLength(Object val, JSField fieldDef)
    {
      if (val == null)
        throw new JMFUninitializedAccessException(schema.GetPathName(fieldDef) + " Schema: " + schema.Name);
      else if (val == nullIndicator)
        return fieldDef.GetEncodedValueLength(null, indirect, master);
      else
        return fieldDef.GetEncodedValueLength(val, indirect, master);
    }
    private int GetDMFLength(Object val, JSField fieldDef)
    {
      if (val == null)
        throw new JMFUninitializedAccessException(schema.GetPathName(fieldDef) + " Schema: " + schema.Name);
      else if (val == nullIndicator)
        return fieldDef.GetDMFEncodedValueLength(null, indirect, master);
      else
        return fieldDef.GetDMFEncodedValueLength(val, indirect, master);
    }
    /// <summary>
    /// Copies existing bytes, or encodes afresh from the cache using the current map. Returns the
    /// bytes from the message start to the firstOrdinary field, or the whole length when
    /// firstOrdinary is -1.
    /// </summary>
    public int ToByteArray(Byte[] buffer, int offset, int length)
    {
      if (contents != null)
      {
        // length is the room in buffer and must cover the stored message.
        if (length < this.length)
          throw new System.InvalidOperationException();
        Array.Copy(contents, messageOffset, buffer, offset, this.length);
      }
      else
      {
        int start = offset;
        // Only the master writes the schemata header: a 2-byte count, then one 8-byte ID per
        // nested schema, skipping index 0, which is its own schema.
        if (master == this)
        {
          if (schemata == null)
            schemata = Schemata;
          ArrayUtil.WriteShort(buffer, offset, (short)(schemata.Length - 1));
          offset += 2;
          for (int i = 1; i < schemata.Length; i++)
          {
            ArrayUtil.WriteLong(buffer, offset, schemata[i].ID);
            offset += 8;
          }
        }
        Byte[] b = map.multiChoice.ToByteArray();
        ArrayUtil.WriteShort(buffer, offset, (short)b.Length);
        offset += 2;
        ArrayUtil.WriteBytes(buffer, offset, b);
        offset += b.Length;
        // The table is reserved now and filled after the data, since its entries are known only
        // once each varying field is written.
        int tableOffset = offset;
        offset += map.offsetsNeeded * 4;
        int dataOffset = offset;
        int[] oTable = new int[map.offsetsNeeded];
        int nvIndex = 0;
        for (int i = 0; i < fields.Length; i++)
        {
          if (map.fields[i] != null)
          {
            Object val = cache[i];
            if (val == null)
              throw new JMFUninitializedAccessException(schema.GetPathName(fields[i]) + " Schema: " + schema.Name);
            offset = WriteObject(val, fields[i], buffer, offset);
            // After each varying field, its data-relative end is recorded;
            // GetAbsoluteOffsetInternal adds fixedIncr to that entry. nvIndex stops at
            // offsetsNeeded entries.
            if (map.fields[i].varying)
              if (nvIndex < oTable.Length)
              {
                oTable[nvIndex++] = offset - dataOffset;
              }
          }
        }
        int k = tableOffset;
        for (int i = 0; i < oTable.Length; i++)
        {
          ArrayUtil.WriteInt(buffer, k, oTable[i]);
          k += 4;
        }
        // The buffer becomes this message's contents: offsets point into it, choices come from the
        // map again so choiceCache is dropped, and the message counts as unchanged.
        lock(this)
        {
          this.contents = buffer;
          this.messageOffset = start;
          this.tableOffset = tableOffset;
          this.dataOffset = dataOffset;
          this.length = offset - start;
          this.oTable = oTable;
          this.choiceCache = null;
          this.sharedContents = false;
          this.changes = atypicalChanges = false;
        }
      }
      if (map.firstOrdinary == -1)
        return this.length; // total consumed
      return GetAbsoluteOffset(map.firstOrdinary) - messageOffset;
    }
    /// <summary>
    /// DMF counterpart of ToByteArray: the multi-choice value is an 8-byte long, and box-mapped
    /// fields are read from the box manager and must be set.
    /// </summary>
    public int ToDMFByteArray(Byte[] buffer, int offset, int length)
    {
      if (contents != null)
      {
        if (length < this.length)
          throw new System.InvalidOperationException();
        Array.Copy(contents, messageOffset, buffer, offset, this.length);
      }
      else
      {
        int start = offset;
        if (master == this)
        {
          if (schemata == null)
            schemata = Schemata;
          ArrayUtil.WriteShort(buffer, offset, (short)(schemata.Length - 1));
          offset += 2;
          for (int i = 1; i < schemata.Length; i++)
          {
            ArrayUtil.WriteLong(buffer, offset, schemata[i].ID);
            offset += 8;
          }
        }
        long mc = map.MultiChoice;
        ArrayUtil.WriteLong(buffer, offset, mc);
        offset += 8;
        int tableOffset = offset;
        offset += map.offsetsNeeded * 4;
        int dataOffset = offset;
        int[] oTable = new int[map.offsetsNeeded];
        int nvIndex = 0;
        for (int i = 0; i < fields.Length; i++)
        {
          if (map.fields[i] != null)
          {
            Object val;
            if (boxTupleMap[i] == null)
              val = cache[i];
            else
            {
              val = boxManager.GetBoxedTupleLValue(boxTupleMap[i][0]);
              if (val == null)
                throw new JMFUninitializedAccessException(schema.GetPathName(fields[i]) + " Schema: " + schema.Name);
            }
            offset = WriteDMFObject(val, fields[i], buffer, offset);
            if (map.fields[i].varying)
              if (nvIndex < oTable.Length)
              {
                oTable[nvIndex++] = offset - dataOffset;
              }
          }
        }
        int k = tableOffset;
        for (int i = 0; i < oTable.Length; i++)
        {
          ArrayUtil.WriteInt(buffer, k, oTable[i]);
          k += 4;
        }
        lock(this)
        {
          this.contents = buffer;
          this.messageOffset = start;
          this.tableOffset = tableOffset;
          this.dataOffset = dataOffset;
          this.length = offset - start;
          this.oTable = oTable;
          this.choiceCache = null;
          this.sharedContents = false;
          this.changes = atypicalChanges = false;
        }
      }
      if (map.firstOrdinary == -1)
        return this.length; // total consumed
      return GetAbsoluteOffset(map.firstOrdinary) - messageOffset;
    }
    /// <summary>
    /// When bytes exist, it returns the contents array itself, marked shared, after moving the
    /// message to offset 0. Otherwise it fills a new array of length bytes with the DMF or normal
    /// encoding, as the schema requires.
    /// </summary>
    public Byte[] ToByteArray(int length)
    {
      Byte[] buffer = null;
      if (contents != null)
      {
        if (length < this.length)
          throw new System.InvalidOperationException();
        lock(this)
        {// Don't want to lint a longer array than necessary
          // Reallocation copies just this message's bytes into an exact-size array starting at 0.
          if (messageOffset != 0)
            ReallocateInternal(0);
        }
        this.sharedContents = true;
        buffer = this.contents;
      }
      else
      {
        buffer = new byte[length];
        if (schema.IsDMF)
          ToDMFByteArray(buffer, 0, length);
        else
          ToByteArray(buffer, 0, length);
      }
      return buffer;
    }
    private int WriteObject(Object val, JSField fieldDef, Byte[] buffer, int offset)
    {
      if (val == nullIndicator)
        return fieldDef.EncodeValue(buffer, offset, null, indirect, master);
      else
        return fieldDef.EncodeValue(buffer, offset, val, indirect, master);
    }
    private int WriteDMFObject(Object val, JSField fieldDef, Byte[] buffer, int offset)
    {
      if (val == nullIndicator)
        return fieldDef.EncodeDMFValue(buffer, offset, null, indirect, master);
      else
        return fieldDef.EncodeDMFValue(buffer, offset, val, indirect, master);
    }
    public JMFNativePart NewNativePart(JMFSchema schema)
    {
      return new JSMessageImpl((JSchema)schema);
    }
    /// <summary>
    /// Routes by accessor range. Example with 5 fields, 2 variants and 3 boxes: accessor 2 reads
    /// field 2, or its box tuple when boxTupleMap has an entry. Accessor 6 returns the case of
    /// variant 1, and accessor 8 returns boxed value 1.
    /// </summary>
    public override Object GetValue(int accessor)
    {
      if (accessor < cacheSize)
      { // Field in message schema
        if (boxTupleMap[accessor] == null)
          return base.GetValue(accessor);
        else
          return boxManager.GetBoxedTupleLValue(boxTupleMap[accessor][0]);
      }
      else if (accessor < firstBoxed)
        return GetCase(accessor - cacheSize);
      else if (accessor < accessorLimit)
        return boxManager.GetBoxedLValue(accessor - firstBoxed);
      else
        throw new System.IndexOutOfRangeException();
    }
    /// <summary>
    /// Variant accessors take any IConvertible and set the case to its Int32 value, which can
    /// reshape the message through SetCase.
    /// </summary>
    public override void SetValue(int accessor, Object val)
    {
      if (accessor < cacheSize)
      {
        if (boxTupleMap[accessor] == null)
          base.SetValue(accessor, val);
        else
          boxManager.SetBoxedTupleValue(boxTupleMap[accessor][0], val);
      }
      else if (accessor < firstBoxed)
        SetCase(accessor - cacheSize, ((System.IConvertible)val).ToInt32(null));
      else if (accessor < accessorLimit)
        boxManager.SetBoxedValue(accessor - firstBoxed, val);
      else
        throw new System.IndexOutOfRangeException();
    }
    /// <summary>
    /// Only the variant range is handled here; every other accessor, including those beyond
    /// accessorLimit, goes to the base class.
    /// </summary>
    public override int GetInt(int accessor)
    {
      if (accessor < cacheSize || accessor >= firstBoxed)
        return base.GetInt(accessor);
      else
        return GetCase(accessor - cacheSize);
    }
    public override void SetInt(int accessor, int val)
    {
      if (accessor < cacheSize || accessor >= firstBoxed)
        base.SetInt(accessor, val);
      else
        SetCase(accessor - cacheSize, val);
    }
    /// <summary>
    /// A variant is present when a case is chosen (case &gt; -1); a box is present when the field
    /// holding it is.
    /// </summary>
    public override Boolean IsPresent(int accessor)
    {
      if (accessor < cacheSize)
        return base.IsPresent(accessor);
      else if (accessor < firstBoxed)
        return GetCase(accessor - cacheSize) > -1;
      else if (accessor < accessorLimit)
        return base.IsPresent(boxManager.GetBoxAccessor(accessor - firstBoxed));
      else
        throw new System.IndexOutOfRangeException();
    }
    /// <summary>
    /// Stores the new list through SetValue, so the usual accessor routing applies.
    /// </summary>
    public new JMFList CreateBoxList(int accessor, Object val)
    {
      JSVariant f = (JSVariant)fields[accessor];
      JSVaryingListImpl l = new JSVaryingListImpl( f, val, f.Indirection, this);
      SetValue(accessor, l);
      return l;
    }
    /// <summary>
    /// Unlike CreateBoxList, it unassembles and stores through the base class directly, bypassing
    /// the boxTupleMap routing in SetValue.
    /// </summary>
    public JMFList CreateTupleBox(int accessor, Object val)
    {
      JSTuple f = (JSTuple)fields[accessor];
      JSVaryingListImpl l = new JSVaryingListImpl( f, val, f.Indirection, this);
      base.Unassemble();
      base.SetValue(accessor, l);
      return l;
    }
    /// <summary>
    /// Copies the message into a private array of exactly length bytes and rebases all offsets to
    /// 0. It returns offset relative to the old message start; for example, messageOffset 100 and
    /// offset 130 give 30.
    /// </summary>
    protected override int ReallocateInternal(int offset)
    {
      byte[] oldContents = contents;
      int oldOffset = messageOffset;
      contents = new byte[length];
      Array.Copy(oldContents, messageOffset, contents, 0, length);
      tableOffset -= messageOffset;
      dataOffset -= messageOffset;
      messageOffset = 0;
      reallocated = true;
      // -1 tells ReallocatedInternal not to shift this message's own offsets again, only to update
      // children.
      ReallocatedInternal(contents, -1);
      return offset - oldOffset;
    }
    /// <summary>
    /// Resizes varying field index, whose 4 bytes at offset are followed by an oldLen-byte value,
    /// to newLen. The new array holds the header, the rewritten table, the data before the field
    /// and the moved tail; the caller writes the field bytes. Example: length 100, field at 60, 10
    /// to 14 gives tailLen 26, length 104, tail at 78..103.
    /// </summary>
    protected override int ReallocateInternal(int index, int offset, int oldLen, int newLen)
    {
      // Each table entry after this field's own index marks a later boundary and moves by the size
      // change.
      int o = map.fields[index].offsetIndex + 1;
      while (o < oTable.Length)
        oTable[o++] += newLen - oldLen;
      // Bytes after the old field up to the end of the message; zero or less when the field is
      // last.
      int tailLen = messageOffset + length - offset - 4 - oldLen;
      byte[] oldBytes = contents;
      int oldMsgOffset = messageOffset;
      int oldData = dataOffset;
      int oldTable = tableOffset;
      this.length += newLen - oldLen;
      contents = new byte[length];
      messageOffset = 0;
      // The table is rewritten at its old relative position, and dataOffset then advances past it
      // to the new data start.
      tableOffset = dataOffset = oldTable - oldMsgOffset;
      Array.Copy(oldBytes, oldMsgOffset, contents, 0, tableOffset);
      for (int i = 0; i < oTable.Length; i++)
      {
        ArrayUtil.WriteInt(contents, dataOffset, oTable[i]);
        dataOffset += 4;
      }
      Array.Copy(oldBytes, oldData, contents, dataOffset, offset - oldData);
      if (tailLen > 0)
        Array.Copy(oldBytes, offset + 4 + oldLen, contents, length - tailLen, tailLen);
      reallocated = true;
      sharedContents = false;
      ReallocatedInternal(contents, -1);
      return offset - oldMsgOffset;
    }
    /// <summary>
    /// A real newOffset means the message now sits in a parent's new array: it starts 16 bytes past
    /// newOffset, and the table and data move by the same amount. Each cached child message is then
    /// told its new absolute position. Children of fields absent from the map throw, and those are
    /// skipped.
    /// </summary>
    protected override internal void ReallocatedInternal(Byte[] newContents, int newOffset)
    {
      if (newOffset != -1)
      {
        if (contents != null)
        {
          int oldMessageOffset = messageOffset;
          contents = newContents;
          messageOffset = newOffset + 16;
          tableOffset = messageOffset + tableOffset - oldMessageOffset;
          dataOffset = messageOffset + dataOffset - oldMessageOffset;
          reallocated = true;
          sharedContents = false;
        }
      }
      if (cache != null)
        for (int i = 0; i < cache.Length; i++)
        {
          try
          {
            Object child = cache[i];
            if (child != null && child is JSMessageData)
              ((JSMessageData)child).Reallocated(newContents, GetAbsoluteOffset(i));
          }
          catch (JMFUninitializedAccessException){} // Intentionally ignored
        }
    }
    /// <summary>
    /// A decoded message already on that choice is left alone. Otherwise the layout is dropped so
    /// it can be rebuilt from choiceCache; then the enclosing cases are chosen and stale caches
    /// cleared.
    /// </summary>
    private void SetCase(int varIndex, int choice)
    {
      if (contents != null)
      {
        if (map.choiceCodes[varIndex] == choice)
          return;
        Unassemble();
      }
      else
      {
        if (choiceCache == null)
          MakeChoiceCache();
        map = null;
      }
      if (SetCaseChain(varIndex, choice ))
        UnsetCachesByCases();
    }
    /// <summary>
    /// Returns true when something changed that could leave stale caches: an enclosing choice
    /// changed, or this variant had another choice before. Going from -1 to a choice with unchanged
    /// ancestors returns false.
    /// </summary>
    private bool SetCaseChain(int varIndex, int choiceIndex)
    {
      if (choiceCache[varIndex] == choiceIndex)
        return false;
      int prev = choiceCache[varIndex];
      choiceCache[varIndex] = choiceIndex;
      if (SetDominatingCases(variants[varIndex]))
        return true;
      return prev != -1;
    }
    /// <summary>
    /// False when field lies inside no variant; otherwise its case is chosen in the parent variant,
    /// recursing upward.
    /// </summary>
    private bool SetDominatingCases (JSType field)
    {
      field = FindDominatingCase(field);
      JSVariant p = field == null ? null : (JSVariant)field.Parent;
      if (p == null)
        return false;
      return SetCaseChain(p.Index, field.SiblingPosition);
    }
    /// <summary>
    /// The choice cache is built from the map before the map is dropped, so current choices survive
    /// the switch to the cache form.
    /// </summary>
    public override void Unassemble()
    {
      if (contents == null)
        return;
      base.Unassemble();
      oTable = null;
      MakeChoiceCache();
      map = null;
      master.InvalidateSchemaCache();
      changes = atypicalChanges = true;
    }
    /// <summary>
    /// Copies the map's choice codes when a map exists; otherwise every variant starts at -1.
    /// </summary>
    private void MakeChoiceCache()
    {
      choiceCache = new int[variants.Length];
      if (map == null)
      {
        for (int i = 0; i < choiceCache.Length; i++)
          choiceCache[i] = -1;
      }
      else
      {
        for (int i = 0; i < choiceCache.Length; i++)
          choiceCache[i] = map.choiceCodes[i];
      }
    }
    /// <summary>
    /// The map wins when assembled, then choiceCache; -1 when neither exists.
    /// </summary>
    private int GetCase(int varIndex)
    {
      if (map != null)
        return map.choiceCodes[varIndex];
      if (choiceCache == null)
        return -1;
      return choiceCache[varIndex];
    }
    public JMFMessage Copy()
    {
      return (JSMessageImpl)GetCopy();
    }
    /// <summary>
    /// Under a lock, builds the copy, lets LazyCopy take over cached values, and makes the copy its
    /// own master; this instance's box manager is reset too.
    /// </summary>
    protected override JSMessageData GetCopyInternal()
    {
      lock(this)
      {
        JSMessageImpl result = new JSMessageImpl(this);
        result.LazyCopy(this);
        result.master = result;
        if (boxManager != null)
          boxManager.Reset();
        return result;
      }
    }
    public Boolean ATypicalChanges
    {
      get {  return atypicalChanges; }
    }
    public Boolean IsChanged
    {
      get { return changes; }
    }
    protected internal override void SetChanged()
    {
      // Root will always be a message impl
      parent.Changed(this);
    }
    /// <summary>
    /// Only the master tracks changes; other messages pass the call to the base class. A change is
    /// typical only when child is a cache entry before firstOrdinary, or any entry when it is -1.
    /// Anything else sets atypicalChanges, which stays set until the message is encoded again.
    /// </summary>
    public override void Changed(JSMessageData child)
    {
      if (master != this)
      {
        base.Changed(child);
        return;
      }
      changes = true;
      if (!atypicalChanges)
      { // Need to check whether or not it's a "typical" child
        int limit = map.firstOrdinary;
        if (limit == -1)
          limit = this.cache.Length; // compare all caches
        for (int i = 0; i < limit; i++)
        {
          if (child == cache[i])
            return; // typical change
        }
        atypicalChanges = true;
      }
    }
  }
}
