using System;

namespace App.Messaging
{
	/** Tells whether a value starts with a prefix */
	internal class StartsWithEvaluator : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(prefix[, truevalue, falsevalue])]' desc='Returns truevalue when the attribute value starts with the prefix, and falsevalue otherwise.'><ns prefix=String         name=http://schemas.example/formatters/string /><input name='prefix' desc='The prefix to look for.' required='true' /><input name='truevalue' desc='The value returned on a match.' default='true' /><input name='falsevalue' desc='The value returned otherwise.' default='false' /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			if (args.Length < 1 || args.Length > 3)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "You must set one to three parameters.");
			}
			bool match = args[0] != null && value.StartsWith(args[0], StringComparison.Ordinal);
			if (match)
			{
				return args.Length > 1 ? args[1] : "true";
			}
			return args.Length > 2 ? args[2] : "false";
		}
    }
}
