/*
 * Reads the operation text at coordinates derived from the current row and opens the operation
 * tree dialog for it. An empty text warns that the row has no operation, while a null text is
 * logged as an error and reported as bad input.
 */
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.Forms;
using System.Windows.Forms;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("DOCUMENT, ARGS, CUR_COORD")]
    public class ViewOperationTree : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            //Проверяем параметры вызова:
            PluginUtils.CheckCallParameters(callParameters, 3);
            IDocument document = (IDocument)callParameters[0];
            // берем координаты:
            string[] _operAlias = callParameters[1] as string[];
            IDataCoordinates coord = (IDataCoordinates)callParameters[2];
            // The defaults are alias "2" and field "OPER". With ARGS {"3", "OP"}, the schema
            // resolves "3" and the field becomes "OP".
            IDataCoordinates operCoords = _operAlias == null ? coord.SmartCopy(document.Schema.ResolveAlias("2"), "OPER") :
                                          coord.SmartCopy(document.Schema.ResolveAlias(_operAlias[0]), _operAlias[1]);

            string operation = document.GetText(operCoords);
            // The empty-string check comes first. A null text fails it and is caught by the
            // separate null check below, which logs at error level.
            if (operation == "")
            {
                ClientLogger.Debug("Операция по выбранной строке отсутствует");
                MessageBox.Show("Операция по выбранной строке отсутствует", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            if (operation == null)
            {
                ClientLogger.Error("Операция по выбранной строке отсутствует");
                MessageBox.Show("Некорректные данные вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            FormOperationTree formOpTree = new FormOperationTree(operation);
            formOpTree.ShowDialog();

            return null;
        }
    }
}
