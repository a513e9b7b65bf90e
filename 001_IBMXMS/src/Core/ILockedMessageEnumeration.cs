using IBM.XMS.Core;

namespace IBM.XMS.Core
{
    //Locked message enumeration
    public interface ILockedMessageEnumeration
    {
        //Consumer session sssociated with the locked messages
        IConsumerSession ConsumerSession
        {
            // Locked messages belong to this session, so unlocking or deleting them acts on its
            // queue.
            get;
        }

        //Move the cursor to the next locked message and return that message
        ISIBusMessage NextLocked();

        // Unlock the locked message current message
        void UnlockCurrent();

        // Delete the message current message
        void DeleteCurrent(ISITransaction transaction);

        // Delete all the messages that have eben seen
        void DeleteSeen(ISITransaction transaction);

        //Reset the cursol to the start of the list of messages
        void ResetCursor();

        // Number of messages left
        int RemainingMessageCount
        {
            // Counts messages not yet returned by NextLocked; ResetCursor makes seen messages
            // count again.
            get;
        }

        // Whether  further messages are present.
        bool HasNext
        {
            // Check before NextLocked to tell the end of the list apart from a null message.
            get;
        }
    }
}
