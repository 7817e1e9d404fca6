/*
 * Declares a core class with only an empty constructor.
 */
namespace LanvoNo.SmartBudget.KSCore
{
    public class KSCore
    {
        public KSCore()
        {
        }
    }
}
