/*
 * Forwards the selected links, the document list and the list form to
 * PluginFunctions.DeleteLocalDocuments and returns its result to the caller.
 */
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.DocumentClasses;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Функциональная заглушка для удаления локальных документов.
    /// </summary>
    [CallParameters("ACTIVE_LINKS, DOC_LIST, FORM")]
    public class DeleteLocalDocuments: IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 3);

            // The indexes follow the attribute's order. The links go through an as cast and become
            // null if they are not a string, while the list and form casts throw on a wrong type.
            return PluginFunctions.DeleteLocalDocuments(
                callParameters[0] as string,
                (DocumentList)callParameters[1],
                (FormDocList)callParameters[2]);
        }

        #endregion
    }
}
