namespace EvdeFen.Sql
{
	/// <summary>
	/// A statement written as XML (an updategram), kept as text.
	/// </summary>
	public class SqlXmlStatement : SqlStatement
	{
		private readonly string xml;

		public SqlXmlStatement(string xml, Dialect dialectProcessor) : base(dialectProcessor)
		{
			this.xml = xml;
		}

		public string GetXml()
		{
			return xml;
		}

		public string GetXmlString()
		{
			return xml;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override object Clone()
		{
			SqlXmlStatement copy = new SqlXmlStatement(xml, GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}
	}
}
