/*
 * Declares an internal sealed NamedItem subtype whose only member forwards id and name to the base
 * constructor.
 */
using Microsoft.ReportingServices.DataProcessing;
namespace App.Aggregates
{
	internal sealed class ItemRecord : NamedItem
	{
		public ItemRecord(int id, string name)
			: base(id, name)
		{
		}
	}
}
