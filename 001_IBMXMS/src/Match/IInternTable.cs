/*
 * Keyed store for interning objects that also supplies unique ids and a count.
 */
namespace IBM.XMS.Match
{
/// <summary> Interface for interning mechanism</summary>
public interface IInternTable
{
	int NextUniqueId {get;}
	
	object this[object key] {get;}
	
    void Add(object key, object element);
    
    void Remove(object key);
    
	int Count {get;}
}
}
