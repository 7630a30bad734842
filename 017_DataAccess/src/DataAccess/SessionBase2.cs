using System;
namespace DataAccess
{
	/// <summary>
	/// Base for a parsed key: holds the public part in Footer, the private part in Header, and a
	/// format version set by subclasses.
	/// </summary>
	internal abstract class SessionBase2
	{
		protected internal ValueReader Header = null;
		protected internal ComparableValue Footer = null;
		protected internal int Version = 0;
		public abstract int GetLevel();
		public ValueReader GetHeader()
		{
			IBlockPayloadSource source = Header;
			return (ValueReader)source;
		}
		public ComparableValue GetFooter()
		{
			object footer = Footer;
			ComparableValue result = footer as ComparableValue;
			return result;
		}
		public int GetVersion()
		{
			return Version;
		}
		/// <summary>
		/// An empty or null type parses the text alone; otherwise the type is passed along with it.
		/// </summary>
		protected internal static ExpressionNode CreateNode(string text, string type)
		{
			if (string.IsNullOrEmpty(type))
			{
				return ExpressionNode.Parse(text);
			}
			return ExpressionNode.ParseWithType(text, type);
		}
		static SessionBase2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
