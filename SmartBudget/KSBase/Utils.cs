using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LanvoNo.SmartBudget.WelraLor;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolbars;
using Missing = System.Reflection.Missing;
using Infragistics.Shared;


namespace LanvoNo.SmartBudget.KSBase
{
    /// <summary>
    /// Класс со вспомогательными методами
    /// </summary>

    [Obsolete]
    public static class Utils
    {
        /// <summary>
        /// Флаг запущенной ОС
        /// </summary>
        [Obsolete]
        public static bool IsNtFamily
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT;
            }
        }

        /// <summary>
        /// Разбор вызова плагина на метод и параметры
        /// </summary>
        /// <param name="pluginCallString">строка вызова метода</param>
        /// <param name="pluginString">переменная, в которую помещается имя вызываемого метода</param>
        /// <returns>массив аргументов или <see langword="null"/></returns>
        [Obsolete]
        public static string[] ExtractPluginArguments(string pluginCallString, out string pluginString)
        {
            // A null call string throws here. Empty text gives null, and so does text without '('
            // or starting with it, in which case pluginString keeps the whole text. Example:
            // "Mod.Run('a,b', 5)" sets pluginString to "Mod.Run" and returns ["a,b", "5"].
            pluginString = pluginCallString.Trim();

            if (Misc.IsStringEmpty(pluginString))
                return null;
            string[] retval = null;

            int parenPos = pluginString.IndexOf('(');
            if (parenPos > 0)
            {
                // TrimEnd removes every trailing ')', not just one, and TrimStart removes every
                // leading '('.
                string argsString = pluginString.Substring(parenPos).TrimStart('(').TrimEnd(')');
                string argParts;
                try
                {
                    // Each match is one argument ending at a comma or at the end of the text.
                    // Commas inside single quotes do not split, and \' inside quotes is an escaped
                    // quote.
                    Regex regex = new Regex(@"(([^\',]|(\'([^\'\\]|(\\\'))*\'))*(?:\,|$))");
                    Match m = regex.Match(argsString);
                    // From here on the result is an array, never null, even when no argument is
                    // found.
                    retval = new string[0];
                    for (; m.Success; m = m.NextMatch())
                    {
                        argParts = m.ToString();
                        if (!Misc.IsStringEmpty(argParts))
                        {
                            // Strips leading quotes and the trailing comma. A closing quote is
                            // removed only when it is the last character, and then \' becomes '.
                            argParts = argParts.Trim().TrimStart('\'').TrimEnd(',');
                            if (argParts.Length > 0)
                            {
                                if (argParts.LastIndexOf('\'') == argParts.Length - 1)
                                    argParts = argParts.Substring(0, argParts.Length - 1);
                                argParts = argParts.Replace(@"\'", "'");
                            }
                            Array.Resize<string>(ref retval, retval.Length + 1);
                            retval[retval.Length - 1] = argParts;
                        }
                    }
                }
                catch (ArgumentException ex)
                {
                    ClientLogger.Error(string.Format("Ошибка при разборе аргументов вызова регэкспом [{0}]", argsString), ex);
                }

                // The plugin name is the text before the first '('.
                pluginString = pluginString.Substring(0, parenPos);
            }
            return retval;
        }

        /// <summary>
        /// Возвращает <c>UTC</c> маркированное имя файла
        /// </summary>
        /// <param name="fileName">имя файла</param>
        /// <returns><c>UTC</c> маркированное имя файла</returns>
        /// <exception cref="ArgumentNullException">Пустое имя файла</exception>
        [Obsolete]
        public static string GetUtcAppendedFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName", "Строка с именем файла не инициализирована");
            // Inserts the current time as UTC file time before the last '.', e.g. "plan.xls"
            // becomes "plan_<filetime>.xls". Without a dot the stamp goes at the end.
            int extensionPosition = fileName.LastIndexOf('.');
            if (extensionPosition == -1)
                return string.Format("{0}_{1}", fileName, DateTime.Now.ToFileTimeUtc());
            string name = fileName.Substring(0, extensionPosition);
            string extension = extensionPosition < fileName.Length ? fileName.Substring(extensionPosition + 1) : string.Empty;
            return string.Format("{0}_{1}.{2}", name, DateTime.Now.ToFileTimeUtc(), extension);
        }

        /// <summary>
        /// Получение отфильтрованного массива ссылок, не содержащих ссылки не учитываемые при вычислении
        /// </summary>
        /// <param name="links">Массив ссылок переписки</param>
        /// <returns>Отфильтрованный массив ссылок</returns>
        [Obsolete]
        public static string[] FilterNegativeLinks(string[] links)
        {
            // A null array gives null. Empty entries and those starting with '-' are dropped.
            if (links == null) {
                return null;
            }

            List<string> list = new List<string>();
            foreach (string link in links)
            {
                if (!Misc.IsStringEmpty(link) && !link.StartsWith("-"))
                {
                    list.Add(link);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Определение наличия в массиве ссылок, не учитываемых при вычислении
        /// </summary>
        /// <param name="links">Массив ссылок переписки</param>
        /// <returns>Наличие ссылок на переписки не учитываемые при вычислении</returns>
        [Obsolete]
        public static bool HasNegativeLinks(string[] links)
        {
            // Unlike FilterNegativeLinks, a null array throws here.
            foreach (string link in links)
            {
                if (!Misc.IsStringEmpty(link) && link.StartsWith("-"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Запускает <see cref="BackgroundWorker"/> и действия, которые он выполняет
        /// </summary>
        /// <param name="workHandler">Обработчик, выполняющий первоначальную продолжительную работу</param>
        /// <param name="completeHandler">Обработчик, выполняющий завершающие работу действия</param>
        /// <param name="passValue">Значение, передаваемое в качестве параметров в обработчки <see cref="BackgroundWorker"/></param>
        /// <returns>Возвращает созданный и запущенный на выполнение <see cref="BackgroundWorker"/></returns>
        [Obsolete]
        public static BackgroundWorker StartToWork(DoWorkEventHandler workHandler, RunWorkerCompletedEventHandler completeHandler, object passValue)
        {
            // Handlers are attached before RunWorkerAsync so neither misses the run. Cancellation
            // takes effect only if workHandler checks CancellationPending. passValue arrives as
            // DoWorkEventArgs.Argument.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += workHandler;
            backgroundWorker.RunWorkerCompleted += completeHandler;
            backgroundWorker.RunWorkerAsync(passValue);
            return backgroundWorker;
        }

        /// <summary>
        /// Открытие документа в браузере
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        /// <param name="path">Путь к документу</param>
        [Obsolete]
        public static void ShowDocument(string errorMessage, string path)
        {
            try
            {
                // Always opens the path in iexplore.exe. A failure is logged and shown with the
                // exception message appended.
                Process.Start("iexplore.exe", path);
            }
            catch (System.Exception ex)
            {
                ClientLogger.Error(errorMessage, ex);
                MessageBox.Show(string.Format("{0} {1}", errorMessage, ex.Message), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Открытие файла
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        /// <param name="path">Путь к открываемому файлу</param>
        [Obsolete]
        public static void OpenFile(string errorMessage, string path)
        {
            // On Unix the path is quoted so a path with spaces reaches xdg-open as one argument.
            // Elsewhere it opens with its associated program.
            try
            {
                // Mono в Linux не передает документ обработчику xdg-open (ShellExecuteEx отказывает с «Access denied»)
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start("xdg-open", "\"" + path + "\"");
                else
                Process.Start(path);
            }
            catch (System.Exception ex)
            {
                ClientLogger.Error(errorMessage, ex);
                MessageBox.Show(string.Format("{0} {1}", errorMessage, ex.Message), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Получение размера каталога/файла
        /// </summary>
        /// <param name="path">Путь к каталогу/файлу, размер которого необходимо определить</param>
        /// <returns>Размер каталога/файла в байтах</returns>
        [Obsolete]
        public static long GetDirectorySize(string path)
        {
            // path must be a directory, since Directory.GetFiles throws for a file path. Recurses
            // into every subdirectory and sums file lengths; an unreadable subdirectory throws.
            long size = 0;
            foreach (string fName in Directory.GetFiles(path))
            {
                size += new FileInfo(fName).Length;
            }
            foreach (string dir in Directory.GetDirectories(path))
            {
                size = size + GetDirectorySize(dir);
            }
            return size;
        }

        /// <summary>
        /// Gets unique file name inside system temporary folder based on specified one.
        /// </summary>
        /// <param name="baseName">The specified file name.</param>
        /// <returns>Unique filepath.</returns>
        [Obsolete]
        public static string GetUniqueFileName(string baseName)
        {
            // GetTempFileName creates an empty file, which is deleted before its extension is
            // swapped for baseName's. Retries while a file with the new name exists. Nothing holds
            // the returned name afterwards.
            string uniqueFileName;
            do
            {
                uniqueFileName = Path.GetTempFileName();
                File.Delete(uniqueFileName);
                uniqueFileName = Path.ChangeExtension(uniqueFileName, Path.GetExtension(baseName));
            } while (File.Exists(uniqueFileName));
            return uniqueFileName;
        }

        /// <summary>
        /// Извлечение из контрола по порядку все входящие контролы
        /// </summary>
        /// <param name="control">Контрол (будет на входе сама форма)</param>
        /// <param name="allControls">Список, который заполняется контролами, идущими по порядку</param>
        /// <remarks>Имена контролов, которые будут помещены в список <paramref name="allControls"/>, будут заполнены в порядке перебора отсортированного списка контролов</remarks>
        [Obsolete]
        private static void GetAllTabControls(Control control, List<Control> allControls)
        {
            // Depth-first, each parent before its children. Only visible, nonzero-size controls
            // that can take focus or have children are kept. Containers are kept too, so they also
            // get a TabIndex.
            if (control.HasChildren)
            {
                foreach (Control childControl in control.Controls)
                {
                    if ((childControl.CanSelect || childControl.HasChildren) && (childControl.Visible) &&
                       (childControl.Width != 0) && (childControl.Height != 0))
                    {
                        allControls.Add(childControl);
                        GetAllTabControls(childControl, allControls);
                    }
                }
            }
        }

        /// <summary>
        /// Cоздание правильного порядка перемещения курсора по контролам Tab-ом
        /// </summary>
        /// <remarks>Пемещает фокус с верхнего левого контрола по строкам формы</remarks>
        [Obsolete]
        public static void BuildTabOrder(Control form)
        {
            TabOrderComparer tabComparer = new TabOrderComparer();
            List<Control> tabControls = new List<Control>();
            GetAllTabControls(form, tabControls);
            // Sorts by Top, then Left. List.Sort is not stable, so controls at the same position
            // may come out in any order.
            tabControls.Sort(tabComparer);

            for (int i = 0; i < tabControls.Count; i++)
            {
                tabControls[i].TabIndex = i; //Перенумерация контролов по порядку
            }
        }

        /// <summary>
        /// Выполнение плагина
        /// </summary>
        /// <param name="pluginCallString">Полное имя плагина со значениями параметров</param>
        /// <param name="pressedToolKey">Ключ кнопки <see cref="UltraToolbarsManager"/></param>
        /// <param name="argResolver">Обработчик запросов параметров</param>
        /// <returns>Результат выполнения плагина</returns>
        [Obsolete]
        public static object ExecutePlugin(string pluginCallString, string pressedToolKey, ArgumentResolverHandler argResolver)
        {
            if (argResolver == null)
                throw new ArgumentNullException("argResolver", "Невозможно вызвать плагин без преобразователя аргументов");

            object retVal = null;
            // Each non-empty line is a separate call, run in order, and the result is that of the
            // last call that ran. pluginCallString is reused as the out variable holding the
            // current plugin name.
            string[] pluginCallStrings = pluginCallString.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pluginCallPart in pluginCallStrings)
            {
                string[] args = ExtractPluginArguments(pluginCallPart, out pluginCallString);
                IPluginInterface iface = AssemblyHandler.GetPluginInterface(pluginCallString);

                ClientLogger.Debug(string.Format("Получение интерфейса плагина [{0}].", pluginCallString));

                // A missing plugin stops the remaining lines and returns null, discarding earlier
                // results.
                if (iface == null)
                {
                    ClientLogger.Error(string.Format("Интерфейс не найден [{0}].", pluginCallString));
                    return null;
                }

                try
                {
                    object[] attributes = iface.GetType().GetCustomAttributes(typeof(CallParametersAttribute), false);
                    CallParametersAttribute callParameters = attributes.Length > 0 ? attributes[0] as CallParametersAttribute : null;

                    if (callParameters == null)
                    {
                        MessageBox.Show("Ошибка получения параметров модуля.", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ClientLogger.Error(string.Format("Ошибка получения параметров модуля (CallParametersAttribute == null) [{0}].", pluginCallString));
                        return null;
                    }

                    // methodParams is a comma-separated list of names, each trimmed and resolved
                    // in order, e.g. "grid, key" gives two resolver calls. An empty list still
                    // yields one call with an empty name.
                    string[] paramNames = callParameters.methodParams.Split(',');
                    object[] callParams = new object[paramNames.Length];
                    for (int i = 0; i < paramNames.Length; i++)
                    {
                        callParams[i] = argResolver(paramNames[i].Trim(), pressedToolKey, args);
                    }
                    ClientLogger.Debug(string.Format("Вызов плагина [{0}]", pluginCallString));
                    // Выполнение плагина
                    retVal = iface.Execute(callParams);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ClientLogger.Error(string.Format("Ошибка вызова модуля [{0}].", pluginCallPart), ex);
                    // An exception stops the remaining lines but keeps the result of the previous
                    // call.
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Конвертация <see cref="SchemaTransferObject"/> в <see cref="ObjectSchema"/>
        /// </summary>
        /// <param name="obj">Перенесенная схема</param>
        /// <returns>Схема объекта, пригодная к использованию на клиенте</returns>
        /// <remarks>
        /// Первая таблица в <see cref="LanvoNo.SmartBudget.WelraLor.ObjectSchema.DocumentValues"/> считается содержащей алиасы.
        /// </remarks>
        [Obsolete]
        public static ObjectSchema ConvertSchemaObject(SchemaTransferObject obj)
        {
            if (obj == null)
                return null;

            ObjectSchema schema = new ObjectSchema();
            if (obj.ObjectProperties != null)
                schema.ObjectProperties = obj.ObjectProperties.Copy();
            if (obj.ObjectFields != null)
                schema.ObjectFields = obj.ObjectFields.Copy();
            if (obj.DocumentValues != null)
            {
                schema.DocumentValues = obj.DocumentValues.Copy();

                schema.ObjectAliases = new DataSet();
                // The first table moves to ObjectAliases. With no tables ObjectAliases stays an
                // empty DataSet, and it is set only when DocumentValues is present.
                if (schema.DocumentValues.Tables.Count > 0)
                {
                    schema.ObjectAliases.Tables.Add(schema.DocumentValues.Tables[0].Copy());
                    schema.ObjectAliases.AcceptChanges();
                    schema.DocumentValues.Tables.RemoveAt(0);
                    schema.DocumentValues.AcceptChanges();
                }
            }
            if (obj.SchemaTables != null)
            {
                schema.SchemaTables = obj.SchemaTables.Copy();
                // The first schema table is dropped without being kept anywhere.
                if (schema.SchemaTables.Tables.Count > 0)
                {
                    schema.SchemaTables.Tables.RemoveAt(0);
                    schema.SchemaTables.AcceptChanges();
                }
            }
            return schema;
        }

        /// <summary>
        /// Получение действительного индекса строки, по индексу этой строки в поставщике данных
        /// </summary>
        /// <param name="listIndex">Индекс в списке данных</param>
        public static int GetRowIndexByListIndex(UltraGrid grid, int listIndex)
        {
            // Returns -1 when no row has this list index. Index is the row's position in its
            // collection, which can differ from the list index.
            UltraGridRow row = grid.Rows.GetRowWithListIndex(listIndex);
            if (row == null)
                return -1;
            return row.Index;
        }

        /// <summary>
        /// Выполнение плагина
        /// </summary>
        /// <param name="ultraToolbarsManager">Панель инструментов, содержащая вызывающую плагин кнопку.</param>
        /// <param name="toolKey">Имя кнопки, вызывающий плагин.</param>
        /// <param name="argResolver">Механизм получения значений параметров для вызова плагина из строки вызова плагина.</param>
        /// <returns>Результат выполнения плагина</returns>
        public static object ExecutePlugin(UltraToolbarsManager ultraToolbarsManager, string toolKey, ArgumentResolverHandler argResolver)
        {
            // Checks run in order and each failure returns null. Only a disabled tool returns
            // quietly, with a debug message and no dialog.
            if (ultraToolbarsManager == null)
            {
                ClientLogger.Error("Ошибка вызова модуля. Не задан toolbar");
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            if (ultraToolbarsManager.Tools.IndexOf(toolKey) < 0)
            {
                ClientLogger.Error(string.Format("Ошибка вызова модуля. Не найдена кнопка {0}", toolKey));
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            ToolBase basicTool = ultraToolbarsManager.Tools[toolKey];
            if (!basicTool.EnabledResolved)
            {
                ClientLogger.Debug(string.Format("Плагин выполнить невозможно - кнопка {0} заблокирована.", basicTool.Key));
                return null;
            }
            if (Misc.IsStringEmpty(basicTool.Tag))
            {
                ClientLogger.Error("Ошибка вызова модуля.Не определен вызываемый плагин");
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // The tool's Tag holds the plugin call string, which may contain several lines.
            return ExecutePlugin((string)basicTool.Tag, toolKey, argResolver);
        }
    }

    /// <summary>
    /// Дополнительный класс для сравнения контролов по координате Left и Top для стороения порядка Tab
    /// </summary>
    [Obsolete]
    public class TabOrderComparer : IComparer<Control>
    {
        /// <summary>
        /// Nulls sort first, then controls are ordered by Top, and by Left within the same Top.
        /// </summary>
        public int Compare(Control x, Control y)
        {
            if (x == y) return 0;
            if (x == null)
            {
                if (y == null) return 0;
                else return -1;
            }
            else
            {
                if (y == null) return 1;
            }
            if (x.Top < y.Top) return -1;
            else if (x.Top > y.Top) return 1;
            else
            {
                if (x.Left < y.Left) return -1;
                else if (x.Left > y.Left) return 1;
                else return 0;
            }
        }
    }
}
