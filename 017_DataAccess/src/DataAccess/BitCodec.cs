/*
 * Maps printable characters to variable-length bit codes and back. A static constructor fills two
 * parallel static lists once: `sequences` holds one bit pattern per entry and `characters` holds
 * the matching character at the same position. `EncodeToBytes` looks up each input character's
 * position and packs that entry's bits into bytes, high bit first. The last byte is padded with 1
 * bits. `DecodeToString` unpacks the bits in the same order and feeds the growing prefix to a
 * `TrieCodec`, starting a fresh prefix each time it reports a match. Every public method reads the
 * tables, so they depend on `BuildTables` having run, which the static constructor guarantees
 * before first use.
 */
using System.Collections;
using System.Linq;

namespace DataAccess
{
    /// <summary>
    /// Has only static members, so it works as a process-wide lookup table plus encoder and decoder
    /// and is never instantiated for state.
    /// </summary>
    sealed class BitCodec
    {
        /// <summary>
        /// Set to true at the start of `BuildTables`, before any list is filled, so a re-entrant
        /// call made while the tables are being built returns at once instead of rebuilding them.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// Parallel lists: the entry at position n in `sequences` is the bit code for the character
        /// at position n in `characters`. Each code is a `byte[]` whose elements are 0 or 1, one
        /// element per bit, from 5 to 19 bits long.
        /// </summary>
        private static global::MelmeTro.core.j2cs.JavaVector sequences, characters;

        /// <summary>
        /// Decoder used by `DecodeToString`. It is created last in `BuildTables`, after both lists
        /// are complete.
        /// </summary>
        private static TrieCodec trieCodec;

        /// <summary>
        /// Runs once per process, before the first access to any static member, so callers never
        /// see empty tables.
        /// </summary>
        static BitCodec()
        {
            // Called before the tables are built, so whatever it registers is already in place
            // when `BuildTables` and the `TrieCodec` constructor run.
            QueryNormalizer2.RegisterResourceResolver();
            // `BuildTables` returns true on this path, so the assignment leaves `initialized`
            // true.
            initialized = BuildTables();
        }

        /// <summary>
        /// Idempotent: the first call fills both lists and creates `trieCodec`, and later calls
        /// return true without touching them. Nothing here locks, but the static constructor's own
        /// once-only guarantee covers the call made from it.
        /// </summary>
        internal static bool BuildTables()
        {
            if (initialized)
            {
                return initialized;
            }

            // Setting the flag before filling, rather than after, is what stops a nested call from
            // creating a second pair of lists partway through.
            initialized = true;
            // Fresh lists replace any earlier ones, so the order of the calls below alone fixes
            // each entry's position.
            sequences = new global::MelmeTro.core.j2cs.JavaVector();
            characters = new global::MelmeTro.core.j2cs.JavaVector();
            // 95 bit codes follow, in the same order as the 95 characters added below (space
            // through tilde). Encoding and decoding both pair entries by position, so moving,
            // inserting or removing a code here without the same change to `characters` reassigns
            // codes to the wrong characters. The two trailing numbers on each call are passed
            // through to the helper unchanged.
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 0, 1, 0, 0}, 273, 288);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 0, 0, 0}, 111, 94);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 0, 0, 1}, 342, 359);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 0}, 732, 749);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 1}, 471, 486);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 0, 1, 0, 1}, 769, 816);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 0, 0, 0}, 329, 376);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 0}, 865, 848);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 0, 1, 0}, 571, 522);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 0, 1, 1}, 318, 271);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 0, 0, 1}, 626, 579);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 1}, 650, 699);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 0, 1, 0}, 693, 644);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 0, 1, 1, 0}, 989, 1004);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 0, 1, 1, 1}, 661, 676);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 1, 0, 0, 0}, 892, 845);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 0, 0, 0, 0}, 773, 820);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 0, 0, 0, 1}, 971, 1018);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 0, 0, 1, 0}, 481, 464);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 1, 0, 0, 1}, 679, 662);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 1, 0, 1, 0}, 262, 311);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 1, 0, 1, 1}, 487, 470);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 1, 1, 0, 0}, 744, 729);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 1, 1, 0, 1}, 816, 769);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 1, 1, 1, 0}, 628, 581);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 1, 1, 1, 1}, 981, 996);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 1, 1, 0, 0}, 320, 369);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 0, 1, 1}, 177, 128);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0}, 309, 260);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 0, 0, 0, 0}, 931, 914);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 1}, 260, 309);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 0, 0}, 739, 722);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 0}, 387, 434);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 0, 0, 0, 1}, 329, 376);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 1, 1, 0, 1}, 646, 695);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 1, 1, 1, 0}, 362, 347);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 1, 1, 1, 1}, 254, 207);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 0, 0, 0, 0}, 278, 295);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 0, 0, 0, 1}, 942, 927);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 0, 0, 1, 0}, 544, 529);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 0, 0, 1, 1}, 778, 827);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 0, 1, 0, 0}, 151, 166);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 0, 1, 0, 1}, 526, 575);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 0, 1, 1, 0}, 722, 739);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 0, 1, 1, 1}, 871, 854);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 1, 0, 0, 0}, 834, 883);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 1, 0, 0, 1}, 880, 833);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 1, 0, 1, 0}, 982, 999);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 1, 0, 1, 1}, 289, 272);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 1, 1, 0, 0}, 763, 714);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 1, 1, 0, 1}, 299, 282);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 1, 1, 1, 0}, 60, 13);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 0, 1, 1, 1, 1}, 767, 718);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 0, 0, 0, 0}, 130, 179);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 0, 0, 0, 1}, 315, 266);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 0, 0, 1, 0}, 891, 842);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 0, 0}, 437, 388);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 0, 0, 1, 1}, 599, 614);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 0, 1}, 150, 167);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 1}, 560, 513);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0}, 398, 447);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0}, 201, 248);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0}, 637, 588);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 0, 0, 1, 0}, 582, 631);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1}, 1000, 985);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 0, 0, 1, 1}, 833, 880);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 0, 0, 1, 1}, 313, 264);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 0, 1, 0, 0}, 314, 267);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 0, 1, 0, 0}, 261, 308);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 0, 1, 0, 1}, 376, 329);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 0, 1, 0, 1}, 588, 637);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 0, 1, 1, 0}, 573, 524);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 0, 1, 1, 1}, 106, 91);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 0, 1, 1, 0}, 911, 958);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 0, 1, 0, 0}, 875, 858);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 0, 1, 0, 1}, 161, 144);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 0, 0, 0}, 934, 919);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 0, 0, 1}, 967, 1014);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 0, 1, 0}, 923, 938);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 0, 1, 1, 1}, 736, 721);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 0, 1, 1}, 147, 162);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 0, 1, 1, 0}, 440, 393);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 1, 0, 0}, 862, 879);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 0, 0, 0}, 520, 569);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{0, 1, 0, 0, 1}, 585, 632);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 0, 1, 1, 0, 1}, 281, 296);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 0, 1, 1, 1}, 50, 3);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 0, 0, 0}, 207, 254);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 0, 0, 1}, 95, 110);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 0, 1, 0}, 861, 876);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 0, 1, 1}, 999, 982);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0}, 600, 617);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0}, 177, 128);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1}, 428, 413);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(sequences, new byte[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1}, 99, 82);
            // Characters begin here in code order, matching the first entry of `sequences`. The
            // first 25 characters (space through '8') go through the same helper as the codes.
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)' ', 626, 579);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'!', 619, 602);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'"', 1014, 967);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'#', 824, 777);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'$', 983, 998);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'%', 603, 618);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'&', 519, 566);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'\'', 643, 690);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'(', 1015, 966);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)')', 124, 77);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'*', 831, 782);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'+', 899, 946);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)',', 801, 784);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'-', 360, 345);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'.', 72, 121);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'/', 898, 947);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'0', 447, 398);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'1', 650, 699);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'2', 484, 469);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'3', 367, 350);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'4', 7, 54);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'5', 441, 392);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'6', 35, 18);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'7', 974, 1023);
            global::MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(characters, (object)'8', 640, 689);
            // The remaining characters, '9' through '~', are appended directly and in ascending
            // order, continuing the position pairing with `sequences`.
            characters.Add('9');
            characters.Add(':');
            characters.Add(';');
            characters.Add('<');
            characters.Add('=');
            characters.Add('>');
            characters.Add('?');
            characters.Add('@');
            characters.Add('A');
            characters.Add('B');
            characters.Add('C');
            characters.Add('D');
            characters.Add('E');
            characters.Add('F');
            characters.Add('G');
            characters.Add('H');
            characters.Add('I');
            characters.Add('J');
            characters.Add('K');
            characters.Add('L');
            characters.Add('M');
            characters.Add('N');
            characters.Add('O');
            characters.Add('P');
            characters.Add('Q');
            characters.Add('R');
            characters.Add('S');
            characters.Add('T');
            characters.Add('U');
            characters.Add('V');
            characters.Add('W');
            characters.Add('X');
            characters.Add('Y');
            characters.Add('Z');
            characters.Add('[');
            characters.Add('\\');
            characters.Add(']');
            characters.Add('^');
            characters.Add('_');
            characters.Add('`');
            characters.Add('a');
            characters.Add('b');
            characters.Add('c');
            characters.Add('d');
            characters.Add('e');
            characters.Add('f');
            characters.Add('g');
            characters.Add('h');
            characters.Add('i');
            characters.Add('j');
            characters.Add('k');
            characters.Add('l');
            characters.Add('m');
            characters.Add('n');
            characters.Add('o');
            characters.Add('p');
            characters.Add('q');
            characters.Add('r');
            characters.Add('s');
            characters.Add('t');
            characters.Add('u');
            characters.Add('v');
            characters.Add('w');
            characters.Add('x');
            characters.Add('y');
            characters.Add('z');
            characters.Add('{');
            characters.Add('|');
            characters.Add('}');
            characters.Add('~');
            // Built only once both lists are filled. Any read of the tables through
            // `GetSequenceCount`, `GetByteSequence` or `GetChar` during its construction therefore
            // sees the complete tables.
            trieCodec = new TrieCodec();
            return initialized;
        }

        /// <summary>
        /// Number of bit codes in the table. It sizes loops that walk positions for both
        /// `GetByteSequence` and `GetChar`.
        /// </summary>
        public static int GetSequenceCount()
        {
            return sequences.Size();
        }

        /// <summary>
        /// Returns the list's own array, not a copy, so writing into the result changes the code
        /// used by later encodes.
        /// </summary>
        public static byte[] GetByteSequence(int _Index)
        {
            return (byte[])sequences.Get(_Index);
        }

        /// <summary>
        /// Character paired with the code at the same position. The unboxing cast requires the
        /// stored element to be a boxed `char`, which is what every entry added above is.
        /// </summary>
        public static char GetChar(int _Index)
        {
            return (char)characters.Get(_Index);
        }

        /// <summary>
        /// Output is the concatenation of each known character's code, packed eight bits per byte
        /// with the first bit in the high position. Input characters not found in the table add no
        /// bits at all, so an empty string, or one made only of such characters, produces no bytes.
        /// </summary>
        public static byte[] EncodeToBytes(string _In)
        {
            // Collects finished bytes in output order.
            ByteBuffer2 wRet = new ByteBuffer2();

            // `wInCount` counts how many bits of `wByte` are filled (0 to 7). `wByte` holds the
            // byte being assembled, and it carries across character boundaries, so one code may
            // span two or three bytes.
            int wInCount = 0;
            byte wByte = 0;
            for(int i = 0; i < _In.Length; i++)
            {
                // Looks up the i-th input character's position in `characters`. A negative result
                // means no match and is skipped below.
                int wIndex = SqlBulkDeleter.FindIndexInList<object, ArrayList>(characters, (object)global::EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(_In, i, 'ͬ', 770), 'Q', 9);
                // The same position indexes `sequences`, which is why the two lists must stay
                // parallel.
                if(wIndex >= 0)
                {
                    byte[] wBytes = (byte[]) sequences.Get(wIndex);
                    // Copies one code bit at a time into the pending byte. For example, the 6-bit
                    // code 0,1,0,1,0,0 starting at `wInCount` 0 sets bit values 64 and 16, leaving
                    // `wByte` 0x50 and `wInCount` 6. The next code's first two bits then fill the
                    // two lowest positions.
                    for(int j = 0; j < wBytes.Length; j++)
                    {
                        if(wBytes[j] == 1)
                        {
                            // A 0 bit needs no action because `wByte` starts at zero after each
                            // flush. The shift amount ranges from 7 down to 0, so the result
                            // always fits in a byte.
                            wByte |= (byte) (((byte) 0x1) << (7 - wInCount));
                        }

                        wInCount++;
                        // Flushes after exactly eight bits and resets both the count and the byte,
                        // so every emitted byte is full.
                        if(wInCount == 8)
                        {
                            wRet.WriteByte(wByte);
                            wByte = 0x0;
                            wInCount = 0;
                        } 
                    }
                }
            }

            // Reached only when the total bit count is not a multiple of 8. With a total that is a
            // multiple of 8, no padding byte is added.
            if(wInCount != 0)
            {
                // Fills the unused low positions with 1 bits. For example, three leftover bits
                // 1,0,1 give 0xA0, and padding the five low positions turns it into 0xBF. No code
                // in the table consists only of 1 bits, so these at most seven 1s are not
                // themselves a complete code from the table.
                for(int i = wInCount; i < 8; i++)
                {
                    wByte |= (byte) (((byte) 0x1) << (7 - i));
                }
                wRet.WriteByte(wByte);
            }

            // Length is the total bit count rounded up to whole bytes. For example, codes
            // totalling 20 bits give 3 bytes.
            return wRet.ToArray();
        }

        /// <summary>
        /// Reverses `EncodeToBytes`: it reads every bit of every byte, high bit first, and hands
        /// the bits received since the last match to the trie. Padding bits at the end that
        /// complete no match are left in `wBi` and discarded.
        /// </summary>
        public static string DecodeToString(byte[] _In)
        {
            // Output buffer. It is passed to every `Decode` call and converted to the result at
            // the end.
            global::MelmeTro.core.j2cs.ByteBuffer wSb = new global::MelmeTro.core.j2cs.ByteBuffer();
            // Holds the bits since the last match, one 0 or 1 value per bit, the same form as the
            // entries in `sequences`.
            ByteBuffer2 wBi = new ByteBuffer2();
            for(int i = 0; i < _In.Length; i++)
            {
                for(int j = 0; j < 8; j++)
                {
                    // Tests bit (7 - j), so j = 0 reads the highest bit first, mirroring the order
                    // in which `EncodeToBytes` wrote them. For example, byte 0x50 yields
                    // 0,1,0,1,0,0,0,0.
                    bool wBi_l = (_In[i] & (((byte) 0x1) << (7 - j))) > 0;

                    if(wBi_l)
                    {
                        wBi.SetInt(1);
                    } 
                    else
                    {
                        wBi.SetInt(0);
                    }

                    // Asked after every single bit with the whole pending prefix, so a code is
                    // recognized as soon as its last bit arrives, without any length being stored
                    // in the data.
                    if(trieCodec.Decode(wBi.ToArray(), wSb))
                    {
                        // A true result starts a new prefix, so the next bit begins the next code.
                        // Without this reset, bits of consecutive codes would run together and
                        // never match again.
                        wBi = new ByteBuffer2();
                    }
                }
            }

            // The `as` cast yields null rather than throwing if the converted value is not a
            // string.
            return ValueConverter.GetValueOr<object>(wSb, 455, 'ǰ') as string;
        }
    }
}
