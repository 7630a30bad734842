using System;

namespace App.Messaging
{
	/// <summary>Returns the element that occurs most often in the attribute array (the first of them on a tie).</summary>
	internal class ArrayModeFormatter : ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the element that occurs most often in the attribute array (the first of them on a tie).'><ns prefix=Array name=http://schemas.example/formatters/array /><output desc='The element.'/></mirorel:info>";
		}

		public string GetValue(string[] values, string[] args)
		{
			string mode = null;
			int best = 0;
			foreach (string element in values)
			{
				int count = 0;
				foreach (string other in values)
				{
					if (string.Equals(element, other))
					{
						count++;
					}
				}
				if (count > best)
				{
					best = count;
					mode = element;
				}
			}
			return mode;
		}
	}
}
