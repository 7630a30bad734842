/*
 * Rewrites a query so that XML columns come back as strings. TryBindColumns inspects the column
 * metadata and records one expression per column, then BuildQuery wraps the inner query in a
 * SELECT of those expressions. TryBindColumns must run first; until it finds an XML column,
 * BuildQuery returns the inner query unchanged.
 */
namespace App.Errors
{
	internal sealed class XmlColumnProjection
	{
		public XmlColumnProjection()
		{
		}
		private bool hasXmlType = false;
        private ColumnExpression[] mappings;

		public bool TryBindColumns(ColumnInfo[] columns)
		{
            bool ret = false;

            mappings = new ColumnExpression[columns.Length];

            for (int i = 0; i < columns.Length; i++)
            {
                var column = columns[i];

                int type = TypeMapper.H(column, 1);

                // A column gets an XML expression only when TypeMapper.H returns 58 or 110 and its
                // NATIVE_TYPE_NAME passes RequestHelpers.vF against "XMLTYPE".
                if (type == 58 || type == 110)
                {
                    string nativeType = column.wD("NATIVE_TYPE_NAME");

                    if(RequestHelpers.vF(nativeType, "XMLTYPE"))
                    {
                        mappings[i] = new XmlColumnExpression(column.d());
                        ret = true;
                    }
                }
            }

            if(ret)
            {
                // Plain expressions fill the remaining slots only when at least one XML column
                // exists, so the rebuilt SELECT keeps every column in its original position.
                for (int i = 0; i < mappings.Length; i++) 
                {
                    if(mappings[i] == null)  
                    {
                        var column = columns[i];
                        mappings[i] = new ColumnExpression(column.d());
                    }
                }
            }

            hasXmlType = ret;

            return ret;
        }

		public string BuildQuery(string innerQuery)
		{
            if(!hasXmlType)
            {
                return innerQuery;
            }

			var query = new SqlBuilder("SELECT ");

			var col = false;
            foreach(var m in mappings)
            {
                if(col)
				{
					query.rT(",");
				}

                query.rT(m.GetExpression());

                col = true;
            }

			query.rT(" FROM (").rT(innerQuery).rT(")");

			return query.ToString();
        }

		private class ColumnExpression
        {
			private string expression;

			public ColumnExpression(string column)
			{
				// WrapColumn is virtual and called from this constructor, so an override runs
				// before the derived constructor body and must not depend on fields set there.
				expression = WrapColumn(column);
			}

			protected virtual string WrapColumn(string column)
			{
				string ret = column;
				return ret;
			}

			public string GetExpression()
			{
				string ret = expression;
				return ret;
			}
		}

		private sealed class XmlColumnExpression : ColumnExpression
		{
			public XmlColumnExpression(string column) : base(column)
			{
			}
			protected override string WrapColumn(string column)
			{
				// The quoted column name is passed twice: once inside the
				// extract(...).getStringVal() call and once after it.
				var ret = new SqlBuilder("extract(\"").rT(column).rT("\", '/').getStringVal()");
				ret.rT(" \"").rT(column).rT("\"");
                string retstr = ret.ToString();
                return retstr;
            }
		}
	}
}
