/*
 * Keeps up to a set number of integer ids in arrival order. Ids are added at the back and removed
 * from the front, but only when the caller names the front id. The array, the count and an
 * unrelated tag value all live in one state object. The limit starts at 128 and can be changed
 * later, but the array only ever grows.
 */
using System;
using System.Linq;
using Community.CsharpSqlite.SQLiteClient;
using MelmeTro.core;
using nsoftware.IPWorksSSH;
using MelmeTro;
using EvdeFen.Sql;
using DataAccess;

namespace DataAccess
{
    internal sealed class BoundedIntStack
    {
        private int capacity;
        public ProfileSettings RemoteAttributes;
        private MelmeTro.ODBC.Remoting.Internals.ODBCDSN.StackState state;

        static BoundedIntStack()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal BoundedIntStack()
        {
            state = new MelmeTro.ODBC.Remoting.Internals.ODBCDSN.StackState();
            this.capacity = 128;
            state.Items = null;
            state.Count = 0;
            state.Tag = 0;
            // Items is sized to the starting limit, so with 128 slots the 129th SetRequestId is
            // refused.
            state.Items = new int[this.capacity];
        }

        public int SetRequestId(int value)
        {
            // Returns 1 without storing anything when full, and 0 after appending at index Count.
            if (state.Count >= this.capacity)
            {
                return 1;
            }
            state.Items[state.Count] = value;
            state.Count = state.Count + 1;
            return 0;
        }

        public int Acknowledge(int value)
        {
            // Only the oldest id can be removed. An empty queue or a different value returns 1 and
            // leaves the contents unchanged. With [5, 7], Acknowledge(7) returns 1, while
            // Acknowledge(5) returns 0 and leaves [7].
            if (state.Count <= 0 || state.Items[0] != value)
            {
                return 1;
            }
            for (int index = 1; index < state.Count; index++)
            {
                state.Items[index - 1] = state.Items[index];
            }
            state.Count = state.Count - 1;
            return 0;
        }

        internal int GetRequestId()
        {
            int result;
            if (state.Count <= 0)
            {
                // -1 marks an empty queue, so a stored id of -1 looks the same as no id.
                return -1;
            }
            result = state.Items[0];
            return result;
        }

        internal bool IsBusy()
        {
            bool result = state.Count == this.capacity;
            return result;
        }

        internal int GetOutstandingCount()
        {
            int result;
            result = state.Count;
            return result;
        }

        internal int GetState()
        {
            int result;
            result = state.Tag;
            return result;
        }

        internal int SetState(int value)
        {
            this.state.Tag = value;
            return 0;
        }

        internal int SetWindowSize(int value)
        {
            this.capacity = value;
            // A larger limit gets a new array holding the first Count items. A smaller limit keeps
            // the existing array, and items already past the new limit stay queued.
            if (value > state.Items.Length)
            {
                int[] grown = new int[value];
                Array.Copy(state.Items, grown, state.Count);
                state.Items = grown;
            }
            int b = 0;
            return b;
        }

        internal sealed class Block
        {
            internal uint[] Words;
            internal byte[] Data;
            internal int Length;
        }

        internal sealed class Chunk
        {
            internal byte[] Bytes;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct Digest
        {
            internal uint[] Values;
        }
    }
}
