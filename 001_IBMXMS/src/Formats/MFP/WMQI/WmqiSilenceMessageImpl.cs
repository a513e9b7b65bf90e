/*
 * Silence admin message that reads and writes its fields through jmo_ at indexes in the silence
 * section of the WmqiEnvelop schema: two long prefixes, two long stamps, a boolean force flag and
 * two cell strings. The flag constructor switches the payload choice to silence and gives every
 * field a starting value. The other constructors wrap an existing message object or defer to the
 * admin base.
 */
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the Silence Message.
  // </summary>
  internal class WmqiSilenceMessageImpl : WmqiAdminMessageImpl, IWmqiSilenceMessage
  {
    /// <summary>
    /// Registered for tracing, although no trace calls are made here.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSilenceMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiSilenceMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiSilenceMessageImpl(int flag) : base(flag)
    {
      // base(flag) has already set payloadChoice to admin; this line replaces it with the silence
      // choice.
      jmo_.SetChoiceField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_silence);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.LPrefix = 0;
      // Each long field starts at 0.
      this.FinalPrefix = 0;
      this.StartStamp = 0;
      this.EndStamp = 0;
      // The force flag starts false.
      this.SilenceForce = false;
      // Both cell strings start as explicit nulls rather than unset.
      this.SrcCellFrom = null;
      this.SrcCellTo = null;
    }

    // for internal use
    internal WmqiSilenceMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }

    ///<summary> Return true length if possible, else estimate in bytes
    ///
    /// This should be at least as long as the real length
    ///</summary>
    protected override int GuessPayloadLength
    {
      // This estimate does not read any field values.
      get
      {
        // A fixed 4 * 2 = 8 bytes, added to the base ApproximateLength.
        return 4 * 2;
      }
    }

    /// <summary>
    /// The stamp and prefix properties are direct pass-throughs to long fields in the silence
    /// section, with no range checks.
    /// </summary>
    public long StartStamp
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.startStamp);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.startStamp, value);
      }
    }

    public long EndStamp
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.endStamp);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.endStamp, value);
      }
    }

    public long LPrefix
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.lPrefix);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.lPrefix, value);
      }
    }

    public long FinalPrefix
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.finalPrefix);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.finalPrefix, value);
      }
    }

    // Note that this returns the BOOLEAN field, not the value of any character.
    public bool SilenceForce
    {
      get 
      {
        // This reads a boolean schema field, not a character.
        return jmo_.GetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.silenceForce);
      }
      set 
      {
        jmo_.SetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.silenceForce, value);
      }
    }

    public string SrcCellFrom
    {
      get 
      {
        // The cast throws InvalidCastException if the stored field holds anything other than a
        // string.
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.srcCellFrom);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.srcCellFrom, value);
      }
    }

    public string SrcCellTo
    {
      get 
      {
        // Same string cast as SrcCellFrom, applied to the srcCellTo index.
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.srcCellTo);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.silence.srcCellTo, value);
      }
    }
  }
}
