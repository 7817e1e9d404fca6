/*
 * Fetches a list of user names and their uids from a server service, keeps it as a name-to-uid
 * map, and shows the names in a WinForms ComboBox. LoadUsers, or LoadFromWebService directly,
 * fills the map. Init must run after that and before any method that touches the combo, since the
 * combo field stays null until then. ComboIndexChanged copies the combo's selected name into
 * m_currentUser, and CurrentUid turns that name back into a uid. SelectCurrentUser moves only the
 * combo's selection, so m_currentUser changes only when ComboIndexChanged is called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using KSCommon.Services;


namespace LanvoNo.SmartBudget.Settings
{
    public class DocumentSettingsUsers
    {
        /// <summary>
        /// Keys are user names and values are uids; names must be unique, because Add throws on a
        /// repeated name.
        /// </summary>
        private readonly Dictionary<string,string> m_usersList;
        private ComboBox m_usersCombo;
        private bool     m_getSelects;
        private bool m_loaded=false;
        public bool Loaded
        {
            get { return m_loaded; }
        }

        public string CurrentUid
        {
            get
            {
                // An empty name means nothing has been selected yet, and the method then returns
                // the text "NULL" rather than null.
                if (m_currentUser!="")return m_usersList[m_currentUser];

                return "NULL";
            }
        }

        private string m_currentUser="";
        public DocumentSettingsUsers()
        {
            m_usersList=new Dictionary<string, string>();
        }

        public ServerResult LoadUsers(bool getSelectsAsUsers)
        {
            // Stored so that LoadFromWebService can pass it on to GetUserList.
            m_getSelects = getSelectsAsUsers;
            try
            {
                ClientLogger.Debug("Получаем список пользователей.");
                ServerResult result=LoadFromWebService();
                if(!result.S)
                    ClientLogger.Error("Ошибка на сервисе при получении списка пользователей."+result.L);
                return result;
            }
            catch(Exception e)
            {
                ClientLogger.Error("Ошибка получения списка пользователей.", e);
                return ServiceWrapper.GetResultObject(null, e);
            }
        }

        public void ComboIndexChanged()
        {
            // Throws if SelectedIndex is -1, so call this only while an item is selected.
            m_currentUser = m_usersCombo.Items[m_usersCombo.SelectedIndex].ToString();
        }
        public void Init(ComboBox combo)
        {
            m_usersCombo = combo;
            // The combo is rebuilt in the map's enumeration order, and the first name becomes the
            // current user.
            m_usersCombo.Items.Clear();
            foreach (KeyValuePair<string, string> pair in m_usersList)
                m_usersCombo.Items.Add(pair.Key);
            if (combo.Items.Count>0)
            {
                m_usersCombo.SelectedIndex = 0; 
                m_currentUser = m_usersCombo.Items[m_usersCombo.SelectedIndex].ToString();

            }

        }

        public string[] GetUidArray() 
        {
            // Uids come out in the same enumeration order as the names that Init adds.
            string[] uids = new string[m_usersList.Count];
            int i = 0;
            foreach (KeyValuePair<string, string> pair in m_usersList)
            {
                uids[i] = pair.Value;
                i++;
            }

            return uids; 
        }

        public string GetUidByUserName(string userName)
        {
            if (m_usersList.ContainsKey(userName))
                return m_usersList[userName];

            return null;
        }

        public void Invalidate()
        {
            m_usersCombo.Invalidate();
        }


        public void SelectCurrentUser()
        {
            // Needs an exact match on the configured user name; if that name is not listed, the
            // selection stays as it was.
            int index = m_usersCombo.Items.IndexOf(SmartClientSettings.UserName);
            if (index >= 0)
                m_usersCombo.SelectedIndex = index;
        }

        public ServerResult LoadFromWebService()
        {
            try
            {
                ServerGetResult gr = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!gr.S)
                {
                    return gr;
                }
                ServerQueryResult result =
                    gr.Service.GetUserList(SmartClientSettings.ConnectionString, m_getSelects);
                if (!result.S)
                {
                    ClientLogger.Error(String.Format("Ошибка на сервисе при получении списка пользователей. {0}", result.L));
                    return result;
                }
                // Each row is [name, uid]; a row shorter than two items throws, and the catch
                // below turns that into a failed result.
                string[][] users = Misc.UnPackData<string[][]>(result.D as byte[]);
                if (users==null)
                {
                    ClientLogger.Error("Список пользователей == null.");
                    result.S = false;
                    result.L = "Список пользователей == null.";
                    result.U = "Не определен список пользователей.";
                    result.D = null;
                    return result;
                }
                // The old map is cleared only after a non-null list arrives, so earlier failures
                // keep the previous users. A repeated name met later leaves the map partly filled.
                m_usersList.Clear();
                foreach(string[] user in users)
                    m_usersList.Add(user[0],user[1]);
                // Once this is true, it stays true even if a later reload fails.
                m_loaded = result.S;
                return result;
            }
            catch(Exception e)
            {
                ClientLogger.Error("Ошибка получения списка пользователей", e);
                return ServiceWrapper.GetResultObject(null,e);
            }
        }

    }
}
