using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// A growable list whose items are a text and a number; an item added as text has the number
	/// 0, one added as a number has no text. u(i)/Get reads the text, N(i)/x(i) the number; y/Append
	/// adds or sets text, O adds a number, u(text, number) adds both; c(n) sets the count (new
	/// items are empty), c(i, n) sets a number; H finds a text, k removes an item, v clears, j/Size
	/// count.
	/// </summary>
	internal class StringList
	{
		private readonly List<string> texts = new List<string>();
		private readonly List<int> numbers = new List<int>();

		public int j()
		{
			return texts.Count;
		}

		public int Size()
		{
			return j();
		}

		public string u(int index)
		{
			return texts[index];
		}

		public string Get(int index)
		{
			return u(index);
		}

		public int N(int index)
		{
			return numbers[index];
		}

		public int x(int index)
		{
			return N(index);
		}

		public void y(string text)
		{
			u(text, 0);
		}

		public void Append(string text)
		{
			y(text);
		}

		public void O(int number)
		{
			u(null, number);
		}

		public void u(string text, int number)
		{
			texts.Add(text);
			numbers.Add(number);
		}

		public void y(int index, string text)
		{
			texts[index] = text;
		}

		public void c(int index, int number)
		{
			numbers[index] = number;
		}

		/// <summary>
		/// Sets the count: items past it are dropped, new ones are empty.
		/// </summary>
		public void c(int count)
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
		public int H(string text)
		{
			return texts.IndexOf(text);
		}

		public void k(int index)
		{
			texts.RemoveAt(index);
			numbers.RemoveAt(index);
		}

		public void v()
		{
			texts.Clear();
			numbers.Clear();
		}
	}
}
