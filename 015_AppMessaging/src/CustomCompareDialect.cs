/*
 * Recognizes configured custom comparison operators during parsing. It compares the tokenizer's
 * LookaheadToken2 with each string in the SQLDialectCustomCompareOp setting and returns the first
 * equal one. It returns null when nothing matches or nothing is configured, and it reads the
 * setting on every call.
 */
using EvdeFen.Sql;
using System;

namespace App.Messaging {
    internal class CustomCompareDialect : Dialect
    {
        public CustomCompareDialect()
        {
        }

        public override string GetCustomCompareOp(SqlTokenizer tokenizer)
        {
            string[] array = DataAccessRegistry.AppConfig.GetConfigAsStringArray(DbOptions.SQLDialectCustomCompareOp);
            if (array != null)
            {
                SqlToken sqlToken = tokenizer.LookaheadToken2();
                foreach (string text in array)
                {
                    if (sqlToken.Equals(text))
                    {
                        return text;
                    }
                }
            }
            return null;
        }
    }
}
