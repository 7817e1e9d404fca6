/*
 * Passes the ARGS array to the document's bStringfDS method and returns null.
 */
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.DocumentClasses;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("ARGS, DOCUMENT")]
    public class bStringfDS: IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);

            // The document is cast directly, while ARGS uses an as cast and reaches the method as
            // null when it is not a string array.
            Document doc = (Document)callParameters[1];
            doc.bStringfDS(callParameters[0] as string[]);

            return null;
        }

        #endregion
    }
}
