/*
 * Prints version details of the XMS .NET client library to the console. Main first lets
 * ParseCommandLine set two static settings, a field bitmask and a flag for titles, which
 * PrintXMSVerInfo then reads, so the order of those calls matters. PrintXMSVerInfo loads the
 * library assembly and reads its informational version and description attributes. The bitmask
 * picks which of four lines (name, version, level, build type) are printed. The lines are printed
 * twice, and the two blocks differ only in the name line. Any exception while loading or parsing
 * is reported as the components not being installed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace XmsInstallDetails
{
    class DspXmsVer
    {
        private const string NAME_TITLE      = "Name:        ";
        private const string VERSION_TITLE   = "Version:     ";
        private const string BUILDTYPE_TITLE = "Build Type:  ";
        private const string CMVCLEVEL_TITLE = "Level:       ";

        private const string TITLE_MESSAGE = "IBM Message Service Client for .NET (XMS .NET)";
        private const string TITLE_MESSAGE_FOR_STANDARD = "IBM Message Service Client for .NET Standard";
        private const string PRODUCTION_BUILD_MESSAGE = "Production";
        private const string TEST_BUILD_MESSAGE = "Test";
        /// <summary>
        /// Binary 1111, so by default all four output lines are selected.
        /// </summary>
        private static int DEFAULT_FIELDS = 15;


        private const string XMS_MAIN_ASSEMBLY_NAME = "amqmxmsstd";

        /// <summary>
        /// Bit 0 selects the name line, bit 1 the version, bit 2 the level and bit 3 the build
        /// type; higher bits are ignored by the print loops.
        /// </summary>
        protected static int fields = DEFAULT_FIELDS;
        /// <summary>
        /// Order must match the bit positions and the switch cases in PrintXMSVerInfo, since
        /// TITLES[i] is printed when bit i of fields is set.
        /// </summary>
        protected static string[] TITLES =
            new string[] { NAME_TITLE, VERSION_TITLE, CMVCLEVEL_TITLE,
                           BUILDTYPE_TITLE };

        /// <summary>
        /// Cleared by -b so only the values are printed, without their labels.
        /// </summary>
        protected static bool withTitles = true;
        static void Main(string[] args)
        {
            ParseCommandLine(args);
            PrintXMSVerInfo();

            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Any argument other than -b or -f and its value is ignored. With several -f switches the
        /// last one decides the result.
        /// </summary>
        protected static void ParseCommandLine(String[] args)
        {
            if (args.Length == 0)
            {
                fields = DEFAULT_FIELDS;
                return;
            }

            bool fFound = false;
            for(int i = 0; i < args.Length; i++)
            {
                String arg = args[i];
                if (arg.StartsWith("-") && arg.Length > 1)
                {
                    // Only the second character is checked, so any argument starting with -b acts
                    // as -b.
                    if(arg.ToCharArray()[1] == 'b')
                    {
                        withTitles = false;
                    }
                    else if(arg.ToCharArray()[1] == 'f')
                    {
                        fFound = true;
                        String inputFields = null;
                        // The value may be attached, as in -f5, or be the next argument, as in -f
                        // 5.
                        if (arg.Length > 2)
                        {
                            inputFields = arg.Substring(2);
                        }
                        else if (i + 1 < args.Length)
                        {
                            inputFields = args[i + 1];
                        }
                        else
                            fFound = false;

                        // Convert.ToInt32 throws on text such as "abc" or on values beyond int
                        // range, and either case falls back to 15. A null value converts to 0, but
                        // fFound is false then, so the reset below restores 15.
                        try
                        {
                            fields = Convert.ToInt32(inputFields);
                        }
                        catch (Exception e)
                        {
                          fields = DEFAULT_FIELDS;
                        }
                    }
                }
            }
            // Also resets fields when the last -f had no value after it, even if an earlier -f
            // did.
            if (!fFound)
                fields = DEFAULT_FIELDS;
        }

        protected static void PrintXMSVerInfo()
        {
            try
            {
                AssemblyName asmName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);

                // Dynamically load the main assembly DLL
                String dllFilePath = "IBM.XMS.dll";
                asmName.Name = XMS_MAIN_ASSEMBLY_NAME;
                asmName.Version = new Version("8.0.0.0");

                // If running from x64 folder, we must load the IBM.XMS assembly by using the full path to the file.
                Assembly mainAssembly = Assembly.GetExecutingAssembly();
                String currentDirectory = System.IO.Directory.GetCurrentDirectory();
                String x64Path = "bin64";
                // Only a working directory whose path ends in bin64 takes the full-path load. For
                // example, C:\x\bin64 becomes C:\x\bin and loads C:\x\bin\IBM.XMS.dll.
                int x64Index = currentDirectory.LastIndexOf(x64Path);

                // If bin64 appears in the path but not at its end, neither load runs and
                // mainAssembly stays this program's own assembly.
                if (x64Index != -1)
                {
                    String end = currentDirectory.Substring(x64Index);
                    if (end.Equals(x64Path))
                    {
                        int deleteIndex = currentDirectory.LastIndexOf("64");
                        String remove = currentDirectory.Remove(deleteIndex);
                        String fullPath = Path.Combine(remove, dllFilePath);
                        mainAssembly = Assembly.LoadFrom(fullPath);
                    }
                }
                else
                    mainAssembly = Assembly.Load(XMS_MAIN_ASSEMBLY_NAME);

                // Assembly.Load and Assembly.LoadFrom throw rather than return null when the file
                // is missing, so a missing library ends up in the catch block at the bottom.
                if (mainAssembly != null)
                {
                    // Get the AssemblyInformationalVersion attributes of the main assembly.
                    Object[] versionAttributes = mainAssembly
                       .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);

                    // Check that the attribute is not null and has values and if true , get the value from the first index ,
                    // which is the value of the AssemblyInformationalVersion attribute
                    String version_asm = (versionAttributes != null && versionAttributes.Length > 0)
                        ? ((AssemblyInformationalVersionAttribute)versionAttributes[0]).InformationalVersion
                        : "Unknown";

                    Object[] arrayobj = mainAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute),
                        false);
                    // Without a description attribute there is no level or build type to show, so
                    // nothing else is printed.
                    if (arrayobj == null || arrayobj.Length == 0)
                    {
                        System.Console.WriteLine("Version information missing in the dll");
                        System.Console.WriteLine("");
                        return;
                    }

                    string assemblyVersionString =
                        ((AssemblyDescriptionAttribute)arrayobj[0]).Description;
                    // The level is the second space-separated word of the description, such as
                    // 1234.t in "X 1234.t". A description with fewer than two words throws here,
                    // and the outer catch reports the components as not installed.
                    String cmvclevel = assemblyVersionString.Split(' ')[1];
                   
                    String build_type = PRODUCTION_BUILD_MESSAGE;
                    // A level with a suffix, as in abc.t, is split into abc plus the build type
                    // Test. Any other level is printed unchanged as Production.
                    String[] buildtype = cmvclevel.Split('.');
                    if (buildtype.Length > 1)
                    {
                        if (buildtype[1].Trim() == "t")
                        {
                            build_type = TEST_BUILD_MESSAGE;
                            cmvclevel = buildtype[0];
                        }
                    }

                    // field doubles with i, taking the values 1, 2, 4 and 8. With fields = 5
                    // (binary 0101), only the name line and the level line are printed. The
                    // default case is never reached because i stays below 4.
                    for (int i = 0, field = 1; i < 4; i++, field *= 2)
                    {
                        if ((fields & field) != 0)
                        {
                            if (withTitles)
                                System.Console.Write(TITLES[i]);
                            switch (i)
                            {
                                case 0:
                                    System.Console.WriteLine(TITLE_MESSAGE);
                                    break;
                                case 1:
                                    System.Console.WriteLine(version_asm);
                                    break;
                                case 2:
                                    System.Console.WriteLine(cmvclevel);
                                    break;
                                case 3:
                                    System.Console.WriteLine(build_type);
                                    break;
                                default:
                                    System.Console.WriteLine("missing package data");
                                    break;
                            }
                        }
                    }
                    // A blank line separates the two blocks.
                    System.Console.WriteLine("");

                    // Repeats the same selection, differing from the first block only in the name
                    // printed for index 0.
                    for (int i = 0, field = 1; i < 4; i++, field *= 2)
                    {
                        if ((fields & field) != 0)
                        {
                            if (withTitles)
                                System.Console.Write(TITLES[i]);
                            switch (i)
                            {
                                case 0:
                                    System.Console.WriteLine(TITLE_MESSAGE_FOR_STANDARD);
                                    break;
                                case 1:
                                    System.Console.WriteLine(version_asm);
                                    break;
                                case 2:
                                    System.Console.WriteLine(cmvclevel);
                                    break;
                                case 3:
                                    System.Console.WriteLine(build_type);
                                    break;
                                default:
                                    System.Console.WriteLine("missing package data");
                                    break;
                            }
                        }
                    }
                }
                else
                {
                     System.Console.WriteLine("XMS components not installed");
                     System.Console.WriteLine("");
                }

            }
            catch (Exception e)
            {
                // Catches every exception from loading or parsing, so a malformed attribute is
                // reported the same way as a missing library.
                System.Console.WriteLine("XMS components not installed");
                System.Console.WriteLine("");
            }
        }
    }
}
