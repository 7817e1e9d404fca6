using System;
using System.Data;
using System.Drawing;
using Infragistics.Win.UltraWinToolbars;
using KSCommon.Services;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Service
{
    /// <summary>
    /// Панель инструментов с сервера: процедура GET_DOC_MENU (GetToolBar), кэш Toolbars/toolbar_[edit_]код#link.
    /// Строки: obj_code (ключ инструмента), title, plugin (строка вызова плагина), icon, access (маска прав),
    /// obj_parent_code (ключ подменю или пусто), tool_type (BUTTON или POPUP), orders.
    /// </summary>
    public class ToolBarManager : IManagableObject, IGetable
    {
        #region Константы

        private const string ToolbarKey = "server_toolbar";
        private const string ToolTypePopup = "POPUP";

        #endregion

        #region Поля

        private readonly string m_menuCode;
        private readonly string m_code;
        private readonly bool m_edit;
        private readonly string m_link;
        private ServerResult m_loadResult;
        private DataSet m_menu;

        #endregion

        #region Создание

        private ToolBarManager(string menuCode, string code, bool edit, string link)
        {
            m_menuCode = menuCode;
            m_code = code;
            m_edit = edit;
            // A null link is sent to the server and written into the cache key as an empty string.
            m_link = link ?? "";
        }

        /// <summary>
        /// Панель инструментов объекта (журнала или документа)
        /// </summary>
        /// <param name="objectCode">Код объекта</param>
        /// <param name="edit">Панель формы документа</param>
        /// <param name="link">link узла навигатора</param>
        public static ToolBarManager PrepareToolBarManager(string objectCode, bool edit, string link)
        {
            // The place is always "list" or "edit" here, which makes GetSaveId key the cache by
            // object code.
            return new ToolBarManager(objectCode, edit ? "edit" : "list", edit, link);
        }

        /// <summary>
        /// Панель инструментов меню (например, MAIN_MENU_WEB для навигатора)
        /// </summary>
        /// <param name="menuCode">Код меню</param>
        /// <param name="code">Место показа (navigator, list, edit)</param>
        /// <param name="edit">Панель формы документа</param>
        /// <param name="link">link узла навигатора</param>
        public static ToolBarManager PrepareToolBarManager(string menuCode, string code, bool edit, string link)
        {
            return new ToolBarManager(menuCode, code, edit, link);
        }

        #endregion

        #region ILoadResult

        public ServerResult LoadResult
        {
            get { return m_loadResult; }
            set { m_loadResult = value; }
        }

        #endregion

        #region IManagableObject

        public Type[] GetSerializeTypes()
        {
            return new[] { typeof(DataSet) };
        }

        public string GetSaveId()
        {
            // панель объекта — по коду объекта, панель меню — по месту показа (navigator): так ее разбирает менеджер кэша
            return string.Format("toolbar_{0}{1}#{2}", m_edit ? "edit_" : "", m_code == "list" || m_code == "edit" ? m_menuCode : m_code, m_link);
        }

        public object LoadCached(object data)
        {
            m_menu = data as DataSet;
            return m_menu;
        }

        #endregion

        #region IGetable

        public ServerResult GetFromWebService(KSSmartService service)
        {
            ClientLogger.Debug(string.Format("Загрузка панели инструментов [{0}, {1}] с сервера", m_menuCode, m_code));
            ServerQueryResult result = service.GetToolBar(SmartClientSettings.ConnectionString, m_menuCode, m_code,
                                                          m_edit ? "1" : "0", m_link);
            if (!result.S)
                return result;

            m_menu = Misc.UnPackData<DataSet>(result.D as byte[]);
            // Null or an empty DataSet counts as a failure, so nothing empty is returned as a
            // result.
            if (m_menu == null || m_menu.Tables.Count == 0)
                return ServiceWrapper.GetResultObject(null, false, "Панель инструментов не получена.",
                                                      "GET_DOC_MENU не вернула данных");
            m_menu.DataSetName = "toolbar";
            return ServiceWrapper.GetResultObject(m_menu, true);
        }

        #endregion

        #region Построение панели

        /// <summary>
        /// Построение инструментов в первой панели менеджера (она создается, если ее нет).
        /// Tag корневого инструмента — строка вызова плагина (Tag экземпляра, если задан, заменяет код кнопки).
        /// </summary>
        /// <param name="toolbarsManager">Менеджер панелей формы</param>
        /// <param name="access">Маска прав на объект</param>
        public void BuildToolBar(UltraToolbarsManager toolbarsManager, int access)
        {
            if (m_menu == null || m_menu.Tables.Count == 0)
                return;

            UltraToolbar toolbar;
            // The first existing toolbar is reused. The server tools are added to it beside any
            // tools already there.
            if (toolbarsManager.Toolbars.Count > 0)
            {
                toolbar = toolbarsManager.Toolbars[0];
            }
            else
            {
                toolbar = UToolbarsBuilder.CreateToolbarObject(toolbarsManager, UToolbarType.ToolBar, ToolbarKey,
                                                                "Панель инструментов");
                toolbarsManager.Toolbars.Add(toolbar);
            }

            DataTable table = m_menu.Tables[0];
            // The empty filter takes all rows. Rows are sorted by orders only when that column
            // exists; otherwise they keep the table order.
            DataRow[] rows = table.Select("", table.Columns.Contains("orders") ? "orders" : "");

            // Сначала все инструменты, затем их места: подменю может идти после своих пунктов
            foreach (DataRow row in rows)
            {
                if (!IsAllowed(row, access))
                    continue;
                string key = Convert.ToString(row["obj_code"]).Trim();
                if (Misc.IsStringEmpty(key))
                    continue;

                string plugin = Convert.ToString(row["plugin"]);
                // A tool already in the manager keeps its type and image. Only its caption and Tag
                // are taken from the row.
                if (toolbarsManager.Tools.IndexOf(key) >= 0)
                {
                    // Инструмент уже есть (из конструктора формы): задаем ему строку вызова и подпись
                    ToolBase existing = toolbarsManager.Tools[key];
                    existing.SharedProps.Caption = Convert.ToString(row["title"]);
                    existing.Tag = plugin;
                    continue;
                }

                string icon = Convert.ToString(row["icon"]);
                bool popup = string.Equals(Convert.ToString(row["tool_type"]).Trim(), ToolTypePopup,
                                           StringComparison.OrdinalIgnoreCase);
                Bitmap image = null;
                // An icon is looked up only when both plugin and icon are set. A result that is
                // not a Bitmap leaves the tool without an image.
                if (!Misc.IsStringEmpty(plugin) && !Misc.IsStringEmpty(icon))
                    image = AssemblyHandler.GetToolIcon(plugin, icon) as Bitmap;

                ToolBase tool = UToolbarsBuilder.CreateToolBase(popup ? UToolsType.MenuPopup : UToolsType.Button, key,
                                                                Convert.ToString(row["title"]), image);
                if (tool == null)
                    continue;
                tool.SharedProps.ToolTipText = Convert.ToString(row["title"]);
                tool.Tag = plugin;
                toolbarsManager.Tools.Add(tool);
            }

            foreach (DataRow row in rows)
            {
                if (!IsAllowed(row, access))
                    continue;
                string key = Convert.ToString(row["obj_code"]).Trim();
                // Rows skipped in the first pass (denied, blank key, tool not created) have no
                // tool and are not placed.
                if (toolbarsManager.Tools.IndexOf(key) < 0)
                    continue;
                string parent = Convert.ToString(row["obj_parent_code"]).Trim();
                if (Misc.IsStringEmpty(parent))
                {
                    // This guards against putting the same key on the toolbar twice, such as a
                    // duplicate row or a tool already there.
                    if (toolbar.Tools.IndexOf(key) < 0)
                        toolbar.Tools.AddTool(key);
                }
                else
                {
                    // Items go into the submenu one at a time in sorted order, so their order in
                    // the menu follows orders.
                    UToolbarsBuilder.FillPopup(toolbarsManager, parent, new[] { key });
                }
            }
        }

        /// <summary>
        /// A row with no access column, or a null value in it, is always shown. An access value of
        /// 0 shows the tool to everyone. Otherwise at least one bit must match: tool mask 6 with
        /// rights 2 is shown, with rights 1 it is hidden.
        /// </summary>
        private static bool IsAllowed(DataRow row, int access)
        {
            if (!row.Table.Columns.Contains("access") || row["access"] == DBNull.Value)
                return true;
            int toolAccess = Convert.ToInt32(row["access"]);
            return toolAccess == 0 || (toolAccess & access) != 0;
        }

        #endregion
    }
}
