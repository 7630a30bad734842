/*
 * Offers one read/write lock interface over two back ends chosen at construction. With ModeFile it
 * forwards to a FileLock on the given path, so other processes are excluded too. With any other
 * mode it uses an in-memory lock, preferring a recursive ReaderWriterLockSlim and falling back to
 * ReaderWriterLock if creating that one throws. Every call checks the mode and which in-memory
 * lock exists, and each release must match an acquire of the same kind.
 */
namespace App.Messaging {

    /// <summary>
    /// ロック
    /// </summary>
    internal class HybridLock
    {

        public const int ModeMemory = 0;
        public const int ModeFile = 1;

        private int lockMethod;
        private FileLock prwLock;

        private System.Threading.ReaderWriterLock rwLock = null;
        private System.Threading.ReaderWriterLockSlim rwLock2 = null;

        /// <summary>
        /// Memory mode with no path.
        /// </summary>
        public HybridLock() : this(ModeMemory, null)
        {

        }

        public HybridLock(int lockMethod, string prwLockPath)
        {
            this.lockMethod = lockMethod;
            if (this.lockMethod == ModeFile)
            {
                prwLock = new FileLock(prwLockPath);
            }
            else
            {
                try
                {
                    rwLock2_new();
                }
                catch
                {
                    // Reached only when ReaderWriterLockSlim cannot be created, so exactly one of
                    // rwLock2 and rwLock is set in memory mode.
                    rwLock = new System.Threading.ReaderWriterLock();
                }
            }
        }

        public void AcquireRead()
        {
            AcquireRead(1000);
        }

        /// <summary>
        /// Enter and Exit are the write lock with the default 1000 ms timeout.
        /// </summary>
        public void Enter()
        {
            AcquireWrite();
        }

        public void Exit()
        {
            ReleaseWrite();
        }

        public void AcquireRead(int timeout)
        {
            if (this.lockMethod == ModeFile)
            {
                prwLock.AcquireReader(timeout);
            }
            else
            {
                // The timeout reaches only the file lock and the fallback lock;
                // ReaderWriterLockSlim.EnterReadLock waits without a limit.
                if (rwLock2 != null)
                {
                    rwLock2.EnterReadLock();
                }
                else
                {
                    rwLock.AcquireReaderLock(timeout);
                }
            }
        }

        public void ReleaseRead()
        {
            if (this.lockMethod == ModeFile)
            {
                prwLock.ReleaseReader();
            }
            else
            {
                if (rwLock2 != null)
                {
                    rwLock2.ExitReadLock();
                }
                else
                {
                    rwLock.ReleaseReaderLock();
                }
            }
        }

        public void AcquireWrite()
        {
            AcquireWrite(1000);
        }

        public void AcquireWrite(int timeout)
        {
            if (this.lockMethod == ModeFile)
            {
                prwLock.AcquireWriter(timeout);
            }
            else
            {
                if (rwLock2 != null)
                {
                    rwLock2.EnterWriteLock();
                }
                else
                {
                    rwLock.AcquireWriterLock(timeout);
                }
            }
        }

        public void ReleaseWrite()
        {
            if (this.lockMethod == ModeFile)
            {
                prwLock.ReleaseWriter();
            }
            else
            {
                if (rwLock2 != null)
                {
                    rwLock2.ExitWriteLock();
                }
                else
                {
                    rwLock.ReleaseWriterLock();
                }
            }
        }

        public MirorelException GetLastError()
        {
            return null;
        }

        public void WriteMarker()
        {
            // Has no effect in memory mode; in file mode it needs the write lock to be held.
            if (this.lockMethod == ModeFile)
            {
                prwLock.WriteMarker();
            }
        }

        private void rwLock2_new()
        {
            // SupportsRecursion lets the same thread enter the lock again, for example take the
            // read lock twice, as long as it exits as many times.
            rwLock2 = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);
        }

    }
}
