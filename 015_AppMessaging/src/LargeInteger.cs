namespace App.Messaging {

    using System;

    using static LargeInteger;

    //  Represents long integers (i.e. too big to be represented in a
    //  primitive data type).
    internal sealed class LargeInteger {
        //  Size of the array allocated to store the long integer. This determines
        //  the maximum representable long integer.
        public static short MaxLength = 768;

        public static string TooLargeMessage = "Number too large";

        public static string DivideByZeroMessage = "Division by zero";

        /// <summary>
        /// One is a single shared instance that Increment adds; if any caller mutates it, every
        /// later increment changes.
        /// </summary>
        public static LargeInteger One = new LargeInteger();

        //  Number of digits used.
        public int Length;

        //  Array block used to represent the number. The first element is the
        //  lowest-order digit.
        public uint[] Digits;

        //  Sign indicator: true for positive or zero, false for negative
        public bool IsPositive;

        public bool Overflowed;

        //  Default ctor. Initializes to 1
        public LargeInteger() {
            // Digits is always MaxLength long whatever the value, so routines may write one digit
            // past Length, e.g. to hold a carry, without reallocating.
            Digits = new uint[(int) MaxLength];
            Digits[0] = 1;
            Length = 1;
            IsPositive = true;
            Overflowed = false;
        }

        //-------------------------------------------------
        // Basic initialization methods
        //-------------------------------------------------
        public void Reset() {
            SetToOne(this);
        }

        //  Sets value to one.
        //  @param value
        //  Value to set
        public static void SetToOne(LargeInteger value) {
            value.Length = 1;
            value.Digits[0] = 1;
            for (int index = 1; index < MaxLength; index++) {
                value.Digits[index] = 0;
            }

            value.IsPositive = true;
            value.Overflowed = false;
            return;
        }

        //  Makes value a random big integer, using the provided source
        //  of randomness. This big integer will be positive and made of
        //  digitCount random digits.
        //  @param digitCount
        //  Number of digits to use to create this random big integer
        public static void SetRandom(LargeInteger value, int digitCount) {
            // The limit is below MaxLength so the zero fill below has a start inside the array.
            if (digitCount >= MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            var generator = CryptographyHelper.CreateRandomNumberGenerator("RNG");
            var buffer = new byte[4];
            for (int index = 0; index < digitCount; index++) {
                CryptographyHelper.FillRandomBytesFrom(generator, buffer);
                value.Digits[index] = (uint) StringUtil2.ReadBigEndian(buffer);
            }

            value.Length = digitCount;
            value.IsPositive = true;
            // Digits above Length are zeroed because shifts and Montgomery steps read past Length
            // and expect zeros there.
            for (int rest = value.Length; rest < MaxLength; rest++) {
                value.Digits[rest] = 0;
            }

            return;
        }

        public static BigNumber2 ToBigInteger(LargeInteger value) {
            throw new CryptoException("LintToBigInteger is not implement!");
        }

        public static void FromBigInteger(BigNumber2 number, LargeInteger value) {
            throw new CryptoException("BigIntegerToLInt is not implement!");
        }

        //-------------------------------------------------
        // Byte conversion methods
        //-------------------------------------------------
        //  Constructs a BigInteger from the first buffer.length bytes of the
        //  array pointed to by buffer.
        //  @param buffer
        //  Pointer to the MSB of the number
        //  @param result
        //  BigInteger that receives the converted value
        public static void FromBytes(byte[] buffer, LargeInteger result) {
            ReadBytes(buffer, 0, buffer.Length, result);
        }

        //  Constructs a BigInteger from the first limit bytes of the array pointed
        //  to by buffer, starting at index offset.
        //  @param buffer
        //  Buffer containing big endian MSB first multiple-precision number
        //  @param offset
        //  Offset from the start of the buffer pointer
        //  @param limit
        //  Value indicating the number of bytes to be read from the buffer
        //  @param result
        //  BigInteger that receives the converted value
        public static void ReadBytes(byte[] buffer, int offset, int limit, LargeInteger result) {
            // limit >> 2 is the number of whole 32-bit digits; e.g. limit 10 gives 2 full digits
            // and 2 bytes left over.
            if (limit >> 2 > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            result.Length = limit >> 2;
            int position = limit;
            int index = 0;
            while (index < result.Length) {
                // Reading goes backward from the end of the range, so the last four bytes become
                // Digits[0]: the input is big-endian, but storage is lowest digit first.
                result.Digits[index] = (buffer[offset + position - 4] & 0xFFu) << 24 | (buffer[offset + position - 3] & 0xFFu) << 16 | (buffer[offset + position - 2] & 0xFFu) << 8 |
                                       buffer[offset + position - 1] & 0xFFu;
                position -= 4;
                index++;
            }

            // Fewer than four bytes remain at the front of the range; they form one more, highest,
            // digit, so 10 bytes give Length 3.
            if (position > 0) {
                result.Length++;
                result.Digits[result.Length - 1] = 0;
                index = 0;
                while (position > 0) {
                    result.Digits[result.Length - 1] |= result.Digits[result.Length - 1] | (uint) (buffer[offset + position - 1] & 0xFF) << index;
                    position--;
                    index += 8;
                }
            }

            // Leading zero digits are dropped, keeping at least one digit, so zero is stored as
            // Length 1.
            while (result.Digits[result.Length - 1] == 0 && result.Length > 1) {
                result.Length--;
            }
        }

        //-------------------------------------------------
        //Comparisons
        //-------------------------------------------------
        //  Returns value of the n'th bit of x. (n = 1 for lsb).
        public static int GetBit(LargeInteger value, int bit) {
            // Bits are numbered from 1 here, while SetBit and TestBit count from 0; bit 33 here is
            // bit 0 of Digits[1].
            return (int) value.Digits[(bit - 1) >> 5] >> ((bit - 1) & 31) &
                   1;
        }

        //  Sets the n'th bit of x (n = 0 for lsb) to be set.
        public static void SetBit(LargeInteger value, int bit, bool set) {
            if (value.Length > MaxLength || bit >> 5 >= MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            if (set) {
                value.Digits[bit >> 5] = value.Digits[bit >> 5] | (uint) (1 << (bit & 31));
            }
            else {
                value.Digits[bit >> 5] = value.Digits[bit >> 5] & (uint) (~(1 << (bit & 31)));
            }

            // Setting or clearing a bit above the top digit raises Length to include it; clearing
            // a bit never lowers Length.
            if ((bit >> 5) >= value.Length) {
                value.Length = (bit >> 5) + 1;
            }
        }

        //-------------------------------------------------
        //Unary operators: E, I2
        //-------------------------------------------------
        //  Increments x by 1.

        public static void Increment(LargeInteger value) {
            Add(value, One, value);
        }

        //  Shifts x up (by one bit). Carry is discarded.
        public static void ShiftLeftOne(LargeInteger value) {
            if (value.Length >= MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            // The slot above the top digit must be zero before it receives the bit carried out of
            // the old top digit.
            value.Digits[value.Length] = 0;
            for (int index = value.Length; index >= 1; index--) {
                value.Digits[index] = (value.Digits[index] << 1) | (value.Digits[index - 1] >> 31);
            }

            value.Digits[0] = value.Digits[0] << 1;
            // Length grows only when the old top digit had its high bit set.
            if (value.Digits[value.Length] != 0) {
                value.Length++;
            }
        }

        //  Shifts x up by the given number of bits.
        //  @param bits
        //  Number of bits to shift by.
        public static void ShiftLeft(LargeInteger value, int bits) {
            if (bits == 0) {
                return;
            }

            int words = bits >> 5;
            int remainder = bits & 31;
            // The test uses >= because the unaligned path writes one digit at Length + words.
            if (value.Length + words >= MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            int index;
            if (remainder == 0) {
                // Digits move from the top down so that, when source and target overlap, no digit
                // is overwritten before it is moved.
                index = value.Length - 1;
                while (index >= 0) {
                    value.Digits[index + words] = value.Digits[index];
                    index--;
                }

                index = words - 1;
                while (index >= 0) {
                    value.Digits[index] = 0;
                    index--;
                }

                value.Length = value.Length + words;
            }
            else {
                // The new top digit takes the bits pushed out of the old top digit; with remainder
                // 4 it gets the top 4 bits.
                value.Digits[value.Length + words] = value.Digits[value.Length - 1] >> (32 - remainder);
                index = value.Length - 1;
                for (; index >= 1; index--) {
                    value.Digits[index + words] = (value.Digits[index] << remainder) | (value.Digits[index - 1] >> (32 - remainder));
                }

                // The lowest source digit has nothing below it to borrow bits from, so it is only
                // shifted.
                value.Digits[words] = value.Digits[0] << remainder;
                index = words - 1;
                while (index >= 0) {
                    value.Digits[index] = 0;
                    index--;
                }

                // Length grows past Length + words only if the pushed-out bits are not all zero.
                if (value.Digits[value.Length + words] > 0) {
                    value.Length = value.Length + words + 1;
                }
                else {
                    value.Length = value.Length + words;
                }
            }
        }

        //  Copies x shifted up by the given number of bits into result,
        //  one bit at a time.
        public static void SpreadBits(LargeInteger value, int shift, LargeInteger result) {
            uint index, position;
            int words = shift >> 5;
            int remainder = shift % 32;
            if (words + value.Length + 1 > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            int bit, offset;
            // The loop works on a copy because ShiftRightOne uses up the bits it reads.
            var copy = new LargeInteger();
            CopyFrom(ref copy, value);
            // Every digit that may receive a bit is cleared first, because bits are ORed in.
            index = 0;
            while (index < words + value.Length + 1) {
                result.Digits[(int) index] = 0;
                index++;
            }

            index = 0;
            while (!IsZero(copy)) {
                bit = (int) copy.Digits[0] & 1;
                // position is a 1-based digit index. With shift 40, words is 1 and remainder 8, so
                // source bit 30 lands at offset 38, which becomes bit 6 of the next digit up.
                position = (uint) ((index >> 5) + words + 1);
                offset = (int) (index % 32) + remainder;
                if (offset >= 32) {
                    offset -= 32;
                    position++;
                }

                result.Digits[(int) position - 1] = result.Digits[(int) position - 1] | (uint) (bit << offset);
                ShiftRightOne(copy);
                index++;
            }

            // This Length is an upper bound; Trim then drops any top digits the bits did not
            // reach.
            result.Length = value.Length + words + 1;
            Trim(result);
        }

        //-------------------------------------------------
        //Unary operators: E, I2
        //-------------------------------------------------
        //  Shifts x down one bit. Shifted bit is lost.
        public static void ShiftRightOne(LargeInteger value) {
            if (value.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            // The slot above the top digit is zeroed so that the top digit takes in a zero as its
            // new high bit.
            value.Digits[value.Length] = 0;
            for (int index = 0; index < value.Length; index++) {
                value.Digits[index] = (value.Digits[index] >> 1) | (value.Digits[index + 1] << 31);
            }

            // A one-bit shift can empty at most the top digit, so Length drops by at most one.
            if (value.Digits[value.Length - 1] == 0 && value.Length > 1) {
                value.Length--;
            }
        }

        //  Shifts x down by the given number of bits.
        public static void ShiftRight(LargeInteger value, int bits) {
            if (bits == 0) {
                return;
            }

            if (value.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            int words = bits >> 5;
            int remainder = bits & 31;
            // Shifting out as many words as the value holds, or more, leaves zero.
            if (words >= value.Length) {
                value.Length = 1;
                value.Digits[0] = 0;
                return;
            }

            int index;
            if (remainder == 0) {
                index = 0;
                while (index < value.Length - words) {
                    value.Digits[index] = value.Digits[index + words];
                    index++;
                }

                value.Length = value.Length - words;
            }
            else {
                index = 0;
                while (index < value.Length - words - 1) {
                    // Each result digit combines the high bits of one source digit with the low
                    // bits of the digit above it.
                    value.Digits[index] = (value.Digits[index + words + 1] << (32 - remainder)) | (value.Digits[index + words] >> remainder);
                    index++;
                }

                // The top result digit has no digit above it, so it only gets the shifted old top
                // digit.
                value.Digits[value.Length - words - 1] = value.Digits[value.Length - 1] >> remainder;
                // If that digit came out zero, the value is one digit shorter, unless it is the
                // only digit left.
                if (value.Digits[value.Length - words - 1] == 0 && value.Length - words > 1) {
                    value.Length = (value.Length - words) - 1;
                }
                else {
                    value.Length -= words;
                }
            }
        }

        //-------------------------------------------------
        // Mutating integer arithmetic methods
        //-------------------------------------------------
        //  Adds digit to x and returns result in sum.
        //  @param digit
        //  Value to add to this BigInteger
        //  @param sum
        //  BigInteger that receives the sum of x and digit
        public static void AddScalar(LargeInteger value, uint digit, LargeInteger sum) {
            if (value.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            // The sum starts with x's length; the carry path may add one more digit.
            sum.Length = value.Length;
            if (value.Length == 0) {
                return;
            }

            // This is true exactly when the low digit wraps past uint.MaxValue; the wrapped value
            // is kept and a carry of one moves up.
            if (value.Digits[0] > (uint) (uint.MaxValue - digit)) {
                sum.Digits[0] = value.Digits[0] + digit;
                int index = 1;
                // The carry runs through digits that are all ones, turning each into zero.
                while (index < value.Length && value.Digits[index] == uint.MaxValue) {
                    sum.Digits[index] = 0;
                    index++;
                }

                if (index < value.Length) {
                    sum.Digits[index] = value.Digits[index] + 1;
                    index++;
                    for (; index < value.Length; index++) {
                        sum.Digits[index] = value.Digits[index];
                    }
                }
                else {
                    // The carry went past the top digit, so one more digit is needed.
                    if (sum.Length >= MaxLength) {
                        throw new CryptoException(TooLargeMessage);
                    }

                    sum.Digits[index] = 1;
                    sum.Length++;
                }
            }
            else {
                sum.Digits[0] = value.Digits[0] + digit;
                // With no carry, the higher digits are copied unchanged so that sum is complete
                // when it is a separate object.
                for (int position = 1; position < value.Length; position++) {
                    sum.Digits[position] = value.Digits[position];
                }
            }
        }

        //  Adds x to y, returning the result in sum. sum can be the same
        //  object as x and/or y.
        //  @param x
        //  BigInteger to add to BigInteger y
        //  @param y
        //  BigInteger to add to BigInteger x
        //  @param sum
        //  BigInteger that receives the sum of BigInteger x and BigInteger y
        public static void Add(LargeInteger x, LargeInteger y, LargeInteger sum) {
            if (x.Length > MaxLength || y.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            // x + (-y) becomes x - |y|. y's sign is flipped for the call, then restored, except
            // when y is also the output, because Subtract has just set that sign.
            if (x.IsPositive && !y.IsPositive) {
                y.IsPositive = true;
                Subtract(x, y, sum);
                if (y != sum) {
                    y.IsPositive = false;
                    return;
                }
            }
            else {
                // (-x) + y becomes y - |x|, with the same restore rule for x.
                if (!x.IsPositive && y.IsPositive) {
                    x.IsPositive = true;
                    Subtract(y, x, sum);
                    if (x != sum) {
                        x.IsPositive = false;
                        return;
                    }
                }
                else {
                    var result = sum;
                    // The longer operand is made x, so that the two loops below add the shared
                    // digits and then carry through the rest of x.
                    if (x.Length < y.Length) {
                        Add(y, x, result);
                        return;
                    }

                    int carry = 0;
                    long total = 0;
                    bool bothNegative = !x.IsPositive && !y.IsPositive;
                    result.IsPositive = true;
                    int index = 0;
                    while (index < y.Length) {
                        // The sum of two digits plus a carry is at most 2^33 - 1, so it fits in a
                        // long.
                        total = ((x.Digits[index] & 0xFFFFFFFFL) + (y.Digits[index] & 0xFFFFFFFFL)) + (carry & 0xFFFFFFFFL);
                        if (total > 0xFFFFFFFFL) {
                            total -= 0x100000000L;
                            carry = 1;
                        }
                        else {
                            carry = 0;
                        }

                        result.Digits[index] = (uint) total;
                        index++;
                    }

                    index = y.Length;
                    while (index < x.Length) {
                        total = (x.Digits[index] & 0xFFFFFFFFL) + (carry & 0xFFFFFFFFL);
                        if (total > 0xFFFFFFFFL) {
                            total -= 0x100000000L;
                            carry = 1;
                        }
                        else {
                            carry = 0;
                        }

                        result.Digits[index] = (uint) total;
                        index++;
                    }

                    // A carry out of the top digit adds a digit of 1, if there is room for it.
                    if (carry > 0) {
                        if (x.Length >= MaxLength) {
                            throw new CryptoException(TooLargeMessage);
                        }

                        result.Digits[x.Length] = 1;
                        result.Length = x.Length + 1;
                    }
                    else {
                        result.Length = x.Length;
                    }

                    // Two negative inputs give a negative sum of the magnitudes.
                    if (bothNegative) {
                        result.IsPositive = false;
                    }
                }
            }
        }

        //  Subtracts y from x, returning the result in difference. difference can be the
        //  same object as x and/or y.
        //  @param x
        //  BigInteger from which BigInteger y is subtracted
        //  @param y
        //  BigInteger to subtract from BigInteger x
        //  @param difference
        //  BigInteger that receives the difference of BigInteger x and BigInteger y
        public static void Subtract(LargeInteger x, LargeInteger y, LargeInteger difference) {
            if (x.Length > MaxLength || y.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            // (-x) - y = -(|x| + y); x's sign is flipped for the call and restored afterwards.
            if (!x.IsPositive && y.IsPositive) {
                x.IsPositive = true;
                Add(x, y, difference);
                x.IsPositive = false;
                difference.IsPositive = false;
                return;
            }

            // x - (-y) = x + |y|.
            if (x.IsPositive && !y.IsPositive) {
                y.IsPositive = true;
                Add(x, y, difference);
                y.IsPositive = false;
                difference.IsPositive = true;
                return;
            }

            // (-x) - (-y) = |y| - |x|. Each sign is restored only if that object is not the
            // output.
            if (!x.IsPositive && !y.IsPositive) {
                x.IsPositive = true;
                y.IsPositive = true;
                Subtract(y, x, difference);
                if (y != difference) {
                    y.IsPositive = false;
                }

                if (x != difference) {
                    x.IsPositive = false;
                }

                return;
            }

            LargeInteger result;
            // If |y| > |x|, the code computes |y| - |x| and negates it, so the borrow loop below
            // always takes the smaller value from the larger.
            if (IsGreater(y, x) && !IsEqualTo(y, x)) {
                result = difference;
                Subtract(y, x, result);
                result.IsPositive = false;
            }
            else {
                int borrow = 0;
                result = difference;
                uint digit;
                long total;
                int index = 0;
                while (index < x.Length) {
                    // Digits of y beyond its length count as zero.
                    if (index + 1 > y.Length) {
                        digit = 0;
                    }
                    else {
                        digit = y.Digits[index];
                    }

                    total = ((x.Digits[index] & 0xFFFFFFFFL) - (digit & 0xFFFFFFFFL)) - (borrow & 0xFFFFFFFFL);
                    // A borrow happens when the x digit is less than the y digit plus the pending
                    // borrow; adding 2^32 brings the digit back into range.
                    if ((x.Digits[index] & 0xFFFFFFFFL) < (digit & 0xFFFFFFFFL) + (borrow & 0xFFFFFFFFL)) {
                        result.Digits[index] = (uint) (total + 0x100000000L);
                        borrow = 1;
                    }
                    else {
                        result.Digits[index] = (uint) total;
                        borrow = 0;
                    }

                    index++;
                }

                result.Length = x.Length;
                // Leading zero digits left by the subtraction are dropped, keeping at least one.
                while (result.Digits[result.Length - 1] == 0 && result.Length > 1) {
                    result.Length--;
                }

                result.IsPositive = true;
            }

            if (!x.IsPositive && !y.IsPositive) {
                result.IsPositive = !result.IsPositive;
            }
        }

        //-------------------------------------------------
        //Binary operators
        //-------------------------------------------------
        //  Sets product to (x * y).
        //  @param x
        //  BigInteger
        //  @param y
        //  BigInteger
        //  @param product
        //  BigInteger
        public static void Multiply(LargeInteger x, LargeInteger y, ref LargeInteger product) {
            if (x.Length > MaxLength || y.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            if (IsZero(x) || IsZero(y)) {
                SetZero(product);
                return;
            }

            // The one-element arrays let SwapRefs exchange the two running sums without copying
            // digits.
            LargeInteger[] current = new LargeInteger[] {product};
            // The larger operand is made x, so the loop runs once per digit of the shorter y.
            if (IsGreater(y, x) && !IsEqualTo(x, y)) {
                Multiply(y, x, ref current[0]);
                product = current[0];
            }
            else {
                var partial = new LargeInteger();
                var next = new LargeInteger[] {new LargeInteger()};
                current[0] = product;
                LargeInteger initial = next[0];
                SetZero(current[0]);
                SetZero(partial);
                SetZero(next[0]);
                for (int index = 0; index < y.Length; index++) {
                    // Schoolbook multiplication: x times digit i of y, moved up i digits and added
                    // to the running sum.
                    MultiplyByScalar(x, y.Digits[index], partial);
                    ShiftWords(partial, index);
                    Add(current[0], partial, next[0]);
                    // After the swap, current holds the new sum and next can be overwritten in the
                    // next round.
                    SwapRefs(current, next);
                }

                product = current[0];
                // If the swaps left the caller's product object in next, the result is copied into
                // it, so the caller's object always ends up holding the value.
                if (initial != next[0]) {
                    CopyFrom(ref next[0], current[0]);
                    SwapRefs(next, current);
                    product = current[0];
                }
            }

            // The product is negative when exactly one operand is negative.
            if (x.IsPositive ^ y.IsPositive) {
                product.IsPositive = false;
            }
            else {
                product.IsPositive = true;
            }

            Trim(product);
        }

        //  Removes any extraneous zeroes from x.
        //  @param x
        //  BigInteger
        public static void Trim(LargeInteger value) {
            if (value.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            int index = value.Length - 1;
            while (index > 0 && value.Digits[index] == 0) {
                index--;
            }

            value.Length = index + 1;
        }

        //  Swaps the BigIntegers held in first[0] and second[0].
        //  @param first
        //  One element array containing the first BigInteger
        //  @param second
        //  One element array containing the second BigInteger
        public static void SwapRefs(LargeInteger[] first, LargeInteger[] second) {
            LargeInteger temp = first[0];
            first[0] = second[0];
            second[0] = temp;
        }

        //-------------------------------------------------
        //Predicates and Comparison
        //-------------------------------------------------
        //  Determines if x is zero.
        //  @param x
        public static bool IsZero(LargeInteger value) {
            // Length 0 also counts as zero.
            if (value.Length < 1 || (value.Length == 1 && value.Digits[0] == 0)) {
                return true;
            }

            if (value.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            for (int index = 0; index < value.Length; index++) {
                if (value.Digits[index] != 0) {
                    return false;
                }
            }

            return true;
        }

        //  Determines if the specified bit is set in the long integer value.
        //  @param x
        //  BigInteger
        //  @param bit
        //  Bit to test
        public static bool TestBit(LargeInteger value, int bit) {
            if (bit < 0) {
                return false;
            }

            // Bits are numbered from 0 here; bit 35 tests bit 3 of Digits[1].
            return (value.Digits[(int) bit >> 5] & (1 << (bit & 31))) != 0;
        }

        //  Returns true if |x| > |y|, i.e. if x > y when both have the
        //  same sign. This method will give meaningless results if they have
        //  different signs.
        //  @param x
        //  First BigInteger to be compared with BigInteger y
        //  @param y
        //  Second BigInteger to be compared with BigInteger x
        public static bool IsGreater(LargeInteger x, LargeInteger y) {
            if (x.Length > MaxLength || y.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            int xLength = x.Length;
            int yLength = y.Length;
            if (xLength == yLength) {
                int index = xLength - 1;
                // The comparison starts at the top digit and stops at the first digit that
                // differs, or at digit 0.
                while (index > 0 && x.Digits[index] == y.Digits[index]) {
                    index--;
                }

                // Only magnitudes are compared; signs are ignored.
                return (x.Digits[index] > y.Digits[index]);
            }

            // This relies on both values being trimmed: a leading zero digit would make a value
            // look larger.
            return (xLength > yLength);
        }

        //  Returns true if x = y. Values of different signs are equal only
        //  when both are zero.
        //  @param x
        //  BigInteger to be compared with BigInteger y
        //  @param y
        //  BigInteger to be compared with BigInteger x
        public static bool IsEqualTo(LargeInteger x, LargeInteger y) {
            if (x.Length > MaxLength || y.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            // Values with different lengths are never equal, so an untrimmed value does not equal
            // its trimmed form.
            if (x.Length != y.Length) {
                return false;
            }

            // Opposite signs are equal only when both values are zero, so +0 equals -0.
            if ((x.IsPositive) ^ (y.IsPositive)) {
                if (!IsZero(x) || !IsZero(y)) {
                    return false;
                }
            }

            var index = 0;
            while (index < x.Length) {
                if (x.Digits[index] != y.Digits[index]) {
                    return false;
                }

                index++;
            }

            return true;
        }

        //  Determines if the specified BigInteger is even
        //  @param x
        public static bool IsEven(LargeInteger value) {
            if ((value.Digits[0] & 1) == 0) {
                return true;
            }

            return false;
        }

        //-------------------------------------------------
        // Copying and setting utilities
        //-------------------------------------------------
        //  Zeroizes x
        //  @param x
        //  BigInteger to be zeroized
        public static void SetZero(LargeInteger value) {
            // The sign is left as it was.
            value.Digits[0] = 0;
            value.Length = 1;
            for (int index = 1; index < MaxLength; index++) {
                value.Digits[index] = 0;
            }
        }

        //  Copy source to target
        //  @param target
        //  @param source
        //  BigInteger to be copied
        public static void CopyFrom(ref LargeInteger target, LargeInteger source) {
            if (source.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            // Only the used digits are copied; the rest of target is zeroed below, so reads past
            // Length see zeros.
            Array.Copy(source.Digits, 0, target.Digits, 0, source.Length);
            target.Length = source.Length;
            target.IsPositive = source.IsPositive;
            for (int index = target.Length; index < MaxLength; index++) {
                target.Digits[index] = 0;
            }
        }

        //-------------------------------------------------
        // Miscellaneous mathematical methods
        //-------------------------------------------------
        //  Returns the highest-order bit in x, where the LSB is numbered 1.
        //  Returns 0 if there are no non-zero digits in x.
        //  @param x
        public static int BitLength(LargeInteger value) {
            if (value.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            int index = value.Length - 1;
            while (index > 1 && value.Digits[index] == 0) {
                index--;
            }

            uint digit = value.Digits[index];
            // Each full digit below the top one adds 32 bits; e.g. index 1 with a top digit of 5
            // gives 32 + 3 = 35.
            index = index << 5;
            while (digit > 0) {
                digit = digit >> 1;
                index++;
            }

            return index;
        }

        //  Multiplies x by B^i, where B is the number of distinct values per digit
        //  and i >= 0
        //  @param x
        //  BigInteger to be multiplied
        //  @param count
        //  number of digits to multiply
        //  NOTE: this is the same as calling ShiftLeft(x, count * 32)
        public static void ShiftWords(LargeInteger value, int count) {
            // The caller must leave room: Length + count may not exceed MaxLength.
            if (value.Length + count > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            if (count == 0) {
                return;
            }

            // Digits move from the top down, because source and target overlap.
            var index = value.Length - 1;
            while (index >= 0) {
                value.Digits[count + index] = value.Digits[index];
                index--;
            }

            index = 0;
            while (index < count) {
                value.Digits[index] = 0;
                index++;
            }

            value.Length = value.Length + count;
        }

        //  Calculates x mod m (mathematical mod), returns result
        //  in remainder. mod(x) ignoring the x sign.
        //  @param x
        //  Number whose mod is to be obtained
        //  @param modulus
        //  Number to mod number x with
        //  @param remainder
        //  Number where the result will be returned
        public static void Modulo(LargeInteger x, LargeInteger modulus, ref LargeInteger remainder) {
            if (x.Length > MaxLength || modulus.Length > MaxLength || modulus.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            if (IsZero(modulus)) {
                throw new CryptoException(DivideByZeroMessage);
            }

            var difference = new LargeInteger();
            SetZero(remainder);
            // Bit-by-bit long division: the remainder is doubled, takes the next bit of x starting
            // from the top, and is reduced once. This is enough because the remainder stays below
            // 2 * modulus. The sign of x is not used.
            for (int bit = BitLength(x); bit >= 1; bit--) {
                ShiftLeftOne(remainder);
                remainder.Digits[0] = remainder.Digits[0] | (uint) GetBit(x, bit);
                if (IsGreater(remainder, modulus)) {
                    Subtract(remainder, modulus, difference);
                    CopyFrom(ref remainder, difference);
                }
                else {
                    // IsGreater is false on equality, so the equal case is set to zero separately.
                    if (IsEqualTo(remainder, modulus)) {
                        SetZero(remainder);
                    }
                }
            }
        }

        //  Multiplies the value of x by the unsigned 32-bit value of factor, and places the product in the value
        //  of product. If the high-order product digit overflows,
        //  it is placed in product.Digits[x.Length].
        //  @param x
        //  BigInteger to be multiplied
        //  @param factor
        //  value to multiply
        //  @param product
        //  Number where the result will be returned
        public static void MultiplyByScalar(LargeInteger x, uint factor, LargeInteger product) {
            if (x.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            long total;
            uint carry = 0;
            int index = 0;
            while (index < x.Length) {
                // digit * factor + carry can reach 2^64 - 2^32, which overflows long into a
                // negative value; that is why the test below also checks total < 0.
                total = (x.Digits[index] & 0xFFFFFFFFL) * ((long) factor) + ((long) carry);
                if (total > 0xFFFFFFFFL || total < 0) {
                    // The carry is the high 32 bits, read as unsigned.
                    carry = (uint) ((ulong) total >> 32);
                    total &= 0xFFFFFFFFL;
                }
                else {
                    carry = 0;
                }

                product.Digits[index] = (uint) total;
                index++;
            }

            if (carry != 0) {
                if (x.Length >= MaxLength) {
                    throw new CryptoException(TooLargeMessage);
                }

                product.Digits[x.Length] = carry;
                product.Length = x.Length + 1;
            }
            else {
                product.Length = x.Length;
            }

            // Leading zero digits are dropped, keeping at least one.
            index = product.Length - 1;
            while (index > 0 && product.Digits[index] == 0) {
                index--;
            }

            product.Length = index + 1;
        }

        //  "powMod(base,exp,rem)": Sets rem to (base^exp mod m)
        //  using Montgomery multiplication
        //  @param baseValue
        //  Base number being raised to the power of exp modulo m
        //  @param exponent
        //  BigInteger that base is raised to, modulo m
        //  @param modulus
        //  Modulus to be used in the operation
        //  @param result
        //  BigInteger that receives the result of the operation
        public static void ModPow(LargeInteger baseValue, LargeInteger exponent, LargeInteger modulus, ref LargeInteger result) {
            if (baseValue.Length > MaxLength || exponent.Length > MaxLength || modulus.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            if (IsZero(modulus)) {
                throw new CryptoException(DivideByZeroMessage);
            }

            if (IsEven(modulus)) {
                return;
            }

            var current = new LargeInteger[] {null};
            var next = new LargeInteger[] {null};
            var radix = new LargeInteger();
            current[0] = new LargeInteger();
            next[0] = new LargeInteger();
            var montgomeryBase = new LargeInteger();
            // radix is set to 2^32: digit 0 is 0 and digit 1 is 1.
            radix.Length = 2;
            radix.Digits[0] = 0;
            radix.Digits[1] = 1;
            // Only the lowest digit of the modulus matters for the inverse modulo 2^32.
            current[0].Digits[0] = modulus.Digits[0];
            ExtendedGcd(current[0], radix, ref montgomeryBase, ref next[0]);
            // factor = -m0^(-1) mod 2^32, the Montgomery constant. If the inverse were 3, factor
            // would be 2^32 - 3.
            uint factor = (uint) (uint.MaxValue - next[0].Digits[0] + 1);
            int size = modulus.Length;
            // radix becomes R = 2^(32 * size), one digit longer than the modulus.
            radix.Length = size + 1;
            radix.Digits[radix.Length - 1] = 1;
            var index = 0;
            while (index < size) {
                radix.Digits[index] = 0;
                index++;
            }

            // The base is zero-padded up to size digits, because MontgomeryMultiply reads exactly
            // size digits of each operand.
            index = baseValue.Length;
            while (index < size) {
                baseValue.Digits[index] = 0;
                index++;
            }

            // base * R mod m puts the base into Montgomery form.
            Modulo(radix, modulus, ref current[0]);
            Multiply(current[0], baseValue, ref next[0]);
            Modulo(next[0], modulus, ref montgomeryBase);
            index = montgomeryBase.Length;
            while (index < size) {
                montgomeryBase.Digits[index] = 0;
                index++;
            }

            // Length is forced to size so that later multiplications see a fixed width.
            montgomeryBase.Length = size;
            CopyFrom(ref current[0], montgomeryBase);
            // Left-to-right square and multiply. The top exponent bit is already covered by the
            // starting value, so the loop starts one bit lower.
            index = BitLength(exponent) - 1;
            while (index >= 1) {
                MontgomeryMultiply(current[0], current[0], modulus, factor, size, ref next[0]);
                if (GetBit(exponent, index) == 1) {
                    MontgomeryMultiply(next[0], montgomeryBase, modulus, factor, size, ref current[0]);
                }
                else {
                    // When the bit is clear, swapping puts the squared value back in current
                    // without copying it.
                    SwapRefs(current, next);
                }

                index--;
            }

            // Multiplying by a plain 1 takes the value out of Montgomery form.
            next[0].Length = 1;
            next[0].Digits[0] = 1;
            var position = 1;
            while (position < size) {
                next[0].Digits[position] = 0;
                position++;
            }

            MontgomeryMultiply(current[0], next[0], modulus, factor, size, ref result);
            Trim(result);
        }

        //  Calculates gcd(x, m) into gcd and, by the binary extended Euclidean
        //  algorithm, a positive d with d * x = gcd (mod m) into inverse; this is
        //  x^(-1) mod m when the gcd is one.
        //  @param x
        //  Number whose inverse is to be obtained
        //  @param m
        //  Number to compute the inverse of number x with
        //  @param gcd
        //  Number where the greatest common divisor will be returned
        //  @param inverse
        //  Number where the result will be returned
        //  @exception CryptoException
        //  Attempt to divide by zero
        public static void ExtendedGcd(LargeInteger x, LargeInteger m, ref LargeInteger gcd, ref LargeInteger inverse) {
            if (m.Length > MaxLength || x.Length > MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            if (IsZero(m) || IsZero(x)) {
                throw new CryptoException(DivideByZeroMessage);
            }

            var modulusCopy = new LargeInteger();
            var valueCopy = new LargeInteger();
            var valueU = new LargeInteger();
            var valueV = new LargeInteger();
            var scale = new LargeInteger();
            var coefficient = new LargeInteger();
            var temp = new LargeInteger[] {null};
            var coeffA = new LargeInteger[] {null};
            var coeffB = new LargeInteger[] {null};
            var coeffC = new LargeInteger[] {null};
            var coeffD = new LargeInteger[] {null};
            var scaleRef = new LargeInteger[] {null};
            temp[0] = new LargeInteger();
            coeffA[0] = new LargeInteger();
            coeffB[0] = new LargeInteger();
            coeffC[0] = new LargeInteger();
            coeffD[0] = coefficient;
            CopyFrom(ref modulusCopy, m);
            CopyFrom(ref valueCopy, x);
            scaleRef[0] = scale;
            scaleRef[0].Length = 1;
            scaleRef[0].Digits[0] = 1;
            // Common factors of two are divided out of both inputs and collected in scale; they
            // are multiplied back into the gcd at the end.
            while (IsEven(modulusCopy) && IsEven(valueCopy)) {
                ShiftRightOne(modulusCopy);
                ShiftRightOne(valueCopy);
                ShiftLeftOne(scaleRef[0]);
            }

            CopyFrom(ref valueU, modulusCopy);
            CopyFrom(ref valueV, valueCopy);
            SetZero(coeffB[0]);
            SetZero(coeffC[0]);
            coeffD[0].Length = 1;
            coeffD[0].Digits[0] = 1;
            // Loop invariants: u = A*m' + B*x' and v = C*m' + D*x', where m' and x' are the
            // reduced copies. A starts at 1 from the constructor.
            do {
                while (IsEven(valueU)) {
                    ShiftRightOne(valueU);
                    // When both coefficients are even they are halved directly. Otherwise (x',
                    // -m') is added first, which leaves A*m' + B*x' unchanged and makes both
                    // coefficients even.
                    if (IsEven(coeffA[0]) && IsEven(coeffB[0])) {
                        ShiftRightOne(coeffA[0]);
                        ShiftRightOne(coeffB[0]);
                    }
                    else {
                        Add(coeffA[0], valueCopy, temp[0]);
                        SwapRefs(coeffA, temp);
                        ShiftRightOne(coeffA[0]);
                        Subtract(coeffB[0], modulusCopy, temp[0]);
                        SwapRefs(coeffB, temp);
                        ShiftRightOne(coeffB[0]);
                    }
                }

                while (IsEven(valueV)) {
                    ShiftRightOne(valueV);
                    if (IsEven(coeffC[0]) && IsEven(coeffD[0])) {
                        ShiftRightOne(coeffC[0]);
                        ShiftRightOne(coeffD[0]);
                    }
                    else {
                        Add(coeffC[0], valueCopy, temp[0]);
                        SwapRefs(coeffC, temp);
                        ShiftRightOne(coeffC[0]);
                        Subtract(coeffD[0], modulusCopy, temp[0]);
                        SwapRefs(coeffD, temp);
                        ShiftRightOne(coeffD[0]);
                    }
                }

                // The smaller of u and v is subtracted from the larger, and the coefficients are
                // updated to match. When u reaches zero, v is the odd part of the gcd.
                if (IsGreater(valueU, valueV) | IsEqualTo(valueU, valueV)) {
                    Subtract(valueU, valueV, valueU);
                    Subtract(coeffA[0], coeffC[0], temp[0]);
                    SwapRefs(coeffA, temp);
                    Subtract(coeffB[0], coeffD[0], temp[0]);
                    SwapRefs(coeffB, temp);
                }
                else {
                    Subtract(valueV, valueU, valueV);
                    Subtract(coeffC[0], coeffA[0], temp[0]);
                    SwapRefs(coeffC, temp);
                    Subtract(coeffD[0], coeffB[0], temp[0]);
                    SwapRefs(coeffD, temp);
                }
            } while (!IsZero(valueU));

            // gcd = scale * v.
            Multiply(scaleRef[0], valueV, ref temp[0]);
            SwapRefs(scaleRef, temp);
            if (scaleRef[0] != scale) {
                scale = scaleRef[0];
            }

            // D can be negative after the subtractions; m is added until it is not.
            while (!coeffD[0].IsPositive) {
                Add(coeffD[0], m, temp[0]);
                SwapRefs(temp, coeffD);
            }

            if (coefficient != coeffD[0]) {
                coefficient = coeffD[0];
            }

            CopyFrom(ref gcd, scale);
            CopyFrom(ref inverse, coefficient);
        }

        // routines for Montgomery reduction
        public static void MontgomeryMultiply(LargeInteger x, LargeInteger y, LargeInteger modulus, uint factor, int size, ref LargeInteger result) {
            if (x.Length > MaxLength || y.Length > MaxLength || modulus.Length > MaxLength || size >= MaxLength) {
                throw new CryptoException(TooLargeMessage);
            }

            if (IsZero(modulus)) {
                throw new CryptoException(DivideByZeroMessage);
            }

            uint quotient, high, carry, yLow, digit;
            var index = 0;
            // result needs size + 1 zeroed digits, because the top digit collects the final carry.
            while (index < size + 1) {
                result.Digits[index] = 0;
                index++;
            }

            yLow = y.Digits[0];
            index = 0;
            while (index < size) {
                digit = x.Digits[index];
                // quotient is chosen modulo 2^32 by uint wraparound so that result + digit*y +
                // quotient*m has a zero lowest digit, which is then dropped.
                quotient = ((result.Digits[0] + (digit * yLow)) * factor);
                high = 0;
                carry = 0;
                int inner;
                ulong productXY = (digit & 0xFFFFFFFFUL) * (y.Digits[0] & 0xFFFFFFFFUL);
                ulong productQM = (quotient & 0xFFFFFFFFUL) * (modulus.Digits[0] & 0xFFFFFFFFUL);
                // The low halves of both products, the current digit and the carry are added; the
                // high halves go into the next carry. high holds anything above 32 bits.
                ulong total = ((productXY & 0xFFFFFFFFUL) + (productQM & 0xFFFFFFFFUL) + (result.Digits[0] & 0xFFFFFFFFUL) + (carry & 0xFFFFFFFFUL));
                total = ((total >> 32) + (productXY >> 32) + (productQM >> 32) + (high & 0xFFFFFFFFUL));
                carry = (uint) total;
                high = (uint) (total >> 32);
                for (inner = 1; inner < size; inner++) {
                    productXY = (digit & 0xFFFFFFFFUL) * (y.Digits[inner] & 0xFFFFFFFFUL);
                    productQM = (quotient & 0xFFFFFFFFUL) * (modulus.Digits[inner] & 0xFFFFFFFFUL);
                    total = ((productXY & 0xFFFFFFFFUL) + (productQM & 0xFFFFFFFFUL) + (result.Digits[inner] & 0xFFFFFFFFUL) + (carry & 0xFFFFFFFFUL));
                    // Writing to inner - 1 shifts the result down one digit each round, which is
                    // the division by 2^32.
                    result.Digits[inner - 1] = (uint) total;
                    total = ((total >> 32) + (productXY >> 32) + (productQM >> 32) + (high & 0xFFFFFFFFUL));
                    carry = (uint) total;
                    high = (uint) (total >> 32);
                }

                // The final carry goes into the top two digits.
                total = ((result.Digits[size] & 0xFFFFFFFFUL) + (carry & 0xFFFFFFFFUL));
                result.Digits[size - 1] = (uint) total;
                total = (total >> 32) + (high & 0xFFFFFFFFUL);
                result.Digits[size] = (uint) total;
                index++;
            }

            result.Length = size + 1;
            Trim(result);
            // One conditional subtraction brings the result into range, because before it the
            // result is below 2m.
            if (IsGreater(result, modulus)) {
                Subtract(result, modulus, result);
            }

            // Length is fixed at size so the next Montgomery call reads a full-width operand.
            result.Length = size;
        }
    }
}
