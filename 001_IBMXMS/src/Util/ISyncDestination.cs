namespace IBM.XMS.Util {
    public interface ISyncDestination
    {

        /// <summary>
        /// Gets or sets the synchronised destination.
        /// </summary>
        IDestination SynchronisedDestination
        {
            get;
            set;
        }

    }
}
