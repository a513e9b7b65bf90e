/*
 * Callback interface that delivers Event objects and raw message bytes separately.
 */
namespace com_ibm_rmm_receiver
{
    public interface MessageListener
    {
        void onEvent(Event ev);
        void onMessage(byte[] message);
    }
}
