/*
 * Plugins that change which rows of a document list are checked, plus one that saves grid
 * settings. Each list plugin casts its first parameter to IDocumentList and calls a single method
 * on it. The clear and invert plugins accept a null list, and in that case work on the UltraGrid
 * from the second parameter through GridUtilities. SaveGridSettings passes the grid and a code to
 * Classes.GridSettings.SaveGridSettings.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;
    using LanvoNo.SmartBudget.Service;

    [CallParameters("DOC_LIST")]
    public class GridSelectAll : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            // There is no grid fallback here, unlike the clear and invert plugins, so a null list
            // reaches SetAllChecks and throws NullReferenceException.
            IDocumentList docList = (IDocumentList)callParameters[0];
            docList.SetAllChecks(true);
            return null;
        }
    }

    [CallParameters("DOC_LIST, GRID")]
    public class GridUnSelectAll : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);
            // A non-null list wins even when a grid is also passed; the grid is read only when the
            // list is null.
            if (callParameters[0] != null)
            {
                IDocumentList docList = (IDocumentList)callParameters[0];
                docList.SetAllChecks(false);
            }
            else
            {
                Infragistics.Win.UltraWinGrid.UltraGrid ugd = (Infragistics.Win.UltraWinGrid.UltraGrid)callParameters[1];
                GridUtilities.SetAllChecks(ugd, false);
            }
            return null;
        }
    }

    [CallParameters("DOC_LIST, GRID")]
    public class GridSelectInverse : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);
            // Same choice as in GridUnSelectAll: the list's InverseSelection when a list is
            // present, otherwise GridUtilities.InverseSelection on the grid.
            if (callParameters[0] != null)
            {
                IDocumentList docList = (IDocumentList)callParameters[0];
                docList.InverseSelection();
            }
            else
            {
                Infragistics.Win.UltraWinGrid.UltraGrid ugd = (Infragistics.Win.UltraWinGrid.UltraGrid)callParameters[1];
                GridUtilities.InverseSelection(ugd);
            }
            return null;
        }
    }
    /// <summary>
    /// Выделить все до текущего
    /// </summary>
    [CallParameters("DOC_LIST")]
    public class GridCheckFromStartTillCurrent : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            // This range plugin and the two below take only the list and leave the range logic
            // entirely to it.
            IDocumentList docList = (IDocumentList)callParameters[0];
            docList.CheckFromStartTillCurrent();
            return null;
        }
    }
    /// <summary>
    /// Выделить все от текущего
    /// </summary>
    [CallParameters("DOC_LIST")]
    public class GridCheckFromCurrenttTillEnd : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            IDocumentList docList = (IDocumentList)callParameters[0];
            docList.CheckFromCurrenttTillEnd();
            return null;
        }
    }
    /// <summary>
    /// Выделить документы между текущим и последним выделенным
    /// </summary>
    [CallParameters("DOC_LIST")]
    public class GridCheckBeetwenSelected : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            IDocumentList docList = (IDocumentList)callParameters[0];
            docList.CheckBeetweenSelected();
            return null;
        }
    }

    [CallParameters("GRID,CODE")]
    public class SaveGridSettings : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            // The code is read with as, so a non-string second parameter is passed as null, while
            // the grid cast throws on a wrong type.
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);

            Classes.GridSettings.SaveGridSettings((Infragistics.Win.UltraWinGrid.UltraGrid)callParameters[0], callParameters[1] as string);
            return null;
        }
    }
}
