using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;

using LanvoNo.SmartBudget.Forms;

using KSCommon.Services;

namespace LanvoNo.SmartBudget.KSCommon
{
    /// <summary>
    /// Тип возвращаемого результата из функции Login
    /// </summary>
    public enum SqlConnectResult
    {
        /// <summary>
        /// Успешно
        /// </summary>
        Success,

        /// <summary>
        /// Логин или пароль не были подтвержены
        /// </summary>
        LoginFailed,

        /// <summary>
        /// Не удалось установить соединение с сервером
        /// </summary>
        Failed
    }
}
