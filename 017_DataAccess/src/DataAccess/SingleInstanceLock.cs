/*
 * Coordinates processes through named wait handles whose names start from a file name: two
 * mutexes, a manual-reset event created signaled, and a semaphore whose initial and maximum counts
 * are both MaxCount. Acquire takes the name mutex, then the count mutex, then a semaphore slot.
 * Release returns a slot while holding the count mutex. WaitForSignal keeps the name mutex on
 * success, so CloseNameMutex is meant to follow it. If construction fails, IsReady stays false and
 * every public method does nothing.
 */
using System;
using System.Threading;
namespace DataAccess
{
	internal sealed class SingleInstanceLock
	{
		private static int MaxCount;

		private Mutex nameMutex;

		private Mutex countMutex;

		private ReportWriter2.LockEntry entry = new ReportWriter2.LockEntry();

		static SingleInstanceLock()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// This is set before any instance exists, so each semaphore the constructor creates
			// starts with all slots free.
			MaxCount = int.MaxValue;
		}

		public SingleInstanceLock(string name)
		{
			try
			{
				string baseName = MelmeTro.core.Utilities.GetFileNameNoExt(name);
				nameMutex = new Mutex(false, QueryPreparationStatement.ConcatenateValues<string, string>(baseName, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MySqlIDialect), 5, 1094166112), 51, 37));
				entry.Signal = new EventWaitHandle(true, EventResetMode.ManualReset, QueryPreparationStatement.ConcatenateValues<string, string>(baseName, MelmeTro.core.ConnectionOption.DecodeString(12, 1116022325, 1), 297, 319));
				countMutex = new Mutex(false, QueryPreparationStatement.ConcatenateValues<string, string>(baseName, DaemonDataSourceFactory.ResolveName('\u000C', 0, 1485129836, typeof(ConnectionSettings13)), 44, 58));
				entry.Gate = new Semaphore(MaxCount, MaxCount, QueryPreparationStatement.ConcatenateValues<string, string>(baseName, ReturnValueCommand.DecodeTableEntry(1079458171, 3, 7, 7L), 367, 377));
				entry.Name = name;
				entry.IsReady = true;
			}
			catch
			{
				// A failure at any step clears every handle, including ones already created, so
				// later calls see IsReady false and skip all waits.
				nameMutex = null;
				entry.Signal = null;
				countMutex = null;
				entry.Gate = null;
				entry.IsReady = false;
			}
		}

		public void Acquire(int timeout)
		{
			if (entry.IsReady)
			{
				// This runs before the try, so a timeout here throws while nothing is held and
				// nothing needs releasing.
				Wait(nameMutex, timeout);
				try
				{
					// A timeout of -1 waits without limit.
					Wait(countMutex, -1);
					try
					{
						Wait(entry.Gate, timeout);
						AddressResolver.WaitForHandle<EventWaitHandle>(entry.Signal, 835, 882);
					}
					finally
					{
						TypeMappingProvider.ReleaseMutex<Mutex>(countMutex, 81, 18);
					}
				}
				finally
				{
					nameMutex.ReleaseMutex();
				}
			}
		}

		public void Release()
		{
			if (entry.IsReady)
			{
				Wait(countMutex, -1);
				try
				{
					int num = ProtocolWriter.ReleaseSemaphore<Semaphore>(entry.Gate, 'ȴ', 'Ⱦ');
					if (num == MaxCount - 1)
					{
						EqualityFormulaRewriter.TrySignal<EventWaitHandle>(entry.Signal, 784, 'ͧ');
					}
				}
				finally
				{
					countMutex.ReleaseMutex();
				}
			}
		}

		public void WaitForSignal(int timeout)
		{
			if (entry.IsReady)
			{
				Wait(nameMutex, timeout);
				try
				{
					// On success the name mutex stays held for the caller. Only a failed wait
					// releases it before rethrowing.
					Wait(entry.Signal, timeout);
				}
				catch
				{
					nameMutex.ReleaseMutex();
					throw;
				}
			}
		}

		public void CloseNameMutex()
		{
			if (entry.IsReady)
			{
				TypeMappingProvider.ReleaseMutex<Mutex>(nameMutex, 790, 853);
			}
		}

		public void Cleanup()
		{
		}

		private static void Wait(WaitHandle handle, int timeout)
		{
			// A false result, such as a timeout, becomes an ApplicationException, so no caller
			// goes on without the handle.
			if (!ElgamalCipher.WaitForHandle<WaitHandle>(handle, timeout, 191, 'Ì'))
			{
				throw new ApplicationException(ResponseParser.DecodeStringFromTable(4, 851954312, '\u001F'));
			}
		}
	}
}
