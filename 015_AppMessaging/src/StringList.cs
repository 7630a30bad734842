using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// A growable list whose items are a text and a number; an item added as text has the number
	/// 0, one added as a number has no text. Get(i) reads the text, GetNumber(i) the number; Append
	/// adds text, SetText sets it, AppendNumber adds a number, Append(text, number) adds both;
	/// SetSize(n) sets the count (new items are empty), SetNumber(i, n) sets a number; IndexOf finds
	/// a text, RemoveAt removes an item, Clear clears, Size counts.
	/// </summary>
	internal class StringList
	{
		private readonly List<string> texts = new List<string>();
		private readonly List<int> numbers = new List<int>();

		public int Size()
		{
			return texts.Count;
		}

		public string Get(int index)
		{
			return texts[index];
		}

		public int GetNumber(int index)
		{
			return numbers[index];
		}

		public void Append(string text)
		{
			Append(text, 0);
		}

		public void AppendNumber(int number)
		{
			Append(null, number);
		}

		public void Append(string text, int number)
		{
			texts.Add(text);
			numbers.Add(number);
		}

		public void SetText(int index, string text)
		{
			texts[index] = text;
		}

		public void SetNumber(int index, int number)
		{
			numbers[index] = number;
		}

		/// <summary>
		/// Sets the count: items past it are dropped, new ones are empty.
		/// </summary>
		public void SetSize(int count)
		{
			if (count < texts.Count)
			{
				texts.RemoveRange(count, texts.Count - count);
				numbers.RemoveRange(count, numbers.Count - count);
			}
			while (texts.Count < count)
			{
				texts.Add(null);
				numbers.Add(0);
			}
		}

		/// <summary>
		/// The index of the first item with this text, or -1.
		/// </summary>
		public int IndexOf(string text)
		{
			return texts.IndexOf(text);
		}

		public void RemoveAt(int index)
		{
			texts.RemoveAt(index);
			numbers.RemoveAt(index);
		}

		public void Clear()
		{
			texts.Clear();
			numbers.Clear();
		}
	}
}
