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

namespace KSCommon.Interfaces
{
}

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

        #region Запросы

        /// <summary>
        /// Выборка по SQL через сервис (ExecutePackedDataSet); при успехе D — DataSet
        /// </summary>
        public static ServerResult GetDataSet(string connectionString, string sql)
        {
            ServerGetResult srv = ServiceWrapper.GetService(connectionString);
            if (!srv.S)
                return srv;
            ServerQueryResult result = srv.Service.ExecutePackedDataSet(connectionString, Misc.SerializeAndCompress(sql));
            if (result.S)
                result.D = Misc.UnPackData<DataSet>(result.D as byte[]);
            return result;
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

        #region Сервер

        /// <summary>
        /// Версия ФинКомплекса (БКС) на сервере; пустая строка, если ее не получить
        /// </summary>
        public static string GetBksVersion()
        {
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            ServerQueryResult result = srv.S ? srv.Service.GetBksVersion(SmartClientSettings.ConnectionString) : null;
            if (result != null && result.S)
                return Convert.ToString(result.D);
            ClientLogger.Error(string.Format("Ошибка получения версии БКС [{0}]", result != null ? result.L : srv.L));
            return "";
        }

        /// <summary>
        /// Наименование объекта по коду; пустая строка, если его не получить
        /// </summary>
        public static string GetObjectName(string code)
        {
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            ServerQueryResult result = srv.S ? srv.Service.GetObjectName(SmartClientSettings.ConnectionString, code) : null;
            return result != null && result.S ? Misc.UnPackData<string>(result.D as byte[]) : "";
        }

        #endregion
    }
}
