using System.Reflection;

// dspxmsver prints the informational version and the second word of the description as the level.
// The version is the one Util/XMSClasses.cs names; the level is the build named in the SCCS ids.
[assembly: AssemblyTitle("amqmxmsstd")]
[assembly: AssemblyDescription("amqmxmsstd p944-L251003")]
[assembly: AssemblyVersion("9.4.4.0")]
[assembly: AssemblyInformationalVersion("9.4.4.0")]
