/*
 * Binary min-heap of HuffmanNode ordered by Weight, stored in Nodes with the children of i at 2i+1
 * and 2i+2. The constructor adds one leaf for each nonzero frequency and throws code 132 when
 * fewer than two exist, which HuffmanEncoder catches. ExtractMin and Insert both keep the heap
 * order.
 */
using System;

namespace App.Messaging
{
	internal sealed class NodeHeap
	{
		internal HuffmanNode[] Nodes;
		public int Count = 0;
		/// <summary>
		/// The weight given to a child slot beyond Count, so such a slot never compares as smaller.
		/// </summary>
		public static int InfiniteWeight = 50000000;
		private void Heapify(int index)
		{
			int leftWeight = (2 * index + 1 < this.Count) ? this.Nodes[2 * index + 1].Weight : NodeHeap.InfiniteWeight;
			int rightWeight = (2 * index + 2 < this.Count) ? this.Nodes[2 * index + 2].Weight : NodeHeap.InfiniteWeight;
			int smallest = index;
			if (leftWeight < this.Nodes[index].Weight)
			{
				smallest = 2 * index + 1;
			}
			if (rightWeight < this.Nodes[smallest].Weight)
			{
				smallest = 2 * index + 2;
			}
			// Swaps the smaller child up and continues downward until the node is no heavier than
			// its children.
			if (smallest != index)
			{
				HuffmanNode node = this.Nodes[index];
				this.Nodes[index] = this.Nodes[smallest];
				this.Nodes[smallest] = node;
				this.Heapify(smallest);
			}
		}
		public NodeHeap(short[] frequencies, int capacity)
		{
			this.Nodes = new HuffmanNode[capacity];
			this.Count = 0;
			for (int symbol = 0; symbol < frequencies.Length; symbol++)
			{
				if (frequencies[symbol] != 0)
				{
					this.Nodes[this.Count++] = new HuffmanNode((int)frequencies[symbol], symbol);
				}
			}
			if (this.Count < 2)
			{
				throw new MailException(132, "Trivial heap exception.");
			}
			// Heapifies from the last parent back to the root, building the heap in place.
			for (int index = this.Count / 2 - 1; index >= 0; index--)
			{
				this.Heapify(index);
			}
		}
		public HuffmanNode ExtractMin()
		{
			if (this.Count < 1)
			{
				throw new MailException(199, "extract attempted of empty heap");
			}
			HuffmanNode result = this.Nodes[0];
			this.Nodes[0] = this.Nodes[this.Count - 1];
			this.Count--;
			this.Heapify(0);
			return result;
		}
		public void Insert(HuffmanNode node)
		{
			// Capacity equals the number of frequencies, and each Insert follows two ExtractMin
			// calls, which keeps the heap within bounds.
			if (this.Count == this.Nodes.Length)
			{
				throw new MailException(199, "heap too large");
			}
			this.Count++;
			int index;
			// Sifts the new node up from the end, moving heavier parents down.
			for (index = this.Count - 1; index > 0 && this.Nodes[(index - 1) / 2].Weight > node.Weight; index = (index - 1) / 2)
			{
				this.Nodes[index] = this.Nodes[(index - 1) / 2];
			}
			this.Nodes[index] = node;
		}
	}
}
