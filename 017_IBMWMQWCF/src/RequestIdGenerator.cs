#region Using declarations
using System;
using System.ServiceModel;
using System.Text;
#endregion
 
namespace IBM.WMQ.WCF
{
  /// <summary>Summary description for RequestId.</summary>
  public class RequestIdGenerator
  {
    #region consts and statics
    public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/common/RequestIdGenerator.cs";
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(RequestIdGenerator));
 
    #endregion
 
    #region Code - methods
 
    /// <summary>Create a generator to create new request ids</summary>
    public RequestIdGenerator()
    {
      if (trace_.EntryEnabled) trace_.Entry("<init>RequestIdGenerator()");
            
      // The 16-byte root is fixed for the life of this generator; each id adds an 8-byte counter
      // to it, so ids stay apart across generators.
      root_ = Guid.NewGuid().ToByteArray();
      if (root_ == null || root_.Length != 16)
      {
        Exception e = WcfMQExceptionHelper.Create(typeof(ArgumentException), "NULL_OBJECT_WCFCH0007", 
                                                  new object[] {root_}, this, null, "WCF002002");
        if (trace_.EntryEnabled) trace_.throwBlock("<init>RequestIdGenerator()", e);
        throw e;
      }
      rootStr_ = Bin2Hex(root_);
      
      if (trace_.EntryEnabled) trace_.Exit("<init>RequestIdGenerator()");
    }
 
 
    /// <summary>The root element of this generator converted to a string format (for debug 
    /// purposes only</summary>
    public string Root
    {
      get { return rootStr_; }
    }
    #endregion
 
    #region Code - methods
 
    /// <summary>Get a new correlation Id</summary>
    /// <returns>The correlation Id</returns>
    public byte[] GetNewId()
    {
      if (trace_.EntryEnabled) trace_.Entry("GetNewId()");
      ulong request;
      // Get the next ulong that is used here without requiring all subsequent operations to lock
      // this object
      lock (this)
      {
        // Only the increment is locked. The id is built outside the lock, as no other instance
        // state is touched there. The counter wraps to 0 after ulong.MaxValue.
        request = request_++;
      }
      // now we have the unique part of our id that we need to merge with our root
      byte[] newId = new byte[24]; // 16 + 8 bytes
      root_.CopyTo(newId, 0);
      // BitConverter uses the machine's byte order, so the counter bytes are not in a fixed order.
      // On little-endian hardware, counter 1 is written as 01 followed by seven 00 bytes.
      BitConverter.GetBytes(request).CopyTo(newId, 16);
      if (trace_.EntryEnabled) trace_.Exit("GetNewId()", newId);
      return newId;
    }
 
    /// <summary>As for <see cref="GetNewId"/>, but returns the id as a string format for 
    /// debugging/tracing purposes</summary>
    /// <returns></returns>
    public string GetNewIdAsString()
    {
      return Bin2Hex(GetNewId());
    }
    #endregion
 
    #region Static - methods
    /// <summary>Convert a binary array to a hex string (lowercase)</summary>
    /// <param name="id">Byte array to convert</param>
    /// <returns>The id as a hex string</returns>
    public static string Bin2Hex(byte[] id)
    {
        string hex = null;
        if (id != null)
        {
            // Two characters per byte: the high nibble first, then the low nibble. For example,
            // 0xAF becomes "af".
            char[] hexChars = new char[id.Length*2];
 
            for (int i = 0; i < id.Length; i++)
            {
                byte b = (byte) (id[i] >> 4);
                hexChars[i*2] = (char) ((b > 9) ? 'a' + (b - 10) : '0' + b);
                b = (byte) (id[i] & 0x0f);
                hexChars[i*2 + 1] = (char) ((b > 9) ? 'a' + (b - 10) : '0' + b);
            }
 
            // The "ID:" prefix is what Hex2Bin expects. A 24-byte id gives 3 + 48 = 51 characters.
            hex = "ID:" + new string(hexChars);
        }
 
        // A null array gives a null string.
        return hex;
    }
 
    /// <summary>Convert from a hex string to a byte array</summary>
    /// <param name="hex">byte as lowercase hex string</param>
    /// <returns>The id as a byte array</returns>
    /// <exception cref="CommunicationException">If hex is not a valid string of length 
    /// JMSPropertyLayer.MessageIdStringValueLength</exception>
    public static byte[] Hex2Bin(string hex)
    {
        if (hex == null || hex.Length == 0)
        {
            // Null or empty text gives an all-zero id of MQ_MSG_ID_LENGTH bytes instead of an
            // error.
            return new byte[MQC.MQ_MSG_ID_LENGTH];
        }
        // Remove leading ID: and calculate length of string remaining
        int startAt = 3;
        int length = hex.Length - startAt;
        // Only the 24-byte form is accepted: "ID:" followed by exactly 48 hex digits.
        if (length != 48 || !hex.StartsWith("ID:"))
        {
            Exception e = WcfMQExceptionHelper.Create(typeof(CommunicationException), "BAD_MSGID_WCFCH0319", 
                                                       new object[] {hex}, null, null);
            if (trace_.EntryEnabled) trace_.throwBlock("Hex2Bin(String)", e, 1);
            throw e;
        }
        length /= 2;
        byte[] bytes = new byte[length];
        try
        {
            for (int i = 0; i < length; i++)
            {
                string pair = hex.Substring(((2*i) + startAt), 2);
                // Convert.ToByte also accepts uppercase digits. Any non-hex pair is reported as a
                // bad message id.
                bytes[i] = Convert.ToByte(pair, 16);
            }
        }
        catch(Exception ex)
        {
            // Transform the exception to a 'bad state' exception
            Exception e = WcfMQExceptionHelper.Create(typeof(CommunicationException), "BAD_MSGID_WCFCH0319", 
                                                      new object[] {hex}, null, ex);
            if (trace_.EntryEnabled) trace_.throwBlock("Hex2Bin(String)", e, 2);
            throw e;
        }
        return bytes;
    }
    #endregion
    #region data
    private byte[] root_;
    private string rootStr_;
    private ulong request_;
    #endregion
  }
}
