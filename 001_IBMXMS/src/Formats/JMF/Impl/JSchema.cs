/*
 * Builds a schema either from a type tree or from its serialized bytes, numbers its fields and
 * variants into one flat accessor space, and identifies it by a 64-bit hash of the serialized
 * bytes. Initialize sets things up in order: Number collects fields and variants, boxing each
 * variant or tuple field fills the boxed table, and SetAccessors assigns accessors. The ID comes
 * last because it hashes serialForm, which is built from the tree at that point if it is absent.
 * Accessors run through fields first, then variants, then boxed entries, and GetFieldDef and
 * AccessorCount rely on that layout. Slash-separated paths with "[n]" segments map to and from
 * accessors, and each schema keeps its own compatibility maps and interpreter caches.
 */
using System;
using System.Collections;
using System.Text;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    public class JSchema : JMFSchema, HashedArray.Element
    {
        /// <summary>
        /// Used as the version for schemas built from a tree; a schema parsed from bytes replaces
        /// it with the count read after its name.
        /// </summary>
        public const int VERSION = 1;
        int version;
        /// <summary>
        /// Equals compares these bytes one by one, and schemaID is their hash, so schemas that are
        /// equal also share an ID and a hash code.
        /// </summary>
        byte[] serialForm;
        string name;
        long schemaID;
        object schemaLongID;
        JSType jsTypeTree;
        JSField[] fields;
        JSVariant[] variants;
        /// <summary>
        /// One pair for each boxed accessor: the index in fields of the containing variant or tuple
        /// field, then the accessor inside that field's box schema.
        /// </summary>
        int[][] boxed;
        /// <summary>
        /// Indexed by encoding version minus one, and created on first store with
        /// JMFRegistryFactory.JMFEncodingVersion slots.
        /// </summary>
        object[] interpCache;

        private const int COMP_MAP_BUCKETS = 23;
        /// <summary>
        /// Keyed by the ID of the accessing schema. It stays null until a map is parsed from bytes
        /// or first requested.
        /// </summary>
        HashedArray compMaps;
        // Contains a 2-tuple of the
        // box start and end.
        int[][] boxTupleMap;
        /// <summary>
        /// Selects DMF handling: fields are appended without priority ordering, a repeated tuple is
        /// coded as one list field, and the serialized form uses the DMF layout.
        /// </summary>
        bool isDMF;


        /// <summary>
        /// No serialized form is given, so Initialize builds one from the tree before hashing it.
        /// </summary>
        public JSchema(JSType root,
                       bool isDMF)
        {
            this.isDMF = isDMF;
            InitBlock();
            jsTypeTree = root;
            Initialize(new Hashtable());
        }

        public JSchema(byte[] frame,
                       bool isDMF)
            : this(frame, 0, frame.Length, isDMF)
        {
            InitBlock();
        }

        /// <summary>
        /// Reads a 2-byte name length, the UTF-8 name, a count kept as version and the type tree.
        /// It then reads compatibility maps, each preceded by its length, until offset + length.
        /// </summary>
        public JSchema(byte[] frame, int offset, int length, bool isDMF)
        {
            this.isDMF = isDMF;
            InitBlock();

            // Keeping a copy of the input means the ID methods skip rebuilding and hash exactly
            // these bytes.
            serialForm = new byte[length];
            Array.Copy(frame, offset, serialForm, 0, length);

            int nameLength = (int)ArrayUtil.ReadShort(frame, offset);
            // The shared encoder throws on invalid UTF-8, and that error is reported and rethrown
            // as ArgumentException.
            try
            {
                name = utf8Encoding_.GetString(frame, offset + 2, nameLength);
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSchema.Initialize", "XMS_JMF_3", this);
                throw new ArgumentException("UTF Data Format Exception", e);
            }

            // Read cursor shared with the JSType readers: element 0 is the next position and moves
            // forward as they read, and element 1 is the exclusive end.
            int[] boundry = new int[2];
            boundry[0] = offset + 2 + nameLength;
            boundry[1] = offset + length;

            version = JSType.GetCount(frame, boundry, isDMF);
            jsTypeTree = JSType.CreateJSType(frame, boundry, isDMF);

            // The loop itself adds each map's length to the cursor, since CompatibilityMap is
            // handed a fixed start and length. Without that step the same bytes would be read
            // again.
            while (boundry[0] < boundry[1])
            {
                int mapLength = JSType.GetCount(frame, boundry, isDMF);

                CompatibilityMap map = new CompatibilityMap(frame, boundry[0], mapLength, isDMF);
                boundry[0] += mapLength;
                if (compMaps == null)
                {
                    compMaps = new HashedArray(COMP_MAP_BUCKETS, 2);
                }
                compMaps.Set(map);
            }
            // serialForm is already set here, so Initialize only hashes it and does not rebuild
            // it.
            Initialize(new Hashtable());
        }

        /// <summary>
        /// The context is passed on through Number and the Box calls to nested schema construction,
        /// and this schema is entered in it before that work starts.
        /// </summary>
        internal JSchema(JSType root, IDictionary context, bool isDMF)
        {
            this.isDMF = isDMF;
            InitBlock();

            jsTypeTree = root;
            Initialize(context);
        }

        /// <summary>
        /// Decodes the flat accessor space. For example, with 5 fields, 2 variants and 3 boxed
        /// entries, accessor 3 is fields[3], 6 is variants[1] and 8 is boxed[1]; 10 and above, or
        /// any negative value, give null. A boxed entry is resolved in the box schema of its
        /// containing field, using the accessor stored inside that box.
        /// </summary>
        public virtual JMFFieldDef GetFieldDef(int accessor)
        {
            if (accessor < 0)
            {
                return null;
            }
            if (accessor < fields.Length)
            {
                return fields[accessor];
            }
            accessor -= fields.Length;
            if (accessor < variants.Length)
            {
                return variants[accessor];
            }
            accessor -= variants.Length;
            if (accessor >= boxed.Length)
            {
                return null;
            }
            JSVariant var = (JSVariant)(object)fields[boxed[accessor][0]];
            return var.Boxed.GetFieldDef(boxed[accessor][1]);
        }

        public virtual byte[] ToByteArray()
        {
            return serialForm;
        }

        /// <summary>
        /// version counts from 1, so version 1 uses slot 0.
        /// </summary>
        public virtual void SetInterpreterCache(int version, Object toCache)
        {
            if (interpCache == null)
            {
                interpCache = new Object[JMFRegistryFactory.JMFEncodingVersion];
            }
            interpCache[version - 1] = toCache;
        }

        /// <summary>
        /// Returns null when nothing has been cached yet or when version is above the number of
        /// slots.
        /// </summary>
        public virtual Object GetInterpreterCache(int version)
        {
            if (interpCache != null && version <= interpCache.Length)
            {
                return interpCache[version - 1];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps the low 32 bits of the ID. Since the ID is a hash of serialForm, schemas that
        /// Equals treats as equal get the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)schemaID;
        }

        /// <summary>
        /// Equality depends on the serialized bytes, not on reference identity or on the ID.
        /// </summary>
        public override bool Equals(Object o)
        {
            if (o == this)
            {
                return true;
            }
            if (!(o is JSchema))
            {
                return false;
            }
            JSchema that = (JSchema)o;
            if (that.serialForm.Length != this.serialForm.Length)
            {
                return false;
            }
            for (int i = 0; i < this.serialForm.Length; i++)
            {
                if (that.serialForm[i] != this.serialForm[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks up the map for the accessing schema's ID. On a miss it builds one from the access
        /// schema and this schema, then stores it so that later calls reuse it.
        /// </summary>
        internal virtual CompatibilityMap GetCompatibility(JSchema access)
        {
            CompatibilityMap map = null;
            if (compMaps == null)
            {
                compMaps = new HashedArray(COMP_MAP_BUCKETS, 2);
            }
            else
            {
                map = (CompatibilityMap)(object)(compMaps.Get(access.ID));
            }
            if (map != null)
            {
                return map;
            }
            map = new CompatibilityMap(access, this);
            compMaps.Set(map);
            return map;
        }

        /// <summary>
        /// Walks a slash-separated path from the root, looking past repeated wrappers at each step,
        /// and a segment such as "[2]" selects by position. For example, "a/[1]" finds the child
        /// named a, then that child's second field or case. A null name is treated as empty, which
        /// still gives one empty segment to match. A variant that has a box returns the result of
        /// its box schema for an empty name. Any other variant, an unknown step, or a type that is
        /// not a field gives -1.
        /// </summary>
        public virtual int GetAccessor(string name)
        {
            if (name == null)
            {
                name = "";
            }
            IEnumerator iter = name.Split(new char[] { '/' }, StringSplitOptions.None).GetEnumerator();
            JMFType child = GetEffectiveType(jsTypeTree);
            // The loop ends as soon as a step finds nothing, leaving child null.
            while (child != null && iter.MoveNext())
            {
                String segment = (String)iter.Current;
                child = FindChild(GetEffectiveType(child), segment);
            }

            JSVariant customerVariant = child as JSVariant;
            if (customerVariant != null
                && customerVariant.Boxed != null)
            {
                return customerVariant.Boxed.GetAccessor("");
            }
            else if (child is JSField)
            {
                return ((JSField)child).Accessor;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Removes any depth of repeated wrappers, so an array of arrays of a tuple gives the
        /// tuple.
        /// </summary>
        private JMFType GetEffectiveType(JMFType start)
        {
            JSRepeated rep = start as JSRepeated;
            while (rep != null)
            {
                start = rep.ItemType;
                rep = start as JSRepeated;
            }
            return start;
        }

        private JMFType FindChild(JMFType start,
                                  String segment)
        {
            // Primitive, dynamic and enum types have no children to step into.
            if (start is JSPrimitive
                || start is JSDynamic
                || start is JSEnum)
            {
                return null;
            }
            if (segment.Length > 0 && segment[0] == '[')
            {
                // The first and last characters are dropped before int.Parse, so "[12]" gives 12,
                // and a segment whose middle is not a number throws FormatException.
                int index = int.Parse(segment.Substring(1, (segment.Length - 2)));
                return FindChildByIndex(start, index);
            }
            if (start is JSVariant)
            {
                return FindVariantChildByName((JSVariant)start,
                                                segment);
            }
            // Every kind not handled above is treated as a tuple.
            return FindTupleChildByName((JSTuple)start,
                                        segment);
        }

        private JMFType FindChildByIndex(JMFType start,
                                          int index)
        {
            // A negative or too-large position gives null instead of throwing.
            if (index < 0)
            {
                return null;
            }
            JSVariant var = start as JSVariant;
            int boundry;
            if (var != null)
            {
                boundry = var.CaseCount;
                if (index >= boundry)
                {
                    return null;
                }
                return GetEffectiveType(var.GetCase(index));
            }
            else
            {
                JSTuple tup = (JSTuple)start;
                boundry = tup.FieldCount;
                if (index >= boundry)
                {
                    return null;
                }
                return GetEffectiveType(tup.GetField(index));
            }
        }

        private JMFType FindVariantChildByName(JSVariant var,
                                                 String name)
        {
            // Returns the first case whose feature name matches exactly. Unnamed cases are
            // skipped, and null comes back when no case matches.
            for (int var_idx = 0; var_idx < var.CaseCount; var_idx++)
            {
                JMFType child = GetEffectiveType(var.GetCase(var_idx));
                String cname = child.FeatureName;
                if (cname != null &&
                    cname.Equals(name))
                {
                    return child;
                }
            }
            return null;
        }

        private JMFType FindTupleChildByName(JSTuple tup,
                                               String name)
        {
            // Returns the first field whose feature name matches exactly, ignoring unnamed fields,
            // as the variant search does.
            for (int fld_idx = 0; fld_idx < tup.FieldCount; fld_idx++)
            {
                JMFType child = GetEffectiveType(tup.GetField(fld_idx));
                String cname = child.FeatureName;
                if (cname != null &&
                    cname.Equals(name))
                {
                    return child;
                }
            }
            return null;
        }


        /// <summary>
        /// Gives the matching case's position in the variant, counted at the outermost repeated
        /// wrapper. It gives -1 when the accessor is not a variant or when no case has that name.
        /// </summary>
        public virtual int GetCaseIndex(int accessor,
                                        String name)
        {
            JMFFieldDef fieldDef = GetFieldDef(accessor);
            if (!(fieldDef is JSVariant))
            {
                return -1;
            }
            JMFType child = FindVariantChildByName((JSVariant)fieldDef, name);
            if (child != null)
            {
                return GetEffectiveSiblingPosition(child);
            }
            return -1;
        }

        /// <summary>
        /// A variant that has a box has no path of its own and gives null, as does an accessor
        /// outside the accessor space.
        /// </summary>
        public virtual String GetPathName(int accessor)
        {
            JMFFieldDef child = GetFieldDef(accessor);
            if (child == null)
            {
                return null;
            }
            if (child is JSVariant
                && ((JSVariant)child).Boxed != null)
            {
                return null;
            }
            return GetPathName((JMFType)child);
        }


        /// <summary>
        /// Builds the path recursively from the root, skipping repeated wrappers, and a variant
        /// that was boxed is named by its BoxedBy type. An unnamed step becomes "[n]" with its
        /// sibling position. For example, a field x inside the unnamed second field of the root
        /// gives "[1]/x", and the root itself gives "".
        /// </summary>
        public virtual String GetPathName(JMFType type)
        {
            JSVariant var = type as JSVariant;
            if (var != null)
            {
                JMFType boxedBy = var.BoxedBy;
                if (boxedBy != null)
                {
                    type = boxedBy;
                }
            }
            JMFType parent = type.Parent;
            while (parent is JSRepeated)
            {
                parent = parent.Parent;
            }
            if (parent == null)
            {
                return "";
            }
            String pathName = GetPathName(parent);
            if (type is JSRepeated)
            {
                return pathName;
            }
            String segment = type.FeatureName;
            if (segment == null)
            {
                segment = "[" + GetEffectiveSiblingPosition(type).ToString() + "]";
            }

            if (pathName.Length > 0)
            {
                return pathName + "/" + segment;
            }
            return segment;
        }

        /// <summary>
        /// Moves up through repeated parents, so the position returned is that of the outermost
        /// wrapper within its real parent.
        /// </summary>
        private int GetEffectiveSiblingPosition(JMFType child)
        {
            JMFType parent = child.Parent;
            while (parent is JSRepeated)
            {
                child = parent;
                parent = child.Parent;
            }
            return child.SiblingPosition;
        }

        /// <summary>
        /// Registers this schema for its tree in context first, replacing any earlier entry, so the
        /// entry is in place while nested schemas are built.
        /// </summary>
        void Initialize(IDictionary context)
        {
            if (context.Contains(jsTypeTree))
            {
                context[jsTypeTree] = this;
            }
            else
            {
                context.Add(jsTypeTree, this);
            }

            ArrayList tmpFields = new ArrayList();
            ArrayList tmpVariants = new ArrayList();
            // Number fills both lists in tree order, except that JMF fields are kept sorted by
            // priority.
            Number(jsTypeTree, context, false, 0, tmpFields, tmpVariants);
            fields = (JSField[])tmpFields.ToArray(typeof(JSField));
            variants = (JSVariant[])tmpVariants.ToArray(typeof(JSVariant));

            // set up the boxed accessors (pairs of the containing field's accessor
            // and the accessor within its box)
            int totalBoxedCount = 0;
            // The first pass boxes every variant and tuple field and adds up their accessor counts
            // to size boxed exactly. The second pass then only writes entries into that array.
            for (int i = 0; i < fields.Length; i++)
            {
                JSVariant var = fields[i] as JSVariant;
                if (var != null)
                {
                    totalBoxedCount += var.Box(context).AccessorCount;
                }
                else
                {
                    JSTuple tup = fields[i] as JSTuple;
                    if (tup != null)
                    {
                        totalBoxedCount += tup.Box(context).AccessorCount;
                    }
                }
            }
            boxed = new int[totalBoxedCount][];
            int boxedSoFar = 0;
            // For each tuple box, which box accessor are
            // its members?
            boxTupleMap = new int[fields.Length][];
            // The second pass writes pairs in field order, so the entries for one field are
            // contiguous. For example, a variant at field 2 with 3 box accessors, followed by a
            // tuple at field 4 with 2, gives (2,0), (2,1), (2,2), (4,0), (4,1), and boxTupleMap[4]
            // = {3,5} with the end exclusive.
            for (int i = 0; i < fields.Length; i++)
            {
                JSVariant var = fields[i] as JSVariant;
                if (var != null)
                {
                    for (int a = 0; a < var.Boxed.AccessorCount; a++)
                    {
                        boxed[boxedSoFar] = new int[2];
                        boxed[boxedSoFar][0] = i;
                        boxed[boxedSoFar][1] = a;
                        boxedSoFar++;
                    }
                }
                else
                {
                    JSTuple tup = fields[i] as JSTuple;
                    if (tup != null)
                    {
                        // Only a tuple whose box has accessors gets a range; every other entry of
                        // boxTupleMap stays null.
                        if (tup.Boxed.AccessorCount > 0)
                        {
                            boxTupleMap[i] = new int[2];
                            boxTupleMap[i][0] = boxedSoFar;
                            boxTupleMap[i][1] = boxedSoFar + tup.Boxed.AccessorCount;
                        }
                        for (int a = 0; a < tup.Boxed.AccessorCount; a++)
                        {
                            boxed[boxedSoFar] = new int[2];
                            boxed[boxedSoFar][0] = i;
                            boxed[boxedSoFar][1] = a;
                            boxedSoFar++;
                        }
                    }
                }
            }

            // Accessors are assigned only once fields, variants and the box schemas exist. The ID
            // is computed last, after the tree's multi-choice counts have been set.
            SetAccessors(0, this);
            jsTypeTree.SetMultiChoiceCount();
            if (isDMF)
            {
                ComputeDMFSchemaID();
            }
            else
            {
                ComputeJMFSchemaID();
            }
        }



        /// <summary>
        /// Recursive walk in which arrayCount counts the repeated levels above the node. Inside a
        /// repeated item (boxVariant true) a variant becomes a single field. Elsewhere a variant is
        /// recorded with its index, and its cases are numbered with the same arrayCount.
        /// </summary>
        void Number(JSType node,
                    IDictionary context,
                    bool boxVariant,
                    int arrayCount,
                    ArrayList tmpFields,
                    ArrayList tmpVariants)
        {
            // A field under repeated levels gets a list coder one level shallower than arrayCount:
            // a primitive inside two nested repeated types has arrayCount 2 and gets
            // JSListCoder(1, ...).
            if (node is JSField && arrayCount > 0)
            {
                ((JSField)node).SetCoder(new JSListCoder(arrayCount - 1,
                                                         (JSField)node));
            }
            if (node is JSPrimitive || node is JSEnum)
            {
                InsertField(tmpFields, (JSField)node);
                return;
            }
            if (node is JSDynamic)
            {
                // A dynamic field is also asked for its expected schema, using the shared context
                // and this schema's DMF setting.
                InsertField(tmpFields, (JSField)node);
                ((JSDynamic)node).GetExpectedSchema(context, isDMF);
                return;
            }
            if (node is JSVariant)
            {
                if (boxVariant)
                {
                    InsertField(tmpFields, (JSField)node);
                }
                else
                {
                    JSVariant var = (JSVariant)node;
                    var.SetIndex(tmpVariants.Count);
                    tmpVariants.Add(var);
                    for (int i = 0; i < var.CaseCount; i++)
                    {
                        Number((JSType)(var.GetCase(i)),
                                        context,
                                        false,
                                        arrayCount,
                                        tmpFields,
                                        tmpVariants);
                    }
                }
                return;
            }
            if (node is JSRepeated)
            {
                JSRepeated rep = (JSRepeated)node;
                // Under DMF a repeated tuple becomes one field with a list coder at the current
                // depth, and its members are not numbered separately.
                if (isDMF == true && rep.ItemType is JSTuple)
                {
                    ((JSField)rep.ItemType).SetCoder(new JSListCoder(arrayCount, (JSField)rep.ItemType));
                    InsertField(tmpFields, (JSField)rep.ItemType);
                }
                else
                {
                    Number((JSType)(rep.ItemType),
                            context,
                            true,
                            arrayCount + 1,
                            tmpFields,
                            tmpVariants);
                }
                return;
            }

            // Any remaining node is treated as a tuple. boxVariant is passed down unchanged, so
            // variants among the tuple's members inside a repeated item also become single fields.
            JSTuple tup = (JSTuple)node;
            for (int j = 0; j < tup.FieldCount; j++)
            {
                Number((JSType)(tup.GetField(j)),
                        context,
                        boxVariant,
                        arrayCount,
                        tmpFields,
                        tmpVariants);
            }
        }

        /// <summary>
        /// For JMF a field is inserted before the first field of strictly higher priority, so equal
        /// priorities keep arrival order. For example, with priorities [1,3,3] a new 3 goes at the
        /// end and a new 2 goes at index 1.
        /// </summary>
        private void InsertField(ArrayList Fields, JSField Field)
        {
            // If we are DMF, do a simple append and bail. Order doesn't matter in DMF.
            if (!isDMF)
            {
                int p = Field.Priority;
                for (int i = 0; i < Fields.Count; i++)
                {
                    if (((JSField)Fields[i]).Priority > p)
                    {
                        Fields.Insert(i, Field);
                        return;
                    }
                }
            }
            Fields.Add(Field);
        }

        void SetAccessors(int bias, JMFSchema schema)
        {
            // Box schema accessors begin after all fields and variants of this level. Each
            // variant's box moves the start on by that box's accessor count, so the ranges of
            // consecutive boxes do not overlap.
            int boxAccBias = bias + fields.Length + variants.Length;
            for (int i = 0; i < fields.Length; i++)
            {
                JSField field = fields[i];
                JSVariant var = field as JSVariant;
                if (var != null)
                {
                    // JSchema for the variant itself is a boxed variant type (the cust view)
                    JSchema boxed = (JSchema)var.Boxed;
                    // The box schema is numbered against the outer schema passed down, so its
                    // accessors are recorded for the top schema as well.
                    boxed.SetAccessors(boxAccBias, schema);

                    // The JMFType within that JSchema is an alternating sequence of varnat
                    // and box list types... we need to pull up to the variant type itself
                    JSVariant boxedVar = (JSVariant)boxed.JMFType;
                    // The variant gets its accessor in the box schema and in the outer schema,
                    // plus a box accessor at its field position.
                    var.SetAccessor(boxedVar.GetAccessor(boxed), boxed);
                    var.SetAccessor(boxedVar.GetAccessor(schema), schema);
                    var.SetBoxAccessor(i + bias, schema);
                    boxAccBias += boxed.AccessorCount;
                }
                else if (field is JSTuple)
                {
                    ((JSTuple)field).SetAccessor(i + bias, schema);
                }
                else
                {
                    field.SetAccessor(i + bias, schema);
                }
            }
            for (int i = 0; i < variants.Length; i++)
            {
                // Variants are numbered directly after the fields at the same bias, which matches
                // the order GetFieldDef decodes.
                variants[i].SetAccessor(i + bias + fields.Length, schema);
            }
        }

        private void InitBlock()
        {
            version = VERSION;
        }

        public bool IsDMF
        {
            get
            {
                return this.isDMF;
            }
        }

        /// <summary>
        /// Same three-part layout that GetFieldDef walks: fields, then variants, then boxed
        /// entries.
        /// </summary>
        public virtual int AccessorCount
        {
            get
            {
                return fields.Length + variants.Length + boxed.Length;
            }
        }

        internal virtual JSField[] Fields
        {
            get
            {
                return fields;
            }
        }

        internal virtual JSVariant[] Variants
        {
            get
            {
                return variants;
            }
        }

        // Gets a 2-D int array. For each element in the outer array:
        // * The first element identifies the variant field
        // * The second element identifies which box accessor is being manipulated
        public virtual int[][] Boxed
        {
            get
            {
                return boxed;
            }
        }

        public virtual int[][] BoxTupleMap
        {
            get
            {
                return boxTupleMap;
            }
        }


        public virtual JMFType JMFType
        {
            get
            {
                return jsTypeTree;
            }
        }

        public virtual long ID
        {
            get
            {
                return schemaID;
            }
        }

        /// <summary>
        /// Builds the JMF serialized form only when none exists: a 2-byte UTF-8 name length, the
        /// name bytes, 2 bytes reserved for the version count, then the encoded type tree. For
        /// example, name "ab" and a 10-byte tree encoding give 2 + 2 + 2 + 10 = 16 bytes.
        /// </summary>
        void ComputeJMFSchemaID()
        {
            if (serialForm == null)
            {
                name = jsTypeTree.FeatureName;
                if (name == null)
                {
                    name = "";
                }
                try
                {
                    // The strict encoder throws on a name that is not valid Unicode, for example
                    // one with an unpaired surrogate, and the catch below rethrows that as
                    // ArgumentException.
                    int nameBytes = utf8Encoding_.GetByteCount(name);
                    serialForm = new byte[2 + nameBytes + 2 + jsTypeTree.EncodedTypeLength()];
                    ArrayUtil.WriteShort(serialForm, 0, (short)nameBytes);
                    utf8Encoding_.GetBytes(name, 0, name.Length, serialForm, 2);
                    int[] tmpIntArray = new int[2];
                    tmpIntArray[0] = 2 + nameBytes;
                    tmpIntArray[1] = serialForm.Length;
                    // tmpIntArray is the write cursor: SetCount and EncodeType write from element
                    // 0, which starts just after the name, up to element 1.
                    JSType.SetCount(serialForm, tmpIntArray, version);
                    jsTypeTree.EncodeType(serialForm, tmpIntArray);
                }
                catch (Exception e)
                {
                    FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSchema.JSchema", "XMS_JMF_4", this);
                    throw new ArgumentException(null, e);
                }
            }
            // The hash covers the whole serialized form including the name, so two trees with
            // different root names get different IDs.
            schemaID = DataHash.Hash(serialForm);
            schemaLongID = (Object)schemaID;
        }

        /// <summary>
        /// The DMF form has no name-length prefix: the UTF-8 name is followed directly by the type
        /// encoding. A variant root is stored as one version byte, a case count and then each
        /// case's DMF type, while any other root is encoded whole.
        /// </summary>
        void ComputeDMFSchemaID()
        {
            if (serialForm == null)
            {
                byte[] dmfsf;
                name = jsTypeTree.FeatureName;
                if (name == null)
                {
                    name = "";
                }
                try
                {
                    int dmfformatsize;
                    if (jsTypeTree is JSVariant)
                    {
                        // Multi-JSchema format
                        JSVariant var = (JSVariant)jsTypeTree;
                        int casecount = var.CaseCount;
                        dmfformatsize = 2; // First two bytes are the version number and number of JSTypes. (8-bits each)
                        for (int i = 0; i < casecount; i++)
                        {
                            dmfformatsize += ((JSType)var.GetCase(i)).EncodedDMFTypeLength();
                        }
                    }
                    else
                    {
                        dmfformatsize = jsTypeTree.EncodedDMFTypeLength();
                    }
                    int nameBytes = utf8Encoding_.GetByteCount(name);

                    serialForm = new byte[nameBytes + dmfformatsize];
                    utf8Encoding_.GetBytes(name, 0, name.Length, serialForm, 0);

                    int[] tmpIntArray = new int[2];
                    tmpIntArray[0] = nameBytes;
                    tmpIntArray[1] = serialForm.Length;
                    if (jsTypeTree is JSVariant)
                    {
                        // Multi-JSchema format
                        JSType.SetByte(serialForm, tmpIntArray, (byte)version);
                        JSVariant var = (JSVariant)jsTypeTree;
                        int typecount = var.CaseCount;
                        JSType.SetDMFCount(serialForm, tmpIntArray, typecount);
                        for (int i = 0; i < typecount; i++)
                        {
                            ((JSType)var.GetCase(i)).EncodeDMFType(serialForm, tmpIntArray);
                        }
                    }
                    else
                    {
                        jsTypeTree.EncodeDMFType(serialForm, tmpIntArray);
                    }
                }
                catch (Exception e)
                {
                    FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSchema.JSchema", "XMS_JMF_4", this);
                    throw new ArgumentException(null, e);
                }
                dmfsf = new byte[serialForm.Length - name.Length];
                Array.Copy(serialForm, name.Length, dmfsf, 0, dmfsf.Length);
            }
            // Hashed the same way as the JMF form, so the ID again depends on every serialized
            // byte.
            schemaID = DataHash.Hash(serialForm);
            schemaLongID = (Object)schemaID;
        }

        /// <summary>
        /// Returns the ID object boxed once in the ID methods, so every read returns the same
        /// object.
        /// </summary>
        public virtual Object LongID
        {
            get
            {
                return schemaLongID;
            }
        }

        public virtual long Index
        {
            get
            {
                return schemaID;
            }
        }

        public virtual string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Strict UTF-8 without a byte-order mark that throws on invalid data, shared by all
        /// schemas for reading and writing names.
        /// </summary>
        static System.Text.UTF8Encoding utf8Encoding_ = new System.Text.UTF8Encoding(false, true);
    }
}
