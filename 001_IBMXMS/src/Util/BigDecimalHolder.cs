using System;
using System.Text;


namespace IBM.XMS.Util
{
  /// <summary>
  /// A representation of an SDO BigDecimal type for use by the runtime OTW handling
  /// (like encoding/decoding) for use by the system service handling (like a 
  /// comms server).
  /// </summary>
  public sealed class BigDecimalHolder
  {
    /// <summary>
    /// Unknown means no conversion has been tried yet. NotConvertible records a failed attempt so
    /// that ToString does not retry it.
    /// </summary>
    private enum DecimalRepState
    {
      Unknown = 0,
      Cached,
      NotConvertible
    }

    private   byte[] unscaled_;
    private   int scale_;

    private   decimal decimal_;

    private   DecimalRepState state_ = DecimalRepState.Unknown;

    internal BigDecimalHolder(
        byte[] unscaled,
        int scale)
    {
        if (unscaled == null)
            throw new ArgumentNullException("unscaled");     

        // Copies the bytes, so later changes to the caller's array do not alter this value.
        unscaled_ = (byte[])unscaled.Clone();
        scale_ = scale;
    }

    /// <summary>
    /// Create a BigDecimalHolder with the given frame, offset (including the init
    /// byte) and length (including the init byte)
    /// </summary>
    public BigDecimalHolder(byte[] frame, int offset, int length)
    {
      if(frame == null)
        throw new ArgumentNullException("Frame");

      // Frame layout: a 4-byte big-endian scale followed by length-4 unscaled bytes. Length counts
      // the scale, so a length below 4 throws.
      scale_ = ArrayUtil.ReadInt(frame, offset);

      unscaled_ = new byte[length - 4];
      Array.Copy(
        frame, offset + (4),
        unscaled_, 0,
        length - (4));
    }

    /// <summary>
    /// Create a BigDecimalHolder that wraps the given decimal. 
    /// </summary>
    public BigDecimalHolder(decimal toHold)
    {
      decimal_ = toHold;
      state_ = DecimalRepState.Cached;

      // The cached decimal and the packed bytes come from the same value, so no later conversion
      // is needed.
      DecimalConversion.PackageDecimal(toHold, out unscaled_, out scale_);
    }

    /// <summary>
    /// Helper method to calculate (and cache) the "best" .NET version of the BigDecimal
    /// </summary>
    private void TryToCacheDecimal()
    {
      try
      {
        decimal_ = DecimalConversion.UnpackageDecimal(unscaled_, scale_);
        state_ = DecimalRepState.Cached;
      }
      catch (ArgumentOutOfRangeException)
      {
        //This particular decimal representation cannot be converted to .NET decimal.
        state_ = DecimalRepState.NotConvertible;
        // The state is set before rethrowing, so ToString shows the raw form from then on.
        // ToDecimal, however, tries and throws again on each call.
        throw;
      }
    }

    /// <summary>
    /// Returns the equivalent .NET decimal value, if possible.  The decimal will only
    /// contain as much precision as the .NET decimal implementation allows.
    /// </summary>
    /// <exception cref="System.ArgumentOutOfRangeException">If the value cannot be
    /// represented in a .NET decimal.</exception>
    public decimal ToDecimal()
    {

      if (state_ != DecimalRepState.Cached)
        TryToCacheDecimal();

      return decimal_;
    }

    /// <summary>
    /// Gets string representation of the decimal.
    /// </summary>
    /// <returns>string</returns>

    public override string ToString()
    {
      // A conversion that failed once is not retried; the raw form is printed instead.
      if ((state_ != DecimalRepState.Cached) &&
            (state_ != DecimalRepState.NotConvertible))
      {
        try
        {
          TryToCacheDecimal();
        }
        catch (ArgumentOutOfRangeException)
        {
        }
      }

      if (state_ == DecimalRepState.Cached)
      {
        return decimal_.ToString();
      }
      else /* DecimalRepState.NotConvertible */
      {
        StringBuilder strB = new StringBuilder();
        strB.AppendFormat("BigDecimalHolder: Scale = {0}, Bytes[] = {1}",
            Scale, Hex.ToString(unscaled_));
        return strB.ToString();
      }
     
    }

 


    /// <summary>
    /// The scale of this decimal.
    /// </summary>
    public int Scale { get { return scale_; } }

    /// <summary>
    /// The unscaled version of this decimal, as defined by SDO.
    /// </summary>
    public byte[] UnscaledBytes { get { return (byte[])unscaled_.Clone(); } }

    /// <summary>
    /// The number of bytes that encoding this class will require, including
    /// the init bytes for the scale of this decimal.
    /// </summary>
    public int Length { get { return 4 + unscaled_.Length; } }

    /// <summary>
    /// Returns true if the given object is equal to this one. This happens when
    /// the object is a BigDecimalHolder of the same scale, with an array of
    /// unscaled bytes of the same length, and the same value in all the bytes for
    /// both arrays.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if ((Object)this == obj)
        return true;

      // Check type
      BigDecimalHolder bdh = obj as BigDecimalHolder;
      // Equality compares only scale and bytes, so 1.0 and 1.00 are different holders even though
      // their decimal values are equal.
      if (bdh == null)
        return false;

      // Check Scale
      if (scale_ != bdh.scale_)
        return false;

      // Check length of bytes array
      if (unscaled_.Length != bdh.unscaled_.Length)
        return false;

      // Loop over whole array checking
      for (int i = 0; i < unscaled_.Length; i++)
      {
        if (unscaled_[i] != bdh.unscaled_[i])
          return false;
      }

      return true;
    }

    /// <summary>
    /// The hash code for this object, implemented to be consistent with Equals().
    /// </summary>
    public override int GetHashCode()
    {
      // Uses the same fields as Equals, so equal holders always hash equally.
      int hash = scale_;
      for (int i = 0; i < unscaled_.Length; i++)
        hash = unchecked(hash * 31 + unscaled_[i]);
      return hash;
    }

    /// <summary>
    /// return true if (lhs == rhs) handling null as a possible value
    /// </summary>
    public static bool operator ==(BigDecimalHolder lhs, BigDecimalHolder rhs)
    {
      // The casts to Object avoid calling this operator again, which would recurse without end.
      if ((Object)lhs == null)
      {
        if ((Object)rhs == null)
          return true;
        else
          return false;
      }
      else
        return (lhs.Equals(rhs));
    }

    /// <summary>
    /// return true if (lhs != rhs) handling null as a possible value
    /// </summary>
    public static bool operator !=(BigDecimalHolder lhs, BigDecimalHolder rhs)
    {
      return !(lhs == rhs);
    }

    /// <summary>
    /// Encode the bytes of this BigDecimalHolder into the given array starting
    /// at the given offset. Returns the offset after encoding was complete.
    /// </summary>
    public int Encode(byte[] frame, int offset)
    {
      // Write the scale as an int
      ArrayUtil.WriteInt(frame, offset, scale_);

      // Write length unscaled_.Length bytes from index 0 at offset after scale
      Array.Copy(unscaled_, 0, frame, offset + 4, unscaled_.Length);

      // The caller must size frame for Length bytes from offset; the returned offset equals offset
      // + Length.
      return offset + 4 + unscaled_.Length;
    }
  }
}
