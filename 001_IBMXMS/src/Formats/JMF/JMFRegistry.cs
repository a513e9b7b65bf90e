/*
 * Central registry for schemas and encapsulation managers, and factory for messages, native parts,
 * type-tree nodes and schemas. Managers are registered under an int id. Schemas are registered
 * without a separate key and are retrieved by long id or by association object. The Decode and
 * CheckSchemata calls work on raw byte ranges given by an offset and a length.
 */
using System;

namespace IBM.XMS.Formats.JMF
{
    // Central registry of schemas and encapsulation managers
    public interface JMFRegistry
    {
        int JMFEncodingVersion
        {
            get;
        }

        void Register(JMFEncapsulationManager mgr, int id);

        JMFEncapsulationManager Retrieve(int id);

        void Register(JMFSchema schema);

        void RegisterAll(JMFSchema schema);

        JMFSchema Retrieve(long id);

        JMFSchema Retrieve(object association);

        JMFSchema[] RetrieveAll();

        JMFMessage NewMessage(JMFSchema schema);

        JMFNativePart NewNativePart(JMFSchema schema);

        JMFMessage Decode(JMFSchema schema, byte[] contents, int offset, int length);

        /// <summary>
        /// This Decode overload also takes an explicit encoding version and a long encoding value
        /// alongside the access schema.
        /// </summary>
        JMFMessage Decode(JMFSchema access, short version, long encoding, byte[] contents, int offset, int length);

        long[] CheckSchemata(short version, byte[] contents, int offset);

        JMFPrimitiveType CreateJMFPrimitiveType();

        JMFEnumType CreateJMFEnumType();

        JMFDynamicType CreateJMFDynamicType();

        JMFVariantType CreateJMFVariantType();

        JMFRepeatedType CreateJMFRepeatedType();

        JMFTupleType CreateJMFTupleType();

        JMFSchema CreateJMFSchema(JMFType typeTree);

        JMFSchema CreateDMFSchema(JMFType typeTree);

        JMFSchema CreateJMFSchema(byte[] frame);

        JMFSchema CreateJMFSchema(byte[] frame, int offset, int length);

        int GetTypeCode(System.Type type);

        void Copy(JMFNativePart source, JMFNativePart target, bool deep);
    }
}
