/*
 * Copies the documents named in a comma-separated string through the list form's CopyToDraftAsync.
 * The form parameter is cast, so it must be a FormDocList.
 */
using System;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Класс копирования документов в текущую группу документов.
    /// </summary>
    [CallParameters("ACTIVE_LINKS, FORM")]
    public class CopyToDraft : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);

            string documents = callParameters[0] as string;
            string[] docs = null; 
            // An empty string leaves docs null and ends with a message. Otherwise "12,15" splits
            // into {"12", "15"}, which is passed on with false as the second argument.
            if(!Misc.IsStringEmpty(documents))
                docs = documents.Split(',');
            if (docs == null)
            {
                MessageBox.Show("Выберите документы для копирования", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            ((FormDocList)callParameters[1]).CopyToDraftAsync(docs,false);

            return null;
        }

        #endregion
    }
}
