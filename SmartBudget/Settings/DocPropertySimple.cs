/*
 * Displays and edits one document-setting property: the type code is read from index 2 of its
 * description array and the stored value from index 5. CalcPropertyValue turns the stored value
 * into display text. ShowEditForm picks an editor control by type, shows it through
 * ShowValueDialog and passes the result to SaveValue. SaveValue writes through
 * DocSetting.SaveValue and, only on success, updates the array and recalculates the text.
 * DocPropertyRefer shows the raw value and edits through a dictionary picker instead of a local
 * control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Простое свойство: строка, число, дата, путь, логическое, выбор из списка (CASE) или нескольких (MCASE)
    /// </summary>
    public class DocPropertySimple : DocPropertyBase
    {
        /// <summary>
        /// Supplies CurrentUid, the user that every save and reset targets; it is read at each call
        /// rather than captured here.
        /// </summary>
        protected readonly DocumentSettingsUsers m_users;
        protected readonly string m_settingCode;

        public DocPropertySimple(string settingCode, DocumentSettingsUsers users, string[] property)
            : base(property)
        {
            m_settingCode = settingCode;
            m_users = users;
        }

        /// <summary>Элементы списка выбора из описания "код#имя@код#имя"</summary>
        public List<ComboBoxItem> GetCaseItems()
        {
            var items = new List<ComboBoxItem>();
            // Index 7 holds '@'-separated pairs of 'key#text'. Empty pairs are dropped, and a pair
            // without '#' uses its key as text, so "A#Alpha@@B" gives (A, Alpha) and (B, B).
            foreach (string pair in PropertyDescription[7].Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('#');
                items.Add(new ComboBoxItem(kv[0], kv.Length > 1 ? kv[1] : kv[0]));
            }
            return items;
        }

        protected override void CalcPropertyValue()
        {
            string value = PropertyDescription[5];
            switch (PropertyDescription[2])
            {
                case "BIT":
                    // Accepts "true" in any letter case, or "1"; anything else, including an empty
                    // value, shows as "Нет".
                    m_propValue = value.ToLower() == "true" || value == "1" ? "Да" : "Нет";
                    break;
                case "CASE":
                case "MCASE":
                    var names = new List<string>();
                    // Stored keys are comma-separated and matched exactly. With value "A,C" and
                    // items A, B, C the text is "Alpha, Gamma". The order follows the item list,
                    // unknown keys are dropped, and "A, C" would not match C because of the space.
                    var keys = new List<string>(value.Split(','));
                    foreach (ComboBoxItem item in GetCaseItems())
                        if (keys.Contains(item.Key)) names.Add(item.Text);
                    m_propValue = string.Join(", ", names.ToArray());
                    break;
                default:
                    m_propValue = value;
                    break;
            }
        }

        public override ServerResult GetFromWebService(KSSmartService service)
        {
            // No service call is made; a result built from null data and a true flag is returned
            // directly.
            return ServiceWrapper.GetResultObject(null, true);
        }

        /// <summary>
        /// Сохраняет новое значение свойства для выбранного пользователя
        /// </summary>
        public ServerResult SaveValue(string value, string links)
        {
            // The description array changes only after the service reports success, so a failed
            // save leaves the shown value as it was.
            ServerResult res = DocSetting.SaveValue(m_settingCode, PropertyCode, m_users.CurrentUid, value, links);
            if (res.S)
            {
                PropertyDescription[5] = value;
                // Null links leave index 8 untouched; DocPropertyRefer passes links, so its next
                // PrepareDictionary call receives the saved ones.
                if (links != null) PropertyDescription[8] = links;
                // The literal uid "NULL" is stored at index 3 as an empty string; any other uid is
                // stored as is.
                PropertyDescription[3] = m_users.CurrentUid == "NULL" ? "" : m_users.CurrentUid;
                CalcPropertyValue();
                // ShowEditForm clears this flag before editing, so it ends up true only if that
                // edit saved successfully.
                m_dataHasChanged = true;
            }
            return res;
        }

        public override ServerResult ResetUserProperty()
        {
            return DocSetting.ResetProperty(m_settingCode, PropertyCode, m_users.CurrentUid, false);
        }

        public override ServerResult ResetAll()
        {
            return DocSetting.ResetProperty(m_settingCode, PropertyCode, m_users.CurrentUid, true);
        }

        public override void ShowEditForm()
        {
            m_dataHasChanged = false;
            string value = PropertyDescription[5];
            Control editor;
            // Reads the editor back as the string to save; each case below binds it to its own
            // control.
            Func<string> result;
            switch (PropertyDescription[2])
            {
                case "BIT":
                    var check = new CheckBox { Text = PropertyDescription[0], Checked = value.ToLower() == "true" || value == "1" };
                    editor = check;
                    // Saves "True" or "False", which CalcPropertyValue and this case read back
                    // case-insensitively.
                    result = () => check.Checked.ToString();
                    break;
                case "DATETIME":
                    DateTime date;
                    var picker = new DateTimePicker { Format = DateTimePickerFormat.Short };
                    // An unparsable stored date leaves the picker on the current date; the saved
                    // text is in yyyy-MM-dd form.
                    if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) picker.Value = date;
                    editor = picker;
                    result = () => picker.Value.ToString("yyyy-MM-dd");
                    break;
                case "CASE":
                    var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    combo.Items.AddRange(GetCaseItems().ToArray());
                    DocumentSettingsCommon.SelectByKey(combo, value);
                    editor = combo;
                    // With nothing selected, for example when the stored key is not in the list,
                    // the old value is saved back unchanged.
                    result = () => combo.SelectedItem == null ? value : ((ComboBoxItem)combo.SelectedItem).Key;
                    break;
                case "MCASE":
                    var checks = new CheckedListBox { Height = 120 };
                    foreach (ComboBoxItem item in GetCaseItems())
                        checks.Items.Add(item, Array.IndexOf(value.Split(','), item.Key) >= 0);
                    editor = checks;
                    result = () =>
                    {
                        var keys = new List<string>();
                        foreach (ComboBoxItem item in checks.CheckedItems) keys.Add(item.Key);
                        // Keys are joined with ',' and no spaces, matching how CalcPropertyValue
                        // splits them.
                        return string.Join(",", keys.ToArray());
                    };
                    break;
                default:
                    var text = new TextBox { Text = value };
                    editor = text;
                    result = () => text.Text;
                    break;
            }

            // The loop only repeats to re-show the same editor after a bad number. Cancel ends it,
            // and any save attempt, successful or not, ends it through break.
            while (ShowValueDialog(PropertyDescription[0], editor))
            {
                string newValue = result();
                decimal number;
                // NUMERIC, INT and SMALLINT values are checked under invariant culture with ','
                // read as '.'. "1,5" passes for NUMERIC but fails for INT, and an empty value
                // passes. Only the check uses the replaced text; the original text is what gets
                // saved.
                if ((PropertyDescription[2] == "NUMERIC" || PropertyDescription[2] == "INT" || PropertyDescription[2] == "SMALLINT")
                    && newValue != "" && !decimal.TryParse(newValue.Replace(',', '.'), PropertyDescription[2] == "NUMERIC" ? NumberStyles.Number : NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    MessageBox.Show("Значение должно быть числом.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }
                CommonUtils.ShowErrMsg(SaveValue(newValue, null), "Ошибка сохранения свойства. ");
                break;
            }
        }

        /// <summary>Окно правки значения с одним элементом редактирования</summary>
        public static bool ShowValueDialog(string caption, Control editor)
        {
            // The height follows the editor: a 120-pixel CheckedListBox gives a 230-pixel form,
            // with the buttons placed 15 pixels below the editor.
            using (var form = new Form { Text = caption, Size = new Size(380, editor.Height + 110), StartPosition = FormStartPosition.CenterParent,
                                         FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false })
            {
                editor.SetBounds(10, 10, 345, editor.Height);
                var ok = new Button { Text = "Сохранить", DialogResult = DialogResult.OK, Location = new Point(190, editor.Bottom + 15) };
                var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(280, editor.Bottom + 15) };
                form.Controls.AddRange(new[] { editor, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                bool saved = form.ShowDialog() == DialogResult.OK;
                form.Controls.Remove(editor); // элемент не уничтожается с окном: после ошибки ввода окно показывается с ним снова
                return saved;
            }
        }
    }

    /// <summary>
    /// Свойство-ссылка: значения из справочника (REFER, REFER_01, REFER_02, LIMIT — несколько, SINGLE_REFER — одно)
    /// </summary>
    public class DocPropertyRefer : DocPropertySimple
    {
        public DocPropertyRefer(string settingCode, DocumentSettingsUsers users, string[] property)
            : base(settingCode, users, property)
        {
        }

        protected override void CalcPropertyValue()
        {
            // Index 5 already holds the dictionary's display string, which SaveValue wrote there,
            // so no lookup is needed.
            m_propValue = PropertyDescription[5];
        }

        public override void ShowEditForm()
        {
            m_dataHasChanged = false;
            var dict = DocumentClasses.Dictionary.PrepareDictionary(PropertyDescription[7], PropertyDescription[8]);
            // Multiple selection is on for every type except SINGLE_REFER.
            dict.MarkerEnabled = PropertyDescription[2] != "SINGLE_REFER";
            if (!dict.GetDictionaryWithProgress())
            {
                CommonUtils.ShowErrMsg(dict, "Ошибка получения справочника. ");
                return;
            }
            if (!dict.Show()) return;
            // With multiple selection, the links are the selected links joined by ','; otherwise
            // they are the first entry of dict.Values.
            string links = dict.MarkerEnabled ? string.Join(",", dict.SelectedLinks) : dict.Values[0];
            CommonUtils.ShowErrMsg(SaveValue(dict.DisplayString, links), "Ошибка сохранения свойства. ");
        }
    }
}
