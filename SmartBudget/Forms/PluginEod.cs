/*
 * Fetches a document package from the service by document code and links, unpacks it into a table
 * of name/data rows, and lets the user save the "BYTES" value to a file proposed under the
 * "FILENAME" value. Only file type 1 downloads anything; type 2 returns without action and other
 * values are logged and ignored. When no bytes come back, the FILENAME value is shown as a warning
 * text instead. Each failure is logged and reported to the user.
 */
#region

using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

#endregion

namespace LanvoNo.SmartBudget.Forms
{
    internal class PluginEod
    {
        /// <summary>
        /// The unpacked table is read as key/value rows: NAME holds the key and DATA the value.
        /// </summary>
        private const string COLUMN_NAME = "NAME";
        private const string COLUMN_DATA = "DATA";
        private string m_fileName;
        private string m_links;

        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        public string Links
        {
            get { return m_links; }
            set { m_links = value; }
        }

        /// <summary>
        /// Exits early with a debug log when there are no links or the type is neither 1 nor 2.
        /// </summary>
        public void SaveFile(string docCode, string stringLinks, int typeFile)
        {
            if (Misc.IsStringEmpty(stringLinks))
            {
                ClientLogger.Debug("Отсутствуют линки документов");
                return;
            }
            if ((typeFile != 1) && (typeFile != 2))
            {
                ClientLogger.Debug("Не указан тип файла");
                return;
            }
            Links = stringLinks;
            var service = global::KSCommon.Services.ServiceWrapper.GetService(SmartClientSettings.ConnectionString);

            // ShowErrMsg returning true means the service could not be obtained, so nothing is
            // requested.
            if (LanvoNo.SmartBudget.KSCommon.CommonUtils.ShowErrMsg(service, "Ошибка получения посылки")) return;
            byte[] query = null;
            byte[] data = null;
            DataTable table = null;
            global::KSCommon.Services.ServerResult result;

            if (typeFile == 1)
            {
                try
                {
                    result = service.Service.GEdeFileText(SmartClientSettings.ConnectionString, docCode, Links);
                    if (LanvoNo.SmartBudget.KSCommon.CommonUtils.ShowErrMsg(result, "Ошибка получения посылки"))
                    {
                        ClientLogger.Error(string.Format("Ошибка на сервисе при получении данных. {0}", result.L));
                        return;
                    }

                    // If D is not a byte array, query stays null and unpacking gives no usable
                    // table.
                    query = ((global::KSCommon.Services.ServerQueryResult)result).D as byte[];
                }
                catch (Exception ex)
                {
                    // After a service exception query is still null; the unpack step below and the
                    // table check then end the method.
                    ClientLogger.Error("Ошибка работы сервиса", ex);
                    LanvoNo.SmartBudget.KSCommon.CommonUtils.ShowErrMsg(global::KSCommon.Services.ServiceWrapper.GetResultObject(null, ex), "Ошибка получения посылки");
                }

                try
                {
                    table = Misc.UnPackData<DataTable>(query);
                }
                catch (Exception ex)
                {
                    ClientLogger.Error("Ошибка получения посылки", ex);
                    MessageBox.Show(string.Format("{0} [{1}]", "Ошибка получения посылки", ex.Message));
                }

                if (table == null) return;

                // "as" casts leave null when the server returns values of other types.
                FileName = GetValueFromTable(table, "FILENAME") as string;
                data = GetValueFromTable(table, "BYTES") as byte[];
            } else
                if (typeFile == 2)
                {
                    return;
                };
            if (data == null)
            {
                // When no bytes came back, FILENAME carries the server's message, with <br> turned
                // into line breaks for the message box.
                string errText = FileName.Replace("<br>","\n");
                MessageBox.Show(errText, "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            

            // The dialog proposes the server's file name and asks before overwriting an existing
            // file.
            var dialog = new SaveFileDialog
                             {
                                 OverwritePrompt = true,
                                 Filter = "Все файлы (*.*)|*.*",
                                 FileName = FileName
                             };
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            try
            {
                Stream stream = dialog.OpenFile();
                // The whole byte array is written in one call.
                stream.Write(data, 0, data.Length);
                stream.Close();
            }
            catch (Exception ex)
            {
                string errText = "Ошибка сохранения посылки";
                ClientLogger.Error(errText, ex);
                MessageBox.Show(errText);
            }
        }

        /// <summary>
        /// Scans rows in order, skipping null or empty names, and compares the trimmed upper-cased
        /// NAME with the given name, so the argument must be upper case: " filename " matches
        /// "FILENAME". The first match's DATA cell is returned, possibly DBNull, and null when no
        /// row matches.
        /// </summary>
        private static object GetValueFromTable(DataTable table, string name)
        {
            object res = null;
            foreach (DataRow row in table.Rows)
            {
                if (row[COLUMN_NAME] == DBNull.Value) continue;
                if (Misc.IsStringEmpty(row[COLUMN_NAME])) continue;

                string value = row[COLUMN_NAME].ToString().Trim().ToUpper();
                if (value != name) continue;
                res = row[COLUMN_DATA];
                break;
            }

            return res;
        }
    }
}
