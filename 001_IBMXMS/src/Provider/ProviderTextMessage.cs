/*
 * Declares a message whose body is a settable string.
 */
namespace IBM.XMS.Provider
{
        public interface ProviderTextMessage : ProviderMessage
        {
                string Text
                {
                        get;set;
                }
        }
}
