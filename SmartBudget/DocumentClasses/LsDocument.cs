/*
 * Shows the state of an account: the document keeps one header row whose CACCOUNT field names the
 * account, and OnAction saves it and has the server evaluate the state in the background.
 * EvaluateDoWork stores the returned DataSet in m_evalData and loads the grid schema named by its
 * first table into m_gridSchema. EvaluateComplete clears m_evalData on any failure and then raises
 * AfterEvaluate. BindGrid must run after that, because it reads both fields to fill and shape an
 * UltraGrid from the second table. ExportExcel is static and writes whatever grid it is given to a
 * workbook under the protocols path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LanvoNo.SmartBudget.Interfaces;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using LanvoNo.SmartBudget.Controls;
using System.Drawing;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using KSCommon.Services;
using System.IO;
using System.Windows.Forms;
using Infragistics.Excel;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using System.ComponentModel;
using Misc = LanvoNo.SmartBudget.WelraLor.Misc;
using ColumnStyle = Infragistics.Win.UltraWinGrid.ColumnStyle;


namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Панель состояние лицевого счета
    /// </summary>
    public class LsDocument : Document
    {
        /// <summary>
        /// Данные для вычисления лицевого счета
        /// </summary>
        private DataSet m_evalData;
        /// <summary>
        /// Схема грида состояния
        /// </summary>
        private DocumentSchema m_gridSchema;
        /// <summary>
        /// Ссылка на документ лицевого счета
        /// </summary>
        private readonly LsDocumentView m_view;

        /// <summary>
        /// Содержит значение для колонки "Отметка". В получаемых данных такая колонка не создается
        /// </summary>
        public const string CHECKED_KEY = "checked";
        #region Pattern observer

        /// <summary>
        /// Вызывается в начале вычисления лицевого счета
        /// </summary>
        public event EventHandler BeforeEvaluate;

        /// <summary>
        /// Вызывается по окончании вычисления лицевого счета
        /// </summary>
        public event EventHandler AfterEvaluate;
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="schema"></param>
        public LsDocument(IDocumentSchema schema) :
            base(schema, new LsDocumentController(), new LsDocumentView(), "0", null)
        {
            // Keeps the view as LsDocumentView so that view-specific calls such as GetAnchorPoint
            // need no cast.
            m_view = (LsDocumentView)m_docViewBase;
        }

        /// <summary>
        /// Инициализация документа
        /// </summary>
        public override void Init()
        {
            // Loaded values take precedence; the document's own values are used only when nothing
            // was loaded.
            DataSet ds = (m_loadedValues == null) ? m_documentValues : m_loadedValues;
            if (ds.Tables[0].Rows.Count == 0)
            {
                // An empty header table gets one blank row, and AcceptChanges marks it Unchanged
                // so it does not count as a user edit; base.Init then always finds a row to bind.
                ds.Tables[0].Rows.Add(ds.Tables[0].NewRow());
                ds.Tables[0].AcceptChanges();
            }

            base.Init();
        }

        /// <summary>
        /// Заполнение документа данными  справочника ЛицевыхСчетов
        /// В поле ЛС вставляется значение параметра Account
        /// Если Account пуст то оставляется значение из документа "0"
        /// </summary>
        /// <param name="account">Лицевой счет</param>
        public void FillDocument(string account)
        {
            //Сохранение значения поля лицевого счета
            //если справочник Лицевых счетов заполняет все поля
            DataCoordinates coordsAccount = new DataCoordinates(Schema.ResolveAlias("0"), "CACCOUNT");
            // The current account is read before base.FillDocument, which may overwrite every
            // field with reference data.
            string saveAccount = GetText(coordsAccount);

            base.FillDocument();

            // With a non-empty account, it is written and validated; with an empty account and an
            // empty saved value, the method returns without validating; otherwise the saved value,
            // e.g. "40817", is revalidated as is.
            if (!Misc.IsStringEmpty(account))
                SetValue(new DataCoordinates(Schema.ResolveAlias("0"), "CACCOUNT"), account);
            else
                if (Misc.IsStringEmpty(saveAccount))
                    return;
                else
                    account = saveAccount;

            OnValidate(coordsAccount, account);
        }

        /// <summary>
        /// Возвращает точку для отображения меню
        /// </summary>
        public Point GetAnchorPoint()
        {
            return m_view.GetAnchorPoint();
        }

        /// <summary>
        /// Вызвается на нажатие кнопки вычисления баланса
        /// </summary>
        public void OnAction()
        {
            // The script saves the document first; for a DocumentSchema the object's save method
            // SQL is appended after a space, so one query both saves and evaluates.
            string saveScript = GetSQLSaveScript();

            if (Schema is DocumentSchema)
                saveScript = String.Concat(saveScript, ' ', ((DocumentSchema)Schema).SaveObjectMethodSQL);
            
            // Raised on the calling thread before the background work starts.
            if (BeforeEvaluate != null)
                BeforeEvaluate(this, EventArgs.Empty);

            Utils.StartToWork(new DoWorkEventHandler(EvaluateDoWork), new RunWorkerCompletedEventHandler(EvaluateComplete), saveScript);
        }

        /// <summary>
        /// Исполнение в фоне
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EvaluateDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // EvaluateDoWork reads its SQL from e.Argument, so OnAction must pass the script
                // as a string.
                string qrySQL = e.Argument as string;

                ClientLogger.Debug("Вычисляем состояние ЛС. " + qrySQL);

                ServerResult qr = CommonUtils.GetDataSet(SmartClientSettings.ConnectionString, qrySQL);
                // The result is stored before the success check, so EvaluateComplete sees a server
                // failure as well.
                e.Result = qr;

                if (!qr.S)
                    return;

                // Table 0 row 0 carries objCode, the grid schema code; table 1 holds the grid rows
                // BindGrid shows. An empty table 0 throws here and ends in the catch below.
                m_evalData = ((ServerQueryResult)qr).D as DataSet;
                string gridCode = m_evalData.Tables[0].Rows[0]["objCode"].ToString();

                m_gridSchema = new DocumentSchema(gridCode);
                LanvoNo.SmartBudget.Service.ObjectManager manager = ObjectManager.PrepareManager(m_gridSchema);
                if (manager == null)
                {
                    // Clearing S on the object already stored in e.Result makes EvaluateComplete
                    // treat a missing schema as a failure and drop m_evalData.
                    qr.S = false;
                    ClientLogger.Error("Не удалось получить схему грида состояния ЛС. manager==null. " + gridCode);
                    return;
                }
                if (manager.Load() == null)
                {
                    qr.S = false;
                    ClientLogger.Error("Ошибка получения схемы грида состояния ЛС." + gridCode);
                    return;
                }
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка получения схемы грида состояния ЛС.", ex);
                // Any exception replaces the result with an error object built from it.
                e.Result = ServiceWrapper.GetResultObject(null, ex);
            }
        }

        /// <summary>
        /// Обработка завершения задачи фоном
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EvaluateComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            ServerResult qr = e.Result as ServerResult;
            // On any failure m_evalData is cleared, so a later BindGrid empties the grid instead
            // of showing stale data.
            if (qr == null || !qr.S)
            {
                m_evalData = null;
            }
            // AfterEvaluate is raised on both success and failure; handlers learn which by whether
            // BindGrid finds data.
            if (AfterEvaluate != null)
                AfterEvaluate(this, EventArgs.Empty);

            if (CommonUtils.ShowErrMsg(qr, "Ошибка вычисления состояния ЛС. "))
                ClientLogger.Error("Не удалось вычислить состояние ЛС");
        }

        /// <summary>
        /// Вывод данных баланса
        /// </summary>
        public void BindGrid(UltraGrid ultraGrid)
        {
            // With no evaluation data the grid is unbound and left empty.
            if (m_evalData == null)
            {
                ultraGrid.DataSource = null;
                return;
            }

            // ctrlIndex is built by insertion sort on Order: each column goes in front of the
            // first one with a greater Order, so equal orders keep their schema order. Orders 3,
            // 1, 2 give [3], then [1, 3], then [1, 2, 3].
            ControlsCollection controls = new ControlsCollection(null, m_gridSchema.ControlsList);
            List<ControlGridColumn> ctrlIndex = new List<ControlGridColumn>();
            foreach (IControl ctrl in controls)
                if (ctrl is ControlGridColumn)
                {
                    ControlGridColumn ctrlGridColumn = (ControlGridColumn)ctrl;
                    if (ctrlIndex.Count == 0)
                        ctrlIndex.Add(ctrlGridColumn);
                    else
                    {
                        int i = -1;
                        for (int j = 0; j < ctrlIndex.Count; j++)
                            if (ctrlIndex[j].Order > ctrlGridColumn.Order)
                            {
                                i = j;
                                break;
                            }
                        if (i < 0)
                            ctrlIndex.Add(ctrlGridColumn);
                        else
                            ctrlIndex.Insert(i, ctrlGridColumn);
                    }
                }

            //добавляем колонку выбора в грид
            if (m_evalData.Tables[1].Columns.IndexOf(CHECKED_KEY) < 0)
                m_evalData.Tables[1].Columns.Add(CHECKED_KEY, typeof(bool));

            //установка признака отображения колонок
            for (int i = 0; i < ctrlIndex.Count; i++)
                if (m_evalData.Tables[1].Columns.IndexOf(ctrlIndex[i].Definition.FieldData) >= 0)
                    m_evalData.Tables[1].Columns[ctrlIndex[i].Definition.FieldData].SetOrdinal(i);
            // The check column is moved to position 0 after the others are placed, which moves
            // each of them one place to the right.
            m_evalData.Tables[1].Columns[CHECKED_KEY].SetOrdinal(0);

            ultraGrid.DataSource = m_evalData.Tables[1];

            UltraGridColumn columnChecked;
            // The band may lack the check column, so it is added when absent.
            if (ultraGrid.DisplayLayout.Bands[0].Columns.IndexOf(CHECKED_KEY) < 0)
                columnChecked = ultraGrid.DisplayLayout.Bands[0].Columns.Add(CHECKED_KEY);
            else
                columnChecked = ultraGrid.DisplayLayout.Bands[0].Columns[CHECKED_KEY];
            columnChecked.Style = ColumnStyle.CheckBox;

            //Скрываем все поля
            foreach (UltraGridColumn col in ultraGrid.DisplayLayout.Bands[0].Columns)
                col.Hidden = true;
            //отображаем только указанные в схеме

            foreach (IControl ctrl in controls)
                if (ctrl is ControlGridColumn)
                {
                    ControlGridColumn column = (ControlGridColumn)ctrl;
                    if (ultraGrid.DisplayLayout.Bands[0].Columns.IndexOf(column.Definition.FieldData) >= 0)
                    {
                        if (ctrlIndex.Count == 0)
                            ctrlIndex.Add(column);
                        else
                        {
                            int i = -1;
                            for (int j = 0; j < ctrlIndex.Count; j++)
                                if (ctrlIndex[j].Order > column.Order)
                                {
                                    i = j;
                                    break;
                                }
                            if (i < 0)
                                ctrlIndex.Add(column);
                            else
                                ctrlIndex.Insert(i, column);
                        }

                        UltraGridColumn gridColumn = ultraGrid.DisplayLayout.Bands[0].Columns[column.Definition.FieldData];

                        // Only schema columns found in the band are shown, titled from their
                        // definition and selectable by click.
                        gridColumn.Hidden = false;
                        gridColumn.Header.Caption = column.Definition.Title;
                        gridColumn.CellClickAction = CellClickAction.CellSelect;
                    }
                }
            // The check column is always shown, with the caption "M" and editable cells, unlike
            // the read-only data columns.
            columnChecked.Header.Appearance.TextHAlign = HAlign.Center;
            columnChecked.Hidden = false;
            columnChecked.Header.Caption = "M";
            columnChecked.CellClickAction = CellClickAction.EditAndSelectText;

            // Ищем грид код лицевого счета, и читаем его layout
            string layoutPath = string.Format("{0}{2}{1}{2}grid_view_{1}.xml", Mapper.LayoutsPath, m_gridSchema.ObjectCode, Path.DirectorySeparatorChar);
            // The saved layout is read from LayoutsPath/<grid code>/grid_view_<grid code>.xml and
            // applied after the schema setup, so it overrides that setup; a load error is shown
            // but binding still finishes.
            if (!Misc.IsStringEmpty(layoutPath) && File.Exists(layoutPath))
            {
                try
                {
                    ultraGrid.DisplayLayout.LoadFromXml(layoutPath);
                }
                catch (Exception ex)
                {
                    ClientLogger.Error("Ошибка загрузки настроек колонок. ", ex);
                    MessageBox.Show(string.Format("Ошибка загрузки настроек колонок. {0}", ex.Message),
                        "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }

            // Checks are cleared, then totals are rebuilt for the new columns.
            GridUtilities.SetAllChecks(ultraGrid, false);
            SetSummaries(ultraGrid);
        }

        /// <summary>
        /// Добиваем хвостик для сумм
        /// </summary>
        private static void SetSummaries(UltraGridBase ultraGrid)
        {
            UltraGridBand band = ultraGrid.DisplayLayout.Bands[0];
            // Summaries are cleared first and each Decimal column gets one Sum summary keyed by
            // its column key; the IndexOf check prevents adding a second one under the same key.
            band.Summaries.Clear();
            foreach (UltraGridColumn column in band.Columns)
            {
                if (column.DataType.ToString() == "System.Decimal")
                {
                    if (band.Summaries.IndexOf(column.Key) < 0)
                    {
                        SummarySettings summary = band.Summaries.Add(column.Key, SummaryType.Sum, column);
                        summary.DisplayFormat = "{0}";
                    }
                }
            }
        }

        /// <summary>
        /// Возвращает код грида
        /// </summary>
        /// <returns></returns>
        public string GetGridCode()
        {
            // Empty until EvaluateDoWork has created a grid schema.
            if (m_gridSchema == null)
                return String.Empty;

            return m_gridSchema.ObjectCode;
        }

        /// <summary>
        /// Вывод баланса в Excel
        /// </summary>
        public static object ExportExcel(UltraGrid ultraGrid, string exportCode, string[] exportData)
        {
            // The file goes to ProtocolsPath as <exportCode>.xls with a UTC-based suffix added by
            // GetUtcAppendedFileName. exportData needs at least three items: [0] fills the title
            // line and [1] and [2] fill the account line.
            ClientLogger.Debug(String.Format("Выводим {0} в Excel", exportCode));
            //формирам имя файла по умолчанию для сохранения баланса
            string fullPath = String.Format("{0}{1}{2}.xls", Mapper.ProtocolsPath, Path.DirectorySeparatorChar, exportCode);
            //формирам полное имя файла баланса
            string fileName = Utils.GetUtcAppendedFileName(fullPath);
            // Declared outside the try so that the catch can unhide the check column.
            bool hideChecked = false;

            try
            {
                // Creates the protocols folder if it is missing so that the workbook can be
                // written there.
                Directory.CreateDirectory(Mapper.ProtocolsPath);
                //создаем книгу ексель
                Workbook book = new Workbook();
                //добавляем лист
                Worksheet sheet1 = book.Worksheets.Add("Лист");
                //выводим в первую строку дату и ЛС
                sheet1.Rows[1].Cells[1].Value = String.Format("Состояние лицевого счета на: {0}", exportData[0]);
                // The title lines go in rows 1 and 2 of column 1; that column is widened to 30
                // characters, since Excel widths count 1/256 of a character.
                sheet1.Rows[2].Cells[1].Value = String.Format("({0}){1}", exportData[1], exportData[2]);
                //задаваем жирный шрифт для первой строки

                sheet1.Rows[1].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

                //устанавлием ширину колонки
                sheet1.Columns[1].Width = 256 * 30;

                // если таблица содержит колонку "Отметка", то скрываем её перед экспортом
                hideChecked = ultraGrid.DisplayLayout.Bands[0].Columns.IndexOf(CHECKED_KEY) > -1;
                // The check column is hidden so the export leaves it out, and it is shown again on
                // both the success and the error path.
                if (hideChecked)
                    ultraGrid.DisplayLayout.Bands[0].Columns[CHECKED_KEY].Hidden = true;
                //Выводим таблицу в экселевский лист
                UltraGridExcelExporter exporter = new UltraGridExcelExporter();
                // The grid starts at row 5, column 0, below the title lines.
                exporter.Export(ultraGrid, sheet1, 5, 0);
                //сохраняем книгу
                BIFF8Writer.WriteWorkbookToFile(book, fileName);
                // если отметка была видна - восстанавливаем
                if (hideChecked)
                    ultraGrid.DisplayLayout.Bands[0].Columns[CHECKED_KEY].Hidden = false;
                //открываем книгу
                ExcelWrapper.OpenFile(fileName); //нужно передавать имя файла для того чтобы открыть его в том каталоге куда он сохранился
            }
            catch (Exception ex)
            {
                ClientLogger.Error(String.Format("Ошибка при выводе {0} в Excel", exportCode), ex);
                // The check column is restored here too, so a failed export does not leave it
                // hidden in the grid.
                if (hideChecked)
                    ultraGrid.DisplayLayout.Bands[0].Columns[CHECKED_KEY].Hidden = false;
                MessageBox.Show("Не удалость вывести в Excel", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return null;
            }
            // Returns null on success and on failure alike; callers learn of errors only from the
            // message box and the log.
            return null;
        }
    }
}
