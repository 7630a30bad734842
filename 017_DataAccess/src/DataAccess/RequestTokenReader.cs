/*
 * Reads a value token and, when a fixed marker follows it, a second token that replaces the
 * default name "GET". The getters return the results once ReadTokenValues has run.
 */
using EvdeFen.Sql;
namespace DataAccess;

internal sealed class RequestTokenReader
{
	private readonly SqlTokenizer tokenizer;

	private nsoftware.IPWorks.EHTTP.RequestParts request;

	public RequestTokenReader(SqlTokenizer tokenizer)
	{
		request = new nsoftware.IPWorks.EHTTP.RequestParts();
		request.Name = "GET";
		this.tokenizer = tokenizer;
	}

	public string GetRequestValue()
	{
		return request.Value;
	}

	public string GetRequestHeader()
	{
		return request.Name;
	}

	public void ReadTokenValues()
	{
		object token = tokenizer.NextToken();
		request.Value = (token as SqlToken).Value;
		token = tokenizer.LookaheadToken2();
		// Without the marker, the name keeps its constructor default.
		if (CbcCipher.ObjectsEqual<object, object>((SqlToken)token, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 4, 675265714), 470, 508))
		{
			tokenizer.NextToken();
			// The marker itself is discarded by the previous call, so the token after it becomes
			// the name.
			request.Name = tokenizer.NextToken().Value;
		}
	}

	static RequestTokenReader()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
