using System;
using System.Windows.Forms;

namespace DataAccess
{
	[Serializable]
	internal sealed class RadioButtonConfigurator : BufferedWriter
	{
		public RadioButtonConfigurator()
		{
		}

		static RadioButtonConfigurator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override string Describe()
		{
			string msgId = ReturnValueCommand.DecodeTableEntry(1079493935, 17, 8, 0L);

			return (string)msgId;
		}

		internal static void ApplyTabStop<T0>(T0 radioButton, bool tabStop, char key, short salt) where T0 : RadioButton
		{
			// The tab stop changes only when key XOR salt equals 112; any other pair leaves the
			// button untouched.
			if ((key ^ salt) == 112)
			{
				((RadioButton)radioButton).TabStop = tabStop;
			}
		}
	}
}
