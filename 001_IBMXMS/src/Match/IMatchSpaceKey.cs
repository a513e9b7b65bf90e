namespace IBM.XMS.Match
{
/// <summary> The MatchSpaceKey interface is passed by users to the
/// MatchSpace in order to search for the MatchTargets based on the
/// contents of specified fields in the message.
/// 
/// Fields that are not of "primitive" types should be resolved to
/// scalar types like string or number or converted to one of these
/// scalar types by the user before passing the MatchSpaceKey
/// 
/// When used by the MatchSpace to lookup a MatchTarget corresponding
/// to a particular field value, the getIdentifierValue method is called
/// 
/// uniqueId is optional if it not needed to be used by the resolver
/// the MatchSpaceKey implementation may return a uniqueId of any format
/// that's most convenient 
/// </summary>
public interface IMatchSpaceKey
{
    /// <summary>
    /// Returns the value of the field named by id; ignoreType relaxes the type check on the value.
    /// </summary>
    object GetIdentifierValue(Identifier id, bool ignoreType);
}
}
