/*
 * Parses a textual schema into a tree of JMFType objects by recursive descent, with one method per
 * construct: "[ , ]" tuples, "{ | }" variants, "*( )*" arrays, "<Name>" references, and primitive
 * or dynamic identifiers. Any of these may be preceded by "name:" and followed by a "(n)"
 * priority. Parse opens or wraps the input and builds a fresh parser, then ParseSchema reads
 * comma-separated top-level declarations and returns the first as the root. All methods share one
 * SymbolReader with one symbol of lookahead: a method peeks to choose a branch, and the chosen
 * method grabs its own opening symbol. References are collected in dangleRefs while parsing and
 * bound to named top-level declarations only after the whole input has been read.
 */
using System;
using System.Collections;
using System.IO;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Tools
{
    public class JSParser
    {
        // Attributes
        private static JMFRegistry jmfRegistry = JMFRegistryFactory.Instance;
        /// <summary>
        /// The parse methods rely on a symbol they peeked still being next when the sub-method they
        /// call grabs it.
        /// </summary>
        private SymbolReader symbolReader;
        /// <summary>
        /// Maps each reference name to the list of dynamic types created for it, so that references
        /// can be resolved once every named declaration has been read. Several references may name
        /// the same type.
        /// </summary>
        private IDictionary dangleRefs;

        // Constructors
        // -------------
        private JSParser(TextReader rdr)
        {
            // Each call to Parse builds its own parser, so pending references are never shared
            // between parses.
            symbolReader = new SymbolReader(rdr);
            dangleRefs = new Hashtable();
        }

        // static methods
        // --------------
        public static JMFType Parse(String filename)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Parse", filename);

            TextReader tread = null;
            FileStream istream = null;
            JMFType retVal;
            try
            {
                // File.OpenRead throws for a missing or unreadable file. Those exceptions derive
                // from SystemException, so the catch below reports them as a schema format error
                // that carries the original message.
                istream = File.OpenRead(filename);
                if (istream == null)
                {
                    throw new JMFSchemaFormatException(
                      "Unable to open schema file "
                      + filename
                      + ".");
                }
                tread = new StreamReader(istream);
                retVal = Parse(tread);
            }
            catch (SystemException se)
            {
                throw new JMFSchemaFormatException(
                  "Unable to open schema file " + filename
                  + ". The cause was " + se.Message);
            }
            finally
            {
                // Only the underlying stream is closed, which releases the file whether parsing
                // returned or threw.
                if (istream != null)
                {
                	istream.Close();
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Parse", retVal);
            return retVal;
        }

        public static JMFType Parse(TextReader rdr)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Parse", rdr);
            // A null reader is reported as a schema error here rather than failing on the first
            // Read inside Symbol.ReadSymbol.
            if (rdr == null)
            {
                throw new JMFSchemaFormatException(
                  "Schema text should not be empty.");
            }

            JSParser parser = new JSParser(rdr);

            JMFType retVal = parser.ParseSchema();
            if (tc.EntryEnabled) Tr.Exit(tc, "Parse", retVal);
            return retVal;
        }

        private JMFType ParseSchema()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseSchema");

            // The first declaration becomes the root. Later ones are only stored in typesByName
            // and reach the result solely through references that name them.
            JMFType root = ParseTypeDecl();
            IDictionary typesByName = new Hashtable();
            // Hashtable.Add throws ArgumentException when two top-level declarations share a
            // feature name, so a duplicate surfaces as that exception and not as a
            // JMFSchemaFormatException.
            typesByName.Add(root.FeatureName, root);
            Symbol sym = symbolReader.GrabSymbol();

            // Each comma after a declaration announces another top-level declaration, and the
            // symbol grabbed after the last one must be EOF.
            while (sym == Symbol.COMMA)
            {
                JMFType t = ParseTypeDecl();
                typesByName.Add(t.FeatureName, t);
                sym = symbolReader.GrabSymbol();
            }
            if (sym != Symbol.EOF)
            {
                throw new JMFSchemaFormatException(
                  "Expecting ',' to separate type declarations "
                  + "or end of input source but was " + sym.Name);
            }

            // Binding runs after every declaration is read, so a reference may name a declaration
            // that appears earlier or later. For example, "[next: <Item>], Item: [v: int]" sets
            // the ExpectedType of the placeholder made for "<Item>" to the second declaration.
            // Only top-level declarations are looked up, so a name given to a nested field cannot
            // be referenced.
            IDictionaryEnumerator en =
              (IDictionaryEnumerator)dangleRefs.GetEnumerator();
            while (en.MoveNext())
            {
                String refName = (String)en.Key;
                JMFType refType = (JMFType)typesByName[refName];
                if (refType != null)
                {
                    // Every placeholder created for this name receives the same target instance.
                    foreach (JMFDynamicType d in (ArrayList)en.Value)
                    {
                        d.ExpectedType = refType;
                    }
                }
                else
                {
                    // A single reference with no matching top-level name aborts the parse, even
                    // though the whole tree has already been built.
                    throw new JMFSchemaFormatException(
                      "Unable to resolve reference type"
                      + refName
                      + ".");
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseSchema", root);
            return root;
        }

        private JMFType ParseTypeDecl()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseTypeDecl");

            // typ stays null and name stays empty unless a leading identifier is found, and that
            // decides the path below.
            JMFType typ = null;
            String name = "";
            int priority;

            // In order to resolve the ambiguity between IDENTIFIER used
            // as a Type (e.g. use of a schema-define type) we need to
            // check whether the IDENTIFIER is followed by ':
            if (symbolReader.PeekSymbol() is IdentifierSymbol)
            {
                IdentifierSymbol id = (IdentifierSymbol)symbolReader.PeekSymbol();
                // An identifier that is a primitive type name, or one for which IsDynamicType is
                // true, starts a type; any other identifier must be a field name followed by ':'.
                // So "count: int" takes the name path and "int" goes straight to ParseType. This
                // also means a field cannot be named after a primitive type.
                if (PrimitiveTypeMapping.GetCode(id.Name) != TypeCodeType.UNDEFINED || id.IsDynamicType())
                {
                    // predefined type - do the work in ParseType
                    typ = ParseType();
                }
                else
                {
                    // optional name field
                    name = ParseName();
                }
            }

            // Reached when no identifier led the declaration or when a name was just consumed;
            // either way the type comes next.
            if (typ == null)
            {
                typ = ParseType();
            }

            // -1 marks that no priority was given, so SetPriority is called only when a "(n)"
            // follows the type.
            priority = -1;
            if (symbolReader.PeekSymbol() == Symbol.LPAREN)
            {
                priority = ParsePriority();
            }

            // An unnamed declaration keeps whatever FeatureName the registry gave the new type.
            if (name.Length > 0)
            {
                typ.FeatureName = name;
            }
            if (priority != -1)
            {
                typ.SetPriority(priority);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseTypeDecl", typ);
            return typ;
        }

        private String ParseName()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseName");

            String name = ParseIdentifier();

            // The name must be followed directly by ':', and the colon is consumed here.
            Symbol sym = symbolReader.GrabSymbol();
            if (sym != Symbol.COLON)
            {
                throw new JMFSchemaFormatException("Expecting ':' to terminate a field name but was " + sym.Name + ".");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseName", name);
            return name;
        }

        private JMFType ParseType()
        {
        	if (tc.EntryEnabled) Tr.Entry(tc, "ParseType");

            JMFType typ = null;

            // The symbol is only peeked, because each branch method grabs its own opening symbol.
            Symbol sym = symbolReader.PeekSymbol();
            if (sym == Symbol.LARRAY)
            {
                typ = ParseArray();
            }
            else if (sym == Symbol.LBRACE)
            {
                typ = ParseVariant();
            }
            else if (sym == Symbol.LBRACKET)
            {
                typ = ParseTuple();
            }
            else if (sym == Symbol.LANGLE)
            {
                typ = ParseRef();
            }
            else if (sym is IdentifierSymbol)
            {
                IdentifierSymbol id = (IdentifierSymbol)sym;
                if (id.IsDynamicType())
                {
                    typ = ParseDynamic();
                }
                else
                {
                    // The identifier is still unconsumed; ParsePrimitive grabs it.
                    typ = ParsePrimitive(id);
                }
            }
            else
            {
                // Any other symbol, including EOF, cannot start a type.
                throw new JMFSchemaFormatException(
                  "Expecting a field type descriptor: " + sym + ".");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseType", typ);
            return typ;
        }

        private JMFType ParseTuple()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseTuple");

            // Consumes the '['.
            Symbol sym = symbolReader.GrabSymbol();
            JMFTupleType tup = jmfRegistry.CreateJMFTupleType();

            // An immediate ']' yields an empty tuple. Otherwise fields are parsed until the symbol
            // after a field is not a comma; for example, "[a: int, b: string]" adds two fields and
            // then finds ']'.
            sym = symbolReader.PeekSymbol();
            if (sym != Symbol.RBRACKET)
            {
                do
                {
                    JMFType typ = ParseTypeDecl();
                    tup.AddField(typ);
                    sym = symbolReader.GrabSymbol();
                }
                while (sym == Symbol.COMMA);
            }
            else
            {
                // Discard the peeked RBRACKET
                sym = symbolReader.GrabSymbol();
            }

            // Whichever symbol ended the field loop, or the discarded ']' of an empty tuple, must
            // be ']'.
            if (sym != Symbol.RBRACKET)
            {
                throw new JMFSchemaFormatException(
                  "Expecting ']' to terminate a tuple type  but was "
                  + sym.Name + ".");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseTuple", tup);
            return tup;
        }

        private JMFType ParseArray()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseArray");
            // Consumes the two-character "*(" token that ParseType peeked.
            symbolReader.GrabSymbol();
            JMFRepeatedType arr = jmfRegistry.CreateJMFRepeatedType();

            // An array holds exactly one item declaration, as in "*(int)*"; a second item would
            // leave a comma where ")*" is required.
            JMFType typ = ParseTypeDecl();
            arr.ItemType = typ;

            Symbol sym = symbolReader.GrabSymbol();
            if (sym != Symbol.RARRAY)
            {
                throw new JMFSchemaFormatException(
                  "Expecting ')*' to terminate array type but was "
                  + sym.Name + ".");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseArray", arr);
            return arr;
        }

        private int ParsePriority()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParsePriority");

            // Consumes the '(' that ParseTypeDecl peeked.
            symbolReader.GrabSymbol();
            Symbol sym = symbolReader.GrabSymbol();
            // The symbol after '(' must be a number, as in "(3)", and ')' must follow it.
            NumericSymbol priority = sym as NumericSymbol;
            if (!(sym is NumericSymbol))
            {
                throw new JMFSchemaFormatException(
                  "Expecting numeric field priority value but was "
                  + sym + ".");
            }
            sym = symbolReader.GrabSymbol();
            if (sym != Symbol.RPAREN)
            {
                throw new JMFSchemaFormatException(
                  "Expecting ')' to terminate a field priority but was "
                  + sym.Name + ".");
            }

            // A value greater than 10 is rejected; otherwise it replaces the -1 sentinel in
            // ParseTypeDecl.
            int n = priority.Number;
            if (n > 10)
            {
                throw new JMFSchemaFormatException(
                  "Field priority must be from 0 to 9 only not" + n + ".");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParsePriority", n);
            return n;
        }

        private String ParseIdentifier()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseIdentifier");

            // The symbol is consumed whether or not it is an identifier; a non-identifier ends the
            // parse with an error.
            Symbol sym = symbolReader.GrabSymbol();
            IdentifierSymbol idSym = sym as IdentifierSymbol;

            if (idSym == null)
            {
                throw new JMFSchemaFormatException(
                  "Expecting an identifier name not " + sym + ".");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseIdentifier", idSym.Name);
            return idSym.Name;
        }

        private JMFType ParseDynamic()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseDynamic");

            // Consumes the identifier that marked a dynamic type; no expected type is set on the
            // new type here.
            symbolReader.GrabSymbol();
            JMFType dyn = jmfRegistry.CreateJMFDynamicType();

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseDynamic", dyn);
            return dyn;
        }

        private JMFType ParseRef()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseRef");

            // Consumes the '<'.
            symbolReader.GrabSymbol();
            // The placeholder goes into the tree now and receives its ExpectedType in ParseSchema
            // once all declarations are known.
            JMFDynamicType dyn = jmfRegistry.CreateJMFDynamicType();

            String refName = ParseIdentifier();
            // References to one name share a list, so "<Node>" used twice adds two placeholders
            // under "Node".
            ArrayList refs = (ArrayList)dangleRefs[refName];
            if (refs == null)
            {
                refs = new ArrayList();
                dangleRefs.Add(refName, refs);
            }
            refs.Add(dyn);

            // The closing '>' must follow the name directly.
            Symbol sym = symbolReader.GrabSymbol();
            if (sym != Symbol.RANGLE)
            {
                throw new JMFSchemaFormatException(
                  "Expecting '>' to terminate a reference type but was "
                  + sym.Name + ".");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseRef", dyn);
            return dyn;
        }

        private JMFType ParsePrimitive(IdentifierSymbol symbol)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParsePrimitive");

            String name = symbol.Name;
            // Consumes the identifier that ParseType only peeked.
            symbolReader.GrabSymbol();
            JMFPrimitiveType prim = jmfRegistry.CreateJMFPrimitiveType();

            // An unknown identifier in type position is rejected here. For example, in "a: foo"
            // the name path is taken and "foo" then arrives here.
            TypeCodeType code = PrimitiveTypeMapping.GetCode(name);
            if (code != TypeCodeType.UNDEFINED)
            {
                prim.TypeCode = code;
            }
            else
            {
                throw new JMFSchemaFormatException(
                  "Expected a primitive type but was " + name);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "ParsePrimitive");
            return prim;
        }

        private JMFType ParseVariant()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ParseVariant");

            // Consumes the '{'.
            Symbol sym = symbolReader.GrabSymbol();
            JMFVariantType variant = jmfRegistry.CreateJMFVariantType();

            do
            {
                // A case is parsed only if '}' is not next, so "{}" gives no cases and a trailing
                // bar, as in "{int|}", is accepted.
                if (symbolReader.PeekSymbol() != Symbol.RBRACE)
                {
                    JMFType typ = ParseTypeDecl();
                    variant.AddCase(typ);
                }
                // A '|' continues with the next case; any other symbol ends the loop and must be
                // '}'.
                sym = symbolReader.GrabSymbol();

            }
            while (sym == Symbol.VBAR);

            if (sym != Symbol.RBRACE)
            {
                throw new JMFSchemaFormatException(
                  "Expecting '}' to terminate a variant type but was "
                  + sym.Name + ".");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ParseVariant");
            return variant;
        }

        ///////////////////////////////////////////////////////////////////////
        // static trace variable
        private static readonly TraceComponent tc = Tr.Register(typeof(JSParser), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
    }
}
