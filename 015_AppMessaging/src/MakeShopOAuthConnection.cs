using System;
using System.Globalization;

using EvdeFen.Sql;

namespace App.Messaging {
  internal class MakeShopOAuthConnection : SqlRequestHandlerBase {
    public const string TokenExpireTimeKey = "_tokenurlexpiretime";
    public const string TokenValidityKey = "_tokenvalidity";
    public const string TokenUrlKey = "_tokenurl";

    public const String DisplayPageKey = "display_page";

    public const String JstOffset = "+09:00";

    public const String JstTimeZone = "JST";
    public const String DefaultDateFormat = "yyyyMMddHHmmss";
    public const String IndexInternalNameKey = "other:indexinternalname";
    public const String DateFormatKey = "other:dateformat";

    public override void Configure(RequestContext3 context){
      errorMessagePath = new string[] { "/result_data/error_message", "/response/message" };
      errorCodePath  = new string[] { "/result_data/status_code", "/response/code" };

      base.Configure(context);
      TableRegistry.CheckUserConfigErrors();

      this.tableName = StringUtil.NormalizeBaseUrl(this.tableName);
      lastError = TableRegistry.GetBaseUrl(connection);
    }

    public override void OnInitialize()
    {
      responder = new ApiResponseRequest();

      settings = new ShopConnectionSettings();

      base.statementTranslator = new StatementFilterBuilder();
    }

    /// <summary>
    /// GMO MakeShop postdata method.
    /// </summary>
    /// <param name="args">Postdata handling.</param>
    public void SubmitPost(KeyValueMap<string, FilterCriterion> args) {
      url                      = lastError + url;
      PrepareListaArguments(args);
      base.requestType         = "post";
      input.SetAttributeValue("postdata", BuildQueryString(args));
    }

    /// <summary>
    /// Prepare the authentication arguments.
    /// </summary>
    /// <param name="args">Postdata handling.</param>
    private void PrepareListaArguments(KeyValueMap<string, FilterCriterion> args) {
      string accesscode    = TableRegistry.TableSettings.Get(tableName).Get("ACCESSSCODE");
      string authCode      = input.GetValue(accesscode);

      if (StringUtil.IsNullOrEmpty(authCode)) {
        throw ErrorMessages4.CreateWithArgs("500", "{0} connection property is required.", new string[] { StringUtil.ToDisplayName(accesscode) });
      }

      string process    = GetProcess(accesscode);
      if (StringUtil.IsNullOrEmpty(process)) {
        args.Add("shopid", new FilterCriterion("shopid", input.GetValue("shopid"), ComparisonType.EQUAL, null));
        args.Add("token", new FilterCriterion("token", authCode, ComparisonType.EQUAL, null));
        return;
      }

      this.url  = GetAcessURL(authCode, process, args);
    }

    /// <summary>
    /// Get URL.
    /// </summary>
    /// <param name="code">The authentication code.</param>
    /// <param name="process">The process associated with the authentication code.</param>
    /// <param name="args">Additional parameters such as shopid should be search/entry/modify/delete.</param>
    /// <returns>A URL(used to access GMOMakeShop) string.</returns>
    private string GetAcessURL(String code, String process, KeyValueMap<string, FilterCriterion> args) {
      String newNodeConstant = GetRestriction(base.query.GetStatementType());
      String tokenValidity   = process + newNodeConstant;
      String displayPage = StringUtil.DefaultIfEmpty(input.GetValue(DisplayPageKey), "1");
      args.Add(DisplayPageKey, new FilterCriterion("", displayPage, ComparisonType.EQUAL, null));
      if (IsValidToken(tokenValidity)) {
        return connection.GetConnectionProperty(TokenUrlKey);
      }
      String repeatelementxpath = input.GetValue("repeatelementxpath");
      String contenttype = input.GetValue("contenttype");
      String postdata = input.GetValue("postdata");
      String accepttype = input.GetValue("accepttype");
      var subrepeatelementlist = GetListFromIDCollector();
      input.SetAttributeValue("repeatelementxpath", "result_data/");
      input.SetAttributeValue("subrepeatelement", null);
      input.SetAttributeValue("contenttype", "application/x-www-form-urlencoded");
      input.SetAttributeValue("accepttype", "application/xml");

      String url   = string.Concat(lastError, process);

      var argencode = new KeyValueMap<string, FilterCriterion>();
      argencode.Add("auth_code", new FilterCriterion("auth_code", code, ComparisonType.EQUAL, null));
      argencode.Add("shop_id", new FilterCriterion("shop_id", input.GetValue("shopid"), ComparisonType.EQUAL, null));
      argencode.Add("process", new FilterCriterion("process", newNodeConstant, ComparisonType.EQUAL, null));
      input.SetAttributeValue("url", url);
      input.SetAttributeValue("requesttype", "post");
      input.SetAttributeValue("postdata", BuildQueryString(argencode));

      DataRow2[]  dummy = request.QueryItems(new ApiResponseRequest(), input);
      if (dummy.Length != 1) {
        throw ErrorMessages5.Create("GMOMakeShop Core", "Could not authenticate");
      }

      DataRow2 response = dummy[0];
      string access_URL        = response.GetValue("access_url");
      if (!StringUtil.AreEqual(response.GetValue("statuscode"),"200")) {
        throw ErrorMessages5.Create("GMOMakeShop Core", response.GetValue("error_message"));
      }

      if (StringUtil.IsNullOrEmpty(access_URL)) {
        throw ErrorMessages5.Create("GMOMakeShop Core", "Could not authenticate");
      }

      access_URL = StringUtil.NormalizeUrl(access_URL);

      connection.SetConnectionProperty(TokenExpireTimeKey, string.Concat(response.GetValue("expire_date"), JstOffset));
      connection.SetConnectionProperty(TokenValidityKey, tokenValidity);
      connection.SetConnectionProperty(TokenUrlKey, access_URL);

      input.SetAttributeValue("repeatelementxpath", repeatelementxpath);
      input.SetAttributeValue("contenttype", contenttype);
      input.SetAttributeValue("postdata", postdata);
      input.SetAttributeValue("accepttype", accepttype);

      for(int i = 0; i < subrepeatelementlist.Count(); i++) {
        input.SetValueAtName("subrepeatelement", subrepeatelementlist.Get(i), i);
      }

      return access_URL;
    }

    /// <summary>
    /// Get the process.
    /// </summary>
    /// <param name="statementType">Statement type of SQL statement.</param>
    /// <returns>Process.</returns>
    private String GetRestriction(StatementType statementType) {
      switch (statementType) {
        case StatementType.SELECT: {
            return "search";
          }
        case StatementType.INSERT: {
            return "entry";
          }
        case StatementType.UPDATE: {
            return "modify";
          }
        case StatementType.DELETE: {
            return "delete";
          }
        default: {
            throw ErrorMessages4.CreateWithArgs("Generic Core", "The SQL statement '{0}' is not supported.", new string[] { ProviderHelper.StatementTypeName(statementType) });
          }
      }
    }


    /// <summary>
    /// Determine whether the cached token is still valid.
    /// </summary>
    /// <param name="tokenvalidity">The provider value.</param>
    /// <returns>Valid or not.</returns>
    private Boolean IsValidToken(String tokenvalidity) {
      if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty(TokenValidityKey)) &&
          StringUtil.AreEqual(connection.GetConnectionProperty(TokenValidityKey), tokenvalidity)) {
        var expireTimeStr    = connection.GetConnectionProperty(TokenExpireTimeKey);
        if (!StringUtil.IsNullOrEmpty(expireTimeStr)) {
          DateValue tokenNow = DateValue.Now();
          tokenNow.AddSeconds(5);
          DateValue settingTime = DateValue.ParseExact(expireTimeStr, "");
          return tokenNow.GetUnixTime() < settingTime.GetUnixTime();
        }
      }
      return false;
    }


    /// <summary>
    /// Get list of sub repeat elements.
    /// </summary>
    /// <returns>A List of string.</returns>
    private ItemList<string> GetListFromIDCollector() {
      var subrepeatelementlist = new ItemList<string>();
      for(int i = 0; i < input.GetCount("subrepeatelement"); i++) {
        subrepeatelementlist.Add(input.GetValueAt("subrepeatelement", i));
      }
      return subrepeatelementlist;
    }

    /// <summary>
    /// Get the process for the access code key.
    /// </summary>
    /// <param name="accessCode">Access code key.</param>
    /// <returns>The process.</returns>
    private String GetProcess(String accessCode) {
      if (TableRegistry.AccessCodeMap != null &&
          TableRegistry.AccessCodeMap.ContainsKey(accessCode)) {
        return TableRegistry.AccessCodeMap.Get(accessCode);
      }
      return string.Empty;
    }

    /// <summary>
    /// Build the postdata string from criteria.
    /// </summary>
    /// <param name="data">Postdata.</param>
    /// <returns>A URL(used to access GMOMakeShop) string.</returns>
    public static String BuildQueryString (KeyValueMap<string, FilterCriterion> data) {
      TextBuilder result = new TextBuilder();
      IReadable keys = data.GetKeys();
      while (keys.HasValue()) {
        String key = (string)keys.GetValueObject();
        FilterCriterion operand = data.Get(key);
        ColumnInfo info = operand.GetColumnInfo();
        if (info != null && !StringUtil.IsNullOrEmpty(info.GetExtraInfo(SqlRequestHandlerBase.FilterNameAttribute))) {
          key = info.GetExtraInfo(SqlRequestHandlerBase.FilterNameAttribute);
        }

        result.Append(result.Length != 0 ? "&" : "");
        result.Append(key).Append("=").Append(StringUtil.ToUrlStringUTF8(operand.GetValue()));
      }
      return result.ToString();
    }

    /// <summary>
    /// TimeFormat.
    /// </summary>
    /// <param name="dateTimeString">Date and time form.</param>
    /// <param name="column">
    /// How to handle a ColumnInfo that matches a colum name.
    ///   If column is not metaDataDefined, there is a null.
    /// </param>
    /// <returns>Converted data and time.</returns>
    public static String FormatDateString(String dateTimeString, ColumnInfo column) {
      return FormatDateValue(ParseDateString(dateTimeString), column);
    }

    /// <summary>
    /// Convert a string to a date.
    /// </summary>
    /// <param name="dateTimeString">Date and time.</param>
    /// <returns>Converted data and time.</returns>
    public static DateValue ParseDateString(String dateTimeString) {
      return DateValue.ParseLocalized(dateTimeString, false, true);
    }

    /// <summary>
    /// Format a date using the date format of the column.
    /// </summary>
    /// <param name="dateTime">Date and time.</param>
    /// <param name="column">
    /// How to handle a ColumnInfo that matches a colum name.
    ///   If column is not metaDataDefined, there is a null.
    /// </param>
    /// <returns>Formatted date and time.</returns>
    public static String FormatDateValue(DateValue dateTime, ColumnInfo column) {
      String result = (column != null && !StringUtil.IsNullOrEmpty(column.GetExtraInfo(DateFormatKey))) ? column.GetExtraInfo(DateFormatKey) : DefaultDateFormat;
      if (column != null && column.GetDataType() == 6) {
        return dateTime.FormatWithZone(result, false, CultureInfo.InvariantCulture, JstTimeZone);
      }
      return dateTime.FormatInvariant(result, false);
    }
  }
}
