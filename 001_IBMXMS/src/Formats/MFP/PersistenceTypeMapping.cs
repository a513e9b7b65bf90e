/*
 * Maps a Reliability level to a PersistenceType: the three non-persistent levels give
 * NonPersistent, the two persistent levels give Persistent, and None gives Unknown.
 */
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  class PersistenceTypeMapping
  {
    internal static PersistenceType ReliabilityToPersistence(Reliability reliability)
    {
      switch (reliability)
      {
        case Reliability.None:
          return PersistenceType.Unknown;
        case Reliability.BestEffortNonPersistent:
          return PersistenceType.NonPersistent;
        case Reliability.ExpressNonPersistent:
          return PersistenceType.NonPersistent;
        case Reliability.ReliableNonPersistent:
          return PersistenceType.NonPersistent;
        case Reliability.ReliablePersistent:
          return PersistenceType.Persistent;
        case Reliability.AssuredPersistent:
          return PersistenceType.Persistent;
      }
      // Any Reliability value with no case above, such as an undefined numeric cast, also gives
      // Unknown.
      return PersistenceType.Unknown;
    }
  }
}
