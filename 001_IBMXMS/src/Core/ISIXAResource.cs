namespace IBM.XMS.Core
{
    // A verion of the ISI transaction that deals specifically with coordinated transactions.
    // The client will retrieve the XAResource from the XASICoreConnection and enlist this possibly using a transaction manager or the XAResource enlist API.
    public interface ISIXAResource : ISITransaction
    {
        // Determine whether the XAResource has been enlisted for use in a coordinate transaction.
        bool Enlisted
        {
            // False until a transaction manager enlists the resource; using it in that state means
            // no coordinated transaction.
            get;
        }
    }
}
