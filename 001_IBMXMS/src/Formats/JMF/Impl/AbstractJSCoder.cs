/*
 * Holds one shared coder per primitive type, created together in a static constructor, and a base
 * class for coders whose DMF length, encode and decode steps fall back to the JMF ones. Subclasses
 * supply the five abstract operations. The three DMF methods are virtual, so a coder whose DMF
 * layout differs overrides them and leaves the JMF path unchanged.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// The static constructor runs before any of these fields is first read, so each one is already
    /// set when used and all users share the same instance.
    /// </summary>
    internal struct JSCoder_Fields
    {
        internal static JSCoder BOOLEAN;
        internal static JSCoder BYTE;
        internal static JSCoder SHORT;
        internal static JSCoder CHAR;
        internal static JSCoder INT;
        internal static JSCoder LONG;
        internal static JSCoder FLOAT;
        internal static JSCoder DOUBLE;

        static JSCoder_Fields()
        {
            BOOLEAN = new BooleanJSCoder();
            BYTE = new ByteJSCoder();
            SHORT = new ShortJSCoder();
            CHAR = new CharJSCoder();
            INT = new IntJSCoder();
            LONG = new LongJSCoder();
            FLOAT = new FloatJSCoder();
            DOUBLE = new DoubleJSCoder();
        }
    }

    public abstract class AbstractJSCoder : JSCoder
    {
        public abstract int GetEncodedLength(object val, int indirect, JMFMessage message);
        public abstract int Encode(byte[] frame, int offset, object val, int indirect, JMFMessage message);
        public abstract object Decode(byte[] frame, int offset, int indirect, JMFMessage message);
        public abstract object Validate(object val, int indirect);
        public abstract object Copy(object val, int indirect);


        /// <summary>
        /// By default the DMF length is the JMF length. An override here should stay consistent
        /// with EncodeDMF, because both are measured against the same frame.
        /// </summary>
        public virtual int GetDMFEncodedLength(object val,
                                    int indirect,
                                    JMFMessage message)
        {
            return GetEncodedLength(val, indirect, message);
        }

        public virtual int EncodeDMF(byte[] frame,
                            int offset,
                            object val,
                            int indirect,
                            JMFMessage message)
        {
            return Encode(frame, offset, val, indirect, message);
        }

        public virtual object DecodeDMF(byte[] frame,
                                int offset,
                                int indirect,
                                JMFMessage message)
        {
            return Decode(frame, offset, indirect, message);
        }
    }
}
