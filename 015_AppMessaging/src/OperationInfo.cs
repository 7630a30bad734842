/*
 * Holds the description of one service operation: its title, description, methods, input
 * parameters, output fields, data attributes and namespace prefixes. It can render that
 * description in several forms. The description is filled in one of two ways. The DataRecord
 * constructor reads info:* attribute lists. LoadFromText or LoadAuto parse markup, and the parser
 * calls WriteRowFlagged back once per info, input, attr, ns or output element. HandleRequest picks
 * an output form from the response's ContentTypeHeader: a plain-text usage report, WSDL, gadget
 * XML, a spreadsheet web query, info XML or JSON. Otherwise it streams one record per described
 * item through context.HandleCurrent. BuildOperationRequest and BuildInfoItem check caller input
 * against the declared Attributes and Inputs and copy it into a fresh record. Prefixes and
 * NamespaceUris are appended together and read at the same index everywhere.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Implements IStorageWriter so that LoadFromText and LoadAuto can pass this instance to
	/// MarkupParser as its callback target. Of the writer methods, only WriteRowFlagged does any
	/// work.
	/// </summary>
	internal sealed class OperationInfo : IStorageWriter
	{
		/// <summary>
		/// Values for Mode, tested in HandleRequest. SummaryMode emits the summary record plus the
		/// input, namespace and output sections. InputMode emits only inputs. NamespaceMode emits
		/// only namespaces. OutputMode emits only outputs. Data attribute records are emitted
		/// whatever the mode.
		/// </summary>
		public static int SummaryMode = 0;
		public static int InputMode = 1;
		public static int MixedMode = 1;
		public static int NamespaceMode = 3;
		public static int OutputMode = 2;

		/// <summary>
		/// Passed with each item's Alias to MirorelHelpers.ContainsIgnoreCase. HandleRequest emits
		/// only the data, input and output records that pass this test; namespace records are not
		/// filtered.
		/// </summary>
		internal string NameFilter = "*";
		public string Title = "";
		internal string Link = "";
		internal string OperationName = "";
		internal string Keywords = "";
		internal string DefaultPrefix = "";
		public string Description = "";
		internal string Style = "";
		/// <summary>
		/// TreatAs and Url have no initialiser, so they stay null until an info element supplies
		/// them. HandleRequest writes them unchanged, and BuildInfoItem tests TreatAs for null
		/// before copying it.
		/// </summary>
		internal string TreatAs;
		internal string Url;
		internal string Methods = "";
		internal string Properties = "";
		/// <summary>
		/// Each list is replaced by a new empty list in both constructors. Inputs, Outputs and
		/// Attributes are replaced again by LoadFromText and LoadAuto, so the metadata read later
		/// wins.
		/// </summary>
		internal ObjectList3 Inputs = null;
		internal ObjectList3 Outputs = null;
		public ObjectList3 Attributes = null;
		/// <summary>
		/// Parallel to NamespaceUris: entry i here is the prefix for namespace URI i there. The ns
		/// branch of WriteRowFlagged appends to both lists together, or to neither.
		/// </summary>
		internal ObjectList3 Prefixes = null;
		internal ObjectList3 NamespaceUris = null;
		internal int Mode;
		/// <summary>
		/// -1 means no validate attribute was seen, so IsValidationEnabled falls back to
		/// ValidateInputs. It becomes 1 or 0 when the info element carries validate.
		/// </summary>
		internal int ValidateMode = -1;
		internal bool IsStrict;
		internal bool ValidateInputs = false;
		/// <summary>
		/// Stays null until an info element carries compileoptions. GetCompileOption checks for
		/// null before looking anything up.
		/// </summary>
		private KeyValueMap<string, string> compileOptions = null;
		/// <summary>
		/// When true, HandleRequest's default path discards any set or generated description and
		/// uses the joined defaultDescriptionLines instead.
		/// </summary>
		public bool UseDefaultDescription = false;
		public string Connection = "";
		public string RestrictUser = "";
		public string RestrictRole = "";
		/// <summary>
		/// HandleRequest joins these lines in order, adding one space after each line, including
		/// the last.
		/// </summary>
		private static string[] defaultDescriptionLines = {"This service does not define any meta-information (see the keyword mirorel:info in MIRORELScript guide).", "Please encourage the administrator of this service to describe the API of this service.", "Simple meta-information not only clarifies the usage but also facilitates calling the service using software tools."};
		/// <summary>
		/// Set by each constructor from InfoQualifier. It is the first argument of every exception
		/// thrown during input checking, and BuildInfoDocument qualifies its root element with it.
		/// </summary>
		private string infoName = "";

		/// <summary>
		/// Shared by all instances and used only to turn the constructor's name argument into
		/// infoName.
		/// </summary>
		internal static KeywordMatcher InfoQualifier = new KeywordMatcher("info_check", "mirorel:info_check", "api:info_check", new string[0]);
		/// <summary>
		/// Created by LoadFromText or LoadAuto. WriteRowFlagged reads parser.RootNode, so the
		/// callbacks depend on one of those two methods having set it first.
		/// </summary>
		private MarkupParser parser;

		/// <summary>
		/// Collects info-element attributes whose prefix is other, keyed by their lowercased name.
		/// HandleRequest writes them back as other:* on the summary record.
		/// </summary>
		public PropertyMap OtherValues = new PropertyMap();

		/// <summary>
		/// Starts with empty lists and no title or description. The rest is expected to come later,
		/// for example through LoadFromText.
		/// </summary>
		public OperationInfo(string name, string operationName)
		{
			infoName = InfoQualifier.GetPrefixedName(name);

			this.Inputs = new ObjectList3();
			this.Outputs = new ObjectList3();
			this.Attributes = new ObjectList3();
			this.Prefixes = new ObjectList3();
			this.NamespaceUris = new ObjectList3();

			OperationName = operationName;
		}

		public OperationInfo(string name, DataRecord item)
		{
			infoName = InfoQualifier.GetPrefixedName(name);

			this.Inputs = new ObjectList3();
			this.Outputs = new ObjectList3();
			this.Attributes = new ObjectList3();
			this.Prefixes = new ObjectList3();
			this.NamespaceUris = new ObjectList3();

			OperationName = item.GetAttr("info:operation", false);
			Title = item.GetAttr("info:operation@title", false);
			Description = item.GetAttr("info:operation@description", false);
			Methods = item.GetAttr("info:operation@methods", false);

			// The other three values are read before this check, but a null operation name means
			// the item holds no stored info at all, so construction fails.
			if (OperationName == null)
				throw new MirorelException("info", "Info was not found in the item specified.");

			// Title, Description and Methods are normalised from null to an empty string. Later
			// code such as Title.Length depends on them not being null.
			if (Title == null)
				Title = "";

			if (Description == null)
				Description = "";

			if (Methods == null)
				Methods = "";

			// Only inputs, outputs and data attributes are read back here, so Prefixes and
			// NamespaceUris stay empty for an instance built this way.
			LoadAttributeList(item, "input");
			LoadAttributeList(item, "output");
			LoadAttributeList(item, "attr");
		}

		/// <summary>
		/// Sets the fallback that IsValidationEnabled uses whenever ValidateMode or an option's
		/// Limit is still -1.
		/// </summary>
		public void SetValidateInputs(bool validate)
		{
			ValidateInputs = validate;
		}

		/// <summary>
		/// Resolves a three-state setting. -1 defers to ValidateInputs, 1 enables and any other
		/// value disables. Callers test ValidateMode and option.Limit with OR, so either one can
		/// turn on the IsSafeInput check. For example, ValidateMode -1 with ValidateInputs true
		/// gives true, even when Limit is 0.
		/// </summary>
		private bool IsValidationEnabled(int setting)
		{
			if (setting == -1)
				return ValidateInputs;

			return setting == 1;
		}

		public string GetOperationName()
		{
			return OperationName;
		}

		/// <summary>
		/// Returns Title instead of OperationName only when OperationName is exactly the fixed name
		/// compared below and Title is non-empty. In every other case the operation name is used as
		/// the display name for messages, sheet names and links.
		/// </summary>
		private string GetDisplayName()
		{
			if (!MirorelHelpers.IsEmpty(Title) && OperationName.Equals("MIRORELOperation"))
				return Title;

			return OperationName;
		}

		/// <summary>
		/// Copies one family of stored lists into QueryOption objects. kind picks the key prefix
		/// and the target list. key holds the names, and each key@suffix list holds the value of
		/// one field for the name at the same index. A suffix list that is missing or shorter than
		/// the names list leaves that field unset for the later names. For example, names [a,b]
		/// with descriptions [x] gives a Prefix of x and b no Prefix.
		/// </summary>
		private void LoadAttributeList(DataRecord item, string kind)
		{
			ObjectList3 target = null;
			// The initial key is overwritten in every accepted branch. An unknown kind throws
			// before any list is read.
			string key = "info:input";

			if (kind.Equals("input"))
			{
				key = "info:input";
				target = this.Inputs;
			}
			else if (kind.Equals("output"))
			{
				key = "info:output";
				target = this.Outputs;
			}
			else if (kind.Equals("attr"))
			{
				key = "info:attr";
				target = this.Attributes;
			}
			else
				throw new MirorelException("internal_error", "Invalid Attr type specified in Info.");

			// Mapping of suffix lists to QueryOption fields: description to Prefix, default to
			// Source, source to Filter, style to Format, group to Table, datatype to Schema, other
			// to Order, alias to Hint, required to IsDistinct and value to Parameters.
			ObjectList3 names = item.GetAttrValues(key, false);
			ObjectList3 descriptions = item.GetAttrValues(key + "@description", false);
			ObjectList3 defaults = item.GetAttrValues(key + "@default", false);
			ObjectList3 nullDefaults = item.GetAttrValues(key + "@nulldefault", false);
			ObjectList3 values = item.GetAttrValues(key + "@value", false);
			ObjectList3 sources = item.GetAttrValues(key + "@source", false);
			ObjectList3 styles = item.GetAttrValues(key + "@style", false);
			ObjectList3 groups = item.GetAttrValues(key + "@group", false);
			ObjectList3 dataTypes = item.GetAttrValues(key + "@datatype", false);
			ObjectList3 others = item.GetAttrValues(key + "@other", false);
			ObjectList3 aliases = item.GetAttrValues(key + "@alias", false);
			ObjectList3 requireds = item.GetAttrValues(key + "@required", false);

			for (int index = 0; index < names.Size(); index++)
			{
				QueryOptions option = new QueryOptions();
				option.Alias = ((string)names.Get(index));

				if (descriptions != null && descriptions.Size() > index)
					option.Prefix = ((string)descriptions.Get(index));

				if (defaults != null && defaults.Size() > index)
					option.Source = ((string)defaults.Get(index));

				// Runs after default, so a nulldefault of true clears Source back to null. This is
				// how a stored empty default is told apart from no default at all. For example,
				// default "" with nulldefault "true" leaves Source null, while nulldefault "false"
				// keeps "".
				if (nullDefaults != null && nullDefaults.Size() > index)
					option.Source = ((string)nullDefaults.Get(index)).Equals("true") ? null : option.Source;

				if (sources != null && sources.Size() > index)
					option.Filter = ((string)sources.Get(index));

				if (styles != null && styles.Size() > index)
					option.Format = ((string)styles.Get(index));

				if (groups != null && groups.Size() > index)
					option.Table = ((string)groups.Get(index));

				if (dataTypes != null && dataTypes.Size() > index)
					option.Schema = ((string)dataTypes.Get(index));

				if (others != null && others.Size() > index)
					option.Order = ((string)others.Get(index));

				if (aliases != null && aliases.Size() > index)
					option.Hint = ((string)aliases.Get(index));

				// Lowercased before the comparison, so both "True" (as written by
				// WriteInfoProperties) and "true" give IsDistinct true. Any other text gives
				// false.
				if (requireds != null && requireds.Size() > index)
					option.IsDistinct = ((string)requireds.Get(index)).ToLower().Equals("true") ? true : false;

				if (values != null && values.Size() > index)
				{
					string text = ((string)values.Get(index));

					// The stored comma-separated list is split and each token is trimmed in place.
					// For example, "a, b ,c" becomes a, b and c.
					option.Parameters = MirorelHelpers.SplitTokens(text, ",");

					int valueIndex = 0;
					while (valueIndex < option.Parameters.Size())
					{
						string value = (string)option.Parameters.Get(valueIndex);
						option.Parameters.SetAt(value.Trim(), valueIndex);
						valueIndex++;
					}
				}

				target.Add(option);
			}
		}

		/// <summary>
		/// Builds one two-cell spreadsheet row with the name in the first cell and the value in the
		/// second, both XML-encoded. BuildWorkbook's parameter formulas point at the second cell.
		/// </summary>
		private TextBuilder BuildRow(string name, string value)
		{
			TextBuilder row = new TextBuilder();

			row.Append("\n   <Row ss:AutoFitHeight='0'>");
			row.Append("\n    <Cell><Data ss:Type='String'>" + MirorelHelpers.XmlEncode(name) + "</Data></Cell>");
			row.Append("\n    <Cell><Data ss:Type='String'>" + MirorelHelpers.XmlEncode(value) + "</Data></Cell>");
			row.Append("\n   </Row>");

			return row;
		}

		/// <summary>
		/// Builds the plain-text report sent for the infocon content type. With no data attributes,
		/// it lists required inputs, then optional inputs, then outputs; otherwise it lists only
		/// the data attributes. Each section heading appears only when that section has at least
		/// one entry.
		/// </summary>
		private string BuildUsageText()
		{
			string text = "";

			bool hasOptional = false;
			bool hasRequired = false;
			string requiredText = "";
			string optionalText = "";

			text = text + "\n\n Usage Info \n";
			text = text + "-------------\n\n";

			text += " " + FormatLabel("Name") + GetDisplayName() + "\n";
			text += " " + FormatLabel("Description") + Description + "\n";
			text += " " + FormatLabel("Methods") + Methods + "\n";

			// Inputs are sorted into required and optional text in a single pass. The required
			// block is still printed first, whatever the declaration order.
			if (Attributes.Size() == 0)
			{
				for (int index = 0; index < this.Inputs.Size(); index++)
				{
					QueryOptions input = (QueryOptions)this.Inputs.Get(index);

					if (!input.IsDistinct)
					{
						optionalText += DescribeOption(input);
						hasOptional = true;
					}
					else
					{
						hasRequired = true;
						requiredText += DescribeOption(input);
					}
				}

				if (hasRequired)
				{
					text += "\n Required Input Attributes ";
					text += "\n---------------------------\n\n";
					text += requiredText;
				}

				if (hasOptional)
				{
					text += "\n Optional Input Attributes ";
					text += "\n---------------------------\n\n";
					text += optionalText;
				}

				// The heading is emitted at index 0 inside the loop, so an empty Outputs list
				// produces no heading.
				for (int index = 0; index < Outputs.Size(); index++)
				{
					if (index == 0)
					{
						text += "\n Output Attributes ";
						text += "\n-------------------\n\n";
					}

					QueryOptions output = (QueryOptions)Outputs.Get(index);
					text += DescribeOption(output);
				}
			}
			else
			{
				for (int index = 0; index < Attributes.Size(); index++)
				{
					if (index == 0)
					{
						text += "\n Data Attributes ";
						text += "\n-------------------\n\n";
					}

					QueryOptions attribute = (QueryOptions)Attributes.Get(index);
					text += DescribeOption(attribute);
				}
			}

			return text;
		}

		/// <summary>
		/// Builds a spreadsheet XML workbook whose web query posts to the server root with the
		/// given format suffix. The parameter rows come from the current request input first, then
		/// from declared inputs that are required or have a default. Each parameter is one row
		/// under a header row, so parameter i sits in row i+2, column 2, and the result range
		/// starts at row names.Size()+4. For example, with three parameters the rows are 1 for the
		/// header and 2 to 4 for the parameters, and results start at row 7.
		/// </summary>
		private string BuildWorkbook(DataRecord input, string format)
		{
			ObjectList3 names = new ObjectList3();
			ObjectList3 values = new ObjectList3();

			int columnCount = Outputs.Size();

			// With no declared outputs, the result range is given 10 columns.
			if (columnCount == 0)
				columnCount = 10;

			string url = MirorelHelpers.GetServerRoot() + "?" + format;
			string postString = "";
			bool first = true;
			// Every attribute of the request input is considered except keys starting with @,
			// which are skipped.
			ObjectList3 keys = input.FindAttrs("*");

			for (int keyIndex = 0; keyIndex < keys.Size(); keyIndex++)
			{
				string key = (string)keys.Get(keyIndex);

				if (!key.StartsWith("@"))
				{
					ObjectList3 keyValues = input.GetAttrValues(key, true);

					// A key with several values adds one row per value, each under the same name.
					// names and values stay index-aligned because they are always added together.
					for (int valueIndex = 0; valueIndex < keyValues.Size(); valueIndex++)
					{
						names.Add(key);
						values.Add((string)keyValues.Get(valueIndex));

						if (!first)
							postString += "&amp;";

						string encodedKey = MirorelHelpers.XmlEncode(key);

						// Entities are pre-encoded because postString is placed inside the
						// WebPostString element. For example, a single-valued key q produces
						// q=[&quot;q1&quot;,&quot;q&quot;], and pairs are joined with &amp;.
						postString += encodedKey + "=[&quot;" + encodedKey + (valueIndex + 1) + "&quot;,&quot;"
							+ encodedKey + "&quot;]";
						first = false;
					}
				}
			}

			for (int inputIndex = 0; inputIndex < this.Inputs.Size(); inputIndex++)
			{
				QueryOptions option = (QueryOptions)this.Inputs.Get(inputIndex);
				// Only inputs whose name parses and is neither Realm nor Persistent can be added.
				// Names that fail to parse are skipped here, not rejected.
				ConnectionOptions name = MirorelHelpers.ParseMirorelName(option.Alias);

				if (name != null)
				{
					if (!name.Realm && !name.Persistent)
					{
						if (option.IsDistinct || option.Source != null)
						{
							// Skips aliases already taken from the request input. A required input
							// with no default gets an empty value. Its post entry carries no
							// numeric suffix.
							if (!names.Contains(option.Alias))
							{
								names.Add(option.Alias);
								values.Add((option.Source == null) ? "" : option.Source);

								if (!first)
									postString += "&amp;";

								string encodedAlias = MirorelHelpers.XmlEncode(option.Alias);

								postString += encodedAlias + "=[&quot;" + encodedAlias + "&quot;,&quot;" + encodedAlias
									+ "&quot;]";
								first = false;
							}
						}
					}
				}
			}

			int resultRow = names.Size() + 4;

			TextBuilder workbook = new TextBuilder();

			workbook.Append("\n<?xml version='1.0'?>");
			workbook.Append("\n<?mso-application progid='Excel.Sheet'?>");
			workbook.Append(
					"\n<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet'");
			workbook.Append("\n xmlns:o='urn:schemas-microsoft-com:office:office'");
			workbook.Append("\n xmlns:x='urn:schemas-microsoft-com:office:excel'");
			workbook.Append(
					"\n xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet'");
			workbook.Append("\n xmlns:html='http://www.w3.org/TR/REC-html40'>");
			workbook.Append(
					"\n <DocumentProperties xmlns='urn:schemas-microsoft-com:office:office'>");
			workbook.Append("\n  <Author>MelmeTro Excel Generator</Author>");
			workbook.Append("\n  <LastAuthor>MelmeTro Excel Generator</LastAuthor>");
			workbook.Append("\n  <Created>" + MirorelHelpers.NowIsoTimestamp() + "</Created>");
			workbook.Append("\n  <Company>MelmeTro</Company>");
			workbook.Append("\n  <Version>12.00</Version>");
			workbook.Append("\n </DocumentProperties>");
			workbook.Append("\n <Styles>");
			workbook.Append("\n  <Style ss:ID='s82'>");
			workbook.Append("\n   <Borders>");
			workbook.Append(
					"\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
			workbook.Append("\n   </Borders>");
			workbook.Append(
					"\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Bold='1'/>");
			workbook.Append("\n  </Style>");
			workbook.Append("\n  <Style ss:ID='s83'>");
			workbook.Append("\n   <Borders>");
			workbook.Append(
					"\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
			workbook.Append("\n   </Borders>");
			workbook.Append(
					"\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Italic='1'/>");
			workbook.Append("\n  </Style>");
			workbook.Append("\n </Styles>");
			workbook.Append("\n");
			// The display name is used as the sheet name and again in the named range and the
			// parameter formulas, so all three refer to the same worksheet.
			workbook.Append("\n <Worksheet ss:Name='" + GetDisplayName() + "'>");
			workbook.Append("\n  <Names>");
			// The result range is one row, resultRow, spanning columns 1 to columnCount. For
			// example, resultRow 7 with 2 outputs gives R7C1:R7C2.
			workbook.Append("\n   <NamedRange ss:Name='MelmeTro_Result_Range' ss:RefersTo='=" + GetDisplayName() + "!R" + resultRow + "C1:R" + resultRow + "C" + columnCount + "'/>");
			workbook.Append("\n  </Names>");
			workbook.Append(
					"\n  <Table ss:ExpandedColumnCount='40' ss:ExpandedRowCount='80' x:FullColumns='1' x:FullRows='1' ss:DefaultRowHeight='15'>");

			for (int rowIndex = 0; rowIndex < names.Size(); rowIndex++)
			{
				// The header row is written only before the first parameter. It has a bold label,
				// an italic note and 25 empty styled cells, so with no parameters the table has no
				// rows.
				if (rowIndex == 0)
				{
					workbook.Append("\n   <Row ss:AutoFitHeight='0'>");
					workbook.Append(
							"\n    <Cell ss:StyleID='s82'><Data ss:Type='String'>Input Parameters</Data></Cell>");
					workbook.Append(
							"\n    <Cell ss:StyleID='s83'><Data ss:Type='String'>(Please enable data connections to retrieve data from the service.)</Data></Cell>");

					for (int column = 0; column < 25; column++)
						workbook.Append("\n    <Cell ss:StyleID='s83'/>");

					workbook.Append("\n   </Row>");
				}

				workbook.Append(BuildRow((string)names.Get(rowIndex), (string)values.Get(rowIndex)));
			}

			workbook.Append("\n  </Table>");

			workbook.Append(
					"\n  <QueryTable xmlns='urn:schemas-microsoft-com:office:excel'>");
			workbook.Append("\n   <RefreshOnFileOpen/>");
			workbook.Append("\n   <Name>MelmeTro_Result_Range</Name>");
			workbook.Append("\n   <AutoFormatFont/>");
			workbook.Append("\n   <AutoFormatPattern/>");
			workbook.Append("\n   <QuerySource>");
			workbook.Append("\n    <QueryType>Web</QueryType>");
			workbook.Append("\n    <EnableRedirections/>");
			workbook.Append("\n    <RefreshedInXl9/>");
			workbook.Append("\n    <URLString x:HRef='" + url + "'/>");
			workbook.Append("\n    <WebPostString>" + postString + "</WebPostString>");
			workbook.Append("\n    <HTMLTables>");
			workbook.Append("\n     <Number>1</Number>");
			workbook.Append("\n    </HTMLTables>");
			workbook.Append("\n    <VersionLastEdit>3</VersionLastEdit>");
			workbook.Append("\n    <VersionLastRefresh>3</VersionLastRefresh>");

			// Adds one query parameter per row. Each parameter's formula reads column 2 of row
			// parameterIndex+2, the same cell BuildRow filled, and RefreshOnChange re-runs the
			// query when that cell is edited.
			for (int parameterIndex = 0; parameterIndex < names.Size(); parameterIndex++)
			{
				string parameterName = (string)names.Get(parameterIndex);

				workbook.Append("\n    <Parameter>");
				workbook.Append("\n     <Name>" + MirorelHelpers.XmlEncode(parameterName) + (parameterIndex + 1) + "</Name>");
				workbook.Append("\n     <SQLType>Character</SQLType>");
				workbook.Append("\n     <ParameterType>Formula</ParameterType>");
				workbook.Append("\n     <Formula>" + GetDisplayName() + "!R" + (parameterIndex + 2) + "C2</Formula>");
				workbook.Append("\n     <NonDefaultName/>");
				workbook.Append("\n     <RefreshOnChange/>");
				workbook.Append("\n    </Parameter>");
			}

			workbook.Append("\n   </QuerySource>");
			workbook.Append("\n  </QueryTable>");
			workbook.Append("\n </Worksheet>");
			workbook.Append("\n</Workbook>");

			return workbook.ToString();
		}

		/// <summary>
		/// Replaces Inputs, Outputs and Attributes with the contents of the given markup. Prefixes
		/// and NamespaceUris are not reset, so ns elements add to any pairs already held. Empty
		/// text returns before anything is cleared. Any exception from parsing is caught and
		/// discarded, so the elements read before the failure remain.
		/// </summary>
		public void LoadFromText(string text)
		{
			if (MirorelHelpers.IsEmpty(text))
				return;

			this.Inputs = new ObjectList3();
			this.Outputs = new ObjectList3();
			this.Attributes = new ObjectList3();

			try
			{
				// The DOM must be built because WriteRowFlagged reads the attributes from
				// parser.RootNode and not from its own arguments.
				parser = new MarkupParser(this, this);
				parser.SetBuildDom(true);
				parser.FeedText(text);
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Like LoadFromText, but the text may name something to read instead of being markup. When
		/// a CommandDetector built from the text reports Exists, the parser reads it through
		/// ReadFromPath and the method returns. If detection or reading throws, or Exists is false,
		/// the text itself is fed as markup.
		/// </summary>
		public void LoadAuto(string text)
		{
			if (MirorelHelpers.IsEmpty(text))
				return;

			this.Inputs = new ObjectList3();
			this.Outputs = new ObjectList3();
			this.Attributes = new ObjectList3();

			try
			{
				parser = new MarkupParser(this, this);
				parser.SetBuildDom(true);

				try
				{
					CommandDetector locator = new CommandDetector(text);

					if (locator.Exists())
					{
						parser.ReadFromPath(text);
						return;
					}
				}
				catch (Exception)
				{
				}

				parser.FeedText(text);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Chooses the response form by an exact, case-sensitive match of ContentTypeHeader. Each
		/// special form puts its text as bytes into RawBody and returns. Only the default path at
		/// the end writes metadata attributes and emits records.
		/// </summary>
		public void HandleRequest(RequestContext context)
		{
			if (context.responseState.ContentTypeHeader != null && context.responseState.ContentTypeHeader.Equals("infocon"))
			{
				string usage = BuildUsageText();
				context.responseState.RawBody = StringUtilities.ToBytes(usage);
				return;
			}

			if (context.responseState.ContentTypeHeader != null && context.responseState.ContentTypeHeader.Equals("wsdl"))
			{
				// WsdlGenerator is given this instance and the current input record, and its text
				// becomes the body.
				string wsdl = new WsdlGenerator().Generate(this, context.PeekInput());
				context.responseState.RawBody = StringUtilities.ToBytes(wsdl);
				return;
			}

			if (context.responseState.ContentTypeHeader != null
					&& context.responseState.ContentTypeHeader.Equals("googlegadgetinfo"))
			{
				string gadget = BuildGadget();

				// The Content-Type attribute is written only when the context has an item under
				// the empty key.
				if (context.GetItemByKey("") != null)
					context.GetItemByKey("").WriteAttr("Content-Type", "application/xml");

				context.responseState.RawBody = StringUtilities.ToBytes(gadget);
				return;
			}

			if (context.responseState.ContentTypeHeader != null && context.responseState.ContentTypeHeader.Equals("iqy"))
			{
				string format = "@html";

				// The query format suffix changes from @html to @html-x when the response trace
				// contains ex_non_rss.
				if (MirorelHelpers.TraceContains("ex_non_rss", context.responseState))
					format = "@html-x";

				string workbook = BuildWorkbook(context.PeekInput(), format);

				if (context.GetItemByKey("") != null) {
					context.GetItemByKey("").WriteAttr("Content-Type", "application/vnd.ms-excel");
					// The download file name is the display name with .xml appended.
					context.GetItemByKey("").WriteAttr("Content-Disposition",
							"attachment; filename=" + GetDisplayName() + ".xml");
				}

				context.responseState.RawBody = StringUtilities.ToBytes(workbook);

				return;
			}

			if (context.responseState.ContentTypeHeader != null && context.responseState.ContentTypeHeader.Equals("infoxml"))
			{
				string infoXml = BuildInfoXml();

				context.responseState.RawBody = StringUtilities.ToBytes(infoXml);
				return;
			}

			if (context.responseState.ContentTypeHeader != null && context.responseState.ContentTypeHeader.Equals("info-j"))
			{
				context.GetItemByKey("").WriteAttr("Content-Type", "application/json;charset=utf-8");
				string json = this.BuildInfoJson();
				context.responseState.RawBody = StringUtilities.ToBytes(json);
				return;
			}

			// default case
			string title = "";
			string description = "";

			// An empty or null Title falls back to the display name. An empty or null Description
			// becomes a generated sentence naming the operation.
			if (Title == null || Title.Equals(""))
				title = GetDisplayName();
			else
				title = Title;

			if (Description == null || Description.Equals(""))
				description = "Usage information for the operation " + GetDisplayName() + ".";
			else
				description = Description;

			// Applied after the fallbacks above, so it overrides any description, set or
			// generated.
			if (UseDefaultDescription)
			{
				description = "";

				for (int lineIndex = 0; lineIndex < defaultDescriptionLines.Length; lineIndex++)
					description += defaultDescriptionLines[lineIndex] + " ";
			}

			// The summary values are written to the meta item in every mode, before any records
			// are emitted.
			DataRecord item = context.PeekMeta();

			item.WriteAttr("rss:title", title);
			item.WriteAttr("rss:description", description);
			item.WriteAttr("info:methods", Methods);
			item.WriteAttr("info:keywords", Keywords);
			item.WriteAttr("info:url", Url);
			item.WriteAttr("info:treatas", TreatAs);
			item.WriteAttr("info:properties", Properties);
			item.WriteAttr("info:connection", Connection);
			item.WriteAttr("info:restrictuser", RestrictUser);
			item.WriteAttr("info:restrictrole", RestrictRole);

			// One output record is reused for every emitted record. ResetAttr binds the info
			// prefix to its namespace once. Each section then clears all attributes, fills the
			// record and passes it to HandleCurrent before the next item overwrites it. The emit
			// order is summary, data attributes, inputs, namespaces, then outputs.
			DataRecord record = context.PeekOutput();
			record.ResetAttr("info", "http://www.melmetro.com/ns?MirorelOps/v2/info");

			if (Mode == SummaryMode)
			{
				record.WriteAttr("info:type", "summary");
				record.WriteAttr("info:name", title);
				record.WriteAttr("info:title", title);
				record.WriteAttr("info:description", description);
				record.WriteAttr("info:methods", Methods);
				record.WriteAttr("info:keywords", Keywords);
				record.WriteAttr("info:url", Url);
				record.WriteAttr("info:treatas", TreatAs);
				record.WriteAttr("info:properties", Properties);
				record.WriteAttr("info:connection", Connection);
				record.WriteAttr("info:restrictuser", RestrictUser);
				record.WriteAttr("info:restrictrole", RestrictRole);

				// Every key in OtherValues becomes an other:-prefixed attribute on the summary
				// record, keeping the key's lowercased form.
				IReadable otherKeys = this.OtherValues.GetKeys();

				while (otherKeys.HasValue())
				{
					string otherKey = (string) otherKeys.GetValueObject();

					string otherValue = (string)this.OtherValues.Get(otherKey);
					record.WriteAttr("other:" + otherKey, otherValue);
				}

				context.HandleCurrent(record);
			}

			// Collects the names of emitted data attributes, so that an input with the same alias
			// is not emitted a second time below.
			ObjectList3 dataNames = new ObjectList3();

			if (Attributes.Size() != 0)
			{
				for (int index = 0; index < Attributes.Size(); index++)
				{
					// The record is cleared before the name filter runs, so an entry the filter
					// skips still leaves the record empty.
					record.ClearAttr("*");

					QueryOptions attribute = (QueryOptions)Attributes.Get(index);

					if (MirorelHelpers.ContainsIgnoreCase(attribute.Alias, NameFilter))
					{
						record.WriteAttr("info:type", "data");
						record.WriteAttr("info:name", attribute.Alias);
						dataNames.Add((string)attribute.Alias);
						record.WriteAttr("info:datatype", attribute.Schema);
						record.WriteAttr("info:description", attribute.Prefix);
						// required is written as lowercase true or false. The flags below come
						// from bool.ToString and read True or False.
						record.WriteAttr("info:required", (attribute.IsDistinct) ? "true" : "false");
						record.WriteAttr("info:iskey", attribute.IsGrouped.ToString() ?? "");
						record.WriteAttr("info:isreadonly", attribute.IsSorted.ToString() ?? "");
						record.WriteAttr("info:normalized", attribute.IncludeNulls.ToString() ?? "");
						record.WriteAttr("info:isnullable", attribute.Enabled.ToString() ?? "");
						record.WriteAttr("info:properties", attribute.Condition);
						record.WriteAttr("info:columnsize", attribute.Separator);
						record.WriteAttr("info:other", attribute.Order);
						record.WriteAttr("info:alias", attribute.Hint);
						record.WriteAttr("info:scale", attribute.Qualifier);
						record.WriteAttr("info:references", attribute.Description);
						record.WriteAttr("info:relationships", attribute.Suffix);

						if (attribute.Parameters != null && attribute.Parameters.Size() > 0)
							record.SetAttrValues("info:value", attribute.Parameters);

						if (attribute.Source != null)
							record.WriteAttr("info:default", attribute.Source);
						else
							record.WriteAttr("info:default", null);

						// Each item's Cache, filled from other-prefixed markup attributes, is
						// written back as other:* attributes.
						IReadable otherKeys = attribute.Cache.GetKeys();

						while (otherKeys.HasValue())
						{
							string otherKey = (string) otherKeys.GetValueObject();

							string otherValue = (string)attribute.Cache.Get(otherKey);
							record.WriteAttr("other:" + otherKey, otherValue);
						}

						context.HandleCurrent(record);
					}
				}
			}

			// Inputs are emitted only in Summary or Input mode, and only when they pass the name
			// filter and were not already emitted as data attributes.
			if (Mode == SummaryMode || Mode == InputMode)
			{
				for (int index = 0; index < this.Inputs.Size(); index++)
				{
					record.ClearAttr("*");

					QueryOptions input = (QueryOptions)this.Inputs.Get(index);

					if (MirorelHelpers.ContainsIgnoreCase(input.Alias, NameFilter) && !dataNames.Contains(input.Alias))
					{
						record.WriteAttr("info:type", "input");
						record.WriteAttr("info:name", input.Alias);
						record.WriteAttr("info:datatype", input.Schema);
						record.WriteAttr("info:description", input.Prefix);
						record.WriteAttr("info:required", (input.IsDistinct) ? "true" : "false");
						record.WriteAttr("info:group", input.Table ?? "");
						record.WriteAttr("info:source", input.Filter);
						record.WriteAttr("info:style", input.Format);
						record.WriteAttr("info:other", input.Order);
						record.WriteAttr("info:alias", input.Hint);

						if (input.Parameters != null && input.Parameters.Size() > 0)
							record.SetAttrValues("info:value", input.Parameters);

						if (input.Source != null)
							record.WriteAttr("info:default", input.Source);
						else
							record.WriteAttr("info:default", null);

						IReadable otherKeys = input.Cache.GetKeys();

						while (otherKeys.HasValue())
						{
							string otherKey = (string) otherKeys.GetValueObject();

							string otherValue = (string)input.Cache.Get(otherKey);
							record.WriteAttr("other:" + otherKey, otherValue);
						}

						context.HandleCurrent(record);
					}
				}
			}

			// Namespace and output records are emitted only when no data attributes are declared.
			// The two forms are treated as alternatives throughout this class.
			if (Attributes.Size() == 0)
			{
				if (Mode == SummaryMode || Mode == NamespaceMode)
				{
					// Each prefix is read with the URI at the same index. No name filter applies
					// to namespace records.
					for (int index = 0; index < this.Prefixes.Size(); index++)
					{
						record.ClearAttr("*");

						string prefix = (string)this.Prefixes.Get(index);
						string uri = (string)this.NamespaceUris.Get(index);

						record.WriteAttr("info:prefix", prefix);
						record.WriteAttr("info:namespace", uri);
						record.WriteAttr("info:type", "namespace");
						context.HandleCurrent(record);
					}
				}

				if (Mode == SummaryMode || Mode == OutputMode)
				{
					for (int index = 0; index < Outputs.Size(); index++)
					{
						// A qualified alias is split at its first colon into prefix and local
						// name. An unqualified alias takes the first declared prefix, if any. For
						// example, geo:lat gives prefix geo, and lat with Prefixes [x] gives the
						// name x:lat.
						int colon = 0;
						record.ClearAttr("*");

						QueryOptions output = (QueryOptions)Outputs.Get(index);

						if (MirorelHelpers.ContainsIgnoreCase(output.Alias, NameFilter))
						{
							string prefix = "";
							string localName = output.Alias;

							if ((colon = localName.IndexOf(':')) != -1)
							{
								prefix = StringHelper.Substring(localName, 0, colon);
								localName = StringHelper.Substring(localName, colon + 1);
							}
							else if (this.Prefixes.Size() > 0)
								prefix = (string) this.Prefixes.Get(0);

							record.WriteAttr("info:type", "output");
							record.WriteAttr("info:name", (prefix.Length == 0 ? "" : prefix + ":")
									+ localName);

							record.WriteAttr("info:datatype", output.Schema);

							record.WriteAttr("info:description", output.Prefix);
							record.WriteAttr("info:columnsize", output.Separator);
							record.WriteAttr("info:other", output.Order);
							record.WriteAttr("info:alias", output.Hint);

							if (!MirorelHelpers.IsEmpty(prefix))
							{
								// prefixIndex is declared outside the loop so that it still equals
								// Prefixes.Size() after the loop when no prefix matched. In that
								// case the fixed anonymous namespace is written. An empty prefix
								// writes no info:ns at all.
								int prefixIndex = 0;

								for (prefixIndex = 0; prefixIndex < this.Prefixes.Size(); prefixIndex++)
								{
									if (prefix.Equals((string)this.Prefixes.Get(prefixIndex)))
									{
										record.WriteAttr("info:ns", (string)this.NamespaceUris.Get(prefixIndex));
										break;
									}
								}

								if (prefixIndex == this.Prefixes.Size())
									record.WriteAttr("info:ns", "http://www.melmetro.com/ns?MirorelOps/v2/anonymous/");
							}

							IReadable otherKeys = output.Cache.GetKeys();

							while (otherKeys.HasValue())
							{
								string otherKey = (string) otherKeys.GetValueObject();

								string otherValue = (string)output.Cache.Get(otherKey);
								record.WriteAttr("other:" + otherKey, otherValue);
							}

							context.HandleCurrent(record);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds gadget module XML with a fixed 800 by 600 size, the Title as its title and
		/// content loaded from the server root with a fixed query suffix. Each input becomes a
		/// UserPref. It is required when IsDistinct is true, and it is an enum with one EnumValue
		/// per allowed value when Parameters is non-empty.
		/// </summary>
		private string BuildGadget()
		{
			string height = "600";
			string width = "800";
			string author = "MelmeTro Gadget Generator";
			string authorEmail = "info@gadgets.example";
			string scrolling = "true";
			string icon = "http://www.gadgets.example/favicon.ico";
			string titleUrl = "http://www.gadgets.example";

			string gadget = "";

			string contentUrl = MirorelHelpers.GetServerRoot();

			contentUrl += "?@igoogle";

			gadget += "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
			gadget += "\n\t<Module>";
			gadget += "\n\t\t<ModulePrefs title=\"" + Title + "\"";
			gadget += "\n\t\t\t title_url=\"" + titleUrl + "\"";
			gadget += "\n\t\t\t height=\"" + height + "\"";
			gadget += "\n\t\t\t width=\"" + width + "\"";
			gadget += "\n\t\t\t author=\"" + author + "\"";
			gadget += "\n\t\t\t author_email=\"" + authorEmail + "\"";
			gadget += "\n\t\t\t scrolling=\"" + scrolling + "\">";
			gadget += "\n\t\t\t<Icon>" + icon + "</Icon>";
			gadget += "\n\t\t</ModulePrefs>";

			for (int index = 0; index < this.Inputs.Size(); index++)
			{
				QueryOptions input = (QueryOptions)this.Inputs.Get(index);

				string dataType = "string";
				string required = "false";
				string enumValues = "";

				if (input.IsDistinct)
					required = "true";

				if (input.Parameters != null && input.Parameters.Size() > 0)
				{
					for (int valueIndex = 0; valueIndex < input.Parameters.Size(); valueIndex++)
						enumValues += "\n\t\t\t<EnumValue value=\"" + input.Parameters.Get(valueIndex)
								+ "\"/>";

					dataType = "enum";
				}

				gadget += "\n\t\t<UserPref name=\"" + input.Alias + "\" display_name=\"" + input.Prefix + "\"";
				gadget += " datatype=\"" + dataType + "\"";
				gadget += " default_value=\"" + input.Source + "\"";
				// The required attribute's closing quote is supplied by whichever branch follows:
				// `">` before the enum values, or `"/>` for an empty element.
				gadget += " required=\"" + required + "";

				if (enumValues.Length > 0)
					gadget += "\">" + enumValues + "\n\t\t</UserPref>";
				else
					gadget += "\"/>";

			}

			gadget += "\n\t\t<Content preferred_width=\"" + width + "\" preferred_height=\"" + height + "\" type=\"url\" href=\"" + contentUrl + "\"/>";
			gadget += "\n\t</Module>";

			return gadget;
		}

		/// <summary>
		/// Empty: none of the writer callbacks except WriteRowFlagged contribute to the
		/// description.
		/// </summary>
		public void WriteTitle(string text)
		{
		}

		public void WriteHeader(string text)
		{
		}

		/// <summary>
		/// Called by the parser for each element. Only localName selects the branch, and the
		/// attributes come from parser.RootNode. Attribute names are lowercased and mostly matched
		/// by prefix, so desc and description both match. In each chain the first test that matches
		/// wins, so the order of the tests decides which field an attribute fills.
		/// </summary>
		public void WriteRowFlagged(string uri, string localName, string qualifiedName, bool isEmpty)
		{
			ElementNode element = parser.RootNode;

			if (localName.Equals("info"))
			{
				for (int index = 0; index < element.AttributeList.Size(); index++)
				{
					AttributeNode attribute = (AttributeNode) element.AttributeList.Get(index);

					string name = attribute.GetName().ToLower();
					string value = attribute.GetValue();

					// In this branch the other-prefix test comes last. An other-prefixed attribute
					// whose name matches an earlier test, such as other:title, fills that field
					// and not OtherValues.
					if (name.StartsWith("desc"))
						Description = value;
					else if (name.StartsWith("url"))
						Url = value;
					else if (name.StartsWith("title"))
						Title = value;
					else if (name.StartsWith("style"))
						Style = value;
					else if (name.Equals("link"))
						Link = value;
					else if (StringHelper.EqualsIgnoreCase(name, "strict"))
					{
						string text = value;
						// Any case of true sets the flag, and any other text clears it.
						IsStrict = text.ToLower().Equals("true") ? true : false;
					}
					else if (StringHelper.EqualsIgnoreCase(name, "treatas"))
						TreatAs = value;
					else if (StringHelper.EqualsIgnoreCase(name, "keywords"))
						Keywords = value;
					else if (name.StartsWith("prop"))
						Properties = value;
					else if (StringHelper.EqualsIgnoreCase(name, "validate"))
					{
						string text = value;
						// Sets ValidateMode to 1 for any case of true and to 0 otherwise. It can
						// no longer be -1, so ValidateInputs stops mattering for this operation.
						ValidateMode = text.ToLower().Equals("true") ? 1 : 0;
					}
					else if (StringHelper.EqualsIgnoreCase(name, "compileoptions"))
						compileOptions = ParseCompileOptions(value);
					else if (StringHelper.EqualsIgnoreCase(name, "connection"))
						Connection = value;
					else if (StringHelper.EqualsIgnoreCase(name, "restrictuser"))
						RestrictUser = value;
					else if (StringHelper.EqualsIgnoreCase(name, "restrictrole"))
						RestrictRole = value;
					else if (attribute.GetPrefix().Equals("other"))
						this.OtherValues.Put(name, value);
				}

				return;
			}

			// input defn
			if (localName.Equals("input"))
			{
				// Builds one input parameter. The other-prefix test is checked first, so those
				// attributes land only in Cache. Mapping: desc to Prefix, nam to Alias, req to
				// IsDistinct, def to Source, type to Schema, value to Parameters, style to Format,
				// source or src to Filter, group to Table, key to IsGrouped, prop to Condition,
				// other to Order, alias to Hint and validate to Limit.
				QueryOptions option = new QueryOptions();

				for (int index = 0; index < element.AttributeList.Size(); index++)
				{
					AttributeNode attribute = (AttributeNode) element.AttributeList.Get(index);

					string name = attribute.GetName().ToLower();
					string value = attribute.GetValue();

					if (attribute.GetPrefix().ToLower().Equals("other"))
						option.Cache.Put(name, value);
					else if (name.StartsWith("desc"))
						option.Prefix = value;
					else if (name.StartsWith("nam"))
						option.Alias = value;
					else if (name.StartsWith("req"))
					{
						string text = value;
						option.IsDistinct = text.ToLower().Equals("true") ? true : false;
					}
					else if (name.StartsWith("def"))
						option.Source = value;
					else if (name.StartsWith("type"))
						option.Schema = value;
					else if (name.StartsWith("value"))
					{
						string text = value;

						// The allowed values are split on commas and each one is trimmed in place.
						// Later checks compare input values against these trimmed strings exactly.
						option.Parameters = MirorelHelpers.SplitTokens(text, ",");

						for (int valueIndex = 0; valueIndex < option.Parameters.Size(); valueIndex++)
						{
							string entry = (string)option.Parameters.Get(valueIndex);
							option.Parameters.SetAt(entry.Trim(), valueIndex);
						}
					}
					else if (name.StartsWith("style"))
						option.Format = value;
					else if (name.Equals("source") || name.Equals("src"))
					{
						// Only the exact names source or src match here. A parsed name that is
						// neither Realm nor Persistent keeps only its Scheme, and anything else
						// sets Filter to null.
						option.Filter = value;
						ConnectionOptions source = MirorelHelpers.ParseMirorelName(option.Filter);

						if (source != null && !source.Realm && !source.Persistent)
							option.Filter = source.Scheme;
						else
							option.Filter = null;
					}
					else if (name.Equals("group"))
						option.Table = value;
					else if (name.StartsWith("key"))
					{
						string text = value;
						option.IsGrouped = text.ToLower().Equals("true") ? true : false;
					}
					else if (name.StartsWith("prop"))
						option.Condition = value;
					else if (name.StartsWith("other"))
						option.Order = value;
					else if (name.StartsWith("alias"))
						option.Hint = value;
					else if (name.StartsWith("validate"))
					{
						string text = value;
						// Limit becomes 1 or 0 and is read later through IsValidationEnabled,
						// together with ValidateMode.
						option.Limit = text.ToLower().Equals("true") ? 1 : 0;
					}
				}

				this.Inputs.Append(option);
				return;
			}

			if (localName.Equals("attr"))
			{
				// Builds one data attribute with the same mapping as input, plus readonly to
				// IsSorted, normalized to IncludeNulls, isnullable to Enabled, columnsize to
				// Separator, decimaldigits, numericscale or scale to Qualifier, reference to
				// Description and relationships to Suffix.
				QueryOptions option = new QueryOptions();

				for (int index = 0; index < element.AttributeList.Size(); index++)
				{
					AttributeNode attribute = (AttributeNode) element.AttributeList.Get(index);

					string name = attribute.GetName().ToLower();
					string kind = attribute.GetPrefix().ToLower();
					string value = attribute.GetValue();

					if (kind.Equals("other"))
						option.Cache.Put(name, value);
					else if (name.StartsWith("desc"))
						option.Prefix = value;
					else if (name.StartsWith("nam"))
						option.Alias = value;
					else if (name.StartsWith("style"))
						option.Format = value;
					else if (name.StartsWith("req"))
					{
						string text = value;
						option.IsDistinct = text.ToLower().Equals("true") ? true : false;
					}
					else if (name.StartsWith("def"))
						option.Source = value;
					else if (name.StartsWith("type"))
						option.Schema = value;
					else if (name.StartsWith("value"))
					{
						string text = value;
						option.Parameters = MirorelHelpers.SplitTokens(text, ",");

						for (int valueIndex = 0; valueIndex < option.Parameters.Size(); valueIndex++)
						{
							string entry = (string)option.Parameters.Get(valueIndex);
							option.Parameters.SetAt(entry.Trim(), valueIndex);
						}
					}
					else if (name.StartsWith("key"))
					{
						string text = value;
						option.IsGrouped = text.ToLower().Equals("true") ? true : false;
					}
					else if (name.StartsWith("readonly"))
					{
						string text = value;
						option.IsSorted = text.ToLower().Equals("true") ? true : false;
					}
					else if (name.StartsWith("normalized"))
					{
						string text = value;
						option.IncludeNulls = text.ToLower().Equals("true") ? true : false;
					}
					else if (name.StartsWith("isnullable"))
					{
						string text = value;
						option.Enabled = text.ToLower().Equals("true") ? true : false;
					}
					else if (name.StartsWith("prop"))
						option.Condition = value;
					else if (StringHelper.EqualsIgnoreCase(name, "columnsize"))
						option.Separator = value;
					else if (StringHelper.EqualsIgnoreCase(name, "decimaldigits")
							|| StringHelper.EqualsIgnoreCase(name, "numericscale")
							|| StringHelper.EqualsIgnoreCase(name, "scale"))
						option.Qualifier = value;
					else if (name.StartsWith("other"))
						option.Order = value;
					else if (name.StartsWith("alias"))
						option.Hint = value;
					else if (name.StartsWith("reference"))
						option.Description = value;
					else if (name.StartsWith("validate"))
					{
						string text = value;
						option.Limit = text.ToLower().Equals("true") ? 1 : 0;
					}
					else if (name.StartsWith("relationships"))
						option.Suffix = value;
				}

				Attributes.Append(option);
				return;
			}

			if (localName.Equals("ns"))
			{
				// Reads a namespace declaration from pref... and name... attributes. The pair is
				// appended only when a prefix was found, which keeps Prefixes and NamespaceUris
				// the same length.
				XmlNamespaceDecl declaration = new XmlNamespaceDecl();

				for (int index = 0; index < element.AttributeList.Size(); index++)
				{
					AttributeNode attribute = (AttributeNode) element.AttributeList.Get(index);

					string name = attribute.GetName().ToLower();
					string value = attribute.GetValue();

					if (name.StartsWith("pref"))
						declaration.Prefix = value;
					else if (name.StartsWith("name"))
						declaration.Uri = value;
				}

				declaration.Build(declaration.Prefix, declaration.Uri);

				if (declaration.Prefix != null)
				{
					this.Prefixes.Append(declaration.Prefix);
					this.NamespaceUris.Append(declaration.Uri);
				}
			}
			else if (localName.Equals("output"))
			{
				// Builds one output field. Unlike input, name and group must match exactly, so
				// abbreviations such as nam are not accepted here.
				QueryOptions output = new QueryOptions();

				for (int index = 0; index < element.AttributeList.Size(); index++)
				{
					AttributeNode attribute = (AttributeNode) element.AttributeList.Get(index);

					string name = attribute.GetName().ToLower();
					string kind = attribute.GetPrefix().ToLower();
					string value = attribute.GetValue();

					if (kind.Equals("other"))
						output.Cache.Put(name, value);
					else if (name.StartsWith("desc"))
						output.Prefix = value;
					else if (name.Equals("name"))
						output.Alias = value;
					else if (name.StartsWith("type"))
						output.Schema = value;
					else if (name.Equals("group"))
						output.Table = value;
					else if (StringHelper.EqualsIgnoreCase(name, "columnsize"))
						output.Separator = value;
					else if (name.StartsWith("other"))
						output.Order = value;
					else if (name.StartsWith("alias"))
						output.Hint = value;
				}

				Outputs.Append(output);
			}
		}

		public void WriteFooter(string text)
		{
		}

		public void WriteNumbered(int number, string text)
		{
		}

		public void WriteList(string name, string[] items)
		{
		}

		public void WriteNote(string text)
		{
		}

		public void WriteCaption(string text)
		{
		}

		public void WriteSummary(string text)
		{
		}

		public void WriteKeyValue(string key, string value)
		{
		}

		public void WriteRowMarked(string uri, string localName, string qualifiedName, bool isEmpty)
		{
		}

		public void WriteDivider(string first, string second)
		{
		}

		/// <summary>
		/// Formats one option for the usage report. The first line is the padded name and its
		/// description, then an indented Allowed Values line joined with commas when Parameters is
		/// non-empty, then a Default line when Source is not null. For example, q with values a and
		/// b adds "Allowed Values : a, b".
		/// </summary>
		private string DescribeOption(QueryOptions option)
		{
			string text = "";

			text = text + " " + FormatLabel(option.Alias) + option.Prefix + "\n";

			if (option.Parameters != null && option.Parameters.Size() > 0)
			{
				text = text + " " + FormatLabel("") + " Allowed Values : ";

				for (int index = 0; index < option.Parameters.Size(); index++)
				{
					if (index != 0)
						text += ", ";

					text += (string)option.Parameters.Get(index);
				}

				text += "\n";
			}

			if (option.Source != null)
				text = text + " " + FormatLabel("") + " Default : " + option.Source + "\n";

			return text;

		}

		/// <summary>
		/// Left-aligns the label in 20 characters and adds " : ". For example, Name becomes Name,
		/// 16 spaces, then " : ". Longer labels are not cut.
		/// </summary>
		private string FormatLabel(string label)
		{
			return String.Format("{0,-20}", label) + " : ";
		}

		public string GetDefaultPrefix()
		{
			return DefaultPrefix;
		}

		public string GetDescription() {
			return Description;
		}

		public ObjectList3 GetInputs() {
			return this.Inputs;
		}

		public ObjectList3 GetNamespaceUris() {
			return this.NamespaceUris;
		}

		public ObjectList3 GetOutputs() {
			return this.Outputs;
		}

		public ObjectList3 GetPrefixes() {
			return this.Prefixes;
		}

		/// <summary>
		/// Joins the non-empty input Filter values, each preceded by a space. For example, Filters
		/// db and empty give " db".
		/// </summary>
		public string GetInputSources()
		{
			string sources = "";

			for (int index = 0; index < this.Inputs.Size(); index++)
			{
				string source = ((QueryOptions) this.GetInputs().Get(index)).Filter;

				if (!source.Equals(""))
					sources = sources + " " + source;
			}
			return sources;
		}

		/// <summary>
		/// Checks and collects the values for the declared data attributes into a new info_item
		/// record, then runs CollectInputs for the declared inputs without a profile. Paging keys
		/// are copied from the input, and the title, description and link are written to the meta
		/// item. The returned record holds one entry per attribute name, and any rule broken along
		/// the way throws.
		/// </summary>
		public DataRecord BuildOperationRequest(DataRecord input, RequestContext context)
		{
			DataRecord item = context.PeekMeta();
			DataRecord postData = context.EnsureItem("_postdata");
			postData.SetStrictFlag(true);

			DataRecord pathItem = new DataRecord("pathinfo_item");

			// Parses the meta item's odata:path into pathItem. A true result adds FormatAsEntry to
			// the response trace, and per-attribute path values are copied below.
			if (MirorelHelpers.ParseCallArguments(item.GetAttr("odata:path", false), pathItem))
				MirorelHelpers.AppendTraceLine("FormatAsEntry", context.responseState);

			DataRecord info = new DataRecord("info_item");

			// Gathers the Scheme of each key attribute (IsGrouped). After the loop, a single key
			// that received no value is filled from the path's _defaultVALUE.
			ObjectList3 keys = new ObjectList3();

			for (int index = 0; index < Attributes.Size(); index++)
			{
				QueryOptions option = (QueryOptions)Attributes.Get(index);
				// Spaces are removed from the alias before parsing, and an alias that does not
				// parse throws.
				ConnectionOptions name = MirorelHelpers.ParseMirorelName(option.Alias.Replace(" ", ""));

				if (name == null)
					throw new MirorelException(infoName,
							"Info could not be processed. An invalid attribute name '"
									+ option.Alias + "' was used.");

				if (option.IsGrouped)
					keys.Add(name.Scheme);

				if (!name.Realm && !name.Persistent)
				{
					// Lookup order for a value: posted data by Hint, or by Alias when Hint is
					// empty; then by Scheme; then by Path; then the input by Scheme; then the
					// input by Path. The first non-null value wins.
					string value = postData.GetAttr(MirorelHelpers.IsEmpty(option.Hint) ? option.Alias : option.Hint, false);

					if (value == null)
						value = postData.GetAttr(name.Scheme, false);

					if (value == null)
						value = postData.GetAttr(name.Path, false);

					if (pathItem.Get(name.Scheme) != null)
						item.SetAttr("odatapath:" + name.Scheme, pathItem.Get(name.Scheme));

					// This runs even when posted data already supplied a value, so more than one
					// input value under the Scheme always throws.
					if (input.CountAttr(name.Scheme, true) > 1)
						throw new MirorelException(infoName, "The data table " + GetDisplayName()
								+ " expects a single value for the attribute '"
								+ option.Alias + "'. More than one value was provided.");

					if (value == null)
						value = input.Get(name.Scheme);

					if (value == null)
						value = input.Get(name.Path);

					if (value != null)
					{
						// The loop stops at the first exact match, so reaching Size means no
						// allowed value matched. allowed then holds the whole list for the
						// message. For example, values a and b with input c gives "a, b".
						if (option.Parameters != null && option.Parameters.Size() > 0)
						{
							int allowedIndex = 0;
							string allowed = "";

							for (allowedIndex = 0; allowedIndex < option.Parameters.Size(); allowedIndex++)
							{
								if (allowedIndex != 0)
									allowed += ", ";

								allowed += (string)option.Parameters.Get(allowedIndex);

								if (value.Equals((string)option.Parameters.Get(allowedIndex)))
									break;
							}

							if (allowedIndex == option.Parameters.Size())
								throw new MirorelException(infoName,
										"The data table "
												+ GetDisplayName()
												+ " expects one of the following as a value for the attribute '"
												+ option.Alias
												+ "'. The eligible values are: "
												+ allowed);
						}

						// The markup check runs when either the operation-wide or the per-option
						// setting resolves to enabled.
						if (IsValidationEnabled(ValidateMode) || IsValidationEnabled(option.Limit))
							if (!IsSafeInput(value))
								throw ResourceMessages2.CreateError(infoName,
										"Invalid input for attribute {0} to operation {1}.",
										new object[] { option.Alias, GetDisplayName() });
					}

					// Set even when no value was found, so every plain attribute has an entry.
					info.SetAttr(name.Scheme, value);
				}
				else if (name.Realm)
				{
					// Realm names take every input value under Path, check each one and copy the
					// whole list, which may be null.
					ObjectList3 values = input.GetAttrValues(name.Path, true);

					if (values != null)
					{
						for (int valueIndex = 0; valueIndex < values.Size(); valueIndex++)
						{
							string entry = (string)values.Get(valueIndex);

							if (option.Parameters != null && option.Parameters.Size() > 0)
							{
								int allowedIndex = 0;
								string allowed = "";

								for (allowedIndex = 0; allowedIndex < option.Parameters.Size(); allowedIndex++)
								{
									if (allowedIndex != 0)
										allowed += ", ";

									allowed += (string)option.Parameters.Get(allowedIndex);

									if (entry.Equals((string)option.Parameters.Get(allowedIndex)))
										break;
								}

								if (allowedIndex == option.Parameters.Size())
									throw new MirorelException(infoName,
											"The operation "
													+ GetDisplayName()
													+ " expects one of the following as a value for the attribute '"
													+ option.Alias
													+ "'. The eligible values are: "
													+ allowed);
							}

							if (IsValidationEnabled(ValidateMode) || IsValidationEnabled(option.Limit))
								if (!IsSafeInput(entry))
									throw ResourceMessages2.CreateError(infoName,
											"Invalid input for attribute {0} to operation {1}.",
											new object[] { option.Alias, GetDisplayName() });
						}

					}

					info.SetAttrValues(name.Path, values);
				}
				else
					throw new MirorelException(infoName,
							"Info could not be processed. An invalid attribute name '"
									+ option.Alias + "' was used.");
			}

			// Applies only when exactly one key attribute exists, it got no value and the path
			// supplied a bare default value. For example, a key id and such a path produces
			// odatapath:id on the meta item.
			if (keys.Size() == 1 && info.Get((string)keys.Get(0)) == null
					&& pathItem.GetAttr("_defaultVALUE", false) != null)
				item.SetAttr("odatapath:" + ((string) keys.Get(0)),
						pathItem.GetAttr("_defaultVALUE", false));

			// A null profile skips the profile-store lookup inside CollectInputs.
			CollectInputs(context, info, input, null);

			string nextKey = "rows@next";
			string nextValue = input.GetAttr(nextKey, true);

			// The paging and iterator keys are copied only when CollectInputs did not already set
			// them.
			if (nextValue != null && info.GetAttr(nextKey, false) == null)
				info.SetAttr(nextKey, nextValue);

			string iteratorKey = "iterator@key";
			string iteratorValue = input.GetAttr(iteratorKey, true);

			if (iteratorValue != null && info.GetAttr(iteratorKey, false) == null)
				info.SetAttr(iteratorKey, iteratorValue);

			item.SetAttr("_opname", GetDisplayName());

			if (Title.Length > 0)
				item.WriteAttr("rss:title", Title);
			else
				item.WriteAttr("rss:title", GetDisplayName());

			item.WriteAttr("rss:description", Description);

			// A link is added only when the meta item has none. Link is used when set, otherwise
			// the server root with ?@html.
			if (item.GetValueCount("rss:link") == 0)
			{
				if (Link.Length > 0)
					item.WriteAttr("rss:link", Link);
				else
				{
					string link = MirorelHelpers.GetServerRoot() + "?@html";

					if (link.Length > 0)
						item.WriteAttr("rss:link", link);
				}
			}

			return info;
		}

		/// <summary>
		/// Applies the declared inputs to the request values and writes what it finds into target.
		/// A plain name takes exactly one input value; more than one throws; none falls back to the
		/// profile store (when a profile is given), then to the default. A required input still not
		/// found throws. A Realm name copies all values, and one declared required must have at
		/// least one. Other names copy every input attribute that ListAttrs matches to Alias, under
		/// the matched name.
		/// </summary>
		private void CollectInputs(RequestContext context, DataRecord target, DataRecord input, string profile)
		{
			for (int index = 0; index < this.Inputs.Size(); index++)
			{
				QueryOptions option = (QueryOptions)this.Inputs.Get(index);
				ConnectionOptions name = MirorelHelpers.ParseMirorelName(option.Alias.Replace(" ", ""));

				if (name == null)
					throw ResourceMessages2.CreateError(infoName,
							"The inputs could not be processed. An invalid attribute name '{0}' was used.",
							new object[] { option.Alias });

				if (!name.Realm && !name.Persistent)
				{
					bool found = false;
					// value starts as null, so the count check below always runs. found, not
					// value, decides the later steps, so an empty-string default still counts as
					// found and is written.
					string value = null;

					if (value == null)
					{
						int count = input.CountAttr(name.Path, true);

						if (count == 1)
						{
							found = true;
							value = input.Get(name.Path);

							if (option.Parameters != null && option.Parameters.Size() > 0)
							{
								int allowedIndex = 0;
								string allowed = "";

								for (allowedIndex = 0; allowedIndex < option.Parameters.Size(); allowedIndex++)
								{
									if (allowedIndex != 0)
										allowed += ", ";

									allowed += (string)option.Parameters.Get(allowedIndex);

									if (value.Equals((string)option.Parameters.Get(allowedIndex)))
										break;
								}

								// The allowed values are joined with ", " in this branch, and the
								// message text is looked up through ResourceMessages2.
								if (allowedIndex == option.Parameters.Size())
									throw ResourceMessages2.CreateError(infoName,
											"The operation {0} expects one of the following as a value for the attribute {1}'. The eligible values are: {2}.",
											new object[] { GetDisplayName(), option.Alias, allowed });
							}

							if ((IsValidationEnabled(ValidateMode) || IsValidationEnabled(option.Limit)) && !IsSafeInput(value))
								throw ResourceMessages2.CreateError(infoName,
										"Invalid input for attribute {0} to operation {1}.",
										new object[] { option.Alias, GetDisplayName() });
						}
						else if (count > 1)
							throw ResourceMessages2.CreateError(infoName,
									"The operation {0} expects a single value for the attribute {1}. More than one value was provided.",
									new object[] { GetDisplayName(), option.Alias });
					}

					if (!found && !MirorelHelpers.IsEmpty(option.Filter))
					{
						// The profile lookup happens only when a profile is passed, as
						// BuildInfoItem does. Filter names the key read from the ProfileStore.
						string profileValue = null;

						if (profileValue == null && profile != null)
						{
							ProfileStore store = new ProfileStore(profile);
							profileValue = store.GetValue(option.Filter);
						}

						if (profileValue != null)
						{
							value = profileValue;
							found = true;
						}
					}

					if (!found && option.Source != null)
					{
						value = option.Source;
						found = true;
					}

					if (option.IsDistinct && !found)
						throw ResourceMessages2.CreateError(infoName,
								"The attribute {0} is required by {1}.", new object[] { option.Alias, GetDisplayName() });

					if (found)
						target.SetAttr(name.Path, value);
				}
				else if (name.Realm)
				{
					ObjectList3 values = input.GetAttrValues(name.Path, true);

					// A required Realm input needs at least one value. The list is copied even
					// when it is null.
					if (option.IsDistinct)
						if (values == null || values.Size() == 0)
							throw ResourceMessages2.CreateError(infoName,
									"The attribute {0} is required by {1}.",
									new object[] { option.Alias, GetDisplayName() });

					if (values != null)
					{
						for (int valueIndex = 0; valueIndex < values.Size(); valueIndex++)
						{
							string entry = (string)values.Get(valueIndex);

							if (option.Parameters != null && option.Parameters.Size() > 0)
							{
								int allowedIndex = 0;
								string allowed = "";

								for (allowedIndex = 0; allowedIndex < option.Parameters.Size(); allowedIndex++)
								{
									if (allowedIndex != 0)
										allowed += ", ";

									allowed += (string)option.Parameters.Get(allowedIndex);

									if (entry.Equals((string)option.Parameters.Get(allowedIndex)))
									{
										break;
									}
								}

								if (allowedIndex == option.Parameters.Size())
									throw ResourceMessages2.CreateError(infoName,
											"The operation {0} expects one of the following as a value for the attribute {1}. The eligible values are: {2}.",
											new object[] { GetDisplayName(), option.Alias, allowed });
							}

							if (IsValidationEnabled(ValidateMode) || IsValidationEnabled(option.Limit))
								if (!IsSafeInput(entry))
									throw ResourceMessages2.CreateError(infoName,
											"Invalid input for attribute {0} to operation {1}.",
											new object[] { option.Alias, GetDisplayName() });
						}
					}

					target.SetAttrValues(name.Path, values);
				}
				else
				{
					ObjectList3 matches = input.ListAttrs(option.Alias, true);

					// In this branch, required means at least one matching attribute name, and the
					// allowed values in the error message are separated by newlines.
					if (option.IsDistinct && matches.Size() == 0)
						throw ResourceMessages2.CreateError(infoName,
								"At least one attribute matching {0} is required to call the operation {1}.",
								new object[] { option.Alias, GetDisplayName() });

					for (int matchIndex = 0; matchIndex < matches.Size(); matchIndex++)
					{
						string match = (string)matches.Get(matchIndex);
						ObjectList3 values = input.GetAttrValues(match, true);

						if (values != null)
						{
							for (int valueIndex = 0; valueIndex < values.Size(); valueIndex++)
							{
								string entry = (string)values.Get(valueIndex);

								if (option.Parameters != null && option.Parameters.Size() > 0)
								{
									int allowedIndex = 0;
									string allowed = "";

									for (allowedIndex = 0; allowedIndex < option.Parameters.Size(); allowedIndex++)
									{
										allowed = allowed + (string)option.Parameters.Get(allowedIndex) + "\n";

										if (entry.Equals((string)option.Parameters.Get(allowedIndex)))
											break;
									}

									if (allowedIndex == option.Parameters.Size())
										throw ResourceMessages2.CreateError(infoName,
												"The operation {0} expects one of the following as a value for the attribute {1}. The eligible values are: {2}.",
												new object[] { GetDisplayName(), option.Alias, allowed });
								}

								if (IsValidationEnabled(ValidateMode) || IsValidationEnabled(option.Limit))
									if (!IsSafeInput(entry))
										throw ResourceMessages2.CreateError(infoName,
												"Invalid input for attribute {0} to operation {1}.",
												new object[] { match, GetDisplayName() });
							}
						}

						target.SetAttrValues(match, values);
					}
				}
			}
		}

		/// <summary>
		/// Collects the declared inputs using the application root as profile; data attributes are
		/// not processed here. It then sets the meta item's title, description, link and treatas.
		/// Finally it declares every namespace pair on the output record and returns the collected
		/// info_item.
		/// </summary>
		public DataRecord BuildInfoItem(DataRecord input, RequestContext context) {
			DataRecord record = context.PeekOutput();
			DataRecord item = context.PeekMeta();
			string profile = context.responseState.AppRoot;

			DataRecord info = new DataRecord("info_item");

			this.CollectInputs(context, info, input, profile);

			item.SetAttr("_opname", GetDisplayName());

			if (Title.Length > 0)
				item.WriteAttr("rss:title", Title);
			else
				item.WriteAttr("rss:title", GetDisplayName());
			item.WriteAttr("rss:description", Description);

			if (item.GetValueCount("rss:link") == 0) {
				if (Link.Length > 0)
					item.WriteAttr("rss:link", Link);
				else {
					string link = MirorelHelpers.GetServerRoot() + "?@html";

					if (link.Length > 0)
						item.WriteAttr("rss:link", link);
				}
			}

			// treatas is added only when the meta item has none and TreatAs was set.
			if (item.GetValueCount("rss:treatas") == 0 && TreatAs != null)
				item.WriteAttr("rss:treatas", TreatAs);

			// Declares the prefixes from last to first. The first declared prefix is then moved to
			// the front and stored as DefaultPrefix. For example, prefixes a and b declare b then
			// a, and DefaultPrefix becomes a. With no prefixes, DefaultPrefix is left unchanged.
			for (int index = this.Prefixes.Size() - 1; index >= 0; index--) {
				string prefix = (string)this.Prefixes.Get(index);
				string uri = (string)this.NamespaceUris.Get(index);
				record.ResetAttr(prefix, uri);

				if (index == 0) {
					record.MovePrefixFirst(prefix);
					DefaultPrefix = prefix;
				}
			}

			return info;
		}

		/// <summary>
		/// Writes the description onto a DataRecord as info:* attributes and index-aligned value
		/// lists. With no data attributes, it writes the namespace pairs, the input field lists and
		/// the output lists. Otherwise it writes only the attr lists.
		/// </summary>
		public void WriteInfoProperties(DataRecord item)
		{
			item.SetAttr("info:operation", OperationName);
			item.SetAttr("info:operation@title", Title);
			item.SetAttr("info:operation@description", Description);
			item.SetAttr("info:operation@methods", Methods);

			if (this.Attributes.Size() == 0)
			{
				ObjectList3 prefixes = new ObjectList3();
				ObjectList3 uris = new ObjectList3();

				for (int index = 0; index < this.Prefixes.Size(); index++)
				{
					string prefix = (string)this.Prefixes.Get(index);
					string uri = (string)this.NamespaceUris.Get(index);

					prefixes.Add(prefix);
					uris.Add(uri);
				}

				item.SetAttrValues("info:prefix", prefixes);
				item.SetAttrValues("info:prefix@ns", uris);

				ObjectList3 names = new ObjectList3();
				ObjectList3 descriptions = new ObjectList3();
				ObjectList3 defaults = new ObjectList3();
				ObjectList3 sources = new ObjectList3();
				ObjectList3 styles = new ObjectList3();
				ObjectList3 groups = new ObjectList3();
				ObjectList3 dataTypes = new ObjectList3();
				ObjectList3 others = new ObjectList3();
				ObjectList3 aliases = new ObjectList3();
				ObjectList3 keys = new ObjectList3();
				ObjectList3 valueLists = new ObjectList3();
				ObjectList3 requireds = new ObjectList3();
				ObjectList3 nullDefaults = new ObjectList3();

				for (int index = 0; index < this.Inputs.Size(); index++)
				{
					QueryOptions input = (QueryOptions)this.Inputs.Get(index);
					names.Add(input.Alias);
					descriptions.Add(input.Prefix);

					// A missing default is stored as an empty string with nulldefault true.
					// LoadAttributeList reads that pair back as a null Source.
					if (input.Source == null)
					{
						defaults.Add("");
						nullDefaults.Add("true");
					}
					else
					{
						defaults.Add(input.Source);
						nullDefaults.Add("false");
					}

					sources.Add(input.Filter);
					styles.Add(input.Format);
					groups.Add(input.Table);
					dataTypes.Add(input.Schema);
					others.Add(input.Order);
					aliases.Add(input.Hint);
					keys.Add((input.IsGrouped) ? "true" : "false");

					string valueText = "";

					if (input.Parameters != null && input.Parameters.Size() > 0)
					{
						for (int valueIndex = 0; valueIndex < input.Parameters.Size(); valueIndex++)
						{
							if (valueIndex != 0)
								valueText += ",";

							valueText += (string)input.Parameters.Get(valueIndex);
						}
					}

					valueLists.Add(valueText);
					// Stored as True or False from bool.ToString. LoadAttributeList lowercases
					// before comparing, so either case reads back.
					requireds.Add((input.IsDistinct.ToString() ?? ""));
				}

				item.SetAttrValues("info:input@name", names);
				item.SetAttrValues("info:input@description", descriptions);
				item.SetAttrValues("info:input@default", defaults);
				item.SetAttrValues("info:input@nulldefault", nullDefaults);
				item.SetAttrValues("info:input@source", sources);
				item.SetAttrValues("info:input@style", styles);
				item.SetAttrValues("info:input@group", groups);
				item.SetAttrValues("info:input@ds:type", dataTypes);
				item.SetAttrValues("info:input@other", others);
				item.SetAttrValues("info:input@alias", aliases);
				item.SetAttrValues("info:input@key", keys);
				item.SetAttrValues("info:input@required", requireds);

				names = new ObjectList3();
				dataTypes = new ObjectList3();
				descriptions = new ObjectList3();
				others = new ObjectList3();
				aliases = new ObjectList3();

				for (int index = 0; index < this.Outputs.Size(); index++)
				{
					QueryOptions output = (QueryOptions)this.Outputs.Get(index);
					names.Add(output.Alias);
					descriptions.Add(output.Prefix);
					dataTypes.Add(output.Schema);
					others.Add(output.Order);
					aliases.Add(output.Hint);
				}

				// The output names are stored under info:output itself, which is the name list
				// LoadAttributeList reads for outputs.
				item.SetAttrValues("info:output", names);
				item.SetAttrValues("info:output@description", descriptions);
				item.SetAttrValues("info:output@datatype", dataTypes);
				item.SetAttrValues("info:output@other", others);
				item.SetAttrValues("info:output@alias", aliases);
			}
			else
			{
				ObjectList3 names = new ObjectList3();
				ObjectList3 descriptions = new ObjectList3();
				ObjectList3 styles = new ObjectList3();
				ObjectList3 dataTypes = new ObjectList3();
				ObjectList3 others = new ObjectList3();
				ObjectList3 aliases = new ObjectList3();
				ObjectList3 keys = new ObjectList3();
				ObjectList3 readOnlys = new ObjectList3();
				ObjectList3 valueLists = new ObjectList3();

				for (int index = 0; index < this.Attributes.Size(); index++)
				{
					QueryOptions attribute = (QueryOptions)this.Attributes.Get(index);
					names.Add(attribute.Alias);
					descriptions.Add(attribute.Prefix);
					styles.Add(attribute.Format);
					dataTypes.Add(attribute.Schema);
					others.Add(attribute.Order);
					aliases.Add(attribute.Hint);
					keys.Add((attribute.IsGrouped) ? "true" : "false");
					readOnlys.Add((attribute.IsSorted) ? "true" : "false");

					string valueText = "";

					if (attribute.Parameters != null && attribute.Parameters.Size() > 0)
					{
						for (int valueIndex = 0; valueIndex < attribute.Parameters.Size(); valueIndex++)
						{
							if (valueIndex != 0)
								valueText += ",";

							valueText += (string)attribute.Parameters.Get(valueIndex);
						}
					}

					valueLists.Add(valueText);
				}

				item.SetAttrValues("info:attr@name", names);
				item.SetAttrValues("info:attr@description", descriptions);
				item.SetAttrValues("info:attr@style", styles);
				item.SetAttrValues("info:attr@xs:type", dataTypes);
				item.SetAttrValues("info:attr@other", others);
				item.SetAttrValues("info:attr@alias", aliases);
				item.SetAttrValues("info:attr@key", keys);
				item.SetAttrValues("info:attr@readonly", readOnlys);
			}
		}

		/// <summary>
		/// Builds the info XML sent for the infoxml content type. The root carries title, methods
		/// and description. Without data attributes, ns, input and output elements follow;
		/// otherwise only attr elements. Optional attributes are written only when their value is
		/// non-empty.
		/// </summary>
		public string BuildInfoXml()
		{
			string xml = "";

			xml = "<info xmlns:mirorel=\"http://www.melmetro.com/ns?MirorelOps/v2/\" ";
			xml = xml + "xmlns:xs=\"http://www.w3.org/2001/XMLSchema-instance\" ";

			xml = xml + "title=\"" + Title + "\"";
			xml = xml + " methods=\"" + Methods + "\"";
			xml = xml + " description=\"" + GetDescription() + "\">\n";

			if (this.Attributes.Size() == 0)
			{
				for (int index = 0; index < this.Prefixes.Size(); index++)
				{
					string prefix = (string)this.Prefixes.Get(index);
					string uri = (string)this.NamespaceUris.Get(index);
					xml += "<ns prefix=\"" + prefix + "\" name=\"" + uri + "\"/>\n";
				}

				for (int index = 0; index < this.Inputs.Size(); index++)
				{
					QueryOptions input = (QueryOptions)this.Inputs.Get(index);

					xml = xml + "<input name=\"" + input.Alias + "\" ";
					xml = xml + "description=\"" + MirorelHelpers.XmlEncode(input.Prefix) + "\" ";

					// A null or empty default is left out here. BuildInfoDocument leaves out only
					// a null default.
					if (!MirorelHelpers.IsEmpty(input.Source))
						xml = xml + "default=\"" + MirorelHelpers.XmlEncode(input.Source) + "\" ";

					if (!MirorelHelpers.IsEmpty(input.Filter))
						xml = xml + "source=\"" + input.Filter + "\" ";

					if (!MirorelHelpers.IsEmpty(input.Format))
						xml = xml + "style=\"" + input.Format + "\" ";

					if (!MirorelHelpers.IsEmpty(input.Table))
						xml = xml + "group=\"" + input.Table + "\" ";

					if (!MirorelHelpers.IsEmpty(input.Schema))
						xml = xml + "xs:type=\"" + input.Schema + "\" ";

					if (!MirorelHelpers.IsEmpty(input.Order))
						xml = xml + "other=\"" + input.Order + "\" ";

					if (!MirorelHelpers.IsEmpty(input.Hint))
						xml = xml + "alias=\"" + input.Hint + "\" ";

					if (input.IsGrouped)
						xml += "key=\"true\" ";

					if (input.Parameters != null && input.Parameters.Size() > 0) {
						xml += "values=\"";

						for (int valueIndex = 0; valueIndex < input.Parameters.Size(); valueIndex++) {
							if (valueIndex != 0)
								xml += ",";

							xml += (string)input.Parameters.Get(valueIndex);
						}

						xml += "\" ";
					}

					// required is written from bool.ToString, so it reads True or False.
					xml = xml + "required=\"" + input.IsDistinct.ToString() + "\" ";
					xml += "/>\n";
				}

				for (int index = 0; index < this.Outputs.Size(); index++) {
					QueryOptions output = (QueryOptions)this.Outputs.Get(index);

					xml = xml + "<output name=\"" + output.Alias + "\" ";

					if (!MirorelHelpers.IsEmpty(output.Schema))
						xml = xml + "xs:type=\"" + output.Schema + "\" ";

					if (!MirorelHelpers.IsEmpty(output.Order))
						xml = xml + "other=\"" + output.Order + "\" ";

					if (!MirorelHelpers.IsEmpty(output.Hint))
						xml = xml + "alias=\"" + output.Hint + "\" ";

					xml = xml + "description=\"" + output.Prefix + "\"/>\n";
				}
			}
			else
			{
				for (int index = 0; index < this.Attributes.Size(); index++) {
					QueryOptions attribute = (QueryOptions)this.Attributes.Get(index);

					xml = xml + "<attr name=\"" + MirorelHelpers.XmlEncode(attribute.Alias) + "\" ";
					xml = xml + "description=\"" + MirorelHelpers.XmlEncode(attribute.Prefix) + "\" ";

					if (!MirorelHelpers.IsEmpty(attribute.Format))
						xml = xml + "style=\"" + attribute.Format + "\" ";

					if (!MirorelHelpers.IsEmpty(attribute.Schema))
						xml = xml + "xs:type=\"" + attribute.Schema + "\" ";

					if (!MirorelHelpers.IsEmpty(attribute.Separator))
						xml = xml + "columnsize=\"" + attribute.Separator + "\" ";

					if (!MirorelHelpers.IsEmpty(attribute.Order))
						xml = xml + "other=\"" + attribute.Order + "\" ";

					if (!MirorelHelpers.IsEmpty(attribute.Hint))
						xml = xml + "alias=\"" + attribute.Hint + "\" ";

					if (attribute.IsGrouped)
						xml += "key=\"true\" ";

					if (attribute.Parameters != null && attribute.Parameters.Size() > 0)
					{
						xml += "values=\"";

						for (int valueIndex = 0; valueIndex < attribute.Parameters.Size(); valueIndex++)
						{
							if (valueIndex != 0)
								xml += ",";

							xml += MirorelHelpers.XmlEncode((string)attribute.Parameters.Get(valueIndex));
						}

						xml += "\" ";
					}

					xml += "/>\n";
				}
			}

			xml += "</info>";

			return xml;
		}

		/// <summary>
		/// Builds the JSON form by string concatenation, escaping each text value with
		/// StringEscaper. The attrs, inputs and outputs arrays appear even when empty. key is a
		/// bare boolean, while required is the quoted text true or false. The methods array holds
		/// the entries of Methods split on commas.
		/// </summary>
		public string BuildInfoJson()
		{
			string json = "{\"name\":\"" + StringEscaper.Escape(Title) + "\",";
			json += "\"description\":\"" + StringEscaper.Escape(GetDescription()) + "\",";

			json += "\"methods\":[";
			string[] methodList = StringUtilities.Split(Methods, ",", true, false);

			for (int index = 0; index < methodList.Length; index++)
			{
				if (index > 0)
					json += ",";

				json += "\"" + StringEscaper.Escape(methodList[index]) + "\"";
			}
			json += "],";

			json += "\"attrs\": [";

			for (int index = 0; index < this.Attributes.Size(); index++)
			{
				if (index > 0)
					json += ",";

				QueryOptions attribute = (QueryOptions)this.Attributes.Get(index);

				json += "{\"name\":\"" + StringEscaper.Escape(attribute.Alias) + "\"";
				json += ",\"description\":\"" + StringEscaper.Escape(attribute.Prefix) + "\"";
				json += ",\"alias\":\"" + StringEscaper.Escape(attribute.Hint) + "\"";
				json += ",\"key\":" + ((attribute.IsGrouped) ? "true" : "false");
				json += ",\"type\":\"" + StringEscaper.Escape(attribute.Schema) + "\"";

				if (attribute.Parameters != null && attribute.Parameters.Size() > 0)
				{
					json += ",\"values\": [";

					for (int valueIndex = 0; valueIndex < attribute.Parameters.Size(); valueIndex++)
					{
						if (valueIndex != 0)
							json += ",";

						json += "\"" + StringEscaper.Escape((string)attribute.Parameters.Get(valueIndex)) + "\"";
					}

					json += "]";
				}

				json += "}";
			}

			json += "],";

			json += "\"inputs\": [";

			for (int index = 0; index < this.Inputs.Size(); index++)
			{
				if (index > 0)
					json += ",";

				QueryOptions input = (QueryOptions)this.Inputs.Get(index);

				json += "{\"name\":\"" + StringEscaper.Escape(input.Alias) + "\"";
				json += ",\"description\":\"" + StringEscaper.Escape(input.Prefix) + "\"";
				json += ",\"default\":\"" + StringEscaper.Escape(input.Source) + "\"";
				json += ",\"source\":\"" + StringEscaper.Escape(input.Filter) + "\"";
				json += ",\"alias\":\"" + StringEscaper.Escape(input.Hint) + "\"";
				json += ",\"key\":" + ((input.IsGrouped) ? "true" : "false");
				json += ",\"required\":\"" + ((input.IsDistinct) ? "true" : "false") + "\"";
				json += ",\"type\":\"" + StringEscaper.Escape(input.Schema) + "\"";

				if (input.Parameters != null && input.Parameters.Size() > 0)
				{
					json += ",\"values\": [";

					for (int valueIndex = 0; valueIndex < input.Parameters.Size(); valueIndex++)
					{
						if (valueIndex != 0)
							json += ",";

						json += "\"" + StringEscaper.Escape((string)input.Parameters.Get(valueIndex)) + "\"";
					}

					json += "]";
				}

				json += "}";
			}

			json += "],";

			json += "\"outputs\": [";

			for (int index = 0; index < this.Outputs.Size(); index++)
			{
				if (index > 0)
					json += ",";

				QueryOptions output = (QueryOptions)this.Outputs.Get(index);

				json += "{\"name\":\"" + StringEscaper.Escape(output.Alias) + "\"";
				json += ",\"description\":\"" + StringEscaper.Escape(output.Prefix) + "\"";
				json += ",\"alias\":\"" + StringEscaper.Escape(output.Hint) + "\"";
				json += ",\"type\":\"" + StringEscaper.Escape(output.Schema) + "\"";
				json += "}";
			}

			json += "]";

			json += "}";

			return json;
		}

		/// <summary>
		/// Builds info markup in the element and attribute names that WriteRowFlagged tests, such
		/// as pref and name on ns and required on input and attr. The root element is qualified
		/// with infoName. Root attributes appear only when set, and validate appears only when
		/// ValidateMode is not -1. It lists namespaces, inputs, data attributes and outputs, in
		/// that order.
		/// </summary>
		public string BuildInfoDocument()
		{
			string xml = "";
			xml = "<" + KeywordMatcher.Qualify(infoName, "info") + " ";

			if (!MirorelHelpers.IsEmpty(Title))
				xml = xml + "title=\"" + Title + "\" ";

			if (!MirorelHelpers.IsEmpty(Description))
				xml = xml + "description=\"" + Description + "\" ";

			if (!MirorelHelpers.IsEmpty(Url))
				xml = xml + "url=\"" + Url + "\" ";

			if (!MirorelHelpers.IsEmpty(Style))
				xml = xml + "style=\"" + Style + "\" ";

			if (!MirorelHelpers.IsEmpty(Link))
				xml = xml + "link=\"" + Link + "\" ";

			if (IsStrict)
				xml += "strict=\"true\" ";

			if (!MirorelHelpers.IsEmpty(TreatAs))
				xml = xml + "treatas=\"" + TreatAs + "\" ";

			if (!MirorelHelpers.IsEmpty(Keywords))
				xml = xml + "keywords=\"" + Keywords + "\" ";

			if (!MirorelHelpers.IsEmpty(Properties))
				xml = xml + "properties=\"" + Properties + "\" ";

			if (!MirorelHelpers.IsEmpty(Connection))
				xml = xml + "connection=\"" + Connection + "\" ";

			if (!MirorelHelpers.IsEmpty(RestrictUser))
				xml = xml + "restrictuser=\"" + RestrictUser + "\" ";

			if (!MirorelHelpers.IsEmpty(RestrictRole))
				xml = xml + "restrictrole=\"" + RestrictRole + "\" ";

			if (ValidateMode != -1)
				xml = xml + "validate=\"" + ((ValidateMode == 1) ? "true" : "false")
						+ "\" ";

			xml += ">\n";

			for (int index = 0; index < this.Prefixes.Size(); index++)
			{
				string prefix = (string)this.Prefixes.Get(index);
				string uri = (string)this.NamespaceUris.Get(index);
				xml += "<ns pref=\"" + prefix + "\" name=\"" + uri + "\"/>\n";
			}

			for (int index = 0; index < this.Inputs.Size(); index++)
			{
				QueryOptions input = (QueryOptions)this.Inputs.Get(index);

				xml = xml + "<input name=\"" + input.Alias + "\" ";
				xml = xml + "description=\"" + MirorelHelpers.XmlEncode(input.Prefix) + "\" ";

				// Only a null default is left out, so an empty default stays as default="" and is
				// read back as an empty string.
				if (input.Source != null)
					xml = xml + "default=\"" + MirorelHelpers.XmlEncode(input.Source) + "\" ";

				if (!MirorelHelpers.IsEmpty(input.Filter))
					xml = xml + "source=\"" + input.Filter + "\" ";

				if (!MirorelHelpers.IsEmpty(input.Format))
					xml = xml + "style=\"" + input.Format + "\" ";

				if (!MirorelHelpers.IsEmpty(input.Table))
					xml = xml + "group=\"" + input.Table + "\" ";

				if (!MirorelHelpers.IsEmpty(input.Schema))
					xml = xml + "xs:type=\"" + input.Schema + "\" ";

				if (!MirorelHelpers.IsEmpty(input.Order))
					xml = xml + "other=\"" + input.Order + "\" ";

				if (!MirorelHelpers.IsEmpty(input.Hint))
					xml = xml + "alias=\"" + input.Hint + "\" ";

				if (!MirorelHelpers.IsEmpty(input.Condition))
					xml = xml + "properties=\"" + input.Condition + "\" ";

				if (input.IsGrouped)
					xml += "key=\"true\" ";

				// validate is written only when the input's Limit is not -1, as true for 1 and
				// false for anything else.
				if (input.Limit != -1)
					xml = xml + "validate=\"" + ((input.Limit == 1) ? "true" : "false")
							+ "\" ";

				if (input.Parameters != null && input.Parameters.Size() > 0) {
					xml += "values=\"";

					for (int valueIndex = 0; valueIndex < input.Parameters.Size(); valueIndex++) {
						if (valueIndex != 0)
							xml += ",";

						xml += (string)input.Parameters.Get(valueIndex);
					}

					xml += "\" ";
				}

				// True or False are written capitalised; the parser lowercases the value before
				// comparing, so both read back.
				xml = xml + "required=\"" + ((input.IsDistinct) ? "True" : "False") + "\" ";
				xml += "/>\n";
			}

			for (int index = 0; index < this.Attributes.Size(); index++) {
				QueryOptions attribute = (QueryOptions)this.Attributes.Get(index);

				xml = xml + "<attr name=\"" + MirorelHelpers.XmlEncode(attribute.Alias) + "\" ";
				xml = xml + "description=\"" + MirorelHelpers.XmlEncode(attribute.Prefix) + "\" ";

				if (!MirorelHelpers.IsEmpty(attribute.Format))
					xml = xml + "style=\"" + attribute.Format + "\" ";

				if (!MirorelHelpers.IsEmpty(attribute.Schema))
					xml = xml + "xs:type=\"" + attribute.Schema + "\" ";

				if (!MirorelHelpers.IsEmpty(attribute.Order))
					xml = xml + "other=\"" + attribute.Order + "\" ";

				if (!MirorelHelpers.IsEmpty(attribute.Hint))
					xml = xml + "alias=\"" + attribute.Hint + "\" ";

				if (!MirorelHelpers.IsEmpty(attribute.Condition))
					xml = xml + "properties=\"" + attribute.Condition + "\" ";

				if (!MirorelHelpers.IsEmpty(attribute.Separator))
					xml = xml + "columnsize=\"" + attribute.Separator + "\" ";

				if (!MirorelHelpers.IsEmpty(attribute.Qualifier))
					xml = xml + "scale=\"" + attribute.Qualifier + "\" ";

				if (!MirorelHelpers.IsEmpty(attribute.Description))
					xml = xml + "reference=\"" + attribute.Description + "\" ";

				if (!MirorelHelpers.IsEmpty(attribute.Source))
					xml = xml + "default=\"" + MirorelHelpers.XmlEncode(attribute.Source) + "\" ";

				if (attribute.IsGrouped)
					xml += "key=\"true\" ";

				if (attribute.IsSorted)
					xml += "readonly=\"true\" ";

				if (attribute.Parameters != null && attribute.Parameters.Size() > 0) {
					xml += "values=\"";

					for (int valueIndex = 0; valueIndex < attribute.Parameters.Size(); valueIndex++) {
						if (valueIndex != 0)
							xml += ",";

						xml += MirorelHelpers.XmlEncode((string)attribute.Parameters.Get(valueIndex));
					}

					xml += "\" ";
				}

				xml = xml + "required=\"" + ((attribute.IsDistinct) ? "True" : "False") + "\" ";
				xml += "/>\n";
			}

			for (int index = 0; index < this.Outputs.Size(); index++) {
				QueryOptions output = (QueryOptions)this.Outputs.Get(index);

				xml = xml + "<output name=\"" + output.Alias + "\" ";

				if (!MirorelHelpers.IsEmpty(output.Schema))
					xml = xml + "xs:type=\"" + output.Schema + "\" ";

				if (!MirorelHelpers.IsEmpty(output.Table))
					xml = xml + "group=\"" + output.Table + "\" ";

				if (!MirorelHelpers.IsEmpty(output.Separator))
					xml = xml + "columnsize=\"" + output.Separator + "\" ";

				if (!MirorelHelpers.IsEmpty(output.Order))
					xml = xml + "other=\"" + output.Order + "\" ";

				if (!MirorelHelpers.IsEmpty(output.Hint))
					xml = xml + "alias=\"" + output.Hint + "\" ";

				xml = xml + "description=\"" + output.Prefix + "\"/>\n";
			}

			xml = xml + "</" + KeywordMatcher.Qualify(infoName, "info") + ">";

			return xml;
		}

		/// <summary>
		/// Parses text of the form key=value;key=value into a map. Keys are trimmed and lowercased,
		/// and values are trimmed. A part without = is ignored, and key= gives an empty value. For
		/// example, "Mode = fast; x" gives mode mapped to fast. Empty text returns null.
		/// </summary>
		private KeyValueMap<string, string> ParseCompileOptions(string text)
		{
			if (!MirorelHelpers.IsEmpty(text))
			{
				KeyValueMap<string, string> options = new KeyValueMap<string, string>();

				foreach (string part in StringHelper.Split(text, ";"))
				{
					if (!MirorelHelpers.IsEmpty(part))
					{
						string key = "";
						string value = "";
						int separator = part.IndexOf('=');

						if (separator > -1) {
							key = StringHelper.Substring(part, 0, separator).Trim();

							if (separator + 1 < part.Length)
								value = StringHelper.Substring(part, separator + 1).Trim();

							options.Put(key.ToLower(), value);
						}
					}
				}

				return options;
			}

			return null;
		}

		/// <summary>
		/// The lookup ignores case because keys were lowercased when parsed. The result is null
		/// when no options were parsed, the name is empty or the key is absent.
		/// </summary>
		public string GetCompileOption(string name)
		{
			if (compileOptions != null && !MirorelHelpers.IsEmpty(name) && compileOptions.ContainsKey(name.ToLower()))
				return compileOptions.Get(name.ToLower());

			return null;
		}

		public string GetCompileOptionOrDefault(string name, string defaultValue)
		{
			string value = this.GetCompileOption(name);

			if (value != null)
				return value;

			return defaultValue;
		}

		public void SetMode(int mode) {
			Mode = mode;
		}


		public void SetNameFilter(string filter) {
			NameFilter = filter;
		}

		/// <summary>
		/// A null or empty argument keeps the current Methods.
		/// </summary>
		public void SetMethods(string methods) {
			if (methods != null && !methods.Equals(""))
				Methods = methods;
		}

		public string GetMethods()
		{
			return Methods;
		}

		public string GetInfoName()
		{
			return infoName;
		}

		/// <summary>
		/// Returns false only when the lowercased value contains one of the two tag openings.
		/// Values under 7 characters return true at once, since both openings are 7 characters
		/// long. For example, "&lt;SCRIPT&gt;x" returns false.
		/// </summary>
		private static bool IsSafeInput(string value)
		{
			if (value == null || value.Length < 7)
				return true;

			value = MirorelHelpers.ToLowerText(value);

			return !value.Contains("<script") && !value.Contains("<iframe");
		}
	}
}
