/*
 * Builds a document schema from the first ARGS entry, loads it with a progress display and creates
 * a new document with no list. The document is shown modally in a 320 by 250 form with a fixed
 * dialog border and no maximize box.
 */
using LanvoNo.SmartBudget.KSBase;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.Forms;
using System.Drawing;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("ARGS")]
    public class Form_doc : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 1);

            string[] args = (string[])callParameters[0];

            DocumentSchema ds = new DocumentSchema(args[0]);

            ObjectManager om = ObjectManager.PrepareManager(ds);
            
            // Loading runs before the document is created, so the document is built on a loaded
            // schema.
            om.LoadWithProgress();
            Document doc = new Document(ds,"0",null);

            FormDocument form = new FormDocument(doc,true);
            form.Size = new Size(320, 250);
            form.MaximizeBox = false;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.ShowDialog();
                
            return null;
        }
    }
}
