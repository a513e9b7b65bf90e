using System ;
using IBM.XMS.Formats.JMF ;
using IBM.XMS.Util ;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Wraps a JMF native part with field access by accessor index. Getters return a default for
  /// absent fields, and failures are reported through FFDC rather than thrown.
  /// </summary>
  internal class JsMsgPart
  {
    private static readonly TraceComponent tc =
      Tr.Register(typeof(JsMsgPart),
      "XmsFormats",
      "amqmxmsstd.NLS.CWSIFMessages") ;



    /// <summary>
    /// The JMF part which is being encapsulated.
    /// </summary>
    /// 
    protected internal JMFNativePart jmfPart_ ;

    internal JsMsgPart()
    {
    }

    internal JsMsgPart(JMFNativePart part)
    {
      this.jmfPart_ = part ;
    }

    /// <summary>
    /// Unlike SetField, this passes JMFException on to the caller instead of reporting it.
    /// </summary>
    internal void SetFieldEx(int accessor, Object value)
    {
      jmfPart_.SetValue(accessor, value) ;
    }

    internal object GetFieldEx(int accessor)
    {
      Object val = null ;
      // Absent fields give null without a read. Exceptions from the read are not caught.
      if (jmfPart_.IsPresent(accessor))
      {
        return jmfPart_.GetValue(accessor) ;
      }
      return val ;
    }

    // General setting of values
    internal void SetField(int accessor, Object value)
    {
      try
      {
        // If this throws, the failure is only reported through FFDC. The caller cannot tell
        // whether the value was stored.
        jmfPart_.SetValue(accessor, value) ;
      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.SetField", "XMS_MFP_32", this,
          new Object[] {accessor,value}) ;
      }
    }

    //---------------------------------------------------------------------
    // Method: GetValue
    // Purpose: Gets the value of the field.
    // Parms:   accessor - identifier of the field in the class
    // Returns: object - the value of the field
    //---------------------------------------------------------------------
    internal Object GetField(int accessor)
    {
      Object value = null ;

      try
      {
        // Get the value if it is not null.
        if (jmfPart_.IsPresent(accessor))
        {
          // On an exception the method falls through and returns null, the same result as for an
          // absent field.
          return jmfPart_.GetValue(accessor) ;
        }

      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.GetField", "XMS_MFP_26", this,
          new Object[] {accessor}) ;
      }
      return value ;
    }

    // int Accessors
    internal void SetIntField(int accessor, int value)
    {
      try
      {
        jmfPart_.SetInt(accessor, value) ;
      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.SetIntField", "XMS_MFP_33", this,
          new Object[] {accessor,value}) ;
      }
    }

    //---------------------------------------------------------------------
    // Method: GetValue
    // Purpose: Gets the value of the int field.
    //---------------------------------------------------------------------
    internal int GetIntField(int accessor)
    {
      int value = 0 ;

      try
      {
        // Get the value if it is not null.
        if (jmfPart_.IsPresent(accessor))
        {
          // Absent fields and read failures both return 0, so the result cannot tell them apart
          // from a stored zero.
          value = jmfPart_.GetInt(accessor) ;
        }

      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.GetIntField", "XMS_MFP_27", this,
          new Object[] {accessor}) ;
      }
      return value ;
    }

    // long Accessors
    internal void SetLongField(int accessor, long value)
    {
      try
      {
        jmfPart_.SetLong(accessor, value) ;
      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.SetLongField", "XMS_MFP_34", this,
          new Object[] {accessor,value}) ;
      }
    }

    //---------------------------------------------------------------------
    // Method: GetValue
    // Purpose: Gets the value of the long field.
    //---------------------------------------------------------------------
    internal long GetLongField(int accessor)
    {
      long value = 0 ;

      try
      {
        // Get the value if it is not null.
        if (jmfPart_.IsPresent(accessor))
        {
          // Absent fields and read failures both return 0.
          value = jmfPart_.GetLong(accessor) ;
        }

      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.GetLongField", "XMS_MFP_28", this,
          new Object[] {accessor}) ;
      }
      return value ;
    }


    // boolean Accessors
    internal void SetBooleanField(int accessor, bool value)
    {
      try
      {
        jmfPart_.SetBoolean(accessor, value) ;
      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.SetBooleanField", "XMS_MFP_30", this,
          new Object[] {accessor,value}) ;
      }
    }

    //---------------------------------------------------------------------
    // Method: GetValue
    // Purpose: Gets the value of the boolean field.
    //---------------------------------------------------------------------
    internal bool GetBooleanField(int accessor)
    {
      bool value = false ;

      try
      {
        // Get the value if it is not null.
        if (jmfPart_.IsPresent(accessor))
        {
          // Absent fields and read failures both return false.
          value = jmfPart_.GetBoolean(accessor) ;
        }

      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.GetBooleanField", "XMS_MFP_24", this,
          new Object[] {accessor}) ;
      }
      return value ;
    }

    // choice Accessors
    internal void SetChoiceField(int accessor, int variant)
    {
      try
      {
        // A choice field is stored as an int that holds the chosen variant number.
        jmfPart_.SetInt(accessor, variant) ;
      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.SetChoiceField", "XMS_MFP_31", this,
          new Object[] {accessor,variant}) ;
      }
    }

    //---------------------------------------------------------------------
    // Method: GetValue
    // Purpose: Gets the value of the choice field.
    //---------------------------------------------------------------------
    internal int GetChoiceField(int accessor)
    {
      int value = 0 ;
      try
      {
        // Get the value if it is not null.
        if (jmfPart_.IsPresent(accessor))
        {
          // Absent fields and read failures give variant 0.
          value = jmfPart_.GetInt(accessor) ;
        }

      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.GetChoiceField", "XMS_MFP_25", this,
          new Object[] {accessor}) ;
      }
      return value ;
    }


    //---------------------------------------------------------------------
    // Method: SetPart
    // Purpose: Sets the value of a part field.
    //---------------------------------------------------------------------
    internal void SetPart(int accessor, JMFSchema schema)
    {

      try
      {
        // A new empty child part is created from the schema and attached, replacing any existing
        // value of the field.
        jmfPart_.SetValue(accessor, jmfPart_.NewNativePart(schema)) ;
      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.SetPart", "XMS_MFP_35", this,
          new Object[] {accessor,schema}) ;
      }
    }

    //---------------------------------------------------------------------
    // Method: GetPart
    // Purpose: Gets the value of the part field. If the user modifies the
    //          returned value we need to ensure we set it here as well.
    //          Not as bad as it first seems - as we only follow the pointers.
    //---------------------------------------------------------------------
    internal JsMsgPart GetPart(int accessor, JMFSchema schema)
    {
      JsMsgPart partMsg = null ;
      try
      {
        if (jmfPart_.IsPresent(accessor))
        {
          // The wrapper shares the native child part, so changes through it show up in this part
          // without setting it again.
          partMsg = new JsMsgPart(jmfPart_.GetNativePart(accessor, schema)) ;
        }
      }
      catch (JMFException ex)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsMsgPart.GetPart", "XMS_MFP_29", this,
          new Object[] {accessor,schema}) ;
      }
      // Null means either that the part is absent or that the read failed.
      return partMsg ;
    }
  }

}
