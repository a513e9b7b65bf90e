/*
 * Declares a named pool of objects with Add and Remove, a current Count and a MaxObjects limit. It
 * also declares a delegate that builds an IPool from a name and a context object.
 */
using System;

namespace IBM.XMS.Util {
        public delegate IPool CreatePoolHandler(String name, Object context);

        public interface IPool {

            #region Public Methods 
       
            Boolean Add (Object obj);

            Object Remove ();

            String Name{
                get;
            }

            int Count {
                get;
            }
        
            int MaxObjects {
                get;
            }
        
            #endregion
        }
}// namespace
