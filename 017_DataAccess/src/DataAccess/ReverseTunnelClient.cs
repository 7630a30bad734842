using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace DataAccess
{
	/// <summary>
	/// The gateway's reverse SSH tunnel (DaemonManager): logs in to the SSH server and has it forward
	/// each exposed service's remote port to the service's local host and port, over SSH.NET.
	/// </summary>
	internal sealed class ReverseTunnelClient
	{
		private readonly TraceDaemonLogger logger;

		private readonly Dictionary<int, ForwardedPortRemote> forwards = new Dictionary<int, ForwardedPortRemote>();

		private readonly Dictionary<string, string> settings = new Dictionary<string, string>();

		private string host;

		private int port = 22;

		private string user;

		private string password;

		private int timeout;

		private PrivateKeyFile key;

		private string identity;

		private bool verbose;

		private SshClient client;

		public ReverseTunnelClient(TraceDaemonLogger logger)
		{
			this.logger = logger;
		}

		public void SetSSHHost(string value)
		{
			host = value;
		}

		public void SetSSHPort(int value)
		{
			port = value;
		}

		public void SetSSHUser(string value)
		{
			user = value;
		}

		public void SetSSHPassword(string value)
		{
			password = value;
		}

		// In seconds; 0 keeps the library's default.
		public void SetTimeout(int value)
		{
			timeout = value;
		}

		// A "name=value" setting, kept by name.
		public string Config(string setting)
		{
			int index = setting.IndexOf('=');
			if (index > 0)
			{
				settings[setting.Substring(0, index).Trim()] = setting.Substring(index + 1).Trim();
			}
			return "";
		}

		// The client key: the store is a key file, or the key's text itself.
		public void SetSSHCert(int storeType, string store, string storePassword, string subject)
		{
			key = File.Exists(store) ? new PrivateKeyFile(store, storePassword)
				: new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(store)), storePassword);
		}

		// The store as bytes, as a Certificate gives it (ESSLFilter.SetSSLCert takes both forms).
		public void SetSSHCert(int storeType, byte[] store, string storePassword, string subject)
		{
			SetSSHCert(storeType, Encoding.UTF8.GetString(store), storePassword, subject);
		}

		// The server's host key fingerprint (MD5 hex or SHA256 base64, as ssh prints them); empty accepts any key.
		public void SetIdentity(string fingerprint)
		{
			identity = fingerprint;
		}

		public void SetOption(bool value)
		{
			verbose = value;
		}

		public void Connect()
		{
			List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
			if (key != null)
			{
				methods.Add(new PrivateKeyAuthenticationMethod(user, key));
			}
			if (!string.IsNullOrEmpty(password))
			{
				methods.Add(new PasswordAuthenticationMethod(user, password));
			}
			Renci.SshNet.ConnectionInfo info = new Renci.SshNet.ConnectionInfo(host, port, user, methods.ToArray());
			if (timeout > 0)
			{
				info.Timeout = TimeSpan.FromSeconds(timeout);
			}
			client = new SshClient(info);
			client.HostKeyReceived += CheckHostKey;
			client.Connect();
		}

		private void CheckHostKey(object sender, HostKeyEventArgs e)
		{
			string expected = identity == null ? "" : identity.Trim();
			if (expected.StartsWith("SHA256:", StringComparison.Ordinal))
			{
				expected = expected.Substring(7);
			}
			else if (expected.StartsWith("MD5:", StringComparison.OrdinalIgnoreCase))
			{
				expected = expected.Substring(4);
			}
			e.CanTrust = expected.Length == 0 || expected == e.FingerPrintSHA256.TrimEnd('=')
				|| string.Equals(expected, e.FingerPrintMD5, StringComparison.OrdinalIgnoreCase);
		}

		public bool IsRunning()
		{
			return client != null && client.IsConnected;
		}

		// The SSH server listens on remotePort and hands each connection to localHost:localPort here.
		public void AddForward(int remotePort, string localHost, int localPort)
		{
			ForwardedPortRemote forward = new ForwardedPortRemote((uint)remotePort, localHost, (uint)localPort);
			forward.RequestReceived += (sender, e) =>
			{
				if (verbose)
				{
					logger.Log(3, "SSH", "Forwarding " + e.OriginatorHost + ":" + e.OriginatorPort + " from port " + remotePort + " to " + localHost + ":" + localPort);
				}
			};
			forward.Exception += (sender, e) => logger.Log(0, "SSH", "Port " + remotePort + ": " + e.Exception.Message);
			client.AddForwardedPort(forward);
			forward.Start();
			forwards[remotePort] = forward;
		}

		public void RemoveForward(int remotePort)
		{
			ForwardedPortRemote forward;
			if (forwards.TryGetValue(remotePort, out forward))
			{
				forwards.Remove(remotePort);
				forward.Stop();
				client.RemoveForwardedPort(forward);
			}
		}

		public void Disconnect()
		{
			if (client != null)
			{
				forwards.Clear();
				client.Disconnect();
				client.Dispose();
				client = null;
			}
		}
	}
}
