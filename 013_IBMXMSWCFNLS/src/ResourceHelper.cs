/*
 * Gives callers the assembly that holds this class.
 */
using System.Reflection;

namespace IBM.XMS.WCF.NLS
{
    public class ResourceHelper
    {
        /// <summary>
        /// Resolves to the assembly containing this code, not the caller's.
        /// </summary>
        public static Assembly Assembly { get { return Assembly.GetExecutingAssembly(); } }
    }
}
