/*
 * Represents one node of a document's settings tree and reaches the settings web service for it.
 * LoadProperties runs a stored procedure for the node's setting code and the current user, turns
 * each returned row into a string array and hands it to DocPropertyFactory. The static SaveValue
 * and ResetProperty are what the property classes call to write or reset one value. Failures are
 * logged and come back as result objects, or as null from LoadProperties, instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Узел дерева настроек документа: код настройки, имя, вид узла (CHECKUP — настройки объекта, COLUMN — колонка)
    /// и его свойства (exec SETTINGS_PROPS через веб-сервис)
    /// </summary>
    public class DocSetting
    {
        private readonly string m_docCode;
        private readonly string m_settingCode;
        private readonly string m_name;
        private readonly string m_kind;

        public DocSetting(string docCode, string settingCode, string name, string kind)
        {
            m_docCode = docCode;
            m_settingCode = settingCode;
            m_name = name;
            m_kind = kind;
        }

        public string DocumentCode { get { return m_docCode; } }
        public string SettingCode { get { return m_settingCode; } }
        public string Name { get { return m_name; } }
        /// <summary>
        /// The kind is compared exactly, so any other kind string makes both IsCheckup and IsColumn
        /// false.
        /// </summary>
        public bool IsCheckup { get { return m_kind == "CHECKUP"; } }
        public bool IsColumn { get { return m_kind == "COLUMN"; } }

        private static string QuoteSql(string value)
        {
            // Doubles embedded single quotes and wraps the text in quotes, so it's becomes
            // 'it''s'; a null value throws.
            return "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Свойства узла для выбранного пользователя; null при ошибке
        /// </summary>
        public List<IDocumentProperty> LoadProperties(DocumentSettingsUsers users)
        {
            var result = new List<IDocumentProperty>();
            try
            {
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                // ShowErrMsg's result is treated as the failure flag: the message is shown and
                // null is returned, which the form treats as an empty property list.
                if (CommonUtils.ShowErrMsg(srv, "Ошибка получения свойств. "))
                    return null;
                string sql = string.Format("exec SETTINGS_PROPS @cSettCode = {0}, @nUser = {1}", QuoteSql(m_settingCode), users.CurrentUid);
                // The SQL text is sent serialized and compressed, and the answer comes back as
                // packed bytes that are unpacked into a DataSet; only its first table is read.
                ServerQueryResult res = srv.Service.ExecutePackedDataSet(SmartClientSettings.ConnectionString, Misc.SerializeAndCompress(sql));
                if (CommonUtils.ShowErrMsg(res, "Ошибка получения свойств. "))
                    return null;
                foreach (DataRow row in Misc.UnPackData<DataSet>(res.D as byte[]).Tables[0].Rows)
                {
                    // Each column is copied as a string, then the setting code and uid are
                    // appended: a 9-column row yields an 11-entry array with these at indexes 9
                    // and 10. A DBNull column becomes an empty string.
                    var prop = new string[row.ItemArray.Length + 2];
                    for (int i = 0; i < row.ItemArray.Length; i++) prop[i] = row[i].ToString();
                    prop[prop.Length - 2] = m_settingCode;
                    prop[prop.Length - 1] = users.CurrentUid;
                    IDocumentProperty dp = DocPropertyFactory.CreateProperty(m_settingCode, users, prop);
                    // Rows the factory does not turn into a property are skipped.
                    if (dp != null) result.Add(dp);
                }
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка получения свойств настройки {0}", m_settingCode), ex);
                // Any exception is logged and reported as null, like a service error, but without
                // a message box.
                return null;
            }
            return result;
        }

        /// <summary>
        /// Записывает значение свойства (веб-метод SaveParamValue); links — линки выбранных значений справочника
        /// </summary>
        public static ServerResult SaveValue(string settingCode, string propertyCode, string uid, string value, string links)
        {
            try
            {
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S) return srv;
                // Links go as a fourth code only when given, so a plain value sends three codes.
                string[] codes = links == null ? new[] { settingCode, propertyCode, uid } : new[] { settingCode, propertyCode, uid, links };
                ServerQueryResult res = srv.Service.SaveParamValue(SmartClientSettings.ConnectionString, codes, value);
                if (!res.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при сохранении свойства {0}. {1}", propertyCode, res.L));
                return res;
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка сохранения свойства {0}", propertyCode), ex);
                // Exceptions become an error result, so callers get a result object instead of an
                // exception.
                return ServiceWrapper.GetResultObject(null, ex);
            }
        }

        /// <summary>
        /// Сбрасывает пользовательское значение свойства на общее (all — у всех пользователей)
        /// </summary>
        public static ServerResult ResetProperty(string settingCode, string propertyCode, string uid, bool all)
        {
            try
            {
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S) return srv;
                string sql = string.Format("exec SETTINGS_RESET @cSettCode = {0}, @cPropCode = {1}, @nUser = {2}, @nAll = {3}",
                                           QuoteSql(settingCode), QuoteSql(propertyCode), uid, all ? 1 : 0);
                ServerQueryResult res = srv.Service.ExecNonQuery(SmartClientSettings.ConnectionString, Misc.SerializeAndCompress(sql));
                if (!res.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при сбросе свойства {0}. {1}", propertyCode, res.L));
                return res;
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка сброса свойства {0}", propertyCode), ex);
                return ServiceWrapper.GetResultObject(null, ex);
            }
        }
    }
}
