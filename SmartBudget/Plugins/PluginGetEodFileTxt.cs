/*
 * Writes an EOD file for the selected documents of a schema. It splits the active links and
 * refuses an empty or local-only selection, then calls PluginEod.SaveFile with the schema's
 * ObjectCode and the rejoined links.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System;
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("DOC_SCHEMA, ACTIVE_LINKS")]
    public class GetEodFileTxt : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);
            IDocumentSchema ds = (IDocumentSchema)callParameters[0];
            string sActiveLinks = callParameters[1] as string;

            string[] links = null;
            // Splitting on commas without trimming keeps each piece as given, and joining with the
            // same separator later rebuilds the input: "12,15" becomes ["12","15"] and then
            // "12,15" again.
            if (!LanvoNo.SmartBudget.WelraLor.Misc.IsStringEmpty(sActiveLinks))
                links = sActiveLinks.Split(new char[] { ',' });

            if (links == null)
            {
                MessageBox.Show("Выберите документы", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            // As the warning text says, negative links stand for documents saved only locally, and
            // these must be saved to the server first.
            if (Utils.HasNegativeLinks(links) == true)
            {
                MessageBox.Show("Предварительно сохраните локальные документы на сервер", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            new PluginEod().SaveFile(ds.ObjectCode, string.Join(",", links), 1);
            return null;
        }
    }
}
