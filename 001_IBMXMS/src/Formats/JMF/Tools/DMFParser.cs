/*
 * Turns DMF schema text into a tree of JMF type objects by recursive descent over the symbols of a
 * SymbolReader. The parser looks one symbol ahead with PeekSymbol and consumes symbols with
 * GrabSymbol. The static Parse methods are the only entry points: the file overload opens the file
 * and delegates to the reader overload, which builds a private parser and calls ParseSchema.
 * ParseSchema reads one type declaration and then demands end of input. ParseTypeDecl, ParseType,
 * ParseTuple and ParseVariant call one another to handle nesting, while ParsePrimitive,
 * ParseDynamic, ParseName and ParsePriority each consume a short run of symbols; every type the
 * parser returns is marked IsDMF.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using IBM.XMS.Util;
using IBM.XMS.Impl;
using IBM.XMS.Formats.JMF.Impl;

namespace IBM.XMS.Formats.JMF.Tools
{
    /// <summary>
    /// Parser for DMF.
    /// </summary>
    public class DMFParser
    {
        /// <summary>
        /// Tracing component
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(DMFParser),
                                                                    "XmsFormats",
                                                                    "amqmxmsstd.NLS.CWSIFMessages");

        // The Jms JMFRegistry instance from the factory.
        static private JMFRegistry jmfRegistry = JMFRegistryFactory.Instance;

        /// <summary>
        /// SymbolReader.
        /// </summary>
        private SymbolReader symbolReader;

        /// <summary>
        /// Dangle reference table.
        /// </summary>
        private IDictionary dangleRefs;

        /// <summary>
        /// Hidden constructor.
        /// </summary>
        /// <param name="rdr">The text reader.</param>
        private DMFParser(TextReader rdr)
        {
            // Each parser instance owns its own SymbolReader, so the one-symbol lookahead state is
            // never shared between Parse calls.
            symbolReader = new SymbolReader(rdr);
            dangleRefs = new Hashtable();
        }

        /// <summary>
        /// Parses a inputstream input containing DMF schema.
        /// </summary>
        /// <param name="filename">The filename of the dmf file.</param>
        /// <returns>The type decl.</returns>
        public static JMFType Parse(String filename)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Parse", new object[] { filename });
            JMFType retval;
            FileStream br = null;
            try
            {
                // Opening and parsing share one try block, so the finally below closes the file
                // stream whether parsing returns or throws.
                br = File.OpenRead(filename);
                if (br == null)
                {
                    throw new JMFSchemaFormatException("Unable to open schema file " + filename + ".");
                }
                retval = Parse(new StreamReader(br));
            }
            catch (SystemException e)
            {
                // System exceptions raised while opening or reading, such as a missing file, are
                // rethrown as a JMFSchemaFormatException carrying only their message text, so file
                // problems surface as the parser's own exception type.
                throw new JMFSchemaFormatException("Unable to open schema file " + filename + ". The cause was " + e.Message);
            }
            finally
            {
                if (br != null)
                    br.Close();
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Parse", retval);
            return retval;
        }


        /// <summary>
        /// Parses an input source containing DMF schema text.
        /// </summary>
        /// <param name="rdr">The text reader.</param>
        /// <returns>The type decl.</returns>
        public static JMFType Parse(TextReader rdr)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Parse", new object[] { rdr });

            // A null reader is rejected here before any parser or SymbolReader is built.
            if (rdr == null)
            {
                throw new JMFSchemaFormatException("Schema text should not be empty.");
            }
            DMFParser parser = new DMFParser(rdr);
            JMFType retval = parser.ParseSchema();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Parse", retval);
            return retval;
        }

        /// <summary>
        /// Parses the schema.
        /// </summary>
        /// <returns>The root typedecl.</returns>
        private JMFType ParseSchema()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseSchema");

            // A schema is exactly one top-level type declaration, with any further types nested
            // inside it. GrabSymbol must then return EOF, so trailing text such as a second
            // declaration is rejected.
            JMFType typeDecl = ParseTypeDecl();
            Symbol symbol = symbolReader.GrabSymbol();
            if (symbol != Symbol.EOF)
            {
                throw new JMFSchemaFormatException("Expecting ',' to separate type declarations or end of input source but was " + symbol.Name);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParseSchema", typeDecl);
            return typeDecl;
        }

        /// <summary>
        /// Parses a typedecl.
        /// </summary>
        /// <returns>A jmftype.</returns>
        private JMFType ParseTypeDecl()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseTypeDecl");

            JMFType type = null;
            String name = "";
            int priority;

            // First see if this is a named type declaration.
            IdentifierSymbol symbol = symbolReader.PeekSymbol() as IdentifierSymbol;
            if (symbol != null)
            {
                // An identifier that names a primitive DMF type, or the word Dynamic, starts an
                // unnamed type. Any other identifier is taken as the field name, so in 'x: T' x
                // becomes the name and T is parsed as the type. GetDMFCode returns -1 for names it
                // does not map.
                if ((PrimitiveTypeMapping.GetDMFCode(symbol.Name) != (TypeCodeType)(-1)) || symbol.IsDynamicType())
                {
                    type = ParseType(name);
                }
                else
                {
                    // ParseName consumes the name and an optional colon. type stays null, so the
                    // type that follows the name is parsed below.
                    name = ParseName();
                }
            }

            // This is reached both after a name and when the declaration does not start with an
            // identifier, for example at '[' or '{'. In the latter case name is still empty.
            if (type == null)
            {
                // No type yet, so parse one.
                type = ParseType(name);
            }

            // -1 marks that no priority was given. Only a following '(' starts a priority suffix
            // such as '(h)', so a type without one keeps whatever priority it was created with.
            priority = -1;
            if (symbolReader.PeekSymbol() == Symbol.LPAREN)
            {
                priority = ParsePriority();
            }

            // An empty name leaves FeatureName untouched, which lets an enclosing tuple or variant
            // parser fill it in when it is still null.
            if (name.Length > 0)
            {
                type.FeatureName = name;
            }

            if (priority != -1)
            {
                type.SetPriority(priority);
            }

            type.IsDMF = true;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParseTypeDecl", type);
            return type;
        }

        /// <summary>
        /// Parses a name followed by an optional ':'
        /// </summary>
        /// <returns>The name.</returns>
        private String ParseName()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseName");

            // ParseIdentifier consumes the symbol and throws if it is not an identifier. The colon
            // is optional, so 'x T' and 'x: T' yield the same name.
            String name = ParseIdentifier();
            if (symbolReader.PeekSymbol() == Symbol.COLON)
            {
                // Strip off the colon.
                symbolReader.GrabSymbol();
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParseName", name);
            return name;
        }

        /// <summary>
        /// Parses a type excluding named type declarations.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The type.</returns>
        private JMFType ParseType(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseType");

            JMFType type = null;
            // Dispatch is on one peeked symbol, which the chosen method then consumes. '{' starts
            // a variant, '[' a tuple, the identifier Dynamic a dynamic type, and any other
            // identifier must be a primitive type name.
            Symbol symbol = symbolReader.PeekSymbol();

            if (symbol == Symbol.LBRACE)
            {
                type = ParseVariant(name);
            }
            else if (symbol == Symbol.LBRACKET)
            {
                type = ParseTuple(name);
            }
            else if (symbol as IdentifierSymbol != null)
            {
                IdentifierSymbol idSym = symbol as IdentifierSymbol;
                if (idSym.IsDynamicType())
                {
                    type = ParseDynamic();
                }
                else
                {
                    // ParsePrimitive throws if the identifier has no DMF code. In 'x: y', for
                    // example, where y is not a primitive name, x is taken as the name and parsing
                    // fails here on y.
                    type = ParsePrimitive((IdentifierSymbol)symbol);
                }
            }
            else
            {
                // Any symbol other than '{', '[' or an identifier cannot start a type.
                throw new JMFSchemaFormatException("Expecting a field type descriptor: " + symbol + ".");
            }

            type.IsDMF = true;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParseType", type);
            return type;
        }

        /// <summary>
        /// Parses a tuple.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The type.</returns>
        private JMFType ParseTuple(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseTuple");

            // Consumes the '[' that ParseType peeked.
            symbolReader.GrabSymbol();
            JMFType retour;
            JMFTupleType jmfTD = jmfRegistry.CreateJMFTupleType();

            JMFType child;
            Symbol symbol = symbolReader.PeekSymbol();
            // Each pass parses one full declaration as a field, so fields may be named, carry a
            // priority, or be nested tuples and variants. The loop stops at ']' or at end of
            // input.
            while ((symbol != Symbol.RBRACKET) && (symbol != Symbol.EOF))
            {
                child = ParseTypeDecl();
                jmfTD.AddField(child);
                // Fields whose FeatureName is still null after their own declaration get the name
                // 'value'.
                if (child.FeatureName == null)
                    child.FeatureName = "value";
                symbol = symbolReader.PeekSymbol();
            }

            // Reaching EOF means the tuple was never closed; this is reported as an error rather
            // than returning a partial tuple.
            if (symbol == Symbol.RBRACKET)
            {
                symbolReader.GrabSymbol();
            }
            else
            {
                throw new JMFSchemaFormatException("Expecting ']' to terminate a tuple type  but was " + symbol.Name + ".");
            }

            retour = jmfTD;
            jmfTD.IsDMF = true;

            // A '*' directly after ']' makes the tuple the item type of a repeated type, e.g. '[
            // ... ]*'. The repeated wrapper is what the caller receives, and the inner tuple also
            // takes the declaration's name.
            symbol = symbolReader.PeekSymbol();
            if (symbol == Symbol.STAR)
            {
                symbolReader.GrabSymbol();
                JMFRepeatedType repeated = jmfRegistry.CreateJMFRepeatedType();
                repeated.ItemType = jmfTD;
                retour = repeated;
                jmfTD.FeatureName = name;
            }

            retour.IsDMF = true;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParseTuple", jmfTD);
            return retour;
        }

        /// <summary>
        /// Parse the priority.
        /// </summary>
        /// <returns>The priority code.</returns>
        private int ParsePriority()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParsePriority");

            // Consumes the '(' that ParseTypeDecl peeked, then requires the identifier h or a
            // followed by a closing ')'. Any other symbol in either position throws.
            symbolReader.GrabSymbol();
            Symbol symbol = symbolReader.GrabSymbol();
            IdentifierSymbol prioritySym = symbol as IdentifierSymbol;

            if ((prioritySym == null) || ((prioritySym.Name != "h") && (prioritySym.Name != "a")))
            {
                throw new JMFSchemaFormatException("Expecting field priority value but was " + symbol + ".");
            }

            symbol = symbolReader.GrabSymbol();
            if (symbol != Symbol.RPAREN)
            {
                throw new JMFSchemaFormatException("Expecting ')' to terminate a field priority but was " + symbol.Name + ".");
            }

            // The letter maps to a numeric priority: a gives 3 and h gives 4.
            int priority = 2;
            if (prioritySym.Name == "a")
            {
                priority = 3;
            }
            else if (prioritySym.Name == "h")
            {
                priority = 4;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParsePriority");
            return priority;
        }

        /// <summary>
        /// Parses an identifier.
        /// </summary>
        /// <returns>The string.</returns>
        private String ParseIdentifier()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseIdentifier");

            // The symbol is consumed before it is checked; a non-identifier ends parsing with an
            // exception.
            Symbol symbol = symbolReader.GrabSymbol();
            if (symbol as IdentifierSymbol == null)
            {
                throw new JMFSchemaFormatException("Expecting an identifier name not " + symbol + ".");
            }


            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParseIdentifier", ((IdentifierSymbol)symbol).Name);
            return ((IdentifierSymbol)symbol).Name;
        }

        /// <summary>
        /// Parses a dynamic type.
        /// </summary>
        /// <returns>The dynamic type.</returns>
        private JMFType ParseDynamic()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseDynamic");

            // Consumes the Dynamic identifier that ParseType already checked. The keyword takes no
            // further symbols.
            symbolReader.GrabSymbol();
            JMFType retval = jmfRegistry.CreateJMFDynamicType();
            retval.IsDMF = true;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParseDynamic", retval);
            return retval;
        }

        /// <summary>
        /// Parses a primitive.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <returns>The primitive type.</returns>
        private JMFType ParsePrimitive(IdentifierSymbol symbol)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParsePrimitive");
            JMFPrimitiveType retval;
            // The name is taken from the symbol ParseType peeked, and that symbol is consumed
            // before the lookup.
            String ids = symbol.Name;
            symbolReader.GrabSymbol();

            retval = jmfRegistry.CreateJMFPrimitiveType();
            // GetDMFCode returns -1 for names with no primitive mapping. The same test in
            // ParseTypeDecl decides whether a leading identifier is a type or a field name.
            TypeCodeType code = PrimitiveTypeMapping.GetDMFCode(ids);
            if (code != (TypeCodeType)(-1))
            {
                retval.TypeCode = code;
            }
            else
            {
                throw new JMFSchemaFormatException("Expected a primitive type but was " + ids);
            }

            retval.IsDMF = true;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParsePrimitive");
            return retval;
        }

        /// <summary>
        /// Parses a variant.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The type.</returns>
        private JMFType ParseVariant(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseVariant");

            // Consumes '{'. Each declaration up to '}' is added as one case of the variant, in the
            // order it is read.
            symbolReader.GrabSymbol();
            JMFVariantType jmfTD = jmfRegistry.CreateJMFVariantType();

            JMFType child;
            Symbol symbol = symbolReader.PeekSymbol();
            while ((symbol != Symbol.RBRACE) && (symbol != Symbol.EOF))
            {
                child = ParseTypeDecl();
                jmfTD.AddCase(child);
                // Cases without a name of their own take the variant's name, which is empty when
                // the variant itself is unnamed.
                if (child.FeatureName == null)
                    child.FeatureName = name;
                symbol = symbolReader.PeekSymbol();
            }

            // EOF before '}' is reported as an unterminated variant. Unlike tuples, a variant is
            // not checked for a following '*'.
            if (symbol == Symbol.RBRACE)
            {
                symbol = symbolReader.GrabSymbol();
            }
            else
            {
                throw new JMFSchemaFormatException("Expecting '}' to terminate a variant type but was " + symbol.Name + ".");
            }

            jmfTD.IsDMF = true;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ParseVariant");
            return jmfTD;
        }
    }
}
