namespace App.Messaging
{
	/// <summary>
	/// Handles plain inserts: posts the filter fields and keeps each response row so the base can
	/// report the affected count.
	/// </summary>
	internal class GMOMakeShopInsert : InsertRequestBase
	{
		public override void BuildDeleteStatement()
		{
			// Response rows repeat under result_data.
			repeatElementXPath = "/result_data/";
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
