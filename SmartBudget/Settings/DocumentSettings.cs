/*
 * Fetches a document's settings from the web service as a flat string list and turns it into an
 * UltraTree, with one node per setting and a DocSetting in each node's Tag. LoadFromWebService
 * must run first and fill m_settings. RenderData then reads the admin flag and the document name
 * from element 0, builds the root node from the record at index 1, and lets AddSubTree recurse
 * over the rest. After element 0 the list is a run of four-string records (code, text, parent
 * code, a fourth value passed to DocSetting). The records are in depth-first order, so each
 * record's children and their subtrees come right after it.
 */
using System.Collections.Generic;
using Infragistics.Win.UltraWinTree;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using KSCommon.Services;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Класс для загрузки свойств документов 
    /// </summary>
    public class DocumentSettings
    {
        /// <summary>
        /// Флаг, что выбираем словари в справочниках
        /// </summary>
        public bool UseSelectsAsUsers
        {
            // True only for the two dictionary codes; any other document code gives false.
            get { return m_documentCode == "DICTIONARY_ACCOUNT" || m_documentCode == "DICTIONARY_CORR"; }
        }

        /// <summary>
        /// Уникальный код документа
        /// </summary>
        private readonly string m_documentCode = "";

        /// <summary>
        /// Свойства конкретного документа
        /// </summary>
        private List<string> m_settings;

        /// <summary>
        /// Наименование документа
        /// </summary>
        private string m_name = "";

        /// <summary>
        /// Set by RenderData from element 0 of the settings list, so it stays false until then,
        /// just as DocumentName stays empty.
        /// </summary>
        private bool m_userAdmin;

        /// <summary>
        /// Наименование
        /// </summary>
        public string DocumentName
        {
            get { return m_name; }
        }

        /// <summary>
        /// Является администратором
        /// </summary>
        public bool IsAdminCurrentUser
        {
            get { return m_userAdmin; }
        }


        /// <summary>
        /// Определяет тип и свойства документа
        /// </summary>
        /// <param name="docCode">Код схемы документа</param>
        public DocumentSettings(string docCode)
        {
            // Codes that Misc.IsStringEmpty flags are rejected, so every instance has a code to
            // send to the service and to give each DocSetting.
            if (Misc.IsStringEmpty(docCode))
            {
                throw new System.Exception(string.Format("Ошибочные параметры иницициализации класса {0}", GetType()));
            }
            m_documentCode = docCode;
        }

        /// <summary>
        /// Рекурсивная функция построения дочерних объектов по коду документа
        /// </summary>
        private int AddSubTree(UltraTreeNode parentNode, List<string> propArr, int startIndex)
        {
            string parentCode, currentParentCode;
            UltraTreeNode currentNode;
            DocSetting currentSetting;

            // startIndex points at the parent's own record, whose code every child must carry as
            // its parent code; the first candidate child is the next record, four strings on.
            int currentIndex = startIndex;
            currentParentCode = propArr[startIndex];
            currentIndex += 4;

            var imgSetting = AssemblyHandler.GetImage("settings");
            var imgProperty = AssemblyHandler.GetImage("document_field");
            var imgRefer = AssemblyHandler.GetImage("document");

            // Reads sibling records until one names a different parent, which ends this branch;
            // the returned index is where the caller resumes.
            while (currentIndex < propArr.Count)
            {
                parentCode = propArr[currentIndex + 2];
                //Отлавливаем конец ветви
                if (parentCode != currentParentCode)
                {
                    break;
                }
                currentNode = new UltraTreeNode();
                currentNode.Text = propArr[currentIndex + 1];

                currentSetting = new DocSetting(m_documentCode, propArr[currentIndex + 0], currentNode.Text, propArr[currentIndex + 3]);
                currentNode.Tag = currentSetting;
                parentNode.Nodes.Add(currentNode);

                //Дочерние узлы
                currentIndex = AddSubTree(currentNode, propArr, currentIndex);

                // The icon depends on the DocSetting flags: checkup first, then column, otherwise
                // the document image.
                if (currentSetting.IsCheckup)
                {
                    currentNode.Override.NodeAppearance.Image = imgSetting;
                }
                else if (currentSetting.IsColumn)
                {
                    currentNode.Override.NodeAppearance.Image = imgProperty;
                }
                else
                {
                    currentNode.Override.NodeAppearance.Image = imgRefer;
                }
            }
            return currentIndex;
        }

        /// <summary>
        /// Отображает дерево свойств
        /// </summary>
        public bool RenderData(UltraTree tree)
        {
            // Nothing is loaded until LoadFromWebService succeeds, so no tree is drawn before
            // then.
            if (m_settings == null)
            {
                return false;
            }

            ClientLogger.Debug("Строим дерево свойств");
            try
            {
                // The tree is cleared before parsing, so if parsing fails the catch returns false
                // and leaves the tree empty or partly built.
                tree.Nodes.Clear();

                var docNode = new UltraTreeNode();

                // Element 0 holds the admin flag and the name separated by '@'; without an '@' the
                // index 1 access throws and ends in the catch.
                string[] baseSettings = m_settings[0].Split('@');
                m_userAdmin = baseSettings[0].ToLower() == "true";
                m_name = baseSettings[1];

                docNode.Text = m_settings[2];
                docNode.Tag = new DocSetting(m_documentCode, m_documentCode, docNode.Text, m_settings[4]);
                docNode.Override.NodeAppearance.Image = AssemblyHandler.GetImage("document");

                tree.Nodes.Add(docNode);
                // Starting at index 1 makes the root record's code the parent code that top-level
                // settings must carry.
                AddSubTree(docNode, m_settings, 1);
                docNode.Expanded = true;
                return true;
            }
            catch (System.Exception ex)
            {
                ClientLogger.Error("Ошибка построения дерева свойств",ex);
                return false;
            }
        }

        /// <summary>
        /// Загружает  свойства данного документа через Web-сервис
        /// </summary>
        public ServerResult LoadFromWebService()
        {
            try
            {
                ClientLogger.Debug(string.Format("Получаем свойства документа {0} через Web-сервис ", m_documentCode));

                ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                // If no service can be obtained, its result is returned as is and m_settings keeps
                // its previous value.
                if (service.S == false)
                {
                    return service;
                }

                ServerQueryResult res = service.Service.GetDocumentSettings(SmartClientSettings.ConnectionString, m_documentCode);
                if (res.S)
                {
                    m_settings = Misc.UnPackData<List<string>>(res.D as byte[]);
                    ClientLogger.Debug(string.Format("Свойства для {0} получены", m_documentCode));
                }
                else
                {
                    ClientLogger.Error(string.Format("Ошибка на сервисе при выборке свойств документа {0}.{1}", m_documentCode, res.L));
                }
                // A failed query result is returned too, and m_settings is then left as it was.
                return res;
            }
            catch (System.Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка получения свойств документа {0}]", m_documentCode), ex);
                // Clearing the list makes a later RenderData return false instead of drawing
                // earlier data.
                m_settings = null;
                return ServiceWrapper.GetResultObject(null, ex);
            }
        }
    }
}
