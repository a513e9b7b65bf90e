using System;
using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// A test on one identifier (a SimpleTestConstants kind: true, false, equality, null, not null
    /// or a numeric range), made from a selector that names only that identifier.
    /// </summary>
    internal class SimpleTestImpl : ISimpleTest
    {
        private ISelector selector_;

        internal SimpleTestImpl(ISelector selector)
        {
            selector_ = selector;
            // Classifying a selector into a simple test comes with the selector engine (V6 issue).
            throw new NotImplementedException("SimpleTestImpl(ISelector)");
        }

        public virtual object Value { get; private set; }
        public virtual int Kind { get; private set; }
        public virtual System.ValueType Lower { get; private set; }
        public virtual bool LowIncl { get; private set; }
        public virtual ISelector[] Tests { get; private set; }
        public virtual bool UpIncl { get; private set; }
        public virtual System.ValueType Upper { get; private set; }
        public virtual Identifier Identifier { get; private set; }

        public virtual bool Combine(ISimpleTest other)
        {
            throw new NotImplementedException("SimpleTestImpl.Combine");
        }

        public virtual ISelector ToSelector()
        {
            throw new NotImplementedException("SimpleTestImpl.ToSelector");
        }

        /// <summary>
        /// Moves the tests this simple test cannot hold into the residual list; false when the
        /// simple test is left empty.
        /// </summary>
        internal virtual bool ShedSubtests(IList residual)
        {
            throw new NotImplementedException("SimpleTestImpl.ShedSubtests");
        }
    }
}
