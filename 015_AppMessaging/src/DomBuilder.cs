using System;
using System.IO;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// Writes the tree a MarkupParser built to a binary file: two signature bytes (7, 2), then per
	/// element its qualified name, its text, its attributes (name and value) and its children.
	/// ExternalEntityLoader reads such a file back.
	/// </summary>
	internal sealed class DomBuilder
	{
		internal const byte SignatureByte1 = 7;
		internal const byte SignatureByte2 = 2;

		public void y(MarkupParser parser, string path)
		{
			try
			{
				using (BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read), Encoding.UTF8))
				{
					writer.Write(SignatureByte1);
					writer.Write(SignatureByte2);
					WriteNode(writer, parser.RootNode);
				}
			}
			catch (Exception ex)
			{
				throw new MailException(ex);
			}
		}

		private static void WriteNode(BinaryWriter writer, ElementNode node)
		{
			writer.Write(node.GetFullName());
			writer.Write(node.GetText());
			writer.Write(node.AttributeList.Size());
			for (int index = 0; index < node.AttributeList.Size(); index++)
			{
				AttributeNode attribute = (AttributeNode)node.AttributeList.Get(index);
				string prefix = attribute.GetPrefix();
				writer.Write(string.IsNullOrEmpty(prefix) ? attribute.GetName() : prefix + ":" + attribute.GetName());
				writer.Write(attribute.GetValue() ?? "");
			}
			writer.Write(node.GetChildCount());
			for (int index = 0; index < node.GetChildCount(); index++)
				WriteNode(writer, node.GetChildAt(index));
		}
	}
}
