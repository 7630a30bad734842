/*
 * Arithmetic on points whose coordinates are field elements held in UIntBlock values of sixteen
 * 28-bit words, serialised as 56 bytes. DecodePoint and LoadPointInput fill a five-value
 * DescriptorHolder with First and Second as coordinates, Third as a common denominator, and Fourth
 * and Fifth as two factors of an extra coordinate. The ladder and reduce methods update these
 * states in place, reading inputs into temporaries before overwriting them. EncodeScalarOutput
 * divides by Third and writes the 57-byte result, and BatchInvert shares one inversion across many
 * elements.
 */
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed partial class FieldArithmetic
    {
        /// <summary>
        /// Normalize must run before packing so the bytes are canonical. Each pair of words is
        /// joined as low word plus high word shifted by 28, giving a 56-bit chunk stored in 7
        /// bytes, so eight chunks at offsets 0, 7, ..., 49 fill exactly 56 bytes. The input is
        /// copied first so the caller's value is not normalized in place.
        /// </summary>
        public static void EncodeFieldElement(byte[] output, UIntBlock value)
        {
            var normalized = new UIntBlock();
            if (output.Length < 56)
                throw new CryptographicException(errorMessage);
            Copy(ref normalized, value);
            Normalize(ref normalized);
            ulong chunk = normalized.Word1 + ((ulong)normalized.Word2 << 28);
            WriteUInt56(output, chunk, 0);
            chunk = normalized.Word3 + ((ulong)normalized.Word4 << 28);
            WriteUInt56(output, chunk, 7);
            chunk = normalized.Word5 + ((ulong)normalized.Word6 << 28);
            WriteUInt56(output, chunk, 14);
            chunk = normalized.Word7 + ((ulong)normalized.Word8 << 28);
            WriteUInt56(output, chunk, 21);
            chunk = normalized.Word9 + ((ulong)normalized.Word10 << 28);
            WriteUInt56(output, chunk, 28);
            chunk = normalized.Word11 + ((ulong)normalized.Word12 << 28);
            WriteUInt56(output, chunk, 35);
            chunk = normalized.Word13 + ((ulong)normalized.Word14 << 28);
            WriteUInt56(output, chunk, 42);
            chunk = normalized.Word15 + ((ulong)normalized.Word16 << 28);
            WriteUInt56(output, chunk, 49);
        }

        /// <summary>
        /// Encodes into a scratch buffer and returns bit 0 of byte 0, so two values equal in the
        /// field give the same parity however they were represented.
        /// </summary>
        public static int ParityOf(UIntBlock value)
        {
            var encoded = new byte[56];
            EncodeFieldElement(encoded, value);
            return encoded[0] & 1;
        }

        /// <summary>
        /// Inverts count elements with a single Invert call. results must have at least count
        /// slots, and each slot from 1 up first holds the product of all earlier inputs. Example
        /// for count 3: results[1]=v0, results[2]=v0·v1, results[0]=v0·v1·v2, inverted. At i=2,
        /// results[2]=v0·v1/(v0·v1·v2)=1/v2 and results[0]=1/(v0·v1). At i=1, results[1]=1/v1 and
        /// results[0]=1/v0.
        /// </summary>
        public static void BatchInvert(ref UIntBlock[] results, UIntBlock[] values, int count)
        {
            var temp = new UIntBlock();
            if (count == 0)
                return;
            if (count == 1)
            {
                Invert(ref results[0], values[0]);
                return;
            }
            Copy(ref results[1], values[0]);
            for (int i = 1; i <= count - 2; i++)
                Multiply(ref results[i + 1], results[i], values[i]);
            // Slot 0 temporarily holds the product of every input, and after inversion it carries
            // the running inverse for the backward pass.
            Multiply(ref results[0], results[count - 1], values[count - 1]);
            Invert(ref temp, results[0]);
            Copy(ref results[0], temp);
            for (int i = count - 1; i >= 1; i--)
            {
                Multiply(ref temp, results[i], results[0]);
                Copy(ref results[i], temp);
                Multiply(ref temp, results[0], values[i]);
                Copy(ref results[0], temp);
            }
        }

        public static void CopyExtendedState(ref DescriptorHolder target, DescriptorHolder source)
        {
            Copy(ref target.First, source.First);
            Copy(ref target.Second, source.Second);
            Copy(ref target.Third, source.Third);
            Copy(ref target.Fourth, source.Fourth);
            Copy(ref target.Fifth, source.Fifth);
        }

        public static void CopyProjectiveState(ref MethodHolder target, MethodHolder source)
        {
            Copy(ref target.First, source.First);
            Copy(ref target.Second, source.Second);
            Copy(ref target.Third, source.Third);
            Copy(ref target.Fourth, source.Fourth);
            Copy(ref target.Fifth, source.Fifth);
        }

        public static void CopyDifferentialState(ref DecimalHolder target, DecimalHolder source)
        {
            Copy(ref target.Primary, source.Primary);
            Copy(ref target.Secondary, source.Secondary);
            Copy(ref target.Tertiary, source.Tertiary);
        }

        public static void CopyScalarState(ref TransformPool target, TransformPool source)
        {
            CopyDifferentialState(ref target.Decimals, source.Decimals);
            Copy(ref target.Descriptions, source.Descriptions);
        }

        /// <summary>
        /// Sets the five values to 0, 1, 1, 0, 0, so First is 0 over denominator 1 and the
        /// Fourth·Fifth product is 0.
        /// </summary>
        public static void ClearExtendedState(DescriptorHolder state)
        {
            SetZero(state.First);
            SetOne(state.Second);
            SetOne(state.Third);
            SetZero(state.Fourth);
            SetZero(state.Fifth);
        }

        public static void ClearDifferentialState(DecimalHolder state)
        {
            SetZero(state.Primary);
            SetZero(state.Secondary);
            SetZero(state.Tertiary);
        }

        public static void ClearScalarState(TransformPool state)
        {
            ClearDifferentialState(state.Decimals);
            SetZero(state.Descriptions);
        }

        /// <summary>
        /// The denominator is set to 1 and the two coordinates are also stored in Fourth and Fifth,
        /// so their product is the product of the coordinates.
        /// </summary>
        public static void LoadPointInput(ref DescriptorHolder target, SegmentHolder source)
        {
            Copy(ref target.First, source.Header);
            Copy(ref target.Second, source.Payload);
            SetOne(target.Third);
            Copy(ref target.Fourth, source.Header);
            Copy(ref target.Fifth, source.Payload);
        }

        /// <summary>
        /// The output needs 57 bytes: 56 for the second coordinate divided by Third, and byte 56
        /// carrying only the parity of the first coordinate in its top bit, so the other 7 bits are
        /// written as zero.
        /// </summary>
        public static void EncodeScalarOutput(byte[] output, DescriptorHolder point)
        {
            var x = new UIntBlock();
            var y = new UIntBlock();
            var inverseZ = new UIntBlock();
            if (output.Length < 57)
                throw new CryptographicException(errorMessage);
            Invert(ref inverseZ, point.Third);
            Multiply(ref x, point.First, inverseZ);
            Multiply(ref y, point.Second, inverseZ);
            EncodeFieldElement(output, y);
            output[56] = (byte)((ParityOf(x) << 7) & 0xff);
        }

        /// <summary>
        /// Rebuilds the first coordinate from the second. With y from the first 56 bytes, Third
        /// becomes (y²−1)/(−(39081·y²+1)). PowerForSquareRoot and one multiply give a root
        /// candidate, whose sign is picked by the top bit of byte 56, and no other bit of that byte
        /// is read. A false result means DecodeFieldElement rejected the bytes and point is left
        /// partly written.
        /// </summary>
        public static bool DecodePoint(ref DescriptorHolder point, byte[] input)
        {
            if (input.Length < 57)
                throw new CryptographicException(errorMessage);
            if (!DecodeFieldElement(ref point.Second, input))
                return false;
            Square(ref point.Fourth, point.Second);
            MultiplySmall(ref point.Fifth, point.Fourth, 39081UL);
            AddSmall(ref point.Fifth, 1u);
            Negate(ref point.Fifth, point.Fifth);
            SubtractSmall(ref point.Fourth, 1u);
            Invert(ref point.Fifth, point.Fifth);
            Multiply(ref point.Third, point.Fourth, point.Fifth);
            PowerForSquareRoot(ref point.Fourth, point.Third);
            Multiply(ref point.First, point.Third, point.Fourth);
            if (ParityOf(point.First) != ((input[56] & 0xff) >> 7))
                Negate(ref point.First, point.First);
            // Resets to denominator 1 with Fourth and Fifth holding the two coordinates, matching
            // the layout LoadPointInput produces.
            SetOne(point.Third);
            Copy(ref point.Fourth, point.First);
            Copy(ref point.Fifth, point.Second);
            return true;
        }

        public static void LadderDouble(ref MethodHolder point, DecimalHolder other)
        {
            var first = new UIntBlock();
            var second = new UIntBlock();
            Subtract(ref second, point.Second, point.First);
            Multiply(ref first, other.Primary, second);
            Add(ref second, point.First, point.Second);
            Multiply(ref point.Second, other.Secondary, second);
            Multiply(ref second, point.Fifth, point.Fourth);
            Multiply(ref point.First, other.Tertiary, second);
            // From here Fifth holds a+b and Fourth holds b−a, where a is the Y−X product and b is
            // the X+Y product. The final multiplies keep the new extra coordinate split as the
            // Fourth and Fifth factors.
            Add(ref point.Fifth, first, point.Second);
            Subtract(ref point.Fourth, point.Second, first);
            Subtract(ref point.Second, point.Third, point.First);
            Add(ref first, point.First, point.Third);
            Multiply(ref point.Third, first, point.Second);
            Multiply(ref point.First, point.Second, point.Fourth);
            Multiply(ref point.Second, first, point.Fifth);
        }

        public static void LadderAdd(ref MethodHolder point, DecimalHolder other)
        {
            var first = new UIntBlock();
            var second = new UIntBlock();
            Subtract(ref second, point.Second, point.First);
            Multiply(ref first, other.Secondary, second);
            Add(ref second, point.First, point.Second);
            Multiply(ref point.Second, other.Primary, second);
            Multiply(ref second, point.Fifth, point.Fourth);
            Multiply(ref point.First, other.Tertiary, second);
            Add(ref point.Fifth, first, point.Second);
            Subtract(ref point.Fourth, point.Second, first);
            Add(ref point.Second, point.First, point.Third);
            Subtract(ref first, point.Third, point.First);
            Multiply(ref point.Third, first, point.Second);
            Multiply(ref point.First, point.Second, point.Fourth);
            Multiply(ref point.Second, first, point.Fifth);
        }

        /// <summary>
        /// Multiplies the running denominator by the pool's Descriptions before the update, so the
        /// cached triple in Decimals is combined against the scaled denominator.
        /// </summary>
        public static void LadderFirstStep(ref MethodHolder point, TransformPool other)
        {
            var product = new UIntBlock();
            Multiply(ref product, point.Third, other.Descriptions);
            Copy(ref point.Third, product);
            LadderDouble(ref point, other.Decimals);
        }

        public static void LadderSecondStep(ref MethodHolder point, TransformPool other)
        {
            var product = new UIntBlock();
            Multiply(ref product, point.Third, other.Descriptions);
            Copy(ref point.Third, product);
            LadderAdd(ref point, other.Decimals);
        }

        /// <summary>
        /// With A=X² and B=Y², Fourth becomes (X+Y)²−(A+B)=2XY and Fifth becomes A+B. The new Third
        /// is (B−A)(2Z²−(B−A)), First is (2Z²−(B−A))·2XY and Second is (B−A)(A+B). The incoming
        /// Fourth and Fifth are overwritten without being read.
        /// </summary>
        public static void ReduceProjective(MethodHolder point)
        {
            var first = new UIntBlock();
            var second = new UIntBlock();
            var third = new UIntBlock();
            Square(ref third, point.First);
            Square(ref first, point.Second);
            Add(ref point.Fifth, third, first);
            Add(ref point.Fourth, point.Second, point.First);
            Square(ref second, point.Fourth);
            Subtract(ref point.Fourth, second, point.Fifth);
            Subtract(ref second, first, third);
            Square(ref point.First, point.Third);
            Add(ref point.Third, point.First, point.First);
            Subtract(ref first, point.Third, second);
            Multiply(ref point.Third, second, first);
            Multiply(ref point.First, first, point.Fourth);
            Multiply(ref point.Second, second, point.Fifth);
        }

        /// <summary>
        /// Same steps as ReduceProjective except the roles of A+B and B−A are exchanged. Here Fifth
        /// ends as B−A, Third is (A+B)(2Z²−(A+B)) and Second is (A+B)(B−A).
        /// </summary>
        public static void ReduceExtended(DescriptorHolder point)
        {
            var first = new UIntBlock();
            var second = new UIntBlock();
            var third = new UIntBlock();
            Square(ref third, point.First);
            Square(ref first, point.Second);
            Add(ref second, third, first);
            Add(ref point.Fourth, point.Second, point.First);
            Square(ref point.Fifth, point.Fourth);
            Subtract(ref point.Fourth, point.Fifth, second);
            Subtract(ref point.Fifth, first, third);
            Square(ref point.First, point.Third);
            Add(ref point.Third, point.First, point.First);
            Subtract(ref first, point.Third, second);
            Multiply(ref point.Third, second, first);
            Multiply(ref point.First, first, point.Fourth);
            Multiply(ref point.Second, second, point.Fifth);
        }

        /// <summary>
        /// Uses only First, Second and Third of both inputs. With X1X2, Y1Y2 and Z=Z1Z2, it forms
        /// Z² plus and minus 39081·X1X2·Y1Y2. The cross term X1Y2+Y1X2 comes from (X1+Y1)(X2+Y2)
        /// minus both products.
        /// </summary>
        public static void LadderCombine(ref DescriptorHolder point, DescriptorHolder other)
        {
            var xProduct = new UIntBlock();
            var yProduct = new UIntBlock();
            var zProduct = new UIntBlock();
            var temp = new UIntBlock();
            var scaled = new UIntBlock();
            var sum = new UIntBlock();
            var difference = new UIntBlock();
            Multiply(ref xProduct, point.First, other.First);
            Multiply(ref yProduct, point.Second, other.Second);
            Multiply(ref zProduct, point.Third, other.Third);
            Multiply(ref temp, xProduct, yProduct);
            MultiplySmall(ref scaled, temp, 39081UL);
            Square(ref temp, zProduct);
            Add(ref sum, temp, scaled);
            Subtract(ref difference, temp, scaled);
            Multiply(ref point.Fourth, zProduct, sum);
            Multiply(ref point.Fifth, zProduct, difference);
            Multiply(ref point.Third, sum, difference);
            Subtract(ref temp, yProduct, xProduct);
            Add(ref scaled, point.First, point.Second);
            Multiply(ref point.Second, point.Fifth, temp);
            Add(ref temp, other.First, other.Second);
            Multiply(ref zProduct, scaled, temp);
            Subtract(ref sum, zProduct, xProduct);
            Subtract(ref zProduct, sum, yProduct);
            Multiply(ref point.First, point.Fourth, zProduct);
        }
    }
}
