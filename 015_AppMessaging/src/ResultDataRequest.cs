namespace App.Messaging
{
	//Sends the translated statement and collects the returned result data rows
	internal class ResultDataRequest: DeleteHandlerBase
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
