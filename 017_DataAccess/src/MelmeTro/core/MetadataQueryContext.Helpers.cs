/*
 * Helpers for the metadata query context. They turn comma-separated id lists into OR-joined
 * condition text, ask the connection about SQL capabilities, build attribute-bearing items, pick a
 * row type name for a table, and load and merge system catalog lists. The catalog lists are static
 * fields that are filled on first use from DbOptions settings. MergeCatalogEntries runs
 * InitSysTables and InitSysViews itself before it reads them.
 */
using System;
using System.Text;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
    internal partial class MetadataQueryContext: ProxyIDataAccess, IQueryEvaluation
    {
        /// <summary>
        /// Upper-cases each comma-separated segment, wraps it as "(X). INIT=1" and joins the
        /// segments with " OR ". For "a,b" this gives "(A). INIT=1 OR (B). INIT=1". A null or empty
        /// input returns null, not an empty string.
        /// </summary>
        private static string JoinUpperSegments(string ids)
        {
            string[] v;
            StringBuilder b;
            if (!Utilities.IsNullOrEmpty(ids))
            {
                v = Utilities.SplitString(ids, ',');
                b = new StringBuilder();
                for (int i = 0; i < v.Length; i++)
                {
                    string trimmed = v[i].ToUpper();
                    // Checking the builder length keeps " OR " out of the front of the result, so
                    // it only goes between segments.
                    if (b.Length > 0)
                        b.Append(" OR ");
                    b.Append("(" + trimmed + "). INIT=1");
                }

                return b.ToString();
            }
            return null;
        }

      /// <summary>
      /// Builds the same "(X). INIT=1" terms joined by " OR " as JoinUpperSegments, and also
      /// returns null for null or empty input.
      /// </summary>
      private static string ExpandUpperSegments(string ids)
      {
        string[] v;
        StringBuilder b;
        if (!Utilities.IsNullOrEmpty(ids))
        {
          v = Utilities.SplitString(ids, ',');
          b = new StringBuilder();
          for (int i = 0; i < v.Length; i++)
          {
            string trimmed = v[i].ToUpper();
            if (b.Length > 0)
              b.Append(" OR ");
            b.Append("(" + trimmed + "). INIT=1");
          }

          return b.ToString();
        }
        return null;
      }

        /// <summary>
        /// Joins the upper-cased segments with " OR " and adds no wrapping, so "a,b" becomes "A OR
        /// B". Null or empty input returns null.
        /// </summary>
        private static string NormalizeUpperSegments(string ids)
        {
            string[] v;
            StringBuilder b;
            if (!Utilities.IsNullOrEmpty(ids))
            {
                v = Utilities.SplitString(ids, ',');
                b = new StringBuilder();
                for (int i = 0; i < v.Length; i++)
                {
                    string trimmed = v[i].ToUpper();
                    if (b.Length > 0)
                        b.Append(" OR ");
                    b.Append(trimmed);
                }

                return b.ToString();
            }
            return null;
        }


        /// <summary>
        /// Gives the capability check to the current Connection, so the answer depends on which
        /// connection is open.
        /// </summary>
        private bool IsSqlCapable(string cap)
        {
            bool flag = this.Connection.SqlCap(cap);
            return flag;
        }

        private static string GetDefaultName()
        {
            // The "as" cast gives null when the current value is not a string.
            return ProviderConstants.ReadCurrentValue() as string;
        }

        private static MIRORELItem CreateItemWithAttr(string ns, string t)
        {
            MIRORELItem result = MelmeTroUtil.GetEmptyItem();
            result.SetAttr("ns", ns);
            result.SetAttr("t", t);
            return result;
        }

        private static MIRORELItem CreateNamedItem(string n, string v)
        {
            MIRORELItem result = MelmeTroUtil.GetEmptyItem();
            result.SetAttr("n", n);
            result.SetAttr("v", v);
            return result;
        }

        /// <summary>
        /// An empty stype falls back to the table's own type. The default for the extra-info flag
        /// is true unless the type is "Table" (case-insensitive). With stype "View", ROW_ITEM is
        /// chosen unless FK_EXTRAINFO says otherwise; with "Table" it is "Row" unless FK_EXTRAINFO
        /// is set true.
        /// </summary>
        private static string ResolveTableTypeName(TableInfo tableInfo, string stype)
        {
            if (Utilities.IsNullOrEmpty(stype)) stype = tableInfo.GetTableType();
            bool showDBOs = !Utilities.EqualIgnoreCase("Table", stype);
            if(Utilities.GetValueAsBool(tableInfo.GetExtraInfo(FK_EXTRAINFO), showDBOs))
                return ROW_ITEM;
            return "Row";
        }

        private static string[] GetCatalogNames()
        {
            // The explicit cast throws InvalidCastException if the collected names are not a
            // string array.
            string[] result = (string[])ProviderConstants.GetCollectedNames();
            return result;
        }
        /// <summary>
        /// Returns every system table first, then each system view that no entry already in the
        /// result Matches. The result grows as views are added, so a later view that matches an
        /// earlier view is dropped too.
        /// </summary>
        private static JavaArrayList<CatalogEntry> MergeCatalogEntries()
        {
            InitSysTables();
            InitSysViews();
            JavaArrayList<CatalogEntry> result = new JavaArrayList<CatalogEntry>();
            foreach (CatalogEntry it in SysTables)
            {
                result.Add(it);
            }
            JavaArrayList<CatalogEntry> sv = SysViews;
            foreach (CatalogEntry it1 in sv)
            {
                JavaArrayList<CatalogEntry> se = result;
                CatalogEntry current2 = it1;
                bool allListed = false;
                foreach (var it2 in se)
                {
                    CatalogEntry tinfo = it2;
                    if (tinfo.Matches(current2))
                    {
                        allListed = true;
                        break;
                    }
                }
                if (!allListed)
                    result.Add(it1);
            }
            return result;
        }

        /// <summary>
        /// Each Init method loads its list once, while the field is null. Later calls keep the
        /// cached list even if the DbOptions setting changes.
        /// </summary>
        private static void InitCustomCatalogs()
        {
            if (CustomCatalogs == null)
                CustomCatalogs = GetCustomSysCatalogs(EvdeFen.Sql.DbOptions.CustomizedSysCatalogs);
        }
        private static void InitSysTables()
        {
            if (SysTables == null)
                SysTables = GetCustomSysCatalogs(EvdeFen.Sql.DbOptions.CustomizedSysTables);
        }
        private static void InitSysTableColumns()
        {
            if (SysTableColumns == null)
                SysTableColumns = GetCustomSysCatalogs(EvdeFen.Sql.DbOptions.CustomizedSysTableColumns);
        }
        private static void InitSysViews()
        {
            if (SysViews == null)
                SysViews = GetCustomSysCatalogs(EvdeFen.Sql.DbOptions.CustomizedSysViews);
        }
        private static void InitSysViewColumns()
        {
            if (SysViewColumns == null)
                SysViewColumns = GetCustomSysCatalogs(EvdeFen.Sql.DbOptions.CustomizedSysViewColumns);
        }
    }
}
