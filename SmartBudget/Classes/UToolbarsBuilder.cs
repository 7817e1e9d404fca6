/*
 * Builds Infragistics toolbar objects (tools, toolbars and option sets) and places them into an
 * UltraToolbarsManager by key. Bad input is logged through ClientLogger and reported as null or -1
 * instead of being thrown. The creation methods return objects that are not attached to any
 * manager, so the caller must add them. The fill methods only refer to tools by key, so each tool
 * and its target toolbar or popup must already be registered in the manager. BuildAllOld follows
 * that order from a menu DataTable: it adds the main menu toolbar first, then registers the tools,
 * then places them on the main menu or in their parent popups.
 */
using System;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using System.Data;
using System.Drawing;
using LanvoNo.SmartBudget.KSBase; //Для использования логирования


namespace LanvoNo.SmartBudget.Classes
{
    /// <summary>
    /// Построитель меню приложения из разных источников (в частности из базы данных)
    /// </summary>
    public sealed class UToolbarsBuilder
    {
        /// <summary>
        /// Создание инструмента  
        /// </summary>
        /// <param name="type">Тип создаваемого инструмента</param>
        /// <param name="key">Ключ создаваемого инструмента, также указывается в логировании</param>
        /// <param name="caption">Текст кнопки инструмента</param>
        /// <param name="image">Картинка инструмента</param>
        public static ToolBase CreateToolBase(UToolsType type, string key, string caption, Bitmap image)
        {
            // A null or whitespace-only key is logged and gives null. Every later use trims the
            // key, so " Save " and "Save" become the same tool key.
            if (key == null || key.Trim().Length == 0)
            {
                ClientLogger.Error("Параметр Key метода UCreateToolBase задан неверно");
                return null;
            }

            ToolBase tool;
            // Each case sets the display style and merge type for its tool kind. Cases that need
            // members of a specific class cast the tool back to that class.
            switch (type)
            {
                case UToolsType.StateButton:
                    tool = new StateButtonTool(key.Trim());
                    tool.SharedProps.DisplayStyle = ToolDisplayStyle.TextOnlyAlways;
                    tool.SharedProps.MergeType = MenuMergeType.MergeAdd;
                    ((StateButtonTool)tool).MenuDisplayStyle = StateButtonMenuDisplayStyle.DisplayToolImage;
                    break;

                // The window list shows at most 5 entries plus a "..." item, with a check mark on
                // the active window.
                case UToolsType.MDIWindowList:
                    tool = new MdiWindowListTool(key.Trim());
                    tool.SharedProps.DisplayStyle = ToolDisplayStyle.ImageAndText;
                    tool.SharedProps.MergeType = MenuMergeType.Merge;
                    ((MdiWindowListTool)tool).DisplayCheckmark = true;
                    ((MdiWindowListTool)tool).MaxItemsToDisplay = 5;
                    ((MdiWindowListTool)tool).MoreItemsText = "...";
                    ((MdiWindowListTool)tool).MoreItemsText = "...";
                    break;

                case UToolsType.Button:
                    tool = new ButtonTool(key.Trim());
                    tool.SharedProps.DisplayStyle = ToolDisplayStyle.TextOnlyAlways;
                    tool.SharedProps.MergeType = MenuMergeType.Replace;
                    break;

                case UToolsType.MenuPopup:
                    tool = new PopupMenuTool(key.Trim());
                    tool.SharedProps.DisplayStyle = ToolDisplayStyle.ImageAndText;
                    tool.SharedProps.MergeType = MenuMergeType.Replace;
                    ((PopupToolBase)tool).DropDownArrowStyle = DropDownArrowStyle.Standard;
                    break;

                // This case builds the same PopupMenuTool class as MenuPopup. It differs only in
                // being text-only and having a segmented drop-down arrow, which splits the arrow
                // from the button.
                case UToolsType.ToolbarPopup:
                    tool = new PopupMenuTool(key.Trim());
                    tool.SharedProps.DisplayStyle = ToolDisplayStyle.TextOnlyAlways;

                    tool.SharedProps.MergeType = MenuMergeType.Replace;
                    ((PopupMenuTool)tool).DropDownArrowStyle = DropDownArrowStyle.Segmented;
                    break;
                // An unknown type returns null without logging, unlike the empty-key case.
                default:
                    return null;
            }
            // The same bitmap goes to all four appearances, small and large, on toolbars and in
            // menus. CreateToolBaseOld passes null here.
            tool.SharedProps.AppearancesLarge.AppearanceOnToolbar.Image = image;
            tool.SharedProps.AppearancesSmall.AppearanceOnToolbar.Image = image;
            tool.SharedProps.AppearancesLarge.AppearanceOnMenu.Image = image;
            tool.SharedProps.AppearancesSmall.AppearanceOnMenu.Image = image;
            // Only key is validated, so a null caption throws here instead of returning null.
            tool.SharedProps.Caption = caption.Trim();
            // Multiple instances let one registered tool be placed on several toolbars or popups,
            // which the fill methods do by key.
            tool.SharedProps.AllowMultipleInstances = true;
            tool.SharedProps.MergeOrder = 1;
            return tool;
        }

        public static ToolBase CreateToolBase(DataRow dr)
        {
            return null;
        }

        /// <summary>
        /// Adds already-registered tools, by key, to an existing PopupMenuTool. The popup lookup
        /// and cast run for every item, each inside its own try. A missing popup, a popup that is
        /// not a PopupMenuTool, a null utm or a null item is therefore logged once per item, and
        /// the remaining items are still tried.
        /// </summary>
        public static void FillPopup(UltraToolbarsManager utm, string popup_key, string[] items)
        {

            if (popup_key == null || popup_key.Trim().Length == 0 ||
                       items == null || items.Length == 0)
            {
                ClientLogger.Error("Неудалось заполнить popup, проверте параметры");

                return;
            }
            foreach (string info in items)
            {
                try
                {
                    ((PopupMenuTool)utm.Tools[popup_key.Trim()]).Tools.AddTool(info.Trim());
                }
                catch
                {
                    ClientLogger.Error("Неудалось добавить элемент " + info);
                }
            }

        }

        /// <summary>
        /// Same per-item placement as FillPopup, but onto a toolbar in utm.Toolbars, and the log
        /// message includes the exception text.
        /// </summary>
        public static void FillToolbar(UltraToolbarsManager utm, string toolbar, string[] items)
        {
            if (toolbar == null || toolbar.Trim().Length == 0 ||
                       items == null || items.Length == 0)
            {
                ClientLogger.Error("Неудалось заполнить toolbar, проверте параметры");

                return;
            }
            foreach (string info in items)
            {
                try
                {
                    utm.Toolbars[toolbar.Trim()].Tools.AddTool(info.Trim());
                }
                catch (Exception e)
                {
                    ClientLogger.Error("Неудалось добавить элемент " + info + " MESSAGE: " + e.Message);
                }
            }

        }

        /// <summary>
        /// Returns a new toolbar that is not yet added to utm. utm is only checked for null. A null
        /// caption throws.
        /// </summary>
        public static UltraToolbar CreateToolbarObject(UltraToolbarsManager utm, UToolbarType type, string key, string caption)
        {
            if (utm == null || key == null || key.Trim().Length == 0)
                return null;
            UltraToolbar toolbar = new UltraToolbar(key.Trim());
            switch (type)
            {
                // The main menu docks at row 0, column 0, fills its row and cannot float, hide or
                // be customized.
                case UToolbarType.MainMenu:
                    toolbar.IsMainMenuBar = true;
                    toolbar.DockedColumn = 0;
                    toolbar.DockedRow = 0;
                    toolbar.Visible = true;
                    toolbar.ShowInToolbarList = false;
                    toolbar.Settings.AllowCustomize = DefaultableBoolean.False;
                    toolbar.Settings.AllowFloating = DefaultableBoolean.False;
                    toolbar.Settings.AllowHiding = DefaultableBoolean.False;
                    toolbar.Settings.FillEntireRow = DefaultableBoolean.True;
                    break;
                // ToolBar and any other type value dock at row 1, column 1. These toolbars may
                // float but cannot hide or be customized.
                case UToolbarType.ToolBar:
                default:
                    toolbar.IsMainMenuBar = false;
                    toolbar.DockedColumn = 1;
                    toolbar.DockedRow = 1;
                    toolbar.Visible = true;
                    toolbar.ShowInToolbarList = false;
                    toolbar.Settings.AllowCustomize = DefaultableBoolean.False;
                    toolbar.Settings.AllowFloating = DefaultableBoolean.True;
                    toolbar.Settings.AllowHiding = DefaultableBoolean.False;
                    toolbar.Settings.FillEntireRow = DefaultableBoolean.False;
                    break;
            }

            toolbar.Text = caption.Trim();
            return toolbar;
        }

        /// <summary>
        /// Reads the toolbar settings by column position, 0 to 10, not by name. Column 0 is the
        /// key, column 1 the title, and the rest are int flags where any value greater than 0 means
        /// true. For example, a value of 1 in column 2 makes a main menu bar, while 0 or -1 does
        /// not.
        /// </summary>
        public static UltraToolbar CreateToolbarObject(UltraToolbarsManager utm, DataRow dr)
        {
            if (utm == null || dr == null)
                return null;
            string key, title;
            bool isMainMenu;
            int dockedColumn, dockedRow;
            bool allowCustomize, allowHiding, visible, allowFloating, showInToolbarList, fillEntireRow;
            // Any cast failure, such as DBNull, a non-int number or too few columns, is logged and
            // gives null before a toolbar is built.
            try
            {
                key = (string)dr[0];
                title = (string)dr[1];
                isMainMenu = ((int)dr[2] > 0);
                dockedColumn = (int)dr[3];
                dockedRow = (int)dr[4];
                allowFloating = ((int)dr[5] > 0);
                allowHiding = ((int)dr[6] > 0);
                allowCustomize = ((int)dr[7] > 0);
                fillEntireRow = ((int)dr[8] > 0);
                showInToolbarList = ((int)dr[9] > 0);
                visible = ((int)dr[10] > 0);

            }
            catch (Exception e)
            {
                ClientLogger.Error("Не удалось распознать параметры заданные в строке DataRow " + e.Message);

                return null;
            }
            UltraToolbar toolbar;
            // Only ArgumentException from building or configuring the toolbar is caught and
            // logged. Other exceptions reach the caller.
            try
            {
                toolbar = new UltraToolbar(key.Trim());
                toolbar.IsMainMenuBar = isMainMenu;
                toolbar.DockedColumn = dockedColumn;
                toolbar.DockedRow = dockedRow;
                toolbar.Visible = visible;
                toolbar.ShowInToolbarList = showInToolbarList;
                toolbar.Settings.AllowCustomize = allowCustomize ? DefaultableBoolean.True : DefaultableBoolean.False;
                toolbar.Settings.AllowFloating = allowFloating ? DefaultableBoolean.True : DefaultableBoolean.False;
                toolbar.Settings.AllowHiding = allowHiding ? DefaultableBoolean.True : DefaultableBoolean.False;
                toolbar.Settings.FillEntireRow = fillEntireRow ? DefaultableBoolean.True : DefaultableBoolean.False;
                toolbar.Text = title.Trim();
                return toolbar;
            }
            catch (ArgumentException e)
            {
                ClientLogger.Error("Некорректный параметр KEY при создании UltraToolBar " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates an option set with allowAllUp passed through and places the given tools into it
        /// by key. The return value is the index returned by OptionSets.Add, or -1 when the
        /// parameters are empty or the set cannot be created.
        /// </summary>
        public static int AddOptionGroup(UltraToolbarsManager utm, string group, bool allowAllUp, string[] items)
        {
            if (group == null || group.Trim().Length == 0 ||
                       items == null || items.Length == 0)
            {
                ClientLogger.Error("Параметры для создания опциональной группы некорректны");

                return -1;
            }
            int result;
            try
            {
                // A null utm fails inside this try, so it is logged and gives -1.
                result = utm.OptionSets.Add(allowAllUp, group.Trim());
            }
            catch (Exception e)
            {
                ClientLogger.Error("Неудалось Создать опциональную группу " + e.Message);

                return -1;
            }
            // A tool that fails to join the set is logged, but the set's index is still returned.
            foreach (string item in items)
            {
                try
                {
                    utm.OptionSets[result].Tools.AddTool(item.Trim());
                }
                catch
                {
                    ClientLogger.Error("Неудалось добавить элемент " + item + " в функциональную группу");

                }
            }
            return result;

        }

        public static void BuildAll(UltraToolbarsManager utm, DataSet ds)
        {

        }

        /// <summary>
        /// Chooses the tool kind from the first 8 characters of obj_code, or from the whole code if
        /// it is shorter. For example, "MENU_BAR_FILE" gives a Button and "MENU_POPUP" gives a
        /// MenuPopup. Codes starting with "MENU_SER" give null without logging, and any other code
        /// is logged and gives null.
        /// </summary>
        private static ToolBase CreateToolBaseOld(DataRow dr)
        {
            if (dr == null)
            {
                ClientLogger.Error("Строка для создания UCreateToolBase IS NULL");
                return null;
            }
            string objcode, title;
            try
            {
                // Both columns must exist in the row. A DBNull value becomes an empty string
                // through ToString.
                objcode = dr["obj_code"].ToString();
                title = dr["title"].ToString();
            }
            catch (Exception e)
            {
                ClientLogger.Error("Не удалось распознать элемент меню! MESSAGE: " + e.Message);

                return null;
            }
            switch (objcode.Length < 8 ? objcode : objcode.Substring(0, 8))
            {
                case "MENU_BAR":
                    return CreateToolBase(UToolsType.Button, objcode, title, null);
                case "MENU_POP":
                    return CreateToolBase(UToolsType.MenuPopup, objcode, title, null);
                case "MENU_SER":
                    return null;
                default:
                    ClientLogger.Error(string.Format("Тип элемента меню {0} не опознан!", dr["obj_code"]));
                    return null;
            }
        }

        /// <summary>
        /// Always builds a MainMenu toolbar from the row. An empty title falls back to the literal
        /// default title.
        /// </summary>
        private static UltraToolbar CreateToolbarObjectOld(UltraToolbarsManager utm, DataRow dr)
        {
            if (dr == null)
            {
                ClientLogger.Error("Строка для создания UCreateToolbar IS NULL");
                return null;
            }
            string objcode;
            string title = "Главное меню";
            try
            {
                objcode = dr["obj_code"].ToString();
                title = dr["title"].ToString().Length > 0 ? dr["title"].ToString() : title;
            }
            catch (Exception e)
            {
                ClientLogger.Error("Не удалось распознать панель меню! MESSAGE: " + e.Message);
                return null;
            }
            return CreateToolbarObject(utm, UToolbarType.MainMenu, objcode, title);
        }

        /// <summary>
        /// Построение Панели меню инструментов
        /// </summary>
        /// <param name="utm">UltraToolbarsManager, используемый в основной форме</param>
        /// <param name="dt">DataTable с описанием элементов меню</param>
        public static void BuildAllOld(UltraToolbarsManager utm, DataTable dt)
        {
            // A null table is logged and nothing is built. utm itself is not checked here.
            if (dt == null)
            {
                ClientLogger.Error("Строка для создания меню IS NULL");
                return;
            }
            DataRow[] rows;
            // Expects at least one row with obj_code MAIN_MENU. Only the first such row is used,
            // and with none, rows[0] throws.
            rows = dt.Select("OBJ_CODE = 'MAIN_MENU'");
            utm.Toolbars.Add(CreateToolbarObjectOld(utm, rows[0]));
            // Only rows with a non-null link_self become registered tools.
            rows = dt.Select("link_self is not NULL");
            ToolBase toolBase;
            foreach (DataRow row in rows)
            {
                toolBase = CreateToolBaseOld(row);
                // Rows whose code builds no tool, such as MENU_SER or unknown codes, are skipped.
                if (toolBase != null)
                    utm.Tools.Add(CreateToolBaseOld(row));
            }
            // Items are placed on MAIN_MENU one call per row, so each failure is logged
            // separately. Every parent key must name a tool registered in the loop above.
            rows = dt.Select("OBJ_PARENT_CODE = 'MAIN_MENU'");
            foreach (DataRow row in rows)
            {
                FillToolbar(utm, "MAIN_MENU", new string[] { row["obj_code"].ToString() });
            }
            // The remaining linked rows go into the popup named by their parent code. That parent
            // must be a PopupMenuTool registered earlier, or FillPopup logs the failure.
            rows = dt.Select("link_self is not NULL and not OBJ_PARENT_CODE = 'MAIN_MENU'");

            foreach (DataRow row in rows)
            {
                FillPopup(utm, row["OBJ_PARENT_CODE"].ToString(), new string[] { row["obj_CODE"].ToString() });
            }
        }
    }
}
