/*
 * Declares a StringMatcher on SimpleMatcher whose only own code is trace registration and a
 * constructor passing the identifier to its base.
 */
using IBM.XMS.Impl;
using IBM.XMS.Util;

using IBM.XMS.Match;
using IBM.XMS.Match.Selector;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl

{
    internal class StringMatcher : SimpleMatcher
    {

        static readonly IBM.XMS.Util.TraceComponent tc = IBM.XMS.Util.Tr.Register(typeof(StringMatcher), "XmsMatchspace", XMC.RESOURCE_BUNDLE);

        #region Constructors
        internal StringMatcher(Identifier id) : base(id) {}

        #endregion Constructors
    }
}
