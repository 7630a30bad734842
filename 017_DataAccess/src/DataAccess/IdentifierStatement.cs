/*
 * Parses a statement made of a fixed leading identifier, an optional comment and one name token,
 * and keeps that name for GetIdentifier. The constructor reads tokens in that order and throws if
 * anything follows the name or if the name is null. Clone creates a blank instance through the
 * private constructor and lets Copy fill in the base state first, then the name.
 */
using System;
using System.Windows.Forms;

using EvdeFen.Sql;

using MySQL.Core;

using nsoftware.IPWorks;

using MelmeTro;
using MelmeTro.core;

namespace DataAccess
{
	internal class IdentifierStatement : SqlStatement
	{
		private string name;

		public IdentifierStatement(SqlTokenizer tokenizer, Dialect dialect) : base(dialect)
		{
			tokenizer.EnsureNextIdentifier(ECertMgr.DecodeString(11, 0, 675244288));
			ParserCore.ParseComment(this, tokenizer);
			name = tokenizer.NextToken().Value;
			// EOF must be true right after the name token, so any extra token makes parsing fail.
			if (!(tokenizer.EOF() && name != null))
			{
				throw MySqlExceptions.Exception(ResponseParser.DecodeStringFromTable(6, 851934560, 'µ'), StringResolver.DecodeString(4L, null, 994096235, 2), new object[0]);
			}
		}
		#region methods
		public string GetIdentifier()
		{
			return name as string;
		}
		/// <summary>
		/// Copies the state of the <param name="bc"></param> instance into this instance.
		/// </summary>
		/// <param name="bc">The source object for the copy.</param>
		protected override void Copy(SqlStatement bc)
		{
			base.Copy(bc as SqlStatement);
			IdentifierStatement j = (IdentifierStatement)(object)bc;
			// This runs after base.Copy, so the clone gets the source's name on top of the base
			// state.
			name = (j as IdentifierStatement).name;
		}
		public override void Accept(ISqlQueryVisitor visitor)
		{
		}
		public override object Clone()
		{
			SqlStatement clone = new IdentifierStatement();
			(clone as IdentifierStatement).Copy(this);
			return clone as IdentifierStatement;
		}
		private IdentifierStatement() : base(null)
		{
		}
		#endregion

		internal sealed class DesignerControls
		{
			internal TextBox NameTextBox;
			internal Label CaptionLabel;
			internal Label HintLabel;
			internal ComboBox SelectorBox;
			internal System.ComponentModel.IContainer Components;
			internal EventHandler ChangeHandler;

			internal DesignerControls()
			{
			}
		}
	}
}
