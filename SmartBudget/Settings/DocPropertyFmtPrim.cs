/*
 * Edits a tree-shaped row format setting. The format arrays are fetched from the web service,
 * shown in an UltraTree with field and operator combo boxes, edited through dialog forms, and
 * flattened back into three strings for saving. GetFromWebService must run first so m_fmtData
 * holds the format rows, the query fields and the query id. RenderData then builds root field
 * nodes with nested CONDITION and OPERATION nodes, and fills m_fieldsData. Every node carries a
 * string[] Tag of type and code, which the type checks, the Init/Process form handlers and the
 * serializers all read and rewrite.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using KSCommon.Services;
using Infragistics.Win.UltraWinTree;
using System.Collections.Generic;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Settings{
    public class DocPropertyFmtPrim : DocPropertyBase, ISetable 
    {
        /// <summary>
        /// Supplies the current user id sent with every server save, reset and load.
        /// </summary>
        private readonly DocumentSettingsUsers m_users;
        private readonly Random m_randGen;
        /// <summary>
        /// Server payload: [0] is the format rows, each holding parent index, text, type and code;
        /// [1] is the query fields, each holding display name, code and dictionary code; [2][0][0]
        /// is the current query id. It is null when loading failed, and RenderData then shows an
        /// empty tree.
        /// </summary>
        private string[][][] m_fmtData;
        /// <summary>
        /// Query fields keyed by code. They are valid between RenderData (or ShowEditForm) and the
        /// end of ShowEditForm, which sets the map back to null.
        /// </summary>
        private Dictionary<string, string[]> m_fieldsData; 
        /// <summary>
        /// The tree from the last successful render. New roots, paste, value selection and saving
        /// all work on it, so RenderData must run before them.
        /// </summary>
        private UltraTree m_fmtTree;
        /// <summary>
        /// Deep copy made by CopyItem and consumed by a single PasteItem.
        /// </summary>
        private UltraTreeNode m_nodeBuffer;
        private readonly string m_settingCode = "";

        /// <summary>
        /// Index in PropertyDescription of the displayed value. CalcPropertyValue reads it and
        /// SaveToWebService overwrites it with the header text.
        /// </summary>
        private const int m_baseLength = 5;

        public DocPropertyFmtPrim(string settCode, DocumentSettingsUsers users, string[] propDescr)
			: base(propDescr)  
        {
            m_settingCode = settCode;
            PropertyDescription = propDescr;
            m_users = users;
            m_randGen = new Random();
        }

        protected override void CalcPropertyValue() 
        {
            m_propValue = PropertyDescription[m_baseLength];
        }

        public override void ShowEditForm() 
        {
            // The flag is cleared before the dialog so only edits from this session mark the
            // property changed. The field map is created fresh for the session and dropped when
            // the dialog closes.
            m_dataHasChanged = false;
            m_fieldsData = new Dictionary<string, string[]>();            
            new FormDocumentSettingsFmtPrim(this).ShowDialog();
            m_fieldsData = null;
        }

        public override ServerResult ResetUserProperty()
        {
            // Both resets use the current user id and differ only in the final flag: false here,
            // true in ResetAll.
            return DocSetting.ResetProperty(m_settingCode, PropertyCode, m_users.CurrentUid, false);
        }

        public override ServerResult ResetAll()
        {
            return DocSetting.ResetProperty(m_settingCode, PropertyCode, m_users.CurrentUid, true);
        }

        #region Формочка
        /// <summary>
        /// Returns the display name (element 0) for a field code. An unknown key throws
        /// KeyNotFoundException, and a null map throws NullReferenceException. Both are caught, so
        /// they only log and return an empty string.
        /// </summary>
        public string GetFieldText(string fieldKey)
        {
            try
            {
                if (m_fieldsData[fieldKey] != null)
                {
                    return m_fieldsData[fieldKey][0];
                }
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка получения названия поля", ex);         
            }
            return "";
        }

        /// <summary>
        /// Both overloads list the query fields from m_fmtData[1] without touching m_fieldsData.
        /// They throw on a null control and expect the format data to be loaded.
        /// </summary>
        public void FillFieldsList(ListBox fieldsList)
        {
            if (fieldsList == null)
            {
                throw new ArgumentNullException("fieldsList", "Передан не инициализированный указатель на список");
            }
            string[][] fields = m_fmtData[1];
            fieldsList.Items.Clear();
            foreach (string[] field in fields)
            {
                fieldsList.Items.Add(new ComboBoxItem(field[1], field[0]));
            }
        }

        public void FillFieldsList(ComboBox fieldsCombo)
        {
            if (fieldsCombo == null)
            {
                throw new ArgumentNullException("fieldsCombo", "Передан не инициализированный указатель на выпадающий список");
            }
            string[][] fields = m_fmtData[1];
            fieldsCombo.Items.Clear();
            foreach (string[] field in fields)
            {
                fieldsCombo.Items.Add(new ComboBoxItem(field[1], field[0]));
            }
        }

        /// <summary>
        /// Returns false only when a control is null or building throws. m_fmtTree is stored only
        /// on success or for an empty payload, so later edits never target a half-built tree.
        /// </summary>
        public bool RenderData(UltraTree formatTree, ComboBox fieldsCombo, ComboBox funcCombo)
        {
            ClientLogger.Debug("Построение отображения формата строки");
            bool res = false;
            if ((formatTree == null) || (fieldsCombo == null) || (funcCombo == null))
            {
                return res;
            }
            formatTree.Nodes.Clear();
            fieldsCombo.Items.Clear();
            // Rebuilt here so that condition and dictionary lookups use the fields of the current
            // payload.
            m_fieldsData = new Dictionary<string, string[]>();
            if (m_fmtData == null)
            {
                ClientLogger.Debug("Дерево формата строки пустое. Ничего не делаем");
                m_fmtTree = formatTree;
                return true;
            }
            string[][] fmtData = m_fmtData[0];
            List<UltraTreeNode> nodes = new List<UltraTreeNode>();
            try
            {
                string[][] fields = m_fmtData[1];
                foreach (string[] field in fields)
                {
                    fieldsCombo.Items.Add(new ComboBoxItem(field[1], field[0]));
                    m_fieldsData.Add(field[1], field);
                }
                string[] operations = new string[]{">", ">=", "=", "<=", "<", "<>"};
                foreach(string operation in operations)
                {
                    funcCombo.Items.Add(new ComboBoxItem(operation, operation));   
                }
                // Format rows begin with a run of FIELDNAME rows. Each one becomes a root node
                // whose key is its row index and whose Tag is type plus code (column 3). The loop
                // stops at the first row of another type.
                int i = 0;
                Image img = AssemblyHandler.GetImage("operation_separate");
                while ((i < fmtData.Length) && (fmtData[i][2] == "FIELDNAME"))
                {
                    UltraTreeNode node = new UltraTreeNode(i.ToString(), fmtData[i][1]) {
                        Tag = new[] { fmtData[i][2], fmtData[i][3]}
                    };
                    node.Override.NodeAppearance.Image = img;
                    formatTree.Nodes.Add(node);
                    nodes.Add(node);
                    ++i;
                }
                string tagCode = "";
                // The remaining rows are attached to nodes[parent]. The parent number counts
                // positions in the nodes list, which holds the roots and then each created child
                // in creation order. Example: row 0 FIELDNAME, row 1 {"0", "AND", OPERATION}, row
                // 2 {"1", condition, CONDITION} give root → И → condition, because row 1 became
                // nodes[1].
                while (i < fmtData.Length)
                {
                    int parentNode;                    
                    // A row whose parent column is not an integer creates no node.
                    if (int.TryParse(fmtData[i][0], out parentNode))
                    {
                        UltraTreeNode node = nodes[parentNode];
                        UltraTreeNode condition = null;
                        switch (fmtData[i][2])
                        {
                            case "CONDITION":
                                #region Условие

                                // StripCondition yields code, operator and value. The code is
                                // replaced by the field's display name for the shown text, while
                                // the code itself moves into the Tag.
                                string[] condStrings = DocumentSettingsCommon.StripCondition(fmtData[i][1]);
                                tagCode = condStrings[0];
                                if (m_fieldsData.ContainsKey(tagCode))
                                {
                                    string[] field = m_fieldsData[tagCode];
                                    condStrings[0] = field[0];                                    
                                    condition = node.Nodes.Add(i.ToString(), String.Join(" ", condStrings));                                    
                                }
                                else
                                {
                                    // An unknown field code is reported and replaced by a blank "
                                    // = " condition with an empty code. The tree still loads, and
                                    // the user can pick a field.
                                    ClientLogger.Debug("Не найдено поле " + tagCode + " для запроса " + m_fmtData[2][0][0]);
                                    MessageBox.Show(
                                        String.Format("В запросе не найдено поле {0} для условия '{1} {2}'", tagCode, condStrings[1], condStrings[2]), 
                                        "Ошибка", 
                                        MessageBoxButtons.OK, 
                                        MessageBoxIcon.Error);
                                    condition = node.Nodes.Add(i.ToString(), " = ");
                                    tagCode = "";
                                }
                                #endregion
                                break;
                            case "OPERATION":
                                #region Операция
                                // The stored code NO, AND or OR becomes the displayed word. Any
                                // other code shows as empty text but keeps its code in the Tag.
                                tagCode = fmtData[i][1];
                                String operation;
                                switch (tagCode)
                                {
                                    case "NO":
			                            operation = "НЕ";
                                        break;
                                    case "AND":
                                        operation = "И";
                                        break;
                                    case "OR":
                                        operation = "ИЛИ";
                                        break;
                                    default:
                                        operation = "";
                                        break;
                                }
			                    condition = node.Nodes.Add(i.ToString(), operation);
                                #endregion
                                break;
                        }
                        // Only nodes that were actually created join the list that later parent
                        // numbers index.
                        if (condition != null)
                        {
                            condition.Tag = new[] { fmtData[i][2], tagCode };
                            nodes.Add(condition);
                        }
                    }
                    ++i;
                }
                res = true;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка вывода формата строки", ex);
                res = false;
            }
            if (res)
            {
                m_fmtTree = formatTree;
            }
            return res;
        }

        public bool IsField(UltraTreeNode node)
        {
            if ((node == null) || (node.Tag == null))
            {
                return false;
            }
            try
            {
                string[] field = (string[])node.Tag;
                return field[0] == "FIELDNAME";
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка определения типа листа(является ли условием)", ex);
            }
            return false;
        }

        /// <summary>
        /// Each type check compares element 0 of the Tag. A null node or Tag gives false, and a
        /// non-array Tag is logged.
        /// </summary>
        public bool IsFunction(UltraTreeNode node)
        {
            if ((node == null) || (node.Tag == null))
            {
                return false;
            }
            string[] field = node.Tag as string[];
            if (field == null)
            {
                ClientLogger.Error("Ошибка определения типа листа(является ли условием)");
                return false;
            }
            return field[0] == "OPERATION";
        }

        public bool IsCondition(UltraTreeNode node)
        {
            if ((node == null) || (node.Tag == null))
            {
                return false;
            }
            string[] field = node.Tag as string[];
            if (field == null)
            {
                ClientLogger.Error("Ошибка определения типа листа(является ли условием)");
                return false;
            }
            return field[0] == "CONDITION";
        }

        /// <summary>
        /// True when the condition's field has a non-blank dictionary code (element 2). An unknown
        /// code, such as the empty code of a new condition, throws in the lookup, is logged, and
        /// gives false.
        /// </summary>
        public bool HasDictionary(UltraTreeNode node)
        {
            if ((node == null) || (node.Tag == null) || (!IsCondition(node)))
            {
                return false;
            }
            try
            {
                var field = node.Tag as string[];
                if (field == null)
                {
                    return false;
                }
                string[] fNames = m_fieldsData[field[1]];
                if (fNames == null)
                {
                    return false;
                }
                return fNames[2].Trim() != "";
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка определения типа листа(является ли условием)", ex);
            }
            return false;
        }

        public bool InitFieldName(UltraTreeNode node, TextBox fieldName)
        {
            if (!IsField(node))
            {
                return false;
            }
            fieldName.Text = node.Text;
            return true;
        }

        public bool ProcessFieldNameChange(UltraTreeNode node, TextBox fieldName)
        {
            if (!IsField(node))
            {
                return false;
            }
            node.Text = fieldName.Text;
            return true;
        }

        /// <summary>
        /// Enables only the radios that fit the operator. NO allows only НЕ, while AND and OR can
        /// be swapped with each other but not turned into NO. This matches AddItem and DeleteItem,
        /// which switch an operation between NO and OR by its child count.
        /// </summary>
        public bool InitFunction(UltraTreeNode node, RadioButton notRadio, RadioButton andRadio, RadioButton orRadio)
        {
            if (!IsFunction(node))
            {
                return false;
            }
            string[] oper = (string[])node.Tag;
            notRadio.Enabled = oper[1] == "NO";
            notRadio.Checked = notRadio.Enabled;
            andRadio.Enabled = (oper[1] == "OR") || (oper[1] == "AND");
            orRadio.Enabled = andRadio.Enabled;
            if (orRadio.Enabled)
            {
                andRadio.Checked = oper[1] == "AND";
                orRadio.Checked = oper[1] == "OR";
            }
            return true;
        }
     
        /// <summary>
        /// Each checked radio overwrites both the Tag code and the text, so if several are checked
        /// the last of НЕ, И, ИЛИ wins.
        /// </summary>
        public bool ProcessOperationChange(UltraTreeNode node, RadioButton notRadio, RadioButton andRadio, RadioButton orRadio)
        {
            if (!IsFunction(node))
            {
                return false;
            }
            string[] oper = (string[])node.Tag; 
            if (notRadio.Checked)
            {
                oper[1] = "NO";
                node.Text = "НЕ";
            }
            if (andRadio.Checked)
            {
                oper[1] = "AND";
                node.Text = "И";
            }
            if (orRadio.Checked)
            {
                oper[1] = "OR";
                node.Text = "ИЛИ";
            }
            return true;
        }

        /// <summary>
        /// Selects the field by its Tag code and the operator parsed from the text. Only if both
        /// are found does it refresh the node text with the field's current display name and copy
        /// the value into the text box. A new condition with an empty code fails at the first step.
        /// </summary>
        public bool InitCondition(UltraTreeNode node, ComboBox fieldsCombo, ComboBox funcCombo, TextBox condValue)
        {
            if (!IsCondition(node))
            {
                return false;
            }
            string[] condInfo = (string[])node.Tag;
            bool res = DocumentSettingsCommon.SelectByKey(fieldsCombo, condInfo[1]);
            if (!res)
            {
                return false;
            }
            string[] condStrings = DocumentSettingsCommon.StripCondition(node.Text);
            res = DocumentSettingsCommon.SelectByKey(funcCombo, condStrings[1]);
            if (res)
            {
                condStrings[0] = ((ComboBoxItem)fieldsCombo.SelectedItem).Text;
                condValue.Text = condStrings[2];
                node.Text = String.Join(" ", condStrings);
            }
            return res;
        }

        /// <summary>
        /// Rewrites the display name and the Tag code together. flushValue clears the old value,
        /// and the value box turns read-only when the field has a dictionary, so values then come
        /// from ShowConditionValuesForm.
        /// </summary>
        public bool ProcessFieldsChange(UltraTreeNode node, ComboBox fieldsCombo, TextBox condValue, bool flushValue)
        {
            if (!IsCondition(node))
            {
                return false;
            }
            try
            {
                var relativeField = fieldsCombo.SelectedItem as ComboBoxItem;
                if (relativeField == null)
                {
                    return false;
                }
                string[] condStrings = DocumentSettingsCommon.StripCondition(node.Text);
                string[] condInfo = (string[])node.Tag;
                condStrings[0] = relativeField.Text;
                if (flushValue)
                {
                    condValue.Text = "";
                    condStrings[2] = "";
                }
                condInfo[1] = relativeField.Key;
                node.Text = String.Join(" ", condStrings);
                condValue.ReadOnly = HasDictionary(node);
                return true;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка задания значения условия", ex);
            }
            return false;
        }

        /// <summary>
        /// This method and ProcessCondValueChange each replace one part of the split text and
        /// rejoin it with spaces. The node text must therefore keep the shape StripCondition reads.
        /// </summary>
        public bool ProcessFunctionChange(UltraTreeNode node, ComboBox funcCombo)
        {
            if (!IsCondition(node))
            {
                return false;
            }
            try
            {
                string[] condStrings = DocumentSettingsCommon.StripCondition(node.Text);
                var relativeFunc = funcCombo.SelectedItem as ComboBoxItem;
                if (relativeFunc == null)
                {
                    return false;
                }
                condStrings[1] = relativeFunc.Text;
                node.Text = String.Join(" ", condStrings);
                return true;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка задания значения знака функции", ex);
            }
            return false;
        }

        public bool ProcessCondValueChange(UltraTreeNode node, TextBox condValue)
        {
            if (!IsCondition(node))
            {
                return false;
            }
            try
            {
                string[] condStrings = DocumentSettingsCommon.StripCondition(node.Text);
                condStrings[2] = condValue.Text;
                node.Text = String.Join(" ", condStrings);
                return true;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка задания значения условия", ex);
            }
            return false;
        }

        /// <summary>
        /// New roots get a random number plus "new" as key, which cannot clash with the plain
        /// row-index keys RenderData assigns. The Tag gets a default field pattern, and the edit
        /// form opens at once.
        /// </summary>
        public UltraTreeNode ShowNewFieldForm()
        {            
            UltraTreeNode newNode;
            try
            {
                newNode = new UltraTreeNode(String.Format("{0}new", m_randGen.Next()), "Новый формат поля");
                newNode.Tag = new[] {"FIELDNAME", "#1######2##2###"};
                newNode.Override.NodeAppearance.Image = AssemblyHandler.GetImage("operation_separate");
                m_fmtTree.Nodes.Add(newNode);
                m_dataHasChanged = true;
                ShowFieldEditForm(newNode);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка вставки нового поля формата строки", ex);
                newNode = null;
            }
            return newNode;
        }

        public void ShowFieldEditForm(UltraTreeNode node)
        {            
            // The pattern needs a "#1#" marker. Group 1 is the text before it and group 2 the text
            // after it, a run of "#"-separated segments ending in "#". Both groups are split on
            // "#" for the form, and a Tag that does not match opens no form.
            Regex reg = new Regex(@"^((?:#\w.*##.*#.*#\d+)*|(?:###.*#.*#\d+)*)#1#(.*#.*#.*#.*#.*#.*#.*#.*#.*#.*#)$");
            string[] field = node.Tag as string[];
            if ((field == null) || (!reg.IsMatch(field[1])))
            {
                return;
            }
            Match match = reg.Match(field[1]);
            string[] selectedItems = match.Groups[1].Value.Trim().Split('#');
            string[] selectedOptions = match.Groups[2].Value.Trim().Split('#');
            var subForm = new FormDocumentSettingsFmtPrimEdit(this, selectedItems, selectedOptions);
            // The edit counts as a change if the form returns Yes or reports modified data. The
            // Tag string is then rebuilt as items, "#1#", options, with each list joined by "#".
            bool res = subForm.ShowDialog() == DialogResult.Yes || subForm.HasModifiedData;
            m_dataHasChanged = res || m_dataHasChanged;
            if (res)
            {
                field[1] = String.Format("{0}#1#{1}", String.Join("#", subForm.SelectedItems), String.Join("#", subForm.SelectedOptions));
            }
        }

        public UltraTreeNode DeleteItem(UltraTreeNode node)
        {
            UltraTreeNode selected = null;
            if (node == null)
            {
                return selected;
            }
            try
            {
                UltraTreeNode parentNode = null; 
                if (IsField(node))
                {
                    // Removing a field root moves the selection to the previous root, or to the
                    // next one when the first root goes. Removing a condition or operation selects
                    // its parent.
                    if (node.Index > 0)
                    {
                        selected = node.ParentNodesCollection[node.Index - 1];
                    }
                    else if (node.ParentNodesCollection.Count > 1)
                    {
                        selected = node.ParentNodesCollection[node.Index + 1];
                    }
                }
                else
                {
                    parentNode = node.Parent;
                    selected = parentNode;
                }
                node.Remove();
                // A removal can leave an operation empty, and the operation is then deleted in
                // turn, recursively up the tree. An operation left with one child becomes НЕ,
                // matching InitFunction's rule that only NO has a single operand.
                if (IsFunction(parentNode))
                {
                    if (parentNode.Nodes.Count == 0)
                    {
                        selected = DeleteItem(parentNode);                                                            
                    }
                    if (parentNode.Nodes.Count == 1)
                    {
                        string[] parNodeTag = (string[])parentNode.Tag;
                        parNodeTag[1] = "NO";
                        parentNode.Text = "НЕ";
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка удаления элемента формата строки из дерева", ex);
                selected = null;
            }
            return selected;
        }

        /// <summary>
        /// A field root without a child, or an operation, gets a new blank " = " condition, and a
        /// second child turns a NO operation into OR. A selected condition is instead wrapped: a
        /// new NO operation is inserted at its index and the condition is moved under it. A root
        /// that already has a child gets nothing, and null is returned.
        /// </summary>
        public UltraTreeNode AddItem(UltraTreeNode parentNode)
        {
            UltraTreeNode node = null;
            try
            {
                bool isFunction = IsFunction(parentNode);
                // The same array becomes the new node's Tag in either branch. Only one branch
                // runs, because a node has only one type.
                string[] nodeTag = { "", "" };
                var isField = IsField(parentNode);
                if ((isField && (parentNode.Nodes.Count == 0)) || isFunction)
                {
                    node = new UltraTreeNode
                               {
                                   Key = String.Format("{0}new", m_randGen.Next()),
                                   Tag = nodeTag
                               };
                    nodeTag[0] = "CONDITION";
                    nodeTag[1] = "";
                    node.Text = " = ";
                    parentNode.Nodes.Add(node);
                    if (isFunction && (parentNode.Nodes.Count > 1))
                    {
                        string[] parNodeTag = (string[])parentNode.Tag;
                        if (parNodeTag[1] == "NO")
                        {
                            parentNode.Text = "ИЛИ";
                            parNodeTag[1] = "OR";
                        }
                    }
                }
                if (IsCondition(parentNode))
                {
                    nodeTag[0] = "OPERATION";
                    nodeTag[1] = "NO";
                    node = parentNode.Parent.Nodes.Insert(parentNode.Index, m_randGen.Next() + "new", "НЕ");
                    node.Tag = nodeTag;
                    parentNode.Remove();
                    node.Nodes.Add(parentNode);
                }
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка вставки элемента формата строки в дерево", ex);
                node = null;
            }
            if (node != null)
            {
                node.Expanded = true;
            }
            return node;
        }

        /// <summary>
        /// The copy is made by DocumentSettingsCommon.FullCopyNode, so later edits to the source
        /// node do not reach the buffer.
        /// </summary>
        public bool CopyItem(UltraTreeNode node)
        {
            try
            {
                m_nodeBuffer = DocumentSettingsCommon.FullCopyNode(node);
                return m_nodeBuffer != null;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ощибка копирования элемента формата строки", ex);
            }
            return false;
        }

        public bool PasteItem()
        {
            if (m_nodeBuffer == null)
            {
                return false;
            }
            try
            {
                // Paste always adds the copy as a new root, even if it came from a condition or
                // operation. The buffer is then cleared, so each copy is pasted once.
                int res = m_fmtTree.Nodes.Add(m_nodeBuffer);
                m_nodeBuffer = null;
                return res >= 0;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ощибка вставки элемента формата строки", ex);
            }
            return false;
        }

        /// <summary>
        /// Needs loaded format data. It lists queries from the DICTIONARY_FMTQUERY dictionary
        /// without caching, preselects the current query id, and sends the chosen id through
        /// SaveQuery after the user confirms. The tree is not reloaded here.
        /// </summary>
        public bool SelectQuery()
        {            
            if (m_fmtData == null)
            {
                return false;
            }

            const string dictCode = "DICTIONARY_FMTQUERY";
            var queryDict = Dictionary.PrepareDictionary(dictCode, new[] { "CODE" });
            queryDict.IsCacheable = false;
            queryDict.MarkerEnabled = false;
            if (!queryDict.GetDictionaryWithProgress())
            {
            	CommonUtils.ShowErrMsg(queryDict, "Ошибка получения списка запросов. ");
                return false;
            }
            queryDict.PreselectedValue = m_fmtData[2][0][0];
            if (!queryDict.Show())
            {
                return false;
            }
            if (MessageBox.Show(" Это приведет к изменению запроса на сервере. Продолжить?", "Внимание", 
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return false;
            }
            return !CommonUtils.ShowErrMsg(SaveQuery(queryDict.Values[0]), "Ошибка сохранения запроса. ");
        }

        private ServerResult SaveQuery(string queryId)
        {
            try
            {
                ClientLogger.Debug("Сохранение запроса выборки автомата на сервере");
                try
                {
                    ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                    if (!service.S)
                    {
                        return service;
                    }
                    // Stores the query for this setting and user. A failed result is logged and
                    // returned as it came.
                    var res = service.Service.SetFmtQueryId(SmartClientSettings.ConnectionString, m_settingCode, queryId, m_users.CurrentUid);
                    if (!res.S)
                    {
                        ClientLogger.Error(String.Format("Ошибка на сервисе при сохранении запроса. {0}", res.L));
                    }
                    return res;
                }
                catch(Exception ex)
                {
                    ClientLogger.Error("Ошибка сохранения запроса выбора полей для FMT_PRIM  через WEB-сервис.", ex);
                    return ServiceWrapper.GetResultObject(null, ex);
                }
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка сохранения запроса выборки автомата.", ex);
                return ServiceWrapper.GetResultObject(null, ex);
            }        
        }

        /// <summary>
        /// Opens the dictionary named by the field's element 2, passing the current value as a
        /// parameter. The chosen display string replaces the value, and the node is made active and
        /// selected again.
        /// </summary>
        public bool ShowConditionValuesForm(UltraTreeNode node)
        {
            if (!HasDictionary(node))
            {
                return false;
            }            
            string[] condInfo = (string[])node.Tag;
            var fNames = m_fieldsData[condInfo[1]];
            var condStrings = DocumentSettingsCommon.StripCondition(node.Text);
            var extDict = Dictionary.PrepareDictionary(fNames[2], "");
            extDict.CallParams.Value = condStrings[2];
            if (!extDict.GetDictionaryWithProgress())
            {
                return false;
            }
            extDict.MarkerEnabled = false;
            if (!extDict.Show())
            {
                return false;
            }
            condStrings[2] = extDict.DisplayString.Trim();
            node.Text = String.Join(" ", condStrings);
            m_fmtTree.ActiveNode = node;
            node.Selected = true;
            return true;
        }

        /// <summary>
        /// The service returns packed bytes. On success they are unpacked into a string that ends
        /// up in both res.D and fileData; on any failure fileData stays empty.
        /// </summary>
        public ServerResult ExportData(string[] exportParams, out string fileData)
        {
            ClientLogger.Debug("Экспортируем данные о формате строки");
            fileData = "";
            try
            {
                ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!service.S)
                {
                    return service;
                }
                var res = service.Service.ExportFmtPrim(SmartClientSettings.ConnectionString, exportParams);
                if (res.S)
                {
                    ClientLogger.Debug("Данные успешно экспортированы");
                    res.D = Misc.UnPackData<string>(res.D as byte[]);
                    fileData = res.D as string;
                }
                else
                {
                    ClientLogger.Error(String.Format("Ошибка на сервисе при экспорте FMT_PRIM. {0}", res.L));
                }
                return res;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка экспорта автомата.", ex);
                return ServiceWrapper.GetResultObject(null, ex);
            }
        }

        public void ShowExportForm()
        {
            new FormDocumentSettingsFmtPrimExport(this).ShowDialog();
        }

        /// <summary>
        /// Serializes a subtree. A condition becomes "#code\x007Fop\x007Fvalue#", and an operation
        /// wraps its children's output. Example: AND over A &gt; 5 and B = 3 gives
        /// "#\x007FAND\x007F#A\x007F&gt;\x007F5##B\x007F=\x007F3##". Field roots and other types
        /// give an empty string.
        /// </summary>
        public string BuildLeafFormat(UltraTreeNode node)
        {
            const string leafFormat = "#\x007F{0}\x007F{1}#";
            const string condFormat = "#{0}\x007F{1}\x007F{2}#";
            string[] data = (string[])node.Tag;
            if (data[0] == "CONDITION")
            {
                string[] condValues = DocumentSettingsCommon.StripCondition(node.Text);
                return String.Format(condFormat, data[1], condValues[1], condValues[2]);
            }
            if (data[0] == "OPERATION")
            {
                string info = "";
                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    info += BuildLeafFormat(node.Nodes[i]);
                }
                return String.Format(leafFormat, data[1], info);
            }
            return "";
        }

        /// <summary>
        /// Returns headers, field codes and format. For roots X (code A, one child) and Y (code B,
        /// no child): res[0] = "X\r\nY\r\n", res[1] = "$A$B$", and res[2] = "$" + leaf(X child) +
        /// "#$#$". Only the first child of each root is serialized. An exception gives null.
        /// </summary>
        private string[] GetSaveableFormatData()
        {
            const string formatHeaders = "";
            const string formatFields = "$";
            const string formatFormat = "$";
            const string formatDelimiter = "$";
            const string lineDelimiter = "#$";
            string[] res = { formatHeaders, formatFields, formatFormat };
            try 
            {
                foreach (UltraTreeNode root in m_fmtTree.Nodes)
                {
                    res[0] += String.Format("{0}\r\n", root.Text);
                    var typeTagData = (string[])root.Tag;
                    res[1] += String.Format("{0}{1}", typeTagData[1], formatDelimiter);
                    if (root.Nodes.Count > 0)
                    {
                        res[2] += BuildLeafFormat(root.Nodes[0]);
                    }
                    res[2] += lineDelimiter;
                }
                // An empty tree still sends "$#$" for the codes and the format, instead of a lone
                // "$".
                if (m_fmtTree.Nodes.Count == 0)
                {
                    res[1] = formatDelimiter + lineDelimiter;
                    res[2] = formatDelimiter + lineDelimiter;
                }
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка получения формата дерева", ex);
                res = null;
            }
            return res;
        }

        /// <summary>
        /// Sends the flattened tree with the setting code, property code (PropertyDescription[1])
        /// and user id. A null result from GetSaveableFormatData becomes a failed ServerResult.
        /// </summary>
        public ServerResult SaveToWebService()
        {
            try
            {
                string[] fmtData = GetSaveableFormatData();
                if (fmtData == null) return ServiceWrapper.GetResultObject(null, false, "Ошибка получения формата дерева.", "");
                ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if(!service.S)
                {					
                    return service;
                }
                var res = service.Service.SaveFmtPrim(SmartClientSettings.ConnectionString, m_settingCode, PropertyDescription[1], fmtData, m_users.CurrentUid);         			
                if (res.S)
                {
                    // The header text becomes the displayed property value, and the change flag is
                    // set only on a successful save.
                    PropertyDescription[m_baseLength] = fmtData[0];
                    m_dataHasChanged = true;
                }
                else
                {
                    ClientLogger.Error(String.Format("Ошибка на сервисе при сохранении FMT_PRIM{0}", res.L));
                }
                return res;
            }
            catch(Exception ex)
            {
                ClientLogger.Error("Ошибка сохранения описания формата строки FMT_PRIM через WEB-сервис", ex);
                return ServiceWrapper.GetResultObject(null, ex);
            }
        }
        /// <summary>
        /// Fetches the packed format arrays for this setting, property code and user. A null
        /// payload, a service error or an exception leaves m_fmtData null, so RenderData shows an
        /// empty tree and SelectQuery returns false.
        /// </summary>
        public override ServerResult GetFromWebService(KSSmartService service)
        {
            try 
			{
                ServerGetResult sService = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if(!sService.S)
                {					
                    return sService;
                }
                var res = sService.Service.GetFmtData(SmartClientSettings.ConnectionString, m_settingCode, 
                                                                       PropertyDescription[1], m_users.CurrentUid);
                if (res.S)
                {					
                    m_fmtData = res.D != null ? Misc.UnPackData<string[][][]>(res.D as byte[]) : null;
                }
                else
                {
                    ClientLogger.Error(String.Format("Ошибка на сервисе при получении формата строки. {0}", res.L));
                    m_fmtData = null;
                }
                return res;
			}
			catch (Exception ex)
			{
                ClientLogger.Error("Ошибка загрузки данных типа FMT_PRIM через WEB-сервис", ex);
                m_fmtData = null;
                return ServiceWrapper.GetResultObject(null, ex);
			}
        }
        #endregion
    }
} 
