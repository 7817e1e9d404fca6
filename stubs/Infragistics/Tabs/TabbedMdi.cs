// Замена Infragistics UltraWinTabbedMdi и UltraWinTabs (stubs/Infragistics): UltraTabbedMdiManager.
// Включённый менеджер показывает над областью MDI строку вкладок дочерних окон (щелчок активирует окно,
// окна разворачиваются); выключенный — обычный MDI. Enabled хранится и читается обратно.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinTabs
{
    public enum ScrollArrowStyle { Default, Standard, VisualStudio, WindowsXP, Office2007 }
}

namespace Infragistics.Win.UltraWinTabbedMdi
{
    public enum DefaultableTabScrollButtons { Default, None, Always, Automatic }
    public enum MdiTabDragStyle { Default, None, WithinTabGroup, WithinAndAcrossTabGroups }

    public sealed class ResourceCustomizer
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public void SetCustomizedString(string name, string value) { strings[name] = value; }
        public void ResetCustomizedString(string name) { strings.Remove(name); }
        public string GetCustomizedString(string name) { string s; return strings.TryGetValue(name, out s) ? s : null; }
    }

    public sealed class Resources
    {
        static readonly ResourceCustomizer customizer = new ResourceCustomizer();
        Resources() { }
        public static ResourceCustomizer Customizer { get { return customizer; } }
    }

    public class MdiTabGroupSettings
    {
        /// <summary>
        /// The group settings are only stored. The tab row is a ToolStrip that puts surplus tabs
        /// into its overflow menu, with no scroll buttons or tab list button as in the library.
        /// </summary>
        public Infragistics.Win.UltraWinTabs.ScrollArrowStyle ScrollArrowStyle { get; set; }
        public DefaultableTabScrollButtons ScrollButtons { get; set; }
        public DefaultableBoolean ShowTabListButton { get; set; }
    }

    public class MdiTabSettings
    {
        /// <summary>
        /// Stored only: this stub never reads AllowDrag, so tabs cannot be dragged, while the
        /// library's manager lets tabs be dragged within a group or across groups according to this
        /// setting.
        /// </summary>
        public MdiTabDragStyle AllowDrag { get; set; }
        public DefaultableBoolean DisplayFormIcon { get; set; }
        public DefaultableBoolean HotTrack { get; set; }
    }

    public class UltraTabbedMdiManager : Component, ISupportInitialize
    {
        readonly MdiTabGroupSettings groupSettings = new MdiTabGroupSettings();
        readonly MdiTabSettings tabSettings = new MdiTabSettings();
        Form mdiParent;
        bool enabled = true;
        int initializing;
        ToolStrip strip;

        public UltraTabbedMdiManager() { }
        public UltraTabbedMdiManager(IContainer container) : this() { if (container != null) container.Add(this); }

        public MdiTabGroupSettings TabGroupSettings { get { return groupSettings; } }
        public MdiTabSettings TabSettings { get { return tabSettings; } }
        /// <summary>
        /// AllowNestedTabGroups and SplitterWidth are stored and never read: the stub shows one tab
        /// row, with no tab groups or splitters, whereas the library's manager can split tabs into
        /// several groups.
        /// </summary>
        public DefaultableBoolean AllowNestedTabGroups { get; set; }
        public int SplitterWidth { get; set; }

        public Form MdiParent
        {
            get { return mdiParent; }
            set
            {
                if (mdiParent == value) return;
                Detach();
                mdiParent = value;
                Update();
            }
        }

        /// <summary>Вкладки вместо обычных окон MDI.</summary>
        public bool Enabled
        {
            get { return enabled; }
            set { if (enabled == value) return; enabled = value; Update(); }
        }

        public void BeginInit() { initializing++; }
        public void EndInit() { if (initializing > 0) initializing--; Update(); }

        void Detach()
        {
            if (mdiParent != null) { mdiParent.MdiChildActivate -= OnMdiChildActivate; mdiParent.ControlAdded -= OnParentControlAdded; }
            if (strip != null) { strip.Dispose(); strip = null; }
        }

        void Update()
        {
            if (initializing > 0 || mdiParent == null) return;
            mdiParent.MdiChildActivate -= OnMdiChildActivate;
            mdiParent.ControlAdded -= OnParentControlAdded;
            if (!enabled)
            {
                if (strip != null) { strip.Dispose(); strip = null; }
                foreach (var f in mdiParent.MdiChildren) if (f.WindowState == FormWindowState.Maximized) f.WindowState = FormWindowState.Normal;
                return;
            }
            mdiParent.MdiChildActivate += OnMdiChildActivate;
            mdiParent.ControlAdded += OnParentControlAdded;
            if (strip == null)
            {
                strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top, Name = "_MdiTabs", CanOverflow = true };
                mdiParent.Controls.Add(strip);
            }
            PlaceStrip();
            foreach (var f in mdiParent.MdiChildren) if (f.Visible) f.WindowState = FormWindowState.Maximized;
            RefreshTabs();
        }

        /// <summary>Строка вкладок прижимается к области MDI (после панелей инструментов).</summary>
        void PlaceStrip()
        {
            if (strip == null || mdiParent == null) return;
            // Элементы с большим индексом пристыковываются первыми: строка вкладок идёт сразу перед MdiClient (индексы 1 и 0).
            mdiParent.Controls.SetChildIndex(strip, 0);
            foreach (Control c in mdiParent.Controls)
                if (c is MdiClient) { mdiParent.Controls.SetChildIndex(c, 0); break; }
        }

        void OnParentControlAdded(object sender, ControlEventArgs e)
        {
            if (e.Control != strip) PlaceStrip();
        }

        void OnMdiChildActivate(object sender, EventArgs e)
        {
            var child = mdiParent.ActiveMdiChild;
            if (enabled && child != null && child.WindowState != FormWindowState.Maximized) child.WindowState = FormWindowState.Maximized;
            if (child != null) { child.FormClosed -= OnChildClosed; child.FormClosed += OnChildClosed; child.TextChanged -= OnChildText; child.TextChanged += OnChildText; }
            RefreshTabs();
        }
        void OnChildClosed(object sender, FormClosedEventArgs e) { if (mdiParent != null && !mdiParent.IsDisposed) mdiParent.BeginInvoke((MethodInvoker)RefreshTabs); }
        void OnChildText(object sender, EventArgs e) { RefreshTabs(); }

        void RefreshTabs()
        {
            if (strip == null || strip.IsDisposed || mdiParent == null) return;
            strip.SuspendLayout();
            foreach (ToolStripItem it in new System.Collections.ArrayList(strip.Items)) it.Dispose();
            strip.Items.Clear();
            foreach (var f in mdiParent.MdiChildren)
            {
                if (f.IsDisposed || !f.Visible) continue;
                var form = f;
                var b = new ToolStripButton(f.Text.Replace("&", "&&")) { Checked = f == mdiParent.ActiveMdiChild };
                if (tabSettings.DisplayFormIcon != DefaultableBoolean.False && f.Icon != null && f.ShowIcon)
                    try { b.Image = f.Icon.ToBitmap(); } catch (ArgumentException) { }
                b.Click += delegate { form.Activate(); };
                strip.Items.Add(b);
            }
            strip.Visible = strip.Items.Count > 0;
            strip.ResumeLayout(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Detach();
            base.Dispose(disposing);
        }
    }
}
