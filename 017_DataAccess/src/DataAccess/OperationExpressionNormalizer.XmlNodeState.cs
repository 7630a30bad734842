using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
namespace DataAccess
{
	internal sealed partial class OperationExpressionNormalizer
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct XmlNodeState
		{
			internal bool Found;

			internal MIRORELXmlNode Node;
		}
	}
}
