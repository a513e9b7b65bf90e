using System;

namespace IBM.XMS.Formats.JMF
{
    /**
     * Class used to store a unique address for an endpoint.
     */
    public class JMFAddress
    {
        private byte[] content_;

        /// <summary>
        /// Keeps the caller's array as is, so changes the caller makes to it afterwards show up in
        /// Content.
        /// </summary>
        public JMFAddress(byte[] content)
        {
            content_ = content;
        }

        /// <summary>
        /// Copies the array, so later changes to the source address's bytes never reach this one; a
        /// null source or null content throws here.
        /// </summary>
        public JMFAddress(JMFAddress toCopy)
        {
            content_ = (byte[])toCopy.Content.Clone();
        }

        /// <summary>
        /// Returns the stored array itself, not a copy; callers that write to it change this
        /// address.
        /// </summary>
        public byte[] Content
        {
            get { return content_; }
        }
    }

    public class JMFException : Exception
    {
        public JMFException()
        { }

        public JMFException(String reason) : base(reason)
        { }

        public JMFException(String reason, Exception exception) : base(reason, exception)
        { }
    }

    public struct JMFList_Fields
    {
        /// <summary>
        /// Sentinel compared by reference to mark an absent list entry, distinct from null and from
        /// any value a caller can build.
        /// </summary>
        public readonly static Object MISSING;
        static JMFList_Fields()
        {
            MISSING = new Object();
        }
    }

    /// <summary>
    /// The input JMF message contains an error and can't be decoded.
    /// </summary>
    public class JMFMessageCorruptionException : JMFException
    {
        public JMFMessageCorruptionException()
        {
        }

        public JMFMessageCorruptionException(String message)
            : base(message)
        {
        }

        public JMFMessageCorruptionException(String message, Exception exception)
            : base(message, exception)
        {
        }
    }

    /// <summary>
    /// An operation was requested that is meaningful or valid, but not available
    /// in this model.
    /// </summary>
    public class JMFModelNotImplementedException : JMFException
    {
        public JMFModelNotImplementedException()
        {
        }

        public JMFModelNotImplementedException(String message) : base(message)
        {
        }
    }

    /// <summary>
    /// Factory for creating JMFRegistry instances.
    /// </summary>
    public class JMFRegistryFactory
    {
        /// <summary>
        /// Created once when the class is first used; every caller of Instance shares this one
        /// registry.
        /// </summary>
        private static JMFRegistry instance_ = new Impl.JSRegistry();

        /// <summary>
        /// The current JMF encoding version.
        /// </summary>
        public static int JMFEncodingVersion
        {
            get
            {
                // Fixed at 1; a change here changes the encoding version reported to all callers.
                return 1;
            }
        }

        /// <summary>
        /// Obtain the singleton instance of the JMFRegistry.
        /// </summary>
        public static JMFRegistry Instance
        {
            get
            {
                return instance_;
            }
        }
    }

    /// <summary>
    /// The value at the head of a JMF buffer or the instance of JMFSchema
    /// passed to a JMFDecoder does not correspond to a schema in the registry.
    /// </summary>
    public class JMFSchemaIdException : JMFException
    {
        public JMFSchemaIdException()
        {
        }

        public JMFSchemaIdException(String message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A discrepancy was detected between the content of a JMFMessage
    /// and a JMFSchema against which its content is being validated.
    /// </summary>
    public class JMFSchemaViolationException : JMFException
    {
        public JMFSchemaViolationException()
        {
        }

        public JMFSchemaViolationException(String message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Attempt to access a component of a structure that has no value assigned in any version.
    /// </summary>
    public class JMFUninitializedAccessException : JMFException
    {
        public JMFUninitializedAccessException()
        {
        }

        public JMFUninitializedAccessException(String reason)
            : base(reason)
        {
        }
    }
}
