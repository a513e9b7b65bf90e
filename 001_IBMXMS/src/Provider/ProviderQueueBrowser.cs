/*
 * Declares a closable browser that exposes its contents through a non-generic IEnumerator.
 */
using System.Collections.Generic;
using System.Collections;

namespace IBM.XMS.Provider
{
    public interface ProviderQueueBrowser: XmsPropertyContext
    {
        IEnumerator Enumeration
        {
            get;
        }
        void Close();

    }
}
