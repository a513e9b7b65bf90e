using System;

namespace IBM.XMS.Provider
{
        //
        // A Reference to a message is essentially the message
        // plus extra information about how the message will
        // be used.  It does not define methods to get to this extra
        // information.  This is important because it allows one class
        // to be used for all destination providers without requiring
        // the creation of a new internal message reference class for
        // each and every provider.
        //
        // The reference class is used as an intermediate
        // between the various message implementations and the
        // match space. This ensures that we don't tightly couple the
        // actual provider message implementations with the Match
        // Space.
        //
        public interface ProviderMessageReference : ICloneable
        {
                #region Public Methods and Properties

                /// <summary>
                /// These three levels rank how much of the message is present; DataQuantity holds
                /// one of them.
                /// </summary>
                int NO_DATA
                {
                        get;
                }

                int HEADER_DATA{
                        get;
                }

                int FULL_DATA
                {
                        get;
                }
                ProviderMessage Message
                {
                        get;
                }
                int DataQuantity
                {
                        get;
                }
                /// <summary>
                /// Gives the byte form the selector matches against, so every implementation must
                /// produce the same layout.
                /// </summary>
                byte[] Flatten(); // for use by the selector as well (higer level impls to honour this formatting)..

                object Clone();

                #endregion
        }
}
