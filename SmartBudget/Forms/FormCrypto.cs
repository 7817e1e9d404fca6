/*
 * Shows the electronic signature records for a set of document links in a read-only grid and lets
 * the user sign those documents. On load, a background job asks the service for the signature data
 * and whether signing is allowed, and its completion binds table 0 to the grid. The Sign button
 * runs a chain: fetch crypto settings, pick a certificate if none is configured, sign each row of
 * table 1 in the background, then submit all signatures at once. A successful submit shows the
 * returned report, sets HasSigned and reloads the grid. m_signInfoDataSet is shared: the load job
 * writes it, and both the grid binding and the signing job read it, so signing relies on a
 * completed load.
 */
#region

using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinStatusBar;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.KSCore;
using LanvoNo.SmartBudget.WelraLor;
using KSCommon.Services;
using Appearance = Infragistics.Win.Appearance;

#endregion

namespace LanvoNo.SmartBudget.Forms
{
    public class FormCrypto : BoundsStorableForm
    {
        #region data

        /// <summary>
        /// Passed unchanged to GetSignatures to choose which documents' signature data is loaded.
        /// </summary>
        private readonly string[] m_links;

        /// <summary>
        /// Only the three-argument constructor sets this; row i of table 1 is signed from the file
        /// loaded from m_primaryPaths[i], so it needs at least as many entries as that table has
        /// rows.
        /// </summary>
        private readonly string[][] m_primaryPaths;

        private readonly string m_documentCode;

        private IContainer components;

        /// <summary>
        /// Table 0 is what the grid shows; table 1 supplies the "link" and "text" values that get
        /// signed. It is reset to null at the start of every load.
        /// </summary>
        private DataSet m_signInfoDataSet;

        private UltraGrid ultraGrid;

        private UltraButton ubSign;

        private UltraButton ubExit;

        internal UltraStatusBar statusBar;

        private readonly StatusBarManager m_statusmanager;

        private bool m_isPrimary;

        /// <summary>
        /// Becomes true only after a successful submit and is never reset, so it stays true even if
        /// the later reload fails.
        /// </summary>
        private bool m_hasSigned;

        public bool HasSigned => m_hasSigned;

        /// <summary>
        /// Starts true and is overwritten only when the IsUseSigning call succeeds; after each load
        /// it decides whether the Sign button is enabled.
        /// </summary>
        private bool m_isUseSigning = true;

        #endregion

        #region platform

        /// <summary>
        /// Used for ordinary documents: the row text is the data, and the key id from the settings
        /// is passed as Password together with the provider number.
        /// </summary>
        [DllImport("XCrypt10.ocx")]
        private static extern string CPGetSignature(string Data, string Password, int Provider);

        /// <summary>
        /// Called with an empty signer name only when the settings have no key id; the returned
        /// string becomes that id.
        /// </summary>
        [DllImport("XCrypt10.ocx")]
        private static extern string SelectCertificate(string SignerName);

        [DllImport("XCrypt10.ocx")]
        private static extern string CalcURL(string url, string signerName);

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the grid disallows update, delete and group-by; ubExit is the
        /// CancelButton, so Esc also closes the form. The Load and FormClosing handlers are
        /// attached here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormCrypto));
            ultraGrid = new UltraGrid();
            ubSign = new UltraButton();
            ubExit = new UltraButton();
            statusBar = new UltraStatusBar();
            ((ISupportInitialize) ultraGrid).BeginInit();
            SuspendLayout();
            ultraGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Appearance appearance = new Appearance();
            appearance.BackColor = SystemColors.Control;
            appearance.BackColor2 = SystemColors.Control;
            appearance.BorderColor = SystemColors.InactiveCaption;
            appearance.ForeColor = SystemColors.ControlText;
            ultraGrid.DisplayLayout.Appearance = appearance;
            ultraGrid.DisplayLayout.AutoFitStyle = AutoFitStyle.ResizeAllColumns;
            ultraGrid.DisplayLayout.CaptionVisible = DefaultableBoolean.False;
            Appearance appearance2 = new Appearance();
            appearance2.BackColor = SystemColors.ActiveBorder;
            appearance2.BackColor2 = SystemColors.ControlDark;
            appearance2.BackGradientStyle = GradientStyle.Vertical;
            appearance2.BorderColor = SystemColors.Window;
            ultraGrid.DisplayLayout.GroupByBox.Appearance = appearance2;
            Appearance appearance3 = new Appearance();
            appearance3.ForeColor = SystemColors.GrayText;
            ultraGrid.DisplayLayout.GroupByBox.BandLabelAppearance = appearance3;
            ultraGrid.DisplayLayout.GroupByBox.BorderStyle = UIElementBorderStyle.Solid;
            ultraGrid.DisplayLayout.GroupByBox.Hidden = true;
            Appearance appearance4 = new Appearance();
            appearance4.BackColor = SystemColors.ControlLightLight;
            appearance4.BackColor2 = SystemColors.Control;
            appearance4.BackGradientStyle = GradientStyle.Horizontal;
            appearance4.ForeColor = SystemColors.GrayText;
            ultraGrid.DisplayLayout.GroupByBox.PromptAppearance = appearance4;
            ultraGrid.DisplayLayout.MaxColScrollRegions = 1;
            ultraGrid.DisplayLayout.MaxRowScrollRegions = 1;
            Appearance appearance5 = new Appearance();
            appearance5.BackColor = SystemColors.Window;
            appearance5.ForeColor = SystemColors.ControlText;
            ultraGrid.DisplayLayout.Override.ActiveCellAppearance = appearance5;
            Appearance appearance6 = new Appearance();
            appearance6.BackColor = SystemColors.Highlight;
            appearance6.ForeColor = SystemColors.HighlightText;
            ultraGrid.DisplayLayout.Override.ActiveRowAppearance = appearance6;
            ultraGrid.DisplayLayout.Override.AllowDelete = DefaultableBoolean.False;
            ultraGrid.DisplayLayout.Override.AllowGroupBy = DefaultableBoolean.False;
            ultraGrid.DisplayLayout.Override.AllowUpdate = DefaultableBoolean.False;
            ultraGrid.DisplayLayout.Override.BorderStyleCell = UIElementBorderStyle.Dotted;
            ultraGrid.DisplayLayout.Override.BorderStyleRow = UIElementBorderStyle.Dotted;
            Appearance appearance7 = new Appearance();
            appearance7.BackColor = SystemColors.Window;
            ultraGrid.DisplayLayout.Override.CardAreaAppearance = appearance7;
            Appearance appearance8 = new Appearance();
            appearance8.BorderColor = Color.Silver;
            appearance8.TextTrimming = TextTrimming.EllipsisCharacter;
            ultraGrid.DisplayLayout.Override.CellAppearance = appearance8;
            ultraGrid.DisplayLayout.Override.CellClickAction = CellClickAction.EditAndSelectText;
            ultraGrid.DisplayLayout.Override.CellPadding = 0;
            Appearance appearance9 = new Appearance();
            appearance9.BackColor = SystemColors.Control;
            appearance9.BackColor2 = SystemColors.ControlDark;
            appearance9.BackGradientAlignment = GradientAlignment.Element;
            appearance9.BackGradientStyle = GradientStyle.Horizontal;
            appearance9.BorderColor = SystemColors.Window;
            ultraGrid.DisplayLayout.Override.GroupByRowAppearance = appearance9;
            Appearance appearance10 = new Appearance();
            appearance10.TextHAlignAsString = "Left";
            ultraGrid.DisplayLayout.Override.HeaderAppearance = appearance10;
            ultraGrid.DisplayLayout.Override.HeaderClickAction = HeaderClickAction.SortMulti;
            ultraGrid.DisplayLayout.Override.HeaderStyle = HeaderStyle.WindowsXPCommand;
            Appearance appearance11 = new Appearance();
            appearance11.BorderColor = Color.Silver;
            ultraGrid.DisplayLayout.Override.RowAppearance = appearance11;
            ultraGrid.DisplayLayout.Override.RowSelectors = DefaultableBoolean.False;
            Appearance appearance12 = new Appearance();
            appearance12.BackColor = SystemColors.ControlLight;
            ultraGrid.DisplayLayout.Override.TemplateAddRowAppearance = appearance12;
            ultraGrid.DisplayLayout.ScrollBounds = ScrollBounds.ScrollToFill;
            ultraGrid.DisplayLayout.ScrollStyle = ScrollStyle.Immediate;
            ultraGrid.DisplayLayout.ViewStyleBand = ViewStyleBand.OutlookGroupBy;
            ultraGrid.Location = new Point(12, 12);
            ultraGrid.Name = "ultraGrid";
            ultraGrid.Size = new Size(668, 303);
            ultraGrid.TabIndex = 0;
            ultraGrid.Text = "ultraGrid1";
            ubSign.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            ubSign.ButtonStyle = UIElementButtonStyle.WindowsXPCommandButton;
            ubSign.Location = new Point(474, 321);
            ubSign.Name = "ubSign";
            ubSign.Size = new Size(100, 23);
            ubSign.TabIndex = 10;
            ubSign.Tag = "";
            ubSign.Text = "Подписать";
            ubSign.Click += ubSign_Click;
            ubExit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            ubExit.ButtonStyle = UIElementButtonStyle.WindowsXPCommandButton;
            ubExit.DialogResult = DialogResult.Cancel;
            ubExit.Location = new Point(580, 321);
            ubExit.Name = "ubExit";
            ubExit.Size = new Size(100, 23);
            ubExit.TabIndex = 11;
            ubExit.Tag = "";
            ubExit.Text = "Выход";
            ubExit.Click += ubExit_Click;
            statusBar.Location = new Point(0, 350);
            statusBar.Name = "statusBar";
            UltraStatusPanel ultraStatusPanel = new UltraStatusPanel();
            ultraStatusPanel.Key = "status";
            ultraStatusPanel.SizingMode = PanelSizingMode.Spring;
            UltraStatusPanel ultraStatusPanel2 = new UltraStatusPanel();
            ultraStatusPanel2.Key = "progress";
            ultraStatusPanel2.ProgressBarInfo.Maximum = 500;
            ultraStatusPanel2.Style = PanelStyle.ProgressBar;
            ultraStatusPanel2.Width = 300;
            UltraStatusPanel ultraStatusPanel3 = new UltraStatusPanel();
            ultraStatusPanel3.Key = "period";
            ultraStatusPanel3.SizingMode = PanelSizingMode.Spring;
            ultraStatusPanel3.ToolTipText = "Расчетный период";
            ultraStatusPanel3.WrapText = DefaultableBoolean.False;
            statusBar.Panels.AddRange(new UltraStatusPanel[3]
            {
                ultraStatusPanel, ultraStatusPanel2, ultraStatusPanel3
            });
            statusBar.Size = new Size(692, 23);
            statusBar.TabIndex = 12;
            statusBar.Text = "ultraStatusBar1";
            statusBar.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2003;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = ubExit;
            ClientSize = new Size(692, 373);
            Controls.Add(statusBar);
            Controls.Add(ubExit);
            Controls.Add(ubSign);
            Controls.Add(ultraGrid);
            Icon = (Icon) resources.GetObject("$this.Icon");
            MinimumSize = new Size(600, 300);
            Name = "FormCrypto";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Просмотр/установка ЭЦП";
            Load += FormCrypto_Load;
            FormClosing += FormCrypto_FormClosing;
            ((ISupportInitialize) ultraGrid).EndInit();
            ResumeLayout(false);
        }

        #endregion

        #region constructor

        public FormCrypto(string[] links, string documentCode)
        {
            InitializeComponent();
            m_links = links;
            m_documentCode = documentCode;
            m_statusmanager = new StatusBarManager(statusBar, null);
            // Restores saved window bounds; FormCrypto_FormClosing stores them again through
            // SaveBounds.
            LoadBounds();
        }

        public FormCrypto(string documentCode, string[] links, string[][] primaryPaths)
        {
            InitializeComponent();
            m_links = links;
            m_primaryPaths = primaryPaths;
            m_documentCode = documentCode;
            m_statusmanager = new StatusBarManager(statusBar, null);
            LoadBounds();
        }

        #endregion

        #region methods

        private void FormCrypto_Load(object sender, EventArgs e)
        {
            // The comparison ignores case, and a null code gives false, so the form falls back to
            // ordinary text signing.
            m_isPrimary = "DOCUMENT_MODE_PRIMARY_IMAGE".Equals(m_documentCode,
                StringComparison.InvariantCultureIgnoreCase);
            LoadSignInfo();
        }

        private void LoadSignInfo()
        {
            Utils.StartToWork(bwGetSignInfo_DoWork, bwGetSignInfo_RunWorkerCompleted, null);
            m_statusmanager.ShowProgress = true;
            m_statusmanager.StartProgress("Получение информации об ЭЦП", false);
        }

        private void bwGetSignInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            // Cleared first so that a failed load cannot leave the previous data behind.
            m_signInfoDataSet = null;

            try
            {
                var srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S)
                {
                    // The failed lookup result itself becomes the worker result, so the completion
                    // handler can report it.
                    e.Result = srv;
                    return;
                }

                var result = srv.Service.IsUseSigning(SmartClientSettings.ConnectionString);
                if (result.S)
                    m_isUseSigning = (bool) result.D;

                result = srv.Service.GetSignatures(SmartClientSettings.ConnectionString, m_documentCode, m_links);
                // Set before the success check so that the completion handler receives the failing
                // result as well.
                e.Result = result;

                if (!result.S)
                {
                    ClientLogger.Error("Ошибка на сервисе при получении информации об ЭЦП. " + result.L);
                    return;
                }

                m_signInfoDataSet = Misc.UnPackData<DataSet>(result.D as byte[]);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Не удалось получить информацию об имеющихся ЭЦП.", ex);
                // Exceptions are turned into a result object, so the completion handler reports
                // them the same way as service errors.
                e.Result = ServiceWrapper.GetResultObject(null, ex);
            }
        }

        private void bwGetSignInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_statusmanager.ShowProgress = false;
            var r = e.Result as ServerResult;
            // When ShowErrMsg reports an error (returns true), the form closes instead of binding
            // an empty or stale grid.
            if (CommonUtils.ShowErrMsg(r, "Произошла ошибка при получении информации об имеющихся ЭЦП. "))
            {
                Close();
                return;
            }

            ultraGrid.DataSource = m_signInfoDataSet.Tables[0];
            InitGrid();
            ubSign.Enabled = m_isUseSigning;
        }

        private void InitGrid()
        {
            // The IndexOf check hides "link" only if the returned table has that column, so a
            // missing column causes no key lookup.
            if (ultraGrid.DisplayLayout.Bands[0].Columns.IndexOf("link") != -1)
                ultraGrid.DisplayLayout.Bands[0].Columns["link"].Hidden = true;

            // For example, with ShortDatePattern "dd.MM.yyyy" and ShortTimePattern "H:mm",
            // DateTime columns use "dd.MM.yyyy H:mm".
            var format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " +
                         CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            foreach (var ugc in ultraGrid.DisplayLayout.Bands[0].Columns)
            {
                if (ugc.DataType.ToString().Equals("System.DateTime"))
                    ugc.Format = format;
            }
        }

        private void bwSign_DoWork(object sender, DoWorkEventArgs e)
        {
            // e.Result points at r from the start, so each early return reports failure with the
            // message put in r.E.
            var r = new SignDocumentResult();
            try
            {
                r.S = false;
                var cs = e.Argument as CryptoSettings;
                e.Result = r;
                if ((cs == null) || Misc.IsStringEmpty(cs.CertID))
                {
                    ClientLogger.Error("Не задан идентификатор ключа.");
                    r.E = "Не задан идентификатор ключа.";
                    return;
                }

                // links and signings are parallel arrays with one slot per row of table 1, in row
                // order.
                var count = m_signInfoDataSet.Tables[1].Rows.Count;
                var links = new string[count];
                var signings = new string[count];

                int i;
                // In primary mode, each row's file is loaded from the path at the same index and
                // signed through CalcURL. The first load or signing failure ends the whole batch,
                // and nothing is sent to the service.
                if (m_isPrimary)
                {
                    for (i = 0; i < count; i++)
                    {
                        links[i] = m_signInfoDataSet.Tables[1].Rows[i]["link"].ToString();
                        var primaryResult = DocumentList.LoadPrimaryDocument(m_primaryPaths[i]);
                        if (!primaryResult.S)
                        {
                            r.E = primaryResult.U;
                            return;
                        }

                        var primaryFile = ((ServerQueryResult) primaryResult).D as string;
                        var signing = CalcURL("file:///" + primaryFile, cs.CertID);
                        if (Misc.IsStringEmpty(signing))
                        {
                            r.E = "Ошибка подписания первичного документа";
                            return;
                        }

                        signings[i] = signing;
                    }
                }
                else
                {
                    // In ordinary mode, the "text" column of each row is signed; an empty
                    // signature stops the batch before anything is submitted.
                    for (i = 0; i < count; i++)
                    {
                        links[i] = m_signInfoDataSet.Tables[1].Rows[i]["link"].ToString();
                        signings[i] = CPGetSignature(m_signInfoDataSet.Tables[1].Rows[i]["text"].ToString(), cs.CertID,
                            cs.Provider);
                        if (string.IsNullOrEmpty(signings[i]))
                        {
                            ClientLogger.Debug("Процедура формирования ЭЦП вернула пустую строку.");
                            r.E = "Процедура формирования ЭЦП вернула пустую строку.";
                            return;
                        }
                    }
                }

                // The service is reached only after every row has a signature, so signatures are
                // submitted as one set.
                var res = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!res.S)
                {
                    r.E = res.U;
                    return;
                }

                // The service result replaces r, and e.Result is updated so the completion handler
                // sees the server's answer.
                r = res.Service.SetSignatures(SmartClientSettings.ConnectionString, m_documentCode, links, signings);
                e.Result = r;
                if (!r.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при подписании документа {0}", r.E));
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка подписания документа", ex);
                // If the exception came before r was replaced, e.Result still holds this r, so the
                // message reaches the completion handler as a failure.
                r.E = ex.Message;
            }
        }

        private void bwSign_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_statusmanager.ShowProgress = false;
            // Re-enabled before any result check, so the button is usable again after every
            // outcome.
            ubSign.Enabled = true;
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            var r = e.Result as SignDocumentResult;
            if (r == null)
            {
                ClientLogger.Error("Возвращен пустой результат подписывания");
                MessageBox.Show("Ошибки подписи документа");
                return;
            }

            if (!r.S)
            {
                var s = string.Format("Ошибка установки ЭЦП на сервере: {0}", r.E);
                ClientLogger.Error(s);
                MessageBox.Show(s, "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // H carries the packed HTML report; when it is null an empty page is shown.
            var html = r.H == null ? "" : Misc.UnPackData<string>(r.H);
            var formPrint = new FormPrint(html);
            formPrint.Text = "Установка ЭЦП";
            formPrint.ShowDialog();
            ClientLogger.Debug("Документ успешно подписан");
            // Set before the reload so that the caller sees the signing even if the reload fails.
            m_hasSigned = true;
            LoadSignInfo();
        }

        private static void bwGetSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            var res = CryptoSettings.GetCryptoSettings();
            if (!res.S)
                ClientLogger.Error(
                    "Не удалось получить крипто-настройки: алгоритм подписывания, идентификатор ключа. " + res.L);
            e.Result = res;
        }

        private void bwGetSettings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_statusmanager.ShowProgress = false;
            var r = e.Result as ServerResult;
            if (CommonUtils.ShowErrMsg(r, "Не удалось получить крипто-настройки. "))
            {
                // ubSign_Click disabled the button, so it has to be enabled again when the
                // settings cannot be read.
                ubSign.Enabled = true;
                return;
            }

            var cs = (CryptoSettings) ((ServerQueryResult) r).D;
            // If the user picks no certificate, the key id stays empty and bwSign_DoWork rejects
            // it with a message.
            if (Misc.IsStringEmpty(cs.CertID))
                cs.CertID = SelectCertificate("");
            ClientLogger.Debug("настройки получены. Подписываем документ");
            Utils.StartToWork(bwSign_DoWork, bwSign_RunWorkerCompleted, cs);
            m_statusmanager.ShowProgress = true;
            m_statusmanager.StartProgress("Установка ЭЦП", false);
        }

        #endregion

        #region event

        private void ubSign_Click(object sender, EventArgs e)
        {
            m_statusmanager.ShowProgress = true;
            Utils.StartToWork(bwGetSettings_DoWork, bwGetSettings_RunWorkerCompleted, null);
            // The button stays disabled until the settings step fails or the signing job
            // completes, so the chain cannot be started twice.
            ubSign.Enabled = false;
            m_statusmanager.StartProgress("Получение крипто-настроек для подписи документа", false);
        }

        private void ubExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FormCrypto_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveBounds();
        }

        #endregion
    }
}
