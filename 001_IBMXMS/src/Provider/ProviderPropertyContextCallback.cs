/*
 * Declares a write-only hook through which an XmsPropertyContext is handed to the implementing
 * class.
 */
namespace IBM.XMS.Provider
{
    public interface ProviderPropertyContextCallback {
        XmsPropertyContext ProviderPropertyContext {
            set;
        }
    }
}
