namespace IBM.XMS.Util
{
   using System; 

   /// <summary> 
   /// This  class represents a JMS
   /// specific boolean value supporting
   /// Null in addition to True and False. 
   /// </summary> 
   public 
   sealed 
   class BooleanValue
   { 
     /// <summary> 
     /// Indexes into truth tables.
     /// </summary> 
     private enum TruthTableIndex 
     { 
       /// <summary>
       /// The order of these members fixes the row and column order of every truth table below, so
       /// they must stay in step.
       /// </summary>
       indexTRUE, indexFALSE, indexNULL
     }; 

     /// <summary> 
     /// This value represents BooleanValue true.
     /// </summary> 
     static public readonly BooleanValue TRUE = 
         new BooleanValue(TruthTableIndex.indexTRUE); 

     /// <summary> 
     /// This value represents BooleanValue false.
     /// </summary> 
     static public readonly BooleanValue FALSE =
          new BooleanValue(TruthTableIndex.indexFALSE); 

     /// <summary> 
     /// This value represents BooleanValue NULL. 
     /// </summary> 
     static public readonly BooleanValue NULL = 
           new BooleanValue(TruthTableIndex.indexNULL); 

     /// <summary> 
     /// Table for use in AND(&amp;&amp;) 
     /// </summary> 
     static private readonly 
     BooleanValue[][] andTable = 
     { 
         //                   TRUE    FALSE     NULL 
         /* TRUE  */ new BooleanValue[]{ TRUE,   FALSE,    NULL},  
         /* FALSE */ new BooleanValue[]{FALSE,   FALSE,   FALSE},  
         /* NULL  */ new BooleanValue[]{ NULL,   FALSE,    NULL}, 
     }; 

     /// <summary> 
     /// Table for use in OR(||) 
     /// </summary> 
     static private readonly 
     BooleanValue[][] orTable = 
     { 
         //                   TRUE    FALSE     NULL 
         /* TRUE  */ new BooleanValue[]{ TRUE,  TRUE,     TRUE}, 
         /* FALSE */ new BooleanValue[]{ TRUE, FALSE,     NULL}, 
         /* NULL  */ new BooleanValue[]{ TRUE,  NULL,     NULL}, 
     }; 

     /// <summary> 
     /// Table for use in NOT(!) 
     /// </summary> 
     static private readonly BooleanValue[] notTable = 
     {	// TRUE   FALSE   NULL 
        FALSE, TRUE,    NULL
     }; 

     /// <summary> 
     /// Lookup Index 
     /// </summary> 
     private TruthTableIndex lookupValue;   

     /// <summary> 
     /// Constructor for class BooleanValue. 
     /// This constructor should only be called
     /// from within the class. 
     /// </summary> 
     /// <param name="lookupValue">The truth 
     /// table index for this object</param> 
     private BooleanValue(TruthTableIndex lookupValue)  
     { 
       this.lookupValue = lookupValue; 
     } 

     /// <summary> 
     /// This method applies the truth table for AND. 
     /// </summary> 
     /// <param name="b">BooleanValue to be ANDed 
     /// with the object that the method is 
     /// applied to
     /// </param> 
     /// <returns> boolean result of ANDing the two 
     /// </returns>  
     public BooleanValue And(BooleanValue b)  
     { 
       // Rows are this value and columns are b. A null b throws NullReferenceException.
       return (andTable[(int) lookupValue][(int) b.lookupValue]); 
     } 

     /// <summary> 
     /// This method applies the truth table for OR. 
     /// </summary> 
     /// <param name="b">BooleanValue to be ORed with the 
     /// object that the method is 
     /// applied to
     /// </param> 
     /// <returns> boolean result of ORing the two 
     /// </returns>  
     public BooleanValue Or(BooleanValue b)  
     { 
       // A TRUE operand always gives TRUE, even when the other operand is NULL.
       return (orTable[(int) lookupValue][(int) b.lookupValue]);
     }  

     /// <summary> 
     /// This method applies the truth table for NOT. 
     /// </summary>  
     /// <returns> boolean result of NOTing the object
     /// </returns>  
     public BooleanValue Not()  
     { 
       return notTable[(int) lookupValue]; 
     } 

     /// <summary> 
     /// This method returns the BooleanValue from a 
     /// normal boolean value. 
     /// </summary> 
     /// <param name="val">The boolean value
     /// </param> 
     /// <returns> BooleanValue represntation of the 
     /// boolean value passed in
     /// </returns>  
     static public BooleanValue ValueOf(bool val)  
     { 
        return val ? TRUE : FALSE; 
     } 

     /// <summary> 
     /// Convert a JMS Boolean value to a boolean value 
     /// </summary> 
     /// <returns>  boolean value
     /// </returns> 
     public bool AsBooleanValue()  
     { 
        // NULL maps to false, the same as FALSE.
        return this == TRUE;  
     } 

    /// <summary>  
    /// Convert a given JMS Boolean Value to a string 
    /// representation 
    /// </summary> 
    /// <returns> The string representation 
    /// </returns> 
    public override string ToString()  
    {  
       // NULL prints as "False" because it goes through AsBooleanValue.
       return AsBooleanValue().ToString();  
    } 

  } // end class BooleanValue 
} // end namespace IBM.XMS.Util
