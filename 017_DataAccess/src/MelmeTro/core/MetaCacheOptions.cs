using System.CodeDom.Compiler;
using Microsoft.Win32;
using System.Configuration.Install;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MelmeTro.core
{
    /// <summary>
    /// Options for meta tables caching.
    /// </summary>
    public class MetaCacheOptions
    {
        /// <summary>
        /// Whether to cache catalogs.
        /// </summary>
        public bool CacheCatalogs;

        /// <summary>
        /// Whether to cache schemas.
        /// </summary>
        public bool CacheSchemas;

        /// <summary>
        /// Whether to cache tables.
        /// </summary>
        public bool CacheTables;

        /// <summary>
        /// Whether to cache views.
        /// </summary>
        public bool CacheViews;

        /// <summary>
        /// Whether to cache procedures.
        /// </summary>
        public bool CacheProcedures;

        /// <summary>
        /// Whether to cache columns.
        /// </summary>
        public bool CacheColumns;

        /// <summary>
        /// Whether to cache indexes.
        /// </summary>
        public bool CacheIndexes;

        /// <summary>
        /// Whether to cache stored procedures' parameters.
        /// </summary>
        public bool CacheSpParameters;
    }
}
