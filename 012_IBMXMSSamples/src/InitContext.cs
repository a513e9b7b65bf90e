namespace IBM.XMS.Samples
{
    /// <summary>
    /// The administered objects loaded by OptionsPresenter from the initial context. context stays
    /// null when no store was named, and the samples then build their objects from Options.
    /// </summary>
    public static class InitContext
    {
        public static InitialContext context;
        public static IConnectionFactory connectionFactory;
        public static IDestination destination;
    }
}
