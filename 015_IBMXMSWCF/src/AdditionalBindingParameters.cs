using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace IBM.XMS.WCF
{
  /// <summary>
  /// Extra binding parameters that tell the channel layer whether
  /// message delivery is transacted.
  /// </summary>
  public class AdditionalBindingParameters
  {
    /// <summary>
    /// Defaults to false, so delivery counts as non-transacted unless a behavior sets this flag
    /// before the channel layer reads it.
    /// </summary>
    private bool transacted_;
    public bool Transacted
    {
      get
      {
        return transacted_;
      }
      set
      {
        transacted_ = value;
      }
    }
    private static readonly TraceHelper trace_ =
      new TraceHelper(typeof(AdditionalBindingParameters));
  }
}
