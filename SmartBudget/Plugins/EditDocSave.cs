/*
 * Forwards a document edit to PluginFunctions.EditDocSave after checking for three call
 * parameters, and returns that call's result.
 */
using System.Windows.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Плагин редактирования  документа.
    /// </summary>
    [CallParameters("ARGS, DOCUMENT, FORM")]
    public class EditDocSave : IPluginInterface
    {
        /// <summary>
        /// Логика плагина.
        /// </summary>
        /// <param name="callParameters">параметры вызова.</param>
        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 3);

            // Parameters arrive in the declared order ARGS, DOCUMENT, FORM and are passed
            // reversed; the form is cast with as, so a wrong type yields null, while the other two
            // casts throw.
            return PluginFunctions.EditDocSave(callParameters[2] as FormDocument, (Document)callParameters[1], (object[])callParameters[0]);
        }
    }
}
