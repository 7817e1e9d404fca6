using System.Windows.Forms;
using Infragistics.Win.UltraWinToolTip;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Документ формы счета бюджета (схема FORM_BUDGET_MODE): одна строка значений (valueTable),
    /// поля формы — счет бюджета (column_doc_budg_account) и коррекция (column_doc_budg_ccorr)
    /// </summary>
    internal class BudgetModeDocument : Document
    {
        private const string ACCOUNT_CODE = "column_doc_budg_account";
        private const string CORRECTION_CODE = "column_doc_budg_ccorr";

        public BudgetModeDocument(BudgetModeSchema schema, string link, IDocumentList list)
            : base(schema, link, list)
        {
        }

        /// <summary>
        /// Поле значения элемента формы: ключ ссылки или само значение
        /// </summary>
        private static string ValueField(ColumnDescription cd)
        {
            // An empty FieldKey means the element has no reference key, so the value field itself
            // is bound.
            return Misc.IsStringEmpty(cd.FieldKey) ? cd.FieldData : cd.FieldKey;
        }

        /// <summary>
        /// Отрисовка полей формы (надпись и поле ввода, связанное со строкой значений)
        /// </summary>
        public void Draw(Panel container, UltraToolTipManager toolTipManager, bool extend)
        {
            // Fields are placed 28 pixels apart from 10 down, and the panel is sized to fit. For
            // example, two fields give a height of 10 + 2 * 28 + 10 = 76.
            int top = 10;
            foreach (ColumnDescription cd in Schema.ControlsList)
            {
                container.Controls.Add(new Label { Text = cd.Title, Left = 10, Top = top + 3, Width = 140 });
                var box = new TextBox { Name = cd.ObjCode, Left = 155, Top = top, Width = container.Width - 170 };
                // OnPropertyChanged writes into the value table on every text change, not on
                // leaving the field.
                box.DataBindings.Add("Text", GetTable(cd.Alias), ValueField(cd), false, DataSourceUpdateMode.OnPropertyChanged);
                container.Controls.Add(box);
                top += 28;
            }
            container.Height = top + 10;
        }

        /// <summary>
        /// Заполнение значениями документа: счет бюджета и коррекция
        /// </summary>
        public void FillDocument(string budgetMode, string correction)
        {
            // The value table is expected to hold one row; with no rows, Rows[0] throws.
            foreach (ColumnDescription cd in Schema.ControlsList)
            {
                // привязка поля (в Mono) записывает показанное значение обратно и оставляет строку в правке,
                // тогда значение, записанное в строку следом, другим полям не показывается
                GetTable(cd.Alias).Rows[0].EndEdit();
                // Elements with other codes keep their values.
                if (Misc.IsStringsEqual(cd.ObjCode, ACCOUNT_CODE))
                    SetValue(new DataCoordinates(cd.Alias, ValueField(cd)), budgetMode);
                else if (Misc.IsStringsEqual(cd.ObjCode, CORRECTION_CODE))
                    SetValue(new DataCoordinates(cd.Alias, ValueField(cd)), correction);
            }
        }
    }
}
