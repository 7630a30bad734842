/*
 * Declares a contract that lists schema names and returns one schema's text by name.
 */
using System.Data.CData.DrabeDex;
using EvdeFen.Sql;
using System.Collections.Generic;
using nsoftware.Sys.Internal.Public;

namespace System.Data.CData.DrabeDex
{
    public interface ISchemaDefinition
    {
        List<string> ListSchemas();
        string GetSchema(string schemaName);
    }
}
