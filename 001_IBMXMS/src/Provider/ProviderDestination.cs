namespace IBM.XMS.Provider
{
        public interface ProviderDestination: XmsPropertyContext
        {
                string Name {
                        get;
                }
                
                /// <summary>
                /// Gets whether the destination is a queue.
                /// </summary>
                bool IsQueue { get; }

                /// <summary>
                /// Gets whether the destination is a topic.
                /// </summary>
                bool IsTopic { get; }
                
                /// <summary>
                /// Temporary destinations are made by ProviderSession.CreateTemporaryDestination,
                /// which leaves their cleanup to the session creator.
                /// </summary>
                bool IsTemporary { get; }
                
                string ToURI();
                
                void Delete();
                /// <summary>
                /// Copies settings from fromDest onto this destination.
                /// </summary>
                void CopyProperties(ProviderDestination fromDest); 
        }
}
