using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Плагин сохранения созданного документа
    /// </summary>
    [CallParameters("ARGS, DOCUMENT, FORM")]
    public class AddDocSave : IPluginInterface
    {
        /// <summary>
        /// Логика плагина
        /// </summary>
        /// <param name="callParameters">параметры вызова</param>
        /// <returns>результат выполнения</returns>
        public object Execute(object[] callParameters)
        {
            // The declared order "ARGS, DOCUMENT, FORM" fixes the indexes: [0] is the argument
            // array, [1] the document and [2] the form.
            PluginUtils.CheckCallParameters(callParameters, 3);

            // The form goes through "as", so a value of another type arrives as null. The document
            // and argument casts throw on a wrong type instead.
            return PluginFunctions.AddDocSave(callParameters[2] as FormDocument, (Document)callParameters[1], (object[])callParameters[0]);
        }


    }
}
