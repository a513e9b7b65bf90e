/*
 * Probe identifier strings matching those that Reference passes to ExceptionHelper.Create when it
 * fails.
 */
using System;

namespace IBM.XMS.Admin
{
    class AdminProbeIds
    {
        #region Reference.cs

        internal const String Reference_Lookup_1 = "XMS_ADMIN_1";
        internal const String Reference_Dereference_1 = "XMS_ADMIN_10";

        #endregion
    }
}
