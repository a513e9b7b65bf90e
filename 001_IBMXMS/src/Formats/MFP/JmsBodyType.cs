/*
 * Byte-sized codes for the kinds of body a message can carry, Null being zero.
 */
using System;

namespace IBM.XMS.Formats.MFP
{
  public enum JmsBodyType : byte { 
    Null = 0,
    Bytes = 1,
    Map = 2,
    Object = 3,
    Stream = 4,
    Text = 5,
  }
}
