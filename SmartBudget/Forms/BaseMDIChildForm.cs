using System.Windows.Forms;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Дочерняя форма главного окна: при создании присоединяется к открытому MDI-контейнеру.
    /// </summary>
    public class BaseMDIChildForm : BoundsStorableForm
    {
        public BaseMDIChildForm() : this(true)
        {
        }

        /// <summary>
        /// mdiChild = false — окно не присоединяется к контейнеру (показывается ShowDialog)
        /// </summary>
        protected BaseMDIChildForm(bool mdiChild)
        {
            // Only the first open, undisposed MDI container becomes the parent. If none is open,
            // the form stays top-level.
            Form container = mdiChild ? FindMdiContainer() : null;
            if (container != null)
                MdiParent = container;
        }

        /// <summary>
        /// Открытый MDI-контейнер (главное окно)
        /// </summary>
        private static Form FindMdiContainer()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.IsMdiContainer && !form.IsDisposed)
                    return form;
            }
            return null;
        }
    }
}
