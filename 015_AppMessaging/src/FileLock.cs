/*
 * Guards a resource across threads and processes by pairing an in-process ReaderWriterLock with an
 * open handle on a lock file. Readers open the file for reading with read sharing, so readers in
 * several processes can hold it together. A writer opens it for writing with no sharing, which
 * fails while any other handle on the file is open. Inside one process all readers share one file
 * stream, opened by the first reader and closed by the last, and counted in lockCount under
 * syncObj. Each acquire takes the in-process lock first and then polls for the file handle.
 */
using System.Threading;

namespace App.Messaging
{
    internal sealed class FileLock
    {

        private string requestLockFilePath;
        private int lockCount;
        private System.IO.FileStream lockFileStream = null;
        private ReaderWriterLock rwLock = null;
        private object syncObj = new object();

        public FileLock(string requestLockFilePath)
        {
            lockCount = 0;
            // A relative name is placed under the system temp folder, so every process passing the
            // same name meets the same file; the file is created empty if missing so that the
            // later opens with FileMode.Open can succeed.
            if (System.IO.Path.IsPathRooted(requestLockFilePath))
            {
                this.requestLockFilePath = requestLockFilePath;
            }
            else
            {
                this.requestLockFilePath = StringUtil.CombinePath(System.IO.Path.GetTempPath(), requestLockFilePath);
            }
            rwLock = new System.Threading.ReaderWriterLock();
            if (!StringUtil.FileExists(this.requestLockFilePath))
            {
                System.IO.File.Create(this.requestLockFilePath).Close();
            }
        }

        public void AcquireReader(int timeout)
        {
            // The in-process lock and the file wait each get the full timeout, so with 1000 ms a
            // call can block for up to about 2000 ms.
            rwLock.AcquireReaderLock(timeout);
            lock (syncObj)
            {
                // Only the first reader in this process opens the file; later readers just add to
                // the count.
                if (lockCount > 0)
                {
                    lockCount++;
                    return;
                }
                // Retries every 20 milliseconds until the timeout; the in-process lock is released
                // if this then throws.
                long endTime = Clock.CurrentTimeMillis() + (long)timeout;
                while (endTime > Clock.CurrentTimeMillis())
                {
                    try
                    {
                        lockFileStream = new System.IO.FileStream(requestLockFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                    }
                    catch (System.IO.IOException)
                    {
                        PlatformUtils.WaitWithTimeout(syncObj, 20);
                    }
                    if (lockFileStream != null)
                    {
                        break;
                    }
                }
                if (lockFileStream == null)
                {
                    rwLock.ReleaseReaderLock();
                    throw new MirorelException("ProcessReaderWriterLock", "This operation returned because the timeout period expired.");
                }
                lockCount++;
            }
        }

        public void ReleaseReader()
        {
            rwLock.ReleaseReaderLock();
            lock (syncObj)
            {
                // When the count is 1, or already 0, the shared stream is closed and the count
                // reset to 0, which frees the file for writers in other processes.
                if (lockCount > 1)
                {
                    lockCount--;
                    return;
                }
                if (lockFileStream != null)
                {
                    lockFileStream.Close();
                    lockFileStream = null;
                }
                lockCount = 0;
            }
        }

        public void AcquireWriter(int timeout)
        {
            rwLock.AcquireWriterLock(timeout);
            long endTime = Clock.CurrentTimeMillis() + (long)timeout;
            while (endTime > Clock.CurrentTimeMillis())
            {
                try
                {
                    // FileShare.None makes this open throw an IOException while any reader or
                    // writer elsewhere holds the file, and that exception drives the retry.
                    lockFileStream = new System.IO.FileStream(requestLockFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Write, System.IO.FileShare.None);
                }
                catch (System.IO.IOException)
                {
                    lock (syncObj)
                    {
                        PlatformUtils.WaitWithTimeout(syncObj, 20);
                    }
                }
                if (lockFileStream != null)
                {
                    break;
                }
            }
            if (lockFileStream == null)
            {
                rwLock.ReleaseWriterLock();
                throw new MirorelException("ProcessReaderWriterLock", "This operation returned because the timeout period expired.");
            }
        }

        public void ReleaseWriter()
        {
            // The in-process lock is released before the check, so a call with no writer stream
            // still frees that lock before throwing.
            rwLock.ReleaseWriterLock();
            if (lockFileStream != null)
            {
                lockFileStream.Close();
                lockFileStream = null;
            }
            else
            {
                throw new MirorelException("ProcessReaderWriterLock", "This operation was invalid since there's no write lock.");
            }
        }

        public void WriteMarker()
        {
            if (lockFileStream != null && lockFileStream.CanWrite)
            {
                // Writes one 0xff byte at offset 0; this needs the stream opened by AcquireWriter,
                // since a reader's stream cannot write.
                lockFileStream.Seek(0, System.IO.SeekOrigin.Begin);
                lockFileStream.WriteByte(0xff);
            }
            else
            {
                throw new MirorelException("ProcessReaderWriterLock", "This operation was invalid since there's no write lock.");
            }
        }

    }
}
