using System;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;

namespace IBM.XMS.Formats.JMF.Impl
{
    // The purpose of this interface is to achieve a simmetry between primitives,
    // and repeated types and other derivatives, so no extra code is needed to
    // deal with enclosed primitives; whether we manipulate a primitive directly,
    // or an array of primitives, by the same token I invoke methods of the Coder
    // interface.
    // These should be synchronized with the JSVaryingList interface..
    // There are new Methods for doing the encoding decoding and copying of DMF
    // even though they are almost similar to the JMF as the DMF has auto-boxing
    // JMF doesn't. I.e. the main reason for duplicating is to be more X-efficient
    // so that if one fails we just play with that code bit not both.
    // The interpretations of all the methods are similar to their JMF counterparts.
    interface JSCoder
    {
        // Returns how many bytes are needed to store this object. It validates the passed-in object.
        int GetEncodedLength(Object val, int indirect, JMFMessage message);

        //Encodes the object in the frame. It first validates the object
        int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message);

        //Decodes the bytes from the frame into an object which is returned
        Object Decode(byte[] frame, int offset, int indirect, JMFMessage message);

        //Validate the value as coder.
        //Since coders, as opposed to ordinary types, have to locate their own
        // fields, they need means of "casting" values. That's
        //what the validate method is supposed to do. Validation can be overridden.
        Object Validate(Object val, int indirect);

        // A shortcut to deep-copying. Deep copying of arrays is similar to
        // primitives except for the root. Therefore, the root of an array to be
        // copied is validated to make sure it is an array.
        Object Copy(Object val, int indirect);

        // A new function to get the needed length for a DMF encoding.
        int GetDMFEncodedLength(Object val, int indirect, JMFMessage message);

        // New function to do the encoding to a DMF format.
        int EncodeDMF(byte[] frame, int offset, Object val, int indirect, JMFMessage message);

        // New function to do the decoding from a DMF format.
        Object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message);
    }
}
