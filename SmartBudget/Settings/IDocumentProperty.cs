namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Интерфейс свойств документа
    /// </summary>
    public interface IDocumentProperty
    {
        /// <summary>
        /// Код свойства.
        /// </summary>
        string PropertyCode { get; }

        /// <summary>
        /// Представление свойства, заданного пользователем
        /// </summary>
        string DisplayValue { get; }

        /// <summary>
        /// Свойство пользовательское
        /// </summary>
        bool IsUserProperty { get; }

        /// <summary>
        /// Разрешен ли сброс пользовательского значения
        /// </summary>
        bool AllowResetAll { get; }

        /// <summary>
        /// Признак, что значение свойства было изменено
        /// </summary>
        bool PropertyChanged { get; }

        /// <summary>
        /// Массив строк: полное описание и подсказка внизу формы
        /// </summary>
        string[] PropertyDescription { get; }

        /// <summary>
        /// Сбрасывает пользовательское свойство на серверный вариант
        /// </summary>
        /// <returns>Возвращает признак успешного выполнения</returns>
        global::KSCommon.Services.ServerResult ResetUserProperty();

        /// <summary>
        /// Сбрасывает пользовательское свойство на серверный вариант
        /// </summary>
        /// <returns>Возвращает признак успешного выполнения</returns>
        global::KSCommon.Services.ServerResult ResetAll();

        /// <summary>
        /// Отображаем форму редактирования на экран
        /// </summary>
        void ShowEditForm();
    }

    /// <summary>
    /// Используемые режимы для форм справочников
    /// </summary>
    public enum ReferFormMode
    {
        /// <summary>
        /// Форма вызвана для назначения сортировки
        /// </summary>
        Sort,
        /// <summary>
        /// Форма вызвана для построения итогов по выделенному в справочнике
        /// </summary>
        Total,
        /// <summary>
        /// Форма вызвана для поиска по выделенному полю
        /// </summary>
        Search,
        /// <summary>
        /// Форма вызвана как обычная форма справочника
        /// </summary>
        Default
    }
}
