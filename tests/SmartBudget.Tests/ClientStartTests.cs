/*
 * Checks client login and navigator loading against a running server. Login sets the global
 * application server, then tests an SQL connection. The navigator test downloads the object
 * descriptions and builds a tree control from them.
 */
using System.Linq;
using Infragistics.Win.UltraWinTree;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>Вход в комплекс и навигатор через клиентский код.</summary>
    public class ClientStartTests
    {
        /// <summary>
        /// AppServer is static, so each call overwrites it for every later caller. The SQL address
        /// is given as host,port with the port from Server.SqlPort.
        /// </summary>
        private static LoginResult Login(string appServer, string password)
        {
            SmartClientSettings.AppServer = appServer;
            return LoginManager.TestConnection(LoginManager.BuildConnectionString("budget", password, "127.0.0.1," + Server.SqlPort, "smartbudget"));
        }

        [Fact]
        public void LoginTellsSuccessWrongPasswordAndStoppedService()
        {
            LoginResult ok = Login(Server.Url, "budget");
            Assert.True(ok.WebServiceAccessible, ok.WebServiceAccessErrorMessage);
            Assert.Equal(SqlConnectResult.Success, ok.SqlConnectResult);

            // The wrong password still reaches SQL, so only the SQL result changes to LoginFailed.
            LoginResult wrong = Login(Server.Url, "wrong");
            Assert.Equal(SqlConnectResult.LoginFailed, wrong.SqlConnectResult);
            Assert.Contains("Login failed", wrong.SqlConnectErrorMessage);

            // The SQL password is valid here; only the web service address changes, to port 1,
            // which the test expects to be unreachable.
            LoginResult stopped = Login("http://127.0.0.1:1/KSSmartService.asmx", "budget");
            Assert.False(stopped.WebServiceAccessible);
            Assert.False(string.IsNullOrEmpty(stopped.WebServiceAccessErrorMessage));
        }

        [Fact]
        public void NavigatorTreeComesFromServer()
        {
            Server.Connect();
            TreeManager treeManager = TreeManager.GetTreeManager();
            ObjectManager manager = ObjectManager.PrepareManager(treeManager);
            // ForceDownload is set before Load; a non-null result from Load is the only check on
            // the download.
            manager.ForceDownload = true;
            Assert.NotNull(manager.Load());

            var tree = new UltraTree();
            treeManager.BuildTree(tree);
            // Flatten covers nested nodes as well as roots. First throws if no node has the
            // DOCUMENTS_0401060 tag.
            UltraTreeNode[] all = tree.Nodes.Cast<UltraTreeNode>().SelectMany(Flatten).ToArray();
            UltraTreeNode leaf = all.First(n => n.Tag.ToString() == "DOCUMENTS_0401060");
            // A non-null Parent shows the leaf sits under a group node.
            Assert.NotNull(leaf.Parent);
        }

        private static System.Collections.Generic.IEnumerable<UltraTreeNode> Flatten(UltraTreeNode node)
        {
            // Depth-first: each node is yielded before all of its descendants.
            return new[] { node }.Concat(node.Nodes.Cast<UltraTreeNode>().SelectMany(Flatten));
        }
    }
}
