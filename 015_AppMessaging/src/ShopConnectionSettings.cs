/*
 * Configures the shop connection for OAuth 2. Once configured, it reads the access codes, the shop
 * ID and other settings from the connection properties.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	//Authentication processor - Lead to each connection function for apis
	internal class ShopConnectionSettings: ConnectionSettingsBase
	{
		protected internal const string ProductsAccessCodeKey = "productsaccesscode";
		protected internal const string MemberAuthCodeKey = "memberauthenticationcode";
		protected internal const string MembersAccessCodeKey = "membersaccesscode";
		protected internal const string OrdersAccessCodeKey = "ordersaccesscode";
		public const string ShopIdKey = "shopid";
		protected internal const string DecodeValuesKey = "decodevalues";


		//Initial function for authentication
		public override void ConfigureRecord(RequestContext3 context, IDataConnection connection, DataRow2 record)
		{
			// The version is set before base.ConfigureRecord is called.
			version = ConnectionSettingsBase.OAuthVersion.OAuth2;
			base.ConfigureRecord(context, connection, record);
		}
		//Requesting for database information for authentication
		public override void OnConfigured()
		{
			// The three access codes and the shop ID are read with true as the second argument;
			// decodevalues, memberauthenticationcode and password are read with false.
			ReadProperty(ProductsAccessCodeKey, true);
			ReadProperty(MembersAccessCodeKey, true);
			ReadProperty(OrdersAccessCodeKey, true);
			ReadProperty(ShopIdKey, true);
			ReadProperty(DecodeValuesKey, false);
			ReadProperty(MemberAuthCodeKey, false);
			ReadProperty("password", false);
		}
	}
}
