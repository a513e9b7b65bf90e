using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.JMF.Impl
{
    // Accounts for the repeated types when encoding/decoding. Similar to the
    // JMFVaryingList. For more information refer to that interface.
    interface JSVaryingList : JMFList, System.Collections.IList, JMFMessageData
    {
        // Get the indirection of whats contained in this list. In javascript, there
        // can be any level of indirection supported in the core types. To decide
        // whether to encode this list as a direct encoding or in an indirect form,
        // the pool of data is examined to see how many indirect levels of arrays
        // We have
        int Indirection
        {
            // Zero means the elements are stored directly; each extra level is one more level of
            // nested arrays.
            get;
        }

        // If the element type is known at compile time, I will hold it in a coder so
        // that we dont have to try to determine the most primitive type on the fly.
        // If the element type is not known during compile (i.e. in a list to be
        // created during decode), then the type will be dynamically determined based
        // on the first encountered value and placed in this field so that it can be
        // returned ass needed for encoding/decoding.
        JSField ElementType
        {
            // May be null before any value has been seen in a list built during decode.
            get;
        }
    }
}
