/*
 * Prints either grid lines or documents, depending on the document code. Codes starting with
 * "dictionary" in any case send the checked grid lines to Excel through
 * FormDocList.PrintLinesToExcel. Any other code needs documents saved on the server. The service
 * is asked for the document type, and its answer chooses between a FormReport over the joined
 * links and a ReportClass built on a new FormNewReport. The grid's checks are cleared after a
 * successful dictionary print and after either report branch runs, while failures end in a message
 * box with null returned.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System;
    using System.Windows.Forms;
    using global::KSCommon.Services;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;
    using LanvoNo.SmartBudget.KSCommon;
    using LanvoNo.SmartBudget.WelraLor;
    using LanvoNo.SmartBudget.Service;

    /// <summary>
    /// Печать документа.
    /// </summary>
    [CallParameters("CODE, ACTIVE_LINKS, GRID, FORM")]
    public class PrintDocument : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 4);

            // A missing or non-string code is rejected before anything else, since the code drives
            // both the branch choice and the server lookup.
            string sCode = callParameters[0] as string;
            if (Misc.IsStringEmpty(sCode) == true)
            {
                MessageBox.Show("Неверные параметры вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            string sActiveLinks = callParameters[1] as string;
            string[] links = null;
            if (!Misc.IsStringEmpty(sActiveLinks))
            {
                links = sActiveLinks.Split(new char[] { ',' });
            }

            // This branch runs outside the try block, so exceptions thrown here are not caught by
            // the handlers below; with no links it returns null without any message.
            if (sCode.StartsWith("dictionary", StringComparison.InvariantCultureIgnoreCase))
            {
                ClientLogger.Debug("Печатаем записи грида");
                if (links != null && links.Length > 0)
                {
                    FormDocList formDocs = (FormDocList)callParameters[3];
                    if (formDocs.PrintLinesToExcel(links) == false)
                    {
                        MessageBox.Show("Ошибка печати", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        Infragistics.Win.UltraWinGrid.UltraGrid ugrid = (Infragistics.Win.UltraWinGrid.UltraGrid)callParameters[2];
                        GridUtilities.SetAllChecks(ugrid, false);
                    }
                }
                return null;
            }
            try
            {
                // This check and the negative-link check both run before the service is contacted,
                // so a local-only selection never reaches the server.
                if (Misc.IsStringEmpty(links) == true)
                {
                    MessageBox.Show("Выберите документы для печати.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }

                if (Utils.HasNegativeLinks(links) == true)
                {
                    ClientLogger.Warn(String.Format("Попытка напечатать локальный документ {0}", string.Join(",", links)));
                    MessageBox.Show("Для печати, документ(ы) необходимо сохранить на сервер.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }          
                
                ServerGetResult result = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                // A true result from ShowErrMsg ends the call, both here and after GetDocType.
                if (CommonUtils.ShowErrMsg(result, "Ошибка печати документа. "))
                {
                    return null;
                }

                ServerResult docTypeResult = result.Service.GetDocType(sCode, SmartClientSettings.ConnectionString);
                if (CommonUtils.ShowErrMsg(docTypeResult, "Ошибка печати документа. "))
                {
                    ClientLogger.Error(string.Format("Ошибка на сервисе при получении типа документа.{0}", docTypeResult.L));
                    return null;
                }

                // The hard cast to ServerQueryResult throws InvalidCastException on any other
                // result type, which the general handler reports; a null or non-string-array D
                // selects the FormReport branch.
                string[] codeDoc = ((ServerQueryResult)docTypeResult).D as string[];

                if (codeDoc == null)
                {
                    FormReport f = new FormReport(string.Join(",", links), "", sCode);
                    // The form is shown only when its correct flag is set, but the grid checks
                    // below are cleared either way.
                    if (f.correct == true)
                    {
                        f.ShowDialog();
                    }
                }
                else
                {
                    if (codeDoc[0] == null)
                    {
                        ClientLogger.Error("Не удалось получить код отчета соответствующего документу:" + sCode);
                        MessageBox.Show("Не удалось получить код отчета соответствующего документу");
                        return null;
                    }

                    FormNewReport formNewReport = new FormNewReport();
                    // Indexes 0 and 2 are read, so codeDoc needs at least three elements; a
                    // two-element array throws IndexOutOfRangeException, which is caught below as
                    // a generic printing error.
                    ReportClass report = new ReportClass(formNewReport, "null", codeDoc[0], codeDoc[2], "excel");
                    // The toolbar, the report controls and then Draw are called in this order on
                    // the same ReportClass.
                    report.getToolBar();
                    report.getReportControls();
                    report.Draw();
                }

                Infragistics.Win.UltraWinGrid.UltraGrid ugrid = (Infragistics.Win.UltraWinGrid.UltraGrid)callParameters[2];
                GridUtilities.SetAllChecks(ugrid, false);
            }
            catch (System.Net.WebException wex)
            {
                // WebException is caught before the general Exception so that the message can
                // include the text from ServiceWrapper.GetWebExceptionMessage.
                ClientLogger.Error("Ошибка при печати документа", wex);
                MessageBox.Show(String.Format("Ошибка печати документа. {0}", ServiceWrapper.GetWebExceptionMessage(wex)), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка при печати документа", e);
                MessageBox.Show("Ошибка печати документа.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }
    }
}
