namespace App.Messaging
{
	/// <summary>
	/// Plain updates: rows are read from result_data and kept for the affected count.
	/// </summary>
	internal class GMOMakeShopUpdate : UpdateRequestBase
	{
		public override void BuildDeleteStatement()
		{
			repeatElementXPath = "result_data";
			statementTranslator.Translate();
			url = statementTranslator.GetUrl();
			SubmitPost(statementTranslator.GetCriteria());
		}

		public override void FinishRecord(DataRow2 row)
		{
			records.Add(row);
		}
	}
}
