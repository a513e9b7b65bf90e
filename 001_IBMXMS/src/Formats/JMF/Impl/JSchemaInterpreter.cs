using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;

namespace IBM.XMS.Formats.JMF.Impl
{
    // The pipeline of data to be encoded and schemata decoded from an ID-SCHEMA
    // data block is separated from the main JSchema object in order to reduce the size.
    // This prevents many building blocks of the JSchema to be stored in each
    // messages.
    // In order to encode,we need to have access to the schema of the target message, and
    // to decode, we need to have access to the encoded pool of data.
    // In order to accomodate the cloning of the JMF messages through sending them
    // on busses, each message is self-contained.
    // Therefore these variables must be brought into the JMFMessage object.

    interface JSchemaInterpreter
    {
        /// <summary>
        /// The offset and length mark the encoded message within the contents; bytes outside that
        /// range are not part of it.
        /// </summary>
        JMFMessage Decode(
                                        JSchema schema,
                                        byte[] contents,
                                        int offset,
                                        int length);

        /// <summary>
        /// Returns the ids of the schemas the encoded data needs, so they can be fetched before
        /// Decode is called.
        /// </summary>
        long[] CheckSchemata(byte[] contents, int offset);

        JMFMessage NewMessage(JSchema schema);
        /// <summary>
        /// Produces a fresh encoding of an existing message.
        /// </summary>
        JMFMessage ReEncode(JMFMessage currMessage);

    }
}
