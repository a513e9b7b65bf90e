using System;
using System.IO;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A reference counted mark on a position in a memory stream.
    /// </summary>
    public sealed class StreamMark : IDisposable
    {
        // The mark manager for this mark
        private StreamMarkMgr mgr_;

        // The stream we are marking
        private MemoryStream stream_;

        // The current position in the stream.
        // Set when the reference count == 0
        private long position_ = -1;

        // Keeps track of the number of times the mark has been
        // issued and disposed
        private int refCount_ = 0;

        public StreamMark(MemoryStream stream, StreamMarkMgr mgr)
        {
            this.mgr_ = mgr;
            this.stream_ = stream;
        }

        /// <summary>
        /// Returns the stream that has been marked.
        ///
        /// @return The stream that has been marked.
        /// </summary>
        public MemoryStream Stream
        {
            get {
                return stream_;
            }
        }

        /// <summary>
        /// Returns the position of the mark within the stream.
        /// The -1 value means the position is being determined by the
        /// current position in the stream.
        ///
        /// @return The position of the mark within the stream.
        /// </summary>
        public long Position
        {
            get {
                return position_;
            }
        }

        /// <summary>
        /// Marks the stream at the current position.
        /// </summary>
        public void Mark()
        {
            // Only remember the position if we are the first
            // one to mark the stream.
            if (position_ == -1L) {
                // Only the first mark since the mark was last freed records the position; later
                // marks reuse it.
                position_ = stream_.Position;
            }
            ++refCount_;
        }

        /// <summary>
        /// Resets the position of the stream at the mark.
        /// </summary>
        public void Reset()
        {
            // If no mark is active, position_ is -1, and setting the stream's Position to it
            // throws ArgumentOutOfRangeException.
            stream_.Position = position_;
        }

        /// <summary>
        /// Disposes of this stream releasing the hold on it. For example
        /// might mark the position as invalid once the last consumer
        /// is done with the stream.
        /// </summary>
        public void Dispose()
        {
            // Extra calls push the count below zero, so the position is not reset again.
            --refCount_;

            // Have all the consumers released their hold
            // on the stream?
            if (refCount_ == 0) {
                // We act like released marks are the same
                // as new marks insofar as the first person to use
                // the mark needs to remember the position.

                // Marks the position as invalid!
                position_ = -1;
            }
        }
    }
}
