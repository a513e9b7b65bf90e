/*
 * Declares a message whose body is an object held as a settable byte array.
 */
namespace IBM.XMS.Provider
{
        public interface ProviderObjectMessage : ProviderMessage
        {
                byte[] SerializedObject
                {
                        get;set;
                }
        }
}
