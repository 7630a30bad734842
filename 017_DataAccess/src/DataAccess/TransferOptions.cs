/*
 * Holds transfer switches, with keep-alive and block mode on and compression off, plus a nested
 * TransferSettings record of block size, retries, timeout, remote host, mode, flags and an
 * ITftpEvents handler.
 */
using System;
using Microsoft.VisualBasic;
using MelmeTro.core;
using nsoftware.core;

namespace DataAccess
{
	internal sealed class TransferOptions
	{
		public bool KeepAlive = true;
		public bool UseBlockMode = true;
		public bool CompressData = false;

		internal sealed class TransferSettings
		{
			internal int BlockSize;
			internal bool Enabled;
			internal int RetryCount;
			internal ITftpEvents Events;
			internal string RemoteHost;
			internal int Timeout;
			internal int MaxRetries;
			internal int Mode;
			internal int Flags;
		}
	}
}
