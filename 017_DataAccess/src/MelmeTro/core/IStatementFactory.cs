/*
 * Contract for building a statement on a connection from SQL text and an integer command type.
 */
using System;
using EvdeFen;

namespace MelmeTro.core
{
    internal interface IStatementFactory
    {
        EvdeFenStatement Create(EvdeFenConnection dataConnection, int commandType, String sql);
    }
}
