using System;
using System.IO;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// What every node of a parsed selector holds: its type (a SelectorConstants type code), its
    /// unique id once interned, its reference count and the number of identifiers below it.
    /// </summary>
    internal abstract class SelectorImpl : ISelector
    {
        protected int type_ = SelectorConstants.UNKNOWN;
        protected int uniqueId_ = 0;
        protected int refCount_ = 0;
        protected int numIds_ = 0;

        public virtual int NumIds
        {
            get { return numIds_; }
        }

        public virtual int RefCount
        {
            get { return refCount_; }
        }

        public virtual int Type
        {
            get { return type_; }
            set { type_ = value; }
        }

        public virtual int UniqueId
        {
            get { return uniqueId_; }
            set { uniqueId_ = value; }
        }

        public virtual bool MayBeBoolean
        {
            get { return type_ == SelectorConstants.BOOLEAN || type_ == SelectorConstants.UNKNOWN; }
        }

        public virtual bool MayBeString
        {
            get { return type_ == SelectorConstants.STRING || type_ == SelectorConstants.UNKNOWN; }
        }

        public virtual bool MayBeNumeric
        {
            get { return type_ == SelectorConstants.NUMERIC || (type_ <= SelectorConstants.DOUBLE && type_ >= SelectorConstants.INT) || type_ == SelectorConstants.UNKNOWN; }
        }

        public virtual bool MayBeObject
        {
            get { return type_ == SelectorConstants.OBJECT || type_ == SelectorConstants.UNKNOWN; }
        }

        public virtual void IncRefCount()
        {
            refCount_++;
        }

        public virtual ISelector Intern(IInternTable table)
        {
            // Interning of selector trees comes with the selector engine (V6 issue).
            throw new NotImplementedException("SelectorImpl.Intern");
        }

        public virtual void Unintern(IInternTable table)
        {
            throw new NotImplementedException("SelectorImpl.Unintern");
        }

        public virtual void Encode(BinaryWriter buf)
        {
            throw new NotImplementedException("SelectorImpl.Encode");
        }

        public virtual void EncodeSelf(BinaryWriter buf)
        {
            throw new NotImplementedException("SelectorImpl.EncodeSelf");
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
