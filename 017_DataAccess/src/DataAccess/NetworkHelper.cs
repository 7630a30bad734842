/*
 * Static helpers that wrap framework calls for array copying, the current thread, DNS lookups,
 * dictionary access, socket endpoint details and creating an object from a type. The methods share
 * no state. ResolveAddressText builds on ResolveAddress, and GetKeyEnumerator passes its keys to
 * ToEnumerator. The socket readers return 0 or a fixed string when the socket or its endpoint is
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DataAccess
{
	internal sealed class NetworkHelper
	{
		public static void CopyBytes(byte[] a, int b, byte[] c, int d, int e)
		{
			Array.Copy(a, b, c, d, e);
		}

		public static Thread GetThread()
		{
			return Thread.CurrentThread;
		}

		public static void PulseAll(object a)
		{
			SignalWaitFilter.SignalWaiters<object>(a, 512, 'ș');
		}

		public static void Wait(object a, int b)
		{
			MelmeTro.core.PageProvider.MonitorWait<object>(a, b, 665, 'ʈ');
		}

		public static string GetString()
		{
			return QueryExecutor4.GetHostNameSafe(857, 814) as string;
		}

		public static bool IsIPv6(IPAddress a)
		{
			return a.AddressFamily == AddressFamily.InterNetworkV6;
		}

		/// <summary>
		/// Walks the host's DNS address list in order and returns the first match. When b is true
		/// it looks for an IPv6 address, and when b is false it takes any address that is not IPv6.
		/// </summary>
		public static IPAddress ResolveAddress(string a, bool b)
		{
			IPAddress[] addressList;
			try
			{
				addressList = Dns.GetHostEntry(a).AddressList;
			}
			catch (Exception e)
			{
				// Any failure of the lookup, such as an unknown host, is thrown again as a
				// ProtocolException that wraps the original exception.
				throw new ProtocolException(e);
			}

			for (int i = 0; i < addressList.Length; i++)
			{
				if (b && IsIPv6(addressList[i]) || !b && !IsIPv6(addressList[i]))
				{
					return addressList[i];
				}
			}

			// This point is reached only when no address of the requested family exists. The
			// message text includes the host name a.
			throw new ProtocolException(0, ReturnValueCommand.DecodeTableEntry(1079389916, 11, 1, 5L) + (b ? MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0011', 278925553) : DaemonDataSourceFactory.ResolveName('w', 2, 1485112601, typeof(PlugOperandColumnList))) + ResponseParser.DecodeStringAlternate(4, 333540368, '¢') + a + TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock13), 2, 1094186479));
		}

		public static string ResolveAddressText(string a, bool b)
		{
			return ResolveAddress(a, b).ToString();
		}

		public static string[] ResolveAddresses(string a)
		{
			string[] addresses;
			try
			{
				IPAddress[] addressList = Dns.GetHostEntry(a).AddressList;
				// An empty address list still gives a one-element array holding a fixed string, so
				// the caller always gets at least one entry.
				if (addressList.Length <= 0)
				{
					addresses = new string[] { ResponseParser.DecodeStringAlternate(6, 333513044, '¼') };
				}
				else
				{
					addresses = new string[addressList.Length];
					for (int i = 0; i < addressList.Length; i++)
					{
						addresses[i] = addressList[i].ToString();
					}
				}
			}
			catch (Exception)
			{
				// A failed lookup is not thrown. It is reported as a one-element array holding a
				// fixed string.
				addresses = new string[1];
				addresses[0] = ResponseParser.DecodeStringAlternate(8, 333513050, 'é');
			}

			return addresses;
		}

		public static object GetValue(IDictionary a, object b)
		{
			return a[b];
		}

		public static void SetValue(IDictionary a, object b, object c)
		{
			a[b] = c;
		}

		public static IEnumerator GetKeyEnumerator(IDictionary a)
		{
			// For a JavaHashtable, the keys come from the table that CloneTable returns, not from
			// a itself.
			if (a is MelmeTro.core.j2cs.JavaHashtable)
			{
				a = (IDictionary)nsoftware.IPWorks.DefaultEXMLwEvents.CloneTable<Hashtable>((MelmeTro.core.j2cs.JavaHashtable)a, 584, 564);
			}

			return ToEnumerator(a.Keys);
		}

		public static IEnumerator ToEnumerator(ICollection a)
		{
			return a.GetEnumerator();
		}

		public static int GetCount(IDictionary a)
		{
			return a.Count;
		}

		public static int GetPort(Socket a)
		{
			int port;
			if (a != null)
			{
				// Returns 0 both for a null socket and for a socket with no local endpoint, for
				// example one that is not yet bound or connected.
				if (a.LocalEndPoint == null)
				{
					port = 0;
				}
				else
				{
					// The cast requires the local endpoint to be an IPEndPoint.
					port = ((IPEndPoint)a.LocalEndPoint).Port;
				}
			}
			else
			{
				port = 0;
			}

			return port;
		}

		public static string GetAddressText(Socket a)
		{
			string hostName;
			if (a != null)
			{
				if (a.LocalEndPoint == null)
				{
					hostName = ResponseParser.DecodeStringAlternate(2, 333513040, '¨');
				}
				else
				{
					hostName = ((IPEndPoint)a.LocalEndPoint).Address.ToString();
				}
			}
			else
			{
				hostName = ResponseParser.DecodeStringAlternate(6, 333513044, 'ý');
			}

			return hostName;
		}

		/// <summary>
		/// Remote-side counterpart of GetAddressText. Unlike that method, the null-socket case and
		/// the no-remote-endpoint case both return the same fixed string.
		/// </summary>
		public static string GetAddressLabel(Socket a)
		{
			string hostName;
			if (a != null)
			{
				if (a.RemoteEndPoint == null)
				{
					hostName = ResponseParser.DecodeStringAlternate(4, 333513046, 'H');
				}
				else
				{
					hostName = ((IPEndPoint)a.RemoteEndPoint).Address.ToString();
				}
			}
			else
			{
				hostName = ResponseParser.DecodeStringAlternate(4, 333513046, 'H');
			}

			return hostName;
		}

		public static int GetEndpointPort(Socket a)
		{
			int port;
			if (a != null)
			{
				if (a.RemoteEndPoint == null)
				{
					port = 0;
				}
				else
				{
					port = ((IPEndPoint)a.RemoteEndPoint).Port;
				}
			}
			else
			{
				port = 0;
			}

			return port;
		}

		/// <summary>
		/// Uses the type's public parameterless constructor, so a type without one makes this
		/// throw.
		/// </summary>
		public static object ResolveType(Type a)
		{
			return Activator.CreateInstance(a);
		}
	}
}
