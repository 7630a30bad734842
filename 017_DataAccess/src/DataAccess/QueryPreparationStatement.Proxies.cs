using System;
using MelmeTro;
using MelmeTro.core;
using EvdeFen.Sql;
using EvdeFen.Functions;
using MelmeTro.core.j2cs;
using TDS.Core;

using execmodel;
namespace DataAccess
{
	sealed partial class QueryPreparationStatement
	{
        internal static string ConcatenateValues<T0, T1>(T0 a, T1 b, int key1, int key2) where T0 : class where T1 : class
        {
            return string.Concat((string)(object)a, (string)(object)b);
        }
	}
}
