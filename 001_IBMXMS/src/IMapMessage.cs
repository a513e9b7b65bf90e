/*
 * Message whose body is a set of named, typed values. MapNames enumerates the names and ItemExists
 * tests for one. Paired Get and Set methods read and write each primitive type, byte arrays,
 * strings and objects by name.
 */
using System.Collections;

namespace IBM.XMS
{
  public interface IMapMessage : IMessage, IPropertyContext
  {
   //
    // Properties
    //

    
    IEnumerator MapNames
    {
      get;
      // no setter
    }

    

    bool ItemExists(string name);

    bool GetBoolean(string name);
    
    byte GetByte     (string name);
   
    /// <summary>
    /// Signed byte values travel as a short here and in SetSignedByte; a short holds the whole
    /// range from -128 to 127.
    /// </summary>
    short GetSignedByte     (string name);
    
    byte[]       GetBytes    (string name);
   
    char GetChar     (string name);
    
    double    GetDouble   (string name);
    
    float    GetFloat    (string name);
   
    int    GetInt      (string name);
    
    long    GetLong     (string name);
    
    object GetObject   (string name);
    
    short    GetShort    (string name);
   
    string GetString   (string name);
    
    void SetBoolean    (string name, bool value);
    
    void SetByte       (string name, byte value);

    void SetSignedByte       (string name, short value);

    void SetBytes      (string name, byte[] value);
    
    /// <summary>
    /// This overload takes a slice of value, so offset 2 and length 3 on a 10-byte array select
    /// indexes 2, 3 and 4.
    /// </summary>
    void SetBytes      (string name, byte[] value, int offset, int length);
    
    void SetChar       (string name, char value);
    
    void SetDouble     (string name, double value);
    
    void SetFloat      (string name, float value);
   
    void SetInt        (string name, int value);
    
    void SetLong       (string name, long value);
    
    void SetObject     (string name, object value);
   
    void SetShort      (string name, short value);
    
    void SetString     (string name, string value);
    

  }
}
