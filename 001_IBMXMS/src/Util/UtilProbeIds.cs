//  A class containing the currently defined probe ids for the utility classes.
//
namespace IBM.XMS.Util
{
/// <summary>
/// Probe ids identify the throw sites reported with exceptions; each value must stay unique.
/// </summary>
internal class UtilProbeIds{
	internal const string ExceptionHelper_Create_1 = "XMS_UTIL_1";
	internal const string ExceptionHelper_Create_2 = "XMS_UTIL_2";
}
}
