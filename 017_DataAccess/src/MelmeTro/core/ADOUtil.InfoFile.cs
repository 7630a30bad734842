/*
 * Builds one XML string that describes a table for an info file. The string holds a result element
 * with table attributes, then one row per regular column and, when there are pseudo columns, a
 * nested details resultset for them. After the rows come any additional attributes and the
 * operation entries. BuildColumnEntry turns each column into a map of ready-made key="value"
 * fragments through AddEntry, and RecordMaxCount keeps, in the shared ordinals table, the longest
 * fragment length seen for each key. All columns must be processed before the row loop, because
 * ordinals supplies both the extra row keys and the widths passed to every row.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core {
public partial class ADOUtil {

  public static String GetInfoFileXml(TableInfo tableinfo, ColumnInfo[] columns, MIRORELItem additionalInfo, String getOp, String postOp, String mergeOp, String deleteOp, String getDeletedOp, bool simplifyName) {
    //TableName
    String tableName = simplifyName ? Utilities.GetSimpleTableName(tableinfo.GetTableName()) : Utilities.GetValidAttrName(tableinfo.GetTableName(), false, true);
    
    //Create Buffer
    ByteBuffer buffer = new ByteBuffer();

    // WriteDescriptions fills buffer, and that text becomes the filename attribute with ".#"
    // appended.
    WriteDescriptions(tableinfo, buffer);

    //Create Resultset Buffer
    ByteBuffer resultsetBuffer = new ByteBuffer(columns.Length * 200); //200 characters per column

    resultsetBuffer.Append("<resultset>");
    // The schema and catalog attributes are always written empty; tableName goes in
    // without XML encoding, while remark is XML encoded.
    resultsetBuffer.Append("<result schema=\"\" catalog=\"\" tableName=\"" + tableName + "\" remark=\"" + Utilities.XmlEncode(Utilities.GetValueAsString(tableinfo.GetRemark(), "")) + "\" filename=\"" + buffer.ToString() + ".#\">");

    //Create Key Metadata
    JavaHashtable<String, int> ordinals = new JavaHashtable<String, int>();
    JavaArrayList<JavaHashtable<String, String>> metadataList = new JavaArrayList<JavaHashtable<String, String>>();
    JavaArrayList<JavaHashtable<String, String>> detailMetadataList = new JavaArrayList<JavaHashtable<String, String>>();
    foreach (ColumnInfo column in columns) {
      bool isPseudoColumn = false;
      // If reading or converting PseudoColumn throws, the error is ignored and the column is
      // treated as a regular column.
      try {
        isPseudoColumn = Utilities.GetValueAsBool(column.GetExtraInfo("PseudoColumn"), false);
      }
      catch(Exception){}

      if(isPseudoColumn)
        detailMetadataList.Add(BuildColumnEntry(ordinals, column, tableinfo.GetTableType(), simplifyName));
      else
        metadataList.Add(BuildColumnEntry(ordinals, column, tableinfo.GetTableType(), simplifyName));
    }

    //Create Column operations
    JavaArrayList<String> columnOps = new JavaArrayList<String>();
    // These fixed keys come first, in this order. Keys collected in ordinals are appended after
    // them in the order the enumeration yields them. Keys already listed, such as name, op,
    // description and null, are not added twice.
    columnOps.Add("id");
    columnOps.Add("name");
    columnOps.Add("op");
    columnOps.Add("expectsvalues");
    columnOps.Add("description");
    columnOps.Add("displayname");
    columnOps.Add("searchableexpression");
    columnOps.Add("forceescaping");
    columnOps.Add("contextdependent");
    columnOps.Add("null");

    JavaEnumeration keys = ordinals.Keys();
    while(keys.HasMoreElements()) {
      String key = (String)keys.NextElement();
      if(!columnOps.Contains(key)) {
        columnOps.Add(key);
      }
    }

    int ordWidth = 3;
    for(int i = 0; i < metadataList.Size(); i++) {
      resultsetBuffer.Append(generateInfoFileRow(ordWidth, ordinals, columnOps, metadataList.Get(i), false));
    }

    // The details resultset is written only when at least one column is a pseudo column, and its
    // rows pass true as the last argument.
    if(detailMetadataList.Size() > 0) {
      resultsetBuffer.Append("<resultset name=\"details\">");
      for (int i = 0; i < detailMetadataList.Size(); i++) {
        resultsetBuffer.Append(generateInfoFileRow(ordWidth, ordinals, columnOps, detailMetadataList.Get(i), true));
      }

      resultsetBuffer.Append("</resultset>");

    }

    if(additionalInfo != null) {
        foreach(String attr in additionalInfo.ListAttrs())  {
            String value;
            // An attribute that raises MIRORELException is still written, with an empty value.
            try {
                value = (String)additionalInfo.GetAttr(attr);
            } catch(MIRORELException) {
                value = "";
            }
            // The attribute name goes through GetValidAttrName, but the value is appended without
            // XmlEncode, unlike the remark.
            resultsetBuffer.Append("<row><column name=\"").Append(Utilities.GetValidAttrName(attr, false, true)).Append("\">").Append(value).Append("</column></row>");
        }
    }

    // FormatOutput is always written. The other four operations are added only when the table type
    // is not "View", compared case-insensitively, so "VIEW" also skips them.
    resultsetBuffer.Append(BuildOperation("FormatOutput", getOp));

    if(!Utilities.EqualIgnoreCase(tableinfo.GetTableType(), "View")) {
        resultsetBuffer.Append(BuildOperation("View", postOp));
        resultsetBuffer.Append(BuildOperation("FormatInput", mergeOp));
        resultsetBuffer.Append(BuildOperation("Delete", deleteOp));
        resultsetBuffer.Append(BuildOperation("GetDeleted", getDeletedOp));
    }

    resultsetBuffer.Append("</result></resultset>");

    String result = resultsetBuffer.ToString();
    return result;
  }

  /// <summary>
  /// Returns the fragments for one column keyed by attribute name, and updates ordinals as a side
  /// effect. Name, datatype and description are stored even when empty; the other attributes are
  /// dropped when their value is empty.
  /// </summary>
  private static JavaHashtable<String, String> BuildColumnEntry(JavaHashtable<String, int> ordinals, ColumnInfo column, string tableType, bool simplifyName) {
    JavaHashtable<String, String> metadata = new JavaHashtable<String, String>();
    String attrName = null;

    attrName =simplifyName ? Utilities.GetSimpleTableName(column.GetColumnName()) : Utilities.GetValidAttrName(column.GetColumnName(), false, true);
    AddEntry(ordinals, metadata, "name", attrName, true);

    String type = MetadataUtil.GetTypeName(column.GetDataType());
    AddEntry(ordinals, metadata, "datatype", type, true);

    // A key column gets "0". A non-key column gets an empty value, so it has no key attribute.
    String key = (column.GetIsKey() ? "0" : "");
    AddEntry(ordinals, metadata, "key", key, false);

    // A missing Searchable value falls back to "False", so this entry is normally present.
    String searchable = Utilities.GetValueAsString(column.GetExtraInfo("Searchable"), "False");
    AddEntry(ordinals, metadata, "searchable", searchable, false);

    String pseudo = createPseudoColumns(column);
    AddEntry(ordinals, metadata, "null", pseudo, false);

    String schemaReference = GetReference(column, true);
    AddEntry(ordinals, metadata, "crossforeignkeyschema", schemaReference, false);

    String crossReference = GetReference(column, false);
    AddEntry(ordinals, metadata, "crossforeignkey", crossReference, false);

    String operation = GetColumnOperation(column, tableType);
    AddEntry(ordinals, metadata, "op", operation, false);

    String reference = Utilities.GetValueAsString(column.GetReference(), "");
    AddEntry(ordinals, metadata, "foreignkey", reference, false);

    // Only the description is XML-encoded here; the reference values are stored as returned.
    String description = Utilities.XmlEncode(Utilities.GetValueAsString(column.GetDescription(), ""));
    AddEntry(ordinals, metadata, "description", description, true);

    String[] extraInfoNames = column.ListExtraInfoNames();
    // Only an extra info named pseudocolumn, in any letter case, is copied, and it is stored under
    // the lowercase key.
    foreach (String extraInfoName in extraInfoNames) {
      String lcEI = extraInfoName.ToLower();
      if (lcEI.Equals("pseudocolumn")) {
        String value = column.GetExtraInfo(extraInfoName);
        AddEntry(ordinals, metadata, lcEI, Utilities.XmlEncode(value), true);
      }
    }

    return metadata;
  }

  /// <summary>
  /// A skipped empty value is neither stored nor counted, so a key that is empty for every column
  /// never reaches columnOps.
  /// </summary>
  private static void AddEntry(JavaHashtable<String, int> ordinals, JavaHashtable<String, String> metadata, String key, String value, bool includeEmpty) {
    if(value.Length == 0 && !includeEmpty) {
        return;
    }

    // The fragment keeps a trailing space. For example, key "name" and value "Id" give name="Id"
    // followed by a space, which is 10 characters.
    String entry = key + "=\"" + value + "\" ";
    RecordMaxCount(ordinals, key, entry);
    metadata.Put(key, entry);
  }

  /// <summary>
  /// Keeps the larger of the stored and the new length. With 10 stored and a new fragment of 7, it
  /// keeps 10; a key seen for the first time starts from 0, so it takes the fragment's length.
  /// </summary>
  private static void RecordMaxCount(JavaHashtable<String, int> ordinals, String key, String entry) {
    int ord = 0;

    if(ordinals.ContainsKey(key)) {
        ord = ordinals.Get(key);
    }

    ordinals.Put(key, Math.Max(entry.Length, ord));
  }
}
}
