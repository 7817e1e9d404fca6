/*
 * Bit-flag states for tree nodes plus a callback type receiving a node and its state.
 */
using System;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinStatusBar;
using System.Windows.Forms;

namespace LanvoNo.SmartBudget.Forms
{
    [Flags]
    internal enum NodeState
    {
        None = 1,
        Delete = 2,
        Unload = 4,
        Update = 8,
        Edit = 16,
        /// <summary>
        /// Combines None, Delete and Unload (1+2+4).
        /// </summary>
        Base = 7,
        AllNotEdit = 15,
    }

    internal delegate void NodeStateHandler(UltraTreeNode node, NodeState state);
}
