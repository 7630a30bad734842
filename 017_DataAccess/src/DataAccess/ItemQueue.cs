using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using MelmeTro;

namespace DataAccess {
    /// <summary>
    /// Wraps one BatchWorker and forwards each call to it; the queue keeps no state of its own.
    /// </summary>
    internal sealed class ItemQueue : MIRORELIterator, IEnumerable<MIRORELItem>, IEnumerable {
        private BatchWorker worker;

        public ItemQueue(FeedContext2 context, string name, MIRORELItem item) {
            worker = (BatchWorker)BatchWorker.Create(context, name, item, null, null, false);
        }

        public ItemQueue(FeedContext2 context, MIRORELOperation operation, MIRORELItem item) {
            worker = (BatchWorker)BatchWorker.Create(context, operation, item, null, null, false);
        }

        public int GetQueueSize() {
            return worker.GetCapacity();
        }

        public void SetQueueSize(int size) {
            worker.SetCapacity(size);
        }

        /// <summary>
        /// The overflow policy is stored as the worker's concurrency setting, so both names refer
        /// to one value.
        /// </summary>
        public int GetOverflowPolicy() {
            return worker.GetConcurrency();
        }

        public void SetOverflowPolicy(int policy) {
            worker.SetConcurrency(policy);
        }

        public int GetTimeout() {
            return worker.GetTimeoutSeconds();
        }

        public void SetTimeout(int timeout) {
            worker.SetTimeoutSeconds(timeout);
        }

        public bool HasNext() {
            return worker.HasPending(-1);
        }

        public bool HasNext(int timeout) {
            return worker.HasPending(timeout);
        }

        public MIRORELItem Next() {
            return (MIRORELItem)worker.CreateWrapper();
        }

        public MIRORELItem Current() {
            return worker.Run() as MIRORELItem;
        }

        public void Push(MIRORELContext context) {
            worker.Run(context);
        }

        /// <summary>
        /// Ending with a null error is the normal finish, and the enumerator's Dispose does the
        /// same.
        /// </summary>
        public void End() {
            worker.HandleError(null);
        }

        public void End(MIRORELException error) {
            worker.HandleError(error);
        }

        public MIRORELItem GetStatus() {
            return worker.CreateItem() as MIRORELItem;
        }

        public bool IsFinished() {
            return worker.IsQueueEmpty();
        }

        public IEnumerator<MIRORELItem> GetEnumerator() {
            // Each enumerator shares this queue's single worker, so reading through one also
            // advances every other enumerator and the Next calls.
            return new ItemEnumerator(worker);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public sealed class ItemEnumerator : IEnumerator<MIRORELItem>, IDisposable, IEnumerator {
            private BatchWorker worker;
            private MIRORELItem current;

            public ItemEnumerator(BatchWorker worker) {
                current = null;
                this.worker = worker;
            }

            /// <summary>
            /// Disposing signals the end with no error, so leaving a foreach early still ends the
            /// worker; an MIRORELException thrown by that call is swallowed so Dispose can't throw.
            /// </summary>
            public void Dispose() {
                try {
                    worker.HandleError(null);
                } catch (MIRORELException) {
                }
            }

            public bool MoveNext() {
                // A timeout of -1 is passed, the same value the parameterless HasNext uses, and
                // current is cleared once nothing is pending.
                if (worker.HasPending(-1)) {
                    current = (MIRORELItem)worker.CreateWrapper();
                    return true;
                }
                current = null;
                return false;
            }

            public void Reset() {
                // Reset is never supported; an enumerator can't be rewound, so the loop has to run
                // again on a fresh enumerator from GetEnumerator.
                throw new MIRORELException(ResponseParser.DecodeStringFromTable(1, 851936048, 'Ð'), ResponseParser.DecodeStringAlternate(7, 333537285, '¡'));
            }

            public MIRORELItem Current {
                get {
                    return current;
                }
            }

            object IEnumerator.Current {
                get {
                    return current;
                }
            }
        }

        internal sealed class QueryParameter2 {
            internal string name;
            internal DbType dbType;
            internal bool isNullable;
            internal string sourceColumn;
            internal ParameterDirection direction;
            internal DataRowVersion sourceVersion;
            internal byte precision;
            internal int size;
            internal bool isOutput;

            internal QueryParameter2() {
            }
        }
    }
}
