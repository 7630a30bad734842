/*
 * Array-backed binary min-heap of Huffman nodes keyed by weight. The constructor adds one leaf per
 * nonzero frequency, using its index as the symbol, then heapifies bottom-up; Pop removes the
 * lightest node and Push inserts one, both keeping Count as the size of the live prefix of Nodes.
 */
using System;

namespace DataAccess
{
	internal sealed class MinHeap
	{
		/// <summary>
		/// Children past Count read as SentinelWeight so they lose every comparison; the node swaps
		/// with its lighter child and recurses until no child is lighter.
		/// </summary>
		private void SiftDown(int index)
		{
			int leftIndex = 2 * index + 1;
			int rightIndex = 2 * index + 2;
			int leftWeight = (leftIndex < this.Count) ? this.Nodes[leftIndex].Weight : MinHeap.SentinelWeight;
			int rightWeight = (rightIndex < this.Count) ? this.Nodes[rightIndex].Weight : MinHeap.SentinelWeight;
			int smallest = index;
			if (leftWeight < this.Nodes[index].Weight)
			{
				smallest = leftIndex;
			}
			if (rightWeight < this.Nodes[smallest].Weight)
			{
				smallest = rightIndex;
			}
			if (smallest != index)
			{
				object obj = this.Nodes[index];
				this.Nodes[index] = this.Nodes[smallest];
				this.Nodes[smallest] = (HuffmanNode)obj;
				this.SiftDown(smallest);
			}
		}

		public MinHeap(short[] frequencies, int capacity)
		{
			this.Nodes = new HuffmanNode[capacity];
			this.Count = 0;
			int i = 0;
			while (i < frequencies.Length)
			{
				bool flag = frequencies[i] != 0;
				if (flag)
				{
					this.Nodes[this.Count++] = new HuffmanNode((int)frequencies[i], i);
				}
				i++;
			}
			// Fewer than two nonzero frequencies leaves no pair to merge, so construction fails.
			bool flag2 = this.Count < 2;
			if (flag2)
			{
				throw new AppException(132, TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyPair), 6, 1094133599));
			}
			// Indices from Count/2-1 down to 0 are the nodes with children; with 5 leaves, sifting
			// starts at index 1.
			for (int j = this.Count / 2 - 1; j >= 0; j--)
			{
				this.SiftDown(j);
			}
		}

		public HuffmanNode Pop()
		{
			if (this.Count < 1)
			{
				throw new AppException(199, ResponseParser.DecodeStringFromTable(0, 851931461, '½'));
			}
			HuffmanNode result = this.Nodes[0];
			this.Nodes[0] = this.Nodes[this.Count - 1];
			this.Count--;
			this.SiftDown(0);
			return result;
		}

		public void Push(HuffmanNode node)
		{
			bool flag = this.Count == this.Nodes.Length;
			if (flag)
			{
				throw new AppException(199, StringResolver.DecodeString(1L, null, 994091563, 3));
			}
			// Heavier parents shift down into the hole until the new node's slot is found; equal
			// weights stop the climb.
			int index = ++this.Count - 1;
			while (index > 0 && this.Nodes[(index - 1) / 2].Weight > node.Weight)
			{
				this.Nodes[index] = this.Nodes[(index - 1) / 2];
				index = (index - 1) / 2;
			}
			this.Nodes[index] = node;
		}

		public int Count = 0;

		internal HuffmanNode[] Nodes;

		public static int SentinelWeight = 50000000;
	}
}
