using System.Reflection;

// Read by TraceHelper (trace header) and by WMQWCFLevel (014): the description holds the build
// level from character 12 on, and ends in "_P" for a production build or "_D" for a debug build.
// No AssemblyVersion: 014 loads this assembly with its own version (0.0.0.0), culture and key.
[assembly: AssemblyTitle("IBM.XMS.WCF")]
[assembly: AssemblyInformationalVersion("1.0.0")]
[assembly: AssemblyDescription("Build level 1.0.0-L261213_P")]
// 017 (IBM.WMQ.WCF) builds on 015's channel classes and reads some of their internal members.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IBM.WMQ.WCF")]
