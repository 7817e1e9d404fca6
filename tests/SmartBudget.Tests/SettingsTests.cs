/*
 * Exercises document settings through the real forms against a connected server: the settings form
 * of a document type, the operation automat editor, the primary document format editor and the
 * journal totals tool. Each test opens a settings form through OpenSettings and does its edits and
 * assertions inside the callback while the form is shown. Properties are looked up by code with
 * Prop and controls by name with Find. Tests that change stored values reset them before they
 * finish, because other tests read the same settings and database rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using KSCommon.Services;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Plugins;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.Settings;
using LanvoNo.SmartBudget.WelraLor;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>Настройки документов: форма настроек, автомат операций, формат первичного документа, итоги журнала.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the connection and the user name are set
        /// before each one. The first assertion of SimpleReferenceAndUserValuesAreKeptAndReset
        /// expects the user combo to show this same name.
        /// </summary>
        public SettingsTests()
        {
            Server.Connect();
            SmartClientSettings.UserName = "budget";
        }

        /// <summary>
        /// Runs the settings action for the given document code and calls act once the settings
        /// form is shown, so all work on the form has to happen inside act.
        /// </summary>
        private static void OpenSettings(string code, Action<FormDocumentSettings> act)
        {
            ActionsTests.WhenShown(() => new ShowDocumentSettings().Execute(new object[] { code }), act);
        }

        /// <summary>
        /// Single throws when no property has the code or more than one does, so an unknown code
        /// fails the test here. The as-cast yields null when the property is not a T, which then
        /// fails at the call site.
        /// </summary>
        private static T Prop<T>(FormDocumentSettings form, string code) where T : class
        {
            return form.Properties.Single(p => p.PropertyCode == code) as T;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // The true argument searches nested controls as well. Indexing [0] throws when no
            // control has that name.
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void SimpleReferenceAndUserValuesAreKeptAndReset()
        {
            // The first session writes a user-level prefix and default correspondent. It then
            // switches the user combo to index 0 before saving the payment kind, so that value is
            // stored as a shared one.
            OpenSettings("DOCUMENTS_0401060", form =>
            {
                Assert.Equal("budget", Find<ComboBox>(form, "usersCombo").Text);
                Assert.Equal("ПП-", Prop<IDocumentProperty>(form, "DOC_NUM_PREFIX").DisplayValue);
                // S on each result is the success flag. For a simple property the second SaveValue
                // argument is null. For the reference property below it carries the code that
                // belongs to the display text.
                Assert.True(Prop<DocPropertySimple>(form, "DOC_NUM_PREFIX").SaveValue("БЮ-", null).S);
                Assert.True(Prop<DocPropertyRefer>(form, "DOC_DEFAULT_CORR").SaveValue("АО «Теплосеть»", "701").S);
                Find<ComboBox>(form, "usersCombo").SelectedIndex = 0; // общие настройки
                Assert.True(Prop<DocPropertySimple>(form, "DOC_PAY_KIND").SaveValue("PO", null).S);
            });
            // The second session reopens the form to prove the values were stored: the prefix is
            // now a user property, and the payment kind is shared and shown as display text.
            OpenSettings("DOCUMENTS_0401060", form =>
            {
                IDocumentProperty prefix = Prop<IDocumentProperty>(form, "DOC_NUM_PREFIX");
                Assert.Equal("БЮ-", prefix.DisplayValue);
                Assert.True(prefix.IsUserProperty);
                // Element 8 of the description is expected to hold the code passed as the second
                // SaveValue argument above.
                Assert.Equal("701", Prop<IDocumentProperty>(form, "DOC_DEFAULT_CORR").PropertyDescription[8]);
                // The code PO saved in the first session is expected to display as Почтой.
                Assert.Equal("Почтой", Prop<IDocumentProperty>(form, "DOC_PAY_KIND").DisplayValue);
                Assert.False(Prop<IDocumentProperty>(form, "DOC_PAY_KIND").IsUserProperty);
                // Both resets put the settings back for other tests. After them and the reload,
                // the prefix and the correspondent are expected to show their original values
                // again.
                Assert.True(prefix.ResetUserProperty().S);
                Assert.True(Prop<IDocumentProperty>(form, "DOC_DEFAULT_CORR").ResetAll().S);
                // The reload is needed because the resets change stored values, not the property
                // objects the form already holds.
                form.LoadProperties();
                Assert.Equal("ПП-", Prop<IDocumentProperty>(form, "DOC_NUM_PREFIX").DisplayValue);
                Assert.Equal("ООО «Канцторг»", Prop<IDocumentProperty>(form, "DOC_DEFAULT_CORR").DisplayValue);
            });
            // A second settings code is opened only to read its date value.
            OpenSettings("NASTR_RASH_DATE", form => Assert.Equal("2024-01-01", Prop<IDocumentProperty>(form, "DATE_VALUE").DisplayValue));
        }

        [Fact]
        public void WrongNumberIsAskedAgainAndRightOneSaved()
        {
            OpenSettings("DOCUMENTS_0401060", form =>
            {
                // Each list item keeps its property in Tag, so selecting the print-copies item
                // makes Изменить... edit that property.
                ActionsTests.All(form).OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Single(i => ((IDocumentProperty)i.Tag).PropertyCode == "DOC_PRINT_COPIES").Selected = true;
                // Dialogs presses the button and passes each dialog that appears, in turn, to the
                // next handler, returning their titles. "2,5" is rejected as not a number, the
                // message box is confirmed, and the edit dialog returns with the rejected text
                // kept, where "3" is saved.
                List<string> seen = ActionsTests.Dialogs(() => ActionsTests.Press(form, "Изменить..."),
                    d => { ActionsTests.All(d).OfType<TextBox>().Single().Text = "2,5"; ActionsTests.Press(d, "Сохранить"); },
                    d => ActionsTests.Press(d, "OK"),
                    d =>
                    {
                        TextBox value = ActionsTests.All(d).OfType<TextBox>().Single();
                        Assert.Equal("2,5", value.Text);
                        value.Text = "3";
                        ActionsTests.Press(d, "Сохранить");
                    });
                Assert.Equal(new[] { "Число экземпляров при печати", "Значение должно быть числом.", "Число экземпляров при печати" }, seen);
                // The row is user-level (users is not null) because the form still has the test
                // user selected.
                Assert.Equal("3", ActionsTests.Scalar("select value from settings_values where prop_code = 'DOC_PRINT_COPIES' and users is not null"));
                // Cleanup, so later tests see the shared copies count again.
                Assert.True(Prop<IDocumentProperty>(form, "DOC_PRINT_COPIES").ResetUserProperty().S);
            });
        }

        [Fact]
        public void OperationAutomatEditedSavedExportedImportedAndGenerated()
        {
            // oper is kept outside the callbacks so export, import and rebuild can run after both
            // forms have closed.
            DocPropertyOper oper = null;
            OpenSettings("DOCUMENTS_GOS_NEED", settings =>
            {
                // This document type's automat is empty at first: after two inserts and one
                // delete, the final Single assertion expects one operation.
                oper = Prop<DocPropertyOper>(settings, "OPER_AUTOMAT");
                ActionsTests.WhenShown<FormDocumentSettingsOper>(oper.ShowEditForm, form =>
                {
                    UltraTree tree = form.OperTree;
                    Assert.True(oper.InsertOperation("Оплата поставщику", "1").S);
                    Assert.True(oper.InsertOperation("Возврат средств", "3").S);
                    // ShowNewConditionForm adds an empty condition under the given node. Making it
                    // the active node binds the field, function and value combos to it.
                    UltraTreeNode cond = oper.ShowNewConditionForm(tree.Nodes[0]);
                    tree.ActiveNode = cond;
                    Find<ComboBox>(form, "fieldBox").SelectedIndex = 0;
                    Find<ComboBox>(form, "funcBox").SelectedItem = ">";
                    Find<ComboBox>(form, "valueBox").Text = "500";
                    // Tag is a string array whose third element holds the operator code of the new
                    // node.
                    UltraTreeNode not = oper.ShowNewConditionForm(cond);           // функция НЕ над условием
                    Assert.Equal("AUTO_OPERATOR_NOT", ((string[])not.Tag)[2]);
                    // The condition of the second operation uses "= Пусто", which needs no value.
                    tree.ActiveNode = oper.ShowNewConditionForm(tree.Nodes[1]);
                    Find<ComboBox>(form, "fieldBox").SelectedIndex = 0;
                    Find<ComboBox>(form, "funcBox").SelectedItem = "= Пусто";
                    Assert.True(form.Save());
                    // изменение: условие второй операции и порядок операций, удаление первой
                    tree.ActiveNode = tree.Nodes[1].Nodes[0];
                    Find<ComboBox>(form, "funcBox").SelectedItem = "<";
                    Find<ComboBox>(form, "valueBox").Text = "10";
                    // Moving index 1 swaps the two operations, so Возврат средств comes first.
                    // Nodes[1] is then Оплата поставщику, which is deleted next; the text
                    // assertions below confirm this order.
                    Assert.True(oper.MoveOperationOneStep(1, false));
                    Assert.True(oper.DeleteElem(tree.Nodes[1]));
                    Assert.True(form.Save());
                    Assert.Single(tree.Nodes);
                    // Node text is position, code and name, for example "1 - 3 Возврат средств".
                    Assert.Equal("1 - 3 Возврат средств", tree.Nodes[0].Text);
                    Assert.Equal("Сумма < 10", tree.Nodes[0].Nodes[0].Text);
                });
            });

            // Export with true returns the text in D: one line for the operation and one for its
            // condition, the condition line starting with depth 1.
            ServerResult export = oper.ExportAutomat(null, true);
            string text = (string)((ServerQueryResult)export).D;
            Assert.Equal(new[] { "0|OPERATION|1|3||||", "1|AUTO_EXPR|||Сумма|<|10|" }, text.Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            // Imports the exported text back with false. The rebuilt expression below is expected
            // to list the single exported branch twice.
            Assert.True(oper.ImportAutomat(text, false).S);
            // ReBuildAutomat returns SQL in D: a CASE where each condition becomes a WHEN on the
            // column (Сумма becomes SUMMA) and the operation code becomes the THEN value.
            ServerQueryResult sql = (ServerQueryResult)oper.ReBuildAutomat();
            Assert.Equal("case\n  when SUMMA < 10 then '3'\n  when SUMMA < 10 then '3'\nend", sql.D);
        }

        [Fact]
        public void ListFieldConditionTakesChosenValue()
        {
            OpenSettings("DOCUMENTS_0401060", settings =>
            {
                // This automat already has one operation at Nodes[0], so the inserted one is
                // Nodes[1].
                var oper = Prop<DocPropertyOper>(settings, "OPER_AUTOMAT");
                ActionsTests.WhenShown<FormDocumentSettingsOper>(oper.ShowEditForm, form =>
                {
                    UltraTree tree = form.OperTree;
                    Assert.True(oper.InsertOperation("Перечисление налога", "2").S);
                    tree.ActiveNode = oper.ShowNewConditionForm(tree.Nodes[1]);
                    Find<ComboBox>(form, "fieldBox").SelectedItem = "Очередность";
                    Find<ComboBox>(form, "funcBox").SelectedItem = "=";
                    // Очередность is a list field, so the value box holds list items; index 3 is
                    // expected to give the value 4, both in the node text and in the stored row.
                    Find<ComboBox>(form, "valueBox").SelectedIndex = 3;
                    Assert.Equal("Очередность = 4", tree.ActiveNode.Text);
                    Assert.True(form.Save());
                    Assert.Equal("Очередность = 4", tree.Nodes[1].Nodes[0].Text);
                    Assert.Equal("4", ActionsTests.Scalar("select i.value from automat_items i join automat_fields f on f.link = i.field where f.name = 'Очередность'"));
                    // Cleanup removes the test operation and saves, leaving the automat as it was.
                    Assert.True(oper.DeleteElem(tree.Nodes[1]));
                    Assert.True(form.Save());
                });
            });
        }

        [Fact]
        public void OperationAutomatFindsTextSavesEmptyListCheckAndDeletesEditedCondition()
        {
            OpenSettings("DOCUMENTS_0401060", settings =>
            {
                var oper = Prop<DocPropertyOper>(settings, "OPER_AUTOMAT");
                ActionsTests.WhenShown<FormDocumentSettingsOper>(oper.ShowEditForm, form =>
                {
                    UltraTree tree = form.OperTree;
                    Assert.True(oper.InsertOperation("Возврат (аванс)", "3").S);
                    // Search by the node's own text is expected to find it and make it the active
                    // node.
                    Assert.True(oper.Search(tree.Nodes[1].Text, false));
                    Assert.Same(tree.Nodes[1], tree.ActiveNode);
                    UltraTreeNode cond = oper.ShowNewConditionForm(tree.Nodes[1]);
                    // A condition without a field blocks the save; the reason is left in
                    // SaveErrorMessage.
                    Assert.False(oper.SaveToWebService().S);
                    Assert.Equal("Операция содержит неопределенное условие!", oper.SaveErrorMessage);
                    tree.ActiveNode = cond;
                    Find<ComboBox>(form, "fieldBox").SelectedItem = "Очередность";
                    Find<ComboBox>(form, "funcBox").SelectedItem = "= Пусто";
                    Assert.True(oper.SaveToWebService().S);
                    // Counts stored conditions on Очередность: 1 after the first save and 0 after
                    // the condition is edited and deleted, so the save has to drop the row instead
                    // of updating it.
                    const string count = "select count(*) from automat_items i join automat_fields f on f.link = i.field where f.name = 'Очередность'";
                    Assert.Equal("1", ActionsTests.Scalar(count).ToString());
                    Find<ComboBox>(form, "funcBox").SelectedItem = "= Не пусто";   // правка сохраненного условия, затем удаление
                    Assert.True(oper.DeleteElem(cond));
                    Assert.True(oper.SaveToWebService().S);
                    Assert.Equal("0", ActionsTests.Scalar(count).ToString());
                    Assert.True(oper.DeleteElem(tree.Nodes[1]));
                    Assert.True(form.Save());
                });
            });
        }

        [Fact]
        public void PrimaryFormatEditedSavedQueryChosenAndExported()
        {
            OpenSettings("DOCUMENTS_0401060", settings =>
            {
                // Works on the format property of the same document type; the second format editor
                // session below reopens it to check that the edits were stored.
                var fmt = Prop<DocPropertyFmtPrim>(settings, "FMT_PRIM_0401060");
                ActionsTests.WhenShown<FormDocumentSettingsFmtPrim>(fmt.ShowEditForm, form =>
                {
                    UltraTree tree = form.FormatTree;
                    // The existing tree has the field Сумма at Nodes[1], with an И group whose
                    // first condition is "Сумма > 0".
                    Assert.Equal("Сумма > 0", tree.Nodes[1].Nodes[0].Nodes[0].Text);
                    tree.ActiveNode = tree.Nodes[0];
                    // Editing fieldName renames the active field node, here the first one.
                    Find<TextBox>(form, "fieldName").Text = "Номер ПП";
                    // AddItem on a field node adds a condition, which then becomes active and is
                    // filled from the combos.
                    tree.ActiveNode = fmt.AddItem(tree.Nodes[0]);
                    Find<ComboBox>(form, "fieldsCombo").SelectedIndex = 2;
                    Find<ComboBox>(form, "funcCombo").SelectedIndex = 0;
                    Find<TextBox>(form, "condValue").Text = "700";
                    tree.ActiveNode = fmt.AddItem(tree.Nodes[1].Nodes[0]);   // третье условие под «И» — под функцией «НЕ»
                    Find<ComboBox>(form, "fieldsCombo").SelectedIndex = 0;
                    Find<ComboBox>(form, "funcCombo").SelectedIndex = 2;
                    Find<TextBox>(form, "condValue").Text = "15";
                    // AddItem on a condition wraps it in a НЕ node, as the expected shape shows.
                    fmt.AddItem(tree.ActiveNode);
                    // Expected shape: the renamed field with its new condition, and the И group
                    // holding the two existing conditions plus the wrapped new one.
                    Assert.Equal("Номер ПП[Получатель > 700]|Сумма[И[Сумма > 0|Номер <> 0|НЕ[Номер = 15]]]", Shape(tree.Nodes));
                    Assert.True(form.Save());
                    // The export form writes to the file named in FileBox. The first line names
                    // the query, and conditions use column names, so Получатель > 700 is written
                    // as CORR > 700.
                    var export = new FormDocumentSettingsFmtPrimExport(fmt);
                    export.FileBox.Text = Path.GetTempFileName();
                    Assert.True(export.Export());
                    string[] lines = File.ReadAllLines(export.FileBox.Text);
                    Assert.Equal("QUERY|SYS_FMT_0401060", lines[0]);
                    Assert.True(lines.Contains("CONDITION|0|CORR > 700|"), string.Join("\n", lines));
                });
                // Reopening the editor shows the same tree, so the edits were stored and not only
                // kept in the form.
                ActionsTests.WhenShown<FormDocumentSettingsFmtPrim>(fmt.ShowEditForm, form =>
                    Assert.Equal("Номер ПП[Получатель > 700]|Сумма[И[Сумма > 0|Номер <> 0|НЕ[Номер = 15]]]", Shape(form.FormatTree.Nodes)));
            });

            // Direct service calls after the form has closed. For user 1 the query id is switched,
            // and the packed format data is expected to hold the renamed field at [0][0][1], the
            // chosen query at [2][0][0] and two entries in [1].
            KSSmartService service = Server.Service();
            Assert.True(service.SetFmtQueryId(Server.Budget, "DOCUMENTS_0401060", "SYS_FMT_GOS_NEED", "1").S);
            var data = Misc.UnPackData<string[][][]>((byte[])service.GetFmtData(Server.Budget, "DOCUMENTS_0401060", "FMT_PRIM_0401060", "1").D);
            Assert.Equal("Номер ПП", data[0][0][1]);
            Assert.Equal("SYS_FMT_GOS_NEED", data[2][0][0]);
            Assert.Equal(2, data[1].Length);
            // With "NULL" as the user the shared format still shows the original field name, so
            // the edits were saved at user level.
            var common = Misc.UnPackData<string[][][]>((byte[])service.GetFmtData(Server.Budget, "DOCUMENTS_0401060", "FMT_PRIM_0401060", "NULL").D);
            Assert.Equal("Номер документа", common[0][0][1]);
            // Resets the user-level format so other tests see the shared one.
            Assert.True(DocSetting.ResetProperty("DOCUMENTS_0401060", "FMT_PRIM_0401060", "1", false).S);
        }

        /// <summary>Дерево формата строкой: «текст[дочерние|...]|...»</summary>
        private static string Shape(TreeNodesCollection nodes)
        {
            // Recurses through child nodes; for example, a node A with children B and C, followed
            // by D, gives "A[B|C]|D".
            return string.Join("|", nodes.Select(n => n.Text + (n.Nodes.Count > 0 ? "[" + Shape(n.Nodes) + "]" : "")));
        }

        /// <summary>
        /// Инструмент панели журнала (вид DOCUMENTS_0401060) по строке вызова — щелчком; тег SmartBudget.Settings
        /// журнал заменяет на ShowDocumentSettings (toolbarsManager_ToolClick)
        /// </summary>
        private static void JournalTool(string tag, Action<Form> act, Func<Form, bool> isDialog)
        {
            // The tool is looked up by its Tag after WaitFor because the toolbar is filled after
            // the journal opens. The click goes through the tool's Key, and the journal is closed
            // in finally even when act fails.
            FormDocList form = ActionsTests.Open("DOCUMENTS_0401060");
            var manager = ActionsTests.Field<UltraToolbarsManager>(form, "toolbarsManager");
            ActionsTests.WaitFor(() => manager.Tools.Cast<ToolBase>().Any(t => (string)t.Tag == tag));
            var tool = manager.Tools.Cast<ToolBase>().First(t => (string)t.Tag == tag);
            try { ActionsTests.WhenShown<Form>(() => ActionsTests.Click(form, tool.Key), act, isDialog); }
            finally { form.Close(); }
        }

        [Fact]
        public void JournalSettingsToolOpensDocumentSettingsOfJournalType()
        {
            FormDocumentSettings settings = null;
            JournalTool("SmartBudget.Settings", f => settings = (FormDocumentSettings)f, f => f is FormDocumentSettings);
            // The settings opened from the journal belong to its document type, so its format
            // property is listed.
            Assert.Contains(settings.Properties, p => p.PropertyCode == "FMT_PRIM_0401060");
        }

        [Fact]
        public void JournalCountTotalToolSumsJournalColumns()
        {
            List<string[]> totals = null;
            // Each totals row is column name, sum and count.
            JournalTool("SmartBudget.CountTotal", f => totals = ((FormDocumentSettingsReferUtils)f).Totals, f => f is FormDocumentSettingsReferUtils);
            // ожидание — по платежным поручениям базы (их набор дополняют данные других задач)
            string sum, count;
            // The expected sum and count are read from the database. Both sides replace
            // non-breaking spaces so the ru-RU group separators compare equal.
            using (var connection = new System.Data.SqlClient.SqlConnection(Server.Budget))
            {
                connection.Open();
                var reader = new System.Data.SqlClient.SqlCommand("select sum(summa), count(*) from doc_header where object = obj_id('DOCUMENTS_0401060')", connection).ExecuteReader();
                reader.Read();
                sum = reader.GetDecimal(0).ToString("#,0.00", System.Globalization.CultureInfo.GetCultureInfo("ru-RU")).Replace('\u00A0', ' ');
                count = Convert.ToString(reader.GetValue(1));
            }
            // Contains is used because the totals hold one row per column.
            Assert.Contains(totals, t => t[1].Replace('\u00A0', ' ') == sum && t[2] == count);
        }

        [Fact]
        public void CountTotalSumsNumericColumnsOfTheGrid()
        {
            // All columns are text. NUMDOC gives 15 + 16 + 17 = 48 over 3 rows. In SUMMA, "1
            // 500,50" + "99,50" = 1 600,00 over 2 rows, because the empty cell is not counted.
            var table = new DataTable("doclist");
            table.Columns.Add("NUMDOC");
            table.Columns.Add("SUMMA");
            table.Rows.Add("15", "1 500,50");
            table.Rows.Add("16", "99,50");
            table.Rows.Add("17", "");
            var grid = new UltraGrid();
            grid.DataSource = table;
            List<string[]> totals = null;
            ActionsTests.WhenShown<FormDocumentSettingsReferUtils>(() => new CountTotal().Execute(new object[] { grid }), f => totals = f.Totals);
            Assert.Equal(new[] { "NUMDOC", "48,00", "3" }, totals[0]);
            Assert.Equal(new[] { "SUMMA", "1 600,00", "2" }, totals[1].Select(s => s.Replace('\u00A0', ' ')).ToArray());
        }
    }
}
