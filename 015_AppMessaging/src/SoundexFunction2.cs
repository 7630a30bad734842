/*
 * Computes a four-character Soundex code for one string: the first character in uppercase, then up
 * to three digits from the consonants after it, padded with zeros. Describe returns the function's
 * signature and parameter help as markup text. Evaluate does the encoding in one pass over the
 * uppercased input.
 */
using System;

namespace App.Messaging
{
    internal class SoundexFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='SOUNDEX(character_expression)' desc='Returns the four-character Soundex code, based on how the string sounds when spoken.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='character_expression' desc='The alphanumeric expression of character data.' req=true /><output desc='The four-character Soundex code.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            if (args.Length != 1)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must set one parameter.", Array.Empty<object>());
            }
            // A null or empty argument yields "0000", with no leading letter.
            if (args[0] == null)
            {
                return "0000";
            }
            if (args[0] != null && args[0].Length == 0)
            {
                return "0000";
            }
            args[0] = args[0].ToUpper();
            string code;
            // The first character is kept as it is, even if it is a vowel or not a letter. Its
            // digit is still worked out below so that it sets prev, which is why "PF" gives
            // "P000".
            char first = args[0][0];
            code = first.ToString();
            // Vowels, H, W, Y and non-letters add no digit and are skipped. Adjacent letters with
            // the same code are merged, also across H and W, so "BB" yields "B000".
            char prev = '\0';
            // The loop stops as soon as the code holds four characters. For "ROBERT": R sets prev
            // to 6, O resets it, B adds 1, E resets it, R adds 6 and T adds 3, giving "R163".
            for (int i = 0; i < args[0].Length && code.Length < 4; i++)
            {
                int before = code.Length;
                switch (args[0][i])
                {
                    case 'B':
                    case 'F':
                    case 'P':
                    case 'V':
                        code += "1";
                        break;
                    case 'C':
                    case 'G':
                    case 'J':
                    case 'K':
                    case 'Q':
                    case 'S':
                    case 'X':
                    case 'Z':
                        code += "2";
                        break;
                    case 'D':
                    case 'T':
                        code = string.Concat(code, 3);
                        break;
                    case 'L':
                        code = string.Concat(code, 4);
                        break;
                    case 'M':
                    case 'N':
                        code = string.Concat(code, 5);
                        break;
                    case 'R':
                        code = string.Concat(code, 6);
                        break;
                }
                if (code.Length > before)
                {
                    char d = code[code.Length - 1];
                    // The digit for position zero is dropped because that letter already leads the
                    // code.
                    if (i == 0 || d == prev)
                    {
                        code = code.Substring(0, before);
                    }
                    prev = d;
                }
                else if ("AEIOUY".IndexOf(args[0][i]) >= 0)
                {
                    // A vowel or Y resets prev, so the same digit after it counts again: "BAB"
                    // gives "B100".
                    prev = '0';
                }
            }
            // Short codes are padded with zeros, so "LEE" becomes "L000".
            while (code.Length < 4)
            {
                code += "0";
            }
            return code;
        }
    }
}
