/*
 * Prints up to four version fields read from the assembly attributes of a companion assembly. Main
 * loads that assembly once into a shared static field, then parses the command-line flags into two
 * statics: a field bitmask and a switch for titles. printMQVERInfo then walks the bitmask, and
 * queryValue maps each selected bit index to one attribute-derived string. Any missing assembly,
 * attribute or value prints as "-".
 */
using System;
using System.Reflection;

namespace WMQWCFCustomChannelLevel
{
    class WMQWCFLevel
    {
        /// <summary>
        /// Indexed by field id: entry i is printed before queryValue(i), so this order must match
        /// the switch cases and the bit order in printMQVERInfo.
        /// </summary>
        static readonly string[] TITLES = { "Name:        ", "Version:     ", "Level:       ", "BuildType:   " };
        static int fields = DEFAULT_FIELDS;
        static bool withTitles = true;
        /// <summary>
        /// 15 sets bits 1, 2, 4 and 8, so all four fields are printed.
        /// </summary>
        const int DEFAULT_FIELDS = 15;
        const string NAME_TITLE = "Name:        ";
        const string VERSION_TITLE = "Version:     ";
        const string BUILDTYPE_TITLE = "BuildType:   ";
        const string CMVCLEVEL_TITLE = "Level:       ";
        const int CMVCLEVEL_START = 12;
        const int CMVCLEVEL_LENGTH = 13;
        const string WCF_MAIN_ASSEMBLY_NAME = "IBM.XMS.WCF";
        const string UNAVAILABLE_STRING = "-";
        const string PRODUCTION_STRING = "Production";
        const string DEBUG_STRING = "Debug";
        /// <summary>
        /// Stays null if the load in Main fails, and every queryValue case then returns "-".
        /// </summary>
        static Assembly assembly;

        static void Main(string[] args)
        {
            try
            {
                // Copies this program's full assembly name and replaces only the simple name, so
                // the load asks for the same version, culture and public key token. Any load
                // failure is swallowed.
                assembly = Assembly.Load(new AssemblyName(Assembly.GetExecutingAssembly().FullName) { Name = WCF_MAIN_ASSEMBLY_NAME });
            }
            catch { }


            parseCommandLine(args);
            printMQVERInfo();
        }

        /// <summary>
        /// "-b" turns titles off, and "-f" takes a bitmask either attached ("-f5") or as the next
        /// argument ("-f 5"). A later "-f" overrides an earlier one, and other arguments are
        /// skipped.
        /// </summary>
        static void parseCommandLine(String[] args)
        {
            if (args.Length == 0)
            {
                fields = DEFAULT_FIELDS;
                return;
            }
            int i = 0;
            bool fieldsSet = false;
            while (i < args.Length)
            {
                String arg = args[i];
                if (arg.StartsWith("-") && arg.Length > 1)
                {
                    if (arg[1] == 'b')
                    {
                        withTitles = false;
                    }
                    else if (arg[1] == 'f')
                    {
                        fieldsSet = true;
                        String fieldArg = null;
                        if (arg.Length > 2)
                        {
                            fieldArg = arg.Substring(2);
                        }
                        else if (i + 1 < args.Length)
                        {
                            // i is not advanced past the value, so the loop also examines that
                            // value as an argument of its own.
                            fieldArg = args[i + 1];
                        }
                        try
                        {
                            // A "-f" with no value, or a value that is not a number, falls back to
                            // all fields. For example, "-f5" gives 5 = 1 + 4, which selects Name
                            // and Level.
                            fields = fieldArg == null ? DEFAULT_FIELDS : Convert.ToInt32(fieldArg);
                        }
                        catch (FormatException)
                        {
                            fields = DEFAULT_FIELDS;
                        }
                    }
                }
                i++;
            }
            // Without any "-f", the mask is reset to the default even when other flags were given.
            if (!fieldsSet)
            {
                fields = DEFAULT_FIELDS;
            }
        }

        static void printMQVERInfo()
        {
            // flag doubles on each pass (1, 2, 4, 8), so bit k of fields selects the field with id
            // k.
            for (int i = 0, flag = 1; i < 4; i++, flag *= 2)
            {
                if ((fields & flag) != 0)
                {
                    if (withTitles)
                    {
                        Console.Write(TITLES[i]);
                    }
                    Console.WriteLine(queryValue(i));
                }
            }
            Console.WriteLine("");
        }

        static private string queryValue(int id)
        {
            switch (id)
            {
                case 0:
                    if (assembly != null)
                    {
                        Object[] name = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                        if (name != null && name.Length != 0)
                        {
                            string nameString = ((AssemblyTitleAttribute)name[0]).Title;
                            if (nameString != null && !nameString.Equals(""))
                            {
                                return nameString;
                            }
                        }
                    }
                    return UNAVAILABLE_STRING;
                case 1:
                    if (assembly != null)
                    {
                        Object[] version = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                        if (version != null && version.Length != 0)
                        {
                            string versionString = ((AssemblyInformationalVersionAttribute)version[0]).InformationalVersion;
                            if (versionString != null && !versionString.Equals(""))
                            {
                                return versionString;
                            }
                        }
                    }
                    return UNAVAILABLE_STRING;
                case 2:
                    if (assembly != null)
                    {
                        Object[] cmvcLevel = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                        if (cmvcLevel != null && cmvcLevel.Length != 0)
                        {
                            string cmvcLevelString = ((AssemblyDescriptionAttribute)cmvcLevel[0]).Description;
                            // Needs at least 25 characters. A 25-character description yields the
                            // 13 characters from index 12 on, and a trailing "_P" or "_D" is then
                            // stripped, leaving 11.
                            if (cmvcLevelString != null && cmvcLevelString.Length >= 25)
                            {
                                String level = cmvcLevelString.Substring(CMVCLEVEL_START);
                                if (level.EndsWith("_P") || level.EndsWith("_D"))
                                {
                                    level = level.Remove(level.Length - 2);
                                }
                                return level;
                            }
                        }
                    }
                    return UNAVAILABLE_STRING;
                case 3:
                    if (assembly != null)
                    {
                        Object[] buildType = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                        if (buildType != null && buildType.Length != 0)
                        {
                            string buildTypeString = ((AssemblyDescriptionAttribute)buildType[0]).Description;
                            // Reads the same description attribute as case 2. Only its last
                            // character matters: 'P' gives "Production", and any other non-empty
                            // ending gives "Debug".
                            if (buildTypeString != null && buildTypeString.Length > 0)
                            {
                                if (buildTypeString[buildTypeString.Length - 1].Equals('P'))
                                {
                                    return PRODUCTION_STRING;
                                }
                                return DEBUG_STRING;
                            }
                        }
                    }
                    return UNAVAILABLE_STRING;
                // Unreachable from printMQVERInfo, which only asks for ids 0 to 3.
                default:
                    return UNAVAILABLE_STRING;
            }
        }
    }
}
