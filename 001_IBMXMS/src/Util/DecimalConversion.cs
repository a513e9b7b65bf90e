namespace IBM.XMS.Util 
{
   using System;

	/// <summary>
   /// Utility class to convert between decimals and byte arrays.
   /// </summary> 
   public 
   sealed 
   class DecimalConversion 
   {  
      /// <summary>  
      /// Convert byte array to decimal 
      /// </summary> 
      /// <param name="Data"> The raw byte data.  The first byte must have 
      /// the higher order bit set if this number is <b>negative</b>. 
      /// </param> 
      /// <param name="Scale"> The scale filed, encoding the exponent for the decimal. 
      /// </param> 
      /// <returns>The decimal 
      /// </returns> 
      /// <exception cref="System.ArgumentOutOfRangeException"> If the byte data  
      /// is too long to be contained 
      /// in a decimal. 
      /// </exception> 
      public static decimal UnpackageDecimal(byte[] Data, int Scale) 
      { 
         // Get the sign 
         bool fIsNegative = (Data[0] & 0x80) != 0; 

         // If the data is bigger than 96-bits, we won't handle it. 
         if (Data.Length/4 > 3) 
         { 
            // At most 12 bytes, which is 96 bits, are accepted. For example, 13 bytes gives 13 / 4
            // = 3 and passes this check.
            throw new ArgumentOutOfRangeException("Data"); 
         } 

         // Setup our 'fake' 96-bit unsigned that we are emulating  
         // with a 128-bit signed.  If our number is negative, we  
         // must explicitly set positions 3 and 2 to 0xFFFF so  
         // that the UnpackageDecimal will handle the sign properly. 
         int[] ins = new int[3]; 
         if (fIsNegative) 
         { 
            // The slots are pre-filled with all ones so that a short negative input sign-extends.
            // The slot read from the top bytes is overwritten, though.
            ins[2] = ins[1] = ~0; 
         } 

         int LeftOverLength = Data.Length; 
         int LeftOverOffset = 0; 

         // For each int's length worth of data we can fill in the  
         // individual array slots.  If by chance we have more than  
         // the length of int + (int*2) -- we will just ignore it. 
         while (LeftOverLength > 0) 
         { 
            // We want to read an int's length of data. 
            // We may need to truncate to whatever is left over. 
            int BytesToRead = LeftOverLength > 4 ? 4 : LeftOverLength; 
            
            // We want to make sure that the least signficant int 
            // occurs as the first int in the ins array. 
            int InsOffset = LeftOverLength - BytesToRead; 
            // Bytes are taken from the end, so ins[0] holds the least significant four bytes. For
            // example, 6 bytes fill ins[0] from bytes 2 to 5 and ins[1] from bytes 0 and 1.
            ins[LeftOverOffset++] = ArrayUtil.ReadInt(Data, InsOffset, BytesToRead); 
                     
            // Adjust the length left to read. 
            LeftOverLength -= BytesToRead; 
         } 

         // If we are negative, we have to reverse the twos complementation 
         if (fIsNegative) 
         { 
            // Gives the magnitude, because decimal stores a sign flag and an unsigned 96-bit
            // value.
            TwosComplement(ins); 
         } 

         // Create decimal data structure. 
         // The fIsNegative field has the side effect of resetting the sign. 
         // So we do not have to do any work in regards to the sign issues. 
         return new decimal(ins[0], ins[1], ins[2], fIsNegative, (byte)Scale); 
      } 

      /// <summary>  
      /// Convert decimal to a byte array 
      /// </summary> 
      /// <param name="ToPack"> The decimal to package. 
      /// </param>  
      /// <param name="Data"> Out parameter for the raw data. 
      /// </param> 
      /// <param name="Scale"> Out parameter for the scale. 
      /// </param> 
      public static void PackageDecimal(decimal ToPack, out byte[] Data, out int Scale) 
      { 
         // Pull out the bits of precision from the decimal value. 
         int[] ins = decimal.GetBits(ToPack); 

         // Seperate and replace bits containing sign and exponent with the 
         // exponent.  The sign is taken away in the masking procedure here. 
         uint number4 = unchecked ((uint) ins[3]); 
         // Bits 16 to 23 of the flags word hold the scale, from 0 to 28.
         Scale = (int) (number4 & 0x00FF0000) >> 16;    // Extracting exponent 

         // Move all bits to their two complements if this number is negative. 
         bool negative = ((ins[3] & unchecked ((int)0x80000000)) != 0);   // Sign 
         // Mask out the sign and exponent from the decimal value. 
         ins[3] = 0;      // This wipes out exponent and sign pieces. 
         if (negative) 
         { 
            // With ins[3] cleared, the complement runs over all four ints, but only ins[0] to
            // ins[2] are written.
            TwosComplement(ins); 
         } 

         // Get the byte data in preperation for transport.  We know that there 
         // are exactly 3 ints, so we just do the calculation quickly. 
         int data_int_length = 3; 
         Data = new byte[data_int_length*4]; 

         int i; 
         for (i = data_int_length - 1 ; i >= 0; i--) 
         {  
            // Written big-endian, with the most significant int first.
            ArrayUtil.WriteInt (Data, (data_int_length - 1 - i)*4, ins[i]); 
         } 

         // extraOffset is the number of leading zero bytes in a non-negative number  
         // or the number of bytes of 0xFF  in the negative equivalent. 
         int extraOffset = 0; 

         if (negative) 
         { 
            // Optimize leading FF data for negative values. 
            for (i = 0; i < (Data.Length - 1); i++) 
            { 
               // A leading 0xFF byte is dropped only when the next byte is still negative, so the
               // sign survives. For example, FF FF 85 becomes FF 85.
               if (Data[i] != unchecked((byte)0xFF) ||
                  (sbyte) Data[i + 1] >= 0) 
               { 
                  break; 
               } 
               extraOffset++; 
            } 
         } 
         else 
         { 
            // Optimize leading data. 
            for (i = 0; i < (Data.Length - 1); i++) 
            { 
               // A zero byte is kept when the next byte has its high bit set, so the value is not
               // read as negative. For example, 00 00 80 becomes 00 80.
               if (Data[i] != 0x00 || (sbyte) Data[i + 1] < 0) 
               { 
                  break; 
               } 
               extraOffset++; 
            } 
         } 

         if (extraOffset > 0) 
         { 
            byte[] tmp = new byte[Data.Length - extraOffset]; 
            System.Array.Copy(Data, extraOffset, tmp, 0, tmp.Length); 
            Data = tmp; 
         } 
      } 

      /// <summary>  
      /// Perform a twos complement on 128-bits worth of data  
      /// </summary> 
      /// <param name="Data"> The data to two's complement. 
      /// </param>   
      public static void TwosComplement(int[] Data) 
      { 
         // Computes the value minus one, then flips the bits. Words up to and including the lowest
         // one with a set bit get the carry handling, and every word after that is only inverted.
         int i = 0; 
         for (/* empty */; i < Data.Length; i++) 
         { 
            int addMe = 1; 
            int addMeBits = 1; 
            int stepDown = Data[i]; 
            int bitIndex = 0; 

            for (/* empty */; bitIndex < 32; bitIndex++) 
            { 
               if ((stepDown & addMe) != 0) 
               { 
                  break; 
               } 
               addMe <<= 1; 
               addMeBits <<= 1; 
               addMeBits++; 
            } 

            if (bitIndex < 32) 
            { 
               // Bits at and below the lowest set bit are kept as they are, and every bit above it
               // is inverted. For example, 0b0100 becomes 0b...11100.
               int complementSignImageBits = stepDown & addMeBits; 
               int complementThisImageMask = ~addMeBits; 

               stepDown &= complementThisImageMask; 
               stepDown ^= complementThisImageMask; 
               stepDown |= complementSignImageBits; 

               Data[i++] = stepDown; 
               break; 
            } 
         } 
         
         for (/* empty */; i < Data.Length; i++) 
         {  
            // Any words left after the carry stops are simply inverted. An all-zero input stays at
            // zero.
            Data[i] ^= -1; 
         } 
      } 

      #region Constants 
      /// <summary>  
      /// Represents the number of Bytes per Int. 
      /// </summary> 
      private const int BytesPerInt = 4; 
      #endregion 
   }
}
