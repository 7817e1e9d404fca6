/*
 * Shows the reasons information for the selected links by passing the ACTIVE_LINKS value to
 * BreakReasons.Show.
 */
using System.Windows.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Classes;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Класс для отображения справки о причинах заполнения.
    /// </summary>
    [CallParameters("ACTIVE_LINKS")]
    public class ViewBreakReason : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 1);            
            // A links value that is not a string reaches Show as null through the as cast.
            BreakReasons.Show(callParameters[0] as string);
            return null;
        }

        #endregion
    }
}
