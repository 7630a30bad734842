/*
 * Implements the building blocks of several cryptographic routines. Plain word and integer bundles
 * serve as scratch storage, two static builders lazily compute tables of precomputed points, and
 * there is an ElGamal-style cipher over big integers, a hash base class with HMAC wrappers, and a
 * 64-bit block cipher front end. The table builders fill their static fields under double-checked
 * locks and copy from base fields, so EnsureBaseTables or InitializeBase must run before any table
 * is built. Hashing always runs Initialize, then any number of HashCore calls, then HashFinal. The
 * HMAC classes layer two hash objects over that sequence.
 */
namespace App.Messaging {
/// <summary>
/// Mutable bundle of ten int fields. The parameterless constructor leaves all of them at zero, and
/// the other constructor assigns them in declaration order.
/// </summary>
internal sealed class IntSet
{
public int Rank;
public int Degree;
public int Index;
public int Offset;
public int Length;
public int Stride;
public int Capacity;
public int Limit;
public int Bound;
public int Span;


public IntSet()
{
}
public IntSet(int rank, int degree, int index, int offset, int length, int stride, int capacity, int limit, int bound, int span)
{
Rank = rank;
Degree = degree;
Index = index;
Offset = offset;
Length = length;
Stride = stride;
Capacity = capacity;
Limit = limit;
Bound = bound;
Span = span;
}
}


}
namespace App.Messaging {
/// <summary>
/// Ten long fields, all zero after construction.
/// </summary>
internal sealed class LongSet
{
public long Ticks;
public long Mask;
public long Shift;
public long Scale;
public long Bias;
public long Total;
public long Weight;
public long Delta;
public long Extent;
public long Epoch;


public LongSet()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Three IntSet instances, each created eagerly so that no field starts null.
/// </summary>
internal sealed class IntSetTriple
{
public IntSet Primary = new IntSet();
public IntSet Secondary = new IntSet();
public IntSet Tertiary = new IntSet();


public IntSetTriple()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Four eagerly created IntSet instances.
/// </summary>
internal sealed class IntSetQuadA
{
public IntSet First = new IntSet();
public IntSet Second = new IntSet();
public IntSet Third = new IntSet();
public IntSet Fourth = new IntSet();


public IntSetQuadA()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Same shape as IntSetQuadA: four IntSet instances created at construction.
/// </summary>
internal sealed class IntSetQuadB
{
public IntSet First = new IntSet();
public IntSet Second = new IntSet();
public IntSet Third = new IntSet();
public IntSet Fourth = new IntSet();


public IntSetQuadB()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// The three-argument constructor stores the caller's references as they are, so those objects are
/// shared, not copied. The parameterless constructor creates fresh instances instead.
/// </summary>
internal sealed class PointTriple
{
public IntSet First;
public IntSet Second;
public IntSet Third;


public PointTriple()
{
First = new IntSet();
Second = new IntSet();
Third = new IntSet();
}
public PointTriple(IntSet first, IntSet second, IntSet third)
{
First = first;
Second = second;
Third = third;
}
}


}
namespace App.Messaging {
/// <summary>
/// Four IntSet instances, all created when the object is constructed.
/// </summary>
internal sealed class IntSetQuadC
{
public IntSet Alpha = new IntSet();
public IntSet Beta = new IntSet();
public IntSet Gamma = new IntSet();
public IntSet Delta = new IntSet();


public IntSetQuadC()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Sixteen 32-bit words, the unit that the FieldMath calls below copy, multiply and normalize. The
/// pair, triple and quintet types are built from these blocks.
/// </summary>
internal sealed class WordBlock
{
public uint Word0;
public uint Word1;
public uint Word2;
public uint Word3;
public uint Word4;
public uint Word5;
public uint Word6;
public uint Word7;
public uint Word8;
public uint Word9;
public uint Word10;
public uint Word11;
public uint Word12;
public uint Word13;
public uint Word14;
public uint Word15;


public WordBlock()
{
}
public WordBlock(uint word0, uint word1, uint word2, uint word3, uint word4, uint word5, uint word6, uint word7, uint word8, uint word9, uint word10, uint word11, uint word12, uint word13, uint word14, uint word15)
{
Word0 = word0;
Word1 = word1;
Word2 = word2;
Word3 = word3;
Word4 = word4;
Word5 = word5;
Word6 = word6;
Word7 = word7;
Word8 = word8;
Word9 = word9;
Word10 = word10;
Word11 = word11;
Word12 = word12;
Word13 = word13;
Word14 = word14;
Word15 = word15;
}
}


}
namespace App.Messaging {
internal sealed class WordPair
{
/// <summary>
/// Both blocks are created eagerly, so FieldMath can write into them through ref without a null
/// check.
/// </summary>
public WordBlock Left = new WordBlock();
public WordBlock Right = new WordBlock();


public WordPair()
{
}
}


}
namespace App.Messaging {
internal sealed class WordPairB
{
public WordBlock Left = new WordBlock();
public WordBlock Right = new WordBlock();


public WordPairB()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Five eagerly created blocks. BuildPrecomputed keeps one quintet per row and passes the running
/// quintet repeatedly to DoubleQuintet.
/// </summary>
internal sealed class WordQuintet
{
public WordBlock Head = new WordBlock();
public WordBlock Tail = new WordBlock();
public WordBlock Middle = new WordBlock();
public WordBlock Upper = new WordBlock();
public WordBlock Lower = new WordBlock();


public WordQuintet()
{
}
}


}
namespace App.Messaging {
internal sealed class WordQuintetB
{
public WordBlock One = new WordBlock();
public WordBlock Two = new WordBlock();
public WordBlock Three = new WordBlock();
public WordBlock Four = new WordBlock();
public WordBlock Five = new WordBlock();


public WordQuintetB()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// In a finished table, Left, Right and Sum have each been multiplied by the inverse of their
/// entry's denominator.
/// </summary>
internal sealed class WordTriple
{
public WordBlock Left = new WordBlock();
public WordBlock Right = new WordBlock();
public WordBlock Sum = new WordBlock();


public WordTriple()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// The table builders read Extra as the denominator to batch-invert and Triple as the three values
/// to scale by that inverse.
/// </summary>
internal sealed class WordTripleHolder
{
public WordTriple Triple = new WordTriple();
public WordBlock Extra = new WordBlock();


public WordTripleHolder()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Carries what BuildWindowTable hands to ReduceWords and ReduceInto. Bits picks the word that
/// receives an extra term, Modulus is that term's shift and is applied only when above zero, and
/// Rounds and Table go to ReduceInto. The array is stored by reference.
/// </summary>
internal sealed class ModularContext
{
public int Bits;
public uint Modulus;
public int Rounds;
public uint[] Table;


public ModularContext(int bits, uint modulus, int rounds, uint[] table)
{
Bits = bits;
Modulus = modulus;
Rounds = rounds;
Table = table;
}
}


}
namespace App.Messaging {
/// <summary>
/// Two int counters, both zero after construction.
/// </summary>
internal sealed class CounterPair
{
public int Low;
public int High;


public CounterPair()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Caches three static results, each behind its own lock: the base representations, a 448-row
/// doubling sequence, and a Gray-code window table. EnsureBaseTables must run first, because both
/// builders read baseQuintet or baseQuintetB, which are all-zero blocks until then.
/// </summary>
internal sealed class GeneratorTables
{
public static WordTriple[] WindowTable = null;
public static int WindowWidth;
public static int WindowCount;
public static int TableDepth;
public static WordQuintet[] PrecomputedRows;
public static uint[] ResultWords;
public static ModularContext ModulusContext = null;
private static WordPair basePair = new WordPair();
private static WordQuintet baseQuintet = new WordQuintet();
private static WordQuintetB baseQuintetB = new WordQuintetB();
/// <summary>
/// Handed to ModularContext by EnsureModulusContext; the array's length, seven, becomes Rounds.
/// </summary>
private static uint[] modulusWords = new uint[] {1420278541u, 3699850605u, 1916432554u, 3734191501u, 1361693039u, 1001465014u, 2201345046u};
private static bool initialized = false;
private static object baseLock = new object();
private static object tableLock = new object();
private static object precomputedLock = new object();


public static void EnsureBaseTables()
{
// The flag is tested outside the lock to skip locking once ready, and again inside so only the
// first waiting caller converts the base. It is set only after both conversions finish.
if (!initialized) {
lock (baseLock) {
if (!initialized) {
FieldMath.LoadBasePoint(basePair);
FieldMath.ToQuintet(ref baseQuintet, basePair);
FieldMath.ToQuintetB(ref baseQuintetB, baseQuintet);
initialized = true;
}
}
}
}
public static void EnsureWindowTable()
{
if (WindowTable == null || WindowTable.Length == 0) {
lock (tableLock) {
// The test is repeated inside the lock because another thread may have finished the build while
// this one waited. The three sizes are stored before the call so the statics describe the table
// being built.
if (WindowTable == null || WindowTable.Length == 0) {
WindowWidth = 8;
WindowCount = 4;
TableDepth = 14;
WindowTable = BuildWindowTable(WindowWidth, WindowCount, TableDepth);
}
}
}
}
public static void EnsurePrecomputed()
{
if (PrecomputedRows == null || PrecomputedRows.Length == 0) {
lock (precomputedLock) {
if (PrecomputedRows == null || PrecomputedRows.Length == 0) {
PrecomputedRows = BuildPrecomputed();
}
}
}
}
/// <summary>
/// Returns the cached rows if present. Otherwise row 0 copies baseQuintet and row i is the running
/// quintet after i calls to DoubleQuintet, giving 448 rows. The result is not stored here;
/// EnsurePrecomputed does that.
/// </summary>
public static WordQuintet[] BuildPrecomputed()
{
if (PrecomputedRows != null && PrecomputedRows.Length != 0) {
return PrecomputedRows;
}
int i;
WordQuintet current = new WordQuintet();
FieldMath.CopyQuintet(ref current, baseQuintet);
WordQuintet[] rows = new WordQuintet[448];
i = 0;
for (; i < rows.Length; i++) {
rows[i] = new WordQuintet();
}
FieldMath.CopyQuintet(ref rows[0], current);
i = 1;
for (; i <= rows.Length - 1; i++) {
FieldMath.DoubleQuintet(current);
FieldMath.CopyQuintet(ref rows[i], current);
}
return rows;
}
private static WordTriple[] BuildWindowTable(int width, int count, int depth)
{
// Returns null if any parameter is below 1 or the product is under 446. With the defaults, 8 * 4 *
// 14 = 448 passes.
if (width < 1 || count < 1 || depth < 1 || width * count * depth < 446) {
return null;
}
WordQuintetB point = new WordQuintetB();
WordQuintetB sum = new WordQuintetB();
WordTripleHolder holder = new WordTripleHolder();
int i;
int j;
int step;
int wordCount;
int firstOffset;
int secondOffset;
int gray;
int index;
int change;
WordBlock scratch = new WordBlock();
// The reductions below read ModulusContext, so it is created on first use.
if (ModulusContext == null) {
EnsureModulusContext();
}
FieldMath.CopyQuintetB(ref point, baseQuintetB);
// steps[j] holds the point saved after the first doubling at position j. There are count - 1 of
// them, one per bit that the Gray walk can flip.
WordTripleHolder[] steps = new WordTripleHolder[count - 1];
i = 0;
for (; i < steps.Length; i++) {
steps[i] = new WordTripleHolder();
}
// Shift binds looser than subtraction, so this is width << (count - 1). With the defaults that is
// 8 << 3 = 64 entries, a range of 8 slots for each outer index i.
WordBlock[] denominators = new WordBlock[width << count - 1];
WordBlock[] inverses = new WordBlock[width << count - 1];
WordTriple[] table = new WordTriple[width << count - 1];
i = 0;
for (; i < table.Length; i++) {
table[i] = new WordTriple();
}
i = 0;
for (; i < denominators.Length; i++) {
denominators[i] = new WordBlock();
inverses[i] = new WordBlock();
}
uint[] result = new uint[28];
// 448 / 32 + 1 = 15 words with the defaults. Fewer than 14 could not supply the 14 words copied
// into result, so the build throws.
wordCount = width * count * depth / 32 + 1;
if (wordCount < 14) {
throw new CryptoException("Should not happen.");
}
uint[] words = new uint[wordCount];
int allOnes = -1;
i = 0;
for (; i < wordCount; i++) {
words[i] = (uint)allOnes;
}
// Adds 1 << (448 % 32) = 1 to the last all-ones word. The sum is formed in 64 bits and the cast
// keeps the low 32, so with the defaults the last word wraps to 0.
words[wordCount - 1] = (uint)((words[wordCount - 1] & 4294967295ul) + ((uint)(1 << width * count * depth % 32) & 4294967295ul));
FieldMath.ReduceWords(ref words, wordCount, 0u, ModulusContext);
// The low bit of words[0] picks the layout of the 28-word result. If it is odd, the 14 reduced
// words go to offset 14 and ReduceInto fills offset 0; if even, the other way round. The two
// offsets are always 0 and 14.
firstOffset = 14 * ((int)words[0] & 1);
secondOffset = 14 * (~(int)words[0] & 1);
i = 0;
for (; i <= 13; i++) {
result[firstOffset + i] = words[i];
}
FieldMath.ReduceInto(ref result, secondOffset, words, 14, ModulusContext.Table, ModulusContext.Rounds, -1);
// With Modulus 30 and Bits 14, this adds 1 << 30 to word secondOffset + 13, the last word of the
// half that ReduceInto wrote.
if (ModulusContext.Modulus > 0u) {
i = secondOffset + ModulusContext.Bits - 1;
result[i] = (uint)((long)(result[i] & 4294967295ul) + (1 << (int)ModulusContext.Modulus & 4294967295L));
}
ResultWords = result;
i = 0;
// For each i, sum gathers the point at count positions. Between positions the point gets depth
// doublings in all: one before its copy goes into steps[j], and depth - 1 after. A row's last
// position still doubles so the next i starts further along; only the final position of the final
// row breaks out.
for (; i <= width - 1; i++) {
j = 0;
for (; j <= count - 1; j++) {
if (j > 0) {
FieldMath.ToHolder(ref holder, point);
FieldMath.AddPoint(ref sum, holder);
} else {
FieldMath.CopyQuintetB(ref sum, point);
}
if (j == count - 1 && i == width - 1) {
break;
}
FieldMath.DoublePoint(point);
if (j < count - 1) {
FieldMath.ToHolder(ref steps[j], point);
}
step = 0;
for (; step <= depth - 2; step++) {
FieldMath.DoublePoint(point);
}
}
j = 0;
while (true) {
// Visits j in Gray-code order, so consecutive slots differ by one step point and each costs a
// single add or subtract. The index is ((i + 1) << (count - 1)) - 1 XOR gray, so for i = 0 the
// slots run 7, 6, 4, 5, 1, 0, 2, 3, and the full sum lands in slot 8i + 7.
gray = j ^ j >> 1;
index = (i + 1 << count - 1) - 1 ^ gray;
FieldMath.ToHolder(ref holder, sum);
FieldMath.CopyTriple(ref table[index], holder.Triple);
FieldMath.CopyWords(ref denominators[index], holder.Extra);
if (j >= (1 << count - 1) - 1) {
break;
}
// change is gray(j+1) XOR gray(j), a single bit, and the loop turns it into its bit position. For
// example, at j = 1 gray is 1 and gray(2) is 3, so change is 2 and step is 1. A bit already set in
// gray is being cleared, so its step point is added back; otherwise it is subtracted.
change = j + 1 ^ j + 1 >> 1 ^ gray;
step = 0;
while (change > 1) {
change >>= 1;
step++;
}
if ((gray & 1 << step) > 0) {
FieldMath.AddPoint(ref sum, steps[step]);
} else {
FieldMath.SubtractPoint(ref sum, steps[step]);
}
j++;
}
}
// One call inverts all 64 denominators. Each product is written to scratch and normalized before
// being copied back, so no coordinate is overwritten while it is still an input.
FieldMath.BatchInvert(ref inverses, denominators, width << count - 1);
i = 0;
for (; i <= (width << count - 1) - 1; i++) {
FieldMath.Multiply(ref scratch, table[i].Left, inverses[i]);
FieldMath.Normalize(ref scratch);
FieldMath.CopyWords(ref table[i].Left, scratch);
FieldMath.Multiply(ref scratch, table[i].Right, inverses[i]);
FieldMath.Normalize(ref scratch);
FieldMath.CopyWords(ref table[i].Right, scratch);
FieldMath.Multiply(ref scratch, table[i].Sum, inverses[i]);
FieldMath.Normalize(ref scratch);
FieldMath.CopyWords(ref table[i].Sum, scratch);
}
// A zero first inverse is treated as an impossible state and aborts the build.
if (FieldMath.IsZero(inverses[0]) != 0) {
throw new CryptoException("Should not happen.");
}
return table;
}
public static void EnsureModulusContext()
{
// Builds the context with Bits 14, Modulus 30, Rounds 7, and the shared modulusWords array.
if (ModulusContext == null) {
int bits = 14;
uint modulus = 30u;
int rounds = modulusWords.Length;
ModulusContext = new ModularContext(bits, modulus, rounds, modulusWords);
}
}


public GeneratorTables()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Follows the same lazy, locked pattern as GeneratorTables but starts from the alternate base
/// point. InitializeBase must run before EnsureTable, because BuildTable copies baseQuintetB.
/// </summary>
internal sealed class WindowTableBuilder
{
public static WordTriple[] Table;
public static int TableExponent;
private static WordPair basePair = new WordPair();
private static WordQuintet baseQuintet = new WordQuintet();
private static WordQuintetB baseQuintetB = new WordQuintetB();
private static bool initialized = false;
private static object baseLock = new object();
private static object tableLock = new object();


/// <summary>
/// Private, so the class cannot be constructed from outside and is used only through its statics.
/// </summary>
private WindowTableBuilder()
{
}
public static void InitializeBase()
{
if (!initialized) {
lock (baseLock) {
if (!initialized) {
FieldMath.LoadAlternateBasePoint(basePair);
FieldMath.ToQuintet(ref baseQuintet, basePair);
FieldMath.ToQuintetB(ref baseQuintetB, baseQuintet);
initialized = true;
}
}
}
}
public static void EnsureTable()
{
if (Table == null || Table.Length == 0) {
lock (tableLock) {
if (Table == null || Table.Length == 0) {
TableExponent = 5;
Table = BuildTable(TableExponent);
}
}
}
}
/// <summary>
/// Entry 0 is the base and entry 1 is its double plus the base. Each later entry adds the double
/// once more, so if AddPoint and DoublePoint act as point operations, entry k is 2k + 1 times the
/// base: exponent 5 gives 32 entries, from 1 to 63 times the base. With exponent 0 only entry 0 is
/// built. Denominators are then batch-inverted and every value scaled, as in GeneratorTables.
/// </summary>
public static WordTriple[] BuildTable(int exponent)
{
WordQuintetB point = new WordQuintetB();
WordTripleHolder doubled = new WordTripleHolder();
WordTripleHolder holder = new WordTripleHolder();
WordBlock scratch = new WordBlock();
int index;
WordTriple[] table = new WordTriple[1 << exponent];
index = 0;
for (; index < table.Length; index++) {
table[index] = new WordTriple();
}
WordBlock[] denominators = new WordBlock[1 << exponent];
WordBlock[] inverses = new WordBlock[1 << exponent];
FieldMath.CopyQuintetB(ref point, baseQuintetB);
FieldMath.ToHolder(ref holder, point);
FieldMath.CopyWords(ref denominators[0], holder.Extra);
FieldMath.CopyTriple(ref table[0], holder.Triple);
if (exponent > 0) {
FieldMath.DoublePoint(point);
FieldMath.ToHolder(ref doubled, point);
// holder still holds the base from above, so this add forms the double plus the base.
FieldMath.AddPoint(ref point, holder);
FieldMath.ToHolder(ref holder, point);
FieldMath.CopyWords(ref denominators[1], holder.Extra);
FieldMath.CopyTriple(ref table[1], holder.Triple);
index = 2;
// The bound is (1 << exponent) - 1, the last slot of the table.
for (; index <= (1 << exponent) - 1; index++) {
FieldMath.AddPoint(ref point, doubled);
FieldMath.ToHolder(ref holder, point);
FieldMath.CopyWords(ref denominators[index], holder.Extra);
FieldMath.CopyTriple(ref table[index], holder.Triple);
}
}
FieldMath.BatchInvert(ref inverses, denominators, 1 << exponent);
index = 0;
for (; index <= (1 << exponent) - 1; index++) {
FieldMath.Multiply(ref scratch, table[index].Left, inverses[index]);
FieldMath.Normalize(ref scratch);
FieldMath.CopyWords(ref table[index].Left, scratch);
FieldMath.Multiply(ref scratch, table[index].Right, inverses[index]);
FieldMath.Normalize(ref scratch);
FieldMath.CopyWords(ref table[index].Right, scratch);
FieldMath.Multiply(ref scratch, table[index].Sum, inverses[index]);
FieldMath.Normalize(ref scratch);
FieldMath.CopyWords(ref table[index].Sum, scratch);
}
return table;
}
}


}
namespace App.Messaging {
internal abstract class ElGamalAlgorithmBase : AsymmetricAlgorithmBase
{


/// <summary>
/// Ignores its argument; ExportXml below likewise returns only an empty string.
/// </summary>
public override void SetHashAlgorithm(string name)
{
}
public override string ExportXml(bool includePrivate)
{
return "";
}
public static AsymmetricAlgorithmBase CreateDefault()
{
return CreateByName("ElGamal");
}
public static AsymmetricAlgorithmBase CreateByName(string name)
{
// Only the exact, case-sensitive name "ElGamal" is accepted, and any other name throws. A null
// name throws from the Equals call itself.
if (name.Equals("ElGamal")) {
return new ElGamalAlgorithm();
}
throw new CryptoException("ElGamal implementation " + name + " is not supported.");
}
protected ElGamalAlgorithmBase()
{
}
public abstract byte[] Decrypt(byte[][] data);
public abstract byte[][] Encrypt(byte[] data);
public abstract ElGamalParameters ExportKey(bool includePrivate);
public abstract void ImportKey(ElGamalParameters parameters);
}


}
namespace App.Messaging {
internal sealed class ElGamalAlgorithm : ElGamalAlgorithmBase
{
private BigNumber2 prime;
private BigNumber2 generator;
private BigNumber2 publicValue;
private BigNumber2 privateKey;
private bool enforceKeySizes;


public ElGamalAlgorithm()
: this(false)
{
}
/// <summary>
/// Accepts 512 to 4096 bits in 64-bit steps and defaults to 1024. The enforce flag is consulted
/// only when a key is imported.
/// </summary>
public ElGamalAlgorithm(bool enforce)
{
enforceKeySizes = enforce;
legalKeySizes = new KeySizes[] { new KeySizes(512, 4096, 64) };
keySize = 1024;
}
public override byte[] Decrypt(byte[][] data)
{
return DecryptMessage(data);
}
public override byte[][] Encrypt(byte[] data)
{
return EncryptMessage(data);
}
public override ElGamalParameters ExportKey(bool includePrivate)
{
// Generates a full-size key on first use, so the first export never returns null prime or
// generator bytes. The private value is added only when includePrivate is true.
if (generator == null) {
GenerateKey(true);
}
ElGamalParameters parameters = new ElGamalParameters();
parameters.Prime = CryptographyHelper.ToUnsignedBytes(prime);
parameters.Generator = CryptographyHelper.ToUnsignedBytes(generator);
parameters.PublicValue = CryptographyHelper.ToUnsignedBytes(publicValue);
if (includePrivate) {
parameters.PrivateKey = CryptographyHelper.ToUnsignedBytes(privateKey);
}
return parameters;
}
public ElGamalParameters ExportKeyGenerating(bool includePrivate, bool skipGeneration)
{
// With skipGeneration false, a missing key is made with the shorter exponent from GetExponentBits.
// With it true, ExportKey still generates a key, at full size, if none exists.
if (generator == null && !skipGeneration) {
GenerateKey(false);
}
return ExportKey(includePrivate);
}
public override void ImportKey(ElGamalParameters parameters)
{
BigNumber2 modulus = null;
// Prime, generator and public value are required, and the prime's IntValue must be nonzero. The
// key size then follows the prime's bit length; for example, a 128-byte prime whose top bit is set
// gives 1024.
if (parameters.Prime == null || ((modulus = new BigNumber2(1, parameters.Prime)).IntValue() == 0 || parameters.Generator == null || parameters.PublicValue == null)) {
throw new CryptoException("Specified ElGamal parameters are invalid.");
}
if (enforceKeySizes && !CryptographyHelper.IsKeySizeValid(legalKeySizes, modulus.BitLength())) {
CryptographyHelper.ThrowInvalidKeySize(legalKeySizes);
}
keySize = modulus.BitLength();
prime = modulus;
generator = new BigNumber2(1, parameters.Generator);
if (parameters.PublicValue != null) {
publicValue = new BigNumber2(1, parameters.PublicValue);
}
// Without a private value the object can still encrypt, but DecryptMessage refuses to run.
if (parameters.PrivateKey != null) {
privateKey = new BigNumber2(1, parameters.PrivateKey);
}
}
public override string GetKeyExchangeName()
{
return null;
}
public override string GetSignatureName()
{
return "http://www.w3.org/2000/09/xmldsig#elgamal";
}
public override string KeyExchangeName {
get {
return null;
}
}
public override string SignatureName {
get {
return "http://www.w3.org/2000/09/xmldsig#elgamal";
}
}
~ElGamalAlgorithm()
{
ReleaseResources(false);
}
protected override void ReleaseResources(bool disposing)
{
}
private byte[] DecryptMessage(byte[][] data)
{
if (data == null) {
throw new System.ArgumentNullException("rgb");
}
if (data.Length != 2) {
throw new CryptoException("Invlid ElGamal data.");
}
if (generator == null) {
throw new CryptoException("ElGamal parameters not set.");
}
if (privateKey == null) {
throw new CryptoException("Cannot decrypt without a private key.");
}
// Byte length of the prime, for example (1024 + 7) / 8 = 128. The recovered block may not exceed
// it.
int length = (prime.BitLength() + 7) / 8;
BigNumber2 first = new BigNumber2(1, data[0]);
BigNumber2 second = new BigNumber2(1, data[1]);
// Raises data[0] to p - 1 - x mod p, which for a prime p and data[0] coprime to it equals the
// inverse of data[0]^x. Multiplying data[1] by that value recovers the padded block.
byte[] decoded = first.ModPow(prime.Subtract(BigNumber2.One).Subtract(privateKey), prime).Multiply(second).Mod(prime).ToByteArray();
if (decoded.Length > length) {
throw new CryptoException("Invalid cipher text length.");
}
if (decoded[0] > 2) {
throw new CryptoException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
}
// Skips the run of nonzero bytes after byte 0. The first zero must sit at index 9 or later and
// must exist, and only the bytes after it are returned.
int index = 1;
for (; index < decoded.Length && decoded[index] != 0; index++) {
}
if (index < 9) {
throw new CryptoException("Inadequate amount of padding in encrypted message.");
}
if (index == decoded.Length) {
throw new CryptoException("No delimiter between padding and encrypted data found.");
}
byte[] plain = new byte[decoded.Length - index - 1];
System.Array.Copy((System.Array)decoded, index + 1, (System.Array)plain, 0, plain.Length);
return plain;
}
public byte[][] EncryptMessage(byte[] data)
{
if (data == null) {
throw new System.ArgumentNullException("rgb");
}
if (generator == null) {
throw new CryptoException("ElGamal parameters not set.");
}
int length = (prime.BitLength() + 7) / 8;
// At least 11 bytes of the prime's length must stay free. A 1024-bit prime gives a length of 128,
// so at most 117 bytes are accepted.
if (data.Length > length - 11) {
throw new CryptoException("Message too long.");
}
byte[] padded = new byte[length];
padded[1] = 2;
CryptographyHelper.FillRandomRange(padded, 2, length - data.Length - 3);
BigNumber2 message;
BigNumber2 ephemeral;
BigNumber2 shared;
// Raises every zero in the padding region to 1, so that the byte just before the data stays the
// only zero. For example, with length 128 and 10 data bytes: byte 1 is 2, bytes 2 to 116 are
// nonzero, byte 117 is the zero delimiter, and the data fills bytes 118 to 127.
for(int i = 2; i < length - data.Length - 1; i++) {
if (padded[i] == 0) {
padded[i] = 1;
}


}
System.Array.Copy((System.Array)data, 0, (System.Array)padded, length - data.Length, data.Length);
message = new BigNumber2(1, padded);
ephemeral = new BigNumber2(1, CryptographyHelper.GenerateRandomBytes(keySize - 1));
// The ephemeral value is redrawn once if it exceeds p - 1. The result pairs g^k mod p with the
// padded message times y^k mod p.
if (ephemeral.CompareTo(prime.Subtract(BigNumber2.One)) > 0) {
ephemeral = new BigNumber2(1, CryptographyHelper.GenerateRandomBytes(keySize - 1));
}
byte[][] result = new byte[][] { generator.ModPow(ephemeral, prime).ToByteArray(), null };
shared = publicValue.ModPow(ephemeral, prime);
result[1] = message.Multiply(shared).Mod(prime).ToByteArray();
return result;
}
/// <summary>
/// Clears every key part. The next ExportKey generates a new key, and Encrypt and Decrypt throw
/// until one is set again.
/// </summary>
public void Reset()
{
prime = null;
generator = null;
publicValue = null;
privateKey = null;
}
/// <summary>
/// Draws an order value and a prime of keySize bits, retries the generator until neither test power
/// has IntValue 1, and retries the private value until it is below p - 1. The public value is g^x
/// mod p. fullSize false shortens only the order value's bit count.
/// </summary>
private void GenerateKey(bool fullSize)
{
System.Random random = new SecureRandom();
int exponentBits = keySize - 1;
if (!fullSize) {
exponentBits = GetExponentBits(keySize);
}
BigNumber2 order = new BigNumber2(exponentBits, 100, random);
prime = new BigNumber2(keySize, 100, random);
BigNumber2 squared;
BigNumber2 power;
do {
generator = new BigNumber2(keySize / 2, random);
squared = generator.ModPow(new BigNumber2(2, random), prime);
power = generator.ModPow(order, prime);
} while (squared.IntValue() == 1 || power.IntValue() == 1);
do {
privateKey = new BigNumber2(keySize, random);
} while (privateKey.CompareTo(prime.Subtract(BigNumber2.One)) >= 0);
publicValue = generator.ModPow(privateKey, prime);
}
/// <summary>
/// Maps the modulus size by ranges to a shorter bit count. For example, 1024 gives 165 and 2048
/// gives 225; 2560 and 2816 share 249, and anything above 5120 uses bits / 8 + 200, so 8192 gives
/// 1224.
/// </summary>
private int GetExponentBits(int bits)
{
if (bits <= 512) {
return 119;
}
if (bits <= 768) {
return 145;
}
if (bits <= 1024) {
return 165;
}
if (bits <= 1280) {
return 183;
}
if (bits <= 1536) {
return 198;
}
if (bits <= 1792) {
return 212;
}
if (bits <= 2048) {
return 225;
}
if (bits <= 2304) {
return 237;
}
if (bits <= 2560) {
return 249;
}
if (bits <= 2816) {
return 249;
}
if (bits <= 3072) {
return 259;
}
if (bits <= 3328) {
return 269;
}
if (bits <= 3584) {
return 279;
}
if (bits <= 3840) {
return 288;
}
if (bits <= 4096) {
return 296;
}
if (bits <= 4352) {
return 305;
}
if (bits <= 4608) {
return 313;
}
if (bits <= 4864) {
return 320;
}
if (bits <= 5120) {
return 328;
}
return bits / 8 + 200;
}

/// <summary>
/// Routes System.Random's entry points to a cryptographic generator. Sample keeps the top 53 bits
/// of a random 64-bit value and divides by 2^53, which yields a double in [0, 1). Next reduces a
/// random uint modulo int.MaxValue, giving 0 to int.MaxValue - 1.
/// </summary>
private sealed class SecureRandom : System.Random
{
private readonly System.Security.Cryptography.RandomNumberGenerator source = System.Security.Cryptography.RandomNumberGenerator.Create();

protected override double Sample()
{
byte[] buffer = new byte[8];
source.GetBytes(buffer);
return (System.BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
}
public override int Next()
{
byte[] buffer = new byte[4];
source.GetBytes(buffer);
return (int)(System.BitConverter.ToUInt32(buffer, 0) % int.MaxValue);
}
public override void NextBytes(byte[] buffer)
{
source.GetBytes(buffer);
}
}
}


}
namespace App.Messaging {
/// <summary>
/// Key parts as produced by CryptographyHelper.ToUnsignedBytes. PrivateKey stays null when an
/// export leaves it out.
/// </summary>
internal sealed class ElGamalParameters
{
public byte[] Prime;
public byte[] Generator;
public byte[] PublicValue;
public byte[] PrivateKey;


public ElGamalParameters()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// All fields start empty or zero, except Finalized, which starts true, and LastIndex, which starts
/// at -1.
/// </summary>
internal sealed class HashState
{
public bool Finalized = true;
public byte[] Buffer;
public byte[] Digest;
public byte[] Chaining;
public byte[] Pending;
public uint Flags;
public int Position;
public int LastIndex = -1;
public ulong LengthLow;
public ulong LengthHigh;
public ulong[] StateWords;
public ulong[] Schedule;
public byte[] Salt;
public uint[] WordState;
public int Remaining;


public HashState()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Subclasses supply Initialize, HashCore and HashFinal, and the public helpers call them in that
/// order, keeping the last digest in HashBuffer. The properties forward to the virtual methods, so
/// a subclass overrides only those methods.
/// </summary>
internal abstract class HashAlgorithmBase : IStreamCodec, System.IDisposable
{
protected byte[] HashBuffer = new byte[0];
protected int DigestSize;
protected int BlockSize2;
private bool disposed;
public static string Md5Name = "MD5";
public static string Sha1Name = "SHA1";
public static string Sha256Name = "SHA256";
public static string Sha224Name = "SHA224";
public static string Sha384Name = "SHA384";
public static string Sha512Name = "SHA512";


public virtual bool SupportsMultipleBlocks()
{
return true;
}
public virtual bool SupportsReuse()
{
return true;
}
public virtual int InputBlockLength()
{
return 0;
}
public virtual int OutputBlockLength()
{
return 0;
}
public virtual int DigestLength()
{
return DigestSize;
}
public virtual byte[] GetHashValue()
{
return HashBuffer;
}
public virtual bool CanRead {
get {
return SupportsMultipleBlocks();
}
}
public virtual bool ReuseSupported {
get {
return SupportsReuse();
}
}
public virtual int BlockSize {
get {
return InputBlockLength();
}
}
public virtual int OutputBlockSize {
get {
return OutputBlockLength();
}
}
public virtual int HashSize {
get {
return DigestLength();
}
}
public virtual byte[] HashValue {
get {
return GetHashValue();
}
}
/// <summary>
/// Feeds the segment to the hash and copies it unchanged to output, returning count, so the object
/// passes data through while hashing it.
/// </summary>
public virtual int Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
{
HashCore(input, inputOffset, count);
System.Array.Copy((System.Array)input, inputOffset, (System.Array)output, outputOffset, count);
return count;
}
/// <summary>
/// Hashes the final segment, finalizes into HashBuffer, and returns a fresh copy of the input
/// segment. The digest itself is read afterwards through HashValue.
/// </summary>
public virtual byte[] Process(byte[] input, int offset, int count)
{
HashCore(input, offset, count);
HashBuffer = HashFinal();
byte[] output = new byte[count];
System.Array.Copy((System.Array)input, offset, (System.Array)output, 0, count);
return output;
}
public byte[] ComputeHash(byte[] data)
{
return ComputeHashSegment(data, 0, data.Length);
}
public byte[] ComputeHashSegment(byte[] data, int offset, int count)
{
// Initialize runs first, so any earlier partial input is discarded. The clone keeps callers from
// altering HashBuffer, which later calls overwrite.
Initialize();
HashCore(data, offset, count);
HashBuffer = HashFinal();
return (byte[])HashBuffer.Clone();
}
public byte[] ComputeHashStream(System.IO.Stream stream)
{
Initialize();
byte[] buffer = new byte[32768];
int read = 0;
// Reads 32768-byte chunks until Read returns 0, so short reads are hashed as they come.
while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
HashCore(buffer, 0, read);
}
HashBuffer = HashFinal();
return (byte[])HashBuffer.Clone();
}
public void Dispose()
{
// Dispose passes false and the finalizer passes true. The base ReleaseCore sets the disposed flag
// in either case.
ReleaseCore(false);
}
public void ReleaseResources()
{
Dispose();
}
~HashAlgorithmBase()
{
ReleaseCore(true);
}
protected virtual void ReleaseCore(bool disposing)
{
disposed = true;
}
public static HashAlgorithmBase CreateDefault()
{
return Create("SHA1");
}
public static HashAlgorithmBase Create(string name)
{
if (!StringUtil2.IsNullOrEmpty(name)) {
// The name is upper-cased first, so "sha-256" and "SHA256" both match. "SHA-512" maps to
// LongDigest, and a name matching none of these throws.
name = name.ToUpper();
if (name.Equals("SHA1")) {
return new Sha1Digest();
}
if (name.Equals("MD5")) {
return new Md5Hash();
}
if (name.Equals("SHA-256") || name.Equals("SHA256")) {
return new Sha256Digest();
}
if (name.Equals("SHA-384") || name.Equals(Sha384Name)) {
return new Sha384Digest();
}
if (name.Equals("SHA-512") || name.Equals(Sha512Name)) {
return new LongDigest();
}
}
throw new CryptoException("Hash algorithm " + name + " is not supported.");
}
public abstract void Initialize();
protected abstract void HashCore(byte[] data, int offset, int count);
protected abstract byte[] HashFinal();
protected HashAlgorithmBase()
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Computes the keyed hash with two hash objects. The inner one absorbs the inner key pad and then
/// the message in whole blocks; the outer one hashes the outer key pad and then the inner digest.
/// The hashing flag marks an inner hash in progress and blocks key changes.
/// </summary>
internal abstract class HmacBase2 : SecretKey
{
/// <summary>
/// Each constant is XORed into every byte of the zero-extended key to form, respectively, the inner
/// and the outer pad.
/// </summary>
private const int InnerPad = 54;
private const int OuterPad = 92;
private string hashName;
private HashAlgorithmBase innerHash;
private HashAlgorithmBase outerHash;
private bool hashing;
private int blockLength = 64;
private byte[] innerKeyPad;
private byte[] outerKeyPad;
private byte[] block;
private int blockPosition;


public static HashAlgorithmBase CreateDefault()
{
return Create("HMACSHA1");
}
public static HashAlgorithmBase Create(string name)
{
// Matches the full keyed-hash name without regard to case; any other name throws.
if (StringUtil2.EqualsIgnoreCase(name, "HMACSHA1")) {
return new HmacSha1();
}
if (StringUtil2.EqualsIgnoreCase(name, "HMACMD5")) {
return new HmacMd52();
}
if (StringUtil2.EqualsIgnoreCase(name, "HMACSHA224")) {
return new HmacSha224();
}
if (StringUtil2.EqualsIgnoreCase(name, "HMACSHA256")) {
return new HmacSha256();
}
if (StringUtil2.EqualsIgnoreCase(name, "HMACSHA384")) {
return new HmacSha384();
}
if (StringUtil2.EqualsIgnoreCase(name, "HMACSHA512")) {
return new HmacSha512();
}
if (StringUtil2.EqualsIgnoreCase(name, "HMACRIPEMD160")) {
return new HmacRipemd160();
}
throw new CryptoException("Keyed hash algorithm " + name + " is not supported.");
}
protected HmacBase2(string name)
: this(name, (byte[])null)
{
}
protected HmacBase2(string name, byte[] key)
{
// The order matters. ConfigureBlockLength allocates the pads and SetHashAlgorithm creates
// innerHash, and SetKey needs both: it hashes over-long keys with innerHash and writes into the
// pads.
ConfigureBlockLength(name);
SetHashAlgorithm(name);
SetKey(key);
}
public void ConfigureBlockLength(string name)
{
// Uses 64-byte blocks for SHA1, SHA224, SHA256, MD5 and RIPEMD160, and 128-byte blocks for SHA384
// and SHA512. The pads are reallocated to match.
if (StringUtil2.EqualsIgnoreCase(name, "SHA1")) {
blockLength = 64;
} else if (StringUtil2.EqualsIgnoreCase(name, "SHA224")) {
blockLength = 64;
} else if (StringUtil2.EqualsIgnoreCase(name, "SHA256")) {
blockLength = 64;
} else if (StringUtil2.EqualsIgnoreCase(name, "SHA384")) {
blockLength = 128;
} else if (StringUtil2.EqualsIgnoreCase(name, "SHA512")) {
blockLength = 128;
} else if (StringUtil2.EqualsIgnoreCase(name, "MD5")) {
blockLength = 64;
} else if (StringUtil2.EqualsIgnoreCase(name, "RIPEMD160")) {
blockLength = 64;
} else {
throw new CryptoException("Keyed hash algorithm " + name + " is not supported.");
}
innerKeyPad = new byte[blockLength];
outerKeyPad = new byte[blockLength];
}
public string GetHashName()
{
return hashName;
}
public void SetHashAlgorithm(string name)
{
hashName = name;
innerHash = CreateInnerHash(hashName);
outerHash = CreateInnerHash(hashName);
hashing = false;
// DigestSize is taken from the outer hash's state bits, and HashBuffer holds DigestSize / 8 bytes.
DigestSize = CryptographyHelper.GetHashStateBits(outerHash);
HashBuffer = new byte[DigestSize / 8];
}
protected virtual HashAlgorithmBase CreateInnerHash(string name)
{
return CryptographyHelper.CreateHashAlgorithm(name);
}
public override void SetKey(byte[] key)
{
if (hashing) {
throw new CryptoException("Cannot set key once hashing has begun.");
}
// A key longer than the block is replaced by its digest; for example, a 100-byte key under SHA1,
// with 64-byte blocks, becomes 20 bytes. Both pads are then cleared and the key copied to their
// front, and every byte, the zero tail included, is XORed with its pad constant.
if (key == null) {
KeyValue = new byte[0];
} else if (key.Length > blockLength) {
KeyValue = innerHash.ComputeHash(key);
} else {
KeyValue = (byte[])key.Clone();
}
for (int i = 0; i < blockLength; i++) {
outerKeyPad[i] = 0;
innerKeyPad[i] = 0;
}
System.Array.Copy((System.Array)KeyValue, 0, (System.Array)innerKeyPad, 0, KeyValue.Length);
System.Array.Copy((System.Array)KeyValue, 0, (System.Array)outerKeyPad, 0, KeyValue.Length);
for (int j = 0; j < blockLength; j++) {
innerKeyPad[j] ^= InnerPad;
outerKeyPad[j] ^= OuterPad;
}
}
public string HashAlgorithmName {
get {
return GetHashName();
}
set {
SetHashAlgorithm(value);
}
}
protected override void ReleaseCore(bool disposing)
{
base.ReleaseCore(disposing);
}
public override void Initialize()
{
// Resets both hashes and drops any buffered bytes. The inner pad is fed again on the next
// HashCore.
hashing = false;
blockPosition = 0;
innerHash.Initialize();
outerHash.Initialize();
}
protected override void HashCore(byte[] data, int offset, int count)
{
// On the first call after a reset, this starts the inner hash with the inner pad and allocates a
// fresh block buffer.
if (!hashing) {
innerHash.Initialize();
innerHash.Transform(innerKeyPad, 0, blockLength, innerKeyPad, 0);
block = new byte[blockLength];
hashing = true;
}
int done = 0;
// Only whole blocks reach the inner hash. With a 64-byte block, position 50 and 30 new bytes copy
// 14, flush the full block, then leave 16 bytes at position 16.
while (done < count) {
int chunk = System.Math.Min(block.Length - blockPosition, count - done);
System.Array.Copy((System.Array)data, offset + done, (System.Array)block, blockPosition, chunk);
blockPosition += chunk;
done += chunk;
if (blockPosition == block.Length) {
innerHash.Transform(block, 0, block.Length, block, 0);
blockPosition = 0;
}
}
}
protected override byte[] HashFinal()
{
// Passes the partial block, which may be empty, to Process, which finalizes the inner hash.
// hashing is cleared so the next HashCore starts over. Only DigestSize / 8 bytes of the outer
// digest are copied out.
innerHash.Process(block, 0, blockPosition);
blockPosition = 0;
hashing = false;
byte[] innerDigest = CryptographyHelper.GetHashDigestBytes(innerHash);
outerHash.Initialize();
outerHash.Transform(outerKeyPad, 0, blockLength, outerKeyPad, 0);
outerHash.Process(innerDigest, 0, innerDigest.Length);
System.Array.Copy((System.Array)CryptographyHelper.GetHashDigestBytes(outerHash), 0, (System.Array)HashBuffer, 0, DigestSize / 8);
return HashBuffer;
}
}


}
namespace App.Messaging {
internal sealed class HmacMd52 : HmacBase2
{


/// <summary>
/// A null key is stored as an empty key; the pads then hold only the pad constants.
/// </summary>
public HmacMd52()
: this((byte[])null)
{
}
public HmacMd52(byte[] key)
: base("MD5", key)
{
}
}


}
namespace App.Messaging {
internal sealed class HmacRipemd160 : HmacBase2
{


/// <summary>
/// Binds the keyed hash to RIPEMD160 with a 64-byte block.
/// </summary>
public HmacRipemd160()
: this((byte[])null)
{
}
public HmacRipemd160(byte[] key)
: base("RIPEMD160", key)
{
}
}


}
namespace App.Messaging {
internal sealed class HmacSha1 : HmacBase2
{


/// <summary>
/// Binds the keyed hash to SHA1. With no key given, the key is empty.
/// </summary>
public HmacSha1()
: this((byte[])null)
{
}
public HmacSha1(byte[] key)
: base("SHA1", key)
{
}
}


}
namespace App.Messaging {
internal sealed class HmacSha224 : HmacBase2
{


/// <summary>
/// Binds the keyed hash to SHA224 with a 64-byte block.
/// </summary>
public HmacSha224()
: this((byte[])null)
{
}
public HmacSha224(byte[] key)
: base("SHA224", key)
{
}
}


}
namespace App.Messaging {
internal sealed class HmacSha256 : HmacBase2
{


/// <summary>
/// Binds the keyed hash to SHA256 with a 64-byte block.
/// </summary>
public HmacSha256()
: this((byte[])null)
{
}
public HmacSha256(byte[] key)
: base("SHA256", key)
{
}
}


}
namespace App.Messaging {
internal sealed class HmacSha384 : HmacBase2
{


/// <summary>
/// Binds the keyed hash to SHA384, so the pads are 128 bytes.
/// </summary>
public HmacSha384()
: this((byte[])null)
{
}
public HmacSha384(byte[] key)
: base("SHA384", key)
{
}
}


}
namespace App.Messaging {
internal sealed class HmacSha512 : HmacBase2
{


/// <summary>
/// Binds the keyed hash to SHA512, so the pads are 128 bytes.
/// </summary>
public HmacSha512()
: this((byte[])null)
{
}
public HmacSha512(byte[] key)
: base("SHA512", key)
{
}
}


}
namespace App.Messaging {
/// <summary>
/// Fixes a 128-bit key and a 64-bit block, defaults to CBC with no padding, and sets the feedback
/// size equal to the block size.
/// </summary>
internal class BlockCipherAlgorithm : CipherAlgorithmBase
{


public BlockCipherAlgorithm()
{
legalKeySizes = new KeySizes[] { new KeySizes(128, 128, 0) };
legalBlockSizes = new KeySizes[] { new KeySizes(64, 64, 0) };
blockSize = 64;
feedbackSize = 64;
keySize = 128;
mode = CipherMode2.CBC;
padding = CacheLevel.None;
}
public override IStreamCodec CreateDecryptor(byte[] key, byte[] iv)
{
// Each call builds a new transform from the given key and IV plus the current mode, padding and
// feedback size.
return new IdeaDecryptor(key, iv, mode, padding, feedbackSize);
}
public override IStreamCodec CreateEncryptor(byte[] key, byte[] iv)
{
return new IdeaEncryptor(key, iv, mode, padding, feedbackSize);
}
public override void GenerateKey()
{
// keySize / 8 gives 16 random bytes; GenerateIV likewise takes blockSize / 8 = 8 bytes.
SetKey(CryptographyHelper.GenerateRandomBytes(keySize / 8));
}
public override void GenerateIV()
{
SetIV(CryptographyHelper.GenerateRandomBytes(blockSize / 8));
}
public override void SetKey(byte[] key)
{
base.SetKey(key);
}
}


}
namespace App.Messaging {
/// <summary>
/// Block chaining and feedback come from EncryptModeBase with 8-byte blocks. EncryptBlock runs the
/// 52-entry schedule over workBlock.
/// </summary>
internal sealed class IdeaEncryptor : EncryptModeBase
{
private ushort[] keySchedule = new ushort[52];


internal IdeaEncryptor(byte[] key, byte[] iv, CipherMode2 cipherMode, CacheLevel padding, int feedbackSize)
: base(iv, 8, 8, cipherMode, padding, feedbackSize)
{
IdeaAlgorithm.ExpandEncryptionKey(key, keySchedule);
reusable = true;
multiBlock = true;
}
protected override void EncryptBlock()
{
IdeaAlgorithm.ProcessBlock(workBlock, keySchedule);
}
}


}
namespace App.Messaging {
internal sealed class IdeaDecryptor : DecryptModeBase
{
private ushort[] keySchedule = new ushort[52];


internal IdeaDecryptor(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int feedbackSize)
: base(iv, 8, 8, mode, padding, feedbackSize)
{
// CFB and OFB only ever run the block function forward, producing a stream that is XORed with the
// data. Decryption in those modes therefore needs the encryption schedule, while the other modes
// use the inverted one.
if (cipherMode == CipherMode2.CFB || cipherMode == CipherMode2.OFB) {
IdeaAlgorithm.ExpandEncryptionKey(key, keySchedule);
} else {
IdeaAlgorithm.ExpandDecryptionKey(key, keySchedule);
}
reusable = true;
multiBlock = true;
}
protected override void DecryptBlock()
{
IdeaAlgorithm.ProcessBlock(workBlock, keySchedule);
}
}


}
