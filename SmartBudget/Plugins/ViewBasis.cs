/*
 * Opens the basis dialog for a document, taking the basis index from the first ARGS entry.
 */
using System.Windows.Forms;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("DOCUMENT, ARGS")]
    public class ViewBasis : IPluginInterface
    {
        /// <summary>
        /// Просмотр оснований выбранного документа
        /// </summary>
        /// <param name="callParameters"></param>
        /// <returns></returns>
        public object Execute(object[] callParameters)
        {
            // проверяем параметры вызова
            PluginUtils.CheckCallParameters(callParameters, 2);
            IDocument document = (IDocument)callParameters[0];
            ClientLogger.Debug("Просмотр оснований " + document.Schema.ObjectCode);
            // A string[] ARGS passes this as object[] cast through array covariance, and is then
            // checked the same way as the call parameters.
            object[] opt = callParameters[1] as object[];
            PluginUtils.CheckCallParameters(opt, 1);
            // The entry is parsed as an integer, so "2" gives index 2 and a non-numeric entry
            // throws FormatException.
            int basisIndex = int.Parse(opt[0].ToString());

            FormBasis formBasis = new FormBasis(document, basisIndex);
            formBasis.ShowDialog();

            return null;
        }
    }
}
