/*
 * Reads SELECT results one page per call. It keeps the enumerator in the request's state store
 * under ITERATOR, so later calls with a rows@next token continue where the previous page stopped,
 * and an existing iterator without a token reads nothing.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	//Base class for handling our API connections and parsing for Select's
	internal abstract class PagedIteratorRequestBase: GetRequestBase
	{
		private ResourceReleaser iteratorState;
		private int pageSize;
		//Sets the defaults for the paging behavior for Select statements
		public override void Execute()
		{
			pageSize = StringUtil.ToInt(request.GetValue("PageSize"), 1000);
			IPageHandler store = (IPageHandler)request.GetContextAttribute("StateStore");
			iteratorState = (ResourceReleaser)store.GetHandler("ITERATOR");
			if (iteratorState != null && StringUtil.IsNullOrEmpty(request.GetValue("rows@next")))
			{
				return;
			}
			if (iteratorState != null)
			{
				ReadPage();
				return;
			}
			AppendColumnParameters(); 
			iteratorState = new ResourceReleaser();
			iteratorState.Resource = request.CreateEnumerator((CachedQuery)responder, requestItem);
			int timeout = StringUtil.ToInt(request.GetValue("Timeout"), 300);
			// The timeout is at least 300 seconds, so 120 becomes 300 and 600 stays 600. The queue
			// holds five pages, which is 5000 rows at the default page size of 1000.
			iteratorState.Resource.SetTimeoutSeconds((timeout > 300) ? (timeout) : 300);
			iteratorState.Resource.SetQueueSize(pageSize * 5);
			iteratorState.Resource.SetOverflowPolicy(1);
			store.Register("ITERATOR", iteratorState);
			ReadPage();
		}

		void ReadPage()
		{
			for (int count = 0; iteratorState.Resource.MoveNextAvailable() && count < pageSize; count++)
			{
				iteratorState.Resource.Attach(request);
			}
		}
	}
}
