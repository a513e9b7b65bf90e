namespace IBM.XMS.Util
{
    using System;

    /// <summary>
    /// Holds a sign in sign_ (-1, 0 or 1) and a magnitude in bits_, so negatives are never stored
    /// in two's complement; only ToByteArray and GetInt derive that form. Zero is kept as sign_ 0
    /// with numUInts_ 1 and bits_[0] 0.
    /// </summary>
    public sealed class BigInteger
    {
        // Constants used in Bignum methods
        private const long LongMask_ = (long)0xFFFFFFFFL;

        /// <summary>
        /// -2 marks the cached index as not yet computed; FirstNonzeroIntNum fills it on first use
        /// and it is never reset, so it stays valid only while bits_ is not modified after the
        /// first call.
        /// </summary>
        private int firstNonZeroUIntIndex_ = -2;

        /// <summary>
        /// -1 marks the bit length as not yet computed; like the index cache it is never cleared,
        /// so BitLength must not be read before the value is final.
        /// </summary>
        private int bitLength_ = -1;

        // The bit buffer, stored in little endian format,
        // i.e. index 0 holds the least-significant bits
        private uint[] bits_;  

        // read only after construction
        private int numUInts_;  

        /// <summary>
        /// Operators test sign_ == 0 before looking at the bits, so every path that can produce a
        /// zero magnitude has to clear sign_, which StripLeadingZeros does.
        /// </summary>
        private int sign_;

        /// <summary>
        /// These shared instances are returned directly by operators and conversions, so no caller
        /// may pass them to Copy as the destination or to a divide routine as an output, or every
        /// later use of Zero or One would change.
        /// </summary>
        private static BigInteger zero_ = new BigInteger(0L);

        private static BigInteger one_ = new BigInteger(1L);

        // Constructors. 
        private BigInteger()
        { }

        /* Comparison function.  */

        private static int CompareBitArrays(BigInteger lhs, BigInteger rhs)
        {
            // Compares magnitudes only and ignores sign_; it relies on both operands having no
            // leading zero uints, otherwise a longer array with a zero top word would rank as
            // larger.
            int index;  // index in the uints array

            if (lhs.numUInts_ < rhs.numUInts_)
            {
                return -1;
            }

            if (lhs.numUInts_ > rhs.numUInts_)
            {
                return 1;
            }

            for (index = lhs.numUInts_ - 1; index >= 0; --index)
            {
                // Each word is masked to a non-negative long so the comparison is unsigned, for
                // example 0x80000000 ranks above 0x7FFFFFFF.
                long lhs_uint = lhs.bits_[index] & LongMask_;
                long rhs_uint = rhs.bits_[index] & LongMask_;
                if (lhs_uint < rhs_uint) {
                  return -1;
                }
                if (lhs_uint > rhs_uint) {
                  return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Trims zero words from the top but always keeps at least one, and clears the sign when
        /// the value is zero, so the zero checks on sign_ hold afterwards.
        /// </summary>
        private static void StripLeadingZeros(BigInteger bi)
        {
            // Stops at one word, so a zero value keeps numUInts_ 1 and bits_[0] stays readable.
            while (bi.numUInts_ > 1 && bi.bits_[bi.numUInts_ - 1] == 0)
            {
                --bi.numUInts_;
            }

            if (bi.numUInts_ == 1 && bi.bits_[0] == 0)
            {
                bi.sign_ = 0;
            }
        }

        /// <summary>
        /// Reduces a run of 0xFFFFFFFF top words in a two's-complement style buffer while the word
        /// below still carries the sign bit, so the value read as signed is unchanged.
        /// </summary>
        private static void StripRedundentSignUInts(BigInteger bi)
        {
            while (bi.numUInts_ > 1 && bi.bits_[bi.numUInts_ - 1] == uint.MaxValue)
            {
                int newLast = bi.numUInts_ - 2;

                // only strip if the next uint still carries the sign bit
                if (newLast < 0 || (bi.bits_[newLast] & 0x80000000) == 0)
                {
                    break;  // we are done
                }

                --bi.numUInts_;
            }
        }

        /// <summary>
        /// Reallocates only when the buffer is missing or too small. Without keepContents the new
        /// buffer is empty and numUInts_ is set to 0, so the caller must set the length again; a
        /// buffer that is already large enough keeps its old words.
        /// </summary>
        private static void EnsureBitBufferCapacity(BigInteger bi, int newCapacity, bool keepContents)
        {
            // if the buffer not big enough, make a new buffer
            if (bi.bits_ == null || newCapacity > bi.bits_.Length)
            {
                // New arrays start zero-filled, which later code relies on for the upper words.
                uint[] newBits = new uint[newCapacity];

                if (keepContents && bi.bits_ != null)
                {
                    // Only the first numUInts_ words are copied; the rest of the larger buffer
                    // stays zero.
                    Array.Copy(bi.bits_, newBits, bi.numUInts_);
                }
                else
                {
                    bi.numUInts_ = 0;
                }

                bi.bits_ = newBits;
            }
        }

        /// <summary>
        /// Returns the length of the useful part of the buffer, which grows by one
        /// when the shift produced a carry out and the buffer has room for it.
        /// </summary>
        private static int ShiftLeft(uint[] buffer, int shiftVal)
        {
            // Shifts at most 32 bits per pass because the next pass widens each word to ulong. A
            // shift of 40 runs as one pass of 32 and one of 8.
            int numShiftUInts = 32;  // The number of uints we shift through at a time

            /* Find position of last significant uint */
            int last = buffer.Length;
            // Words above the highest non-zero word are skipped, but the buffer keeps at least one
            // word.
            while (last > 1 && buffer[last - 1] == 0)
            {
                --last;
            }

            /* We need to shift shiftCount, processing numShiftUInts bits at most 
             * in any one pass, i.e. up to 32 bits 
             */
            int shiftCount = shiftVal;
            while (shiftCount > 0)
            {
                if (shiftCount < numShiftUInts)
                {
                    numShiftUInts = shiftCount;
                }

                ulong carry = 0;
                for (int i = 0; i < last; ++i)
                {
                    // Widening to ulong before the shift keeps the bits pushed out of the top of
                    // the word, and they become the carry for the next word.
                    ulong val = (ulong)buffer[i] << numShiftUInts;
                    val |= carry;
                    buffer[i] = (uint)(val & 0xFFFFFFFF);
                    carry = (val >> 32);
                }

                // A carry is stored only when there is a free word past last; with no room it is
                // dropped and the top bits of the result are lost.
                if (carry != 0 && last + 1 <= buffer.Length)
                {
                    // If we generated a carry, then we add an extra uInt
                    // to the end; thus we have to take it into account in the
                    // bookkeeping
                    buffer[last] = (uint)carry;
                    ++last;
                }

                shiftCount -= numShiftUInts;
            }

            return last;
        }

        /// <summary>
        /// Returns the length of the useful part of the buffer after the shift.
        /// </summary>
        private static int ShiftRight(uint[] buffer, int shiftVal)
        {
            // For shifts of 32 or more, invShift stays 0 and each pass moves whole words down by
            // one. A shift of 40 therefore runs as one pass of 32 and one of 8.
            int shiftAmount = 32;
            int invShift = 0;

            /* Find position of last significant uint */
            int last = buffer.Length;
            while (last > 1 && buffer[last - 1] == 0)
            {
                --last;
            }

            int shiftCount = shiftVal;
            while (shiftCount > 0)
            {
                if (shiftCount < shiftAmount)
                {
                    shiftAmount = shiftCount;
                    invShift = 32 - shiftAmount;
                }

                ulong carry = 0;
                // Walks from the high word down so that each word's low bits, kept in carry, land
                // in the top of the word below.
                for (int i = last - 1; i >= 0; --i)
                {
                    ulong val = (ulong)buffer[i] >> shiftAmount;
                    val |= carry;
                    // When invShift is 0 the carry is the whole word. That only happens in 32-bit
                    // passes, where the word below takes the full word.
                    carry = (ulong)buffer[i] << invShift;
                    buffer[i] = (uint)val;
                }

                shiftCount -= shiftAmount;
            }

            // The top words may have become zero, so the useful length is trimmed again, leaving
            // at least one word.
            while (last > 1 && buffer[last - 1] == 0)
            {
                --last;
            }

            return last;
        }

        /// <summary>
        /// Copies a BigInteger
        /// </summary>
        /// <remarks>
        /// You should use this rather than "=" if you actually
        /// need to make a copy.
        /// </remarks>
        public static void Copy(BigInteger src, BigInteger dst)
        {
            // dst keeps its own buffer when that buffer is big enough, so two BigIntegers never
            // share an array after a copy.
            if (src == null)
            {
                throw new System.ArgumentNullException("src");
            }

            if (dst == null)
            {
                throw new System.ArgumentNullException("dst");
            }

            // With keepContents false the old words of dst are dropped, and they are overwritten
            // right after.
            BigInteger.EnsureBitBufferCapacity(dst, src.numUInts_, false);

            System.Array.Copy(src.bits_, dst.bits_, src.numUInts_);
            dst.numUInts_ = src.numUInts_;
            dst.sign_ = src.sign_;
        }

        /// <summary>
        /// Adds magnitudes only; the caller supplies the sign. The result array is one word longer
        /// than the longer operand, so a final carry always has room, for example 0xFFFFFFFF + 1
        /// gives the words 0 and 1.
        /// </summary>
        private static uint[] AddBitArrays(BigInteger lhs, BigInteger rhs)
        {
            BigInteger maxuint = null;
            int maxUInts;
            int minUInts;

            if(lhs.numUInts_ > rhs.numUInts_)
            {
                maxUInts = lhs.numUInts_ + 1;
                minUInts = rhs.numUInts_;
                maxuint = lhs;
            }
            else if(rhs.numUInts_ > lhs.numUInts_)
            {
                maxUInts = rhs.numUInts_ + 1;
                minUInts = lhs.numUInts_;
                maxuint = rhs;
            }
            else
            { //numUInts_ are the same
                // With equal lengths both operands are used up by the first loop, so the second
                // loop is skipped.
                maxuint = null;  //both are the same length, no need to deliminate
                maxUInts = lhs.numUInts_ + 1;
                minUInts = lhs.numUInts_;
            }

            uint[] newbits = new uint[maxUInts];
            long carry = 0;
            // newLen is counted but never returned; the BigInteger constructor trims the unused
            // top word instead.
            int i,newLen;
            for(i = newLen = 0;i < minUInts;i++,newLen++)
            {
                long val = 0; 
                // Each word is at most 2^32 - 1, so a long holds the sum of two words plus a carry
                // of 1 without overflow.
                val =  (long)lhs.bits_[i] + (long)rhs.bits_[i] + carry;
                carry = val >> 32;
                newbits[i] = (uint)(val & LongMask_);
            }
            for(;maxuint != null && i < maxuint.numUInts_;newLen++,i++)
            {
                // The uint is widened to long before the carry is added, so 0xFFFFFFFF + 1 gives
                // 2^32 and carries out.
                long val = maxuint.bits_[i] + carry;
                carry = val >> 32;	
                newbits[i] = (uint)(val & LongMask_);
            }
            if(carry != 0)
            {
                newbits[i] = (uint)carry;
                newLen++;
            }
            return newbits;
        }

        /// <summary>
        /// calulates the difference of two arrays
        /// </summary>
        /// <param name="lhs">the BigInt to subtract from</param>
        /// <param name="rhs">the BigInt to subtract</param>
        /// <returns>the difference</returns>
        private static  uint[] SubtractBitArrays(BigInteger lhs, BigInteger rhs) 
        {
            uint[] diffBits;

            if (lhs.numUInts_ > rhs.numUInts_)
            {
                // rhs is copied into a buffer as long as lhs plus one, with zeros above its own
                // words, so the loop can read rhs.bits_[i] for every word of lhs.
                rhs = new BigInteger(rhs, lhs.numUInts_ + 1);
                diffBits = new uint[lhs.numUInts_ + 1];
            }
            else 
            {
                diffBits = new uint[lhs.numUInts_ + 1];
            }
            long carry = 0;

            for (int i = 0; i < lhs.numUInts_; ++i)
            {
                // A borrow out of a word turns diff negative; its low 32 bits are still the right
                // word value and the borrow of 1 passes to the next word.
                long diff = (long)lhs.bits_[i] - (long)rhs.bits_[i] - carry;
                diffBits[i] = (uint)(diff  & 0xFFFFFFFFFL);
                carry = (diff < 0) ? 1: 0;
            }

            return diffBits;
        }

        /// <summary>
        /// Convert an array of bytes that is known to be negative into an array of ints
        /// </summary>
        /// <remarks>
        /// We do this by reading bytes in pairs, forming ints.  Then we must complement
        /// each int.  Then add one to the least significant int.
        /// </remarks>
        private static uint[] MakePositive(byte[] a, int offset, int length)
        {
            int pos;
            int total = offset + length;

            // We are guaranted that the byte at pos is negative. 
            for (pos = offset; pos < total && (sbyte)a[pos] == -1; ++pos)
            {
                // do nothing
            }
    
            // Scans the bytes after the 0xFF run for the first non-zero byte.
            int firstNonFFByte;

            // Find the first nonzero byte after the leading 0xff bytes
            for (firstNonFFByte = pos; firstNonFFByte < total && a[firstNonFFByte] == 0; ++firstNonFFByte)
            {
                // do nothing
            }

            // extraByte is 1 if all the bytes after the leading 0xff bytes are zero
            int extraByte = ((firstNonFFByte == total) ? 1 : 0);

	        // When every byte after the 0xFF run is zero, the magnitude needs one byte more than
	        // the input. The single byte 0x80 is -128, and its magnitude 128 is read as 0x80.
	        int intLength = ((total - pos + extraByte) + 3) / 4;
            uint[] result = new uint[intLength];

            // Position of the least significant byte
            int resultPos = total - 1;

		    // Each word is built from up to four bytes, starting at the least significant end of
		    // the input.
		    for (int i = 0; i < intLength; ++i) 
            {
                result[i] = a[resultPos--] & (uint)0xff;
			    int numBytesToTransfer = Math.Min(3, resultPos - pos + 1);
                if (numBytesToTransfer < 0)
                {
                    numBytesToTransfer = 0;
                }

                for (int j = 8; j <= (8 * numBytesToTransfer); j += 8) 
                {
				    result[i] |= ((a[resultPos--] & (uint)0xff) << j);
			    }

                // The mask keeps only the bits filled from real bytes, so in a short top word the
                // complement does not set bits above them.
                int mask =  (int)SupportClass.URShift(-1, (8 * (3 - numBytesToTransfer)));
                result[i] = ~result[i] & (uint)mask;
            }

		    // Finish complementing the int
		    for (int i = 0; i < intLength; ++i) 
            {
			    // Adds one to the lowest word and stops at the first word that does not wrap to
			    // zero, which completes the complement-plus-one negation.
			    result[i] = (uint)(int)((result[i] & 0xffffffffL) + 1L);
                if (result[i] != 0)
                {
				    break;
                }
            }
		
            return result;
        }

        /// <summary>
        /// Convert an array of bytes in two-complement format that is known to be positive
        /// into an array of uints
        /// </summary>
        /// <param name="a">an array of bytes</param>
        /// <returns>The bytes formatted as bigInts</returns>
        private static uint[] ConvertBytesToUIntArray(byte[] a, int offset, int length)
        {
            int pos;
            int total = offset + length;

            // find out how many zeros there are
            for (pos = offset; pos < total && a[pos] == 0; ++pos)
            {
                // Do Nothing
            }

            // When every byte is zero, a single zero word is returned so the value still has one
            // word.
            if (pos >= total)
            {
                // There are no significant bytes in the array  
                return new uint[1];
            }

	        // Four bytes per word, rounded up, so five significant bytes need two words.
	        int intLength = ((total - pos) + 3) / 4;
            uint[] result = new uint[intLength];

            // Start from the last byte
            int resultPos = total - 1;
		    for (int i = 0; i < intLength; ++i) 
            {
                result[i] = a[resultPos--] & (uint)0xff;
			    int numBytesInInt = resultPos - pos + 1;
                int numBytesToTransfer = Math.Min(3, numBytesInInt);

                for (int j = 8; j <= (8 * numBytesToTransfer); j += 8) 
                {
				    result[i] |= ((a[resultPos--] & (uint)0xff) << j);
                }
            }

            return result;
        }
 
        /// <summary>
        /// Porting notes:
        /// This does a binary search with nested comparisons
        /// </summary>
        private static int BitCountInVal(int x)
        {
            if (x < 32768)
            {
                if (x < 128)
                {
                    if (x < 8)
                    {
                        if (x < 2)
                        {
                            if (x < 1)
                            {
                                if (x < 0)
                                {
                                    return 32;
                                }

                                return 0;
                            }

                            return 1;
                        }

                        if (x < 4)
                        {
                            return 2;
                        }

                        return 3;
                    }

                    if (x < 32)
                    {
                        if (x < 16)
                        {
                            return 4;
                        }

                        return 5;
                    }

                    if (x < 64)
                    {
                        return 6;
                    }

                    return 7;
                }
                else
                {
                    if (x < 2048)
                    {
                        if (x < 512)
                        {
                            if (x < 256)
                            {
                                return 8;
                            }

                            return 9;
                        }

                        if (x < 1024)
                        {
                            return 10;
                        }

                        return 11;
                    }

                    if (x < 8192)
                    {
                        if (x < 4096)
                        {
                            return 12;
                        }

                        return 13;
                    }

                    if (x < 16384)
                    {
                        return 14;
                    }

                    return 15;
                }

            }
            else
            {
                if (x < 8388608)
                {
                    if (x < 524288)
                    {
                        if (x < 131072)
                        {
                            if (x < 65536)
                            {
                                return 16;
                            }

                            return 17;
                        }

                        if (x < 262144)
                        {
                            return 18;
                        }

                        return 19;
                    }

                    if (x < 2097152)
                    {	
                        if (x < 1048576)
                        {
                            return 20;
                        }

                        return 21;
                    }

                    if (x < 4194304)
                    {
                        return 22;
                    }

                    return 23;
                }

                if (x < 134217728)
                {
                    if (x < 33554432)
                    {
                        if (x < 16777216)
                        {
                            return 24;
                        }

                        return 25;
                    }

                    if (x < 67108864)
                    {
                        return 26;
                    }

                    return 27;
                }

                if (x < 536870912)
                {
                    if (x < 268435456)
                    {
                        return 28;
                    }

                    return 29;
                }

                if (x < 1073741824)
                {
                    return 30;
                }

                return 31;
            }
        }

        /// <summary>
        /// Returns a BigInteger of the Add'ed arguments
        /// </summary>
        /// <remarks>
        /// <para>Implementation of operator + overload</para>
        /// </remarks>
        public static BigInteger operator + (BigInteger lhs, BigInteger rhs)
        {
	        if (lhs == null) 
            {
		        throw new System.ArgumentNullException("lhs");
            }

	        if (rhs == null) 
            {
		        throw new System.ArgumentNullException("rhs");
            }
		
            /* Handle the cases where one argument is zero */
            if (lhs.sign_ == 0) 
            {
                // Zero operands return the other operand itself, not a copy, so the caller and the
                // result share one instance.
                return rhs;
            }

            if (rhs.sign_ == 0)
            {
                return lhs;
            }
            
            /* Here we handle the case where the arguments
             * have the same sign 
             */
            if (lhs.sign_ == rhs.sign_) 
            {
                // just add, sign is added in
                return new BigInteger(AddBitArrays(lhs, rhs), lhs.sign_);
            }

            /* At this point we are adding a positive to a negative
             * or a negative to a positive
             * First check the magnitude of each arg
             */
            int cmp = CompareBitArrays(lhs, rhs);

            if (cmp == 0)
            {
                return zero_;
            }

            uint[] resultBits;

            if (cmp > 0) 
            {
                // Subtract the smaller magnitude from the larger
                resultBits = SubtractBitArrays(lhs, rhs);
            }
            else 
            {
                // Subtract the larger magnitude from the smaller
                resultBits = SubtractBitArrays(rhs, lhs);
            }
                
            // The result takes the sign of the larger magnitude
            return new BigInteger(resultBits, cmp * lhs.sign_);
        }

        /// <summary>
        /// Get the - result of a argument
        /// </summary>
        public static BigInteger operator - (BigInteger op)
        {
            if (op == null)
            {
                throw new System.ArgumentNullException("op");
            }

            if (op.sign_ == 0)
            {
                return op;
            }

            // The new value is built on a copy of the used words of op, so the two never share
            // storage.
            return new BigInteger(new BigInteger(op).bits_, -op.sign_);
        }

        /// <summary>
        /// Perform subtraction on two BigInteger objects
        /// </summary>
        /// <returns>the difference of lhs and rhs</returns>
        public static BigInteger operator - (BigInteger lhs, BigInteger rhs)
        {
            if (lhs == null) 
            {
                throw new System.ArgumentNullException("lhs");
            }

            if (rhs == null)
            {
                throw new System.ArgumentNullException("rhs");
            }
		
            // A zero rhs returns lhs itself, not a copy.
            if (rhs.sign_ == 0)
            {
                return lhs;
            }

            if (lhs.sign_ == 0)
            {
                return -rhs;
            }

            // We are subtracting a negative, so sum the absolute values
            if (lhs.sign_ != rhs.sign_)
            {
                return new BigInteger(AddBitArrays(lhs, rhs), lhs.sign_);
            }

            int cmp = CompareBitArrays(lhs, rhs);

            if (cmp == 0)
            {
                return zero_;
            }

           uint[] resultBits;               

            if (cmp > 0) 
            {
                // Subtract the smaller magnitude from the larger
                resultBits = SubtractBitArrays(lhs, rhs);
            }
            else 
            {
                // Subtract the larger magnitude from the smaller
                resultBits = SubtractBitArrays(rhs, lhs);
            }
                
            // The result takes the sign of the larger magnitude
            return new BigInteger(resultBits, cmp * lhs.sign_);
        }

        /// <summary>
        /// Multiplies BigInteger arguments
        /// </summary>
        public static BigInteger operator * (BigInteger lhs, BigInteger rhs) 
        {
            if(lhs == null) 
            {
                throw new System.ArgumentNullException("lhs");
            }

            if(rhs == null) 
            {
                throw new System.ArgumentNullException("rhs");
            }
		
            /* Special cases for zero */
            if (lhs.sign_ == 0 || rhs.sign_ == 0) 
            {
                return zero_;
            }
		
            // The product of an m-word and an n-word magnitude fits in m + n words. The buffer
            // starts zero-filled because each row adds into it.
            BigInteger result = new BigInteger();

            result.numUInts_ = rhs.numUInts_ + lhs.numUInts_;
            result.bits_ = new uint[result.numUInts_];

            for (int i = 0; i < lhs.numUInts_; ++i)
            {
                if(lhs.bits_[i] != 0)
                {
	                ulong carry = 0;
	                for (int j = 0, k = i; j < rhs.numUInts_; ++j, ++k)
		            {
		                // The most this can be is (2^32-1)^2 + 2*(2^32-1), which is 2^64-1, so the
		                // ulong sum never overflows.
		                ulong product = (ulong)lhs.bits_[i] * (ulong)rhs.bits_[j] + result.bits_[k] + carry;
		                result.bits_[k] = (uint)(product & 0xFFFFFFFF);
		                carry = (product >> 32); 
		            }

	                if(carry != 0)
	                {
		                // No row has written this word yet, so assigning the carry is enough.
		                result.bits_[i + rhs.numUInts_] = (uint)carry;
	                }
                }
            }

	        result.sign_ = lhs.sign_ * rhs.sign_;

            StripLeadingZeros(result);

	        return result;
        }

        /// <summary>
        /// Implementation of operator / overload for BigInteger
        /// </summary>
        public static BigInteger operator / (BigInteger lhs, BigInteger rhs)
        {
	        if(lhs == null) 
            {
                throw new System.ArgumentNullException("lhs");
            }

	        if(rhs == null) 
            {
                throw new System.ArgumentNullException("rhs");
            }

	        if(rhs.sign_ == 0) 
            {
                throw new System.DivideByZeroException();
            }

	        if(lhs.sign_ == 0) 
            {
		        return zero_;
            }

	        // A smaller magnitude gives a quotient of zero, whatever the signs.
	        if(CompareBitArrays(lhs, rhs) < 0) 
            {
		        return zero_;
            }

	        if(rhs.Equals(one_))
            {
		        // Dividing by one builds the result on a copy of the used words of lhs.
		        return new BigInteger(new BigInteger(lhs).bits_, lhs.sign_ * rhs.sign_);
            }
		
	        BigInteger result = new BigInteger();
	        if(rhs.numUInts_ == 1) 
            {
		        SingleUIntDivide(lhs, rhs, result, null);
            }
	        else 
            {
		        MultiUIntDivide(lhs, rhs, result, null);
            }

	        StripLeadingZeros(result);
	        // The sign is set after the strip, so a zero quotient would end with a non-zero sign.
	        result.sign_ = lhs.sign_ * rhs.sign_;	

	        return result;
        }

        /// <summary>
        /// Implementation of operator % overload for BigInteger
        /// </summary>
        public static BigInteger operator % (BigInteger lhs, BigInteger rhs) 
        {
	        if(lhs == null) 
            {
		        throw new System.ArgumentNullException("lhs");
            }
	        if(rhs == null) 
            {
		        throw new System.ArgumentNullException("rhs");
            }
	        if(rhs.sign_ == 0) 
            {
		        throw new System.DivideByZeroException();
            }
            if (rhs.sign_ < 0)
            {
                throw new System.ArithmeticException("BigInteger: modulus must be positive.");
            }
            if (lhs.sign_ == 0) 
            {
		        return zero_;
            }
            if (CompareBitArrays(lhs, rhs) < 0) 
            {
		        // Built on a copy of the used words of lhs, like the divide-by-one case.
		        BigInteger ret = new BigInteger(new BigInteger(lhs).bits_, lhs.sign_ * rhs.sign_);		
		        return ret;
	        }
            if (rhs.Equals(one_))
            {
		        return zero_;
            }
		
	        BigInteger quotient = new BigInteger();
	        // A copy of lhs, so the divide routines can change the remainder without touching lhs.
	        BigInteger remainder = new BigInteger(lhs);
	
	        if(rhs.numUInts_ == 1) 
            {
		        SingleUIntDivide(lhs, rhs, quotient, remainder);
            }
	        else 
            {
		        MultiUIntDivide(lhs, rhs, quotient, remainder);
            }

	        // The sign is set before StripLeadingZeros so that a zero remainder has its sign
	        // cleared.
	        remainder.sign_ = lhs.sign_ * rhs.sign_;
	        StripLeadingZeros(remainder);	
	
	        return remainder;
        }

        /// <summary>
        /// Implementation of operator ++ overload for BigInteger
        /// </summary>
        public static BigInteger operator ++ (BigInteger op)
        {
	        // Returns a new instance and leaves op unchanged.
	        return op + one_;
        }

        /// <summary>
        /// Implementation of operator -- overload for BigInteger
        /// </summary>
        public static BigInteger operator -- (BigInteger op)
        {
	        return op - one_;
        }
		
        /// <summary>
        /// Implementation of operator == overload for BigInteger
        /// </summary>
        public static bool operator == (BigInteger lhs, BigInteger rhs) 
        {
	        // The casts to object avoid calling this operator again. Two nulls are equal, and a
	        // null and a non-null are not.
	        if ((object)lhs != null)
            {
                return lhs.Equals(rhs);
            }
            
            return ((object)rhs == null);
        }

        /// <summary>
        /// Compares if left operand != right operand
        /// </summary>
        public static bool operator != (BigInteger lhs, BigInteger rhs)
        {
	        return !(lhs == rhs);
        }

        /// <summary>
        /// Compares left operand &lt; right operand
        /// </summary>
        public static bool operator < (BigInteger lhs, BigInteger rhs)
        {
	        if(lhs == null) 
            {
                throw new System.ArgumentNullException("lhs");
            }
	        if(rhs == null) 
            {
                throw new System.ArgumentNullException("rhs");
            }

	        // The signs are -1, 0 or 1, so different signs decide the order at once.
	        if (lhs.sign_ != rhs.sign_) 
            {
                return (lhs.sign_ < rhs.sign_);
            }

            if (lhs.sign_ == 0) 
            {
                return false;
            }

            int v = CompareBitArrays(lhs, rhs);
	        // For negatives a larger magnitude means a smaller value, so the magnitude comparison
	        // is reversed.
	        if (lhs.sign_ == -1)
            {
		        v = -v;
            }

	        return (v < 0);
        }

        /// <summary>
        /// Compares left operand &gt; right operand
        /// </summary>
        public static bool operator > (BigInteger lhs, BigInteger rhs)
        {
            return (!(lhs < rhs)) && (lhs != rhs);
        }

        public static bool operator <= (BigInteger lhs, BigInteger rhs)
        {
            return (lhs < rhs) || (lhs == rhs);
        }

        public static bool operator >= (BigInteger lhs, BigInteger rhs)
        {
            return !(lhs < rhs);
        }            

        /// <summary>
        /// Implementation of operator &lt;&lt; overload for BigInteger
        /// </summary>
        public static BigInteger operator << (BigInteger bi, int shift)
        {
            if(bi == null)
            {
                throw new System.ArgumentNullException("bi");
            }

            if(shift <= 0)
            {
                throw new System.ArgumentException("shift");
            }


            // One spare word for each full 32 bits of shift, plus one for the remaining carry.
            BigInteger newbi = new BigInteger(bi, bi.numUInts_ + shift / 32 + 1);
            newbi.numUInts_ = ShiftLeft(newbi.bits_, shift);

            return newbi;
        }

        /// <summary>
        /// Implementation of operator &gt;&gt; overload for BigInteger
        /// </summary>
        public static BigInteger operator >> (BigInteger bi, int shift)
        {
            if(bi == null)
            {
                throw new System.ArgumentNullException("bi");
            }

            if(shift <= 0)
            {
                throw new System.ArgumentException("shift");
            }

            BigInteger newbi = new BigInteger(bi);
            newbi.numUInts_ = ShiftRight(newbi.bits_, shift);

            StripLeadingZeros(newbi); // strip off the leading zeros from the shift

            return newbi;
        }

        /// <summary>
        /// Divides dividend by divisor
        /// </summary>
        /// <param name="dividend">the dividend, must be at least 2 long</param>
        /// <param name="divisor">the divisor, must be at least 2 long</param>
        /// <param name="outQuotient">stores the result</param>
        /// <param name="outRemainder">stores the remainder, optional</param>
        private static void MultiUIntDivide(BigInteger dividend, BigInteger divisor, BigInteger outQuotient, BigInteger outRemainder)
        {
            /* resize output buffers if necessary */
            EnsureBitBufferCapacity(outQuotient, dividend.numUInts_ - divisor.numUInts_ + 1, false);

            uint[] quotient = outQuotient.bits_;

            /* Normalize -
             * Left shift both UIntegers the same amount to ensure that the 
             * leading digit of divisor is >= 2^31 
             */
            uint divisorLeading = divisor.bits_[divisor.numUInts_ - 1];
            // Counts the leading zero bits of the top divisor word. After shifting by that count
            // the top word is at least 2^31, which keeps each quotient estimate at most two above
            // the true digit.
            uint cnt = 0x80000000;
            int shiftNorm = 0; 
            for (; cnt != 0 && (divisorLeading & cnt) == 0; cnt >>= 1)
            {
                ++shiftNorm;
            }

            /* allocate buffers, and copy values into them */
            uint[] bitsDivisor = new uint[2 * divisor.numUInts_];
            uint[] bitsDividend;

            for (int i = divisor.numUInts_ - 1; i > 0; --i)
            {
                // The shiftNorm == 0 test is needed because a uint shifted by 32 is shifted by 0
                // in C#, which would OR in the whole lower word.
                bitsDivisor[i] = (uint)((divisor.bits_[i] << shiftNorm) |
                    (shiftNorm == 0 ? 0u : (divisor.bits_[i - 1] >> (32 - shiftNorm))));
            }

            bitsDivisor[0] = (uint)(divisor.bits_[0] << shiftNorm);
            // The dividend gets one extra top word for the bits shifted out of its top.
            bitsDividend = new uint[2 * (dividend.numUInts_ + 1)];

            bitsDividend[dividend.numUInts_] = shiftNorm == 0 ? 0u : (uint)(dividend.bits_[dividend.numUInts_ - 1] >> (32 - shiftNorm));

            for (int i = dividend.numUInts_ - 1; i > 0; --i)
            {
                bitsDividend[i] = (uint)((dividend.bits_[i] << shiftNorm) | (shiftNorm == 0 ? 0u : (dividend.bits_[i - 1] >> (32 - shiftNorm))));
            }

            bitsDividend[0] = (uint)(dividend.bits_[0] << shiftNorm);

            for (int index = dividend.numUInts_ - divisor.numUInts_; index >= 0; --index)
            {
                /* Step D3: Calculate estimates for the quotient and remainder */
                ulong qHat = ((bitsDividend[index + divisor.numUInts_] * 0x100000000UL) + bitsDividend[index + divisor.numUInts_ - 1]) /
                    bitsDivisor[divisor.numUInts_ - 1];

                ulong rHat = ((bitsDividend[index + divisor.numUInts_] * 0x100000000UL) + bitsDividend[index + divisor.numUInts_ - 1]) -
                    (qHat * bitsDivisor[divisor.numUInts_ - 1]);

                bool check;
                do
                {
                    check = false;

                    // Checks the estimate against the second divisor word and lowers it while it
                    // is too large. This loop stops once rHat reaches 2^32, where the test can no
                    // longer hold.
                    if (qHat >= 0x100000000UL || (qHat * bitsDivisor[divisor.numUInts_ - 2]) > (0x100000000UL * rHat + bitsDividend[index + divisor.numUInts_ - 2]))
                    {
                        --qHat;
                        rHat += bitsDivisor[divisor.numUInts_ - 1];

                        if (rHat < 0x100000000UL)
                        {
                            check = true;
                        }
                    }
                } while (check);

                /* Step D4: Multiply and subtract */
                long borrow = 0;

                for (int i = 0; i < divisor.numUInts_; ++i)
                {
                    ulong product = qHat * bitsDivisor[i];
                    // The word is read as uint and widened to long, and only the low half of the
                    // product is subtracted. subVal >> 32 is an arithmetic shift, so it carries
                    // any borrow into the next word.
                    long subVal = bitsDividend[i + index] - borrow - ((long)product & LongMask_);
                    bitsDividend[i + index] = (uint)subVal;
                    borrow = (long)(product >> 32) - (subVal >> 32);
                }

                long subRes = bitsDividend[index + divisor.numUInts_] - borrow;
                bitsDividend[index + divisor.numUInts_] = (uint)subRes;

                quotient[index] = (uint)qHat;

                /* Step D6: Test remainder */
                if (subRes < 0)
                {
                    /* Step D5: Add back */ 
                    quotient[index]--;

                    borrow = 0;

                    for (int i = 0; i < divisor.numUInts_; ++i)
                    {
                        long addVal = (long)bitsDividend[i + index] + bitsDivisor[i] + borrow;
                        bitsDividend[i + index] = (uint)addVal;
                        borrow = (addVal >> 32);
                    }

                    // The carry out of the add-back cancels the earlier borrow in the top word.
                    bitsDividend[index + divisor.numUInts_] += (uint)borrow;
                } // Step D7: Loop if necessary
            }

            /* clean up the quotient a little */
            outQuotient.numUInts_ = outQuotient.bits_.Length;

            /* Step D8: Unnormalize */
            if (outRemainder != null)
            {
                /* resize output buffers if necessary */
                EnsureBitBufferCapacity(outRemainder, divisor.numUInts_, false);

                for (int i = 0; i < divisor.numUInts_; ++i)
                {
                    // Shifts the remainder right by shiftNorm to undo the normalizing shift.
                    outRemainder.bits_[i] = ((uint)(bitsDividend[i] >> shiftNorm)) |
                        (shiftNorm == 0 ? 0u : (uint)(bitsDividend[i + 1] << (32 - shiftNorm)));
                }

                outRemainder.numUInts_ = divisor.numUInts_;
            }
        }

        /// <summary>
        /// Divides by the lowest divisor word only, one base-2^32 digit at a time. It produces
        /// quotient digits from the most significant end and reverses them into little-endian order
        /// at the end.
        /// </summary>
        private static void SingleUIntDivide(BigInteger dividend, BigInteger divisor, BigInteger outQuotient, BigInteger outRemainder)
        { 
            uint[] quotient = new uint[dividend.numUInts_];

            /* index that we'll keep track of the quotient index with */
            int quotientNum = 0;

            if (outRemainder == null)
            {
                // When no remainder is asked for, a private copy is still used, so the dividend is
                // never changed.
                outRemainder = new BigInteger(dividend);
            }
            else
            {
                Copy(dividend, outRemainder);
            }

            StripLeadingZeros(outRemainder);

            /* we are only using the first 32 bits */
            ulong divisorCopy= divisor.bits_[0];

            int shiftNum = outRemainder.numUInts_ - 1;
            ulong dividendCopy = outRemainder.bits_[shiftNum];

            // The first digit is produced only when the top word is at least the divisor, so no
            // leading zero digit is written.
            if (dividendCopy >= divisorCopy)
            {
                ulong divsionResult =  dividendCopy / divisorCopy;
                quotient[quotientNum++] = (uint)divsionResult;
                outRemainder.bits_[shiftNum] = (uint)(dividendCopy % divisorCopy);	
            }

            --shiftNum;               

            while (shiftNum >= 0) 
            {
                // The word above already holds a remainder smaller than the divisor, so the
                // two-word value divided by the divisor fits in 32 bits.
                dividendCopy = ((ulong)outRemainder.bits_[shiftNum + 1] << 32) + outRemainder.bits_[shiftNum];
                ulong divResult = dividendCopy / divisorCopy;
                quotient[quotientNum++] = (uint)divResult;
                outRemainder.bits_[shiftNum + 1] = (uint)0;
                outRemainder.bits_[shiftNum--] = (uint)(dividendCopy % divisorCopy);
            }
            // The quotient buffer is reallocated only when it is too small; the words past the
            // quotient are zeroed below so old digits do not remain.
            EnsureBitBufferCapacity(outQuotient, quotientNum + 1, false);

            int j = 0;
            outQuotient.numUInts_ = quotientNum;
            for (int i = outQuotient.numUInts_ - 1; i >= 0; i--,j++) 
            {
                outQuotient.bits_[j] = quotient[i];
            }
            for (; j < outQuotient.bits_.Length; j++)
            {
                outQuotient.bits_[j] = 0;
            }

            /* strip off extra leading zeros in the result */
            StripLeadingZeros(outQuotient);
            // Guards against a zero length, so a zero quotient keeps one word.
            if(outQuotient.numUInts_ == 0)
            {
                outQuotient.numUInts_ = 1;
            }

            /* strip off extra leading zeros in the remainder */
            StripLeadingZeros(outRemainder);
        }

        /// <summary>
        /// Returns a zero BigInteger (for initializations)
        /// </summary>
        public static BigInteger Zero {
            get {
                return zero_;                
            }
        }

        /// <summary>
        /// Returns a one BigInteger (for initializations)
        /// </summary>
        public static BigInteger One {
            get {
                return one_;
            }
        }

        private int SignAsInt
        {
            get
            {
                // Gives the value of the word above the top stored word in two's-complement form:
                // -1 (all ones) for negatives and 0 otherwise.
                return (this.sign_ < 0) ? -1 : 0;
            }
        }

        /// <summary>
        /// Creates a BigInteger from a little endian uint buffer and a sign
        /// </summary>
        private BigInteger(uint[] bits, int sign)
        {
            // The array is used as given, not copied, so callers must not change it afterwards.
            this.bits_ = bits;
            this.sign_ = sign;
            this.numUInts_ = bits.Length;
            StripLeadingZeros(this);
        }

        /// <summary>
        /// Makes a new copy of the BigInteger with a given capacity.
        /// </summary>
        /// <remarks>
        /// Used to produce a BigInteger with a larger capacity than necessary before            
        /// multiply-by-digit operations e.g.
        /// </remarks>
        private BigInteger(BigInteger toCopy, int ensureCapacity)
        {
            int cap = (toCopy.numUInts_ > ensureCapacity) ? toCopy.numUInts_ : ensureCapacity;

            this.bits_ = new uint[cap];

            if (toCopy.numUInts_ > 0)
            {
                System.Array.Copy(toCopy.bits_, this.bits_, toCopy.numUInts_);
            }

            this.numUInts_ = toCopy.numUInts_;
            this.sign_ = toCopy.sign_;
        }

        /// <summary>
        /// Enables a BigInteger to be created from a long
        /// </summary>
        private
        BigInteger(long val)
        { 
            // Store the sign, and make val positive if necessary
            if (val < 0L)
            {
                this.sign_ = -1;
                // Negating long.MinValue gives long.MinValue again; its two words as uint, 0 and
                // 0x80000000, are still the magnitude 2^63.
                val = -val;
            }
            else if (val > 0L)
            {
                this.sign_ = 1;
            }
            else
            {
                this.sign_ = 0;
                this.bits_ = new uint[1]; // Bits set zero in the constructor
                this.numUInts_ = 1; // Num set zero in the constructor
                return;
            }
            
            // Any long can fit into our two uints_
            this.bits_ = new uint[2];  
            this.numUInts_  = 0;

            // Now we just assign each half of x to the first two uint holders
            while (val != 0L && this.numUInts_ < this.bits_.Length)
            {
                bits_[numUInts_++] = (uint)(val & LongMask_);
                val >>= 32;
            }

            /* If we've got nothing, say we've got one entry */
            if (this.numUInts_ == 0)
            {
                this.numUInts_ = 1;          
            }

            /* Strip off the leading zeros if any */
            StripLeadingZeros(this);            
        }

        /// <summary>
        /// Enables a BigInteger to be created from an unsigned long
        /// </summary>
        private BigInteger(ulong val)
        {
            // you can fit any unsigned long into two uints_
            this.bits_ = new uint[2];

            // If x is 0, we're all done
            if (0UL == val) 
            {
                this.sign_ = 0;
                this.bits_ = new uint[1] ; // Bits set zero in the constructor
                this.numUInts_ = 1;
                return;
            } 
            else 
            {
                this.sign_ = 1;
            }

            /* Now we just assign each half of x to the first two uint holders */
            for (; val != 0L && this.numUInts_ < this.bits_.Length; val >>= 32)
            {
                bits_[numUInts_++] = (uint)(val & 0xFFFFFFFF);
            }

            /* If we've got nothing, say we've got one entry */
            if (this.numUInts_ == 0)
            {
                this.numUInts_ = 1;          
            }

            /* Strip off the leading zeros if any */
            StripLeadingZeros(this); 
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public BigInteger(BigInteger toCopy)
        {
            if (toCopy == null)
            {
                throw new System.ArgumentNullException("toCopy");
            }
		
            this.numUInts_ = toCopy.numUInts_;
            this.sign_ = toCopy.sign_;
            this.bits_ = new uint[this.numUInts_];

            System.Array.Copy(toCopy.bits_, this.bits_, this.numUInts_);
        }

        /// <summary>
        /// Public constructor for class, creates a BigInt from an array of bytes in
        /// big endian two-complement format, i.e. the byte at offset is the most significant
        /// </summary>
        /// <param name="val">The array to convert from</param>
        /// <param name="offset">
        /// The starting index of the array to convert.
        /// </param>
        /// <param name="length">
        /// The length of the array to convert.
        /// </param>
        /// <remarks>
        /// If we need to convert from an array of bytes, then we are in two-complement format
        /// and need to use one of two helper functions
        /// </remarks>
        public BigInteger(byte[] val, int offset, int length)
        {
            if (val == null)
            {
                throw new System.ArgumentNullException("val");
            }

            if (val.Length == 0 || offset + length > val.Length) 
            {
                throw new System.ArgumentException("val");
            }

            /* If we are negative, make our bits_ up.
             * We can't check it is negative directly since C#
             * treats all bytes as unsigned 
             */
            if ((sbyte)val[offset] < 0)
            {
                this.bits_ = MakePositive(val, offset, length);
                this.numUInts_ = this.bits_.Length;
                this.sign_ = -1;
            }
            else
            {
                this.bits_ = ConvertBytesToUIntArray(val, offset, length);
                this.numUInts_ = this.bits_.Length;
                this.sign_ = 1;

                /* Strip off leading zeros */
                StripLeadingZeros(this);
            }
        }

        /// <summary>
        /// Needs a non-null array; with a null array, reading val.Length throws before the null
        /// check in the other constructor runs.
        /// </summary>
        public BigInteger(byte[] val) : this(val, 0, val.Length)
        { }

        /// <summary>
        /// Constructor from an array of unsigned ints
        /// </summary>
        public BigInteger(uint[] inData)
        {
            if (inData == null)
            {
                throw new System.ArgumentNullException("inData");
            }

            if (inData.Length == 0)
            {
                throw new System.ArgumentException("inData");
            }

            this.numUInts_ = inData.Length;
            this.bits_ = new uint[this.numUInts_];
            this.sign_ = 1;

            int source = this.numUInts_ - 1;
            int dest = 0;
            while (source >= 0)
            {
                this.bits_[dest] = inData[source];
                --source;
                ++dest;
            }

            /* Strip off leading zeros */
            StripLeadingZeros(this);
        }

        /// <summary>
        /// Test two BigInteger objects for equality 
        /// </summary>
        public override bool Equals(object o) 
        {
	        if (o == null) 
            {
		        return false;
            }

	        if (object.ReferenceEquals(this, o)) 
            {
		        return true;
            }

	        BigInteger bi = o as BigInteger;

	        if (bi == null) 
            {
		        return false;
            }

	        if (this.sign_ != bi.sign_)
            {
		        return false;
            }

	        if (this.sign_ == 0)
            {
		        return true;
            }
		
	        // Both are non-zero with the same sign here, so equal magnitudes mean equal values.
	        return (BigInteger.CompareBitArrays(this, bi) == 0);
        }	

        /// <summary>
        /// Returns a hashcode for this BigInteger
        /// </summary>
        public override int GetHashCode() 
        {
	        int hash = 0;
	        for (int i = numUInts_ - 1; i >= 0; --i)
            {
                // Masking widens the word without sign extension before the hash step.
                hash = (int)(31*hash + (bits_[i] & 0xffffffffL));
            }

	        // Multiplying by the sign makes x and -x hash as opposites, and zero hashes to 0.
	        return hash*sign_;
        }

        /// <summary>
        /// toString conversion of BigInteger
        /// </summary>
        public override string ToString() 
        {
	        return ToString(10);
        }

        /// <summary>
        /// Converts the BigInteger to a string in the given radix
        /// </summary>
        public string ToString(int radix)
        {
            if (radix < 2 || radix > 36)
            {
                throw new System.ArgumentException("Radix must be >= 2 and <= 36");
            }

            string retVal = "";
            // A copy, so flipping the sign below never changes this instance.
            BigInteger thisCopy = new BigInteger(this);
            bool neg = false;
            if (thisCopy.sign_ == -1) // make it positive
            {
                thisCopy.sign_ = 1;
                neg = true;
            }

            if (thisCopy.sign_ == 0)
            {
                retVal = "0";
            }
            else if (thisCopy.Equals(one_))
            {
                if (neg)
                {
                    retVal = "-1";
                }
                else
                {
                    retVal = "1";
                }
            }
            else
            {
                BigInteger q = new BigInteger();
                BigInteger remainder = new BigInteger();
                BigInteger radixTranslate = new BigInteger((long)radix);

                q.sign_ = remainder.sign_ = 1;

                // Each pass divides by the radix and puts one digit at the front, until the
                // quotient is zero. q is reused as the dividend of the next pass.
                for (; thisCopy.numUInts_ > 1 || (thisCopy.numUInts_ == 1 && thisCopy.bits_[0] != 0); thisCopy = q)
                {
                    SingleUIntDivide(thisCopy, radixTranslate, q, remainder);
                    if (remainder.bits_[0] < 10)
                    {
                        retVal = remainder.bits_[0].ToString() + retVal;
                    }
                    else
                    {
                        retVal = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(int)remainder.bits_[0] - 10].ToString() + retVal;
                    }
                }

                if (neg)
                {
                    retVal = "-" + retVal;
                }
            }
            return retVal;
        }

        /// <summary>
        /// converts a BigInteger to array of bytes that represent the number calculated in two-complement fomat
        /// </summary>
        public byte[] ToByteArray()
        {
	        int size = (this.BitLength / 8)+1; // add one for sign bit
	        byte[] byteArray = new byte[size];
	        int lim = size - 1;
            // set MSB to first byte
	        int shiftVal = 4, offset = 0, cNum = 0;
            for (int bNum = lim; bNum >= 0; --bNum)
            {
                // Every four bytes the next 32-bit word in two's-complement form is fetched, and
                // its bytes are taken lowest first by unsigned shifts.
                if (shiftVal == 4)
                {
                    cNum = GetInt(offset++);
                    shiftVal = 1;
                }
                else
                {
                    cNum = SupportClass.URShift(cNum, 8);
                    ++shiftVal;
                }
                byteArray[bNum] = (byte)cNum;
            }

            return byteArray;
        }

        /// <summary>
        /// converts a BigInteger to a int
        /// </summary>
        public int ToInt()
        {
            int retVal = 0;
            if (sign_ != 0) 
            {
                retVal = (int)bits_[0];
                if (sign_ == -1)
                {
                    retVal = -retVal;
                }
            }
            return retVal;
        }
        /// <summary>
        /// converts a BigInteger to a long
        /// </summary>
        public long ToLong()
        {
            long retVal = 0;
            if (sign_ != 0) 
            {
                if(numUInts_ == 1)
                {
                    retVal = bits_[0];
                    if (sign_ == -1)
                    {
                        retVal = -retVal;
                    }
                }
                else
                {
                    // The low word is masked so its top bit is not sign-extended over the high
                    // word.
                    retVal = (((long)bits_[1]) << 32) | (bits_[0] & LongMask_);
                    if (sign_ == -1)
                    {
                        retVal = -retVal;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// divides BigInteger objects
        /// </summary>
        public BigInteger Divide(BigInteger val)
        {
            return (this / val);
        }

        /// <summary>
        /// multiplies BigInteger objects
        /// </summary>
        public BigInteger Multiply(BigInteger val)
        {
            return (this * val);
        }

        /// <summary>
        /// returns mod of BigInteger objects
        /// </summary>
        public BigInteger Mod(BigInteger val)
        {
            return (this % val);
        }

        /// <summary>
        /// adds BigInteger objects
        /// </summary>
        public BigInteger Add(BigInteger val)
        {
            return (this + val);
        }

        /// <summary>
        /// subtracts BigInteger objects
        /// </summary>
        public BigInteger Subtract(BigInteger val)
        {
            return (this - val);
        }

        /// <summary>
        /// negates BigInteger objects
        /// </summary>
        public BigInteger Negate()
        {
            return -this;
        }

        /// <summary>
        /// shifts BigInteger objects &lt;&lt; offset
        /// </summary>
        public BigInteger ShiftLeft(int shift)
        {
            return this << shift;
        }

        /// <summary>
        /// shifts BigInteger objects &gt;&gt; offset
        /// </summary>
        public BigInteger ShiftRight(int shift)
        {
            return this >> shift;
        }

        public static BigInteger ValueOf(long val)
        {
            return (BigInteger)val;
        }

        public static BigInteger ValueOf(ulong val)
        {
            return (BigInteger)val;
        }

        public static BigInteger ValueOf(int val)
        {
            return (BigInteger)val;
        }

        public static BigInteger ValueOf(uint val)
        {
            return (BigInteger)val;
        }

        /// <summary>
        /// 0 and 1 return the shared Zero and One instances; other values get a new instance.
        /// </summary>
        public static implicit operator BigInteger(long value)
        {
            if (value == 0)
            {
                return zero_;
            }
            else if (value == 1)
            {
                return one_;
            }
            else
            {
                return new BigInteger(value);
            }
        }

        public static implicit operator BigInteger(ulong value)
        {
            if (0L == value)
            {
                return zero_;
            }
            else if (1L == value)
            {
                return one_;
            }
            else
            {
                return new BigInteger(value);
            }
        }

        public static implicit operator BigInteger(int value)
        {
            if (value == 0)
            {
                return zero_;
            }
            else if (value == 1)
            {
                return one_;
            }
            else
            {
                return new BigInteger((long)value);
            }
        }

        public static implicit operator BigInteger(uint value)
        {
            if (0 == value)
            {
                return zero_;
            }
            else if (1 == value)
            {
                return one_;
            }
            else
            {
                return new BigInteger((long)value);
            }
        }

        /// <summary>
        /// Returns word index of the value in two's-complement form. Below the lowest word the
        /// result is 0; above the stored words it is the sign extension.
        /// </summary>
        private int GetInt(int index)
        {
            if (index < 0)
            {
                return 0;
            }

            if (index >= numUInts_)
            {
                return SignAsInt;
            }

            int val = (int)bits_[index];

            if (sign_ < 0) 
            {
                // For negatives, words below the lowest non-zero word are zero, and the lowest
                // non-zero word is negated; every word above it is the one's complement of the
                // magnitude word. Together this is the word-wise form of -x.
                if (index > FirstNonzeroIntNum())
                {
                    return ~val; 
                }
                else
                {
                    return -val; 
                }
            }

            return val;
        }

        /// <summary>
        /// Returns the index of the lowest non-zero word of bits_, cached in
        /// firstNonZeroUIntIndex_.
        /// </summary>
        private int FirstNonzeroIntNum()
        {
            if (firstNonZeroUIntIndex_ == -2) 
            {
		        int i = 0;
		        for (; i < numUInts_ && bits_[i] == 0; ++i)
                {
                    // do nothing
                }
		        firstNonZeroUIntIndex_ = i;
            }
	        return firstNonZeroUIntIndex_;
        }

        /// <summary>
        /// Computes the number of bits of this integer, i.e. the number of bits in the
        /// two-complement bit representation of this number that differ from the sign bit.
        /// </summary>
        public int BitLength
        {
            get 
            {
                if (bitLength_ == -1) 
                {
                    if (this.sign_ == 0) 
                    {
                        bitLength_ = 0;
                    } 
                    else 
                    {
		                // The cast to int makes a top word with its top bit set give 32 bits.
		                int leadingUIntBits = BitCountInVal((int)bits_[numUInts_ - 1]);
		                int uintsBits = ((numUInts_ - 1) << 5) + leadingUIntBits;

		                if (sign_ < 0) 
                        {
			                // Check if a uint is 2^n
			                bool hasLeadingOneBit = ((bits_[numUInts_ - 1] & (bits_[numUInts_ - 1] - 1)) == 0);

                            for (int i = 0; i < numUInts_ - 1 && hasLeadingOneBit; ++i)
                            {
                                hasLeadingOneBit = (bits_[i] == 0);
                            }

			                bitLength_ = hasLeadingOneBit ? uintsBits - 1 : uintsBits;
                        } 
                        else 
                        {
			                bitLength_ = uintsBits;
			            }
                    }
                }
                return bitLength_;
            }
        }
    }
}
