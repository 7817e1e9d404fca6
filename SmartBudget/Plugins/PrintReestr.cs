/*
 * Prints the registry for the selected links by forwarding them and the document schema to
 * PluginFunctions.PrintReestr, and returns its result.
 */
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.DocumentClasses;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Печать реестра
    /// </summary>
    [CallParameters("ACTIVE_LINKS, DOC_SCHEMA")]
    public class PrintReestr : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);

            // The schema cast throws on a wrong type, while the links become null instead.
            return PluginFunctions.PrintReestr(
                callParameters[0] as string,
                (DocumentSchema)callParameters[1]);
        }

        #endregion
    }
}
