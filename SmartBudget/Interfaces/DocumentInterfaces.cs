using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Classes;

namespace LanvoNo.SmartBudget.Interfaces
{
    #region Список документов

    /// <summary>
    /// Список документов: отметки строк, добавление локальных документов, линки после сохранения
    /// </summary>
    public interface IDocumentList
    {
        void SetAllChecks(bool state);
        void InverseSelection();
        void CheckFromStartTillCurrent();
        void CheckFromCurrenttTillEnd();
        void CheckBeetweenSelected();

        /// <summary>
        /// Добавить (обновить) документ в списке при сохранении
        /// </summary>
        void AddLocalDocument(IDocument document);

        /// <summary>
        /// Заменить линки локальных документов линками сохраненных на сервере ({старый, новый})
        /// </summary>
        void UpdateSavedLinks(string[][] links);
    }

    /// <summary>
    /// Список первичных документов
    /// </summary>
    public interface IPrimaryDocumentList
    {
        /// <summary>
        /// Линк документа, к которому относятся первичные документы списка
        /// </summary>
        string Link { get; }
    }

    #endregion

    #region Документ

    /// <summary>
    /// Модель документа: таблицы значений по алиасам схемы
    /// </summary>
    public interface IDocBase
    {
        /// <summary>
        /// Reads go through IDataCoordinates: Alias selects the table, Field the column, and
        /// GetRowNum the row (0 for a single table).
        /// </summary>
        IDocumentSchema Schema { get; }
        string GetText(IDataCoordinates coord);
        object GetValue(IDataCoordinates coord);
        /// <summary>
        /// Lets callers test whether a coordinate exists before calling GetText or GetValue.
        /// </summary>
        bool HasColumn(IDataCoordinates coord);
        DataTable GetDataTableCopy(string alias);
    }

    /// <summary>
    /// Документ
    /// </summary>
    public interface IDocument : IDocBase, IManagableObject
    {
        /// <summary>
        /// A locally saved document keeps its local link until IDocumentList.UpdateSavedLinks
        /// replaces it with the server link.
        /// </summary>
        string Link { get; }
        bool SaveToLocal();
        void AddToList();
        bool SetValue(IDataCoordinates coord, object value);
        int GetRowCount(string alias);
        bool ClearRows(string alias);
        bool AddRow(IDataCoordinates coord);
    }

    /// <summary>
    /// Схема (описание) вида документа
    /// </summary>
    public interface IDocumentSchema
    {
        string ObjectCode { get; }
        string ObjectName { get; }

        /// <summary>
        /// Колонка ссылки на документ в журнале
        /// </summary>
        string CloseCode { get; }

        string ObjectLink { get; }
        string RemoveObjectMethodSQL { get; }

        /// <summary>
        /// Таблицы нового документа (по алиасам)
        /// </summary>
        DataSet DocumentValues { get; set; }

        /// <summary>
        /// Колонки журнала
        /// </summary>
        List<ColumnDescription> DocListColumns { get; }

        /// <summary>
        /// Элементы формы документа
        /// </summary>
        List<ColumnDescription> ControlsList { get; }

        RelationsCollection Relations { get; }
        GridSettings GridSettings { get; }

        /// <summary>
        /// Имя таблицы документа по номеру алиаса ("1" — шапка)
        /// </summary>
        string ResolveAlias(string aliasNo);
    }

    #endregion

    #region Отображение и контроллер

    /// <summary>
    /// Отображение документа
    /// </summary>
    public interface IDocViewBase
    {
        /// <summary>
        /// The view receives only IDocBase, so it cannot reach the IDocument mutators through this
        /// reference.
        /// </summary>
        void Bind(IDocBase document);
        void Init();
        bool SetValue(IDataCoordinates coord, object value);
        void ResizeContainer(Control container);
        IDataCoordinates GetActiveCoord();
        bool OnAfterAddRow(IDataCoordinates coords);
        bool OnAfterDeleteRow(IDataCoordinates coords);
    }

    /// <summary>
    /// Контроллер документа: связывает модель и отображение
    /// </summary>
    public interface IDocControllerBase
    {
        /// <summary>
        /// Model and view are supplied together, so the controller holds both ends it connects.
        /// </summary>
        void Bind(IDocBase document, IDocViewBase view);
        void Init();
    }

    /// <summary>
    /// Элемент отображения документа
    /// </summary>
    public interface IControl
    {
    }

    #endregion
}
