/*
 * Translates between JmsBodyType values and the "JMS:/kind" format strings in both directions by
 * fixed comparisons. When nothing matches, it falls back to the Null body type or the bare "JMS:"
 * format.
 */
using System;
using System.IO;
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// The JmsModelGenerator maps between JMS message body types and
  /// their format strings.
  /// </summary>
  class JmsModelGenerator
  {
    public const string  JMS_FORMAT                          = "JMS:";
    public const string  JMS_FORMAT_BYTES                    = "JMS:/bytes";
    public const string  JMS_FORMAT_TEXT                     = "JMS:/text";
    public const string  JMS_FORMAT_OBJECT                   = "JMS:/object";
    public const string  JMS_FORMAT_STREAM                   = "JMS:/stream";
    public const string  JMS_FORMAT_MAP                      = "JMS:/map";

    /////////////////////////////////////////////////////////////////////////////
    //
    // Accessors
    //
    /////////////////////////////////////////////////////////////////////////////

    public static JmsBodyType GetBodyType(String format)
    {
      // Null is the default, so an unknown string, a null format and the bare "JMS:" all give
      // Null; the final else-if only restates this.
      JmsBodyType bodyType = JmsBodyType.Null;

      // C# == on strings compares content, so an equal string built at run time still matches.
      if (format == JMS_FORMAT_BYTES)
        bodyType = JmsBodyType.Bytes;
      else if (format == JMS_FORMAT_TEXT)
        bodyType = JmsBodyType.Text;
      else if (format == JMS_FORMAT_OBJECT)
        bodyType = JmsBodyType.Object;
      else if (format == JMS_FORMAT_STREAM)
        bodyType = JmsBodyType.Stream;
      else if (format == JMS_FORMAT_MAP)
        bodyType = JmsBodyType.Map;
      else if (format == JMS_FORMAT)
        bodyType = JmsBodyType.Null;

      return bodyType;
    }

    public static String GetFormat(JmsBodyType bodyType)
    {
      // Starting from "JMS:" means Null, and any value without a case below, maps to the bare
      // format; a round trip such as "JMS:/map" to Map and back returns "JMS:/map".
      String format = JMS_FORMAT;

      switch (bodyType)
      {
        case JmsBodyType.Bytes:
          format = JMS_FORMAT_BYTES;
          break;
        case JmsBodyType.Text:
          format = JMS_FORMAT_TEXT;
          break;
        case JmsBodyType.Object:
          format = JMS_FORMAT_OBJECT;
          break;
        case JmsBodyType.Stream:
          format = JMS_FORMAT_STREAM;
          break;
        case JmsBodyType.Map:
          format = JMS_FORMAT_MAP;
          break;
      }

      return format;
    }
  }
}
