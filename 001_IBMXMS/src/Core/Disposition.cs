/*
 * Discard is zero, so an unset Disposition means Discard rather than Hold.
 */
namespace IBM.XMS.Core
{
	public enum Disposition
	{
		Discard = 0,
		Hold = 1
	}
}
