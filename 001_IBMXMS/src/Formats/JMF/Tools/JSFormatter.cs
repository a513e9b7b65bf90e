/*
 * Renders JMF schemas, message maps and message contents as indented, human-readable text for
 * debugging. Schema-level output builds a MessageMap for a schema and a multichoice value, then
 * lists the chosen variant cases and each field's offset. SchemaBook repeats this for every
 * multichoice value of a schema and of each boxed variant schema. Message-level output walks a
 * JMFNativePart, printing present variants and then present fields. FormatValue recurses through
 * nested parts and lists, adding two spaces of indent per level.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using IBM.XMS.Util;
using IBM.XMS;
using IBM.XMS.Formats.JMF.Impl;

namespace IBM.XMS.Formats.JMF.Tools
{
    /// <summary>
    /// Formatter class for internal debugging.
    /// </summary>
    public sealed class JSFormatter
    {
        /// <summary>
        /// Tracing component
        /// </summary>		
        private static readonly TraceComponent tc = Tr.Register(typeof(JSFormatter),
                                                                    "XmsFormats",
                                                                    "amqmxmsstd.NLS.CWSIFMessages");

        public JSFormatter()
        {
        }

        /// <summary>
        /// Writes the map's multichoice code and offset table size, then one line for each variant
        /// that has a choice and one for each field that has a remap. The map's choiceCodes and
        /// fields arrays are read index for index against the schema's Variants and Fields arrays.
        /// </summary>
        internal static String Format(MessageMap map, JMFSchema schema)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Format");

            StringBuilder ans = new StringBuilder();
            JSVariant[] vars = ((JSchema)schema).Variants;
            JSField[] fields = ((JSchema)schema).Fields;

            ans.Append("MultiChoice Code=").Append((object)map.multiChoice);
            ans.Append(", Offset Table Size=").Append(map.offsetsNeeded);
            ans.Append("\n");
            ans.Append("Variant settings:\n");
            for (int i = 0; i < map.choiceCodes.Length; i++)
            {
                int choice = map.choiceCodes[i];
                if (choice != -1) // -1 means no choice made at this variant
                {
                    JSVariant var = vars[i];
                    String caseFeat = var.GetCase(choice).FeatureName;
                    // A case with no feature name is shown by its index, so choice 2 prints '[2]'.
                    if (caseFeat == null || caseFeat.Length == 0)
                    {
                        caseFeat = "[" + choice.ToString() + "]";
                    }
                    ans.Append(" ").Append(GetUsefulName(schema, var));
                    ans.Append("=").Append(caseFeat).Append("\n");
                }
            }

            ans.Append("Field offsets:\n");
            for (int i = 0; i < map.fields.Length; i++)
            {
                MessageMap.Remap remap = map.fields[i];
                // Fields whose remap is null are left out of the listing.
                if (remap != null)
                {
                    JSField field = fields[i];
                    ans.Append(" ");
                    ans.Append(GetUsefulName(schema, field));
                    ans.Append("(").Append(GetUsefulType(field)).Append(")");
                    ans.Append(": ").Append(Format(remap));
                    ans.Append("\n");
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Format");

            return ans.ToString();
        }

        /// <summary>
        /// Returns the pathname with <root> instead of empty string.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="field">The field.</param>
        /// <returns>The path name.</returns>
        private static String GetUsefulName(JMFSchema schema, JSField field)
        {
            // The root type has an empty path name, which would otherwise print as nothing, so it
            // is shown as <root>.
            String name = ((JSchema)schema).GetPathName((JMFType)field);
            if (name.Length == 0)
            {
                name = "<root>";
            }

            return name;
        }

        /// <summary>
        /// Get a "nice" name for a field's type.
        /// </summary>
        private static String GetUsefulType(JSField field)
        {
            String ans = "";
            // One 'List of ' is emitted per loop pass, Indirection + 1 passes in all. The rest
            // comes from the field's kind, checked in the order enum, dynamic, variant; any other
            // field is cast to JSPrimitive for its XSD type name.
            for (int i = 0; i < field.Indirection + 1; i++)
            {
                ans += "List of ";
            }

            if (field is JSEnum)
            {
                return ans + "Enum";
            }
            else if (field is JSDynamic)
            {
                return ans + "Dynamic";
            }
            else if (field is JSVariant)
            {
                return ans + "Variant Box";
            }
            else
            {
                return ans + ((JSPrimitive)field).XSDTypeName;
            }
        }

        private static String Format(MessageMap.Remap remap)
        {
            String ans = "";

            // Builds '[offsetIndex]+fixedIncr'. An offsetIndex of -1 drops the bracket part, so
            // offsetIndex 2 with fixedIncr 8 gives '[2]+8', while -1 with 8 gives '+8'.
            if (remap.offsetIndex > -1)
            {
                ans = ans + "[" + remap.offsetIndex.ToString() + "]";
            }

            ans = ans + "+" + remap.fixedIncr.ToString();

            return ans;
        }

        /// <summary>
        /// Builds the map for one multichoice value of the schema and formats it with the map
        /// overload.
        /// </summary>
        public static String Format(JMFSchema schema, BigInteger multiChoice)
        {
            return Format(new MessageMap((JSchema)schema, multiChoice), schema);
        }

        /// <summary>
        /// Format a box's settings.
        /// </summary>
        /// <param name="schema">The enclosing schema.</param>
        /// <param name="box">The box name.</param>
        /// <param name="multiChoice">The multichoice.</param>
        /// <returns>A string containing the box's settings.</returns>
        public static String Format(JMFSchema schema, String box, BigInteger multiChoice)
        {
            // Each lookup step returns null instead of throwing: for an unknown box name, a field
            // that is not a variant, a variant with no BoxedBy, or a BoxedBy with no boxed schema.
            int bid = schema.GetAccessor(box);
            if (bid == -1)
            {
                return null;
            }
            JMFFieldDef field = schema.GetFieldDef(bid);
            if (!(field is JSVariant))
            {
                return null;
            }
            // The map that is formatted belongs to the schema boxed by the field's BoxedBy
            // variant, not to the outer schema.
            JSVariant var = ((JSVariant)field).BoxedBy;

            if (var == null)
            {
                return null;
            }
            JSchema box_schema = (JSchema)var.Boxed;
            if (box_schema == null)
            {
                return null;
            }

            return Format((JMFSchema)box_schema, multiChoice);
        }

        public static void SchemaBook(JMFSchema schema, StreamWriter wtr)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SchemaBook");

            // The header uses the Name(hex ID) form produced by Format(JMFSchema).
            wtr.WriteLine("Schema Book for " + Format(schema));
            wtr.WriteLine();
            PrintBook((JSchema)schema, wtr);
            JSField[] fields = ((JSchema)schema).Fields;
            for (int i = 0; i < fields.Length; i++)
            {
                // Only variant fields have boxed schemas; each one gets its own set of maps after
                // the main schema's maps.
                if (fields[i] is JSVariant)
                {
                    JSVariant var = (JSVariant)fields[i];
                    wtr.WriteLine("Maps for boxed variant " + schema.GetPathName((JMFType)var));
                    wtr.WriteLine();
                    PrintBook((JSchema)var.Boxed, wtr);
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "SchemaBook");
        }

        private static void PrintBook(JSchema schema, StreamWriter wtr)
        {
            // One map is printed per multichoice value, from 0 up to but excluding
            // MultiChoiceCount. A count of 3 prints maps 0, 1 and 2, each followed by a blank
            // line.
            for (BigInteger mc = BigInteger.Zero; mc < ((JSType)schema.JMFType).MultiChoiceCount; mc++)
            {
                wtr.WriteLine(Format(new MessageMap(schema, mc), (JMFSchema)schema));
                wtr.WriteLine();
            }
        }


        public static String Format(JMFMessage msg)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Format(JMFMessage)");

            StringBuilder ans = new StringBuilder();
            // The outer try turns a JMFException raised anywhere in the walk into a note appended
            // to the text built so far, so a damaged message still yields partial output.
            try
            {
                ans.Append("JMFMessage: JMF version=").Append(msg.JMFEncodingVersion);
                JMFSchema[] schemata = msg.Schemata;
                JMFSchema encSch = msg.EncodingSchema;
                // schemata[0] is printed as the message's schema, and any further entries are
                // listed under 'Also uses'.
                ans.Append(", Schema=").Append(Format(schemata[0]));
                ans.Append("\n");
                if (schemata.Length > 1)
                {
                    ans.Append("Also uses:");
                    for (int i = 1; i < schemata.Length; i++)
                    {
                        ans.Append(" ").Append(Format(schemata[i]));
                    }
                    ans.Append("\n");

                }
                ans.Append("Length=");
                // A failure while computing EncodedLength is written into the output, and
                // formatting carries on with the message's fields.
                try
                {
                    ans.Append(msg.EncodedLength).Append("\n");
                }
                catch (Exception e)
                {
                    ans.Append("EncodedLength.get failed, Exception: ");
                    ans.Append(e.ToString()).Append("\n");
                    // it's probably ok to continue now because we are only
                    // doing this as debug purposes. we will just continue
                    // and see what we get...
                }
                // The message is walked as a JMFNativePart, indented by two spaces.
                Format(ans, (JMFNativePart)msg, "  ");

                return ans.ToString();
            }
            catch (JMFException e)
            {
                ans.Append("\nMessage probably corrupted. Exception: ");
                ans.Append(e.ToString());
                return ans.ToString();
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Format(JMFMessage)");
            }
        }

        public static String Format(JMFNativePart part)
        {
            StringBuilder ans = new StringBuilder();
            // Same walk as for a whole message, headed by the part's encoding schema.
            ans.Append("JMFNativePart: Schema=").Append(Format(part.EncodingSchema)).Append("\n");
            Format(ans, part, "  ");
            return ans.ToString();
        }

        private static String Format(JMFSchema schema)
        {
            // The 64-bit schema ID is written into 8 bytes by ArrayUtil.WriteLong and shown as hex
            // after the schema name.
            byte[] b = new byte[8];
            ArrayUtil.WriteLong(b, 0, schema.ID);
            return schema.Name + "(" + Hex.ToString(b) + ")";
        }

        private static void Format(StringBuilder ans, JMFNativePart part, String indent)
        {
            JSchema schema = (JSchema)part.JMFSchema;
            JSField[] fields = schema.Fields;

            // Variant values are stored in the part after all fields, so variants start at index
            // fields.Length. With 5 fields, for example, variant 0 is read at part index 5.
            FormatVariants(ans, part, fields.Length, schema.Variants, indent);
            FormatFields(ans, part, fields, indent);
        }

        private static void FormatVariants(StringBuilder ans, JMFNativePart part, int bias, JSVariant[] vars, String indent)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "FormatVariants");

            JSchema schema = (JSchema)part.JMFSchema;
            ans.Append(indent).Append("Variants:\n");
            for (int i = 0; i < vars.Length; i++)
            {
                // Absent variants are skipped. A present variant prints its case's feature name,
                // or the raw stored value when that case has no name.
                if (part.IsPresent(bias + i))
                {
                    JSVariant var = vars[i];
                    String path = schema.GetPathName((JMFType)var);
                    if (path == null || path.Length == 0)
                    {
                        path = "<unnamed>";
                    }
                    ans.Append(indent).Append(path).Append("=");
                    String caseFeat = var.GetCase(part.GetInt(bias + i)).FeatureName;
                    if (caseFeat != null && caseFeat.Length > 0)
                    {
                        ans.Append(caseFeat);
                    }
                    else
                    {
                        ans.Append(part.GetValue(bias + i));
                    }
                    ans.Append("\n");
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "FormatVariants");
        }

        private static void FormatFields(StringBuilder ans, JMFNativePart part, JSField[] fields, String indent)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "FormatFields");

            JSchema schema = (JSchema)part.JMFSchema;
            ans.Append(indent).Append("Fields:\n");
            for (int i = 0; i < fields.Length; i++)
            {
                // Only present fields are listed; a field with an empty or null path prints as
                // <unnamed>.
                if (part.IsPresent(i))
                {
                    String path = schema.GetPathName((JMFType)fields[i]);
                    if (path == null || path.Length == 0)
                    {
                        path = "<unnamed>";
                    }
                    ans.Append(indent).Append(path).Append("=");
                    FormatValue(ans, part.GetValue(i), indent);
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "FormatFields");
        }

        private static void FormatValue(StringBuilder ans, Object val, String indent)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "FormatValue");

            // Nested parts and lists recurse with two more spaces of indent and end their own
            // lines, so only scalar values append a newline here.
            if (val is JMFNativePart)
            {
                JMFNativePart boxPart = (JMFNativePart)val;
                ans.Append("JMFNativePart, Schema=").Append(Format(boxPart.EncodingSchema)).Append(":\n");
                Format(ans, boxPart, indent + "  ");
            }
            else if (val is JMFList)
            {
                JMFList list = (JMFList)val;
                ans.Append("JSList, size=").Append(list.Count).Append(":\n");
                Format(ans, (JMFList)val, indent + "  ");
            }
            else
            {
                if (val is DateTime)
                {
                    // Dates are formatted by SupportClass using the current culture; byte arrays
                    // print as hex, and anything else prints in its string form.
                    ans.Append(SupportClass.FormatDateTime(SupportClass.GetDateTimeFormatInstance(2, 2, CultureInfo.CurrentCulture), (DateTime)val));
                }
                else if (val is byte[])
                {
                    ans.Append(Hex.ToString((byte[])val));
                }
                else
                {
                    ans.Append(val);
                }
                ans.Append("\n");
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "FormatValue");
        }

        private static void Format(StringBuilder ans, JMFList list, String indent)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Format(StringBuilder,JMFList,String)");

            for (int i = 0; i < list.Count; i++)
            {
                // Each element is labelled by its index. Elements that are not present print
                // <missing>, so the printed indexes still match list positions.
                ans.Append(indent).Append("[").Append(i).Append("] ");
                if (list.IsPresent(i))
                {
                    FormatValue(ans, list[i], indent);
                }
                else
                {
                    ans.Append("<missing>\n");
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Format(StringBuilder,JMFList,String)");
        }
    }
}
