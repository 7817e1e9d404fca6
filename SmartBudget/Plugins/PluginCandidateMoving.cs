/*
 * Validates a Document and a two-element string array, then hands both strings, in order, to
 * Document.MoveCandidates. Anything other than exactly two strings is logged and reported to the
 * user instead.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("DOCUMENT, ARGS")]
    public class MoveCandidates : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);
            Document document = (Document)callParameters[0];
            string[] arguments = callParameters[1] as string[];

            // A second parameter that is not a string array becomes null through the as cast, so
            // it lands in this branch along with a wrong count such as one or three strings.
            if (arguments == null || arguments.Length != 2)
            {
                ClientLogger.Error("Некорректные аргументы вызова модуля (arguments == null && arguments.Length != 2)");
                MessageBox.Show("Некорректные аргументы вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            document.MoveCandidates(arguments[0], arguments[1]);
            return null;
        }
    }
}
