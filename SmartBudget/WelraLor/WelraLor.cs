namespace LanvoNo.SmartBudget.WelraLor
{
    /// <summary>
    /// Класс, содержащий различные вспомогательные методы для сервера и клиента системы Smart.Budget
    /// </summary>
    public sealed class WelraLor
    {
        /// <summary>
        /// The class holds no state, and this constructor does nothing.
        /// </summary>
        public WelraLor()
        {
            
        }
    }
}
