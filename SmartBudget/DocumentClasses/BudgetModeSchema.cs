using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.WelraLor;
using KSCommon.Services;
using System;
using System.Data;

namespace LanvoNo.SmartBudget.DocumentClasses {
  class BudgetModeSchema : DocumentSchema {
    const string OBJ_CODE = "FORM_BUDGET_MODE";
    //константа для имени таблиц
    const string ValueTableAlias = "valueTable";
    #region готовим схему 
    public BudgetModeSchema() : base(OBJ_CODE) { }
    /// <summary>
    /// Перекрытая запись описания объекта в DataSet для привязки.
    /// </summary>
    /// <param name="schemaObject">описание объекта</param>
    protected override object InitModel(ObjectSchema schemaObject) {
      object baseObj = base.InitModel(schemaObject);
      // When the base returns null, no DataSet is built.
      if (baseObj != null) {
        m_documentValues = new DataSet();
        m_documentValues.Tables.Add("alias");
        m_documentValues.Tables.Add("hdr");

        // The table holds one row that all controls bind to.
        DataTable dtValues = m_documentValues.Tables.Add(ValueTableAlias);
        //Добавляем строку для источника значений.
        dtValues.Rows.Add(dtValues.NewRow());
        //Формируем источник значений.
        foreach (LanvoNo.SmartBudget.Classes.ColumnDescription cd in ControlsList) {
          // Fields are added once: controls sharing a field, or with the same key and data name,
          // would otherwise make Columns.Add throw a duplicate-name exception.
          if (!Misc.IsStringEmpty(cd.FieldData) && dtValues.Columns.IndexOf(cd.FieldData) < 0) {
            dtValues.Columns.Add(cd.FieldData);
          }
          if (!Misc.IsStringEmpty(cd.FieldKey) && dtValues.Columns.IndexOf(cd.FieldKey) < 0) {
            dtValues.Columns.Add(cd.FieldKey);
          }
          cd.Alias = ValueTableAlias;
        }
      }
      return baseObj;
    }

    //псевдоним таблицы для привязки. Приходится переопределять нотификатор управления.
    public override string ResolveAlias(String aliasName) {
        // Every alias maps to the value table, whatever name is asked for, matching the alias set
        // on each control above.
        return ValueTableAlias;
    }
    #endregion

  }
}
