/*
 * Lists schema names and returns one schema as a string, looked up by its name.
 */
using System;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    public interface ISchemaDefinition
    {
        JavaArrayList<String> ListSchemas();
        String GetSchema(String schemaName);
    }
}
