namespace MelmeTro.core
{
	public partial class EHttpRequest2
	{
	}
}
