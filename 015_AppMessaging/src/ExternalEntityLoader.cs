using System;
using System.IO;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// Reads a tree written by DomBuilder into a MarkupParser, which then holds it as its document.
	/// The signature is checked before the parser is reset.
	/// </summary>
	internal sealed class ExternalEntityLoader
	{
		public void y(MarkupParser parser, string path)
		{
			try
			{
				using (BinaryReader reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read), Encoding.UTF8))
				{
					byte[] signature = reader.ReadBytes(2);
					if (signature.Length != 2 || signature[0] != DomBuilder.SignatureByte1 || signature[1] != DomBuilder.SignatureByte2)
						throw new MailException(MarkupParser.ErrInvalidMarkup, "Invalid signature found in file");
					parser.ResetParser();
					parser.SetBuildDom(true);
					parser.RootNode = ReadNode(reader, parser, null);
					parser.SelectOrThrow("/");
				}
			}
			catch (MailException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new MailException(ex);
			}
		}

		private static ElementNode ReadNode(BinaryReader reader, MarkupParser parser, ElementNode parent)
		{
			string name = reader.ReadString();
			string text = reader.ReadString();
			ObjectList3 attributes = new ObjectList3();
			int count = ReadCount(reader);
			for (int index = 0; index < count; index++)
			{
				string[] attributeName = SplitName(reader.ReadString());
				attributes.Add(new AttributeNode(attributeName[1], "", attributeName[0], reader.ReadString()));
			}
			string[] parts = SplitName(name);
			ElementNode node = new ElementNode(parent, "", name, parts[0], parts[1], attributes, new ObjectList3(), 0, 0, parser, 0);
			node.TextContent.Append(text);
			count = ReadCount(reader);
			for (int index = 0; index < count; index++)
				node.AppendChild(ReadNode(reader, parser, node));
			return node;
		}

		private static int ReadCount(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			if (count < 0)
				throw new MailException(MarkupParser.ErrInvalidMarkup, "Invalid count found in file");
			return count;
		}

		private static string[] SplitName(string name)
		{
			int colon = name.IndexOf(':');
			if (colon < 0)
				return new string[] { "", name };
			return new string[] { name.Substring(0, colon), name.Substring(colon + 1) };
		}
	}
}
