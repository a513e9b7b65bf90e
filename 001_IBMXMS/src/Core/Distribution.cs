/*
 * One is zero, so an unset Distribution means One rather than All.
 */
namespace IBM.XMS.Core
{
	public enum Distribution
	{
		One = 0,
		All = 1
	}
}
