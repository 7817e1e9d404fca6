// Замена Infragistics UltraWinToolbars (stubs/Infragistics): модель инструментов — ToolBase и его виды,
// SharedProps/InstanceProps, коллекции инструментов, панелей и групп опций, аргументы событий и Resources.
// Отрисовку на MenuStrip/ToolStrip делает UltraToolbarsManager (ToolbarsManager.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinToolbars
{
    public enum DockedPosition { Top, Bottom, Left, Right, Floating }
    public enum ToolDisplayStyle { Default, ImageOnlyOnToolbars, TextOnlyInMenus, TextOnlyAlways, ImageAndText, DefaultForToolType }
    public enum RuntimeCustomizationOptions { Default, None, AllowAltClickToolDragging, AllowCustomizeDialog, AllowImageEditing, AllowToolbarHiding, All }
    public enum ToolbarStyle { Default, Office2000, OfficeXP, Office2003, VisualStudio2005, WindowsXP, Office2007, Standard }
    public enum MenuMergeType { Default, Merge, MergeAdd, Replace, Remove, Insert, MatchOnly }
    public enum DropDownArrowStyle { Default, None, Standard, Segmented }
    public enum StateButtonMenuDisplayStyle { Default, DisplayCheckmark, DisplayToolImage }
    public enum MenuAnimationStyle { Default, None, Random, Unfold, Slide, Fade, System }

    public class ToolEventArgs : EventArgs
    {
        public ToolEventArgs(ToolBase tool) { Tool = tool; }
        public ToolBase Tool { get; private set; }
    }

    public class ToolClickEventArgs : ToolEventArgs
    {
        public ToolClickEventArgs(ToolBase tool) : base(tool) { }
    }

    public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);

    /// <summary>Переопределённые строки интерфейса (хранятся и используются списком окон MDI).</summary>
    public sealed class ResourceCustomizer
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public void SetCustomizedString(string name, string value) { strings[name] = value; }
        public void ResetCustomizedString(string name) { strings.Remove(name); }
        public string GetCustomizedString(string name)
        {
            string s;
            return strings.TryGetValue(name, out s) ? s : null;
        }
        internal string Get(string name, string def) { return GetCustomizedString(name) ?? def; }
    }

    public sealed class Resources
    {
        static readonly ResourceCustomizer customizer = new ResourceCustomizer();
        Resources() { }
        public static ResourceCustomizer Customizer { get { return customizer; } }
    }

    /// <summary>Набор оформлений инструмента (общий, на меню, на панели).</summary>
    public class ToolAppearances
    {
        Appearance appearance, onMenu, onToolbar;
        internal event EventHandler Changed;
        void OnChanged(object s, EventArgs e) { var h = Changed; if (h != null) h(this, EventArgs.Empty); }
        void Swap(ref Appearance field, Appearance value)
        {
            if (field != null) field.Changed -= OnChanged;
            field = value ?? new Appearance();
            field.Changed += OnChanged;
            OnChanged(this, EventArgs.Empty);
        }
        public Appearance Appearance
        {
            get { if (appearance == null) Swap(ref appearance, null); return appearance; }
            set { Swap(ref appearance, value); }
        }
        public Appearance AppearanceOnMenu
        {
            get { if (onMenu == null) Swap(ref onMenu, null); return onMenu; }
            set { Swap(ref onMenu, value); }
        }
        public Appearance AppearanceOnToolbar
        {
            get { if (onToolbar == null) Swap(ref onToolbar, null); return onToolbar; }
            set { Swap(ref onToolbar, value); }
        }
        internal object GetImage(bool onMenuSurface)
        {
            var special = onMenuSurface ? onMenu : onToolbar;
            if (special != null && special.Image != null) return special.Image;
            return appearance != null ? appearance.Image : null;
        }
    }

    /// <summary>Свойства, общие для корневого инструмента (manager.Tools) и всех его экземпляров с тем же ключом.</summary>
    public class SharedProps
    {
        readonly ToolBase owner;
        string caption, toolTipText;
        bool enabled = true, visible = true, isChecked;
        Shortcut shortcut;
        ToolDisplayStyle displayStyle;
        readonly ToolAppearances small = new ToolAppearances(), large = new ToolAppearances();

        internal SharedProps(ToolBase owner)
        {
            this.owner = owner;
            small.Changed += delegate { Changed(); };
            large.Changed += delegate { Changed(); };
        }
        void Changed() { owner.OnPropsChanged(); }

        public string Caption { get { return caption; } set { caption = value; Changed(); } }
        public string ToolTipText { get { return toolTipText; } set { toolTipText = value; Changed(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Changed(); } }
        public bool Visible { get { return visible; } set { visible = value; Changed(); } }
        public Shortcut Shortcut { get { return shortcut; } set { shortcut = value; Changed(); } }
        public ToolDisplayStyle DisplayStyle { get { return displayStyle; } set { displayStyle = value; Changed(); } }
        public ToolAppearances AppearancesSmall { get { return small; } }
        public ToolAppearances AppearancesLarge { get { return large; } }
        internal bool Checked { get { return isChecked; } set { isChecked = value; Changed(); } }

        // Настройки слияния меню и дизайнера: только хранятся.
        public string CustomizerCaption { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Unlike Infragistics, which uses MergeType and MergeOrder to merge an MDI child's tools
        /// into the parent's toolbars, nothing in this stub reads them.
        /// </summary>
        public MenuMergeType MergeType { get; set; }
        public int MergeOrder { get; set; }
        public bool AllowMultipleInstances { get; set; }
    }

    /// <summary>Свойства конкретного экземпляра инструмента на панели или в меню.</summary>
    public class InstanceProps
    {
        readonly ToolBase owner;
        bool firstInGroup;
        internal InstanceProps(ToolBase owner) { this.owner = owner; }
        public bool IsFirstInGroup { get { return firstInGroup; } set { firstInGroup = value; owner.OnStructureChanged(); } }
    }

    public abstract class ToolBase
    {
        readonly string key;
        readonly SharedProps ownShared;
        readonly InstanceProps instanceProps;
        internal ToolsCollection OwnerCollection;

        protected ToolBase(string key)
        {
            this.key = key;
            ownShared = new SharedProps(this);
            instanceProps = new InstanceProps(this);
        }

        public string Key { get { return key; } }
        /// <summary>Своё значение у каждого объекта (корня и экземпляров).</summary>
        public object Tag { get; set; }
        public InstanceProps InstanceProps { get { return instanceProps; } }
        /// <summary>Общие свойства: у экземпляра — свойства корневого инструмента с тем же ключом (ищется при обращении).</summary>
        public SharedProps SharedProps { get { var r = Root; return r != null ? r.ownShared : ownShared; } }
        public bool EnabledResolved { get { return SharedProps.Enabled; } }
        public UltraToolbarsManager ToolbarsManager { get { return Manager; } }

        internal UltraToolbarsManager Manager { get { return OwnerCollection != null ? OwnerCollection.Manager : null; } }
        internal bool IsRoot { get { return OwnerCollection != null && OwnerCollection.IsRootCollection; } }
        /// <summary>Корневой инструмент этого ключа (null, если это сам корень или корня нет).</summary>
        internal ToolBase Root
        {
            get
            {
                if (IsRoot) return null;
                var m = Manager;
                var r = m != null ? m.Tools[key] : null;
                return r == this ? null : r;
            }
        }
        internal ToolBase RootOrSelf { get { return Root ?? this; } }

        internal void OnPropsChanged() { var m = Manager; if (m != null) m.RefreshItems(); }
        internal void OnStructureChanged() { var m = Manager; if (m != null) m.Invalidate(); }

        /// <summary>Новый экземпляр того же вида с тем же ключом (для AddTool/InsertTool).</summary>
        internal virtual ToolBase CreateInstance() { return (ToolBase)Activator.CreateInstance(GetType(), key); }

        public override string ToString() { return GetType().Name + " " + key; }
    }

    public class ButtonTool : ToolBase
    {
        public ButtonTool(string key) : base(key) { }
    }

    public class StateButtonTool : ToolBase
    {
        public StateButtonTool(string key) : base(key) { }
        /// <summary>Состояние общее для всех экземпляров; в группе опций включение снимает остальные.</summary>
        public bool Checked
        {
            get { return SharedProps.Checked; }
            set
            {
                if (SharedProps.Checked == value) return;
                var m = Manager;
                if (m != null) m.SetChecked(this, value); else SharedProps.Checked = value;
            }
        }
        public StateButtonMenuDisplayStyle MenuDisplayStyle { get; set; }
    }

    public abstract class PopupToolBase : ToolBase
    {
        DropDownArrowStyle arrow;
        protected PopupToolBase(string key) : base(key) { }
        public DropDownArrowStyle DropDownArrowStyle { get { return arrow; } set { arrow = value; OnStructureChanged(); } }
    }

    public class PopupMenuSettings
    {
        public Appearance Appearance { get; set; }
        public ToolDisplayStyle ToolDisplayStyle { get; set; }
    }

    public class PopupMenuTool : PopupToolBase
    {
        readonly ToolsCollection tools;
        readonly PopupMenuSettings settings = new PopupMenuSettings();
        public PopupMenuTool(string key) : base(key) { tools = new ToolsCollection(this); }
        /// <summary>Содержимое меню общее: у экземпляра — коллекция корневого инструмента.</summary>
        public ToolsCollection Tools { get { var r = Root as PopupMenuTool; return r != null ? r.tools : tools; } }
        public PopupMenuSettings Settings { get { return settings; } }
    }

    /// <summary>Список окон MDI: в меню разворачивается в команды упорядочивания и перечень дочерних окон.</summary>
    public class MdiWindowListTool : ToolBase
    {
        public MdiWindowListTool(string key) : base(key) { DisplayCheckmark = true; MaxItemsToDisplay = 9; MoreItemsText = "&More Windows..."; }
        public bool DisplayCheckmark { get; set; }
        public int MaxItemsToDisplay { get; set; }
        public string MoreItemsText { get; set; }
    }

    public class ToolsCollection : IEnumerable<ToolBase>
    {
        readonly object owner;
        readonly List<ToolBase> list = new List<ToolBase>();
        internal ToolsCollection(object owner) { this.owner = owner; }

        internal bool IsRootCollection { get { return owner is UltraToolbarsManager; } }
        internal UltraToolbarsManager Manager
        {
            get
            {
                var m = owner as UltraToolbarsManager; if (m != null) return m;
                var tb = owner as UltraToolbar; if (tb != null) return tb.Manager;
                var t = owner as ToolBase; if (t != null) return t.Manager;
                var os = owner as OptionSet; if (os != null) return os.Manager;
                return null;
            }
        }

        public int Count { get { return list.Count; } }
        public ToolBase this[int index] { get { return list[index]; } }
        /// <summary>Инструмент по ключу (без учёта регистра) или null.</summary>
        public ToolBase this[string key] { get { int i = IndexOf(key); return i < 0 ? null : list[i]; } }
        public bool Exists(string key) { return IndexOf(key) >= 0; }
        public int IndexOf(string key)
        {
            for (int i = 0; i < list.Count; i++)
                if (string.Equals(list[i].Key, key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public int IndexOf(ToolBase tool) { return list.IndexOf(tool); }
        public bool Contains(ToolBase tool) { return list.Contains(tool); }

        public void Add(ToolBase tool) { Insert(list.Count, tool); }
        public void AddRange(ToolBase[] tools)
        {
            var m = Manager;
            if (m != null) m.SuspendRebuild();
            try { foreach (var t in tools) Add(t); }
            finally { if (m != null) m.ResumeRebuild(); }
        }
        public void Insert(int index, ToolBase tool)
        {
            if (tool == null) throw new ArgumentNullException("tool");
            if (IsRootCollection && IndexOf(tool.Key) >= 0)
                throw new ArgumentException("Инструмент с ключом '" + tool.Key + "' уже существует", "tool");
            if (tool.OwnerCollection != null && tool.OwnerCollection != this) tool.OwnerCollection.Remove(tool);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), tool);
            tool.OwnerCollection = this;
            Changed();
        }
        /// <summary>Добавляет экземпляр корневого инструмента с данным ключом.</summary>
        public ToolBase AddTool(string key) { return InsertTool(list.Count, key); }
        public ToolBase InsertTool(int index, string key)
        {
            var m = Manager;
            if (m == null) throw new InvalidOperationException("Коллекция не связана с UltraToolbarsManager");
            var root = m.Tools[key];
            if (root == null) throw new ArgumentException("Инструмент с ключом '" + key + "' не найден в UltraToolbarsManager.Tools", "key");
            var inst = root.CreateInstance();
            Insert(index, inst);
            return inst;
        }
        public void Remove(ToolBase tool)
        {
            if (list.Remove(tool)) { tool.OwnerCollection = null; Changed(); }
        }
        public void RemoveAt(int index) { Remove(list[index]); }
        public void Clear()
        {
            foreach (var t in list) t.OwnerCollection = null;
            list.Clear();
            Changed();
        }
        void Changed() { var m = Manager; if (m != null) m.Invalidate(); }

        public IEnumerator<ToolBase> GetEnumerator() { return new List<ToolBase>(list).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ToolbarSettings
    {
        public DefaultableBoolean AllowCustomize { get; set; }
        public DefaultableBoolean AllowHiding { get; set; }
        public DefaultableBoolean AllowFloating { get; set; }
        public DefaultableBoolean AllowDockLeft { get; set; }
        public DefaultableBoolean AllowDockRight { get; set; }
        public DefaultableBoolean AllowDockTop { get; set; }
        public DefaultableBoolean AllowDockBottom { get; set; }
        public DefaultableBoolean FillEntireRow { get; set; }
    }

    public class UltraToolbar
    {
        readonly string key;
        readonly ToolsCollection tools;
        readonly ToolbarSettings settings = new ToolbarSettings();
        string text;
        bool isMainMenuBar, visible = true;
        int dockedRow, dockedColumn;
        internal UltraToolbarsManager Manager;

        public UltraToolbar(string key) { this.key = key; tools = new ToolsCollection(this); }

        public string Key { get { return key; } }
        public ToolsCollection Tools { get { return tools; } }
        public ToolbarSettings Settings { get { return settings; } }
        public string Text { get { return text; } set { text = value; Changed(); } }
        public bool IsMainMenuBar { get { return isMainMenuBar; } set { isMainMenuBar = value; Changed(); } }
        public bool Visible { get { return visible; } set { visible = value; Changed(); } }
        public int DockedRow { get { return dockedRow; } set { dockedRow = value; Changed(); } }
        public int DockedColumn { get { return dockedColumn; } set { dockedColumn = value; Changed(); } }
        public object Tag { get; set; }
        public bool ShowInToolbarList { get; set; }
        public Point FloatingLocation { get; set; }
        public Size FloatingSize { get; set; }
        public UltraToolbarsManager ToolbarsManager { get { return Manager; } }
        void Changed() { if (Manager != null) Manager.Invalidate(); }
    }

    public class ToolbarsCollection : IEnumerable<UltraToolbar>
    {
        readonly UltraToolbarsManager manager;
        readonly List<UltraToolbar> list = new List<UltraToolbar>();
        internal ToolbarsCollection(UltraToolbarsManager manager) { this.manager = manager; }

        public int Count { get { return list.Count; } }
        public UltraToolbar this[int index] { get { return list[index]; } }
        public UltraToolbar this[string key]
        {
            get { int i = IndexOf(key); return i < 0 ? null : list[i]; }
        }
        public int IndexOf(string key)
        {
            for (int i = 0; i < list.Count; i++)
                if (string.Equals(list[i].Key, key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public bool Exists(string key) { return IndexOf(key) >= 0; }
        public void Add(UltraToolbar toolbar)
        {
            if (toolbar == null) throw new ArgumentNullException("toolbar");
            if (IndexOf(toolbar.Key) >= 0) throw new ArgumentException("Панель с ключом '" + toolbar.Key + "' уже существует", "toolbar");
            list.Add(toolbar);
            toolbar.Manager = manager;
            manager.Invalidate();
        }
        public void AddRange(UltraToolbar[] toolbars)
        {
            manager.SuspendRebuild();
            try { foreach (var t in toolbars) Add(t); }
            finally { manager.ResumeRebuild(); }
        }
        public void Remove(UltraToolbar toolbar)
        {
            if (list.Remove(toolbar)) { toolbar.Manager = null; manager.Invalidate(); }
        }
        public void Clear()
        {
            foreach (var t in list) t.Manager = null;
            list.Clear();
            manager.Invalidate();
        }
        public IEnumerator<UltraToolbar> GetEnumerator() { return new List<UltraToolbar>(list).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Группа опций: из входящих в неё StateButtonTool включён не более чем один.</summary>
    public class OptionSet
    {
        readonly ToolsCollection tools;
        internal UltraToolbarsManager Manager;
        internal OptionSet(string key, bool allowAllUp) { Key = key; AllowAllUp = allowAllUp; tools = new ToolsCollection(this); }
        public string Key { get; private set; }
        public bool AllowAllUp { get; set; }
        public ToolsCollection Tools { get { return tools; } }
    }

    public class OptionSetsCollection : IEnumerable<OptionSet>
    {
        readonly UltraToolbarsManager manager;
        readonly List<OptionSet> list = new List<OptionSet>();
        internal OptionSetsCollection(UltraToolbarsManager manager) { this.manager = manager; }
        public int Count { get { return list.Count; } }
        public OptionSet this[int index] { get { return list[index]; } }
        public OptionSet this[string key]
        {
            get { return list.Find(o => string.Equals(o.Key, key, StringComparison.OrdinalIgnoreCase)); }
        }
        /// <summary>Создаёт группу и возвращает её индекс.</summary>
        public int Add(bool allowAllUp, string key)
        {
            if (this[key] != null) throw new ArgumentException("Группа опций '" + key + "' уже существует", "key");
            list.Add(new OptionSet(key, allowAllUp) { Manager = manager });
            return list.Count - 1;
        }
        public int Add(string key) { return Add(true, key); }
        internal OptionSet FindFor(string toolKey) { return list.Find(o => o.Tools.IndexOf(toolKey) >= 0); }
        public IEnumerator<OptionSet> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
