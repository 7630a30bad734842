/*
 * Sets up a block cipher with 8-byte blocks and 16- or 24-byte keys. It hands encryption and
 * decryption to the triple-DES transform classes, passing its current mode, padding and feedback
 * size. It checks each 8-byte part of a key when the key is set. Its static helpers act only when
 * the XOR of their two codes equals a fixed value.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DataAccess
{
    internal class BlockCipherAlgorithm : DesAlgorithm
    {
        public BlockCipherAlgorithm()
        {
            // Key sizes run from 128 to 192 bits in 64-bit steps, so only 16- and 24-byte keys are
            // legal.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 192, 64) };
            KeySizeValue = 128;
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            return new TripleDesDecryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new TripleDesEncryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
        }

        public override void SetKeyBytes(byte[] key)
        {
            base.SetKeyBytes(key);
            // A 16-byte key gets its parts at offsets 0 and 8 checked, and a 24-byte key also gets
            // the part at 16.
            ValidateKey(KeyValue, 0);
            ValidateKey(KeyValue, 8);
            if (KeyValue.Length == 24)
            {
                ValidateKey(KeyValue, 16);
            }
        }

        /// <summary>
        /// The regex match runs only when code1 XOR code2 is 39; any other pair returns false
        /// without matching.
        /// </summary>
        internal static bool IsPatternMatch<T0, T1>(T0 input, T1 pattern, short code1, short code2) where T0 : class where T1 : class
        {
            if ((code1 ^ code2) == 39)
            {
                return Regex.IsMatch((string)(object)input, (string)(object)pattern);
            }
            return false;
        }

        internal static decimal NegateDecimal(decimal value, char code1, char code2)
        {
            if ((code1 ^ code2) == 91)
            {
                return -value;
            }
            return default(decimal);
        }

        internal static DialogResult ShowDialogResult<T0>(T0 dialog, char code1, short code2) where T0 : CommonDialog
        {
            if ((code2 ^ code1) == 78)
            {
                return dialog.ShowDialog();
            }
            return DialogResult.None;
        }
    }
}
