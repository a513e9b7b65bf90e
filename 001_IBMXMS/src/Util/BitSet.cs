namespace IBM.XMS.Util
{
   /// <summary> 
   /// Utility class containing methods
   /// to easily work with bit fields.
   /// </summary> 
   public 
   sealed 
   class BitSet
   {  
      /// <summary>  
      /// Find the right-most bit set 
      /// </summary> 
      /// <param name="bitSet"> The 32 bit bitSet 
      /// </param> 
      /// <returns>  The bit index 
      /// </returns> 
      static public int FindRightMostBitNo(int bitSet)  
      { 
         // Scans the low half, then a byte, then a nibble, and the nibble table gives the bit
         // within it. A zero input has no set bit and returns 0, the same as an input with only
         // bit 0 set.
         int bitShift = 0; 
         int int16 = bitSet & 0xFFFF; 
         if (int16 == 0) 
         { 
            // Only the high half can hold the lowest set bit, so the count starts from bit 16.
            bitShift = 16;  int16 = bitSet >> 16;  
         } 
         if ((int16 & 0xFF) == 0) 
         { 
            bitShift += 8;  
         } 
         // An arithmetic shift is fine here because only the low nibble is read afterwards.
         int nibbleing = bitSet >> bitShift; 
         if ((nibbleing & 0x0F) == 0) 
         { 
            nibbleing >>= 4; 
            bitShift += 4; 
         } 
         return rightMostBitNibbleTable_[nibbleing & 0x0F] + bitShift; 
      } 

      /// <summary> 
      /// Find the left-most bit set 
      /// </summary> 
      /// <param name="bitSet"> The 32 bit bitSet 
      /// </param> 
      /// <returns> The bit index 
      /// </returns>  
      static public int FindLeftMostBitNo(int bitSet)  
      { 
         // Mirrors FindRightMostBitNo and narrows from the top. A zero input returns 0.
         int bitShift = 16; 
         // For a negative input the arithmetic shift keeps the sign, so the high half is nonzero
         // and the scan stays in the top 16 bits.
         int int16 = bitSet >> 16; 
         if (int16 == 0) 
         { 
            bitShift = 0; 
            int16 = bitSet; 
         } 
         if (( int16 >> 8) != 0) 
         { 
            bitShift += 8; 
         } 
         int nibblel = bitSet >> bitShift;  
         if ((nibblel & 0xF0) !=0) 
         { 
            nibblel >>= 4;  
            bitShift += 4;  
         } 
         return leftMostBitNibbleTable_[nibblel & 0x0F] + bitShift; 
      } 
      
      /// <summary> 
      /// Set a bit in the 32 bit bitset 
      /// at the given bit index. 
      /// </summary> 
      /// <param name="bitSet"> The 32 bit bitSet 
      /// </param> 
      /// <param name="bitNo"> The bit index to be set 
      /// </param>  
      static public void SetBit(ref int bitSet, int bitNo) 
      { 
         // C# masks the shift count to 5 bits, so a bitNo of 32 sets bit 0 again and does not
         // fail.
         bitSet |= 0x01 << bitNo; 
      } 

      /// <summary> 
      /// Reset a bit in the 32 bit bitset 
      /// at the given bit index. 
      /// </summary> 
      /// <param name="bitSet"> The 32 bit bitSet 
      /// </param> 
      /// <param name="bitNo"> The bit index to be reset 
      /// </param>  
      static public void ResetBit(ref int bitSet, int bitNo) 
      { 
         bitSet &= ~(0x01 << bitNo); 
      } 

      /// <summary> 
      /// Table used for calculating the left 
      /// most bit.  
      /// </summary> 
      static private readonly int[] leftMostBitNibbleTable_ = 
      { 
         0, 
         0,  1,  1, 
         2,  2,  2,  2, 
         3,  3,  3,  3,  3,  3,  3,  3 
      }; 

      /// <summary> 
      /// Table used for calculating the right 
      /// most bit.  
      /// </summary> 
      static private readonly int[] rightMostBitNibbleTable_ = 
      { 
         0, 
         0,  1,  0, 
         2,  0,  1,  0, 
         3,  0,  1,  0,  2,  0,  1,  0 
      }; 

   } // end class BitSet 
} // end namespace IBM.XMS.Util
