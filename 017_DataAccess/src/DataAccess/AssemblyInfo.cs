using System;

namespace DataAccess
{
	internal struct AssemblyInfo
	{
		public string Name;

		public string Version;

		public string Culture;

		public int Token;

		public Type TargetType;

		public string Location;
	}
}
