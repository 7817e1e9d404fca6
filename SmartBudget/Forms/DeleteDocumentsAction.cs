/*
 * Enumerates LocalOnly, ServerOnly, All and None, with implicit values 0 to 3.
 */
using System.Windows.Forms;

using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;


namespace LanvoNo.SmartBudget.Forms
{
    public enum DeleteDocumentsAction
    {
        LocalOnly,
        ServerOnly,
        All,
        None
    }
}
