namespace IBM.XMS.Util
{
   using System; 
   using System.IO; 
   using System.Text; 

   /// <summary> 
   /// This class provides support for serializing cross-platform safe 
   /// data types, similar in spirit to the Java DataOutputStream. 
   /// </summary> 
   public sealed class DataWriter : IDisposable
   { 
      /// <summary> 
      /// Normal Constructor for DataWriter. 
      /// </summary>
      /// <param name="output">The underlying bytestream to send data over, which is
      /// expected to be network-order, and parseable by any platform. 
      /// </param> 
      public DataWriter(Stream output) 
      { 
         if (tc.EntryEnabled) Tr.Entry(tc, "DataWriter"); 
         if(tc.DebugEnabled) Tr.Debug(tc, "ctor(): output = " + output); 

         try 
         { 
            if (output == null) 
            { 
               if(tc.DebugEnabled) Tr.Debug(tc, "ctor(): output == null."); 
               throw new ArgumentNullException("output"); 
            } 
            if ( !output.CanWrite ) 
            {  
               if(tc.DebugEnabled) Tr.Debug(tc, "ctor(): output not writeable!"); 
               // Only writable streams are accepted.
               throw new ArgumentException();
            } 

            this.output_ = output; 
         }  
         finally  
         { 
            if (tc.EntryEnabled) Tr.Exit(tc, "DataWriter"); 
         } 
      } 

      #region Disposal internals 
      private void ThrowIfDisposed() 
      { 
         if (disposed_) 
         { 
            if (tc.EventEnabled) Tr.Event(tc, "ThrowIfDisposed():  Object is diposed, throwing exception."); 
            throw new ObjectDisposedException(GetType().FullName); 
         } 
      } 

      private void Dispose(bool disposing) 
      { 
         if (!disposed_) 
         { 
            // Disposing this writer also disposes the stream it was given.
            if (disposing) output_.Dispose(); 
            disposed_ = true; 
         } 
      } 
      #endregion 

      /// <summary> 
      /// Get the internal (base stream) of the DataWriter. 
      /// </summary> 
      public Stream BaseStream 
      { 
         get  
         { 
            ThrowIfDisposed(); 
            return output_; 
         } 
      } 

      /// <summary> 
      /// Close the DataWriter, closing the output stream and freeing any 
      /// external resources associated with the output stream as well. 
      /// Closing FIS multiple times is legal, and will not throw an exception. 
      /// </summary> 
      public void Close() 
      { 
         Dispose(); 
      } 

      /// <summary> 
      /// Flush the underlying stream, sending any buffered data to the underlying 
      /// transport.  Note that this be a no-op if unbuffered. 
      /// </summary> 
      public void Flush() 
      { 
         ThrowIfDisposed(); 
         output_.Flush(); 
      } 

      /// <summary> 
      /// Write an unsigned byte. 
      /// </summary>
      /// <param name="value">The byte to write.
      /// </param> 
      public void Write(byte value)  
      { 
         ThrowIfDisposed(); 
         output_.WriteByte(value); 
      } 

      /// <summary> 
      /// Write a byte array into the output. 
      /// </summary>
      /// <param name="value">The byte array to write. 
      /// </param>
      /// <param name="offset">The offset into the array. 
      /// </param>
      /// <param name="length">The length of data (starting from offset) to write. 
      /// </param> 
      public void Write(byte[] value, int offset, int length)  
      { 
         ThrowIfDisposed(); 
         output_.Write(value,offset,length); 
      } 
      
      /// <summary> 
      /// Write a boolean value. 
      /// </summary>
      /// <param name="value">The value to write. 
      /// </param> 
      public void Write(bool value)  
      { 
         ThrowIfDisposed(); 
         Write((byte) (value ? 1 : 0)); 
      } 

      /// <summary> 
      /// Write a character as unsigned-16. 
      /// </summary>
      /// <param name="value">The character to write as an unsigned-16. 
      /// </param> 
      public void Write(char value)  
      { 
         ThrowIfDisposed(); 
         // The bytes go through Write(short), so they come out in BitConverter's byte order.
         Write((short) value); 
      } 

      /// <summary> 
      /// Write a character string, in UTF-8.
      /// </summary>
      /// <param name="value">The string to write out, in UTF-8. 
      /// </param> 
      public void Write(string value)
      { 
         ThrowIfDisposed(); 
         if (encoder == null)
         {  
             encoder = new UTF8Encoding(false, true /* true --> throw on bad encoding */); 
         } 
         byte[] data = encoder.GetBytes(value);  
         // The cast truncates silently, but the check that follows throws for any length over
         // 0x7FFF before anything is written.
         short length = (short)data.Length; 
         if (data.Length > 0x7FFF) 
         {  
             throw new ArgumentOutOfRangeException("value"); 
         } 
         // The length prefix is big-endian, unlike the integer writers, which use BitConverter's
         // machine order.
         temp_[0] = (byte)(length >> 8); 
         temp_[1] = (byte)(length); 
         Write(temp_, 0, sizeof(short)); 
         Write(data, 0, data.Length); 
      } 

      /// <summary> 
      /// Write a signed 32-bit integer. 
      /// </summary> 
      /// <param name="value">The integer to write as a signed 32-bit. 
      /// </param> 
      public void Write(int value) 
      { 
         ThrowIfDisposed(); 
         // This replaces temp_ with a new array in machine byte order, so on little-endian hosts
         // the bytes are not in network order.
         temp_ = BitConverter.GetBytes(value); 
         Write(temp_, 0, sizeof(int)); 
      } 

      /// <summary> 
      /// Write a signed 16-bit integer. 
      /// </summary> 
      /// <param name="value">The integer to write as a signed 16-bit. 
      /// </param> 
      public void Write(short value)
      { 
         ThrowIfDisposed(); 
         temp_ = BitConverter.GetBytes(value); 
         Write(temp_, 0, sizeof(short)); 
      } 

      /// <summary> 
      /// Write a signed 64-bit integer 
      /// </summary> 
      /// <param name="value">The integer to write as a signed 64-bit. 
      /// </param> 
      public void Write(long value) 
      { 
         ThrowIfDisposed(); 
         temp_ = BitConverter.GetBytes(value); 
         Write(temp_, 0, sizeof(long)); 
      } 

      /// <summary> 
      /// Write a single-precision float number. 
      /// </summary> 
      /// <param name="value">The number to write. 
      /// </param> 
      public void Write(float value)  
      { 
         ThrowIfDisposed();
         // hack
         Write(BitConverter.ToInt32(BitConverter.GetBytes(value), 0)); 
      } 

      /// <summary> 
      /// Write a double-precision float number. 
      /// </summary> 
      /// <param name="value">The number to write. 
      /// </param> 
      public void Write(double value)  
      { 
         ThrowIfDisposed(); 
         // hack
         Write(BitConverter.ToInt64(BitConverter.GetBytes(value), 0)); 
      } 

      /// <summary> 
      /// Trigger a seek of the underlying byte stream. 
      /// </summary> 
      /// <param name="offset">The offset to seek. 
      /// </param>
      /// <param name="origin">The origin of the seek (see System.IO.SeekOrigin) 
      /// </param>
      public long Seek(int offset, SeekOrigin origin)  
      { 
         ThrowIfDisposed(); 
         return output_.Seek(offset, origin);  
      } 

      // backing for normal methods. 
      private Stream output_; 
      private UTF8Encoding encoder; 
      private bool disposed_; 

      /// <summary>
      /// Scratch space for the string length prefix. The integer writers reassign it.
      /// </summary>
      private byte[] temp_ = new byte[8]; 

      //-----------------------------------------------------------------------
      // Trace
      //-----------------------------------------------------------------------
      /// <summary> 
      /// Trace instance for this class.
      /// </summary> 
      private static readonly TraceComponent tc = Tr.Register(typeof(DataWriter),
         "XmsUtil",
         "amqmxmsstd.NLS.CWSIUMessages");
        
     #region IDisposable Members
     /// <summary>
     /// Dispose the DataWriter, closing the output stream.
     /// </summary>
     public void Dispose()
     {
        // Sets disposed_, so later calls throw ObjectDisposedException and a second Dispose does
        // nothing.
        Dispose(true);
     }

      #endregion
   } 
}
