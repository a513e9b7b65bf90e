/*
 * Declares the contract for nodes that can be cloned through ICloneable, reference counted,
 * interned into and removed from an IInternTable, and written to a BinaryWriter by Encode or
 * EncodeSelf.
 */
using System.IO;


namespace IBM.XMS.Match
{
    public interface ISelector : System.ICloneable
    {

        int NumIds { get; }

        int RefCount { get; }

        int Type { get; set; }

        int UniqueId { get; set; }

        bool MayBeBoolean { get; }
        bool MayBeString { get; }
        bool MayBeNumeric { get; }
        bool MayBeObject { get; }
        
        ISelector Intern(IInternTable table);
        void Unintern(IInternTable table);

        void Encode(BinaryWriter buf);
        void EncodeSelf(BinaryWriter buf);

        void IncRefCount();

    }
}
