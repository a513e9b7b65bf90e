using System.IO;


namespace IBM.XMS.Util
{
    /// <summary>
    /// This class may be used to mark positions in a memory stream
    /// that can be reused repeatedly.
    /// </summary>
    public sealed class StreamMarkMgr
    {
        // The single mark we hand out to consumers
        private StreamMark instance_;

        /// <summary>
        /// Constructs a new StreamMarkMgr for the given stream.
        /// </summary>
        public StreamMarkMgr(MemoryStream stream)
        {
            // One mark instance is shared by every consumer of this stream.
            instance_ = new StreamMark(stream, this);
        }

        /// <summary>
        /// Marks the current position in the stream.
        ///
        /// <returns>A stream mark for the current position.</returns>
        /// </summary>
        public StreamMark StreamMark
        {
            get {
                // Each read of the property adds a reference, and each one must be matched by a
                // Dispose.
                instance_.Mark();
                return instance_;
            }
        }
    }
}
