namespace IBM.XMS.Formats.Tools
{
    using IBM.XMS.Formats.JMF;
    using System;
    using System.IO;

    public sealed class JSchemaTool
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 6)
            {
                Console.Error.WriteLine("Syntax: JSchemaTool <source-file> <package> <class> [-accessors] [-dmf [dmfSchemaName]]");
                Environment.Exit(-1);
            }
            string source = args[0];
            string package = args[1];
            string @class = args[2];
            int num = 3;
            bool accessors = false;
            if (args.Length > 3 && args[3].Equals("-accessors"))
            {
                accessors = true;
                num++;
            }
            string dmfRootName = null;
            bool isDMF = false;
            if ((args.Length > num) && args[num].Equals("-dmf"))
            {
                isDMF = true;
                if (args.Length > num + 1)
                {
                    dmfRootName = args[num + 1];
                }
            }
            if (@class.EndsWith(".cs"))
            {
                @class = @class.Substring(0, @class.LastIndexOf('.'));
            }
            int num2 = @class.LastIndexOf('\\');
            if (num2 == -1)
            {
                num2 = @class.LastIndexOf('/');
            }
            string classname = @class.Substring(num2 + 1);
            JMFType type = null;
            if (!isDMF)
            {
                type = JMF.Tools.JSParser.Parse(new StreamReader(source));
            }
            else
            {
                type = JMF.Tools.DMFParser.Parse(new StreamReader(source));
                if (dmfRootName != null)
                {
                    type.FeatureName = dmfRootName;
                }
            }
            if (type != null)
            {
                CreateSchema(type, source, @class, package, classname, isDMF);
                if (accessors)
                {
                    CreateAccessors(type, source, @class, package, classname, isDMF);
                }
            }
        }

        private static void CreateSchema(JMFType root, string srcname, string outname, string pkgname, string clsname, bool isDMF)
        {
            string str = root.ToString();
            StreamWriter writer = new StreamWriter(new FileStream(clsname + ".cs", FileMode.Create));
            writer.WriteLine("// Generated from " + srcname + ": do not edit directly");
            writer.WriteLine("using JSchema = IBM.XMS.Formats.JMF.Impl.JSchema;");
            writer.WriteLine("using JSType = IBM.XMS.Formats.JMF.Impl.JSType;");
            if (!isDMF)
            {
                writer.WriteLine("using JSParser = IBM.XMS.Formats.JMF.Tools.JSParser;");
            }
            else
            {
                writer.WriteLine("using DMFParser = IBM.XMS.Formats.JMF.Tools.DMFParser;");
            }
            writer.WriteLine("using StringReader = System.IO.StringReader;\n");
            writer.WriteLine("namespace " + pkgname + "\n{");
            writer.WriteLine("    internal sealed class " + clsname + " : JSchema");
            writer.WriteLine("    {");
            string text2 = str.Replace("\n", "");
            writer.WriteLine("      const string schemaStr_= ");
            int length = text2.Length;
            int startIndex = 0;
            while (length > 0)
            {
                int num3;
                string format;
                if (length > 0x100)
                {
                    num3 = 0x100;
                    while (((num3 >= 0) && (text2[startIndex + (num3 - 1)] == '\\')))
                    {
                        num3--;
                    }
                    format = "\"{0}\" + ";
                }
                else
                {
                    num3 = length;
                    format = "\"{0}\";\n";
                }
                string text = text2.Substring(startIndex, num3);
                length -= num3;
                startIndex += num3;
                writer.WriteLine(format, text);
            }
            writer.WriteLine("        public " + clsname + "()");
            if (!isDMF)
            {
                writer.WriteLine("            : base((JSType) JSParser.Parse(new StringReader(schemaStr_)), false)");
            }
            else
            {
                writer.WriteLine("            : base((JSType) DMFParser.Parse(new StringReader(schemaStr_)), true)");
            }
            writer.WriteLine("        {\n        }");
            writer.WriteLine("    }\n}");
            writer.Close();
        }

        private static void CreateAccessors(JMFType root, string srcname, string outname, string pkgname, string clsname, bool isDMF)
        {
            if (outname.EndsWith("Schema"))
            {
                outname = outname.Substring(0, outname.LastIndexOf('S'));
            }
            outname = outname + "Access";
            int index = outname.LastIndexOf('/');
            if (index == -1)
            {
                index = outname.LastIndexOf('\\');
            }
            string classname = outname.Substring(index + 1);
            JMFSchema schema = null;
            if (isDMF)
            {
                schema = JMFRegistryFactory.Instance.CreateDMFSchema(root);
            }
            else
            {
                schema = JMFRegistryFactory.Instance.CreateJMFSchema(root);
            }
            StreamWriter output = new StreamWriter(new FileStream(outname + ".cs", FileMode.Create));
            output.WriteLine("// Generated from " + srcname + ": do not edit directly");
            output.WriteLine("namespace " + pkgname + "\n{");
            output.WriteLine("    internal sealed class " + classname + "\n    {");
            output.WriteLine("        public static " + clsname + " schema = new " + clsname + "();");
            WriteAllAccessors(output, schema, schema, root);
            output.WriteLine("    }\n}");
            output.Close();
        }

        private static void WriteAllAccessors(StreamWriter output, JMFSchema schema, JMFSchema subSchema, JMFType type)
        {
            if (type is JMFTupleType)
            {
                JMFTupleType tupleType = (JMFTupleType) type;
                if (tupleType.Boxed == null)
                {
                    for (int k = 0; k < tupleType.FieldCount; k++)
                    {
                        WriteAllAccessors(output, schema, subSchema, tupleType.GetField(k));
                    }
                }
                else
                {
                    WriteAccessor(output, schema, subSchema, tupleType);
                    for (int n = 0; n < tupleType.FieldCount; n++)
                    {
                        WriteAllAccessors(output, schema, tupleType.Boxed, tupleType.GetField(n));
                    }
                }
            }
            else if (type is JMFVariantType)
            {
                JMFVariantType variantType = (JMFVariantType) type;
                WriteAccessor(output, schema, subSchema, variantType);
                for (int j = 0; j < variantType.CaseCount; j++)
                {
                    WriteSelector(output, schema, subSchema, variantType, variantType.GetCase(j));
                }
                output.WriteLine("");
                for (int i = 0; i < variantType.CaseCount; i++)
                {
                    WriteAllAccessors(output, schema, subSchema, variantType.GetCase(i));
                }
            }
            else if (type is JMFRepeatedType)
            {
                JMFRepeatedType repeatedType = (JMFRepeatedType) type;
                WriteAllAccessors(output, schema, subSchema, repeatedType.ItemType);
            }
            else
            {
                WriteAccessor(output, schema, subSchema, type);
            }
        }

        private static void WriteAccessor(StreamWriter output, JMFSchema schema, JMFSchema subSchema, JMFType field)
        {
            string featureName = field.FeatureName;
            if ((featureName != null) && (featureName.Length > 0))
            {
                string pathName = schema.GetPathName(field);
                if ((pathName != null) && (pathName.Length != 0))
                {
                    int accessor = schema.GetAccessor(pathName);
                    if (field.IsDMF)
                    {
                        pathName = pathName.Substring(pathName.LastIndexOf('.') + 1);
                    }
                    string str3 = pathName.ToUpper().Replace('/', '_');
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\[\d*\]_?");
                    str3 = regex.Replace(str3, "");
                    output.WriteLine("        public const int " + str3 + " = " + accessor.ToString() + ";");
                }
            }
        }

        private static void WriteSelector(StreamWriter output, JMFSchema schema, JMFSchema subSchema, JMFType baseType, JMFType field)
        {
            while (field is JMFRepeatedType)
            {
                field = ((JMFRepeatedType) field).ItemType;
            }
            string featureName = field.FeatureName;
            if ((featureName != null) && (featureName.Length > 0))
            {
                string pathName = schema.GetPathName(baseType);
                string str3 = schema.GetPathName(field);
                if (field.IsDMF)
                {
                    str3 = str3.Substring(str3.LastIndexOf('.') + 1);
                }
                string str4 = "IS_" + str3.ToUpper().Replace("/", "_");
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\[\d*\]_?");
                str4 = regex.Replace(str4, "");
                if ((pathName != null) && (pathName.Length != 0))
                {
                    int caseIndex = subSchema.GetCaseIndex(schema.GetAccessor(pathName), featureName);
                    output.WriteLine("        public const int " + str4 + " = " + caseIndex.ToString() + ";");
                }
            }
        }
    }
}
