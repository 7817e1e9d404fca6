/*
 * Changes the operation referenced at the current row by calling OperationTree.ChangeOperation,
 * and shows an error if that call returns false.
 */
using System.Windows.Forms;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("DOCUMENT, ARGS, CUR_COORD")]
    public class OperationTreeChange : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 3);

            IDocument document = (IDocument)callParameters[0];
            string[] _operAlias = callParameters[1] as string[];
            IDataCoordinates coord = (IDataCoordinates)callParameters[2];
            // Without ARGS, the target coordinate uses alias "2" and field "OPER". With ARGS such
            // as {"3", "OP"}, the schema resolves "3" and the field becomes "OP".
            IDataCoordinates operCoords = _operAlias == null ? coord.SmartCopy(document.Schema.ResolveAlias("2"), "OPER") :
                                          coord.SmartCopy(document.Schema.ResolveAlias(_operAlias[0]), _operAlias[1]);

            if (!OperationTree.ChangeOperation(document, operCoords))
            {
                MessageBox.Show("Ошибка изменения операции", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return null;
        }
    }
}
