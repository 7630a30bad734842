/*
 * Tests whether a string starts with a prefix by delegating to a shared StartsWithEvaluator.
 */
using System;

namespace App.Messaging
{
    internal class StartsWithFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='STARTSWITH(character_expression, character_prefix)' desc='Returns 1 if character_expression starts with character_prefix; otherwise, 0.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='character_expression' desc='The character expression.' req='true'/><input name='character_prefix' desc='The character prefix to search for.' req='true'/><output desc='Returns 1 if character_expression starts with character_prefix; otherwise, 0.' xs:type='int'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly two arguments are required: the string and the prefix.
            if (args.Length != 2)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Two parameters are required.", Array.Empty<object>());
            }
            // The evaluator gets the string as its value. As options it gets the prefix, then "1"
            // and "0", the two results the descriptor lists for a match and for no match.
            return startsWithEvaluator.Format(args[0], new string[]
            {
                args[1],
                "1",
                "0"
            });
        }

        /// <summary>
        /// A single static evaluator serves all calls.
        /// </summary>
        private static StartsWithEvaluator startsWithEvaluator = new StartsWithEvaluator();
    }
}
