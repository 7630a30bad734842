namespace DataAccess
{
	/// <summary>
	/// Binary min-heap in an array: children of slot i sit at 2i+1 and 2i+2, parent at (i-1)/2.
	/// </summary>
	sealed class MinHeap2
	{
		public static int Threshold = 50000000;
        internal HuffmanNode2[] Nodes;
        public int Count = 0;

        //Priority queue where the lowest value as top. While adding seperate our items, available at the root node 0.
        public MinHeap2(short[] a, int b)
        {
            // The capacity b must cover every nonzero count plus later merges, or Enqueue throws.
            Nodes = new HuffmanNode2[b];
            Count = 0;

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != 0)
                    Nodes[Count++] = new HuffmanNode2(a[i], i);
            }

            // Fewer than two nonzero symbols leave nothing to merge into a tree.
            if (Count < 2) throw new ProtocolException(132, TDS.Core.TDS_Token.DecodeCachedString(typeof(CertificateHolder2), 3, 1094133594));

            // Heapify runs bottom-up from the last parent, e.g. Count 7 starts at slot 2.
            for (int i = Count / 2 - 1; i >= 0; i--)
                SiftDown(i);
        }

        private void SiftDown(int a)
        {
            int smallest, left, right;
            object swap;

            // A missing child takes Threshold so it never wins against a real weight below it.
            left = (2 * a + 1 < Count ? Nodes[2 * a + 1].Weight : Threshold);
            right = (2 * a + 2 < Count ? Nodes[2 * a + 2].Weight : Threshold);

            smallest = a;
            if (left < Nodes[smallest].Weight)
                smallest = 2 * a + 1;
            if (right < Nodes[smallest].Weight)
                smallest = 2 * a + 2;

            if (smallest != a)
            {
                swap = Nodes[a];
                Nodes[a] = Nodes[smallest];
                Nodes[smallest] = swap as HuffmanNode2;
                SiftDown(smallest);
            }
        }

        //Get the top item from queue, remove it and adjust priority queue
        public HuffmanNode2 Dequeue()
        {
            object a;

            if (Count < 1) throw new ProtocolException(199, ResponseParser.DecodeStringFromTable(2, 851931463, '\u0080'));

            a = Nodes[0];
            // The last node fills the root before Count drops, then sinks to its place.
            Nodes[0] = Nodes[Count - 1];
            Count--;
            SiftDown(0);
            return a as HuffmanNode2;
        }

        //Add an item to the queue. Usually add some huffman childeren
        //together in a new one and put it back on queue.
        public void Enqueue(HuffmanNode2 a)
        {
            int i;
            if (Count == Nodes.Length) throw new ProtocolException(199, StringResolver.DecodeString(15L, null, 994091562, 2));

            Count++;
            // Parents heavier than the new node move down until its slot is found; equal weights
            // stay above.
            for (i = Count - 1; i > 0 && Nodes[(i - 1) / 2].Weight > a.Weight; i = (i - 1) / 2)
                Nodes[i] = Nodes[(i - 1) / 2];
            Nodes[i] = a;
        }
	}
}
