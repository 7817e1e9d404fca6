using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.KSCommon
{
    /// <summary>
    /// Общие действия клиента
    /// </summary>
    public static class CommonUtils
    {
        #region Сообщения об ошибках

        /// <summary>
        /// Показывает сообщение, если операция на сервере не удалась
        /// </summary>
        /// <param name="result">Результат операции</param>
        /// <param name="prefix">Начало сообщения пользователю</param>
        /// <returns>true — операция не удалась (сообщение показано)</returns>
        public static bool ShowErrMsg(ServerResult result, string prefix)
        {
            if (result != null && result.S)
                return false;

            string message = prefix ?? "";
            if (result == null)
            {
                message += "Сервер не вернул результат.";
            }
            else
            {
                if (!Misc.IsStringEmpty(result.U))
                    message += result.U;
                else if (!Misc.IsStringEmpty(result.L))
                    message += result.L;
                ClientLogger.Error(string.Format("{0} [{1}]", message, result.L));
            }

            MessageBox.Show(message.Trim(), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return true;
        }

        /// <summary>
        /// Показывает сообщение, если загрузка объекта не удалась
        /// </summary>
        /// <param name="loadedObject">Загруженный объект</param>
        /// <param name="prefix">Начало сообщения пользователю</param>
        /// <returns>true — загрузка не удалась (сообщение показано)</returns>
        public static bool ShowErrMsg(ILoadResult loadedObject, string prefix)
        {
            return ShowErrMsg(loadedObject != null ? loadedObject.LoadResult : null, prefix);
        }

        #endregion

        #region Документы и списки

        /// <summary>
        /// Номер строки таблицы документа по координатам
        /// </summary>
        public static int GetRowNum(IDataCoordinates coord)
        {
            return coord == null ? -1 : coord.GetRowNum();
        }

        /// <summary>
        /// Упорядочивает колонки таблицы списка в порядке колонок журнала
        /// </summary>
        public static void OrderColumns(DataTable table, IEnumerable<ColumnDescription> columns)
        {
            int i = 0;
            foreach (ColumnDescription column in columns)
            {
                if (!Misc.IsStringEmpty(column.FieldData) && table.Columns.Contains(column.FieldData))
                    table.Columns[column.FieldData].SetOrdinal(i++);
            }
        }

        /// <summary>
        /// Есть ли среди документов локальные (сохраненные в кэше пользователя)
        /// </summary>
        public static bool HasLocalDocuments(IDocumentSchema schema, string[] links)
        {
            foreach (string link in links)
                if (new Document(schema, link, null).IsCached)
                    return true;
            return false;
        }

        #endregion

        #region Версии

        /// <summary>
        /// Версия базы ФинКомплекс (БКС) с сервера; пустая строка, если получить не удалось
        /// </summary>
        public static string GetBksVersion()
        {
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            ServerQueryResult result = srv.S ? srv.Service.GetBksVersion(SmartClientSettings.ConnectionString) : null;
            if (result != null && result.S)
                return Convert.ToString(result.D);
            ClientLogger.Error(string.Format("Ошибка получения версии БКС. {0}", result == null ? srv.L : result.L));
            return "";
        }

        #endregion
    }
}
