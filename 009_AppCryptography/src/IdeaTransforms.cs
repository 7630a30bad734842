/*
 * Holder classes group SlotValue and KeyRegister fields, byte-array buffers and bit-stream state,
 * alongside two block transforms that each own a 52-entry UInt16 round-key array. Each transform
 * passes the IV, 8, 8, mode, padding and feedback size to its base class, then fills its round
 * keys from the key and sets cue and cuf. Every ProcessBlock call hands cuh and those round keys
 * to FxR.T. The two transforms differ in their base class and in which FxR routine fills the keys.
 */
using System;

namespace App.Cryptography
{
/// <summary>
/// Each slot is created with its holder, so a new holder has no null SlotValue; the other SlotValue
/// and KeyRegister holders below work the same way.
/// </summary>
internal sealed class SlotTriple {
public SlotValue FirstSlot = new SlotValue();
public SlotValue SecondSlot = new SlotValue();
public SlotValue ThirdSlot = new SlotValue();
}

internal sealed class SlotQuad {
public SlotValue FirstSlot = new SlotValue();
public SlotValue SecondSlot = new SlotValue();
public SlotValue ThirdSlot = new SlotValue();
public SlotValue FourthSlot = new SlotValue();
}

internal sealed class RegisterQuad {
public SlotValue FirstRegister = new SlotValue();
public SlotValue SecondRegister = new SlotValue();
public SlotValue ThirdRegister = new SlotValue();
public SlotValue FourthRegister = new SlotValue();
}

internal sealed class CounterQuad {
public SlotValue FirstCounter = new SlotValue();
public SlotValue SecondCounter = new SlotValue();
public SlotValue ThirdCounter = new SlotValue();
public SlotValue FourthCounter = new SlotValue();
}

internal sealed class KeyPair {
public KeyRegister LeftKey = new KeyRegister();
public KeyRegister RightKey = new KeyRegister();
}

internal sealed class KeyQuintet {
public KeyRegister FirstKey = new KeyRegister();
public KeyRegister SecondKey = new KeyRegister();
public KeyRegister ThirdKey = new KeyRegister();
public KeyRegister FourthKey = new KeyRegister();
public KeyRegister FifthKey = new KeyRegister();
}

internal sealed class KeyBank {
public KeyRegister FirstBankKey = new KeyRegister();
public KeyRegister SecondBankKey = new KeyRegister();
public KeyRegister ThirdBankKey = new KeyRegister();
public KeyRegister FourthBankKey = new KeyRegister();
public KeyRegister FifthBankKey = new KeyRegister();
}

internal sealed class KeyTriple {
public KeyRegister FirstTripleKey = new KeyRegister();
public KeyRegister SecondTripleKey = new KeyRegister();
public KeyRegister ThirdTripleKey = new KeyRegister();
}

internal sealed class KeyHolder {
public KeyTriple KeyTripleHolder = new KeyTriple();
public KeyRegister HolderKey = new KeyRegister();
}

/// <summary>
/// Unlike the holders above, these buffers start null and are not allocated here.
/// </summary>
internal sealed class BufferSet {
public byte[] FirstBuffer = null;
public byte[] SecondBuffer = null;
public byte[] ThirdBuffer = null;
public byte[] FourthBuffer = null;
}

/// <summary>
/// Two defaults are not zero: isFinal starts true and lastIndex starts at -1, while every array
/// starts null.
/// </summary>
internal sealed class BitStreamState {
public byte[] InputBuffer = null;
public byte[] OutputBuffer = null;
public byte[] WorkBuffer = null;
public byte[] TailBuffer = null;
public uint blockCounter = 0;
public int bitPosition = 0;
public bool isFinal = true;
public ulong lowWord = 0;
public ulong highWord = 0;
public ulong[] lowWords = null;
public ulong[] highWords = null;
public byte[] pendingBytes = null;
public uint[] stateWords = null;
public int bufferOffset = 0;
public int lastIndex = -1;
}

internal sealed class IdeaDecryptor : BlockTransform2 {
// Round Keys
private UInt16[] roundKeys = new UInt16[52] ;

/// <summary>
/// The round keys are filled once here from key via FxR.m and reused unchanged for every block.
/// </summary>
internal IdeaDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize)
: base(iv, 8, 8, mode, padding, feedbackSize) {
FxR.m(key, roundKeys);
this.cue = true;
this.cuf = true;
}

/// <summary>
/// roundKeys is only read here, so every block uses the array built in the constructor.
/// </summary>
protected override void ProcessBlock() {
FxR.T(this.cuh, roundKeys);
}
}

internal sealed class IdeaEncryptor : FeedbackTransformBase {
// Round Keys
private UInt16[] roundKeys = new UInt16[52] ;

internal IdeaEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize)
: base(iv, 8, 8, mode, padding, feedbackSize) {
// For CFB and OFB the keys are filled by FxR.m, the same call the decryptor makes; every other
// mode uses FxR.w.
if ((this.p == System.Security.Cryptography.CipherMode.CFB) || (this.p == System.Security.Cryptography.CipherMode.OFB)) {
FxR.m(key, roundKeys);
} else {
FxR.w(key, roundKeys);
}
this.cue = true;
this.cuf = true;
}

protected override void ProcessBlock() {
FxR.T(this.cuh, roundKeys);
}
}
}
