using System;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Interfaces;
using document = LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Service;
using Support = LanvoNo.SmartBudget.KSCommon.CommonUtils;
using KSCommon.Services;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Classes;

namespace LanvoNo.SmartBudget.Forms {
  /// <summary>
  /// Описывает структуру и представление объекта "Дерева операций"
  /// </summary>
  public class OperationTree : IGetable, ILoadResult {
    private ServerResult m_LoadResult;

    /// <summary>
    /// Номер операции
    /// </summary>
    private readonly string m_operationNum = "";

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="opNum">номер операции (не код !)</param>
    public OperationTree(string opNum) {
      m_operationNum = opNum;
    }

    /// <summary>
    /// Получить дерево связанных операций
    /// </summary>
    /// <returns>"Ок" в случае успеха формирования дерева операций</returns>
    public ServerResult GetRelation() {
      try {
        // A null manager gives a null result, which is distinct from a failed ServerResult.
        var manager = ObjectManager.PrepareManager(this);
        if (manager == null) return null;
        manager.Load();
        if (!LoadResult.S) {
          //Ошибка выполнения процедуры поиска информации об операциях
          ClientLogger.Error("Ошибка на сервисе при получении дерева операций."+LoadResult.L);
        }
        // The failed result is still returned after logging, so the caller can read S and L.
        return LoadResult;
      } catch (Exception ex) {
        ClientLogger.Error(string.Format("Ошибка получения дерева операций для operNum={0}", m_operationNum), ex);
        // Exceptions are turned into a result object and do not reach the caller.
        return ServiceWrapper.GetResultObject(null, ex);
      }
    }

    /// <summary>
    /// Получение нового значения и счетов(дебет, кредит) для операции из справочника операции.
    /// </summary>
    /// <returns>Возвращает массив, где первый элемент код операции, второй - наименование, третий - дебетовый счет, четвертый - кредитовый.</returns>
    public static String[] ShowSelectForm(IDocument doc, IDataCoordinates coords) {
      // Null text for the control means no dictionary is shown. ChangeOperation treats the null
      // result as a failure.
      string OperCode = doc.GetText(coords);
      if (OperCode == null) return null;

      // Order: operation code, short name, debit account, credit account.
      String[] operVals = new String[4];
      document.Dictionary oper = document.Dictionary.PrepareDictionary("DICTIONARY_OPER_PROV", new string[] { "OPER", "OPER_SNAME", "CDEBIT", "CCREDIT" });
      // A dictionary load failure returns null, which counts as an error for ChangeOperation.
      if (!oper.GetDictionaryWithProgress())
        return null;
      oper.MarkerEnabled = false;
      oper.Show();

      if (oper.Values != null){
        operVals = oper.Values;
      }else{
        // With no selection, an empty code is returned. ChangeOperation reads that as a declined
        // choice and leaves the document unchanged.
        operVals[0] = "";
      }
      return operVals;
    }

    /// <summary>
    /// Изменение(установка, сброс) значения дебетового, кредитового счетов и наименования операции для документа.
    /// </summary>
    /// <param name="doc">Текущий документ.</param>
    /// <param name="coords">Координаты контрола для которого требуется изменить операцию.</param>
    /// <param name="resetMode">Сбрасывает значения параметров операции, если ИСТИНА.</param>
    /// <param name="changeActive">Сброс параметров операции для модального документа, если ИСТИНА. Для ЗК/АУС надо ЛОЖЬ, что бы выбрать для всех строк.</param>
    /// <returns>Возвращает ИСТИНА, если НЕ возникло критических ошибок и изменения операции или отказа от них. В противном случае ЛОЖЬ.</returns>
    private static bool ChangeOperation(IDocument doc, IDataCoordinates coords, bool resetMode, bool changeActive) {
      object[] result;

      try{
        if (resetMode){
          // Reset writes DBNull into the code, name, debit and credit fields.
          result = new object[4] { DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value };
        }else{
          result = ShowSelectForm(doc, coords);
        }

        if (result == null)
          return false;

        // The empty-code check applies only to a selection. Reset skips it, so its DBNull values
        // are written.
        if (!resetMode && Misc.IsStringEmpty(result[0]))
          return true;

        if (changeActive){//Выбранный документ, сразу устанавливаем значения параметров

          doc.SetValue(coords, result[0]);

          // The name is written only where the column exists. CDEBIT and CCREDIT are written
          // unconditionally, so the alias must have them.
          IDataCoordinates nCoord = coords.SmartCopy(coords.Alias, "OPER_SNAME");
          if (doc.HasColumn(nCoord)){
            doc.SetValue(nCoord, result[1]);
          }

          nCoord.Field = "CDEBIT";
          doc.SetValue(nCoord, result[2]);

          nCoord.Field = "CCREDIT";
          doc.SetValue(nCoord, result[3]);

        }else{//Устанавливаем во все строчки группы
          // Every row of the alias, from 0 to rowCount-1, gets the same operation.
          int rowCount = doc.GetRowCount(coords.Alias);
          MultiRowCoord nCoord = new MultiRowCoord(coords.Alias, "");
          for (int i = 0; i < rowCount; i++) {
            nCoord.RowNum = i;
            // Field is set again on each pass because the previous row left it at CCREDIT.
            nCoord.Field = coords.Field;
            doc.SetValue(nCoord, result[0]);//устанавливаем код операции

            nCoord.Field = "OPER_SNAME";
            if (doc.HasColumn(nCoord)) {
              doc.SetValue(nCoord, result[1]);//устанавливаем наименование операции
            }
            nCoord.Field = "CDEBIT";
            doc.SetValue(nCoord, result[2]);//устанавливаем дебетовый счет

            nCoord.Field = "CCREDIT";
            doc.SetValue(nCoord, result[3]);//устанавливаем кредитовый счет

          }
        }
      }catch(Exception ex){
        ClientLogger.Error("Ошибка изменения(сброса) операции", ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Selects an operation for the active row.
    /// </summary>
    public static bool ChangeOperation(IDocument doc, IDataCoordinates coords) {
      return ChangeOperation(doc, coords, false, true);
    }

    /// <summary>
    /// Selects an operation for every row of the group.
    /// </summary>
    public static bool ChangeOperationAll(IDocument doc, IDataCoordinates coords) {
      return ChangeOperation(doc, coords, false, false);
    }

    /// <summary>
    /// Clears the operation of the active row.
    /// </summary>
    public static bool ResetOperation(IDocument doc, IDataCoordinates coords) {
      return ChangeOperation(doc, coords, true, true);
    }

    /// <summary>
    /// Clears the operation of every row of the group.
    /// </summary>
    public static bool ResetOperationAll(IDocument doc, IDataCoordinates coords) {
      return ChangeOperation(doc, coords, true, false);
    }


    #region Load
    #region WEB
    /// <summary>
    /// Получить дерево оперций, связанных с текущей операцией
    /// </summary>
    public ServerResult GetFromWebService(KSSmartService service) {
      ClientLogger.Debug("Получение дерева операций через Web сервис");
      try {
        // Quotes are doubled so the number stays one T-SQL literal: O'1 becomes 'O''1'. A null
        // number is sent as ''.
        string strSQL = string.Format(@"exec SELECT_OPER_RELATION '{0}', 0", (m_operationNum ?? "").Replace("'", "''"));
        ServerResult sr = CommonUtils.GetDataSet(SmartClientSettings.ConnectionString, strSQL);
        if (!sr.S) {
          return sr;
        }
        return sr;
      } catch (Exception ex) {
        ClientLogger.Error(string.Format("Ошибка получения дерева операций для operNum={0} через Web-сервис", m_operationNum), ex);
        return ServiceWrapper.GetResultObject(null, ex);
      }
    }
    #endregion


    #endregion

    #region Load
    /// <summary>
    /// Результат выполнения загрузки истории
    /// </summary>
    public ServerResult LoadResult { get => m_LoadResult; set => m_LoadResult = value; }

    #endregion
  }
}
