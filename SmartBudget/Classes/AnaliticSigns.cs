/*
 * Reads, saves, automatically sets or rolls back, and resets analytic sign values for document
 * families through the web service. Each service method gets a service for the current connection
 * string first. If that fails, it returns the failed result without querying. A failed query is
 * logged with its L text and returned. Exceptions are logged and turned into a result object
 * instead of being rethrown. RunSigns and ResetSigns add user confirmation and a fallback to every
 * link in the document list before calling the matching private service method.
 */
using System;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;
using KSCommon.Services;
using System.Data;
using LanvoNo.SmartBudget.Interfaces;
using form = LanvoNo.SmartBudget.Forms;
using Support = LanvoNo.SmartBudget.KSCommon.CommonUtils;
namespace LanvoNo.SmartBudget.Classes {
  public class AnaliticSigns {

    #region работа со значением признаков

    /// <summary>
    /// Загрузка значений аналитического признака для семейства документов
    /// </summary>
    /// <param name="code">Код аналитического признака</param>
    /// <param name="links">Массив связей</param>
    /// <returns>Возвращает DataSet значений</returns>
    public static ServerResult LoadSigns(string code, string[] links) {
      try {
        ClientLogger.Debug("Получение списка аналитических признаков через Web-сервис");
        ServerGetResult ws = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
        // When the service cannot be obtained, its own result is returned, so the caller sees the
        // connection error and no query is sent.
        if (!ws.S) {
          return ws;
        }
        ServerQueryResult result = ws.Service.GetDocsSigns(SmartClientSettings.ConnectionString, code, links);
        if (!result.S) {
          ClientLogger.Error("Ошибка на сервисе при получении аналитических признаков. "+result.L);
        } else {
          // Only a successful result has D replaced: the packed bytes from the service are
          // unpacked into a DataSet. On failure D is left as the service returned it.
          result.D = Misc.UnPackData<DataSet>(result.D as Byte[]);
        }
        return result;
      } catch (Exception ex) {
        ClientLogger.Error("Ошибка получения значений аналитических признаков через Web-сервис", ex);
        // The exception becomes a ServerResult, so callers check S rather than catching.
        return ServiceWrapper.GetResultObject(null, ex);
      }
    }

    /// <summary>
    /// Сохранение значений аналитического признака для семейства документов
    /// </summary>
    /// <param name="code">Код аналитического признака</param>
    /// <param name="links">Массив связей</param>
    /// <param name="checks">Массив заначений для сохранения</param>
    public static ServerResult SaveSigns(string code, string[] links, string[][] checks) {
      try {
        ClientLogger.Debug("Cохранение значения аналитических признаков через Web-сервис");
        ServerGetResult ws = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
        if (!ws.S) {
          return ws;
        }
        // The checks array goes to the service unchanged; nothing here validates its shape against
        // links.
        ServerQueryResult result = ws.Service.SetDocsSigns(SmartClientSettings.ConnectionString, code, links, checks);
        if (!result.S) {
          ClientLogger.Error("Ошибка на сервисе при сохранении аналитических признаков. " + result.L);
        }
        return result;
      }
      catch (Exception ex) {
        ClientLogger.Error("Ошибка сохранения значений аналитических признаков через Web-сервис", ex);
        return ServiceWrapper.GetResultObject(null, ex);
      }

    }
    #endregion

    #region Операции над признаками документов
    /// <summary>
    /// undoMode only changes the log text here and is passed to AutoSetDocsSigns, which decides
    /// between setting values and rolling them back.
    /// </summary>
    private static ServerResult RunSignsByWebService(string[] links, bool undoMode) {
      try {
        if (undoMode) {
          ClientLogger.Debug("Откат автоматической простановки значений аналитических признаков через Web-сервис");
        }
        else {
          ClientLogger.Debug("Автоматически проставляем значения аналитических признаков через Web-сервис");
        }
        ServerGetResult ws = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
        if (!ws.S) {
          return ws;
        }
        ServerQueryResult result = ws.Service.AutoSetDocsSigns(SmartClientSettings.ConnectionString, links, undoMode);
        if (!result.S) {
          ClientLogger.Error("Ошибка на сервисе при автоматической простановке аналитических признаков" +result.L);
        }
        return result;
      }
      catch (Exception ex) {
        ClientLogger.Error("Ошибка автоматической простановки(отмены) аналитических признаков через Web-сервис", ex);
        return ServiceWrapper.GetResultObject(null, ex);
      }
    }

    /// <summary>
    /// A null return means the user declined or there were no documents; a non-null result carries
    /// the service outcome in S.
    /// </summary>
    public static ServerResult RunSigns(DocumentClasses.DocumentList docList, string[] links, bool undoMode) {

      // A null links array means nothing is selected, so the user is asked whether to process
      // every document in docList.
      if (links == null){
        if (MessageBox.Show("Документы не выбраны. Проставить аналитические признаки для всех документов", "Ошибка", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            return null;
        // GetAllLinks yields one comma-separated string; for example "12,15,20" is split below
        // into three links.
        string s = docList.GetAllLinks();
        // With no documents the operation stops after a message and returns null, so the service
        // is never called with an empty list.
        if (Misc.IsStringEmpty(s)){
          MessageBox.Show("Нет документов для выбора", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
          return null;
        }
        links = s.Split(',');
      }else
        if (MessageBox.Show("Проставить аналитические признаки для выбранных документов", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
          return null;

      ServerResult res;
      try{
        if (undoMode){
          ClientLogger.Debug("Откат автоматической простановки значений аналитических признаков");
        }else{
          ClientLogger.Debug("Автоматически проставляем значения аналитических признаков");
        }
        // The same undoMode both selects the log text above and is forwarded to the service call.
        res = RunSignsByWebService(links, undoMode);
      }catch (Exception ex){
        ClientLogger.Error("Ошибка автоматической простановки(отмены) аналитических признаков. ", ex);
        res = ServiceWrapper.GetResultObject(null, ex);
      }
      return res;
    }
    

    /// <summary>
    /// Follows the same pattern as RunSignsByWebService but calls ResetDocsSigns, which takes no
    /// mode flag.
    /// </summary>
    private static ServerResult ResetSignsByWebService(string[] links) {
      try {
        ClientLogger.Debug("Сброс аналитических признаков через web-сервис");
        ServerGetResult ws = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
        if (!ws.S) {
          return ws;
        }
        ServerQueryResult result = ws.Service.ResetDocsSigns(SmartClientSettings.ConnectionString, links);
        if (!result.S) {
          ClientLogger.Error("Ошибка на сервисе при сбросе аналитических признаков" +result.L);
        }
        return result;
      } catch (Exception ex) {
        ClientLogger.Error("Ошибка сброса значений аналитических признаков через Web-сервис", ex);
        return ServiceWrapper.GetResultObject(null, ex);
      }
    }

    /// <summary>
    /// Сброс значения аналитиеских признаков для семейства документов
    /// </summary>
    /// <param name="docList">Список документов</param>
    /// <param name="links">Массив связей</param>
    public static ServerResult ResetSigns(DocumentClasses.DocumentList docList, string[] links) {
      // Same confirmation flow as RunSigns: null links asks about all documents, and a non-null
      // selection needs a separate confirmation.
      if (links == null) {
        if (MessageBox.Show("Документы не выбраны. Сбросить аналитические признаки для всех документов?", "Ошибка", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
          return null;
        string s = docList.GetAllLinks();
        if (Misc.IsStringEmpty(s)) {
          MessageBox.Show("Нет документов для выбора", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
          return null;
        }
        // Splits the comma-separated link string exactly as in RunSigns.
        links = s.Split(',');
      } else
        if (MessageBox.Show("Сбросить аналитические признаки для выбранных документов?", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
          return null;

      ServerResult res;
      try {
        ClientLogger.Debug("Сбрасываем значения аналитических признаков");
        // Reaches the service only after the user confirms and a non-empty links array is
        // available.
        res = ResetSignsByWebService(links);
      } catch (Exception ex) {
        ClientLogger.Error("Ошибка сброса значений аналитических признаков.", ex);
        res = ServiceWrapper.GetResultObject(null, ex);
      }
      return res;
    }
    #endregion
  }
}
