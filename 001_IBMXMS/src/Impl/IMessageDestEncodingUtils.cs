/*
 * Converts destinations to and from the byte form held in a message, and maps property names and
 * values between long and short string forms, with a default per long name.
 */
namespace IBM.XMS.Impl
{
	internal interface IMessageDestEncodingUtils
	{
		byte[] GetMessageRepresentationFromDest(IDestination dest, bool fullEncode);
		IDestination GetDestinationFromMsgRepresentation(byte[] msgForm);
		string GetShortPropertyName(string longPropertyName);
		string GetLongPropertyName(string shortPropertyName);
		string GetShortPropertyValue(string longPropertyName, object propVal);
		object GetLongPropertyValue(string longPropertyName, string shortPropVal);
		object GetDefaultPropertyValue(string longPropertyName);
	}
}
