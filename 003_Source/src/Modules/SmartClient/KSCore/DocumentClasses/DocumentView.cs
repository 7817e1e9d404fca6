using System.Collections.Generic;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Контроллер документа: хранит модель и отображение
    /// </summary>
    public class DocumentController : IDocControllerBase
    {
        protected IDocBase m_model;
        protected IDocViewBase m_view;

        public void Bind(IDocBase document, IDocViewBase view)
        {
            m_model = document;
            m_view = view;
        }

        public virtual void Init()
        {
        }
    }

    /// <summary>
    /// Отображение документа: элементы формы (m_controls)
    /// </summary>
    public class DocumentView : IDocViewBase
    {
        protected IDocBase m_model;
        protected readonly List<IControl> m_controls = new List<IControl>();

        public void Bind(IDocBase document)
        {
            m_model = document;
        }

        public virtual void Init()
        {
        }

        public virtual bool SetValue(IDataCoordinates coord, object value)
        {
            return true;
        }

        public virtual void ResizeContainer(Control container)
        {
        }

        public virtual IDataCoordinates GetActiveCoord()
        {
            return DataCoordinates.Empty;
        }

        public virtual bool OnAfterAddRow(IDataCoordinates coords)
        {
            return true;
        }

        public virtual bool OnAfterDeleteRow(IDataCoordinates coords)
        {
            return true;
        }
    }
}
