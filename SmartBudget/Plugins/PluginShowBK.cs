/*
 * Forwards the document, argument strings and current coordinates to PluginFunctions.ShowBK; the
 * last two are read with as, so wrong types arrive as null.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("DOCUMENT, ARGS, CUR_COORD")]
    public class ShowBK : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 3);
            return PluginFunctions.ShowBK((IDocument)callParameters[0], callParameters[1] as string[], callParameters[2] as IDataCoordinates);
        }
    }
}
