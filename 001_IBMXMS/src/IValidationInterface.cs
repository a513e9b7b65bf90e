/*
 * Maps property keys and values to and from a canonical form, and runs cross-property validation
 * that returns a string.
 */
using System;
using System.Collections;

namespace IBM.XMS
{
  public interface IValidationInterface
  {
    ArrayList MapToCanonical(String keyIn, Object valueIn);

    String GetCanonicalKey(String keyIn);

    Object MapFromCanonical(String keyIn, Object valueIn);

    String CrossPropertyValidate();
  }
}
