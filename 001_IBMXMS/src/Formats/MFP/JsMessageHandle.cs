/*
 * Extends SIMessageHandle with a system message source UUID and a long value.
 */
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP
{
  public interface JsMessageHandle : SIMessageHandle {
    SIBUuid8 SystemMessageSourceUuid { get; }
    long SystemMessageValue { get; }
  }
}
