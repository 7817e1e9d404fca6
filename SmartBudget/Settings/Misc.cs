using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinToolbars;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Класс-обертка для совместимости Infragistics
    /// </summary>
    public class ComboBoxItem
    {
        /// <summary>
        /// Код (основное свойство
        /// </summary>
        public string Key
        {
            get { return m_itemKey; }
        }

        /// <summary>
        /// Предоставляет доступ к внутренним данным
        /// </summary>
        public string Text
        {
            get { return m_itemValue; }
        }

        /// <summary>
        /// Первоначальное значение элемента
        /// </summary>
        private readonly string m_itemKey = "";
        /// <summary>
        /// Текстовое представлени элемента
        /// </summary>
        private readonly string m_itemValue = "";

        /// <summary>
        /// Создаем обертку для удобства при работе
        /// </summary>
        /// <param name="key">Код</param>
        /// <param name="value">Значение</param>
        public ComboBoxItem(string key, string value)
        {
            // Both values are fixed here and never change, and nulls are stored as given.
            m_itemKey = key;
            m_itemValue = value;
        }

        /// <summary>
        /// Для корректного отображения значения при работе элемента
        /// </summary>
        /// <returns>Всегда vale</returns>
        public override string ToString()
        {
            // Lists that display items through ToString show this text, while Key stays the code
            // to match on.
            return m_itemValue;
        }
    }

    /// <summary>
    /// Варианты массового выделения значений
    /// </summary>
    public enum ChecksSelectMode
    {
        /// <summary>
        /// Инвертировать выделенное
        /// </summary>
        Inverse,
        /// <summary>
        /// Инвертировать с начала до текущей строки
        /// </summary>
        FromBeginToCurrent,
        /// <summary>
        /// Инвертировать с текущей до последней
        /// </summary>
        FromCurrentToEnd,
        /// <summary>
        /// Инвертировать текущую строку
        /// </summary>
        BeetweenChecked,
        /// <summary>
        /// Снять все выделения
        /// </summary>
        DeselectAll,
        /// <summary>
        /// Выделить все
        /// </summary>
        SelectAll,
    }
}
