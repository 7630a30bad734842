/*
 * Internal contract for paging through results, exposing each page's token, items, schema and
 * procedure schema, plus Close.
 */
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    internal interface IPageProvider
    {
        void Close();
        bool NextPage();
        string GetToken();
        JavaArrayList<MIRORELItem> GetResults();
        JavaArrayList<MIRORELItem> GetSchema();
        ColumnCollection GetProcedureSchema();
    }
}
