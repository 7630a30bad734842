// Stand-in for types of the csharp-sqlite library (Community.CsharpSqlite), which is not part of
// this tree and has no package here. The 017 part names these types only as typeof() keys of its
// string decoders (the decoders ignore them), so they are declared empty.

namespace Community.CsharpSqlite
{
	internal class Sqlite3
	{
		internal class _aTable { }
		internal class _ht { }
		internal class _u { }
		internal class AggInfo { }
		internal class AggInfo_col { }
		internal class AggInfo_func { }
		internal class analysisInfo { }
		internal class AuthContext { }
		internal class AutoincInfo { }
		internal class AuxData { }
		internal class Bitvec { }
		internal class BtCursor { }
		internal class BtLock { }
		internal class Btree { }
		internal class CellInfo { }
		internal class Column { }
		internal class CountCtx { }
		internal class dxAccess { }
		internal class dxalarmCallback { }
		internal class dxBusyHandler { }
		internal class dxCallback { }
		internal class dxClose { }
		internal class dxCodec { }
		internal class dxCollNeeded { }
		internal class dxColname { }
		internal class dxCommitCallback { }
		internal class dxCurrentTimeInt64 { }
		internal class dxDelete { }
		internal class dxDestroy { }
		internal class dxDeviceCharacteristics { }
		internal class dxDlClose { }
		internal class dxDlOpen { }
		internal class dxDlSym { }
		internal class dxExprTreeFunction_NC { }
		internal class dxFDestroy { }
		internal class dxFileControl { }
		internal class dxFileSize { }
		internal class dxFree { }
		internal class dxFreeAux { }
		internal class dxFreeMem { }
		internal class dxFunc { }
		internal class dxInit { }
		internal class dxIter { }
		internal class dxLog { }
		internal class dxMalloc { }
		internal class dxMallocInt { }
		internal class dxMallocMem { }
		internal class dxMemInit { }
		internal class dxMemShutdown { }
		internal class dxMutexAlloc { }
		internal class dxMutexEnter { }
		internal class dxMutexHeld { }
		internal class dxMutexLeave { }
		internal class dxNextSystemCall { }
		internal class dxOpen { }
		internal class dxPC_Cachesize { }
		internal class dxPC_Destroy { }
		internal class dxPC_Fetch { }
		internal class dxPC_Init { }
		internal class dxPC_Pagecount { }
		internal class dxPC_Rekey { }
		internal class dxPC_Truncate { }
		internal class dxProfile { }
		internal class dxRealloc { }
		internal class dxRoundup { }
		internal class dxSectorSize { }
		internal class dxSelectCallback { }
		internal class dxSetSystemCall { }
		internal class dxShmMap { }
		internal class dxShmUnmap { }
		internal class dxStep { }
		internal class dxSync { }
		internal class dxTruncate { }
		internal class dxUnlock { }
		internal class dxWalCallback { }
		internal class dxWrite { }
		internal class Expr
		{
			internal class _u { }
			internal class _x { }
		}
		internal class ExprList { }
		internal class ExprList_item { }
		internal class FilePoint { }
		internal class FILETIME { }
		internal class FKey
		{
			internal class sColMap { }
		}
		internal class fm { }
		internal class fn { }
		internal class fu { }
		internal class FuncDestructor { }
		internal class HashElem { }
		internal class IdList_item { }
		internal class Index { }
		internal class IndexSample { }
		internal class InitData { }
		internal class InLoop { }
		internal class KeyInfo { }
		internal class LikeOp { }
		internal class LimitVal { }
		internal class Lookaside { }
		internal class LookasideSlot { }
		internal class Mem
		{
			internal class union_ip { }
		}
		internal class MemPage { }
		internal class Module { }
		internal class Pager { }
		internal class PagerSavepoint { }
		internal class Parse { }
		internal class PgFreeslot { }
		internal class PgHdr1 { }
		internal class RowSetChunk { }
		internal class sAggs { }
		internal class Savepoint { }
		internal class Schema { }
		internal class SelectDest { }
		internal class smdxBegin { }
		internal class smdxClose { }
		internal class smdxCommit { }
		internal class smdxFindFunction { }
		internal class smdxNext { }
		internal class smdxOpen { }
		internal class smdxRelease { }
		internal class smdxRename { }
		internal class smdxRollback { }
		internal class smdxRollbackTo { }
		internal class smdxRowid { }
		internal class smdxSync { }
		internal class smdxUpdate { }
		internal class sqlite3
		{
			internal class _u1 { }
		}
		internal class sqlite3_file { }
		internal class sqlite3_index_constraint { }
		internal class sqlite3_index_info { }
		internal class sqlite3_mem_methods { }
		internal class sqlite3_module { }
		internal class sqlite3_mutex { }
		internal class sqlite3_mutex_methods { }
		internal class sqlite3_pcache_methods { }
		internal class sqlite3_vtab { }
		internal class sqlite3AutoExtList { }
		internal class Sqlite3Config { }
		internal class sqlite3PrngType { }
		internal class sqlite3StatType { }
		internal class SubProgram { }
		internal class SumCtx { }
		internal class Table { }
		internal class tm { }
		internal class Trigger { }
		internal class TriggerPrg { }
		internal class TriggerStep { }
		internal class Vdbe { }
		internal class VdbeFrame { }
		internal class VdbeFunc { }
		internal class VdbeOp { }
		internal class VTable { }
		internal class Walker
		{
			internal class uw { }
		}
		internal class WhereAndInfo { }
		internal class WhereClause { }
		internal class WhereCost { }
		internal class WhereLevel
		{
			internal class _u
			{
				internal class __in { }
			}
		}
		internal class WhereMaskSet { }
		internal class WhereOrInfo { }
		internal class WherePlan
		{
			internal class _u { }
		}
		internal class WhereTerm
		{
			internal class _u { }
		}
		internal class YYMINORTYPE
		{
			internal class _yy215 { }
		}
		internal class yymsp { }
		internal class yyStackEntry { }
	}
}

namespace Community.CsharpSqlite.SQLiteClient
{
	internal class SqliteBusyException { }
	internal class SqliteCommand { }
	internal class SqliteCommandBuilder { }
	internal class SqliteConnection { }
	internal class SqliteConnectionStringBuilder { }
	internal class SqliteDataSourceEnumerator { }
	internal class SqliteExecutionException { }
	internal class SqliteParameter { }
	internal class SqliteParameterCollection { }
	internal class SqliteRowUpdatedEventHandler { }
	internal class SqliteRowUpdatingEventHandler { }
	internal class SqliteTransaction { }
}
