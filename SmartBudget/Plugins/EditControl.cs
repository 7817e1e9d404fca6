/*
 * Runs an edit command on a tree control, with the first ARGS entry choosing cut, copy, paste,
 * delete, a new node or edit mode. A current control that is not an UltraTree, or an unknown
 * command, does nothing.
 */
using Infragistics.Win.UltraWinTree;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("CUR_CONTROL, ARGS")]
    public class EditControl : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);

            UltraTree tree = callParameters[0] as UltraTree;
            if (tree == null)
                return null;

            // Only the first ARGS entry is read; any further entries are ignored.
            string action = ((string[])callParameters[1])[0];
            UltraTreeNode node;
            switch (action)
            {
                case "cut":
                    tree.CutSelectedNodes();
                    break;
                case "copy":
                    tree.CopySelectedNodes();
                    break;
                case "paste":
                    tree.PasteNodes();
                    break;
                case "delete":
                    tree.PerformAction(UltraTreeAction.DeleteSelectedNodes, false, false);
                    break;
                case "new":
                    // A new node is created only when the tree allows paste. It is added as a
                    // child of the first selected node, or at the root when nothing is selected,
                    // and is then selected and opened for text editing.
                    if (tree.Override.AllowPaste != Infragistics.Win.DefaultableBoolean.True)
                        break;
                    if (tree.SelectedNodes != null && tree.SelectedNodes.Count > 0)
                        node = tree.SelectedNodes[0].Nodes.Add("NewNode", "");
                    else
                        node = tree.Nodes.Add("NewNode", "");
                    
                    node.Selected = true;
                    node.BeginEdit();
                    break;
                case "edit":
                    tree.PerformAction(UltraTreeAction.EnterEditMode, false, false);
                    break;
            }
            return null;
        }

    }
}
