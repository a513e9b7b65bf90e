/*
 * Computes a 160-bit digest of a byte array with the SHA-1 structure: fixed initial words,
 * big-endian message words, padding with a 1 bit and the bit length, and four groups of 20 rounds
 * per 64-byte block. Calculate returns the five state words. The long overload packs the first two
 * words into 64 bits, and the array overload copies digest bytes big-endian into the caller's
 * buffer.
 */
namespace IBM.XMS.Util 
{ 
   /// <summary>  
   /// Calculates a 160-bit hash of a byte array using the SHA-1 
   /// round functions, without any randomisation. 
   /// </summary>  
   public sealed class DataHash 
   { 
       public static long Hash(byte[] data) 
       { 
           int[] bits = Calculate(data); 
           // The mask stops bits[1] from sign-extending; without it, a negative second word would
           // set all of the high 32 bits.
           return ((long)bits[0] << 32) | (bits[1] & 0xFFFFFFFFL); 
       } 

       public static void Hash(byte[] data, byte[] output) 
       { 
           int outputLength = output.Length; 
           // An empty output buffer returns at once, without hashing.
           if (outputLength == 0) 
           {   // Error, just give up. 
               return; 
           } 

           int[] bits = Calculate(data); 
           System.Diagnostics.Debug.Assert(bits.Length == 5); 

           int j = 0; 
           int k = 0; 
           int shift = 24; 
           // Writes min(output.Length, 20) bytes and leaves any bytes past 20 untouched. Trace for
           // a 6-byte output: shifts 24, 16, 8 and 0 emit the bytes of a from high to low, then
           // shift resets to 24 and k moves to b for output[4] and output[5].
           while ((j < outputLength) && (k < 5)) 
           { 
               output[j] = (byte)SupportClass.URShift(bits[k], shift); 
               if (shift == 0) 
               {  
                   shift = 32; 
                   k++; 
               } 
               j++; 
               shift -= 8; 
           } 
       } 

       private static int[] Calculate(byte[] data) 
       {   
           int a,b,c,d,e;   
           a = 0x67452301; 
           b = unchecked((int)0xEFCDAB89); 
           c = unchecked((int)0x98BADCFE); 
           d = 0x10325476; 
           e = unchecked((int)0xC3D2E1F0); 

           int[] X = new int[80]; 

           int data_length = data.Length; 
           int datapos = 0; 
           bool done = false; 
           bool padded = false; 
           // This is the count of whole 4-byte words; the 0 to 3 trailing bytes are packed during
           // padding.
           int data_words = data_length / 4; 

           while (!done) 
           { 
               int Xi; 
               for (Xi = 0; Xi < 16 && data_words > 0; Xi++) 
               { 
                   X[Xi] =  ((data[datapos+3] & 0xff))  | 
                       ((data[datapos+2] & 0xff) <<  8) | 
                       ((data[datapos+1] & 0xff) << 16) | 
                       ((data[datapos+0] & 0xff) << 24); 
                   data_words--; 
                   datapos += 4; 
               } 

               // Fewer than 16 words means the data ran out in this block. Example for 5 bytes:
               // X[0] holds bytes 0 to 3 and x is 1, so the padding word has byte 4 on top
               // followed by the 1 bit (1 << 23). X[2] to X[13] are then zeroed, and X[15] becomes
               // 40, the bit length.
               if (Xi < 16)      // Last part of data passed in 
               {   
                   if (!padded) 
                   {  
                       // Last part of data has not been passed into the array. 
                       // We must pad it correctly. 
                       int x = data_length % 4; 
                       int word = 0;  
                       for (int i = 0; i < x; i++) 
                       { 
                           word |= ((data[datapos + i] & 0xff) << (24 - (8 * i))); 
                       } 
                       word |= 1 << (31-(x*8)); 
                       X[Xi++] = word; //pad with 1 bit 
                       // If the padding word lands at index 14, X[15] is zeroed and no room is
                       // left for the length, so another block must follow.
                       if (Xi == 15) 
                       { 
                           X[15] = 0; //next (and last) is the high bits.. 
                       } 
                       padded = true; 
                   } 
                   // When padding ends at index 15 or 16, this block is compressed without the
                   // length. The next pass finds no data words left and padded already set, so it
                   // writes zeros plus the length.
                   if (Xi <= 14) // Ok - padding all fitted in, no need for the extra word of 0's 
                   { 
                       while (Xi < 14) 
                       { 
                           X[Xi++] = 0; 
                       } 
                       // X[14] takes the bits of data_length*8 above the low 32, and X[15] takes
                       // the low 32 bits.
                       X[14] = SupportClass.URShift(data_length, 29); // Length is stored in 3+32 bits here.. 
                       X[15] = (data_length << 3); 
                       // Store line length in the end of the data. 
                       done = true; 
                   }   // else we must have room for one more word into X       
                   Xi = 16; 
               } 

               // Expands the 16 message words to 80; each new word is the XOR of four earlier
               // words, rotated left by one.
               for (Xi = 16; Xi < 80; Xi++) 
               { 
                   int word = X[Xi - 3] ^ X[Xi - 8] ^ X[Xi - 14] ^ X[Xi - 16]; 
                   X[Xi] = (word << 1) | (SupportClass.URShift(word, 31)); 
               } 

               // Saved so this block's result can be added back after the 80 rounds.
               int origA = a; 
               int origB = b; 
               int origC = c; 
               int origD = d; 
               int origE = e; 

               Xi = 0; 
               // Rounds 0 to 19 use the choice function (b&c)|(~b&d); the next groups use parity,
               // majority and parity, each with its own constant. Each step shifts the five words
               // along and rotates b left by 30.
               do  
               { 
                   int word = ((a << 5) | (SupportClass.URShift(a, 32 - 5)))  
                       + ((b & c) | (~b & d)) + e + X[Xi] + unchecked((int)0x5A827999); 
                   e = d; 
                   d = c; 
                   c = ((b << 30) | (SupportClass.URShift(b, 32 - 30))); 
                   b = a; 
                   a = word; 
               } 
               while (++Xi < 20); 
               do  
               { 
                   int word = ((a << 5) | (SupportClass.URShift(a, 32 - 5)))  
                       + (b ^ c ^ d) + e + X[Xi] + unchecked((int)0x6ED9EBA1); 
                   e = d; 
                   d = c; 
                   c = ((b << 30) | (SupportClass.URShift(b, 32 - 30))); 
                   b = a; 
                   a = word; 
               } 
               while (++Xi < 40); 
               do  
               { 
                   int word = ((a << 5) | (SupportClass.URShift(a, 32 - 5)))  
                       + ((b & c) | (b & d) | (c & d)) + e + X[Xi] + unchecked((int)0x8F1BBCDC); 
                   e = d; 
                   d = c; 
                   c = ((b << 30) | (SupportClass.URShift(b, 32 - 30))); 
                   b = a; 
                   a = word; 
               } 
               while (++Xi < 60); 
               do  
               { 
                   int word = ((a << 5) | (SupportClass.URShift(a, 32 - 5)))  
                       + (b ^ c ^ d) + e + X[Xi] + unchecked((int)0xCA62C1D6); 
                   e = d; 
                   d = c; 
                   c = ((b << 30) | (SupportClass.URShift(b, 32 - 30))); 
                   b = a; 
                   a = word; 
               } 
               while (++Xi < 80); 

               // These sums wrap modulo 2^32, as int arithmetic does in the default unchecked
               // context.
               a += origA; 
               b += origB; 
               c += origC; 
               d += origD; 
               e += origE; 

           } // loop again if (!done) 

           return new int[] { a, b, c, d, e };
       } 
   }    // end class DataHash 
} // end namespace IBM.XMS.Util
