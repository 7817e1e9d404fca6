/*
 * Lets a user view, edit, check and save the operation tree of one document setting, and also
 * export, import and rebuild it through the web service. GetFromWebService loads the data as
 * nested string arrays, and RenderData turns it into an UltraTree plus three combo boxes and a
 * dictionary button. The edit methods then change each node's Tag array in place and mark it
 * "insert" or "update"; deleted saved nodes are queued instead. SaveToWebService validates the
 * tree, sends the queued deletions, renumbers the operations and saves nodes parent-first. It then
 * stores the root texts as the property value. The per-session collections exist only while
 * ShowEditForm's dialog is open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.Misc;
using KSCommon.Services;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Service;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Дескриптор параметра - веб-отчета
    /// </summary>
    public class DocPropertyOper : DocPropertyBase, ISetable
    {
        #region Поля/Свойства

        /// <summary>
        /// Index in PropertyDescription of the slot that holds the property value.
        /// CalcPropertyValue reads that slot and SmartSave rewrites it with the tree's text.
        /// </summary>
        private const int m_baseLength = 5;

        /// <summary>
        /// Size of a node's Tag array. Slot 0 is the server key, 1 the text and 2 the type code.
        /// Slots 3 to 5 carry parent code, field type and values or dictionary code. Slot 6 is the
        /// edit state: "insert", "update" or "" once saved.
        /// </summary>
        private const int m_tagLength = 7;

        /// <summary>
        /// Supplies the current user id for resets and for SaveParamValue.
        /// </summary>
        private readonly DocumentSettingsUsers m_users;

        /// <summary>
        /// Loaded data, indexed as follows. [0][0] is a header row: [0] is the automat id sent to
        /// most service calls, [4] the operation dictionary code, [5] the SQL-generation flag and
        /// [6] the caption. [1] holds the field rows, and [2] holds the tree rows in depth-first
        /// order.
        /// </summary>
        private string[][][] m_operData;

        /// <summary>
        /// Field rows keyed by the string form of their index in the field combo box, so a field
        /// name is found by IndexOf in the combo and then by that index here. A name missing from
        /// the combo gives key "-1".
        /// </summary>
        private Dictionary<string, string[]> m_fieldValues;

        /// <summary>
        /// The tree and the controls below are handed in by RenderData; every edit method that uses
        /// them needs RenderData to have run first.
        /// </summary>
        private UltraTree m_operTree;

        private ComboBox m_fieldComboBox;

        private ComboBox m_functionComboBox;

        private ComboBox m_valueComboBox;

        private UltraButton m_dictButton;

        /// <summary>
        /// Set by InsertOperation so that ShowNewOperationForm can return the node it added. It is
        /// null when the user declined a duplicate.
        /// </summary>
        private UltraTreeNode m_insertedNode;

        /// <summary>
        /// Saved nodes the user deleted in this session. FinallyDelete sends them to the server; it
        /// is null outside ShowEditForm.
        /// </summary>
        private List<UltraTreeNode> m_removedItems;

        /// <summary>
        /// Clipboard for CutNode and CopyNode. PasteNode adds it to the tree and clears it.
        /// </summary>
        private UltraTreeNode m_bufferNode;

        /// <summary>
        /// Selected dictionary links per condition key, cached for the session by ShowCondEditForm.
        /// CheckForSave sends them with the condition; null outside ShowEditForm.
        /// </summary>
        private Dictionary<string, string[]> m_conditionChecks;

        /// <summary>
        /// Placeholder text of a fresh condition. CheckBranch rejects a condition whose field is
        /// still this text.
        /// </summary>
        private readonly string m_newCondText = "Условие";

        private readonly string m_settingCode = "";

        private string m_saveErrMess = "";

        public string SaveErrorMessage { get { return m_saveErrMess; } }

        /// <summary>
        /// True when the header's flag slot equals "true", ignoring case; false when nothing is
        /// loaded.
        /// </summary>
        public bool AllowSqlGen { get { return m_operData != null && m_operData[0][0][5].ToLower() == "true"; } }

        public string Caption { get { return m_operData != null ? m_operData[0][0][6] : ""; } }

        #endregion

        #region Конструктор

        /// <summary>
        /// Only stores references. The operation data itself comes later from GetFromWebService.
        /// </summary>
        public DocPropertyOper(string settCode, 
            DocumentSettingsUsers usersLink,
            string[] propDescr)
            : base(propDescr)
        {
            m_users = usersLink;
            m_settingCode = settCode;
            PropertyDescription = propDescr;
        }

        #endregion

        #region Работа с формой

        /// <summary>
        /// Creates the per-session collections before the dialog opens and drops them after it
        /// closes. This means ShowCondEditForm, DeleteElem and saving work only while the dialog is
        /// shown.
        /// </summary>
        public override void ShowEditForm()
        {
            m_dataHasChanged = false;
            m_removedItems = new List<UltraTreeNode>();
            m_conditionChecks = new Dictionary<string, string[]>();

            FormDocumentSettingsOper fds = new FormDocumentSettingsOper(this);
            fds.ShowDialog();

            //Если данные изменились
            m_dataHasChanged = fds.DataSaved || fds.DataHasChanged;

            m_removedItems = null;
            m_conditionChecks = null;
        }

        /// <summary>
        /// Установка значения дескриптора
        /// </summary>
        protected override void CalcPropertyValue()
        {
            // The value is the text SmartSave last wrote into this slot: one root operation text
            // per line.
            m_propValue = PropertyDescription[m_baseLength];
        }

        public override ServerResult ResetUserProperty()
        {
            // Differs from ResetAll only in the final flag passed to ResetProperty: false here,
            // true there.
            return DocSetting.ResetProperty(m_settingCode, PropertyCode, m_users.CurrentUid, false);
        }

        public override ServerResult ResetAll()
        {
            return DocSetting.ResetProperty(m_settingCode, PropertyCode, m_users.CurrentUid, true);
        }

        #endregion

        #region Работа с деревом операций

        /// <summary>
        /// Добавляет ветвь операции
        /// </summary>
        /// <param name="parentNode">Родительская нода</param>
        /// <param name="propArr">Массив данных дескриптора</param>
        /// <param name="startIndex">Стартовая позиция обработки</param>
        private static int AddSubTree(UltraTreeNode parentNode, string[][] propArr, int startIndex)
        {
            // Walks rows after startIndex while their parent code matches and returns the index of
            // the first row outside this subtree. Example: rows A(root), B(parent A), C(parent B),
            // D(parent A), E(parent X). The call for A adds B, and recursion adds C and returns 3.
            // It then adds D, stops at E and returns 4, where RenderData starts the next root.
            int iRet = startIndex;
            string parentCode = propArr[startIndex][0];
            //Следующая строка
            ++iRet;

            Image imgScript = AssemblyHandler.GetImage("script");
            Image imgFunction = AssemblyHandler.GetImage("function");

            // The loop relies on the rows being in depth-first order. A child that appears after
            // another subtree's rows is never attached.
            while (iRet < propArr.Length)
            {
                //Смотрим, не наш ли?
                var rowParentCode = propArr[iRet][3];
                // A null parent code always ends the subtree, so a null code never counts as a
                // match, even against a null parent code.
                if (rowParentCode != parentCode || rowParentCode == null) break;
                
                //Он, это наш!
                UltraTreeNode childNode = new UltraTreeNode(iRet.ToString(), propArr[iRet][1]);
                // The node keeps a reference to the row array itself, so later edits to the Tag
                // also change the loaded data.
                childNode.Tag = propArr[iRet];

                // The node key is the row index, which is unique within one load.
                parentNode.Nodes.Add(childNode);

                //Рекурсивно обрабатываем дочерние элементы для данного
                int nextIndex = AddSubTree(childNode, propArr, iRet);

                if (propArr[iRet][2] == "AUTO_EXPR")
                {
                    childNode.Override.NodeAppearance.Image = imgScript; 
                }
                else
                {
                    childNode.Override.NodeAppearance.Image = imgFunction;
                }

                // The icon is set after the recursion; children are attached either way, because
                // the recursive call only needs the node object.
                childNode.Expanded = true;
                // Skips past all rows the recursion consumed, so each row is added exactly once.
                iRet = nextIndex;
            }

            return iRet;
        }

        /// <summary>
        /// Построение дерева операций
        /// </summary>
        /// <param name="tree">Дерево для построения</param>
        public bool RenderData(UltraTree tree, ComboBox fieldBox, ComboBox funcBox, ComboBox valueBox,
            UltraButton dictionaryButton)
        {
            ClientLogger.Debug("Строим дерево операций");
            // The header's first slot holding $OPER_GET_ERROR$ is treated as a failed load.
            if (m_operData == null || m_operData[0][0][0] == "$OPER_GET_ERROR$" ||
                tree == null)
            {
                ClientLogger.Error("Ошибка построения дерева операций");
                return false;
            }

            try
            {
                // The controls are stored for the edit methods. These references remain set even
                // if building the tree throws later.
                m_operTree = tree;
                m_fieldComboBox = fieldBox;
                m_functionComboBox = funcBox;
                m_valueComboBox = valueBox;
                m_dictButton = dictionaryButton;

                // Rebuilt on every render so that combo indexes and dictionary keys stay in step.
                // A duplicate field name would still get its own index key.
                m_fieldValues = new Dictionary<string, string[]>();

                fieldBox.Items.Clear();
                string[][] fields = m_operData[1];
                foreach (string[] fieldRow in fields)
                {
                    int index = fieldBox.Items.Add(fieldRow[0]);
                    m_fieldValues.Add(index.ToString(), fieldRow);
                }

                int i = 0;
                tree.Nodes.Clear();

                Image imgOperation = AssemblyHandler.GetImage("operation");

                // Every row that AddSubTree returns at is treated as a root, whatever its parent
                // code.
                while (i < m_operData[2].Length)
                {
                    // Это корневой элемент.
                    string[] propRowArr = m_operData[2][i];
                    UltraTreeNode newNode = new UltraTreeNode(i.ToString(), propRowArr[1]);
                    newNode.Tag = propRowArr;

                    newNode.Override.NodeAppearance.Image = imgOperation;                    
                    tree.Nodes.Add(newNode);

                    //Добавление остальных веток дерева
                    i = AddSubTree(newNode, m_operData[2], i);
                    newNode.Expanded = true;
                }
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка построения дерева операций", exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Определяет, что элемент - операция
        /// </summary>
        public bool IsOperation(UltraTreeNode node)
        {
            if (node == null || node.Tag == null) return false;

            try
            {
                // The type checks below share this shape: a missing or non-array Tag gives false,
                // and an exception is logged and gives false.
                string[] nodeValue = node.Tag as string[];

                if (nodeValue == null) return false;

                return nodeValue[2] == "OPERATION";
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка определения типа листа(является ли операцией)", e);
            }

            return false;
        }

         /// <summary>
        /// Определяет, что элемент - функция
        /// </summary>
        public bool IsFunction(UltraTreeNode node)
        {
            if (node == null || node.Tag == null) return false;

            try
            {
                string[] nodeValue = node.Tag as string[];

                if (nodeValue == null) return false;

                // Matches any type code containing AUTO_OPERATOR_, so AND, OR and NOT all count as
                // functions.
                return nodeValue[2].IndexOf("AUTO_OPERATOR_") >= 0;
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка определения типа листа(является ли функцией)", e);
            }

            return false;
        }

        /// <summary>
        /// Определяет, что элемент - условие
        /// </summary>
        public bool IsCondition(UltraTreeNode node)
        {
            if (node == null || node.Tag == null) return false;

            try
            {
                string[] nodeValue = node.Tag as string[];

                if (nodeValue == null) return false;

                return nodeValue[2] == "AUTO_EXPR";
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка определения типа листа(является ли условием)", e);
            }

            return false;
        }

        /// <summary>
        /// Определяет, что для данного условия есть справочник
        /// </summary>
        public bool HasDictionary(UltraTreeNode node)
        {
            if (node == null || node.Tag == null) return false;

            try
            {
                string[] nodeValue = node.Tag as string[];

                if (nodeValue == null) return false;

                // A dictionary condition takes its value from ShowCondEditForm, not from the value
                // combo.
                return nodeValue[2] == "AUTO_EXPR" && nodeValue[4] == "Справочник";
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка определения типа листа(является ли условием)", e);
            }

            return false;
        }

        /// <summary>
        /// Анализ выбранного условия, установка правого поля свойств условия выбора
        /// </summary>
        public void SetConditionCombos(UltraTreeNode node)
        {
            // Does nothing for nodes that are not conditions, so it can be called for any selected
            // node.
            if (!IsCondition(node)) return;

            string[] nodeValue = node.Tag as string[];

            if (nodeValue == null) return;

            //Анализируем поле свойств узла и устанавливаем значения выпадающих списков для данного узла
            string[] args = DocumentSettingsCommon.StripCondition(node.Text);

            // Gives -1, meaning no selection, when the condition's field is not in the combo, for
            // example the placeholder text.
            m_fieldComboBox.SelectedIndex = m_fieldComboBox.Items.IndexOf(args[0].Trim());

            // The default is a free-text box holding the current value. Only list-type fields
            // switch to a fixed drop-down.
            m_valueComboBox.DropDownStyle = ComboBoxStyle.Simple;
            m_valueComboBox.Items.Clear();
            if (nodeValue[4] == "Список значений")
            {
                // For a list field, slot 5 holds the allowed values comma-separated, e.g. "Да,Нет"
                // gives two entries.
                string[] tmpStrs = nodeValue[5].Split(',');
                foreach (var tmpStr in tmpStrs)
                {
                    m_valueComboBox.Items.Add(tmpStr);
                }
                m_valueComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            }
            else m_valueComboBox.Items.Add(args[2]);

            m_functionComboBox.Items.Clear();

            // These four apply to every field type. Ordering comparisons are added only for
            // numeric fields.
            string[] funcs = new[] { "=", "<>", "= Пусто", "= Не пусто" };
            foreach (string funcStr in funcs)
            {
                m_functionComboBox.Items.Add(funcStr);
            }
            if (nodeValue[4] == "Числовое значение")
            {
                var strs = new[] { "<", "<=", ">", ">=" };
                foreach (string tmpStr in strs)
                {
                    m_functionComboBox.Items.Add(tmpStr);
                }
            }

            //Если значение не пустое или не Не пустое
            if (args[2] != "Пусто" && args[2] != "Не пусто")
            {
                // Both indexes become -1 if the stored text is not among the offered items.
                m_functionComboBox.SelectedIndex = m_functionComboBox.Items.IndexOf(args[1]);
                m_valueComboBox.SelectedIndex = m_valueComboBox.Items.IndexOf(args[2]);
            }
            else
            {
                // An empty/non-empty test has no right-hand value, so the value combo is reduced
                // to one blank entry and locked along with the dictionary button.
                m_valueComboBox.Items.Clear();
                m_valueComboBox.Items.Add("");
                m_valueComboBox.SelectedIndex = 0;
                m_valueComboBox.Enabled = false;
                m_dictButton.Enabled = false;
                // Text split this way keeps the function as "=" and puts "Пусто" in the value
                // part. Joining them rebuilds the combo item, e.g. "=" + " " + "Пусто" gives "=
                // Пусто".
                m_functionComboBox.SelectedIndex = m_functionComboBox.Items.IndexOf(args[1] + " " + args[2]);
            }
        }

        /// <summary>
        /// Реакция на изменение выбора поля сравнения для условия
        /// </summary>
        public void ProcessFieldChange(UltraTreeNode node, bool clearValue)
        {
            // Precondition: RenderData has filled the combos. A negative selection means nothing
            // chosen, and the node is left as it is.
            if (!IsCondition(node)) return;

            if (m_fieldComboBox.SelectedIndex < 0) return;

            string[] nodeValue = node.Tag as string[];

            if (nodeValue == null) return;

            //Атрибуты условия
            string[] condParams = DocumentSettingsCommon.StripCondition(node.Text);

            //Новое значение первого поля
            string fieldValue = m_fieldComboBox.Items[m_fieldComboBox.SelectedIndex] as string;


            // Only the field part changes; the function and, unless clearValue is set, the value
            // stay as they were.
            condParams[0] = fieldValue; // Левое

            if (clearValue)
            {
                condParams[2] = "";     //Правое очищается
            }

            // The node text is rebuilt from the three parts separated by single spaces.
            node.Text = string.Join(" ", condParams);

            //Получение данных (информации о типе поля) для правого поля сравнения 
            string[] rightProp = m_fieldValues[m_fieldComboBox.SelectedIndex.ToString()];

            if (rightProp == null) return;

            // The condition takes its field type and its value list or dictionary code from the
            // chosen field row. Validation and saving read these two slots.
            nodeValue[4] = rightProp[2];
            nodeValue[5] = rightProp[3];
            // An unsaved node stays "insert"; otherwise it becomes "update", so CheckForSave sends
            // it.
            if (nodeValue[6] != "insert") nodeValue[6] = "update";

            // Rebuilds the function and value choices for the new field type.
            SetConditionCombos(node);
        }

        /// <summary>
        /// Реакция на изменение функции сравнения для условия
        /// </summary>
        public void ProcessFunctionChange(UltraTreeNode node)
        {
            //Проверяем на нужный тип 
            if (!IsCondition(node)) return;

            string[] nodeValue = node.Tag as string[];

            if (nodeValue == null) return;

            string[] condParams = DocumentSettingsCommon.StripCondition(node.Text);

            // Reads the chosen item by index, so a function must be selected before this is
            // called.
            string funcValue = m_functionComboBox.Items[m_functionComboBox.SelectedIndex] as string;

            // The placeholder is blanked so that the condition text does not keep "Условие" as its
            // field.
            if (condParams[0].Trim() == m_newCondText) condParams[0] = "";

            condParams[1] = funcValue;

            // Проверяем на спец. значения
            if (funcValue == "= Пусто" || funcValue == "= Не пусто")
            {
                // An empty/non-empty test drops any earlier value; CheckBranch accepts an empty
                // value only for these two functions.
                condParams[2] = "";

                m_valueComboBox.Items.Clear();
                m_valueComboBox.Items.Add("");
                m_valueComboBox.SelectedIndex = 0;
                m_valueComboBox.Enabled = false;
                m_dictButton.Enabled = false;
            }
            else m_valueComboBox.Enabled = !HasDictionary(node);

            node.Text = string.Join(" ", condParams);

            if (nodeValue[6] != "insert") nodeValue[6] = "update";
        }

        /// <summary>
        /// Реакция на изменение значения для правого выражения в условии выбора
        /// </summary>
        public void ProcessValueChange(UltraTreeNode node)
        {
            if (!IsCondition(node)) return;

            // Dictionary conditions ignore typed text; their value is set only by
            // ShowCondEditForm.
            if (HasDictionary(node)) return;
            
            string[] nodeValue = node.Tag as string[];

            if (nodeValue == null) return;

            string[] condParams = DocumentSettingsCommon.StripCondition(node.Text);

            // Text is used rather than the selected item, so this works for both the free-text and
            // the drop-down style.
            condParams[2] = m_valueComboBox.Text;

            node.Text = string.Join(" ", condParams);

            if (nodeValue[6] != "insert") nodeValue[6] = "update";
        }

        /// <summary>
        /// Вставка операции в дерево
        /// </summary>
        public ServerResult InsertOperation(string selectStr, string closeCode)
        {
            ClientLogger.Debug("Вставляем операцию в дерево");

            try
            {
                // Вычисляем номер операции
                int operNo = 0;

                // The next number is one more than the last root's leading number. An empty tree
                // starts at 1.
                if (m_operTree.Nodes.Count > 0)
                {
                    UltraTreeNode lastNode = m_operTree.Nodes[m_operTree.Nodes.Count - 1];
                    string[] operNoArr = lastNode.Text.Split('-');
                    // Parses the text before the first '-'; a root text without a leading number
                    // makes this throw, which the catch turns into a failed result.
                    operNo = int.Parse(operNoArr[0].Trim());
                }

                //Формируем данные для новой операции
                string[] nodeValues = new string[m_tagLength];

                // Example: close code "12" and display "Продажа" give "12 Продажа". After a last
                // root "3 - …" the node text becomes "4 - 12 Продажа".
                string selText = closeCode + " " + selectStr;

                // The key stays empty until CheckForSave stores the one returned by the server.
                nodeValues[0] = "";    // Ключ-кандидат
                nodeValues[1] = operNo + 1 + " - " + selText;
                nodeValues[2] = "OPERATION"; //Тип
                nodeValues[6] = "insert";

                // Проверяем не присутствует ли такой код
                int i = 0;
                
                bool anyWithCodePresence = false;
                // The duplicate test is a substring match against every root's text, stopping at
                // the first hit.
                while (i < m_operTree.Nodes.Count && !anyWithCodePresence)
                {
                    anyWithCodePresence = m_operTree.Nodes[i].Text.IndexOf(selText) >= 0;
                    i++;
                }

                // A declined duplicate is not an error: the result is still success, but
                // m_insertedNode is null.
                if (!anyWithCodePresence || System.Windows.Forms.MessageBox.Show("В документе операция уже присутствует. Добавить еще?", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    UltraTreeNode newNode = new UltraTreeNode(nodeValues[1]);
                    newNode.Tag = nodeValues;

                    newNode.Override.NodeAppearance.Image = AssemblyHandler.GetImage("operation");

                    m_operTree.Nodes.Add(newNode);
                    //Сохраняем в переменной класса указатель на новый элемент 
                    m_insertedNode = newNode;
                }
                else
                    m_insertedNode = null;

                return ServiceWrapper.GetResultObject(null, true);
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка вставки операции в дерево", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Вставка новой операции
        /// </summary>
        public UltraTreeNode ShowNewOperationForm()
        {
            //Схема документа
            DocumentSchema schema = new DocumentSchema(m_operData[0][0][4]);
            // The operation dictionary schema must load, otherwise no choice is offered.
            ObjectManager mng = ObjectManager.PrepareManager(schema);
            if (mng == null || mng.Load() == null)
            {
                ClientLogger.Error("Не удалось загрузить схему справочника");
                return null;
            }

            //Выводим справочник с выбором
            Dictionary dict = 
                Dictionary.PrepareDictionary(m_operData[0][0][4], new[] { schema.CloseCode });

            if (!dict.GetDictionaryWithProgress()) return null;

            dict.MarkerEnabled = false;

            if (!dict.Show()) return null;

            // ShowErrMsg returning true means the insert failed and the message was shown.
            if (CommonUtils.ShowErrMsg(InsertOperation(dict.DisplayString, dict.Values[0]),
                "Ошибка вставки операции. "))
                return null;

            // Returns the node InsertOperation stored, or null when the user declined a duplicate.
            return m_insertedNode;
        }

        /// <summary>
        /// Удаление элемента дерева
        /// </summary>
        public bool DeleteElem(UltraTreeNode node)
        {
            ClientLogger.Debug("Удаляем элемент дерева");
            try
            {
                // Nodes already on the server are queued for FinallyDelete. Unsaved "insert" nodes
                // just leave the tree. Only the node itself is queued, not its descendants.
                string[] nodeValues = node.Tag as string[];

                //Если был уже сохранен, то вставляем в массив на удаление
                if (nodeValues != null && nodeValues[6] != "insert")
                {
                    m_removedItems.Add(node);
                }
                node.Remove();
                return true;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка удаления элемента из дерева", exception);
            }
            return false;
        }

        /// <summary>
        /// Вставка нового условия
        /// </summary>
        public UltraTreeNode ShowNewConditionForm(UltraTreeNode node)
        {
            // Returns the new node or null when the node is missing, has no Tag, the dialog is
            // cancelled, or an exception occurs.
            if (node == null)
            {
                ClientLogger.Debug("Невозможно вставить новое значение, node == null");
                return null;
            }

            string[] nodeValues = node.Tag as string[];

            if (nodeValues == null)
            {
                ClientLogger.Debug("Невозможно вставить новое значение, node == null");
                return null;
            }

            UltraTreeNode newNode;

            try
            {
                bool needChangeType;
                // On a function the user chooses: Yes wraps in a new NOT, No adds a child
                // condition, and Cancel aborts.
                if (nodeValues[2].IndexOf("AUTO_OPERATOR_") >= 0)
                {
                    FormDocumentSettingsOperAsk fdsOperAsk = 
                        new FormDocumentSettingsOperAsk(FormDocumentSettingsOperAsk.DialogAskMode.OperAsk);

                    //Решаем, что делать вложенным элементом - дочерний или родительский
                    DialogResult dlgRes = fdsOperAsk.ShowDialog();

                    needChangeType = dlgRes == DialogResult.Yes;

                    if (dlgRes == DialogResult.Cancel) return null;
                }
                else
                {
                    // A NOT is added when the current node is a condition, or an operation that
                    // already has children. A condition is added directly only to an empty
                    // operation.
                    needChangeType = nodeValues[2] != "OPERATION" || node.Nodes.Count != 0;
                }


                //создаем массив для новой строки
                string[] newItemValues = new string[m_tagLength];

                // The "new" suffix marks an unsaved condition. GetConditionChecked then returns an
                // empty list without asking the server.
                newItemValues[0] = (new Random().Next()) + "new";
                newItemValues[6] = "insert";

                if (needChangeType)
                {
                    //Создаем новый элемент (текст задается после задания свойств атрибутов) на уровне... если текущий выбран оператор
                    var parentNode = node;
                    // The NOT goes under the operation itself, or otherwise beside the current
                    // node under the current node's parent.
                    if (!(nodeValues[2] == "OPERATION"))
                    {
                        parentNode = node.Parent;
                    }
                    // The NOT goes first under an operation, or otherwise at the current node's
                    // position. Its text is fixed, so its item values are filled in right after.
                    newNode = parentNode.Nodes.Insert(ReferenceEquals(parentNode, node) ? 0 : node.Index, new Random().Next().ToString(), "НЕ");

                    newItemValues[1] = "НЕ";
                    newItemValues[2] = "AUTO_OPERATOR_NOT";
                    //Заносим данные для нового элемента

                    //Переносим потомков на уровень ниже нового элемента 
                    if (nodeValues[2] != "AUTO_EXPR")
                    {
                        // Iterates over a copy because nodes are removed from the collection
                        // during the loop. Every sibling except the NOT, including the current
                        // function, moves under the NOT, e.g. operation → AND becomes operation →
                        // NOT → AND.
                        var enumerator = new List<UltraTreeNode>(parentNode.Nodes).GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            var child = enumerator.Current;
                            if (!ReferenceEquals(newNode, child))
                            {
                                child.Remove();
                                newNode.Nodes.Add(child);
                            }
                        }
                    }
                    else
                    {
                        //просто переносим текущую ноду
                        node.Remove();
                        // For a condition only that one node moves, e.g. AND → [C, D] becomes AND
                        // → [NOT → C, D]. CheckBranch requires a NOT to have exactly one child.
                        newNode.Nodes.Add(node);
                    }
                    //Изменяем вид узла
                    newNode.Override.NodeAppearance.Image = AssemblyHandler.GetImage("function");
                    newNode.Expanded = true;

                }
                else
                {
                    //Создаем новый элемент (текст задается после задания свойств атрибутов) присоединяем его к 
                    //списку дочерних текущего узла
                    newNode = new UltraTreeNode(new Random().Next().ToString(), m_newCondText);
                    newNode.Override.NodeAppearance.Image = AssemblyHandler.GetImage("script");

                    //Заносим данные для нового элемента
                    newItemValues[1] = m_newCondText;
                    // Slot 3 stays null. The field type is set to "CONDITION" until a field is
                    // chosen, which overwrites it from the field row.
                    newItemValues[2] = "AUTO_EXPR";
                    newItemValues[3] = null;
                    newItemValues[4] = "CONDITION";

                    // The new condition is appended at the end of the current node's children.
                    node.Nodes.Add(newNode);
                }
                //Присваиваем массив данных тегу свойств нового элемента
                newNode.Tag = newItemValues;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка вставки нового элемента", exception);
                newNode = null;
            }

            return newNode;
        }

        /// <summary>
        /// Вызов формы редактирования функции 
        /// </summary>
        public bool ShowEditFunctionForm(UltraTreeNode node)
        {
            //Проверяем на нужный тип
            if (!IsFunction(node))
                return false;

            string[] nodeValues = node.Tag as string[];

            if (nodeValues == null)
            {
                ClientLogger.Error("Ошибка редактирования функции. Tag == null");
                return false;
            }

            // Functions are chosen from a logical-operator dictionary. It is not cached, so it is
            // reloaded on each call.
            Dictionary dict = Dictionary.PrepareDictionary("DICTIONARY_SETTINGS_LOGICAL", new[] { "CODE" });
            dict.MarkerEnabled = false;
            dict.IsCacheable = false;

            var nodesCount = node.Nodes.Count; //Колличество детей для функции
            //В случае одного или трех условий для операторов NOT, AND, OR нужно выводить полный список, иначе 
            //только {AND, OR}
            if (nodesCount > 1)
            {
                // With more than one child only AND/OR are offered; with zero or one child only
                // NOT is offered.
                dict.CustomFilter = "CODE<>'AUTO_OPERATOR_NOT'";
            }
            else
            {
                dict.CustomFilter = "CODE<>'AUTO_OPERATOR_AND' AND CODE<>'AUTO_OPERATOR_OR'";
            }

            if (!dict.GetDictionaryWithProgress()) return false;

            // The filter set above is applied only from here on.
            dict.Filtered = true;

            if (!dict.Show()) return false;

            var res = "";
            // Slot 2 becomes the chosen dictionary code. Any code other than the three below
            // leaves the node text empty.
            nodeValues[2] = dict.Values[0]; //в 2 поле - код значения
            if (nodeValues[2] == "AUTO_OPERATOR_AND") res = "И";
            if (nodeValues[2] == "AUTO_OPERATOR_OR") res = "ИЛИ";
            if (nodeValues[2] == "AUTO_OPERATOR_NOT") res = "НЕ";
            if (nodeValues[6] != "insert") nodeValues[6] = "update";

            // Text and slot 1 are kept equal; CheckForSave reads a child condition's text from
            // slot 1.
            nodeValues[1] = res;
            node.Text = res;

            return true;
        }

        /// <summary>
        /// Операция "Вырезать"
        /// </summary>
        public bool CutNode(UltraTreeNode node)
        {
            ClientLogger.Debug("Вырезаем элемент дерева");
            try
            {
                // The node keeps its subtree and Tag while it waits in the buffer.
                m_bufferNode = node;

                node.Remove();

                string[] nodeValues = m_bufferNode.Tag as string[];
                
                // A cut node is marked "update" so that its new parent's key is sent when it is
                // saved.
                if (nodeValues != null)
                {
                    // Обновляем данные о родителе
                    nodeValues[6] = "update";
                    return true;
                }
                
                ClientLogger.Error("Ошибка вырезания элемента. Tag == null");
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка операции 'Вырезать'", exception);
            }
            return false;
        }

        /// <summary>
        /// Операция "Копировать"
        /// </summary>
        public bool CopyNode(UltraTreeNode node)
        {
            ClientLogger.Debug("Копируем элемент дерева");
            try
            {
                // FullCopyNode builds the copy; only the copy's root state is set to "insert"
                // here.
                m_bufferNode = DocumentSettingsCommon.FullCopyNode(node);

                string[] nodeValues = m_bufferNode.Tag as string[];
                
                if (nodeValues != null)
                {
                    // Обновляем данные о родителе
                    nodeValues[6] = "insert";
                    return true;
                }
                
                ClientLogger.Error("Ошибка копирования элемента. Tag == null");
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка операции 'Копировать'", exception);
            }
            return false;
        }

        /// <summary>
        /// Операция "Вставить"
        /// </summary>
        public bool PasteNode(UltraTreeNode parentNode)
        {
            try
            {
                // Adds the buffered node as the last child, then clears the buffer, so each cut or
                // copy can be pasted once.
                parentNode.Nodes.Add(m_bufferNode);
                m_bufferNode = null;
                return true;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка операции 'Вставить'", exception);
            }
            return false;
        }

        /// <summary>
        /// Перемещает операцию на шаг
        /// </summary>
        /// <param name="operNodeInd">Индекс перемещаемой операции в дереве</param>
        /// <param name="downMove">Направление движения</param>
        public bool MoveOperationOneStep(int operNodeInd, bool downMove)
        {
            // Works only on root operations, by their index in the tree.
            if (operNodeInd < 0 || operNodeInd >= m_operTree.Nodes.Count)
            {
                ClientLogger.Debug("Невозможно переместить операцию. Индекс операции выходит за пределы дерева");
                return false;
            }

            // Текущая операция
            UltraTreeNode operNode = m_operTree.Nodes[operNodeInd];
            UltraTreeNode anotherOperNode = null;

            // Разделяем её номер и текст
            string[] operCodeArr = operNode.Text.Split('-');
            // Parses the number before the first '-', e.g. "2 - 11 Б" gives 2.
            int curOperCode = int.Parse(operCodeArr[0].Trim());

            // Двигаем вверх/вниз
            if (downMove)
            {
                // Moving past either end leaves anotherOperNode null, and the method returns false
                // without changing anything.
                if (operNodeInd < m_operTree.Nodes.Count - 1)
                {
                    anotherOperNode = m_operTree.Nodes[operNodeInd + 1];
                    // Both nodes swap places and then swap their leading numbers, so the numbers
                    // stay in tree order.
                    operNode.Reposition(m_operTree.Nodes, operNodeInd + 1);
                }
            }
            else
            {
                if (operNodeInd > 0)
                {
                    anotherOperNode = m_operTree.Nodes[operNodeInd - 1];
                    operNode.Reposition(m_operTree.Nodes, operNodeInd - 1);
                }
            }

            if (anotherOperNode == null) return false;

            // Разеделяем номер и текст смежной с текущей операцией
            string[] anotherOperCodeArr = anotherOperNode.Text.Split('-');
            int anotherOperCode = int.Parse(anotherOperCodeArr[0].Trim());

            // Меняем их местами и обновляем текст узлов
            operCodeArr[0] = anotherOperCode.ToString();
            // Join uses '-' alone, e.g. "1 - 10 А" moved down becomes "2- 10 А". Any further '-'
            // in the text is restored by the split and join.
            operNode.Text = String.Join("-", operCodeArr);
            anotherOperCodeArr[0] = curOperCode.ToString();
            anotherOperNode.Text = String.Join("-", anotherOperCodeArr);

            return true;
        }

        /// <summary>
        /// Проверка ветви дерева
        /// </summary>
        private bool CheckBranch(UltraTreeNode node, out UltraTreeNode errNode, out string errorMessage)
        {
            // Returns true when the branch is valid. Otherwise errNode and errorMessage point at
            // the failing node. A missing Tag or an unknown type gives false with errNode null.
            string[] nodeValues = node.Tag as string[];
            errorMessage = "";
            errNode = null;
            if (nodeValues == null)
            {
                ClientLogger.Error("Ошибка проверки. Tag == null");
                return false;
            }

            bool bRet = false;

            // Rules by type: an operation may be empty, NOT needs exactly one child, AND/OR need
            // at least two, and a condition needs a field, a function and a suitable value.
            switch (nodeValues[2])
            {
                //Операции
                case "OPERATION":
                    bRet = true;
                    // Only the operation's first child is checked, since a valid operation holds a
                    // single top function or condition.
                    if (node.HasNodes)
                    {
                        bRet = CheckBranch(node.Nodes[0], out errNode, out errorMessage);
                    }
                    break;

                //В случае HE - должно быть одно дочернее условие выбора
                case "AUTO_OPERATOR_NOT":
                    if (!node.HasNodes)
                    {
                        errNode = node;
                        errorMessage = "Функция не содержит условий выбора!";
                    }
                    else
                    {
                        // Zero children and more than one child get different messages.
                        bRet = node.Nodes.Count == 1;
                        if (bRet)
                        {
                            bRet = CheckBranch(node.Nodes[0], out errNode, out errorMessage);
                        }
                        else
                        {
                            errNode = node;
                            errorMessage = "Функция 'Не' содержит более одного условия!";
                        }
                    }
                    break;

                case "AUTO_OPERATOR_OR":
                case "AUTO_OPERATOR_AND":
                    //Или более
                    if (node.HasNodes)
                    {
                        // A single child fails; every child is then checked in order and the first
                        // failure stops the loop.
                        bRet = node.Nodes.Count > 1;
                        if (bRet)
                        {
                            foreach (UltraTreeNode childNode in node.Nodes)
                            {
                                if (!CheckBranch(childNode, out errNode, out errorMessage))
                                {
                                    bRet = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            errNode = node;
                            errorMessage = "Функция содержит только одно условие!";
                        }
                    }
                    else
                    {
                        errNode = node;
                        errorMessage = "Функция не содержит условий выбора!";
                    }
                    break;

                //Условия выбора
                case "AUTO_EXPR":
                    string[] condParams = DocumentSettingsCommon.StripCondition(node.Text);
                    // The field must be set and must not still be the placeholder.
                    if (condParams[0] == "" || condParams[0] == m_newCondText)
                    {
                        errNode = node;
                        errorMessage = "Операция содержит неопределенное условие!";
                        break;
                    }
                    if (condParams[1] == "")
                    {
                        errNode = node;
                        errorMessage = "Условие содержит неопределенное значение функции";
                        break;
                    }

                    //В случае Пусто и Не пусто проверка закончена
                    if (condParams[2] != "")
                    {
                        bRet = true;

                        //В случае Числового значения - проверяем только числовые
                        if (nodeValues[4] == "Числовое значение")
                        {
                            // Numeric values must be digits only, so "125" passes while "12.5" and
                            // "-3" fail.
                            bRet = Regex.IsMatch(condParams[2], "^\\d*$");
                            if (!bRet)
                            {
                                errNode = node;
                                errorMessage = "Строка содержит не только числа!";
                            }
                        }
                    }
                    else
                    {
                        // An empty value is valid only for the empty/non-empty tests.
                        if (condParams[1] == "= Пусто" || condParams[1] == "= Не пусто")
                            bRet = true;
                        else
                        {
                            errNode = node;
                            errorMessage = "В условии не указано значении сравенения!";
                        }
                    }

                    break;
                default:
                    bRet = false;
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// Checks each root in order. At the first invalid branch the failing node is made active
        /// and selected, and the method returns false with its message.
        /// </summary>
        public bool CheckAutomat(out string errorMessage)
        {
            errorMessage = "";
            //Проверяем каждый элемент, работают все функции?
            UltraTreeNode errNode;

            foreach (UltraTreeNode node in m_operTree.Nodes)
            {
                if (!CheckBranch(node, out errNode, out errorMessage))
                {
                    m_operTree.ActiveNode = errNode;
                    errNode.Selected = true;
                    return false;
                }
            }

            return true;
        }

        public void PrintAutomat()
        {

        }

        /// <summary>
        /// Открывает справочник с выбором условий обработки
        /// </summary>
        public bool ShowCondEditForm(UltraTreeNode node)
        {
            if (node == null)
            {
                ClientLogger.Error("Ошибка редактирования условия. node == null");
                return false;
            }
            string[] nodeValues = node.Tag as string[];
            if (nodeValues == null)
            {
                ClientLogger.Error("Ошибка редактирования условия. tag == null");
                return false;
            }

            string[] checkedValues = null;
            // The session cache is used before the server, so repeated edits of one condition keep
            // the user's last selection without a new request.
            if (m_conditionChecks.ContainsKey(nodeValues[0]))
            {
                checkedValues = m_conditionChecks[nodeValues[0]];
            }
            else
            {
                //Получаем список выделенных элементов
                ServerResult selVals = GetConditionChecked(nodeValues[0]);

                // A failed request shows its message, leaves checkedValues null and aborts the
                // edit.
                if (!CommonUtils.ShowErrMsg(selVals, "Ошибка получения списка выделенных элементов. "))
                    checkedValues = ((ServerQueryResult)selVals).D as string[];

                if (checkedValues == null) return false;

                // Caches the server's list under the condition key; unsaved conditions get an
                // empty list.
                m_conditionChecks[nodeValues[0]] = checkedValues;
            }

            // Slot 5 of a dictionary condition holds the dictionary code; the current links are
            // passed comma-joined to preselect them.
            Dictionary dict = Dictionary.PrepareDictionary(nodeValues[5], string.Join(",", checkedValues));

            if (!dict.GetDictionaryWithProgress()) return false;

            if (!dict.Show()) return false;

            // A shown dictionary without selected links changes nothing.
            if (dict.SelectedLinks == null) return false;

            if (nodeValues[6] != "insert") nodeValues[6] = "update";

            // The new links replace the cached ones and are what CheckForSave sends with the
            // condition.
            m_conditionChecks[nodeValues[0]] = dict.SelectedLinks;

            string[] condParams = DocumentSettingsCommon.StripCondition(node.Text);
            condParams[2] = dict.DisplayString;
            node.Text = string.Join(" ", condParams);

            // Slot 1 is synced to the new text, which includes the dictionary's display string as
            // the value.
            nodeValues[1] = node.Text;

            return true;
        }

        /// <summary>
        /// Возвращает список выделенных элементов условия (через WEB-сервис)
        /// </summary>
        private ServerResult GetConditionCheckedByWebService(string elemLink)
        {
            try
            {
                //Инициализируем строку вызова в соответствии с настройками клиента
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S) return srv;

                // Asks for the codes checked for one condition of this setting's automat; the
                // reply carries packed bytes.
                ServerQueryResult qres = srv.Service.GetConditionCheckedCodes(
                    SmartClientSettings.ConnectionString, m_settingCode, m_operData[0][0][0], elemLink);

                if (qres.S)
                {
                    // On success the packed bytes are replaced by the unpacked string array, which
                    // ShowCondEditForm casts.
                    qres.D = Misc.UnPackData<string[]>(qres.D as byte[]);
                }
                else
                    ClientLogger.Error(string.Format(
                        "Ошибка на сервисе при получении списка выбранных элементов. {0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения выделенных значений условия через WEB-сервис", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Возвращает список выделенных элементов условия (лового или правого выражения)
        /// </summary>
        /// <param name="elemLink">Линк в таблице, определяющий тип выражения</param>
        private ServerResult GetConditionChecked(string elemLink)
        {
            try
            {
                // Keys containing "new" belong to conditions created in this session, which have
                // no server data, so an empty list is returned.
                if (elemLink.Contains("new"))
                {
                    return ServiceWrapper.GetResultObject(new string[0], true);
                }
                ServerResult srv = GetConditionCheckedByWebService(elemLink);

                if (!srv.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при получении отмеченных элементов.{0}", srv.L));

                return srv;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения выделенных элементов.", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Удаляет операцию из дерева (через WEB-сервис)
        /// </summary>
        private ServerResult OperDeleteByWebService(string[] vals)
        {
            try
            {
                //Инициализируем строку вызова в соответствии с настройками клиента
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S) return srv;

                // An operation is deleted by its server key and its leading number, passed
                // together in one array.
                ServerResult qres = srv.Service.OperDelete(
                    SmartClientSettings.ConnectionString, m_operData[0][0][0], m_settingCode, vals);

                if (!qres.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при удалении операции. {0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка удаления данных на сервере для Operation", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Удаляет функцию или условие из дерева (через WEB-сервис)
        /// </summary>
        private static ServerResult ItemDeleteByWebService(string val)
        {
            try
            {
                //Инициализируем строку вызова в соответствии с настройками клиента
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S) return srv;

                // Functions and conditions are deleted by server key alone.
                ServerQueryResult qres = srv.Service.DeleteOperItem(
                    SmartClientSettings.ConnectionString, val);

                if (!qres.S)
                    ClientLogger.Error(string.Format(
                        "Ошибка на сервисе при удалении элемента дерева. {0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных на сервере для условия или функции", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Удаляет на сервере элементы автомата
        /// </summary>
        private ServerResult FinallyDelete()
        {
            ClientLogger.Debug("Удаляем указанные элементы из дерева");

            // The result starts as success only when nothing is queued; otherwise it reflects the
            // last service call made.
            ServerResult sr = ServiceWrapper.GetResultObject(null, m_removedItems == null || m_removedItems.Count==0);
            // Precondition: m_removedItems exists, i.e. the ShowEditForm dialog is open.
            foreach (UltraTreeNode node in m_removedItems)
            {
                if (node == null)
                {
                    ClientLogger.Error("Ошибка удаления элемента. node == null");
                    continue;
                }

                string[] nodeValues = node.Tag as string[];
                if (nodeValues == null)
                {
                    ClientLogger.Error("Ошибка удаления элемента. Tag == null");
                    continue;
                }

                try
                {
                    if (IsOperation(node))
                    {
                        // Takes the leading number of an operation's text, e.g. "4 - 12 Продажа"
                        // gives "4".
                        Regex operCodeRegEx = new Regex("^(\\d+)\\s*-\\s*.*$");
                        Match operCodeMatch = operCodeRegEx.Match(node.Text);
                        sr = OperDeleteByWebService(new []{nodeValues[0], operCodeMatch.Groups[1].Value.Trim()});
                    }
                    else
                    {
                        //Просто элемент дерева
                        sr = ItemDeleteByWebService(nodeValues[0]);
                    }

                    // The first failed deletion stops the loop; the rest stay queued.
                    if (!sr.S) break;
                }
                catch (Exception exception)
                {
                    ClientLogger.Error("Ошибка окончательного удаления элемента дерева.", exception);
                    sr = ServiceWrapper.GetResultObject(null, exception);
                    break;
                }
            }

            return sr;
        }

        /// <summary>
        /// Перенумерует операции 
        /// </summary>
        private bool ReorderOperations()
        {
            try
            {
                // Group 1 is the leading number and group 2 the rest. The rest is trimmed, so "3 -
                // 12 Продажа" in first place becomes "1- 12 Продажа".
                Regex operCodeRegEx = new Regex("^(\\d+)(.*)$");
                int operCode = 0;
                // Numbers the roots 1 to n in their tree order, so saved operation numbers match
                // positions after deletions and moves.
                foreach (UltraTreeNode operNode in m_operTree.Nodes)
                {
                    if (!operCodeRegEx.IsMatch(operNode.Text))
                    {
                        ClientLogger.Error("Не удалось перенумеровать операции. Ошибка формата названия");
                        return false;
                    }
                    // The node at index operCode is the current operNode, since operCode counts
                    // the loop steps.
                    Match operCodeMatch = operCodeRegEx.Match(m_operTree.Nodes[operCode].Text);
                    operNode.Text = (operCode + 1) + operCodeMatch.Groups[2].Value.Trim();
                    operCode++;
                }
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка перенумерации операций", exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Вставка операции Fin
        /// </summary>
        private ServerResult InsertOperationFinally(string opNum, string opCode)
        {
            try
            {
                //Инициализируем строку вызова в соответствии с настройками клиента
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);

                if (!srv.S) return srv;

                // Header slots 2 and 3 are passed with the number and code of the new operation.
                ServerQueryResult qres =
                    srv.Service.InsertOperation(
                        SmartClientSettings.ConnectionString,
                        m_operData[0][0][2],
                        m_operData[0][0][3],
                        new[] { opNum, opCode });

                if (!qres.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при вставике операции{0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных для Operation", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Вставка новой функции Fin
        /// </summary>
        private static ServerResult InsertFunctionFinally(string funcType, string parentLink, string[] childObjects)
        {
            try
            {
                //Инициализируем строку вызова в соответствии с настройками клиента
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);

                if (!srv.S) return srv;

                // childObjects is a flat list built by CheckForSave: type, key and, for
                // conditions, the field link, repeated per saved child.
                ServerQueryResult qres = srv.Service.FuncInsert(
                    SmartClientSettings.ConnectionString, funcType, parentLink, childObjects);

                if (!qres.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при вставке функции. {0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных для Operation", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Обновление функции Fin
        /// </summary>
        private static ServerResult UpdateFunctionFinally(string oid, string funcType, string parentLink)
        {
            try
            {
                //Инициализируем строку вызова в соответствии с настройками клиента
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);

                if (!srv.S) return srv;

                // Unlike the insert calls, this passes the parent link before the key.
                ServerQueryResult qres =
                    srv.Service.FuncUpdate(SmartClientSettings.ConnectionString, parentLink, oid, funcType);

                if (!qres.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при обновлении функции {0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных для Operation", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Вставка нового условия Fin
        /// </summary>
        private static ServerResult InsertConditionFinally(string[] condParams, string[] checks, string parentLink)
        {
            try
            {
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);

                if (!srv.S) return srv;

                // condParams is the five-slot array built by CheckForSave; checks may be null when
                // no dictionary selection was made.
                ServerQueryResult qres = srv.Service.InsertCondition(
                    SmartClientSettings.ConnectionString, condParams, checks, parentLink);

                if (!qres.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при вставке условия {0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных для Operation", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Обновление данных для условия Fin
        /// </summary>
        private static bool UpdateConditionFinally(string oid, string[] condParams, string[] checks, string parentLink)
        {
            // Returns only success or failure, unlike the other final calls, because its caller
            // needs no new key.
            try
            {
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);

                if (!srv.S) return false;

                ServerQueryResult qres = srv.Service.UpdateCondition(
                    SmartClientSettings.ConnectionString, oid, condParams, checks, parentLink);

                if (!qres.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при при обновлении условия. {0}", qres.L));
                
                return qres.S;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных для Operation", exception);
                return false;
            }
        }

        /// <summary>
        /// Проверка элемента на изменения в базе
        /// </summary>
        private bool CheckForSave(UltraTreeNode node)
        {
            // Saves the node, then its children in order, so a new parent's server key is in its
            // Tag before any child sends it as parent link. Stops at the first failure.
            bool bRet = true;
            string[] nodeValues = node.Tag as string[];

            if (nodeValues == null)
            {
                ClientLogger.Error("Ошибка проверки. Tag == null");
                return false;
            }
            // Nodes whose state is "" are not sent, and the walk continues to their children.
            if (nodeValues[6] == "update" || nodeValues[6] == "insert")
            {
                switch (nodeValues[2])
                {
                    //Операции
                    case "OPERATION":
                        // Matches the renumbered text, e.g. "1- 12 Продажа" gives number "1" and
                        // code "12".
                        Regex operCodeRegEx = new Regex("^(\\d+)\\s*-\\s*(\\d+).*$");
                        Match operCodeMatch = operCodeRegEx.Match(node.Text);
                        string opNum = operCodeMatch.Groups[1].Value.Trim();
                        string opCode = operCodeMatch.Groups[2].Value.Trim();
                        bRet = false;

                        // Both "insert" and "update" operations use the insert service; the
                        // returned key replaces slot 0.
                        ServerResult res = InsertOperationFinally(opNum, opCode);

                        if (CommonUtils.ShowErrMsg(res, "Ошибка вставки операции. ")) break;
                        
                        string strOperVal = ((ServerQueryResult)res).D as string;

                        // An empty key is treated as failure, and the operation keeps its state
                        // for the next attempt.
                        if (Misc.IsStringEmpty(strOperVal)) break;

                        bRet = true;
                        nodeValues[0] = strOperVal;

                        break;

                    // Затем вставляем функции
                    // Сначала родительские
                    case "AUTO_OPERATOR_AND":
                    case "AUTO_OPERATOR_OR":
                    case "AUTO_OPERATOR_NOT":
                        // Просто так она не модет существовать... потому что обязательно в операции
                        string[] prntNodeValues = node.Parent.Tag as string[];
                        // A function always has a parent whose Tag provides the parent link.
                        if (prntNodeValues == null) return false;

                        string parentLink = prntNodeValues[0];

                        // The code's third part is the type sent, e.g. "AUTO_OPERATOR_AND" gives
                        // "AND".
                        string funcType = nodeValues[2].Split('_')[2];

                        // An existing function only updates its type and parent; no child list is
                        // sent.
                        if (nodeValues[6] != "insert")
                        {
                            bRet = UpdateFunctionFinally(nodeValues[0], funcType, parentLink).S;
                            break;
                        }

                        // Only children already on the server are listed. Unsaved children are
                        // skipped here and saved later by the recursion under the new key.
                        List<string> childObjects = new List<string>();
                        for (int childNodeInd = 0; childNodeInd < node.Nodes.Count; childNodeInd++)
                        {
                            var childProp = node.Nodes[childNodeInd].Tag as string[];
                            if (childProp == null || childProp[6] == "insert") continue;

                            childObjects.Add(childProp[2]); //Тип дочернего объекта
                            childObjects.Add(childProp[0]); //Ключ дочернего объекта

                            // Conditions also carry the link of their compared field.
                            if (childProp[2] != "AUTO_EXPR") continue;

                            string[] strs = DocumentSettingsCommon.StripCondition(childProp[1]);

                            // Looks up the field by the child's slot 1 text, so the field name
                            // stored there must be in the field combo.
                            string[] resOfFind = m_fieldValues[m_fieldComboBox.Items.IndexOf(strs[0]).ToString()];

                            childObjects.Add(resOfFind[1]);
                        }
                        ServerResult funcRes = InsertFunctionFinally(funcType, parentLink, childObjects.ToArray());

                        string funcLink = "";
                        if (!CommonUtils.ShowErrMsg(funcRes, "Ошибка вставки функции"))
                        {
                            funcLink = ((ServerQueryResult)funcRes).D as string;
                        }

                        // An empty link or the $FUNCTION_INSERT_ERROR$ marker means the insert
                        // failed.
                        bRet = funcLink != "" && funcLink != "$FUNCTION_INSERT_ERROR$";
                        if (!bRet) break;
                        nodeValues[0] = funcLink;
                        break;

                    //Условия выбора
                    case "AUTO_EXPR":
                        string[] condStrs = DocumentSettingsCommon.StripCondition(node.Text);

                        //Подготавливаем параметры для метода
                        string[] condParams = new string[5];

                        // Slots sent: [0] field type, [1] function, [2] value list or dictionary
                        // code, [3] value, [4] field link.
                        condParams[0] = nodeValues[4]; //Тип поля
                        condParams[1] = condStrs[1]; //Функция сравнения
                        condParams[2] = nodeValues[5];// Сравнимое значение
                        //Проверяем тип сравнимого значения Числовое или Список значений
                        if (nodeValues[4] == "Список значений")
                        {
                            // For list fields the value is sent as its 1-based position: list
                            // "Да,Нет" and value "Нет" give "2". A value not in the list is sent
                            // as typed.
                            string[] strings = nodeValues[5].Split(',');
                            var iRight = 0;
                            var found = false;
                            while (!found && iRight < strings.Length)
                            {
                                found = condStrs[2] == strings[iRight];
                                iRight++;
                            }

                            condParams[3] = found ? iRight.ToString() : condStrs[2];
                        }
                        else
                            condParams[3] = condStrs[2]; // Значение полей для сравнения

                        // The field named in the condition must be in the field combo to find its
                        // link.
                        string[] rightProp =
                            m_fieldValues[m_fieldComboBox.Items.IndexOf(condStrs[0]).ToString()];

                        if (rightProp == null) return false;

                        condParams[4] = rightProp[1]; //LINK - тип поля сравнения
                        string[] checks;

                        // Dictionary selections from this session go with the condition; otherwise
                        // null is sent.
                        if (m_conditionChecks.ContainsKey(nodeValues[0]))
                        {
                            checks = m_conditionChecks[nodeValues[0]];
                        }
                        else checks = null;

                        // A condition's parent link is its parent's key, which the parent-first
                        // order has already filled in.
                        string[] prNodeValues = node.Parent.Tag as string[];

                        if (prNodeValues == null) return false;

                        string parLink = prNodeValues[0];

                        if (nodeValues[6] == "insert")
                        {
                            ServerResult condRes = InsertConditionFinally(condParams, checks, parLink);

                            string condLink = "";
                            if (condRes.S)
                            {
                                condLink = ((ServerQueryResult)condRes).D as string;
                            }

                            // An empty link or the $CONDITION_INSERT_ERROR$ marker means the
                            // insert failed; otherwise the server key replaces the temporary "new"
                            // key.
                            bRet = condLink != "" && condLink != "$CONDITION_INSERT_ERROR$";
                            if (!bRet) break;
                            nodeValues[0] = condLink;
                        }
                        else
                        {
                            //Вызываем метод обновления данных
                            bRet = UpdateConditionFinally(nodeValues[0], condParams, checks, parLink);
                        }
                        break;

                    default:
                        bRet = false;
                        break;
                }
            }

            // Clearing the state keeps a later save from sending the node again. A failure leaves
            // the state set, and the loop below then skips the children.
            if (bRet) nodeValues[6] = "";

            //Проверяем дочерние элементы
            for (int i = 0; bRet && i < node.Nodes.Count; i++)
                bRet = CheckForSave(node.Nodes[i]);

            return bRet;
        }

        /// <summary>
        /// Основная процедура сохранения, сохранение обновленной строки в базу и в LOGIC автомата и обработка ошибок
        /// </summary>
        private bool SmartSave()
        {
            // Stops at the first root that fails. The property value then keeps its old text,
            // while nodes saved before the failure keep their new keys.
            string logicAutomat = "";

            foreach (UltraTreeNode node in m_operTree.Nodes)
            {
                if (!CheckForSave(node))
                    return false;

                // Each root contributes its text and a newline, e.g. "1- 12 Продажа\n2- 15
                // Возврат\n".
                logicAutomat += string.Format("{0}\n", node.Text);
            }

            // This slot is what SaveToWebService sends and what CalcPropertyValue reads.
            PropertyDescription[m_baseLength] = logicAutomat;
            return true;
        }

        /// <summary>
        /// Сохраняет данные в автомат
        /// </summary>
        private bool SaveAutomat(out string errorMessage)
        {
            // Steps run in a fixed order: validate, delete, renumber, save. Validation comes first
            // so that nothing reaches the server for an invalid tree. Renumbering comes before
            // saving so that operation numbers match positions.
            bool bRet = CheckAutomat(out errorMessage);

            if (!bRet)
                return false;

            // Deletions go before inserts and updates; any failure here stops the save with the
            // service's user message.
            ServerResult res = FinallyDelete();
            if (!res.S)
            {
                errorMessage = string.Format("Ошибка удаления данных на сервере. {0}", res.U);
                return false;
            }

            //Перенумеровываем операции
            bRet = ReorderOperations();

            if (!bRet)
            {
                errorMessage = "Ошибка перенумерования операций.";
                return false;
            }

            //Подготавливаем данные для стандартного сохранения автомата
            bRet = SmartSave();

            if (!bRet)
            {
                errorMessage = "Ошибка сохранения данных.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Получает массив кодов операций, отмеченных чекбоксами, для последующего их экспорта
        /// </summary>
        public string[] GetCheckedOperations()
        {
            List<string> operCode = new List<string>();
            foreach (UltraTreeNode node in m_operTree.Nodes)
            {
                // Only root operations are considered; their server keys are collected, and
                // unsaved ones contribute an empty key.
                if (node.CheckedState == CheckState.Checked)
                {
                    string[] nodeValues = node.Tag as string[];
                    if (nodeValues != null)
                    {
                        operCode.Add(nodeValues[0]);
                    }
                }
            }
            return operCode.ToArray();
        }

        /// <summary>
        /// Экспортирует автомат в зависимости от переданных значений 
        /// </summary>
        /// <param name="checks"> существуют - если были выбраны операции, не существуют - операции не выбирались</param>
        /// <param name="allExport"> =true - экспорт всех операций
        ///                          =false - операции указаны в checks</param>
        ///  Обработка: существуют && false - экспорт операций checks
        ///             существуют && true - экспорт операций checks
        ///             не существуют && false - ничего не экспортируется
        ///             не существуют && true - экспорт всех
        public ServerResult ExportAutomat(string[] checks, bool allExport)
        {
            // Without a request to export, a successful result tagged $NO_EXPORT$ is returned
            // without calling the service.
            ServerResult res = ServiceWrapper.GetResultObject(null, true, "", "$NO_EXPORT$");
            // Exports when allExport is set or when at least one operation is given.
            if (allExport || (checks != null && checks.Length > 0))
            {
                res = DoExportAutomat(checks, allExport);
            }

            return res;
        }

        /// <summary>
        /// Импортирует автомат
        /// </summary>
        public ServerResult ImportAutomat(string importData, bool replace)
        {
            try
            {
                //Инициализируем строку вызова в соответствии с настройками клиента
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S) return srv;

                // Sends the automat id, the property code, the import text and the replace flag.
                ServerQueryResult qres =
                    srv.Service.ImportAutomat(
                        SmartClientSettings.ConnectionString, m_operData[0][0][0], PropertyDescription[1], importData, replace);

                if (!qres.S) 
                    ClientLogger.Error(string.Format("Ошибка на сервисе при импорте автомата. {0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка при импорте автомата", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Пересоздает протокол автомата на основе логики (если большие различия)
        /// </summary>
        public ServerResult ReBuildAutomat()
        {
            try
            {
                //Инициализируем строку вызова в соответствии с настройками клиента
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S) return srv;

                // Asks the service to regenerate the automat's SQL from the stored logic for this
                // property.
                ServerQueryResult qres =
                    srv.Service.GenerateAutomatSql(
                        SmartClientSettings.ConnectionString, m_operData[0][0][0], PropertyDescription[1]);

                if (!qres.S)
                    ClientLogger.Error(string.Format("Ошибка на сервисе при пересоздании автомата {0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных для Operation", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        private ServerResult DoExportAutomat(string[] operLinks, bool allExport)
        {
            // A full export sends no link list; the service gets the flag instead.
            if (allExport)
            {
                operLinks = null;
            }
            try
            {
                //Инициализируем строку вызова в соответствии с настройками клиента
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S) return srv;

                ServerQueryResult qres =
                    srv.Service.ExportAutomat(
                        SmartClientSettings.ConnectionString, m_operData[0][0][0], PropertyDescription[1], operLinks, allExport);

                if (qres.S)
                {
                    // On success the packed bytes become the export text.
                    qres.D = Misc.UnPackData<string>(qres.D as byte[]);
                }
                else
                    ClientLogger.Error(string.Format("Ошибка на сервисе при экспорте автомата {0}", qres.L));
                
                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных для Operation.", exception);
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        /// <summary>
        /// Поиск в дереве операций
        /// </summary>
        public bool Search(string searchText, bool goUp)
        {
            //Обработка редактируемых значений выполняется с поиском только по значениям элементов,
            //в данном случае производится фильтрация по тексту и по тегу(поиск только по доступным алгоритмам)

            UltraTreeNode startNode = null;
            //Если ничего не выбрано, то ставим на выбор первый элемент, если же что-то выбрано, то ставим на него
            if (m_operTree.ActiveNode != null)
            {
                // The search starts from the active node, or from null when nothing is active.
                startNode = m_operTree.ActiveNode;
            }

            // SearchInTree decides direction and matching; here only the found node is shown.
            UltraTreeNode foundNode = DocumentSettingsCommon.SearchInTree(m_operTree, startNode, searchText, goUp, true, true);

            if (foundNode == null) 
                return false;

            // Focus, activation, selection and scrolling together make the hit visible to the
            // user.
            m_operTree.Focus();
            m_operTree.ActiveNode = foundNode;
            foundNode.Selected = true;
            foundNode.BringIntoView(true);
            return true;
        }

        /// <summary>
        /// Сохранение данных дескриптора в WEB-сервис
        /// </summary>
        public ServerResult SaveToWebService()
        {
            ServerQueryResult qres;

            try
            {
                // SaveAutomat fills m_saveErrMess on failure; precondition: the ShowEditForm
                // dialog is open, since deletions and condition checks use its session
                // collections.
                if (SaveAutomat(out m_saveErrMess))
                {
                    // Saves the value for this setting, property code and current user.
                    string[] globSettCodes =
                        new []{m_settingCode, PropertyDescription[1], m_users.CurrentUid};

                    //Инициализируем строку вызова в соответствии с настройками клиента
                    ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                    if (!srv.S) return srv;

                    // Sends the logic text that SmartSave just wrote into the value slot.
                    qres = srv.Service.SaveParamValue(
                        SmartClientSettings.ConnectionString, globSettCodes, PropertyDescription[m_baseLength]);

                    if (!qres.S)
                        ClientLogger.Error(string.Format("Ошибка на сервисе при сохранении OPER. {0}", qres.L));
                }
                else
                    qres = ServiceWrapper.GetResultObject(null, false, m_saveErrMess, "");
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка сохранения значения автомата через WEB-сервис", exception);
                qres = ServiceWrapper.GetResultObject(null, exception);
            }

            // A failure without a user message gets a generic one, so SaveErrorMessage is never
            // empty after a failed save.
            if (!qres.S && Misc.IsStringEmpty(qres.U))
                m_saveErrMess = "Ошибка сохранения значения автомата";

            return qres;
        }

        /// <summary>
        /// Получение списка и данных документа для дескриптора с WEB-сервера
        /// </summary>
        public override ServerResult GetFromWebService(KSSmartService service)
        {
            try
            {
                // Loads the operation data for this setting and property.
                ServerQueryResult qres = service.GetOperData(
                        SmartClientSettings.ConnectionString, m_settingCode, PropertyDescription[1]);

                if (qres.S)
                {
                    // The unpacked array is kept for rendering and also returned in place of the
                    // raw bytes.
                    m_operData = Misc.UnPackData<string[][][]>(qres.D as byte[]);
                    qres.D = m_operData;
                }
                else
                    ClientLogger.Error(string.Format("Ошибка на сервисе при получении операций. {0}", qres.L));

                return qres;
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных для OPER через WEB-сервис", exception);
                // A failed load leaves no data, so RenderData then refuses to build the tree.
                m_operData = null;
                return ServiceWrapper.GetResultObject(null, exception);
            }
        }

        #endregion
    }
}
