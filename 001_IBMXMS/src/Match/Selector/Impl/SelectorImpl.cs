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

        /// <summary>
        /// Equal subtrees (the same selector text) share one instance in the table, numbered with
        /// a unique id for the evaluation cache; each Intern adds a reference.
        /// </summary>
        public virtual ISelector Intern(IInternTable table)
        {
            string key = ToString();
            ISelector shared = (ISelector)table[key];
            if (shared == null)
            {
                shared = this;
                uniqueId_ = table.NextUniqueId;
                table.Add(key, this);
            }
            shared.IncRefCount();
            return shared;
        }

        /// <summary>
        /// Drops a reference taken by Intern; the last one takes the subtree out of the table.
        /// </summary>
        public virtual void Unintern(IInternTable table)
        {
            SelectorImpl shared = (SelectorImpl)table[ToString()];
            if (shared == null)
                throw new InvalidOperationException();
            if (--shared.refCount_ == 0)
            {
                table.Remove(ToString());
                shared.uniqueId_ = 0;
            }
        }

        /// <summary>
        /// Writes the subtree: the format version, then each node (EncodeSelf) in prefix order.
        /// </summary>
        public virtual void Encode(BinaryWriter buf)
        {
            buf.Write(SelectorConstants.VERSION);
            EncodeTree(this, buf);
        }

        private static void EncodeTree(ISelector sel, BinaryWriter buf)
        {
            sel.EncodeSelf(buf);
            if (sel is IOperator)
                foreach (ISelector operand in ((IOperator)sel).Operands)
                    EncodeTree(operand, buf);
        }

        /// <summary>
        /// Writes this node: its type, then what it holds (an identifier its name, a literal its
        /// value as text, an operator its operator code and operand count).
        /// </summary>
        public virtual void EncodeSelf(BinaryWriter buf)
        {
            buf.Write(type_);
            if (this is IOperator)
            {
                buf.Write(((IOperator)this).Op);
                buf.Write(((IOperator)this).Operands.Length);
                if (this is ILikeOperator)
                    buf.Write(((ILikeOperator)this).Pattern + (((ILikeOperator)this).Escaped ? ((ILikeOperator)this).Escape.ToString() : ""));
            }
            else
            {
                buf.Write(ToString());
            }
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
