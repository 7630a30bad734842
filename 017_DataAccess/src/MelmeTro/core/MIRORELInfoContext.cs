/*
 * Builds a list of items, one per name, for what a data connection offers. The sources are added
 * in a fixed order: schemas from the schema definition, then profiles from the profile manager,
 * then script files in the classic working directory (or the connection location). Last come the
 * core engine's script names, added only when the include-scripts option is set. Names matched by
 * IsSystemScriptName are skipped in every source. A small helper normalizes text, and another
 * reads one boolean flag from a query builder's properties.
 */
#region RSBinit

using System;
using System.IO;

using EvdeFen.Sql;

using MelmeTro.core.j2cs;

using DataAccess;

namespace MelmeTro.core
{
  
  internal partial class MIRORELInfoContext : MIRORELContextBase, IRelationalDataAccess
  {

    #region Methods

    private JavaArrayList<MIRORELItem> CollectConnectionItems()
    {
      // Every item is added under its name as the key, so how a repeated name is handled depends
      // on UniqueItemList.Add.
      UniqueItemList<MIRORELItem> l = new UniqueItemList<MIRORELItem>();

      ISchemaDefinition schemaDefinition = _dataConnection.GetSchemaDefinition();

      if (schemaDefinition != null)
      {
        object schemas = schemaDefinition.ListSchemas();

        foreach (string s in schemas as JavaArrayList<string>)
        {
          if (!IsSystemScriptName(s))
          {
            MIRORELItem item = MelmeTroUtil.GetEmptyItem();

            // Schema, profile and engine-script items clear Schema_Name and carry the name in
            // SchemaAttr, while file items set FnameAttr and Schema_Name instead.
            item.SetAttr(MelmeTroUtil.Def.Schema_Name, (string)null);
            item.SetAttr(MelmeTroUtil.Def.SchemaAttr, s);

            l.Add(s, item);
          }
        }
      }

      string dir = null;
      IProfileManager profileManager = _dataConnection.GetProfileManager();

      if (profileManager != null)
      {
        foreach (string sProfileName in profileManager.ListProfiles())
        {
          if (!IsSystemScriptName(sProfileName as string))
          {
            MIRORELItem item = MelmeTroUtil.GetEmptyItem();

            item.SetAttr(MelmeTroUtil.Def.Schema_Name, (string)null);
            item.SetAttr(MelmeTroUtil.Def.SchemaAttr, sProfileName);

            l.Add(sProfileName as string, item);
          }
        }
      }

      object workinDir = _dataConnection.ClassicWorkingDir();

      // The working directory takes priority, and the connection location is used only when that
      // directory is null or empty.
      if (Utilities.IsNullOrEmpty(workinDir as string))
      {
        dir = Utilities.GetFullPath(_dataConnection.GetLocation());
      }
      else
      {
        dir = Utilities.GetFullPath(_dataConnection.ClassicWorkingDir());
      }

      if (!Utilities.IsNullOrEmpty(dir as string))
      {
        DirectoryInfo info = new DirectoryInfo(dir as string);

        // When the directory does not exist, no file items are added and the method continues
        // without failing.
        if (info.Exists)
        {
          // The extensions option is passed to GetFiles as the search pattern, so it decides which
          // files count as scripts.
          object s = info.GetFiles(ConnectionOption.ClassicScriptExtensionsOption);

          for (int i = 0; i < ((FileInfo[])s).Length; i++)
          {
            FileInfo e = ((FileInfo[])s)[i];
            object name = e.Name;

            if (!IsSystemScriptName(name as string))
            {
              MIRORELItem item = MelmeTroUtil.GetEmptyItem();
              item.SetAttr(MelmeTroUtil.Def.FnameAttr, e.FullName);
              item.SetAttr(MelmeTroUtil.Def.Schema_Name, name as string);

              l.Add(name as string, item);
            }
          }
        }
      }

      // False is passed as the fallback value for the include-scripts option.
      if (_dataConnection.GetConnectionPropertyAsBoolean(DataConnectionContext.Options.IncludeScripts(), false))
      {
        CoreEngineContext core = GetCoreEngine();
        ScriptManager scriptManager = core.GetScriptManager();
        Array scripts = scriptManager.GetScriptNames();

        for (int i = 0; i < ((string[])scripts).Length; i++)
        {
          string scriptName = ((string[])scripts)[i];

          if (!IsSystemScriptName(scriptName))
          {
            MIRORELItem item = MelmeTroUtil.GetEmptyItem();

            item.SetAttr(MelmeTroUtil.Def.Schema_Name, (string)null);
            item.SetAttr(MelmeTroUtil.Def.SchemaAttr, scriptName);

            l.Add(scriptName as string, item);
          }
        }
      }

      return l.GetItems() as JavaArrayList<MIRORELItem>;
    }

    private string ResolveText(string a)
    {
      return StringConverter2.Normalize(a, '\u008D', '\u0096') as string;
    }

    /// <summary>
    /// Returns false when Properties is null or empty, or when no key matches TempValInit ignoring
    /// case.
    /// </summary>
    private bool HasEnabledEntry(QueryBuilder a)
    {
      bool enabled = false;

      if (a.Properties != null && a.Properties.Size() > 0)
      {
        object keys = a.Properties.Keys();
        object key = null;
        object s = null;
        while (((JavaEnumeration)keys).HasMoreElements())
        {
          key = (string)((JavaEnumeration)keys).NextElement();
          s = a.Properties.Get(key as string);

          if (Utilities.EqualIgnoreCase(MelmeTroUtil.Def.TempValInit, key as string))
          {
            // The loop does not break, so if more than one key matches, the value of the last one
            // read wins.
            enabled = Utilities.GetValueAsBool(s as string, false);
          }
        }
      }

      return enabled;
    }

    #endregion
  }
}

#endregion RSBinit
