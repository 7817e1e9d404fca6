/*
 * For each file name the confirmed dialog returns, creates one document in the given list. Each
 * document gets that file name, the dialog's shared comment and the current time, is saved locally
 * and is then added to the list. Nothing is created when the dialog is not confirmed.
 */
using System;
using System.Windows.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.Classes;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Класс добавления группы первичных документов.
    /// </summary>
    [CallParameters("DOC_LIST")]
    public class AddMultiPrimary : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 1);
            FormMultiPrimary form = new FormMultiPrimary();            
            if (form.ShowDialog() == DialogResult.OK)
            {
                DocumentList list = (DocumentList)callParameters[0];
                IDocumentSchema primarySchema;
                // The list's own schema is reused when it is already a PrimaryDocumentSchema.
                // Otherwise a new one is created and loaded, and loading is skipped if
                // PrepareManager returns null.
                if (list.Schema is PrimaryDocumentSchema)
                {
                    primarySchema = list.Schema;
                }
                else
                {
                    primarySchema = new PrimaryDocumentSchema();
                    ObjectManager loading = ObjectManager.PrepareManager((ILoadResult)primarySchema);
                    if (loading != null)
                        loading.LoadWithProgress();
                }

                // One coordinate object serves every write; only its Field is switched before each
                // SetValue, so the table resolved from alias "1" stays the same.
                DataCoordinates coord = new DataCoordinates(primarySchema.ResolveAlias("1"),"");
                foreach (string fileName in form.FileNames)
                {
                    Document doc = new Document(primarySchema, "0", list);
                    coord.Field = "filename";
                    doc.SetValue(coord, fileName);
                    coord.Field = "note";
                    doc.SetValue(coord, form.Comment);
                    coord.Field = "date";
                    doc.SetValue(coord, DateTime.Now);
                    doc.SaveToLocal();
                    doc.AddToList();
                }
            }
            form.Dispose();
            return null;
        }

        #endregion
    }
}
