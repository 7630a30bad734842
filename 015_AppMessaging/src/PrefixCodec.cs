/*
 * Converts text made of the printable characters from space to tilde into a packed bit stream and
 * back. Two parallel static lists, filled once by Initialize through the static field initializer,
 * pair each character with a pattern of 0 and 1 values at the same index. Encode looks up each
 * character's pattern and packs its bits into bytes, most significant bit first, then pads the
 * last byte with ones. Decode unpacks bytes in the same bit order and passes the growing bit
 * sequence, together with the output text buffer, to the shared matcher. Both directions depend on
 * the two lists staying aligned by index.
 */
namespace App.Messaging;

internal sealed class PrefixCodec
{
    /// <summary>
    /// Bit patterns, one for each entry of chars at the same index. Each element is a byte array
    /// that holds only 0 and 1 values, and the arrays differ in length.
    /// </summary>
    static ObjectList codes;
    /// <summary>
    /// Characters matched to codes by position. Encode searches this list, so a character that is
    /// absent from it has no pattern.
    /// </summary>
    static ObjectList chars;

    /// <summary>
    /// Created once in Initialize and reused by every Decode call. Decode hands it the bits read so
    /// far and the output buffer.
    /// </summary>
    static PrefixMatcher matcher;

    /// <summary>
    /// Running Initialize from the field initializer fills the tables before any static member
    /// reads them. The flag is set before the lists are built, so a later explicit call returns at
    /// once instead of adding a second set of entries.
    /// </summary>
    private static bool initialized = Initialize();
    /// <summary>
    /// Always returns true. Entry n of codes and entry n of chars form one pair, and both blocks
    /// add 95 entries. Any insertion or removal in one block must be made at the same position in
    /// the other, or every later character would get the wrong pattern.
    /// </summary>
    internal static bool Initialize() {
        if (initialized) return initialized;
        initialized = true;

        codes = new ObjectList();
        chars = new ObjectList();

        codes.Add(new byte[]{0,1,0,1,0,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,0,0,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,0,0,1});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,0,1,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,0,0,1});
        codes.Add(new byte[]{0,1,0,1,0,1});
        codes.Add(new byte[]{1,1,1,1,1,0,0,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,0,1,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,0,1,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,0,1,1});
        codes.Add(new byte[]{1,1,1,1,1,0,0,1});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,0,1,1});
        codes.Add(new byte[]{1,1,1,1,1,0,1,0});
        codes.Add(new byte[]{0,1,0,1,1,0});
        codes.Add(new byte[]{0,1,0,1,1,1});
        codes.Add(new byte[]{0,1,1,0,0,0});
        codes.Add(new byte[]{0,0,0,0,0});
        codes.Add(new byte[]{0,0,0,0,1});
        codes.Add(new byte[]{0,0,0,1,0});
        codes.Add(new byte[]{0,1,1,0,0,1});
        codes.Add(new byte[]{0,1,1,0,1,0});
        codes.Add(new byte[]{0,1,1,0,1,1});
        codes.Add(new byte[]{0,1,1,1,0,0});
        codes.Add(new byte[]{0,1,1,1,0,1});
        codes.Add(new byte[]{0,1,1,1,1,0});
        codes.Add(new byte[]{0,1,1,1,1,1});
        codes.Add(new byte[]{1,0,1,1,1,0,0});
        codes.Add(new byte[]{1,1,1,1,1,0,1,1});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,1,1,1,0,0});
        codes.Add(new byte[]{1,0,0,0,0,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,0,1,1});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,0,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,0,1,0});
        codes.Add(new byte[]{1,0,0,0,0,1});
        codes.Add(new byte[]{1,0,1,1,1,0,1});
        codes.Add(new byte[]{1,0,1,1,1,1,0});
        codes.Add(new byte[]{1,0,1,1,1,1,1});
        codes.Add(new byte[]{1,1,0,0,0,0,0});
        codes.Add(new byte[]{1,1,0,0,0,0,1});
        codes.Add(new byte[]{1,1,0,0,0,1,0});
        codes.Add(new byte[]{1,1,0,0,0,1,1});
        codes.Add(new byte[]{1,1,0,0,1,0,0});
        codes.Add(new byte[]{1,1,0,0,1,0,1});
        codes.Add(new byte[]{1,1,0,0,1,1,0});
        codes.Add(new byte[]{1,1,0,0,1,1,1});
        codes.Add(new byte[]{1,1,0,1,0,0,0});
        codes.Add(new byte[]{1,1,0,1,0,0,1});
        codes.Add(new byte[]{1,1,0,1,0,1,0});
        codes.Add(new byte[]{1,1,0,1,0,1,1});
        codes.Add(new byte[]{1,1,0,1,1,0,0});
        codes.Add(new byte[]{1,1,0,1,1,0,1});
        codes.Add(new byte[]{1,1,0,1,1,1,0});
        codes.Add(new byte[]{1,1,0,1,1,1,1});
        codes.Add(new byte[]{1,1,1,0,0,0,0});
        codes.Add(new byte[]{1,1,1,0,0,0,1});
        codes.Add(new byte[]{1,1,1,0,0,1,0});
        codes.Add(new byte[]{1,1,1,1,1,1,0,0});
        codes.Add(new byte[]{1,1,1,0,0,1,1});
        codes.Add(new byte[]{1,1,1,1,1,1,0,1});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,0,1,1});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,0,0,0,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,1,0,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,1,1,0,0});
        codes.Add(new byte[]{1,0,0,0,1,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,1,1,1,0,1});
        codes.Add(new byte[]{0,0,0,1,1});
        codes.Add(new byte[]{1,0,0,0,1,1});
        codes.Add(new byte[]{0,0,1,0,0});
        codes.Add(new byte[]{1,0,0,1,0,0});
        codes.Add(new byte[]{0,0,1,0,1});
        codes.Add(new byte[]{1,0,0,1,0,1});
        codes.Add(new byte[]{1,0,0,1,1,0});
        codes.Add(new byte[]{1,0,0,1,1,1});
        codes.Add(new byte[]{0,0,1,1,0});
        codes.Add(new byte[]{1,1,1,0,1,0,0});
        codes.Add(new byte[]{1,1,1,0,1,0,1});
        codes.Add(new byte[]{1,0,1,0,0,0});
        codes.Add(new byte[]{1,0,1,0,0,1});
        codes.Add(new byte[]{1,0,1,0,1,0});
        codes.Add(new byte[]{0,0,1,1,1});
        codes.Add(new byte[]{1,0,1,0,1,1});
        codes.Add(new byte[]{1,1,1,0,1,1,0});
        codes.Add(new byte[]{1,0,1,1,0,0});
        codes.Add(new byte[]{0,1,0,0,0});
        codes.Add(new byte[]{0,1,0,0,1});
        codes.Add(new byte[]{1,0,1,1,0,1});
        codes.Add(new byte[]{1,1,1,0,1,1,1});
        codes.Add(new byte[]{1,1,1,1,0,0,0});
        codes.Add(new byte[]{1,1,1,1,0,0,1});
        codes.Add(new byte[]{1,1,1,1,0,1,0});
        codes.Add(new byte[]{1,1,1,1,0,1,1});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,1,1,1,1,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,0,0});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,1,1,0,1});
        codes.Add(new byte[]{1,1,1,1,1,1,1,1,1,1,1,0,1});

        chars.Add((char)' ');
        chars.Add((char)'!');
        chars.Add((char)'"');
        chars.Add((char)'#');
        chars.Add((char)'$');
        chars.Add((char)'%');
        chars.Add((char)'&');
        chars.Add((char)'\'');
        chars.Add((char)'(');
        chars.Add((char)')');
        chars.Add((char)'*');
        chars.Add((char)'+');
        chars.Add((char)',');
        chars.Add((char)'-');
        chars.Add((char)'.');
        chars.Add((char)'/');
        chars.Add((char)'0');
        chars.Add((char)'1');
        chars.Add((char)'2');
        chars.Add((char)'3');
        chars.Add((char)'4');
        chars.Add((char)'5');
        chars.Add((char)'6');
        chars.Add((char)'7');
        chars.Add((char)'8');
        chars.Add((char)'9');
        chars.Add((char)':');
        chars.Add((char)';');
        chars.Add((char)'<');
        chars.Add((char)'=');
        chars.Add((char)'>');
        chars.Add((char)'?');
        chars.Add((char)'@');
        chars.Add((char)'A');
        chars.Add((char)'B');
        chars.Add((char)'C');
        chars.Add((char)'D');
        chars.Add((char)'E');
        chars.Add((char)'F');
        chars.Add((char)'G');
        chars.Add((char)'H');
        chars.Add((char)'I');
        chars.Add((char)'J');
        chars.Add((char)'K');
        chars.Add((char)'L');
        chars.Add((char)'M');
        chars.Add((char)'N');
        chars.Add((char)'O');
        chars.Add((char)'P');
        chars.Add((char)'Q');
        chars.Add((char)'R');
        chars.Add((char)'S');
        chars.Add((char)'T');
        chars.Add((char)'U');
        chars.Add((char)'V');
        chars.Add((char)'W');
        chars.Add((char)'X');
        chars.Add((char)'Y');
        chars.Add((char)'Z');
        chars.Add((char)'[');
        chars.Add((char)'\\');
        chars.Add((char)']');
        chars.Add((char)'^');
        chars.Add((char)'_');
        chars.Add((char)'`');
        chars.Add((char)'a');
        chars.Add((char)'b');
        chars.Add((char)'c');
        chars.Add((char)'d');
        chars.Add((char)'e');
        chars.Add((char)'f');
        chars.Add((char)'g');
        chars.Add((char)'h');
        chars.Add((char)'i');
        chars.Add((char)'j');
        chars.Add((char)'k');
        chars.Add((char)'l');
        chars.Add((char)'m');
        chars.Add((char)'n');
        chars.Add((char)'o');
        chars.Add((char)'p');
        chars.Add((char)'q');
        chars.Add((char)'r');
        chars.Add((char)'s');
        chars.Add((char)'t');
        chars.Add((char)'u');
        chars.Add((char)'v');
        chars.Add((char)'w');
        chars.Add((char)'x');
        chars.Add((char)'y');
        chars.Add((char)'z');
        chars.Add((char)'{');
        chars.Add((char)'|');
        chars.Add((char)'}');
        chars.Add((char)'~');

        matcher = new PrefixMatcher();

        return initialized;
    }
    /// <summary>
    /// Also equals the number of characters, because both lists are filled to the same length.
    /// </summary>
    public static int CodeCount() {
        return codes.Size();
    }
    /// <summary>
    /// e indexes codes directly. GetChar with the same e gives the character that the pattern
    /// stands for.
    /// </summary>
    public static byte[] GetCode(int e) {
        return (byte[])(codes.Get(e));
    }
    public static char GetChar(int e) {
        return (char)(chars.Get(e));
    }
    /// <summary>
    /// Builds the output one byte at a time from the concatenated patterns, so a character's bits
    /// can span a byte boundary. An empty string appends no bytes.
    /// </summary>
    public static byte[] Encode(string e) {
        ByteBuffer4 g = new ByteBuffer4();
        // i counts the bits already placed in the current byte k and runs from 0 to 7; k holds the
        // byte under construction.
        int i = 0;
        byte k = 0;

        for (int l = 0; l < e.Length; l++) {
            // When IndexOf gives a negative index, the character contributes no bits and is
            // silently left out of the result.
            int n = chars.IndexOf(e[l]);
            if (n >= 0) {
                byte[] o = (byte[])(codes.Get(n));
                foreach (byte u in o) {
                    if (u == 1) {
                        // 7 - i binds tighter than the shift, so the first bit of a byte lands in
                        // the top bit (0x80) and the eighth lands in the lowest. A 0 needs no
                        // action because k starts at zero after every flush.
                        k = (byte)(k | (1 << 7 - i));
                    }
                    i++;
                    // A full byte is flushed and the counters reset, so the next pattern bit
                    // starts a new byte.
                    if (i == 8) {
                        g.AppendByte(k);
                        k = 0;
                        i = 0;
                    }
                }
            }
        }
        // Fills the unused low bits of a partial final byte with ones. For example, a five-bit
        // pattern 00000 leaves i at 5 and k at 0; the loop then sets the bits for r = 5, 6 and 7,
        // giving 0x07. Input whose bits fill whole bytes gets no padding.
        if (i != 0) {
            for (int r = i; r < 8; r++) {
                k = (byte)(k | (1 << 7 - r));
            }
            g.AppendByte(k);
        }

        return g.ToArray();
    }
    /// <summary>
    /// Reads each byte from its top bit down, the same order in which Encode writes them.
    /// </summary>
    public static string Decode(byte[] e) {
        TextBuffer2 g = new TextBuffer2();
        // i collects the bits of the current sequence as 0 or 1 values, stored with AppendInt.
        ByteBuffer4 i = new ByteBuffer4();

        for (int k = 0; k < e.Length; k++) {
            for (int l = 0; l < 8; l++) {
                if ((e[k] & (1 << 7 - l)) > 0) {
                    i.AppendInt(1);
                } else {
                    i.AppendInt(0);
                }
                // After every bit, the matcher receives a fresh array of all bits collected since
                // the last reset, along with the shared text buffer g. When it returns true,
                // collection restarts empty and the next bit begins a new sequence. Bits still in
                // i when the input ends are dropped.
                if (matcher.v(i.ToArray(), g)) {
                    i = new ByteBuffer4();
                }
            }
        }
        // An empty input array runs no iterations, so the result is whatever g holds when newly
        // created.
        return g.ToString();
    }
}
