namespace IBM.XMS.Core
{
    // <p>Concrete representation of an uncoordinated transaction</p>
    // New interface created to remove the need for ClientTransactionContract
    public interface ISIUncoordinatedTransaction : ISITransaction
    {
        // Commit an uncoordinated transaction.
        void Commit();

        // Rollback an uncoordinated transaction.
        void Rollback();
    }
}
