using System;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

/// <summary>
/// This abstract class emulates a Java Abstract Class
/// </summary>
namespace IBM.XMS.Impl
{
    /// <summary>
    /// Abstract base whose single instance is created by reflection from a configurable type name;
    /// subclasses supply CreateTransactionMgr.
    /// </summary>
    abstract class TransactionMgrFactory
    {
        // static string to hold the implementation factory class name
        private static string implClass_ = "IBM.XMS.Impl.LocalTransactionMgrFactory";

        private static volatile TransactionMgrFactory instance_ = null;

        /// <summary>
        /// Method CreateTransactionMgr
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public abstract ITransactionMgr CreateTransactionMgr(ISICoreConnection connection);

        /// <summary>
        /// Method TransactionMgrFactoryClass
        /// </summary>
        /// <value></value>
        public static string TransactionMgrFactoryClass
        {
            get
            {
                return implClass_;
            }
            // Only takes effect if set before Instance is first read; once the instance exists it
            // is never rebuilt.
            set
            {
                implClass_ = value;
            }
        }
        
        public static TransactionMgrFactory Instance
        {
            get
            {
                // Double checked locking pattern
                if (instance_ == null)
                {
                    // The outer null check skips the lock on every later call; the volatile field
                    // keeps other threads from seeing a half-built instance.
                    lock (typeof(TransactionMgrFactory))
                    {
                        // Checked again under the lock so two threads racing past the first check
                        // create only one instance.
                        if (instance_ == null)
                        {
                            // Assume the instance is supplied from the subclassed version of this class
                            instance_ = (TransactionMgrFactory) Activator.CreateInstance(Type.GetType(TransactionMgrFactory.TransactionMgrFactoryClass));
                        }
                    }
                }
                return instance_;
            }
        }
    }
}
