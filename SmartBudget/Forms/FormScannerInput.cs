/*
 * Reads payment orders from the PaymentScanner library one at a time, buffers them and hands the
 * batch to FormEDE as a temporary pipe-delimited file. On load the form starts the library in the
 * background and enables scanning only after that finishes. Each scan returns XML that
 * CreateFromXml and ParseDocument turn into an EdeData, one field at a time, through
 * SetByFieldNum. Scanned items collect in m_scannedBuffer, whose count drives the status bar text
 * and the apply button. Applying serializes the buffer with EdeData.GetEdeStr, writes it in
 * windows-1251 to a .PPA file and shows FormEDE modally, then deletes the file and empties the
 * buffer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinStatusBar;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Forms
{
    public class FormScannerInput : BoundsStorableForm
    {
        /// <summary>
        /// Content of the last file passed to FormEDE; applyButton_Click compares the next batch
        /// against it to warn before the same batch is accepted twice. Empty means nothing has been
        /// applied yet, so no warning is possible.
        /// </summary>
        private string m_lastScannedData = "";

        /// <summary> Буфер со считанными документами</summary>
        private readonly System.Collections.Generic.List<EdeData> m_scannedBuffer = new System.Collections.Generic.List<EdeData>();

        /// <summary>
        /// Drives the progress display on statusBar during library initialization.
        /// </summary>
        private readonly StatusBarManager m_statusmanager;
        /// <summary>
        /// Passed through unchanged to FormEDE when a batch is applied.
        /// </summary>
        private readonly DocumentList m_docList;

        private IContainer components;
        private UltraButton versionButton;
        private UltraButton inputButton;
        private UltraButton exitButton;
        private UltraTextEditor outputText;
        private UltraStatusBar statusBar;
        private OpenFileDialog openFileDialog;
        private UltraButton clearButton;
        private UltraLabel ultraLabel1;
        private UltraButton applyButton;

        public FormScannerInput(DocumentList list)
        {
            // The designer controls must exist before statusBar can be wrapped, so
            // InitializeComponent runs first.
            InitializeComponent();
            m_docList = list;
            m_statusmanager = new StatusBarManager(statusBar);
        }

        /// <summary>
        /// Restores saved bounds and shows a zero count with applying disabled. It then starts a
        /// progress indicator and hands library loading to Utils.StartToWork with its work and
        /// completion handlers. The scan and version buttons stay disabled until
        /// bwInitAps_RunWorkerCompleted runs.
        /// </summary>
        private void FormScannerInput_Load(object sender, EventArgs e)
        {
            LoadBounds();
            SetApplyCount(0);
            m_statusmanager.StartProgress("Инициализация", true);
            m_statusmanager.ShowProgress = true;
            Utils.StartToWork(bwInitAps_DoWork, bwInitAps_RunWorkerCompleted, null);
        }

        /// <summary>
        /// Loads the reader library from the configured path and stores its return code in
        /// e.Result. Failures are logged and mapped to -2 when the file is missing and to -1 for
        /// any other exception, so the completion handler always receives a number.
        /// </summary>
        private static void bwInitAps_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = PaymentScanner.LoadScannerLibrary(SmartClientSettings.ReaderDllPath);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка инициализации АПС", ex);
                e.Result = ex is System.IO.FileNotFoundException ? -2L : -1L;
            }
        }

        private void bwInitAps_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Stops the progress display and enables the version and scan buttons whatever the
            // result. The code is then logged with its message from GetErrorMessage, and only 0
            // counts as success: a missing library gives -2 and an error line.
            m_statusmanager.ShowProgress = false;
            versionButton.Enabled = inputButton.Enabled = true;
            // e.Result is unboxed as long, matching the -1L and -2L set in the catch block.
            var result = (long)e.Result;
            var initMessage = result == 0 ? "Инициализация" : "Ошибка инициализации";
            outputText.Text += string.Format("{0}: {1}\r\n",
                                             initMessage,
                                             PaymentScanner.GetErrorMessage((int)result));
        }

        private void versionButton_Click(object sender, EventArgs e)
        {
            string output;
            // A non-zero return code is reported through GetErrorMessage instead of the version
            // string.
            int result = PaymentScanner.GetLibVersion(out output);
            output = (result == 0)
                ? string.Format("Версия: {0}", output)
                : string.Format("Ошибка получения версии: {0}", PaymentScanner.GetErrorMessage(result));
            outputText.Text += string.Format("{0}\r\n", output);
        }

        private void exitButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FormScannerInput_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs for every way the form closes, including the exit button: the library is closed
            // before the window bounds are saved.
            PaymentScanner.CloseLibrary();
            SaveBounds();
        }

        private void inputButton_Click(object sender, EventArgs e)
        {
            // Reads one document in two guarded stages. The first gets XML from the device and
            // stops on a non-zero code, empty data or an exception, each reported in the log text.
            // The second parses the XML; only a parsed document is appended to m_scannedBuffer and
            // counted, so a failed scan leaves the buffer untouched.
            string xmlData;
            try
            {
                int ret = PaymentScanner.GetPaymentXMLData(out xmlData);
                if (ret != 0)
                {
                    outputText.Text += string.Format("Ошибка распознования текста: {0}\r\n", PaymentScanner.GetErrorMessage(ret));
                    return;
                }
                if (Misc.IsStringEmpty(xmlData))
                {
                    ClientLogger.Warn("Отсутствуют данные для считывания");
                    outputText.Text += "Не удалось прочитать документ. Отсутствуют данные для считывания.\r\n";
                    return;
                }
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка ввода документа", ex);
                outputText.Text += string.Format("Ошибка ввода документа. {0}\r\n", ex.Message);
                return;
            }

            try
            {
                // Any structural, type or field error from CreateFromXml arrives here as an
                // exception and is reported by the catch below.
                EdeData data = CreateFromXml(xmlData);
                // ReSharper disable ConditionIsAlwaysTrueOrFalse
                if (data == null)
                {
                    ClientLogger.Error(string.Format("Ошибка разбора данных документа [[ {0} ]]", data));
                    return;
                }
                // ReSharper restore ConditionIsAlwaysTrueOrFalse

                var initMessage = string.Format("Данные документа №{0} от {1} считаны.", data.Number, data.Date);
                ClientLogger.Debug(initMessage);
                outputText.Text += string.Format("{0}\r\n", initMessage);

                // Documents accumulate across scans until applyButton_Click accepts them.
                m_scannedBuffer.Add(data);
                SetApplyCount(m_scannedBuffer.Count);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка создания документа", ex);
                outputText.Text += string.Format("Ошибка создания документа. {0}\r\n", ex.Message);
            }
        }

        /// <summary>
        /// Child names beginning with "f" carry a field number after the letter, e.g. "f5" sets
        /// Summa through SetByFieldNum, and a non-numeric remainder makes int.Parse throw. Names
        /// beginning with "t" or "l", and any other children, are skipped.
        /// </summary>
        private static EdeData ParseDocument(XmlNode rootNode)
        {
            var retVal = new EdeData();
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if (node.Name.StartsWith("f"))
                {
                    // A field carrying an ErrStr attribute aborts the whole document; the message
                    // holds the field's Desc attribute and the error text.
                    if (node.Attributes["ErrStr"] != null)
                    {
                        throw new ArgumentException(string.Format("Ошибка в поле [{0}], {1}",
                                                                  node.Attributes["Desc"].Value,
                                                                  node.Attributes["ErrStr"].Value));
                    }
                    string fieldNum = node.Name.Substring(1);
                    SetByFieldNum(retVal, int.Parse(fieldNum), node.InnerText);
                    continue;
                }
                if (node.Name.StartsWith("t"))
                {
                    //table
                    continue;
                }
                if (node.Name.StartsWith("l"))
                {
                    //list
                    continue;
                }
            }
            return retVal;
        }

        private static EdeData CreateFromXml(string xmlData)
        {
            // Rejects empty input, then requires the last top-level node to be an element named
            // Doc, in any letter case, with a DocId attribute whose integer value is 1. Any other
            // shape or type throws ArgumentException before a field is read.
            if (Misc.IsStringEmpty(xmlData)) { throw new ArgumentNullException(""); }
            var doc = new XmlDocument();
            // Without a resolver, XmlDocument does not fetch external DTDs or entities referenced
            // by the scanned XML.
            doc.XmlResolver = null;
            doc.LoadXml(xmlData);

            // LastChild is used so that an XML declaration before the root element is not taken
            // for the root.
            if (doc.LastChild == null
                || !doc.LastChild.Name.Equals("Doc", StringComparison.InvariantCultureIgnoreCase)
                || doc.LastChild.Attributes["DocId"] == null)
            {
                throw new ArgumentException("Неверная структура документа");
            }
            int docId;
            if (!int.TryParse(doc.LastChild.Attributes["DocId"].Value, out docId)
                || docId != 1)
            {
                throw new ArgumentException("Документы данного типа не поддерживаются");
            }
            return ParseDocument(doc.LastChild);
        }

        private static void SetByFieldNum(EdeData data, int fieldNum, string value)
        {
            // Numbers outside 1 to 35 are silently ignored, and a repeated number overwrites the
            // earlier value.
            switch (fieldNum)
            {
                case 1: //Номер документа
                    data.Number = value;
                    break;
                case 2: //Дата документа
                    data.Date = value;
                    break;
                case 3: //Вид платежа
                    string cpt;
                    // Matching is on the trimmed, lower-cased text; unrecognised words fall back
                    // to "0", the same code as "пусто".
                    switch ((value).ToLower().Trim())
                    {
                        case "пусто": cpt = "0"; break;
                        case "почтой": cpt = "1"; break;
                        case "телеграфом": cpt = "2"; break;
                        case "электронно": cpt = "3"; break;
                        case "срочно": cpt = "4"; break;
                        default: cpt = "0"; break;
                    }
                    data.CpayType = cpt;
                    break;
                case 4: //Код ОКУД
                    data.Okud = value;
                    break;
                case 5: //Сумма
                    data.Summa = value;
                    // The comma becomes a dot and the fraction is padded to two digits. Two zeros
                    // are appended and the dot is moved two places right, so the result is the
                    // amount times 100 followed by ".00". Example: "123,5" becomes "123.50", then
                    // "123.5000", then "1235000", then "12350.00".
                    data.Summa = data.Summa.Replace(',', '.').Trim();
                    var indOfPoint = data.Summa.IndexOf('.');
                    if (indOfPoint >= 0)
                    {
                        // Length minus dot index is 2 for "123.5", so one zero is added; "123."
                        // gets two and ends as "12300.00".
                        if ((data.Summa.Length - indOfPoint) < 3)
                        {
                            data.Summa = data.Summa + new string('0', 3 - (data.Summa.Length - indOfPoint));
                        }

                        data.Summa += "00";
                        data.Summa = data.Summa.Remove(indOfPoint, 1);
                        // Removing the dot shifts the digits left by one, so inserting at
                        // indOfPoint + 2 puts the new dot after the two former fractional digits.
                        data.Summa = data.Summa.Insert(indOfPoint + 2, ".");
                    }
                    else
                    {
                        // A whole amount gets the same times-100 form directly, e.g. "100" becomes
                        // "10000.00".
                        data.Summa += "00.00";
                    }

                    break;
                case 6: //Сумма прописью
                    data.SummaStr = value;
                    break;
                case 7: //ИНН плательщика
                    data.InnPayer = value;
                    break;
                case 8: //КПП плательщика
                    data.KppPayer = value;
                    break;
                case 9: //Наименование плательщика
                    data.PayerName = value;
                    break;
                case 10: //Расчетный счет плательщика
                    data.AccountPayerRS = value;
                    break;
                case 11: //Название банка плательщика
                    data.BankNamePayer = value;
                    break;
                case 12: //БИК банка плательщика
                    data.BankBicPayer = value;
                    break;
                case 13: //Кор.счет банка плательщика
                    data.BankAccPayer = value;
                    break;
                case 14: //ИНН получателя
                    data.InnReciever = value;
                    break;
                case 15: //КПП получателя
                    data.KppReciever = value;
                    break;
                case 16: //Наименование получателя
                    data.RecieverName = value;
                    break;
                case 17: //Расчетный счет получателя
                    data.AccountReciever = value;
                    break;
                case 18: //Название банка получателя
                    data.BankNameReciever = value;
                    break;
                case 19: //БИК банка получателя
                    data.BankBicReciever = value;
                    break;
                case 20: //Кор.счет банка получателя
                    data.BankAccReciever = value;
                    break;
                case 21: //Код вида операции
                    data.OpTypeCode = value;
                    break;
                case 22: //Код назначения платежа
                    data.PaymentDestinationCode = value;
                    break;
                case 23: //Код
                    data.Code = value;
                    break;
                case 24: //Срок платежа
                    data.PaymentDeadline = value;
                    break;
                case 25: //Очередность платежа
                    data.PaymentOrder = value;
                    break;
                case 26: //Зарезервированное поле
                    data.ReservedField = value;
                    break;
                case 27: //Назначение платежа
                    data.PaymentDestination = value;
                    break;
                case 28: //Статус плательщика
                    data.Status = value;
                    break;
                case 29: //КБК
                    data.Kbk = value;
                    break;
                case 30: //ОКАТО
                    data.OkatoCode = value;
                    break;
                case 31: //Основание платежа
                    data.IndexPaymentBasis = value;
                    break;
                case 32: //Налоговый период
                    data.IndexTax = value;
                    break;
                case 33: //Номер основания
                    data.IndexNumber = value;
                    break;
                case 34: //Дата основания платежа
                    data.IndexDate = value;
                    break;
                case 35: //Тип платежа
                    data.IndexPaymentType = value;
                    break;
            }// switch (fieldNum)
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            // Clearing raises TextChanged, which disables this button again.
            outputText.Clear();
        }

        private void outputText_TextChanged(object sender, EventArgs e)
        {
            // Clearing is allowed only when the log holds more than one character.
            clearButton.Enabled = outputText.Text.Length > 1;
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            // Serializes the whole buffer and asks for confirmation when the result equals the
            // previously applied file. It then writes the text to a temporary .PPA file and shows
            // FormEDE on it modally. An exception before the buffer is cleared is logged and
            // leaves the documents for another attempt.
            if (m_scannedBuffer.Count == 0)
            {
                outputText.Text += "Нет документов для приема. \r\n";
                return;
            }
            try
            {
                var docFile = EdeData.GetEdeStr(m_scannedBuffer.ToArray());
                // The comparison is on the full serialized text, so the warning appears only when
                // the same documents in the same order are applied again.
                if (!Misc.IsStringEmpty(m_lastScannedData) && m_lastScannedData == docFile)
                {
                    if (MessageBox.Show("Этот документ уже был отсканирован.\r\n" +
                                        " Вы действительно хотите продолжить?",
                                        "Внимание",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return;
                    }
                }
                // Stored before writing, so the next attempt warns even if this one fails after
                // this point.
                m_lastScannedData = docFile;
                // GetTempFileName creates an empty .tmp file; it is deleted and only its name is
                // reused with the PPA extension.
                string fileName = Path.GetTempFileName();
                File.Delete(fileName);
                fileName = Path.ChangeExtension(fileName, "PPA");
                Stream fs = File.OpenWrite(fileName);
                // The text is written as windows-1251 bytes, not in the platform default encoding.
                byte[] edeBytes = Encoding.GetEncoding("windows-1251").GetBytes(docFile);
                fs.Write(edeBytes, 0, edeBytes.Length);
                fs.Close();
                var fe = new FormEDE(fileName, m_docList, true);
                fe.ShowDialog();
                // FormEDE is shown modally, so it has finished with the file by this point; only
                // then are the buffer and count reset.
                File.Delete(fileName);
                m_scannedBuffer.Clear();
                SetApplyCount(0);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка создания документа", ex);
                outputText.Text += string.Format("Ошибка создания документа. {0}\r\n", ex.Message);
            }
        }

        private void SetApplyCount(int count)
        {
            // Uses the panel keyed "status" from InitializeComponent; e.g. a count of 2 shows "К
            // приему: 2" and enables applying.
            statusBar.Panels["status"].Text = "К приему: " + count;
            applyButton.Enabled = count > 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the scan, apply, version and clear buttons start disabled, and the
        /// status bar gets panels keyed "status", "progress" and "period".
        /// </summary>
        private void InitializeComponent()
        {
            UltraStatusPanel statusPanel = new UltraStatusPanel();
            UltraStatusPanel progressPanel = new UltraStatusPanel();
            UltraStatusPanel periodPanel = new UltraStatusPanel();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormScannerInput));
            versionButton = new UltraButton();
            inputButton = new UltraButton();
            exitButton = new UltraButton();
            outputText = new UltraTextEditor();
            statusBar = new UltraStatusBar();
            openFileDialog = new OpenFileDialog();
            clearButton = new UltraButton();
            ultraLabel1 = new UltraLabel();
            applyButton = new UltraButton();
            ((ISupportInitialize)outputText).BeginInit();
            SuspendLayout();
            // 
            // versionButton
            // 
            versionButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            versionButton.ButtonStyle = UIElementButtonStyle.Office2007RibbonButton;
            versionButton.Enabled = false;
            versionButton.Location = new System.Drawing.Point(358, 92);
            versionButton.Name = "versionButton";
            versionButton.Size = new System.Drawing.Size(103, 23);
            versionButton.TabIndex = 1;
            versionButton.Text = "Версия";
            versionButton.Click += versionButton_Click;
            // 
            // inputButton
            // 
            inputButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            inputButton.ButtonStyle = UIElementButtonStyle.Office2007RibbonButton;
            inputButton.Enabled = false;
            inputButton.Location = new System.Drawing.Point(358, 34);
            inputButton.Name = "inputButton";
            inputButton.Size = new System.Drawing.Size(103, 23);
            inputButton.TabIndex = 0;
            inputButton.Text = "Сканировать...";
            inputButton.Click += inputButton_Click;
            // 
            // exitButton
            // 
            exitButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            exitButton.ButtonStyle = UIElementButtonStyle.Office2007RibbonButton;
            exitButton.Location = new System.Drawing.Point(358, 150);
            exitButton.Name = "exitButton";
            exitButton.Size = new System.Drawing.Size(103, 23);
            exitButton.TabIndex = 3;
            exitButton.Text = "Выход";
            exitButton.Click += exitButton_Click;
            // 
            // outputText
            // 
            outputText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            outputText.DisplayStyle = EmbeddableElementDisplayStyle.Office2007;
            outputText.Location = new System.Drawing.Point(12, 34);
            outputText.Multiline = true;
            outputText.Name = "outputText";
            outputText.ReadOnly = true;
            outputText.Scrollbars = ScrollBars.Both;
            outputText.Size = new System.Drawing.Size(340, 307);
            outputText.TabIndex = 4;
            outputText.TextChanged += outputText_TextChanged;
            // 
            // statusBar
            // 
            statusBar.Location = new System.Drawing.Point(0, 347);
            statusBar.Name = "statusBar";
            statusPanel.Key = "status";
            statusPanel.SizingMode = PanelSizingMode.Automatic;
            statusPanel.WrapText = DefaultableBoolean.False;
            progressPanel.Key = "progress";
            progressPanel.ProgressBarInfo.Label = "Кэширование";
            progressPanel.ProgressBarInfo.Maximum = 500;
            progressPanel.ProgressBarInfo.SegmentWidth = 1;
            progressPanel.ProgressBarInfo.Value = 50;
            progressPanel.Style = PanelStyle.Progress;
            progressPanel.Width = 300;
            periodPanel.Key = "period";
            periodPanel.SizingMode = PanelSizingMode.Automatic;
            periodPanel.ToolTipText = "Расчетный период";
            periodPanel.WrapText = DefaultableBoolean.False;
            statusBar.Panels.AddRange(new UltraStatusPanel[] { statusPanel, progressPanel, periodPanel });
            statusBar.Size = new System.Drawing.Size(466, 23);
            statusBar.TabIndex = 9;
            statusBar.Text = "ultraStatusBar1";
            statusBar.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2003;
            // 
            // clearButton
            // 
            clearButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            clearButton.ButtonStyle = UIElementButtonStyle.Office2007RibbonButton;
            clearButton.Enabled = false;
            clearButton.Location = new System.Drawing.Point(358, 121);
            clearButton.Name = "clearButton";
            clearButton.Size = new System.Drawing.Size(103, 23);
            clearButton.TabIndex = 2;
            clearButton.Text = "Очистить";
            clearButton.Click += clearButton_Click;
            // 
            // ultraLabel1
            // 
            ultraLabel1.Location = new System.Drawing.Point(12, 17);
            ultraLabel1.Name = "ultraLabel1";
            ultraLabel1.Size = new System.Drawing.Size(252, 16);
            ultraLabel1.TabIndex = 5;
            ultraLabel1.Text = "Протокол работы";
            // 
            // applyButton
            // 
            applyButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            applyButton.ButtonStyle = UIElementButtonStyle.Office2007RibbonButton;
            applyButton.Enabled = false;
            applyButton.Location = new System.Drawing.Point(358, 63);
            applyButton.Name = "applyButton";
            applyButton.Size = new System.Drawing.Size(103, 23);
            applyButton.TabIndex = 10;
            applyButton.Text = "Принять...";
            applyButton.Click += applyButton_Click;
            // 
            // FormScannerInput
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(466, 370);
            Controls.Add(applyButton);
            Controls.Add(ultraLabel1);
            Controls.Add(clearButton);
            Controls.Add(statusBar);
            Controls.Add(outputText);
            Controls.Add(exitButton);
            Controls.Add(inputButton);
            Controls.Add(versionButton);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MinimumSize = new System.Drawing.Size(400, 240);
            Name = "FormScannerInput";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Ввод платежных поручений через АПС-Ридер";
            Load += FormScannerInput_Load;
            FormClosing += FormScannerInput_FormClosing;
            ((ISupportInitialize)outputText).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }// class FormScannerInput

    /// <summary>
    /// Holds one scanned payment order as strings, filled through SetByFieldNum and turned into
    /// pipe-delimited text by GetEdeStr. Every field starts as an empty string, so unset fields
    /// serialize as empty positions.
    /// </summary>
    public class EdeData
    {
        /// <summary>
        /// Derives values that are not scanned directly: the version from
        /// CommonUtils.GetBksVersion, a payer personal account and five code fields. The account
        /// and codes are taken from PaymentDestination with two regular expressions. GetEdeStr
        /// calls this for each document before writing it.
        /// </summary>
        private void PrepareData()
        {
            m_version = CommonUtils.GetBksVersion();
            // 11-digit runs bounded by non-digits go into ls1 and ls2, and the text before ls1
            // into pref. Example: "Оплата 12345678901 по 98765432109 x" gives pref "Оплата", ls1
            // "12345678901" and ls2 "98765432109". The first group needs a non-digit before its
            // digits, so a run at the very start is not captured.
            var pattern = @"^(?:(?'pref'.*?)\D(?'ls1'\d{11})\D)?(?:.*?\D(?'ls2'\d{11})\D)?.*$";
            var rgx = new System.Text.RegularExpressions.Regex(pattern);
            if (rgx.IsMatch(PaymentDestination))
            {
                System.Text.RegularExpressions.Match m = rgx.Match(PaymentDestination);
                var pref = m.Groups["pref"].Value;
                var s1 = m.Groups["ls1"].Value;
                var s2 = m.Groups["ls2"].Value;
                // ls2 is preferred; ls1 is used only when ls2 is absent or rejected and no account
                // is set yet. A run starting with "02" is never taken.
                if (!Misc.IsStringEmpty(s2) && !s2.StartsWith("02"))
                {
                    AccountPayerLS = s2;
                }
                if (Misc.IsStringEmpty(AccountPayerLS) && !Misc.IsStringEmpty(s1) && !s1.StartsWith("02"))
                {
                    AccountPayerLS = s1;
                }

                // Expects digit runs of exact lengths 3, 4, 7, 3 and 3, then 1 to 20 digits,
                // separated by one to three characters; the lookarounds stop longer numbers from
                // matching in part. Example: " 123 4567 1234567 123 456 7" sets m_vedom "123",
                // m_podrazdel "4567", m_centralStat "1234567", m_rashodType "123" and m_econClass
                // "456".
                pattern = @"(?<!\d)(?'ved'\d{3})(?!\d)(?'razd1'.{1,3}?)";
                pattern += @"(?<!\d)(?'podr'\d{4})(?!\d).{1,3}";
                pattern += @"(?<!\d)(?'cst'\d{7})(?!\d).{1,3}";
                pattern += @"(?<!\d)(?'ras'\d{3})(?!\d).{1,3}";
                pattern += @"(?<!\d)(?'ecc'\d{3})(?!\d)(?'razd2'.{0,3}?)";
                pattern += @"(?<!\d)(?'dop'\d{1,20})(?!\d)";
                // The search runs only on pref, the text before the first captured account, with a
                // space put in front.
                pref = string.Format(" {0}", pref);
                rgx = new System.Text.RegularExpressions.Regex(pattern);
                if (rgx.IsMatch(pref))
                {
                    m = rgx.Match(pref);
                    m_vedom = m.Groups["ved"].Value;
                    m_podrazdel = m.Groups["podr"].Value;
                    m_centralStat = m.Groups["cst"].Value;
                    m_rashodType = m.Groups["ras"].Value;
                    m_econClass = m.Groups["ecc"].Value;
                }
            }
        }

        internal string Number = "";
        internal string Date = "";
        internal string CpayType = "";
        internal string Okud = "";
        internal string Summa = "";
        internal string SummaStr = "";
        internal string InnPayer = "";
        internal string KppPayer = "";
        internal string PayerName = "";
        internal string AccountPayerRS = "";
        /// <summary>
        /// Not set by scanning: PrepareData fills it from PaymentDestination, and GetEdeStr writes
        /// it after the payer name.
        /// </summary>
        private string AccountPayerLS = "";
        internal string BankNamePayer = "";
        internal string BankBicPayer = "";
        internal string BankAccPayer = "";
        internal string InnReciever = "";
        internal string KppReciever = "";
        internal string RecieverName = "";
        internal string AccountReciever = "";
        internal string BankNameReciever = "";
        internal string BankBicReciever = "";
        internal string BankAccReciever = "";
        internal string OpTypeCode = "";
        internal string PaymentDestinationCode = "";
        internal string Code = "";
        internal string PaymentDeadline = "";
        internal string PaymentOrder = "";
        internal string ReservedField = "";
        internal string PaymentDestination = "";
        internal string Status = "";
        internal string Kbk = "";
        internal string OkatoCode = "";
        internal string IndexPaymentBasis = "";
        internal string IndexTax = "";
        internal string IndexNumber = "";
        internal string IndexDate = "";
        internal string IndexPaymentType = "";
        /// <summary>
        /// Captured in PrepareData; GetEdeStr puts the value from the last prepared document into
        /// the header line.
        /// </summary>
        private string m_version = "";

        /// <summary>
        /// These five stay empty unless the second pattern in PrepareData matches; they are written
        /// into the PPST line.
        /// </summary>
        private string m_vedom = "";
        private string m_podrazdel = "";
        private string m_centralStat = "";
        private string m_rashodType = "";
        private string m_econClass = "";

        public static string GetEdeStr(EdeData[] docsData)
        {
            // Writes one header line, then a PP line and a PPST line for each document. Every
            // value is followed by a pipe and empty positions are kept, so a field's place depends
            // on the number of pipes before it. Each call runs PrepareData again on every
            // document, and an empty array yields only the header with an empty version.
            var sb = new StringBuilder("");
            var version = "";
            foreach (EdeData data in docsData)
            {
                data.PrepareData();
                version = data.m_version;

                sb.Append(string.Format("PP|{0}|{1}|{2}|{3}|", data.Number, data.Date,
                                        data.PaymentDestinationCode, data.Summa));
                sb.Append(string.Format("{0}|{1}|||{2}|{3}|", data.InnPayer, data.KppPayer,
                                        data.PayerName, data.AccountPayerLS));
                sb.Append(string.Format("|||{0}|{1}|{2}|||", data.BankAccPayer, data.BankBicPayer, data.BankNamePayer));
                sb.Append(string.Format("{0}|{1}|{2}|||{3}||", data.InnReciever, data.KppReciever,
                                        data.RecieverName, ""));
                // Placeholder {4} puts the receiver's correspondent account between the bank name
                // and the payment deadline, out of argument order.
                sb.Append(string.Format("{0}|{1}||{4}|{2}|{3}|", data.BankBicReciever, data.BankNameReciever,
                                        data.PaymentDeadline, data.PaymentOrder, data.BankAccReciever));
                sb.Append(string.Format("{0}|{1}||{2}|{3}|{4}|", data.PaymentDestination, 0,
                                        data.Kbk, data.OkatoCode, data.IndexPaymentBasis));
                sb.Append(string.Format("{0}|{1}|{2}|{3}|{4}|\r\n", data.IndexTax, data.IndexNumber,
                                        data.IndexDate, data.IndexPaymentType, ""));
                // The PPST line repeats Summa and carries the five codes found by PrepareData.
                sb.Append(string.Format("PPST|{0}|{1}|{2}|{3}|{4}||||||||{5}||\r\n",
                                         data.m_vedom,data.m_podrazdel,data.m_centralStat,data.m_rashodType,
                                         data.m_econClass, data.Summa));
            }
            // The header is added in front after the loop because the version is known only once a
            // document has been prepared.
            return string.Format("FK|2007.07|Smart-Бюджет|{0}||\r\n", version) + sb;
        }
    }
}
