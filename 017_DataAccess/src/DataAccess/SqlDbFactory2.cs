/*
 * Supplies SQL column type names, capability flags and a rename statement for a DbFactory. The
 * driver string and one RebuildOptions object are kept in a settings object set at construction.
 * The capability checks and CreateRenameStatement all read that options object, and CloneInternal
 * copies both values into a new factory.
 */
using System;

using EvdeFen.Sql;

using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

namespace DataAccess
{
    sealed class SqlDbFactory2 : DbFactory
    { // Start Class
        /// <summary>
        /// Ⴗ holds the driver and Ⴄ the options; every getter below reads this one instance.
        /// </summary>
        private TDS.Core.TDS_ParamFmtToken.ConnectionSettings settings = new TDS.Core.TDS_ParamFmtToken.ConnectionSettings();

        #region Init
        /// <summary>
        /// Runs once, before the first instance or static member is used, so the resolver is
        /// registered before any factory works.
        /// </summary>
        static SqlDbFactory2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// options is stored as given; if it is null, the capability methods and
        /// CreateRenameStatement throw NullReferenceException when they read Ⴄ.
        /// </summary>
        public SqlDbFactory2(String driver, RebuildOptions options)
        { // Start SqlDbFactory2
            this.settings.Ⴗ = driver;
            this.settings.Ⴄ = options as RebuildOptions;
        }
        #endregion

        #region Data Types
        public override String GetDefaultDriver()
        {
            return settings.Ⴗ;
        }
        public override String CreateDbSmallIntColumn()
        {
            return "SMALLINT" as String;
        }

        public override String CreateDbBooleanColumn()
        {
            return "BIT";
        }

        public override String CreateDbIntColumn()
        {
            return "INT";
        }

        public override String CreateDbBigIntColumn()
        {
            return "BIGINT";
        }

        public override String CreateDbDoubleColumn()
        {
            return "FLOAT" as String;
        }

        protected internal override int GetMaxPrecision()
        {
            return 31;
        }
        public override String CreateDbTimeColumn()
        {
            return "TIME" as String;
        }

        public override String CreateDbDateTimeColumn()
        {
            return "DATETIME";
        }

        public override String CreateDbTextColumn()
        {
            return "NVARCHAR(max)" as String;
        }

        /// <summary>
        /// Returns the same unbounded type as the parameterless overload, whatever isUnicode and
        /// length are.
        /// </summary>
        public override String CreateDbTextColumn(bool isUnicode, int length)
        {
            return "NVARCHAR(max)" as String;
        }
        #endregion

        #region Capabilities
        /// <summary>
        /// Each check forwards to the stored options without caching, so changes to that object
        /// show on the next call.
        /// </summary>
        public override bool IsLimitSupport()
        {
            return settings.Ⴄ.GetUseLimit();
        }

        public override bool IsTopSupport()
        {
            return settings.Ⴄ.GetUseTop();
        }

        public override bool IsOffsetSupport()
        {
            return settings.Ⴄ.GetUseOffset();
        }

        public override bool StoresUpperCaseIdentifiers()
        {
            return settings.Ⴄ.GetStoresUpperCaseIdentifiers();
        }

        public override bool StoresLowerCaseIdentifiers()
        {
            return settings.Ⴄ.GetStoresLowercaseIdentifiers();
        }
        #endregion

        #region Utilities
        public override RebuildOptions GetRebuildOptions()
        {
            return settings.Ⴄ;
        }

        /// <summary>
        /// Both names pass through the options' QuoteIdentifier, so the quoting rules come from
        /// RebuildOptions, not from this class.
        /// </summary>
        public override String CreateRenameStatement(String oldName, String newName)
        {
            ByteBuffer buffer = new ByteBuffer();
            RebuildOptions options = GetRebuildOptions();
            buffer.Append("ALTER TABLE " as String);
            buffer.Append(options.QuoteIdentifier(oldName));
            buffer.Append(" RENAME TO " as String);
            buffer.Append(options.QuoteIdentifier(newName));
            // If ValueConverter returns something other than a string, the as cast yields null.
            return (object)ValueConverter.GetValueOr<object>(buffer, 985, 'Ϯ') as String;
        }

        protected internal override DbFactory CloneInternal()
        {
            // The clone shares the same RebuildOptions reference, so changes to it affect both
            // factories.
            return new SqlDbFactory2(settings.Ⴗ, settings.Ⴄ);
        }
        #endregion
    } // End Classs
} // End Namespace
