using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the FeatureExchange message.
  // </summary>
  // Description
  //   This is a message sent by the client to the broker to 
  //   negotiate communication chracteristics.
  internal class WmqiFeatureExchangeMessageImpl : WmqiAdminMessageImpl, IWmqiFeatureExchangeMessage
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiFeatureExchangeMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    /// <summary>
    /// Lazily filled cache of the features table. UpdateDataFields writes it back when it has
    /// changed.
    /// </summary>
    private WmqiMsgTable        featureTable = null;

    // for internal use
    internal WmqiFeatureExchangeMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiFeatureExchangeMessageImpl(int flag) : base(flag)
    {
      // Selects the featureExchange payload. Features is set to null, which the setter replaces
      // with an empty three-column table.
      jmo_.SetChoiceField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_featureExchange);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.Query = false;
      this.Features = null;
    }


    // for internal use
    internal WmqiFeatureExchangeMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }

    ///<summary> Return true length if possible, else estimate in bytes
    ///
    /// This should be at least as long as the real length
    ///</summary>
    protected override int GuessPayloadLength
    {
      get
      {
        // 4 bytes fixed plus 100 per feature row. For example, 3 rows give 4 + 300 = 304. A null
        // featuresBox list throws here.
        int extra = 4;
        System.Collections.IList l = (System.Collections.IList)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.featuresBox);
        return extra + l.Count * 100;
      }
    }

    // Note that this returns the BOOLEAN field, not the value of any character.
    public bool Query
    {
      get 
      {
        return jmo_.GetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.query);
      }
      set 
      {
        jmo_.SetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.query, value);
      }
    }

    public IWmqiTable Features
    {
      get 
      {
        // Built once per instance. Later reads return the same table object, so edits made by
        // callers are kept in it.
        if (featureTable == null)
        {
          // The column order fid, versionMin, versionMax must match the order used in the setter.
          int[] fieldIndexes = {
                                 (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.featureItem.fid,
                                 (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.featureItem.versionMin,
                                 (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.featureItem.versionMax
                               };
          featureTable = jmo_.GetTableField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.features, fieldIndexes);
        }
        return featureTable;
      }

      set 
      {
        // Protect against attempts to set the
        // the table to null
        if (value == null)
        {
          // Null becomes an empty table with three columns, so the envelope never holds a null
          // list.
          value = new WmqiMsgTable(null, 3);
        }
        // A new list model is being assigned - needs an AMD SetField call
        jmo_.SetTableField(value, 
                           (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.features,
                           new int[] { (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.featureItem.fid,
                                  (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.featureItem.versionMin,
                                  (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.wmqiFeatureExchange.featureItem.versionMax
                                });
        // Caches the assigned table so that later reads and change checks use the same object.
        featureTable = (WmqiMsgTable)value;
      }
    }

    protected internal override void UpdateDataFields()
    {
      // Base fields are flushed first.
      base.UpdateDataFields();

      // Only check the cached tables to check if user has changed contents
      if (featureTable != null && featureTable.IsChanged)
      {
        // Goes through the setter so the whole table is rewritten to the envelope.
        this.Features = featureTable; // Forces save of table on client
      }
    }
  }
}
