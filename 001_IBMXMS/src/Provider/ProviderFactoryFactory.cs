namespace IBM.XMS.Provider
{
    ///<summary>
    /// Abstract factory for creating provider objects.
    ///</summary>
    public abstract class ProviderFactoryFactory
    {
        /// <summary>
        /// Shared static slots with no set-up here, so each stays null until something assigns it.
        /// </summary>
        public static ProviderMessageFactory providerMessageFactory = null;
        public static ProviderMatchSpace providerMatchspace = null;
        public static ProviderXmsFactory providerXmsFactory = null;
        ///<summary>
        /// Access point for a provider message factory.
        ///<para>
        /// This message factory will be used to create XMS message instances.
        /// </para>
        ///</summary>
        public abstract ProviderMessageFactory MessageFactory
        {
            get;
        }

        ///<summary>
        /// Access point for a native match space.
        ///<para>
        /// A match space will be used to provide match-space with its
        /// selection-checking capabilities.
        /// </para>
        ///</summary>
        public abstract ProviderMatchSpace MatchSpace();

        ///<summary>
        /// Access point for a native XMS factory.
        ///<para>
        /// An XMS factory will be used to provide match-space with its
        /// message property access and destination access
        /// capabilities.
        /// </para>
        ///</summary>
        public abstract ProviderXmsFactory XmsFactory
        {
            get;
        }

        ///<summary>
        /// Access to the provider metadata, eg major and minor version numbers.
        ///</summary>
        public abstract ProviderMetaData MetaData
        {
            get;
        }

        /// <summary>
        /// The destination type is an int code; ProviderConstants defines the values 1 for queue, 2
        /// for topic and -1 for unknown.
        /// </summary>
        public abstract ProviderConnectionFactory CreateProviderConnectionFactory(XmsPropertyContext properties);
        public abstract ProviderDestination CreateProviderDestination(int destType, string name, XmsPropertyContext properties);
    }
}
