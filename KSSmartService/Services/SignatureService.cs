/*
 * Handles digital signatures against a source database whose connection string each public method
 * receives. It reads crypto settings and the revocation list, and lists the signatures already
 * applied together with the document texts to be signed. It also verifies and saves new
 * signatures, checks signature levels, and records signatures of standalone documents. Signatures
 * arrive as base64 detached CMS/PKCS#7 messages: for ordinary documents they are checked against
 * the text the database returns for each link, while for the primary-image scheme only the
 * certificate is examined. SetSignatures reruns the same batch GetSignatures uses, so the texts
 * verified are the ones that batch returns, and signatures must come in the order of the links.
 * The public methods catch exceptions from their work, log them and report failure in the returned
 * result object rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using LanvoNo.SmartBudget.WelraLor;
using Microsoft.ApplicationBlocks.Data;

namespace LanvoNo.SmartBudget.Services
{
    /// <summary>
    /// Электронная цифровая подпись (ЭЦП) документов: крипто-настройки, наложенные подписи, сохранение подписей
    /// с проверкой на сервере, уровни подписи и подписи автономных документов.
    /// Подписи — CMS/PKCS#7 в base64 (отсоединённые: от текста документа или от файла первичного документа).
    /// Процедуры БД: SIGN_GET_SETTINGS, SIGN_GET_SIGNATURES, SIGN_SAVE, SIGN_GET_LEVEL, SIGN_CHECK_LEVEL,
    /// SIGN_SAVE_AUTONOM, SIGN_REVOCATION_LIST.
    /// </summary>
    public static class SignatureService
    {
        /// <summary>Код схемы первичных документов: подписывается файл, а не текст документа</summary>
        private const string PrimaryImageCode = "DOCUMENT_MODE_PRIMARY_IMAGE";

        /// <summary>Временная таблица линков документов</summary>
        private const string LinksTable = "#sign_links";

        /// <summary>Кодировка текста документа при подписи (так подписывает клиент)</summary>
        private static readonly Encoding TextEncoding = new UTF8Encoding(false);

        #region Крипто-настройки

        /// <summary>
        /// Крипто-настройки пользователя: идентификатор сертификата (ключа) и тип криптопровайдера.
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <returns>D = строка "идентификатор$провайдер"</returns>
        public static ServerQueryResult GetCryptoSettings(string connectionString)
        {
            try
            {
                Logger.Debug("Получаем крипто-настройки " + Utils.GetConnParams(connectionString));
                // Only the first row of the first result table is read; an empty result makes
                // Rows[0] throw, which the catch below turns into a failed result.
                DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "exec SIGN_GET_SETTINGS", Utils.ExtSqlCmdTimeout(connectionString));
                DataRow row = ds.Tables[0].Rows[0];
                // Both columns are trimmed and joined with a dollar sign, so an identifier "id "
                // and a provider " prov" give "id$prov".
                string settings = string.Format("{0}${1}", row[0].ToString().Trim(), row[1].ToString().Trim());
                return new ServerQueryResult(settings, true);
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка получения крипто-настроек. " + Utils.GetConnParams(connectionString), e);
                return new ServerQueryResult(null, false, "Не удалось получить крипто-настройки.", e.Message);
            }
        }

        /// <summary>
        /// Режим проверки подписи и список отозванных сертификатов.
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <returns>D = строка "режим#серийный номер,серийный номер..."</returns>
        public static ServerQueryResult CheckRevocationList(string connectionString)
        {
            try
            {
                Logger.Debug("Получаем список отозванных сертификатов " + Utils.GetConnParams(connectionString));
                string mode;
                string[] revoked;
                // Uses the same reading of SIGN_REVOCATION_LIST as SetSignatures, so the client
                // gets the mode and list the server checks against.
                GetRevocationList(connectionString, out mode, out revoked);
                // The mode comes first and the serials are joined with commas; with an empty list
                // the result is just the mode followed by "#", for example "2#".
                return new ServerQueryResult(mode + "#" + string.Join(",", revoked), true);
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка получения списка отозванных сертификатов. " + Utils.GetConnParams(connectionString), e);
                return new ServerQueryResult(null, false, "Не удалось получить список отозванных сертификатов.", e.Message);
            }
        }

        /// <summary>
        /// Reads the check mode and the revoked serials or thumbprints from the first row of
        /// SIGN_REVOCATION_LIST; exceptions are left to the caller, which decides how to report
        /// them.
        /// </summary>
        private static void GetRevocationList(string connectionString, out string mode, out string[] revoked)
        {
            DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "exec SIGN_REVOCATION_LIST", Utils.ExtSqlCmdTimeout(connectionString));
            DataRow row = ds.Tables[0].Rows[0];
            mode = row[0].ToString().Trim();
            // Empty entries are dropped, so ",A,,B," yields two items and an empty or NULL column
            // yields an empty array; entries are not trimmed here, VerifySignature trims them when
            // comparing.
            revoked = row[1].ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion

        #region Подписи документов

        /// <summary>
        /// Наложенные подписи документов и тексты документов для подписи.
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="docCode">Код документа</param>
        /// <param name="links">Линки документов</param>
        /// <returns>D = упакованный DataSet: [0] наложенные подписи (link, документ, уровень, подписал...), [1] link и text</returns>
        public static ServerQueryResult GetSignatures(string connectionString, string docCode, string[] links)
        {
            // Declared outside the try so that both catch blocks can log the batch that was sent;
            // it stays empty if the failure came before the query was built.
            string query = "";
            try
            {
                Logger.Debug(string.Format("Получаем ЭЦП документов [{0}, {1}]", docCode, Utils.GetConnParams(connectionString)));
                // Checked before ParseLinks, so a missing code is reported even when the links are
                // missing too.
                if (string.IsNullOrEmpty(docCode))
                    return new ServerQueryResult(null, false, "Не задан код документа.", "Не задан код документа.");

                // ParseLinks throws ArgumentException for a missing or non-numeric link; it lands
                // in the general catch, whose user message then carries the parse text.
                query = SignaturesQuery(docCode, ParseLinks(links));
                DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));
                NameTables(ds);
                // Both tables, signatures and texts, are packed together by
                // Misc.SerializeAndCompress and returned as D.
                return new ServerQueryResult(Misc.SerializeAndCompress(ds), true);
            }
            catch (SqlException sqlEx)
            {
                Logger.Error(string.Format("SqlException получения ЭЦП документов [{0}] {1}", query, Utils.GetConnParams(connectionString)), sqlEx);
                return new ServerQueryResult(null, false, SqlMessage(sqlEx), sqlEx.Message);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Ошибка получения ЭЦП документов [{0}] {1}", query, Utils.GetConnParams(connectionString)), e);
                return new ServerQueryResult(null, false, "Не удалось получить информацию об ЭЦП. " + e.Message, e.Message);
            }
        }

        /// <summary>
        /// Сохранение подписей документов. Каждая подпись проверяется: разбирается PKCS#7, для документов
        /// (не первичных) сверяется с текстом документа, проверяются срок действия сертификата и список отозванных.
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="docCode">Код документа</param>
        /// <param name="links">Линки документов</param>
        /// <param name="signatures">Подписи (base64 PKCS#7) в порядке линков</param>
        /// <returns>S — сохранена хотя бы одна подпись; E — ошибки; H — упакованный html протокола</returns>
        public static SignDocumentResult SetSignatures(string connectionString, string docCode, string[] links, string[] signatures)
        {
            // S starts false, so every early return and both outer catches report that nothing was
            // saved.
            var result = new SignDocumentResult();
            result.S = false;
            try
            {
                Logger.Debug(string.Format("Сохраняем ЭЦП документов [{0}, {1}]", docCode, Utils.GetConnParams(connectionString)));
                if (string.IsNullOrEmpty(docCode))
                {
                    result.E = "Не задан код документа.";
                    return result;
                }
                // Each signature is paired with the link at the same index, so the counts must
                // match and be non-zero; three links with two signatures are rejected before any
                // database call.
                if (links == null || signatures == null || links.Length == 0 || links.Length != signatures.Length)
                {
                    result.E = "Число подписей не совпадает с числом документов.";
                    return result;
                }

                // A non-numeric link throws here and is handled by the outer catch, so one bad
                // link aborts the whole call before anything is saved.
                int[] ids = ParseLinks(links);
                // The primary-image scheme is recognised case-insensitively; for it the signature
                // covers a file, so no text is compared below.
                bool isPrimary = PrimaryImageCode.Equals(docCode, StringComparison.InvariantCultureIgnoreCase);

                // Тексты документов — те же, что отдал GetSignatures для подписи
                var texts = new Dictionary<int, string>();
                // Reruns the GetSignatures batch, so the verified text is whatever the database
                // produces now for each link; a duplicate link maps to the same text.
                DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, SignaturesQuery(docCode, ids), Utils.ExtSqlCmdTimeout(connectionString));
                // Only the second result table is used; it must have link and text columns,
                // otherwise the indexer throws and the outer catch fails the whole call.
                foreach (DataRow row in ds.Tables[1].Rows)
                    texts[Convert.ToInt32(row["link"])] = row["text"].ToString();

                string mode;
                string[] revoked;
                // Read once per call and applied to every signature in the loop.
                GetRevocationList(connectionString, out mode, out revoked);
                int checkMode;
                // A mode that is not an integer falls back to 1, so the signature and the
                // certificate's validity dates are checked but the revocation list is not.
                if (!int.TryParse(mode, out checkMode))
                    checkMode = 1;

                var protocol = new List<string[]>();
                var errors = new List<string>();
                int saved = 0;
                // Each document is handled in its own try, so a failure is recorded in the
                // protocol and the error list and the loop carries on; with three links of which
                // one fails, two are saved, S is true and E holds one entry.
                for (int i = 0; i < ids.Length; i++)
                {
                    string message;
                    // Starts empty so that a protocol row can still be written when verification
                    // fails before the signer is known.
                    string signer = "";
                    try
                    {
                        string text;
                        // For the primary scheme a missing text is allowed, because null is passed
                        // to VerifySignature in that case anyway.
                        if (!texts.TryGetValue(ids[i], out text) && !isPrimary)
                            throw new ApplicationException("Текст документа для проверки подписи не найден.");
                        X509Certificate2 cert;
                        string status = VerifySignature(signatures[i], isPrimary ? null : text, checkMode, revoked, out cert);
                        // cert is always set here, because VerifySignature throws rather than
                        // return without a certificate; its simple name is shown in the protocol
                        // and stored by SIGN_SAVE.
                        signer = cert.GetNameInfo(X509NameType.SimpleName, false);

                        // Only a signature that passed VerifySignature reaches SIGN_SAVE, which
                        // stores the trimmed base64 together with signer, serial number,
                        // thumbprint and status text.
                        DataSet saveDs = SqlHelper.ExecuteDataset(connectionString, CommandType.StoredProcedure, "SIGN_SAVE", Utils.ExtSqlCmdTimeout(connectionString),
                            new SqlParameter("@cDocCode", docCode),
                            new SqlParameter("@nLink", ids[i]),
                            new SqlParameter("@cSignature", signatures[i].Trim()),
                            new SqlParameter("@cSigner", signer),
                            new SqlParameter("@cSerial", cert.SerialNumber),
                            new SqlParameter("@cThumb", cert.Thumbprint),
                            new SqlParameter("@cStatus", status));
                        // SIGN_SAVE must return a row with a level column; that level goes into
                        // the protocol message.
                        string level = saveDs.Tables[0].Rows[0]["level"].ToString();
                        message = string.Format("ЭЦП уровня {0} установлена. {1}", level, status);
                        // Counted only after SIGN_SAVE completes, so saved reflects completed save
                        // calls, not merely verified signatures.
                        saved++;
                    }
                    catch (SqlException sqlEx)
                    {
                        Logger.Error(string.Format("SqlException сохранения ЭЦП документа {0} [{1}] {2}", ids[i], docCode, Utils.GetConnParams(connectionString)), sqlEx);
                        // Only the first server message is shown to the user and added to E; the
                        // full exception goes to the log.
                        string sqlMessage = SqlMessage(sqlEx);
                        message = "Ошибка: " + sqlMessage;
                        errors.Add(string.Format("Документ {0}: {1}", ids[i], sqlMessage));
                    }
                    catch (Exception e)
                    {
                        Logger.Error(string.Format("Ошибка проверки ЭЦП документа {0} [{1}] {2}", ids[i], docCode, Utils.GetConnParams(connectionString)), e);
                        message = "Ошибка: " + e.Message;
                        errors.Add(string.Format("Документ {0}: {1}", ids[i], e.Message));
                    }
                    // Every link gets exactly one protocol row, in link order, whether it
                    // succeeded or not.
                    protocol.Add(new[] { ids[i].ToString(CultureInfo.InvariantCulture), signer, message });
                }

                result.S = saved > 0;
                // Errors are joined with "; " and E stays null when every document succeeded.
                result.E = errors.Count == 0 ? null : string.Join("; ", errors.ToArray());
                // The protocol is packed and returned as H even when no signature was saved.
                result.H = Misc.SerializeAndCompress(ProtocolHtml(docCode, protocol));
                return result;
            }
            catch (SqlException sqlEx)
            {
                // Reached only for failures outside the per-document loop, such as the text query
                // or the revocation list, so no protocol is built and S stays false.
                Logger.Error(string.Format("SqlException сохранения ЭЦП документов [{0}] {1}", docCode, Utils.GetConnParams(connectionString)), sqlEx);
                result.E = SqlMessage(sqlEx);
                return result;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Ошибка сохранения ЭЦП документов [{0}] {1}", docCode, Utils.GetConnParams(connectionString)), e);
                result.E = "Ошибка сохранения ЭЦП: " + e.Message;
                return result;
            }
        }

        /// <summary>
        /// Проверка подписи PKCS#7. text — подписанный текст (null — подпись файла, содержимое на сервере не сверяется).
        /// mode: 0 — подпись; 1 — и срок действия сертификата; 2 — и список отозванных.
        /// </summary>
        /// <returns>Состояние подписи для протокола; ошибка — исключение с текстом</returns>
        private static string VerifySignature(string signature, string text, int mode, string[] revoked, out X509Certificate2 cert)
        {
            byte[] bytes;
            try
            {
                // The signature is trimmed first, so whitespace or line breaks around the client's
                // base64 do not make decoding fail.
                bytes = Convert.FromBase64String(signature.Trim());
            }
            catch (Exception)
            {
                // The decoding error is replaced by a fixed message for the protocol.
                throw new ApplicationException("Подпись не в формате base64.");
            }

            // The true argument marks the message as detached, so the content is supplied here
            // rather than taken from the signature; for a file signature (text null) empty content
            // is used and never checked.
            var cms = new SignedCms(new ContentInfo(TextEncoding.GetBytes(text ?? "")), true);
            try
            {
                // Decoding only parses the structure; whether the signature matches the content is
                // decided later by CheckSignature.
                cms.Decode(bytes);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Подпись не является сообщением PKCS#7: " + e.Message);
            }
            // Only the first signer is examined, so a message with several signers is judged by
            // its first one alone.
            if (cms.SignerInfos.Count == 0 || cms.SignerInfos[0].Certificate == null)
                throw new ApplicationException("В подписи нет сертификата подписавшего.");
            cert = cms.SignerInfos[0].Certificate;

            string status;
            if (text != null)
            {
                try
                {
                    // With true only the signature value over the UTF-8 bytes of the text is
                    // verified; the certificate itself is judged only by the mode-dependent checks
                    // below.
                    cms.CheckSignature(true);
                }
                catch (Exception e)
                {
                    throw new ApplicationException("Подпись не соответствует тексту документа (" + e.Message + ").");
                }
                status = "Подпись верна.";
            }
            else
            {
                status = "Подпись файла принята, файл на сервере не сверялся.";
            }

            // Mode 1 and above compare the current local time with the certificate's validity
            // dates, so an expired certificate fails even when the signature is correct; mode 0 or
            // lower skips this.
            if (mode >= 1 && (DateTime.Now < cert.NotBefore || DateTime.Now > cert.NotAfter))
                throw new ApplicationException(string.Format("Сертификат {0} недействителен: срок действия с {1:d} по {2:d}.", cert.Subject, cert.NotBefore, cert.NotAfter));
            if (mode >= 2)
            {
                foreach (string serial in revoked)
                {
                    // Each revoked entry is trimmed and compared case-insensitively with both the
                    // serial number and the thumbprint, so the list may hold either form.
                    if (string.Equals(serial.Trim(), cert.SerialNumber, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(serial.Trim(), cert.Thumbprint, StringComparison.OrdinalIgnoreCase))
                        throw new ApplicationException(string.Format("Сертификат {0} (серийный номер {1}) отозван.", cert.Subject, cert.SerialNumber));
                }
            }
            // The status reflects only the content check; passing the date and revocation checks
            // adds nothing to it.
            return status;
        }

        /// <summary>
        /// Html протокола установки ЭЦП (без объявления кодировки: клиент пишет его в файл и в windows-1251, и в UTF-8)
        /// </summary>
        private static string ProtocolHtml(string docCode, List<string[]> rows)
        {
            var sb = new StringBuilder();
            sb.Append("<HTML><HEAD>");
            sb.Append("<STYLE type=\"text/css\">.myClass {font-family: 'Arial',sans-serif; font-size: 9pt; color:black}</STYLE></HEAD><BODY>");
            // The document code and every cell below are HTML-encoded, so signer names and error
            // texts containing angle brackets or ampersands display as text.
            sb.AppendFormat("<P class=myClass><B>Установка ЭЦП: {0}</B></P>", HttpUtility.HtmlEncode(docCode));
            sb.Append("<TABLE class=myClass border=1 frame=border><TR><TH>Документ<TH>Подписал<TH>Результат</TR>");
            foreach (string[] row in rows)
                sb.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD></TR>",
                    HttpUtility.HtmlEncode(row[0]), HttpUtility.HtmlEncode(row[1]), HttpUtility.HtmlEncode(row[2]));
            sb.Append("</TABLE></BODY></HTML>");
            return sb.ToString();
        }

        /// <summary>
        /// Запрос наложенных подписей и текстов документов
        /// </summary>
        private static string SignaturesQuery(string docCode, int[] ids)
        {
            // Each link becomes a one-value row for the single int column of the temporary table.
            var values = new List<string[]>();
            foreach (int id in ids)
                values.Add(new[] { id.ToString(CultureInfo.InvariantCulture) });
            // The temporary table is built, filled, named to SIGN_GET_SIGNATURES and dropped
            // within one batch, since a # table is visible only in the session that created it.
            string query = DocumentService.PrepareTempTableSql(LinksTable, new[] { "link int" }, values);
            // Single quotes in the document code are doubled so it stays one string literal: a'b
            // is sent as 'a''b'.
            query += string.Format(" exec SIGN_GET_SIGNATURES @cDocCode = '{0}', @cTable = '{1}'", docCode.Replace("'", "''"), LinksTable);
            query += string.Format(" DROP TABLE {0}", LinksTable);
            return query;
        }

        /// <summary>
        /// Текст ошибки SQL для пользователя: первое сообщение (Message собирает все сообщения пакета)
        /// </summary>
        private static string SqlMessage(SqlException sqlEx)
        {
            // Falls back to Message when the error collection is empty.
            return sqlEx.Errors.Count > 0 ? sqlEx.Errors[0].Message : sqlEx.Message;
        }

        /// <summary>
        /// Gives the two result tables the names SIGNATURES and TEXTS for the client; missing
        /// tables are skipped and any further tables keep their default names.
        /// </summary>
        private static void NameTables(DataSet ds)
        {
            if (ds.Tables.Count > 0)
                ds.Tables[0].TableName = "SIGNATURES";
            if (ds.Tables.Count > 1)
                ds.Tables[1].TableName = "TEXTS";
        }

        /// <summary>
        /// Линки документов числами
        /// </summary>
        private static int[] ParseLinks(string[] links)
        {
            // Both GetSignatures and SetSignatures rely on this to reject an empty request.
            if (links == null || links.Length == 0)
                throw new ArgumentException("Не заданы документы.");
            var ids = new int[links.Length];
            for (int i = 0; i < links.Length; i++)
            {
                // A null link is treated as empty and fails; parsing uses the invariant culture
                // and allows a leading sign and surrounding whitespace, so " -5 " gives -5 while
                // "1 2" or "12a" is rejected.
                if (!int.TryParse((links[i] ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ids[i]))
                    throw new ArgumentException(string.Format("Неверный линк документа '{0}'.", links[i]));
            }
            return ids;
        }

        #endregion

        #region Уровни подписи и автономные документы

        /// <summary>
        /// Сколько подписей нужно документу (уровень подписи объекта).
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="squeryObject">Код объекта (отчета) документа</param>
        /// <returns>D = строка с числом</returns>
        public static ServerQueryResult GetSignLevel(string connectionString, string squeryObject)
        {
            try
            {
                Logger.Debug(string.Format("Получаем уровень подписи [{0}, {1}]", squeryObject, Utils.GetConnParams(connectionString)));
                // The object code is trimmed, null becomes empty, and single quotes are doubled
                // before it is placed into the exec text.
                object level = SqlHelper.ExecuteScalar(connectionString, CommandType.Text,
                    string.Format("exec SIGN_GET_LEVEL @cObject = '{0}'", (squeryObject ?? "").Trim().Replace("'", "''")), Utils.ExtSqlCmdTimeout(connectionString));
                // ExecuteScalar yields the first column of the first row; no row gives null and a
                // NULL value gives DBNull, and both are reported as "0".
                return new ServerQueryResult(level == null || level is DBNull ? "0" : level.ToString(), true);
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка получения уровня подписи. " + Utils.GetConnParams(connectionString), e);
                return new ServerQueryResult(null, false, "Не удалось получить уровень подписи.", e.Message);
            }
        }

        /// <summary>
        /// Есть ли у пользователя уровень подписи.
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="level">Уровень (номер подписи)</param>
        /// <returns>D = bool; U — причина отказа</returns>
        public static ServerQueryResult CheckSignLevel(string connectionString, int level)
        {
            try
            {
                Logger.Debug(string.Format("Проверяем уровень подписи {0} [{1}]", level, Utils.GetConnParams(connectionString)));
                // The level is written as a plain invariant-culture integer into the exec text.
                DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text,
                    string.Format(CultureInfo.InvariantCulture, "exec SIGN_CHECK_LEVEL @nLevel = {0}", level), Utils.ExtSqlCmdTimeout(connectionString));
                DataRow row = ds.Tables[0].Rows[0];
                // Only a first column equal to 1 grants the level; any other number is a refusal,
                // and the second column carries the accompanying text.
                bool ok = Convert.ToInt32(row[0]) == 1;
                // The check result is returned as D while the call itself is marked successful, so
                // a refusal is not treated as an error.
                return new ServerQueryResult(ok, true, row[1].ToString(), "");
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка проверки уровня подписи. " + Utils.GetConnParams(connectionString), e);
                return new ServerQueryResult(null, false, "Не удалось проверить уровень подписи.", e.Message);
            }
        }

        /// <summary>
        /// Сохранение подписи автономного документа: число подписей, сертификаты, подписанный файл; документ готов к отправке.
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="signCount">Число подписей</param>
        /// <param name="certIds">Сертификаты подписавших через запятую</param>
        /// <param name="link">Линк документа</param>
        /// <param name="signedFile">Имя подписанного файла</param>
        public static ServerQueryResult SaveAuttonomSign(string connectionString, string signCount, string certIds, string link, string signedFile)
        {
            try
            {
                Logger.Debug(string.Format("Сохраняем подпись автономного документа [{0}, {1}, {2}]", link, signCount, Utils.GetConnParams(connectionString)));
                int count, docLink;
                // Both numbers are validated before any database call; a blank or non-numeric
                // value returns a failure naming the bad input.
                if (!int.TryParse((signCount ?? "").Trim(), out count))
                    return new ServerQueryResult(null, false, "Неверное число подписей.", string.Format("Неверное число подписей '{0}'", signCount));
                if (!int.TryParse((link ?? "").Trim(), out docLink))
                    return new ServerQueryResult(null, false, "Неверный линк документа.", string.Format("Неверный линк документа '{0}'", link));

                // The certificate list and file name are passed unchanged except that null becomes
                // an empty string; the comma-separated list is not split here.
                SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "SIGN_SAVE_AUTONOM", Utils.ExtSqlCmdTimeout(connectionString),
                    new SqlParameter("@nLink", docLink),
                    new SqlParameter("@nSignCount", count),
                    new SqlParameter("@cCertIds", certIds ?? ""),
                    new SqlParameter("@cFileName", signedFile ?? ""));
                // The confirmation text goes in the fourth argument, leaving the third empty.
                return new ServerQueryResult(null, true, "", "Подпись автономного документа сохранена");
            }
            catch (SqlException sqlEx)
            {
                Logger.Error("SqlException сохранения подписи автономного документа. " + Utils.GetConnParams(connectionString), sqlEx);
                return new ServerQueryResult(null, false, SqlMessage(sqlEx), sqlEx.Message);
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка сохранения подписи автономного документа. " + Utils.GetConnParams(connectionString), e);
                return new ServerQueryResult(null, false, "Не удалось сохранить подпись.", e.Message);
            }
        }

        #endregion
    }
}
