using System;
using IBM.XMS.Util;

namespace IBM.XMS.Match
{
    /// <summary>
    /// Base for anything stored in the match space; Type is fixed at construction and Index is
    /// assigned later by the match space.
    /// </summary>
    public abstract class MatchTarget : ICloneable
    {
        private int type;
        private int index;

        public abstract object Clone();

        /// <summary> This constructor is used when the caller always knows the value for type.
        /// <p>Subclasses will have further parameters with which they
        /// may set <tt>discriminator</tt> and <tt>data</tt>.</p>
        /// 
        /// </summary>
        /// <param name="type">giving its type.
        /// </param>
        internal MatchTarget(int type)
        {
            this.type = type;
        }

        /// <summary> The Index is set when a subscription message is put to the Matchspace
        /// and the index assigned to it by the Matchspace is stored in it. 
        /// The index is used with the Matching module to give informaton about
        /// which subscriptions are matched
        /// by a particular event.
        /// 
        /// </summary>
        /// <returns>the index associated with this object.
        /// </returns>
        virtual public int Index
        {
	        get { return index; }
	        set { this.index = value; }
        }
        
        /// <summary> The type of this target, as given to the constructor.
        /// </summary>
        public int Type
        {
            get { return type; }
        }

        /// <summary>
        /// Copies through Clone so subclasses control what is copied; failures are recorded for
        /// diagnostics and then rethrown unchanged.
        /// </summary>
        public virtual MatchTarget Duplicate()
        {
            try
            {
                MatchTarget retvalue = (MatchTarget)Clone();
                return retvalue;
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e,"IBM.XMS.Match.MatchTarget", "XMS_MATCH_1", this);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

    }
}
