/*
 * Hands out one shared factory that builds ByteBufferImpl instances from a capacity, from a whole
 * byte array, or from a slice of an array.
 */
namespace IBM.XMS.Util
{
   public sealed class ByteBufferFactory : IByteBufferFactory
   {
      static private IByteBufferFactory instance_;

      /// <summary>
      /// The static constructor creates the single instance before Instance is first read, so every
      /// caller gets the same object.
      /// </summary>
      static ByteBufferFactory()
      {
         instance_ = new ByteBufferFactory();
      }

      static public IByteBufferFactory Instance
      {
   	   get
   	   {
   	      return instance_;
   	   }
   	}

      private ByteBufferFactory()
      {

      }

      /// <summary>
      /// Returns false, and Release does nothing, so callers may drop buffers without calling
      /// Release.
      /// </summary>
      public bool MustReleaseBuffers
      { 
         get
         { 
            return false;
         } 
      } 

      public IByteBuffer Make(int capacity)
      { 
         return new IBM.XMS.Util.Impl.ByteBufferImpl(capacity); 
      } 

      public IByteBuffer Make(byte[] buffer)
      { 
         return new IBM.XMS.Util.Impl.ByteBufferImpl(buffer); 
      } 

      public IByteBuffer Make(byte[] buffer, int offset, int length)
      { 
         return new IBM.XMS.Util.Impl.ByteBufferImpl(buffer, offset, length); 
      } 

      public void Release(IByteBuffer byteBuffer)
      {
      } 
   }
}
