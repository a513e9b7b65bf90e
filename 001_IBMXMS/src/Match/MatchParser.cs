/*
 * Declares a parser contract that exposes only its resulting ISelector, through a read-only
 * property.
 */
using IBM.XMS.Util;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match
{
    public interface MatchParser
        {

                ISelector Selector{
                        get;
                }
        }

    }//namespace
