/*
 * Declares creation of each message kind for a given ProviderSession, one method per body type. It
 * also declares ConvertMessageUsingSession, which takes an existing message and a session and
 * returns a ProviderMessage.
 */
namespace IBM.XMS.Provider
{
    public interface ProviderMessageFactory
    {
        ProviderBytesMessage    CreateBytesMessage(ProviderSession session);
        ProviderMapMessage      CreateMapMessage(ProviderSession session);
        ProviderMessage         CreateMessage(ProviderSession session);
        ProviderObjectMessage   CreateObjectMessage(ProviderSession session);
        ProviderStreamMessage   CreateStreamMessage(ProviderSession session);
        ProviderTextMessage     CreateTextMessage(ProviderSession session);
        
        ProviderMessage ConvertMessageUsingSession(
                                ProviderMessage message,
                                ProviderSession session );
    }
}
