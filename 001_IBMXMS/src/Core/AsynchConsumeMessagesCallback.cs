/*
 * Delegate that receives an enumeration of locked messages for asynchronous consumption.
 */
namespace IBM.XMS.Core
{
	public delegate void AsynchConsumeMessagesCallback(ILockedMessageEnumeration lockedMessages);
}
