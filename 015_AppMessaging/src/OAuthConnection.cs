using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// The data-access layer of connectors that sign in with OAuth. InitializeOAuth runs the
	/// connector's GetOAuthAccessToken procedure through the layers below when the connection has
	/// no access token yet, and keeps the token it returns as the OAuthAccessToken property.
	/// </summary>
	internal class OAuthConnection : DelegatingDataAccess
	{
		private const string TokenProperty = "OAuthAccessToken";
		private const string TokenProcedure = "GetOAuthAccessToken";

		public OAuthConnection(IDataConnection dataConnection, IDataAccess next) : base(dataConnection, next)
		{
		}

		public void InitializeOAuth()
		{
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty(TokenProperty)))
				return;
			SQLQuery query = new SQLQuery(SqlParser.Parse("EXECUTE " + TokenProcedure), 1);
			IResultSet result = ExecuteQuery(query, new QueryParameterCollection(), 0);
			try
			{
				ColumnInfo[] columns = result.GetMetadata();
				if (columns == null || !result.Next())
					return;
				for (int index = 0; index < columns.Length; index++)
				{
					if (StringUtil.EqualsIgnoreCase(columns[index].GetColumnName(), TokenProperty))
					{
						object token = result.GetValue(index);
						if (token != null)
							connection.SetConnectionProperty(TokenProperty, token.ToString());
						return;
					}
				}
			}
			finally
			{
				result.Close();
			}
		}
	}
}
