// Замена Infragistics UltraWinTabControl (stubs/Infragistics): UltraTabControl — строка заголовков (ToolStrip)
// и страницы UltraTabPageControl, из которых видна активная. Вкладки можно скрывать (Tabs[i].Visible),
// ActiveTab.Index остаётся индексом во всей коллекции Tabs. Общие элементы (SharedControlsPage) переносятся на активную страницу.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinTabControl
{
    public class UltraTabPageControl : Panel
    {
        public UltraTabPageControl() { }
        public UltraTab Tab { get; internal set; }
    }

    public class UltraTabSharedControlsPage : Panel
    {
        public UltraTabSharedControlsPage() { }
    }

    public class UltraTab
    {
        string text, key;
        bool visible = true, enabled = true;
        UltraTabPageControl page;
        internal UltraTabControl Owner;

        public UltraTab() { }
        public UltraTab(string key, string text) { this.key = key; this.text = text; }

        public string Key { get { return key; } set { key = value; } }
        public string Text { get { return text; } set { text = value; Changed(); } }
        public bool Visible { get { return visible; } set { visible = value; Changed(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Changed(); } }
        public object Tag { get; set; }
        /// <summary>Индекс во всей коллекции Tabs (скрытые вкладки учитываются).</summary>
        public int Index { get { return Owner != null ? Owner.Tabs.IndexOf(this) : -1; } }
        public bool Active { get { return Owner != null && Owner.ActiveTab == this; } }
        public UltraTabPageControl TabPage
        {
            get { return page; }
            set { if (page != null) page.Tab = null; page = value; if (page != null) page.Tab = this; Changed(); }
        }
        void Changed() { if (Owner != null) Owner.RefreshTabs(); }
    }

    public class UltraTabsCollection : IEnumerable<UltraTab>
    {
        readonly UltraTabControl owner;
        readonly List<UltraTab> list = new List<UltraTab>();
        internal UltraTabsCollection(UltraTabControl owner) { this.owner = owner; }

        public int Count { get { return list.Count; } }
        public UltraTab this[int index] { get { return list[index]; } }
        public UltraTab this[string key] { get { return list.Find(t => t.Key == key); } }
        public int IndexOf(UltraTab tab) { return list.IndexOf(tab); }
        public UltraTab Add(string key, string text) { var t = new UltraTab(key, text); Add(t); return t; }
        public int Add(UltraTab tab)
        {
            list.Add(tab);
            tab.Owner = owner;
            owner.RefreshTabs();
            return list.Count - 1;
        }
        public void AddRange(UltraTab[] tabs)
        {
            foreach (var t in tabs) { list.Add(t); t.Owner = owner; }
            owner.RefreshTabs();
        }
        public void Remove(UltraTab tab) { if (list.Remove(tab)) { tab.Owner = null; owner.RefreshTabs(); } }
        public IEnumerator<UltraTab> GetEnumerator() { return new List<UltraTab>(list).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class UltraTabControl : Control, ISupportInitialize
    {
        readonly UltraTabsCollection tabs;
        readonly ToolStrip header = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, CanOverflow = true, RenderMode = ToolStripRenderMode.System };
        UltraTab active;
        UltraTabSharedControlsPage shared;
        int initializing;

        public UltraTabControl()
        {
            tabs = new UltraTabsCollection(this);
            Controls.Add(header);
        }

        /// <summary>
        /// This is a plain EventHandler, raised with EventArgs.Empty only from the ActiveTab
        /// setter. Infragistics uses its own ActiveTabChangedEventArgs that carries the tab.
        /// </summary>
        public event EventHandler ActiveTabChanged;

        public UltraTabsCollection Tabs { get { return tabs; } }

        public UltraTabSharedControlsPage SharedControlsPage
        {
            get { return shared; }
            set { shared = value; RefreshTabs(); }
        }

        /// <summary>Активная (видимая) вкладка; при скрытии активной выбирается соседняя видимая.</summary>
        public UltraTab ActiveTab
        {
            get { return active; }
            set
            {
                if (value != null && (value.Owner != this || !value.Visible)) return;
                if (active == value) return;
                active = value;
                RefreshTabs();
                var h = ActiveTabChanged;
                if (h != null) h(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Here SelectedTab is only another name for ActiveTab. In Infragistics the selected tab,
        /// whose page is shown, and the active tab, which has focus, are separate and can differ.
        /// </summary>
        public UltraTab SelectedTab { get { return ActiveTab; } set { ActiveTab = value; } }

        public void BeginInit() { initializing++; }
        public void EndInit() { if (initializing > 0) initializing--; RefreshTabs(); }

        internal void RefreshTabs()
        {
            if (initializing > 0) return;
            if (active != null && (active.Owner != this || !active.Visible))
            {
                int from = Math.Max(0, tabs.IndexOf(active));
                UltraTab next = null;
                for (int i = from; i < tabs.Count && next == null; i++) if (tabs[i].Visible) next = tabs[i];
                for (int i = Math.Min(from, tabs.Count) - 1; i >= 0 && next == null; i--) if (tabs[i].Visible) next = tabs[i];
                active = next;
            }
            if (active == null) foreach (var t in tabs) if (t.Visible) { active = t; break; }

            header.SuspendLayout();
            foreach (ToolStripItem it in new ArrayList(header.Items)) it.Dispose();
            header.Items.Clear();
            foreach (var tab in tabs)
            {
                if (!tab.Visible) continue;
                var t = tab;
                var b = new ToolStripButton(tab.Text) { Checked = tab == active, Enabled = tab.Enabled, CheckOnClick = false };
                b.Click += delegate { ActiveTab = t; };
                header.Items.Add(b);
            }
            header.ResumeLayout(true);

            foreach (var tab in tabs)
            {
                var page = tab.TabPage;
                if (page == null) continue;
                if (page.Parent != this) Controls.Add(page);
                page.Visible = tab == active;
            }
            if (shared != null)
            {
                shared.Visible = false;
                foreach (Control c in shared.Controls) if (!sharedControls.Contains(c)) sharedControls.Add(c);
            }
            if (active != null && active.TabPage != null)
                foreach (var c in sharedControls.ToArray())
                    if (!c.IsDisposed && c.Parent != active.TabPage) active.TabPage.Controls.Add(c);
            PerformLayout();
        }

        readonly List<Control> sharedControls = new List<Control>();

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is UltraTabSharedControlsPage) e.Control.Visible = false;
            else if (e.Control is UltraTabPageControl) e.Control.Visible = active != null && active.TabPage == e.Control;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int h = header.PreferredSize.Height;
            header.SetBounds(0, 0, ClientSize.Width, h);
            foreach (Control c in Controls)
                if (c is UltraTabPageControl) c.SetBounds(0, h, ClientSize.Width, Math.Max(0, ClientSize.Height - h));
        }
    }
}
