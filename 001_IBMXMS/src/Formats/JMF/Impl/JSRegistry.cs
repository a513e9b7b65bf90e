/*
 * A registry, reachable through one shared static instance, that holds schemas in a HashedArray
 * keyed by schema ID, maps association objects to schemas, and maps model IDs to encapsulation
 * managers. Registration first asks IsPresent, which can reject a clashing ID or move an
 * association onto the already stored schema. RegisterAll also walks the type tree and registers
 * the expected schemas of dynamic types. Decoding goes to the interpreter table. When the access
 * and encoding schema IDs differ, the bytes are decoded with the registered encoding schema and
 * the result is wrapped in a compatibility message. The Create methods are factories for the
 * concrete JS type and schema classes.
 */
using System;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    sealed class JSRegistry : JMFRegistry
    {
        public JSRegistry()
        {
            InitBlock();
        }
        private void InitBlock()
        {
            // Clear rebuilds the schema table with these same constructor arguments, so a change
            // here has to be made there too.
            schemaTable = new HashedArray(8191, 2);
            associations = new System.Collections.Hashtable();
            // Clear never replaces this table, so registered encapsulation managers survive a
            // Clear.
            mmmgrTable = new System.Collections.Hashtable();
        }

        public static JSRegistry Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Built when the class is initialized; Instance just returns it.
        /// </summary>
        private static JSRegistry instance = new JSRegistry();

        // Array of stateless schema interpreters
        private JSchemaInterpreter[] interpTab
            = { new JSchemaInterpreterImpl() };

        // Hashtable<Long,JMFSchema>
        private HashedArray schemaTable;

        /// <summary>
        /// Maps each association object to its schema. RegisterInternal, IsPresent and Remove keep
        /// it in step with schemaTable.
        /// </summary>
        private Hashtable associations;

        internal const int JMF_ENCODING_VERSION = 1;

        /// <summary>
        /// <see cref="JMFRegistry.JMFEncodingVersion"/>
        /// </summary>
        public int JMFEncodingVersion
        {
            get { return JMF_ENCODING_VERSION; }
        }

        // Map used for pair of a DataGroup and an encapsulation manager
        private Hashtable mmmgrTable;

        /// <summary>
        /// <see cref="JMFRegistry.Register(JMFEncapsulationManager, int)" />
        /// </summary>
        public void Register(JMFEncapsulationManager mgr, int id)
        {
            // Model IDs are 1-based and stored one lower, so id 1 is key 0. Zero and negative IDs
            // throw, and registering the same ID again replaces the earlier manager.
            if (id > 0)
            {
                mmmgrTable[id - 1] = mgr;
            }
            else
            {
                throw new InvalidOperationException("Model ID cannot be negaive.");
            }
        }

        /// <summary>
        /// <see cref="JMFRegistry.Retrieve(int)" />
        /// </summary>
        public JMFEncapsulationManager Retrieve(int id)
        {
            // Hashtable returns null for a missing key, so an unregistered id gives null rather
            // than throwing.
            return (JMFEncapsulationManager)mmmgrTable[id - 1];
        }

        /// <summary>
        /// |see cref="JMFRegistry.GetInterpreter(short)"/>
        /// </summary>
        public JSchemaInterpreter GetInterpreter(short id)
        {
            // Interpreter IDs are 1-based. The table holds a single interpreter, so only id 1
            // lands inside the array.
            return interpTab[id - 1];
        }

        /// <summary>
        /// <see cref="JMFRegistry.Register(JMFSchema)" />
        /// </summary>
        public void Register(JMFSchema schema)
        {
            // Unlike RegisterAll, this does not walk into the schemas of nested dynamic types.
            if (!IsPresent(schema))
            {
                RegisterInternal(schema);
            }
        }
        private void RegisterInternal(JMFSchema schema)
        {
            // The cast requires every schema to also be a HashedArray.Element; the element's own
            // key supplies the schema ID.
            schemaTable.Set((HashedArray.Element)schema);
            object a = schema.JMFType.Association;
            if (a != null)
            {
                associations[a] = schema;
            }
        }
        private bool IsPresent(JMFSchema schema)
        {
            long id = schema.ID;
            // An ID that is already present must belong to an equal schema, otherwise the clash
            // exception is thrown. The stored instance is kept and the new one is dropped.
            JMFSchema p = (JMFSchema)schemaTable.Get(schema.ID);
            if (p != null)
            {
                if (!schema.Equals(p))
                    throw new JMFSchemaIdException("Schema id clash: id=" + id);

                object v = schema.JMFType.Association;
                object p_v = p.JMFType.Association;

                // When the new schema carries a different, non-null association, the old mapping
                // is removed. The stored type then copies the new type's associations, and the new
                // association points at the stored schema. A null new association leaves
                // everything as it was.
                if (v != p_v && v != null)
                {
                    if (p_v != null)
                        associations.Remove(p_v);
                    p.JMFType.UpdateAssociations(schema.JMFType);
                    associations[v] = p;
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// <see cref="JMFRegistry.RegisterAll(JMFSchema)" />
        /// </summary>
        public void RegisterAll(JMFSchema schema)
        {
            // The schema is stored before its dependents are walked. A schema that reaches itself
            // through a dynamic type therefore finds itself present, and the recursion stops.
            if (IsPresent(schema))
            {

                return;
            }
            RegisterInternal(schema);
            RegisterDependents(schema.JMFType);
        }
        private void RegisterDependents(JMFType type)
        {
            // Only dynamic types lead to another schema, through RegisterAll. Repeated, tuple and
            // variant types recurse inside the same type tree, and any other type adds nothing.
            JMFDynamicType dt = type as JMFDynamicType;
            if (dt != null)
            {
                JMFSchema s = dt.ExpectedSchema;
                if (s != null)
                {
                    RegisterAll(s);
                }
            }
            else
            {
                JMFRepeatedType rt = type as JMFRepeatedType;
                if (rt != null)
                {
                    RegisterDependents(rt.ItemType);
                }
                else
                {
                    JMFTupleType tt = type as JMFTupleType;
                    if (tt != null)
                    {
                        for (int i = 0; i < tt.FieldCount; i++)
                        {
                            RegisterDependents(tt.GetField(i));
                        }
                    }
                    else
                    {
                        JMFVariantType vt = type as JMFVariantType;
                        if (vt != null)
                        {
                            for (int i = 0; i < vt.CaseCount; i++)
                            {
                                RegisterDependents(vt.GetCase(i));
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// <see cref="JMFRegistry.Retrieve(long)" />
        /// </summary>
        public JMFSchema Retrieve(long id)
        {
            return (JMFSchema)schemaTable.Get(id);
        }

        /// <summary>
        /// <see cref="JMFRegistry.RetrieveAll()" />
        /// </summary>
        public JMFSchema[] RetrieveAll()
        {
            return (JMFSchema[])schemaTable.ToArray(new JMFSchema[schemaTable.Count]);
        }

        /// <summary>
        /// <see cref="JMFRegistry.NewMessage(JMFSchema)" />
        /// </summary>
        public JMFMessage NewMessage(JMFSchema schema)
        {
            // New messages always come from the first interpreter.
            return interpTab[0].NewMessage((JSchema)schema);
        }

        /// <summary>
        /// <see cref="JMFRegistry.NewNativePart(JMFSchema)" />
        /// </summary>
        public JMFNativePart NewNativePart(JMFSchema schema)
        {
            return NewMessage(schema);
        }

        /// <summary>
        /// <see cref="JMFRegistry.Decode(JMFSchema,byte[],int,int)" />
        /// </summary>
        public JMFMessage Decode(JMFSchema schema, byte[] contents, int offset, int length)
        {
            return interpTab[0].Decode((JSchema)schema, contents, offset, length);
        }

        /// <summary>
        /// <see cref="JMFRegistry.Decode(JMFSchema,int,long,byte[],int,int)" />
        /// </summary>
        public JMFMessage Decode(JMFSchema access, short interp, long encoding, byte[] contents, int offset, int length)
        {
            // With matching IDs the bytes are decoded directly against the access schema. For
            // example, access ID 10 with encoding 20 looks up schema 20, which must be registered
            // or a violation exception is thrown. The bytes are decoded with that schema and then
            // viewed through schema 10.
            if (access.ID == encoding)
            {
                // no compat translation
                return interpTab[interp - 1].Decode((JSchema)access, contents, offset, length);
            }
            else
            {
                // resolve encoding schema
                JSchema encodingSchema = (JSchema)Retrieve(encoding);
                if (encodingSchema == null)
                {
                    throw new JMFSchemaViolationException("schemaId=" + encoding);
                }

                // invoke interpreter for decoding
                JMFMessage decoding = interpTab[interp - 1].Decode(encodingSchema, contents, offset, length);

                // compat translation
                return new JSCompatibleMessageImpl((JSchema)access, (JMFNativePart)decoding);
            }
        }

        /// <summary>
        /// <see cref="JMFRegistry.CheckSchemata" />
        /// </summary>
        public long[] CheckSchemata(short interp, byte[] contents, int offset)
        {
            // Interpreter id is 1-based, as in GetInterpreter.
            return interpTab[interp - 1].CheckSchemata(contents, offset);
        }


        /// <summary>
        /// <see cref="JMFRegistry.Clear" />
        /// </summary>
        public void Clear()
        {
            // Replaces both schema lookups at once, so the association map cannot point to schemas
            // that are no longer in the table.
            schemaTable = new HashedArray(8191, 2);
            associations = new Hashtable();
        }

        /// <summary>
        /// <see cref="JMFRegistry.Remove" />
        /// </summary>
        public void Remove(long id)
        {
            // Removing by ID also drops the schema's association entry, so Retrieve(object) no
            // longer finds it.
            JMFSchema p = (JMFSchema)schemaTable.Remove(id);
            if (p != null && p.JMFType.Association != null)
                associations.Remove(p.JMFType.Association);
        }

        /// <summary>
        ///	<see cref="JMFRegistry.RemoveAssociations" />
        /// </summary>
        public void RemoveAssociations()
        {
            // The values are copied out first because Remove changes associations, and changing a
            // Hashtable while enumerating it throws. Every schema that has an association is
            // removed.
            JMFSchema[] s = new JMFSchema[associations.Values.Count];
            associations.Values.CopyTo(s, 0);
            for (int i = 0; i < s.Length; ++i)
            {
                Remove(s[i].ID);
            }
        }

        public JMFPrimitiveType CreateJMFPrimitiveType()
        {
            return new JSPrimitive();
        }

        public JMFEnumType CreateJMFEnumType()
        {
            return new JSEnum();
        }

        public JMFDynamicType CreateJMFDynamicType()
        {
            return new JSDynamic();
        }

        public JMFVariantType CreateJMFVariantType()
        {
            return new JSVariant();
        }

        public JMFRepeatedType CreateJMFRepeatedType()
        {
            return new JSRepeated();
        }

        public JMFTupleType CreateJMFTupleType()
        {
            return new JSTuple();
        }

        public JMFSchema CreateJMFSchema(JMFType type)
        {
            return new JSchema((JSType)type, false); // not isDMF
        }

        public JMFSchema CreateDMFSchema(JMFType type)
        {
            return new JSchema((JSType)type, true); // isDMF
        }

        public JMFSchema CreateJMFSchema(byte[] frame)
        {
            return new JSchema(frame, false); // not isDMF
        }

        public JMFSchema CreateJMFSchema(byte[] frame, int offset, int length)
        {
            return new JSchema(frame, offset, length, false); // not isDMF
        }

        public int GetTypeCode(System.Type cls)
        {
            // A class with no entry in the class table gives -1.
            object code = JSBaseTypes.classTypes[cls];
            if (code == null)
                return -1;
            return (int)code;
        }

        JSNativePartCopier copier;

        /// <summary>
        ///	<see cref="JMFRegistry.Copy" />
        /// </summary>
        public void Copy(JMFNativePart source, JMFNativePart target, bool deep)
        {
            // The copier is created on first use and then reused by every later Copy.
            if (copier == null)
                copier = new JSNativePartCopier();
            copier.Copy(source, target, deep);
        }

        public JMFSchema Retrieve(Object association)
        {
            // Gives null when no schema is registered for the association.
            return (JMFSchema)associations[association];
        }
    }
}
