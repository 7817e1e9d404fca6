/*
 * Reloads documents from the server for whichever form invoked it. A FormNavigator gets
 * UpdateFromServer; anything else is cast to FormDocList and gets LoadDocumentListFromServer.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("FORM")]
    public class GetServerDocumentsList : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            if (callParameters[0] is FormNavigator)
            {
                ((FormNavigator)callParameters[0]).UpdateFromServer();
                return null;
            }
            // A form of neither type makes this cast throw InvalidCastException.
            FormDocList formList = (FormDocList)callParameters[0];
            formList.LoadDocumentListFromServer();
            return null;
        }
    }
}
