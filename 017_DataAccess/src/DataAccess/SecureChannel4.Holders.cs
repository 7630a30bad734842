using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using MelmeTro.core.j2cs;
namespace DataAccess
{
	internal sealed partial class SecureChannel4
	{
		internal sealed class TransformState
		{
			internal MelmeTro.core.ITransformEvents Events;
			internal EvdeFen.Sql.IResultSet Results;
			internal object[] Values;
			internal int Index;

			internal TransformState()
			{
			}
		}
	}
}
