/*
 * Adds a row to a multi-row table of the document at the current coordinate, or warns the user
 * when no table position is selected.
 */
using System.Windows.Forms;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Добавление строки в многорядную таблицу
    /// </summary>
    [CallParameters("DOCUMENT, CUR_COORD")]
    public class AddLine : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);
            IDataCoordinates coord = callParameters[1] as IDataCoordinates;
            if (coord == null || coord.IsEmpty())
            {
                MessageBox.Show("Выберите таблицу для добавления ряда", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            ((IMultiRow)callParameters[0]).AddRow(coord);
            return null;
        }
    }
}
