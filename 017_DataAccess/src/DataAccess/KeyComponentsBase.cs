/*
 * Holds the big-number key parts that derived loaders fill from parsed bytes. It checks those
 * parts, derives a missing Exponent, and builds Footer and Header through a node created from the
 * key name. Derived constructors must set the fields before calling LoadComponents.
 */
namespace DataAccess
{

	using System;
	using System.Windows.Forms;

	internal class KeyComponentsBase : SessionBase2
	{
		/// <summary>
		/// These stay null until a derived constructor parses them. LoadComponents needs P,
		/// InverseQ and D, plus at least one of Q and Exponent.
		/// </summary>
		public BigNumber Q = null;
		public BigNumber P = null;
		public BigNumber InverseQ = null;
		public BigNumber D = null;
		public BigNumber Exponent = null;

		static KeyComponentsBase()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public KeyComponentsBase() : base()
		{
			this.Version = 2;
		}

		public void LoadComponents(string text)
		{
			if (this.P == null || this.InverseQ == null || this.D == null)
			{
				throw new AppException(280, TDS.Core.TDS_Token.DecodeCachedString(typeof(ValueFormatter), 6, 1094134577));
			}

			if (this.Exponent == null && this.Q == null)
			{
				throw new AppException(280, ResponseParser.DecodeStringFromTable(1, 851921881, '|'));
			}

			// With Q present but no Exponent, Exponent is computed with ModPow on D, using Q and
			// P.
			if (this.Exponent == null)
			{
				this.Exponent = this.D.ModPow(this.Q, this.P);
			}

			try
			{
				object node = SessionBase2.CreateNode(ReturnValueCommand.DecodeTableEntry(1079441761, 18, 1, 4L), text);
				if (this.Exponent != null)
				{
					this.Footer = ((ExpressionNode)node).ConvertToPair(new CommandContext(this.Exponent, this.P, this.InverseQ, this.D));
				}
				// Header is built only when Q was parsed, so a loader that sets only Exponent
				// leaves Header unset.
				if (this.Q != null)
				{
					this.Header = ((ExpressionNode)node).ConvertToTuple(new ConnectionContext(this.Q, this.P, this.InverseQ, this.D));
				}
			}
			catch (Exception)
			{
				throw new AppException(280, ResponseParser.DecodeStringAlternate(4, 333548042, 'Ì'));
			}
		}

		public override int GetLevel()
		{
			int level;

			// The level is the bit length of P, or 0 while P is unset.
			if (this.P != null)
			{
				level = this.P.BitLength();
			}
			else
			{
				level = 0;
			}

			return level;
		}
	}
}
