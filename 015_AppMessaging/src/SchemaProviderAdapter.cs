/*
 * Adapts an optional schema definition to the name-mapper interface. It forwards schema listing
 * and name lookup, and gives empty results when no definition was given.
 */
using System;
using System.Data.CData.DrabeDex;

namespace App.Messaging {

  internal class SchemaProviderAdapter : INameMapper
  {
    private ISchemaDefinition schemaDefinition;

    public SchemaProviderAdapter( ISchemaDefinition schemaDefinition)
    {
      this.schemaDefinition = schemaDefinition;
    }

    /// <summary>
    /// Provide the schema list.
    /// </summary>
    /// <returns>Schema list.</returns>
    public ItemList<string> ListSchemaNames() {
      // A null definition yields a fresh empty list rather than null.
      if (this.schemaDefinition == null) {
        return new ItemList<string>();
      }
      return new ItemList<string>(this.schemaDefinition.ListSchemas());
    }

    /// <summary>
    /// Provide the schema.
    /// </summary>
    /// <param name="schemaKey">Schema key.</param>
    /// <returns>Schema.</returns>
    public String MapName(String schemaKey) {
      // With no definition, every key maps to null.
      if (this.schemaDefinition == null) {
        return null;
      }
      return this.schemaDefinition.GetSchema(schemaKey);
    }
  }
}
