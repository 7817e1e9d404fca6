/*
 * Opens the scanner input dialog for the given document list and waits for it to close. The
 * dialog's result is not examined, and the plugin returns null.
 */
using System.Windows.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Settings;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Класс добавления первичных документов, сосканированных со сканера.
    /// </summary>
    [CallParameters("DOC_LIST")]
    public class ScannerInput : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 1);
            FormScannerInput scannerForm = new FormScannerInput((DocumentList)callParameters[0]);
            scannerForm.ShowDialog();            
            // The form is disposed after ShowDialog returns because a modal form is only hidden,
            // not disposed, when it closes.
            scannerForm.Dispose();
            return null;
        }

        #endregion
    }
}
