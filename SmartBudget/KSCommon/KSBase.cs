/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace LanvoNo.SmartBudget.KSCommon
{
	public class KSBase
	{
		public KSBase()
		{
		}
	}
}
