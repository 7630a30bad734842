/*
 * Reads table definitions from a JSON source and exposes each one as a virtual table defined by a
 * SQL SELECT. TableSchemaProxy loads the source through JsonEventHandler, which streams file bytes
 * through a StreamDecoder2 into an EJSON parser and collects element names and their content text
 * into two parallel lists. Because names and definitions share indexes, a name found
 * case-insensitively locates its SQL. Column lists come from running that SQL with schema-only
 * behavior and are cached per index, while GetTable replaces a table reference with one that
 * carries the parsed SELECT.
 */
using System;
using System.Data;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;
using nsoftware.IPWorks;

namespace MelmeTro.core{
	public abstract class SchemaProxy {
		
		public static readonly string TYPE_TABLES = "Tables";
        public static readonly string TYPE_VIEWS = "Views";

        /// <summary>
        /// Holds one column array per table index. It is created lazily at the size of the name
        /// list, and a null slot means that table's columns are not loaded yet.
        /// </summary>
        internal ColumnInfo[][] ColumnCache;
        internal EvdeFenConnection Connection;
        
        public abstract string[] GetNames(string type);
		public abstract ColumnInfo[] GetSchema(string name);
		public abstract SqlTable GetTable(SqlTable name);
    }
}

namespace DataAccess{

	internal sealed class TableSchemaProxy : SchemaProxy{
        private string[] tableNames = null;
        private string[] tschema;
		private String uri;

		public TableSchemaProxy(EvdeFenConnection conn, String _uri){
			base.Connection = conn;
			uri = _uri;
		}

        /// <summary>
        /// The type argument is not consulted, so every type gets the same name list.
        /// </summary>
        public override string[] GetNames(string type) {
			GetSchemaData();
            return tableNames;
        }

        /// <summary>
        /// Returns null for a null or empty name, or for a name that is not in the list.
        /// </summary>
        public override ColumnInfo[] GetSchema(string name) {
        	ColumnInfo[] cols = null;
        	
        	GetSchemaData();
        	
			if(Utilities.IsNullOrEmpty(name)){
				return null;
			}
			
			int index = Utilities.IndexOfIgnoreCase(tableNames, name);
			if(index < 0)
				return null;
			if(ColumnCache == null)
				ColumnCache = new ColumnInfo[tableNames.Length][];
				
			cols = ColumnCache[index];

			// If ParseColumnData returns null, the slot stays null and the query runs again on the
			// next call.
			if(cols == null){
				Object x =  ParseColumnData(tschema[index]);
				ColumnCache[index] = x as ColumnInfo[];
				cols = (ColumnInfo[]) x;
			}
            return cols as ColumnInfo[];
        }

        public override SqlTable GetTable(SqlTable table) {
        	Object ret = null;
        	GetSchemaData();
        	
			int index = Utilities.IndexOfIgnoreCase(tableNames, table.GetName());
				
			// An unknown name returns the same table object, unchanged.
			if(index < 0)
				return table;

			String sql = tschema[index];
			SqlParser p = ParseSql(sql);

			// The copy keeps every other part of the original reference. Its name gains a prefix
			// from ConnectionOption.DecodeString, and it carries the SELECT parsed from the stored
			// definition.
			ret = new SqlTable(
						table.GetCatalog(), 
						table.GetSchema(), 
						ConnectionOption.DecodeString(5, 1116031173, 8) + table.GetName(), 
						table.GetAlias(), 
						table.GetJoin(), 
						table.GetNestedJoin(),
						p.GetSelect(),
						table.GetTableValueFunction(),
						table.GetCrossApply());

            return ret as SqlTable;
		}
        
        /// <summary>
        /// Runs the definition as a text command with SchemaOnly behavior, so only result metadata
        /// is read. The finally block closes the result set and the command even when execution
        /// throws.
        /// </summary>
        private ColumnInfo[] ParseColumnData(String sql) {
        	Object dataReader = null;
        	IResultSet rs = null;
        	Object ret = null;
        	try{			
				SqlParser p = ParseSql(sql);
				
				dataReader = new QueryCommand5();
				(dataReader as QueryCommand5).SetDataConnection(base.Connection);
				(dataReader as QueryCommand5).SetQuery(p as SqlParser);
				((QueryCommand5)dataReader).SetCommandType((int)CommandType.Text);
				((QueryCommand5)dataReader).Initialize();
				(dataReader as QueryCommand5).SetBehavior((int)CommandBehavior.SchemaOnly);
				rs = ((QueryCommand5)dataReader).Execute(new QueryParameterCollection());
				ret = rs.GetMetadata();
  			} finally {
				if(rs != null)
					rs.Close();
				if(dataReader != null)
					(dataReader as QueryCommand5).Close();
			}

    		return ret as ColumnInfo[];
        }

        private void GetSchemaData() {
        	Object sourceHandler = null;
        	bool empty = false;
        	
			// The flag is true once names are loaded, which makes later calls return at once. A
			// read that throws leaves tableNames null, so the next call reads the source again.
			empty = !(tableNames == null);
				
			if(empty)
				return;
				
			sourceHandler = new JsonEventHandler();
			(sourceHandler as JsonEventHandler).ParseSource(uri);
			tableNames = ((JsonEventHandler)sourceHandler).GetNameList();

			// tschema lines up with tableNames by index because the handler adds to both lists at
			// the same event.
			tschema = (sourceHandler as JsonEventHandler).GetElementNames();
			return;
		}
		
		/// <summary>
		/// Throws MIRORELException for a null definition, a parse failure or a statement with no
		/// SELECT. These checks run before source tables are compared with the loaded names.
		/// </summary>
		private SqlParser ParseSql(String sql) {
			Object ret = null;
			
			if(sql == null) {
				throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079450363, 26, 8, 9L), "Invalid table definition");
			}
			
			SqlParser p = SqlParser.Parse(sql);
			
			bool empty = false;
			empty = (!(p.failedParseException == null));
			if (empty)
				throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079450363, 8, 8, 12L), "Invalid table definition for " + p.GetOriginal() + ": " + Utilities.GetExceptionMessage(p.failedParseException));

			empty = (p.GetSelect() == null);
			if (empty)
				throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079450357, 21, 6, 10L), "SELECT clause not supported: " + p.GetOriginal() + DaemonDataSourceFactory.ResolveName('k', 2, 1485138426, typeof(MelmeTro.Formatters.rsplit)));

			SqlCollection<SqlTable> sourceTables = new SqlCollection<SqlTable>(SqlUtilities.GetSourceTables(p.GetStatement()));
			var sourceTableCount = sourceTables.Size();
			for (var i = 0; i < sourceTableCount; ++i) {
				SqlTable sourceTable = sourceTables.Get(i);
				for (var j = 0; j < tableNames.Length; j++) {
					object tableName = tableNames[j];
					if (Utilities.EqualIgnoreCase(tableName as string, sourceTable.GetName()))
						throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079450358, 30, 5, 10L), "Unknown table: " + (tableName as string) + DaemonDataSourceFactory.ResolveName('¦', 2, 1485138426, typeof(TDS.Core.TDS_FEATUREEXTACK)));
				}
			}
			
			ret = p;
			return ret as SqlParser;
		}

		/// <summary>
		/// Tracks nesting depth in state: each start element adds one and each end element takes
		/// one away.
		/// </summary>
		internal sealed class JsonEventHandler : IEJSONEvents, IDecodedSink {
			 
			 private StreamDecoder2 decoder;
			 internal int state;
			 internal EJSON fJSON;
			 private JavaArrayList<String> tables;
			 private JavaArrayList<String> schema;
			 private String schemaData;
			 private ByteBuffer tempEntry;

			 public JsonEventHandler() {
				 state = 0;
				 tempEntry = new ByteBuffer();
				 decoder = new StreamDecoder2(ResponseParser.DecodeStringFromTable(2, 851957642, '\u0006'), this);
			 }
			
			 public void ParseSource(String strURI) {
				int size;
				Object fSocket = null;

				if(fJSON == null) {
					fJSON = new EJSON(this);
					fJSON.Config("UseStandardJSONEncoding=True");
				}
				if(decoder == null)
					decoder = new StreamDecoder2(ResponseParser.DecodeStringFromTable(5, 851957645, 'V'), this);

				// Resetting the depth and the lists lets one handler read another source.
				state = 0;
				tables = new JavaArrayList<String>();
				schema = new JavaArrayList<String>();

				try{
					fSocket = new FileReadStream(strURI);
					byte[] buffer = new byte[1024];
					try{
						// Bytes are fed to the decoder in chunks of up to 1024. The decoder turns
						// them into characters and hands them back through FireDecodedCharacters
						// to the EJSON parser.
						while((size = ((FileReadStream)fSocket).Read(buffer, 0, 1024)) > 0) {
							decoder.Write(buffer as byte[], 0, size);
						}
					} catch(Exception) {
						// Any read or decode error becomes a MIRORELException, and the outer
						// finally still closes the stream.
						throw new MIRORELException(MelmeTro.Formatters.toitalic.DecodeString(991557585, '!', 2), MIMEPart.DecodeString(null, 5, '\u0014', 278965671));
					}
				}finally { 
					if(fSocket != null) {
						(fSocket as FileReadStream).Close();
					}
				}
			  }
			    
			 
			  public String[] GetNameList() {
				 if(tables == null)
					 return new String[0];
				 return tables.ToArray(typeof(String)) as String[];
			 }
			 
			 public String[] GetElementNames() {
				 if(schema == null)
					 return new String[0];
				 return schema.ToArray(typeof(String)) as String[];
			 }
			 
			 /// <summary>
			 /// Only text at depth 3 is collected.
			 /// </summary>
			 public void FireCharacters(String text) {
				 if(state == 3)
					 tempEntry.Append(text);
			 
			 }
			 
			 /// <summary>
			 /// Example: for root &gt; orders &gt; content, closing content at depth 3 saves its
			 /// text as schemaData. Closing orders at depth 2 then records "orders" with that text
			 /// and clears schemaData, so a table with no content element gets null.
			 /// </summary>
			 public void FireEndElement(String name) {
				 switch(state){
				 	case 2:
				 		tables.Add(name);
				 		schema.Add(schemaData);
				 		schemaData = null;
				 		break;
				 	case 3:
						if(Utilities.EqualIgnoreCase("content", name)){
							schemaData = tempEntry.ToString();
							tempEntry.SetLength(0);
						}
				 		break;
				 }
				 state--;
			 }
			
			 public void FireError(int errorCode, String message) {
			 }
			
			 public void FireIgnorableWhitespace(String whitespace) {
			 }
			
			 public void FireJSON(String baseName) {
			 }
			
			 public void FireStartElement(String name) {
				 state++;
				 tempEntry.SetLength(0);
			 }
			
			 /// <summary>
			 /// Forwards characters only once fJSON exists, which ParseSource sets up before
			 /// reading.
			 /// </summary>
			 public void FireDecodedCharacters(char[] text, int startOffset, int length) {
				 if(fJSON != null)
					fJSON.Input(text, startOffset, length);
			 }
		 }
	}
}
