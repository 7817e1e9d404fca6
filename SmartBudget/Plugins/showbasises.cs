/*
 * Runs the same code as ViewBasis by creating a new ViewBasis and passing it the unchanged
 * parameter array, so both expect DOCUMENT then ARGS.
 */
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("DOCUMENT, ARGS")]
    public class showbasises : IPluginInterface
    {
        /// <summary>
        /// Просмотр оснований выбранного документа
        /// </summary>
        /// <param name="callParameters"></param>
        /// <returns></returns>
        public object Execute(object[] callParameters)
        {
            return new ViewBasis().Execute(callParameters);
        }
    }
}
