/*
 * Handler called for each message reference, with a separate EndDeliver call.
 */
namespace IBM.XMS
{
    public interface IMessageReferenceHandler
    {
        void HandleMessageReference(IMessageReference messageReference);
        void EndDeliver();
    }
}
