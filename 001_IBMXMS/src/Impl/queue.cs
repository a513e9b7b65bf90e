using System;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// This class implements the IQueue interface.
    /// </summary>
    internal class Queue : Destination, IQueue
    {

        /// <summary>
        /// Private trace class
        /// </summary>
        private static readonly Util.TraceComponent tc = Util.Tr.Register(typeof(Queue),
                                                                          "XmsExternal",
                                                                          "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        /// Stem for all queue names.
        /// e.g. to encode a queue notation "queue://myqueue"
        /// </summary>
        public const string QUEUE_STEM = "queue";

        /// <summary>
        /// Queue prefix for encoding queue name with its type,
        /// e.g. "queue://myqueue"
        /// </summary>
        public const string QUEUE_PREFIX = QUEUE_STEM + "://";

        /// <summary>
        /// Queue constructor
        /// </summary>
        ///<param name="connType">type of connection the destination is aimed at</param>
        public Queue(Core.ConnectionType connType) : base(connType)
        {
            if (tc.EntryEnabled)
            {
                Util.Tr.Entry(tc, "ctor()");
            }

            if (tc.EntryEnabled)
            {
                Util.Tr.Exit(tc, "ctor()");
            }
        }

        /// <summary>
        /// Get queue name of queue.
        /// </summary>
        /// <returns>queue name</returns>
        public String QueueName
        {
            // QueueName is only another name for the base Name property; reading or writing either
            // one changes the same value.
            get
            {
                try
                {
                    if (tc.EntryEnabled)
                    {
                        Util.Tr.Entry(tc, "QueueName.get()");
                    }

                    // Note - the underlying Core class instancevariable is named
                    // "name", which just happens to be what this JMS method should
                    // return.  So save notes about the difference.
                    String returnName = this.Name;
                    if (tc.DebugEnabled)
                    {
                        Util.Tr.Debug(tc, "QueueName.get(): name = " + returnName);
                    }

                    return returnName;
                }
                finally
                {
                    if (tc.EntryEnabled)
                    {
                        Util.Tr.Exit(tc, "QueueName.get()");
                    }
                }
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled)
                    {
                        Util.Tr.Entry(tc, "QueueName.set()");
                    }

                    if (tc.DebugEnabled)
                    {
                        Util.Tr.Debug(tc, "QueueName.set(): name = " + value);
                    }

                    // Note - the underlying Core class instancevariable is named
                    // "name", which just happens to be what this JMS method should
                    // return.  So save notes about the difference.
                    this.Name = value;
                }
                finally
                {
                    if (tc.EntryEnabled)
                    {
                        Util.Tr.Exit(tc, "QueueName.set()");
                    }
                }
            }
        }

        /// <summary>
        /// Get destination type, returning that it is a queue.
        /// </summary>
        public override DestinationType TypeId
        {
            get
            {
                // Always Queue, whatever the connection type given to the constructor.
                return DestinationType.Queue;
            }
        }

        /// <summary>
        /// Return as string.  some ToString implements return string,
        /// so the IQueue is implemented via IQueue.ToString().  Note the
        /// interface implementation is only called when object is
        /// called as IQueue, so other methods must access via ToString().
        /// (as interface is not inherited).
        /// </summary>
        string IQueue.ToString()
        {
            // Explicit interface method: reached only through an IQueue reference, and it returns
            // the base class's string.
            return base.ToString();
        }
    }
}
