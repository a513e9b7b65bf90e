namespace IBM.XMS.Util
{
   using System; 
   using System.Text;

   using static IBM.XMS.XMSC;

   /// <summary>
   /// A wrapper class for .Net strings, which 
   /// allows strings to be sent across the wire. 
   /// A string is encoded as 16-bit unsigned 
   /// integer indicating the length followed 
   /// by the UTF8 character bytes. 
   /// </summary> 
   public class CommsString
   {
      /// <summary>  
      /// Default constructor.  Sets a null string.  
      /// </summary> 
      public CommsString() 
      { 
         SetString(null); 
      } 

      /// <summary>  
      /// Constructor.  Sets the string value.  
      /// See SetString() for possible exceptions. 
      /// </summary> 
      /// <param name="s"> The new string. The string may be null. 
      /// </param> 
      public CommsString(string s) 
      {  
         SetString(s);  
      } 

      /// <summary>  
      /// Constructor.  Decodes the buffer to get the string value.  
      /// See Decode() for possible exceptions. 
      /// </summary> 
      /// <param name="buf"> The byte buffer containing the encoded string. 
      /// </param>  
      public CommsString(IByteBuffer buf) 
      {  
         Decode(buf);  
      } 

      /// <summary> 
      /// Set the string. 
      /// </summary> 
      /// <param name="s"> The new string. The string may be null, in  
      /// which case computing the byte array of the string is skipped. 
      /// </param> 
      public void SetString(string s) 
      { 
         if ( tc.EntryEnabled ) Tr.Entry(tc, "SetString"); 

         // A null string is held as a single byte with isNull_ set, so the encoded form is a
         // length of 1 followed by one zero byte.
         if (s != null) 
         { 
            byte[] temp;
            try 
            { 
               // Passing true makes the encoder throw on invalid text, such as lone surrogates,
               // rather than substitute characters.
               UTF8Encoding encoding = new UTF8Encoding(false, true); 
               temp = encoding.GetBytes(s); 
            } 
            catch (ArgumentException exception) 
            { 
               Tr.Error(tc, "UNSUPPORTED_STRING_ENCODING_SICO8005", "UTF8", exception); 
               throw; 
            } 
            // The check runs before any field is assigned, so a string that is too long leaves the
            // previous value in place.
            Validate(temp.Length); 
            str_ = s; 
            bytes_ = temp; 
            length_ = bytes_.Length; 
            isNull_ = false; 
         } 
         else  
         { 
            bytes_ = new byte[1]; 
            str_ = null; 
            length_ = 1; 
            isNull_ = true; 
         } 

         if ( tc.EntryEnabled ) Tr.Exit(tc, "SetString"); 
      } 

      /// <summary> 
      /// Set the byte array of the string. 
      /// </summary> 
      /// <param name="bytes"> Array of the string bytes. The array must not be null. 
      /// </param> 
      public void SetBytes(byte[] bytes) 
      { 
         if ( tc.EntryEnabled ) Tr.Entry(tc, "SetBytes"); 

         if (bytes == null) 
         { 
            if(tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): bytes == null."); 
            throw new ArgumentNullException("bytes"); 
         } 
         int byteLength = bytes.Length; 
         // A lone NUL byte is read as the null marker, which makes the decoding of a null from
         // SetString symmetric.
         if (byteLength == 1 && bytes[0] == '\0') 
         { 
            isNull_ = true; 
            length_ = 1; 
            bytes_ = bytes; 
            str_ = null; 
         } 
         else 
         { 
            char[] temp;
            try 
            { 
               UTF8Encoding encoding = new UTF8Encoding(false, true); 
               Decoder decoder = encoding.GetDecoder(); 
               temp = new char[decoder.GetCharCount(bytes, 0, byteLength)];
               decoder.GetChars(bytes, 0, byteLength, temp, 0);
            }
            catch (ArgumentException exception) 
            { 
               Tr.Error(tc, "UNSUPPORTED_STRING_ENCODING_SICO8005", "UTF8", exception); 
               throw; 
            } 
            // The decode runs first, so bytes that are not valid UTF-8 throw before this length
            // check.
            Validate(byteLength); 
            str_ = new string(temp); 
            length_ = byteLength; 
            // The caller's array is kept without a copy, so later changes to it change this
            // object.
            bytes_ = bytes; 
            isNull_ = false;
         } 

         if (tc.EntryEnabled) Tr.Exit(tc, "SetBytes"); 
      } 

      /// <summary> 
      /// Encode the objects state into a byte buffer.
      /// </summary> 
      /// <param name="buf"> The buffer to encode the object onto. 
      /// </param> 
      public void Encode(IByteBuffer buf) 
      { 
         if ( tc.EntryEnabled) Tr.Entry(tc, "Encode"); 

         if (buf == null) 
         { 
            if (tc.DebugEnabled) Tr.Debug(tc, "Encode(): buf == null."); 
            throw new ArgumentNullException("buf"); 
         } 
         // The two bytes are for the length prefix. For example, "abc" needs 3 + 2 = 5 bytes.
         if (buf.NumberRemaining < (length_ + 2)) 
         { 
            if (tc.DebugEnabled && buf != null) 
            { 
               Tr.Debug(tc, "Encode(): buf.NumberRemaining = " + buf.NumberRemaining + ". Must be at least " + (length_ + 2));
            } 
            throw new ArgumentOutOfRangeException("buf"); 
         } 

         // The cast is safe because Validate caps length_ at 0x7FFF.
         buf.WriteShort((short) length_); 
         buf.Write(bytes_);  

         if ( tc.EntryEnabled ) Tr.Exit(tc, "Encode"); 
      } 

      /// <summary> 
      /// Decode the object's state out of 
      /// a byte buffer. 
      /// </summary> 
      /// <param name="buf"> The buffer to decode the object from. 
      /// </param> 
      public void Decode(IByteBuffer buf) 
      { 
         if ( tc.EntryEnabled ) Tr.Entry(tc, "Decode"); 

         if (buf == null) 
         { 
            if (tc.DebugEnabled) Tr.Debug(tc, "Decode(): buf == null."); 
            throw new ArgumentNullException("buf"); 
         } 
         if (buf.NumberRemaining < 2) 
         { 
            if (tc.DebugEnabled && buf != null) 
            { 
               Tr.Debug(tc, "Encode(): buf.NumberRemaining = " + buf.NumberRemaining + ". Must be at least " + length_ + 2);
            }            throw new ArgumentOutOfRangeException("buf"); 
         } 

         // The length is a signed short, so a prefix of 0x8000 or above reads as negative and is
         // rejected.
         int byteLen = buf.ReadShort(); 
         if (byteLen < 0) 
         { 
            if (tc.DebugEnabled) Tr.Debug(tc, "Decode(): byteLen (" + byteLen + ") <= 0. Invalid length!"); 
            throw new ArgumentOutOfRangeException("buf"); 
         } 

         byte[] tempBytes = new byte[byteLen]; 
         buf.Read(tempBytes, 0, byteLen); 

         // An empty body goes through the UTF-8 path and gives an empty string that is not null.
         SetBytes(tempBytes); 

         if (tc.EntryEnabled) Tr.Exit(tc, "Decode"); 
      } 

      /// <summary> 
      /// check the length of the string to ensure it doesn't exceed the max array 
      /// size for a short. 
      /// </summary> 
      /// <param name="length"> The length to check. 
      /// </param>  
      private static void Validate(int length) 
      { 
         // The limit is short.MaxValue, so the length still fits the signed 16-bit prefix.
         if (length > 0x7FFF) 
         { 
            Tr.Error(tc, "STRING_TOO_LONG_SICO8006", length, (short)0x7FFF); 
            throw new ArgumentOutOfRangeException(nls.FormatResString("STRING_TOO_LONG_SICO8006", length, (short)0x7FFF)); 
         } 
      } 

      public String String  
      { 
         get  
         {  return str_; }  
         set  
         {  
            SetString(value); 
         }  
      } 

      public int EncodingLength  
      { 
         // The extra 2 is the length prefix.
         get  
         {  return length_ + 2; }  
      } 

      public short Length  
      { 
         get  
         {  return (short) length_; }  
      } 

      public byte[] Bytes  
      { 
         get  
         {  return bytes_; }  
         set  
         {  
            SetBytes(value); 
         }  
      } 

      public bool IsNull  
      {  
         get  
         {  return isNull_; } 
      }
 
      private String str_; 
      private byte[] bytes_; 
      private int length_; 
      private bool isNull_; 

//-----------------------------------------------------------------------
// Trace
//-----------------------------------------------------------------------
      private static readonly TraceComponent tc = Tr.Register(typeof(CommsString),
         "XmsUtil",
         "amqmxmsstd.NLS.CWSICMessages");

      private static NLSHelper nls = tc.NLSHelper; 
   } 


}
