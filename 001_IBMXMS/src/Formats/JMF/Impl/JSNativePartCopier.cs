/*
 * Copies one native message part into another by walking the source schema's type tree and
 * dispatching on each type's kind. Tuples copy every field and repeated types their item type.
 * Dynamic and variant types step into the nested part or the chosen case, primitives copy one
 * value by accessor, and enums need nothing. An encapsulated target is replaced by a fresh native
 * part before copying in a deep copy and left as it is in a shallow one.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
  using System;
  using IBM.XMS.Formats.JMF;
  public class JSNativePartCopier
  {
    /// <summary>
    /// Starts at the root type of the source schema, with no parent part and accessor -1.
    /// </summary>
    public virtual void Copy(JMFNativePart source, JMFNativePart target, bool deep)
    {
      JMFType type = source.JMFSchema.JMFType;
      Copy( type, source, target, null, -1, deep );
    }
    public virtual void Copy( JMFType type, JMFNativePart source, JMFNativePart target, JMFNativePart targetParent, int accessor, bool deep )
    {
      bool copyAsComplete = false;
      // A deep copy stores a new native part of the source's encoding schema in the parent's slot
      // and copies into it; a shallow copy skips the whole subtree.
      if ( target is JMFEncapsulation )
      {
        if ( deep )
        {
           JMFSchema eSchema = source.EncodingSchema;
           targetParent.SetValue(accessor, JSRegistry.Instance.NewNativePart( eSchema ));
           target = ( JMFNativePart ) targetParent.GetValue(accessor);
        }
        else
        {
          copyAsComplete = true;
        }
      }
      if ( !copyAsComplete )
        if ( type is JMFDynamicType )
          CopyDynamic( (JMFDynamicType) type, source, target, targetParent, accessor, deep );
        else if ( type is JMFTupleType )
          CopyTuple( (JMFTupleType) type, source, target, targetParent, accessor, deep );
        else if ( type is JMFRepeatedType )
          CopyRepeated( (JMFRepeatedType) type, source, target, targetParent,accessor, deep );
        else if ( type is JMFEnumType )
          CopyEnum( (JMFEnumType) type, source, target, targetParent, accessor, deep );
        else if ( type is JMFVariantType )
          CopyVariant( (JMFVariantType)type, source, target, targetParent, accessor, deep );
        else
          CopyPrimitive( (JMFPrimitiveType) type, source, target );
    }
    public virtual void CopyTuple( JMFTupleType type, JMFNativePart source, JMFNativePart target, JMFNativePart targetParent, int accessor, bool deep )
    {
      int fieldCount = type.FieldCount;
      for ( int i = 0; i < fieldCount; i++ )
      {
        JMFType field = type.GetField(i);
        Copy(field, source, target, targetParent, accessor, deep);
      }
    }
    public virtual void CopyRepeated( JMFRepeatedType type, JMFNativePart source, JMFNativePart target, JMFNativePart targetParent, int accessor, bool deep )
    {
      JMFType itemType = type.ItemType;
      Copy( itemType, source, target, targetParent, accessor, deep );
    }
    public virtual void CopyDynamic( JMFDynamicType type, JMFNativePart source, JMFNativePart target, JMFNativePart targetParent, int accessor, bool deep )
    {
      // Get allocated actual source and target objects
      accessor = type.Accessor;
      // Both parts hold nested parts under the dynamic's accessor; recursion uses the source
      // part's actual schema type, with the current target as the new parent.
      JMFNativePart newSource = (JMFNativePart) source.GetValue(accessor);
      JMFNativePart newTarget = (JMFNativePart) target.GetValue(accessor);
      JMFType actualType = newSource.JMFSchema.JMFType;
      Copy( actualType, newSource, newTarget, target, accessor, deep );
    }
    public virtual void CopyVariant(JMFVariantType type, JMFNativePart source, JMFNativePart target, JMFNativePart targetParent, int accessor, bool deep)
    {
      accessor = type.Accessor;
      int choice = (int) source.GetValue(accessor);
      // The target gets the same case chosen before that case's fields are copied into it.
      target.SetInt(accessor, choice);
      JMFType actualType = type.GetCase(choice);
      Copy(actualType, source, target, target, accessor, deep);
    }
    public virtual void CopyEnum( JMFEnumType type, JMFNativePart source, JMFNativePart target, JMFNativePart targetParent, int accessor, bool deep )
    {
      // Nothing to do here -- enums are variants with no cases
    }
    public virtual void CopyPrimitive(JMFPrimitiveType type, JMFNativePart source, JMFNativePart target)
    {
      // The same accessor is used on both parts to move the value across.
      int accessor = type.Accessor;
      Object val = source.GetValue(accessor);
      target.SetValue(accessor, val);
    }
  }
}
