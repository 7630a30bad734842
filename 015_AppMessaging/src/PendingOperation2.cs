/*
 * Holds at most one deferred event for a ProxySocketClient: each Schedule method stores a pending
 * code and its arguments, overwriting anything not yet flushed. Flush takes the owner's sync root
 * lock, clears the code, calls the matching client method and pulses waiters on that same object,
 * while IsIdle reports whether nothing awaits dispatch.
 */
using App.Messaging;

namespace App.Messaging {
	internal sealed class PendingOperation2
	{
		/// <summary>
		/// Pending codes, matching the numbers Flush switches on; 0 means nothing is pending.
		/// </summary>
		private const int PendingStatusMessage = 2;
		private const int PendingCertificate = 3;
		private const int PendingConnected = 4;
		private const int PendingDisconnected = 5;
		private const int PendingSslSuccess = 6;
		private const int PendingLogMessage = 7;
		private const int PendingSslComplete = 8;

		private ProxySocketClient client;
		private object syncRoot;

		private int pending;
		private MailException eventInfo;
		private string logMessage;
		private object firstArgument;
		private object secondArgument;
		private byte[] certificateData;
		private string certificateSubject;
		private string certificateIssuer;
		private string statusText;
		/// <summary>
		/// The handler receives this same array object, so a value it stores there is visible to
		/// whoever called ScheduleFile.
		/// </summary>
		private bool[] acceptResult;
	
		internal PendingOperation2(ProxySocketClient owner)
		{
			client = owner;
			// Flush locks and pulses the owner's sync root, the object the client itself uses.
			this.syncRoot = owner.SyncRoot;
		}

		internal void ScheduleOpen(MailException info)
		{
			pending = 4;
			eventInfo = info;
		}

		internal void ScheduleSend(string message, MailException info)
		{
			pending = 7;
			logMessage = message;
			eventInfo = info;
		}

		internal void ScheduleFinish(MailException info)
		{
			pending = 5;
			eventInfo = info;
		}

		internal void ScheduleFile(byte[] data, string subject, string issuer, string status, bool[] accept)
		{
			pending = 3;
			certificateData = data;
			certificateSubject = subject;
			certificateIssuer = issuer;
			statusText = status;
			acceptResult = accept;
		}

		internal void ScheduleLabel(string status)
		{
			pending = 2;
			statusText = status;
		}

		internal void ScheduleRespond(MailException info, object first, object second)
		{
			pending = 6;
			eventInfo = info;
			firstArgument = first;
			this.secondArgument = second;
		}

		internal void ScheduleAbort(MailException info)
		{
			pending = 8;
			eventInfo = info;
			// The abort event carries no extra arguments, so earlier ones are cleared.
			firstArgument = null;
			this.secondArgument = null;
		}

		internal void Flush()
		{
			lock (this.syncRoot)
			{
				int current = pending;
				// Clearing before dispatch means an event scheduled from inside a handler on this
				// thread stays pending for the next Flush instead of being wiped.
				pending = 0;
				// A code with no case, including 0, calls nothing but still pulses waiters.
				switch (current)
				{
				case 2:
					client.RaiseStatusMessage(statusText);
					break;
				case 3:
					client.RaiseCertificateValidation(certificateData, certificateSubject, certificateIssuer, statusText, acceptResult);
					break;
				case 6:
					client.OnSslSuccess(eventInfo, firstArgument, this.secondArgument);
					break;
				case 8:
					client.OnSslHandshakeComplete(eventInfo);
					break;
				case 4:
					client.OnConnected(eventInfo);
					break;
				case 7:
					client.RaiseLogMessage(logMessage, eventInfo);
					break;
				case 5:
					client.OnDisconnected(eventInfo);
					break;
				}
				PlatformUtils.PulseAllWaiters(this.syncRoot);
			}
		}

		internal bool IsIdle()
		{
			return pending == 0;
		}
	}
}
