using System.Collections.Generic;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Collects rewrites to switch on or off and makes the NormalizationOption of them.
	/// </summary>
	public sealed class NormalizationOptionBuilder
	{
		private readonly HashSet<NormalizationOptions> enabled = new HashSet<NormalizationOptions>();

		public NormalizationOptionBuilder Config(NormalizationOptions option, bool enable)
		{
			if (enable)
			{
				enabled.Add(option);
			}
			else
			{
				enabled.Remove(option);
			}
			return this;
		}

		public NormalizationOption Build()
		{
			return new NormalizationOption(enabled);
		}
	}
}
