/*
 * Declares an ISelector that carries a name, an IValueAccessor, a schema id, an ordinal position,
 * a CaseOf link to another Identifier and a selector domain.
 */
using System;

namespace IBM.XMS.Match
{
    public interface Identifier : ISelector, ICloneable
    {
        IValueAccessor Accessor {
                get;
                set;
        }
        
        String Name {
            get;
            set;
        }

        
        #region SchemaInfo
        /// <summary>
        /// Redeclares ISelector.Type with the same int get and set shape, so one public property on
        /// an implementing class satisfies both.
        /// </summary>
        int Type{
                get;
                set;
        }
        
        long SchemaId{
                get;
        }
        
        int OrdinalPosition{
                get;
                set;
        }
        #endregion

        Identifier CaseOf {
                get;
                set;
        }
        
        int SelectorDomain {
                get;
                set;
        }
    }
}
