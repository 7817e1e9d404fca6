namespace LanvoNo.SmartBudget.Forms.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Ресурсы клиента SmartBudget.exe (картинки и строки), файл Resources.resx.
    /// Ресурсы собираются resgen в LanvoNo.SmartBudget.Forms.Properties.Resources.resources.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager m_resourceManager;
        private static CultureInfo m_resourceCulture;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (m_resourceManager == null)
                    m_resourceManager = new ResourceManager("LanvoNo.SmartBudget.Forms.Properties.Resources",
                                                            typeof(Resources).Assembly);
                return m_resourceManager;
            }
        }

        internal static CultureInfo Culture
        {
            get { return m_resourceCulture; }
            set { m_resourceCulture = value; }
        }

        internal static Bitmap Save
        {
            get { return (Bitmap)ResourceManager.GetObject("Save", m_resourceCulture); }
        }

        internal static Bitmap exit
        {
            get { return (Bitmap)ResourceManager.GetObject("exit", m_resourceCulture); }
        }

        internal static Bitmap doc
        {
            get { return (Bitmap)ResourceManager.GetObject("doc", m_resourceCulture); }
        }

        internal static Bitmap doc_autofill
        {
            get { return (Bitmap)ResourceManager.GetObject("doc_autofill", m_resourceCulture); }
        }

        internal static Bitmap doc_unload
        {
            get { return (Bitmap)ResourceManager.GetObject("doc_unload", m_resourceCulture); }
        }

        internal static Bitmap doc_update
        {
            get { return (Bitmap)ResourceManager.GetObject("doc_update", m_resourceCulture); }
        }

        internal static Bitmap eod
        {
            get { return (Bitmap)ResourceManager.GetObject("eod", m_resourceCulture); }
        }

        internal static Bitmap folder
        {
            get { return (Bitmap)ResourceManager.GetObject("folder", m_resourceCulture); }
        }

        internal static Bitmap folder_del
        {
            get { return (Bitmap)ResourceManager.GetObject("folder_del", m_resourceCulture); }
        }

        internal static Bitmap folder_notempty
        {
            get { return (Bitmap)ResourceManager.GetObject("folder_notempty", m_resourceCulture); }
        }

        internal static Bitmap folder_open
        {
            get { return (Bitmap)ResourceManager.GetObject("folder_open", m_resourceCulture); }
        }

        internal static Bitmap folder_unload
        {
            get { return (Bitmap)ResourceManager.GetObject("folder_unload", m_resourceCulture); }
        }

        internal static Bitmap folder_update
        {
            get { return (Bitmap)ResourceManager.GetObject("folder_update", m_resourceCulture); }
        }

        internal static Bitmap galka
        {
            get { return (Bitmap)ResourceManager.GetObject("galka", m_resourceCulture); }
        }

        internal static Bitmap unmark
        {
            get { return (Bitmap)ResourceManager.GetObject("unmark", m_resourceCulture); }
        }

        internal static string ProgressNavigatorToolbar
        {
            get { return ResourceManager.GetString("ProgressNavigatorToolbar", m_resourceCulture); }
        }

        internal static string ProgressNavigatorTree
        {
            get { return ResourceManager.GetString("ProgressNavigatorTree", m_resourceCulture); }
        }

        internal static string ProgressOperationTree
        {
            get { return ResourceManager.GetString("ProgressOperationTree", m_resourceCulture); }
        }

        internal static string ProgressOperationJournal
        {
            get { return ResourceManager.GetString("ProgressOperationJournal", m_resourceCulture); }
        }
    }
}
