/*
 * Maps .NET types and choice numbers to integer accessors. AddMapping fills both lookups together,
 * ChoiceToAccessor indexes by choice, and GetAccessor returns the first registered type the value
 * or type is assignable to, or -1 when none is.
 */
using System;
using System.Collections;

namespace IBM.XMS.Formats.MFP.WMQI
{
  internal class AnySimpleType
  {   
    private Hashtable typeToAccessor = new Hashtable();
    private int[] choiceToAccessor;
    internal AnySimpleType(int maxChoice)
    {
      // The array is sized maxChoice+1 so that choices 0 through maxChoice index it directly; any
      // choice never mapped reads back as 0.
      choiceToAccessor = new int[maxChoice+1];
    }

    internal void AddMapping(Type type, int choice, int accessor)
    {      
      typeToAccessor.Add(type,accessor);
      choiceToAccessor[choice] = accessor;
    }

    internal int ChoiceToAccessor(int choice)
    {
      return choiceToAccessor[choice];
    }

    internal int GetAccessor(Object val)
    {
      // Hashtable key order is unspecified, so if two registered types both match, which accessor
      // wins is not fixed.
      foreach(Type t in typeToAccessor.Keys){
        if(t.IsAssignableFrom(val.GetType())){
          return ((int)typeToAccessor[t]);
        }
      }
      return -1;
    }

    internal int GetAccessor(Type obType)
    {
      foreach(Type t in typeToAccessor.Keys){
        if(t.IsAssignableFrom(obType)){
          return ((int)typeToAccessor[t]);
        }
      }
      return -1;
    }
  }
}
