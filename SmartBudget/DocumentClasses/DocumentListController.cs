/*
 * Links a DocumentList model to a DocumentListView in both directions: row additions, value
 * changes and refreshes in the model are passed on to the view, and cell edits in the view are
 * written back into the model. AssignDocList and Bind must both run before Init, because Init
 * subscribes to events on both stored references and throws NullReferenceException if either is
 * still null.
 */
using System;
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Контроллер для списка документов 
    /// </summary>
    internal class DocumentListController : IDocControllerBase
    {
        /// <summary>
        /// Модель списка
        /// </summary>
        private DocumentList m_doclist;

        /// <summary>
        /// Представление списка
        /// </summary>
        private DocumentListView m_view;

        /// <summary>
        /// Задает модель
        /// </summary>
        /// <param name="list"></param>
        internal void AssignDocList(DocumentList list)
        {
            m_doclist = list;
        }
        #region IDocControllerBase Members

        /// <summary>
        /// Устанавливает схему контроллера
        /// </summary>
        /// <param name="document"></param>
        /// <param name="view"></param>
        public void Bind(IDocBase document, IDocViewBase view)
        {
            // The document argument is ignored; a view of any other type fails here with
            // InvalidCastException.
            m_view = (DocumentListView)view;
        }

        /// <summary>
        /// Инициализация контроллера 
        /// </summary>
        public void Init()
        {
            // Handlers are never detached, so calling Init twice forwards every event twice.
            m_doclist.AfterAddRow += new ColumnHandler(model_OnAddRow);
            m_doclist.Changed += new ColumnHandler(model_OnChanged);
            m_doclist.AfterRefresh += new EventHandler(model_OnAfterRefresh);
            m_view.CellChange += new ColumnHandler(view_OnCellChange);
        }

        private bool model_OnAddRow(IDataCoordinates coord, object value)
        {
            return m_view.OnAfterAddRow(coord);
        }

        private bool model_OnChanged(IDataCoordinates coord, object value)
        {
            return m_view.SetValue(coord, value);
        }

        private void model_OnAfterRefresh(object sender, EventArgs e)
        {
            m_view.Refresh();
        }

        private bool view_OnCellChange(IDataCoordinates coord, object value)
        {
            // The model's SetValue result goes back to whoever raised CellChange.
            return m_doclist.SetValue(coord, value);
        }
        #endregion
    }
}
