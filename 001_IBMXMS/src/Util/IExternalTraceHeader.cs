/*
 * Declares a single call that writes a header to a supplied StreamWriter.
 */
using System.IO;

namespace IBM.XMS.Util {
        public interface IExternalTraceHeader
        {
                void PrintHeader(StreamWriter sw);
        }
}//namespace
