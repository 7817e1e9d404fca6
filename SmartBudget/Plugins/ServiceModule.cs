/*
 * Hands the schema, tool code, selected links and argument array to PluginFunctions.ServiceModule
 * and returns its result.
 */
using LanvoNo.SmartBudget.KSBase;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.Forms;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Класс для служебных документов.
    /// </summary>
    [CallParameters("DOC_SCHEMA, TOOL_CODE, ACTIVE_LINKS, ARGS")]
    public class ServiceModule: IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 4);

            // The four indexes follow DOC_SCHEMA, TOOL_CODE, ACTIVE_LINKS, ARGS. Every parameter
            // except the schema uses an as cast and becomes null on a type mismatch.
            return PluginFunctions.ServiceModule(
                (DocumentSchema)callParameters[0],
                callParameters[1] as string,
                callParameters[2] as string,
                callParameters[3] as string[]);
        }
    }
}
