/*
 * A variant of OracleDbFactory that names a fixed default driver class and clones into its own
 * type, keeping all other Oracle behaviour.
 */
using System.Data.Common;
using EvdeFen.Sql;
using MelmeTro.core;


namespace DataAccess
{
    sealed class OracleDriverDbFactory : DataAccess.OracleDbFactory
    {

        public override string GetDefaultDriver()
        {
            return "EvdeFenOracleDriver.OracleDriver" as string;
        }

        protected internal override DbFactory CloneInternal()
        {
            return new OracleDriverDbFactory() as DbFactory;
        }
    }

}
