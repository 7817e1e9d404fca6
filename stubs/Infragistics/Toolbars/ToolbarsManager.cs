// Замена Infragistics UltraWinToolbars (stubs/Infragistics): UltraToolbarsManager и UltraToolbarsDockArea.
// Менеджер строит на форме DockWithinContainer настоящие MenuStrip (IsMainMenuBar) и ToolStrip из Toolbars,
// разворачивает PopupMenuTool в подменю, StateButtonTool в отмечаемые пункты (группы OptionSets),
// MdiWindowListTool в список окон MDI, IsFirstInGroup в разделители; щелчок поднимает ToolClick.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinToolbars
{
    /// <summary>Область стыковки панелей (дизайнер создаёт четыре на форму); в верхней менеджер размещает панели.</summary>
    public class UltraToolbarsDockArea : Control
    {
        DockedPosition position;
        UltraToolbarsManager manager;

        public UltraToolbarsDockArea() { TabStop = false; Dock = DockStyle.Top; }

        public DockedPosition DockedPosition
        {
            get { return position; }
            set
            {
                position = value;
                switch (value)
                {
                    case DockedPosition.Bottom: Dock = DockStyle.Bottom; break;
                    case DockedPosition.Left: Dock = DockStyle.Left; break;
                    case DockedPosition.Right: Dock = DockStyle.Right; break;
                    case DockedPosition.Top: Dock = DockStyle.Top; break;
                    default: Dock = DockStyle.None; break;
                }
                if (manager != null) manager.Invalidate();
            }
        }

        public UltraToolbarsManager ToolbarsManager
        {
            get { return manager; }
            set
            {
                if (manager == value) return;
                if (manager != null) manager.UnregisterArea(this);
                manager = value;
                if (manager != null) manager.RegisterArea(this);
            }
        }
    }

    public class UltraToolbarsManager : Component, ISupportInitialize
    {
        readonly ToolsCollection tools;
        readonly ToolbarsCollection toolbars;
        readonly OptionSetsCollection optionSets;
        readonly ToolbarSettings toolbarSettings = new ToolbarSettings();
        readonly List<UltraToolbarsDockArea> areas = new List<UltraToolbarsDockArea>();
        readonly List<KeyValuePair<ToolStripItem, ToolBase>> items = new List<KeyValuePair<ToolStripItem, ToolBase>>();
        readonly List<ToolStrip> strips = new List<ToolStrip>();
        ContainerControl container;
        UltraToolbarsDockArea ownArea;
        int suspend;
        bool dirty, building;
        ImageList imageListSmall, imageListLarge;

        public UltraToolbarsManager()
        {
            tools = new ToolsCollection(this);
            toolbars = new ToolbarsCollection(this);
            optionSets = new OptionSetsCollection(this);
            MdiMergeable = true;
        }

        public UltraToolbarsManager(IContainer container) : this()
        {
            if (container != null) container.Add(this);
        }

        public event ToolClickEventHandler ToolClick;

        /// <summary>Корневые инструменты (по одному на ключ), несущие SharedProps.</summary>
        public ToolsCollection Tools { get { return tools; } }
        public ToolbarsCollection Toolbars { get { return toolbars; } }
        public OptionSetsCollection OptionSets { get { return optionSets; } }
        public ToolbarSettings ToolbarSettings { get { return toolbarSettings; } }

        public ContainerControl DockWithinContainer
        {
            get { return container; }
            set
            {
                if (container == value) return;
                if (ownArea != null) { ownArea.Dispose(); ownArea = null; }
                container = value;
                Invalidate();
            }
        }

        public ImageList ImageListSmall { get { return imageListSmall; } set { imageListSmall = value; RefreshItems(); } }
        public ImageList ImageListLarge { get { return imageListLarge; } set { imageListLarge = value; RefreshItems(); } }

        // Слияние меню MDI не поддерживается: свойства хранятся, RefreshMerge ничего не делает.
        public bool MdiMergeable { get; set; }
        public UltraToolbarsManager MdiParentManager { get { return null; } }
        public void RefreshMerge() { }

        // Настройки дизайнера, на поведение замены не влияют.
        public int DesignerFlags { get; set; }
        public bool LockToolbars { get; set; }
        public int ShowFullMenusDelay { get; set; }
        public RuntimeCustomizationOptions RuntimeCustomizationOptions { get; set; }
        public ToolbarStyle Style { get; set; }
        public bool ShowQuickCustomizeButton { get; set; }
        public bool ShowShortcutsInToolTips { get; set; }
        public MenuAnimationStyle MenuAnimationStyle { get; set; }
        public bool Office2007UICompatibility { get; set; }

        public void BeginInit() { SuspendRebuild(); }
        public void EndInit() { ResumeRebuild(); }

        internal void SuspendRebuild() { suspend++; }
        internal void ResumeRebuild()
        {
            if (suspend > 0) suspend--;
            if (suspend == 0 && dirty) Invalidate();
        }

        internal void RegisterArea(UltraToolbarsDockArea area) { if (!areas.Contains(area)) areas.Add(area); Invalidate(); }
        internal void UnregisterArea(UltraToolbarsDockArea area) { areas.Remove(area); Invalidate(); }

        /// <summary>Поднимает ToolClick (отправитель — менеджер, Tool — нажатый экземпляр).</summary>
        protected virtual void OnToolClick(ToolClickEventArgs e)
        {
            var h = ToolClick;
            if (h != null) h(this, e);
        }

        internal void PerformToolClick(ToolBase tool)
        {
            if (!tool.EnabledResolved) return;
            var sb = tool as StateButtonTool;
            if (sb != null) sb.Checked = !sb.Checked;
            OnToolClick(new ToolClickEventArgs(tool));
        }

        internal void SetChecked(StateButtonTool tool, bool value)
        {
            var set = optionSets.FindFor(tool.Key);
            if (set != null)
            {
                if (!value && !set.AllowAllUp) return;
                if (value)
                    foreach (var other in set.Tools)
                        if (!string.Equals(other.Key, tool.Key, StringComparison.OrdinalIgnoreCase))
                        {
                            var os = other.RootOrSelf as StateButtonTool;
                            if (os != null) os.SharedProps.Checked = false;
                        }
            }
            tool.SharedProps.Checked = value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearStrips();
                if (ownArea != null) { ownArea.Dispose(); ownArea = null; }
            }
            base.Dispose(disposing);
        }

        // ---------------------------------------------------------------- построение интерфейса

        /// <summary>Перестраивает панели (сразу, если не идёт инициализация).</summary>
        internal void Invalidate()
        {
            dirty = true;
            if (suspend > 0 || building || container == null || container.IsDisposed) return;
            dirty = false;
            building = true;
            try { Rebuild(); }
            finally { building = false; }
        }

        UltraToolbarsDockArea TopArea()
        {
            foreach (var a in areas)
                if (a.DockedPosition == DockedPosition.Top && !a.IsDisposed && a.Parent == container) return a;
            foreach (var a in areas)
                if (a.DockedPosition == DockedPosition.Top && !a.IsDisposed) return a;
            if (ownArea == null)
            {
                ownArea = new UltraToolbarsDockArea { Name = "_Toolbars_Dock_Area_Top" };
                ownArea.DockedPosition = DockedPosition.Top;
                container.Controls.Add(ownArea);
                areas.Add(ownArea);
            }
            return ownArea;
        }

        void ClearStrips()
        {
            foreach (var s in strips) { if (s.Parent != null) s.Parent.Controls.Remove(s); s.Dispose(); }
            strips.Clear();
            items.Clear();
        }

        void Rebuild()
        {
            // Every visible toolbar goes into this single top area, whatever area it names,
            // ordered main menu bar first, then by row, then by column. The library's manager
            // instead docks each toolbar in its own assigned area, which can be bottom, left,
            // right or floating.
            var host = TopArea();
            host.SuspendLayout();
            try
            {
                ClearStrips();
                var ordered = new List<UltraToolbar>(toolbars);
                ordered.Sort((a, b) => a.IsMainMenuBar != b.IsMainMenuBar ? (a.IsMainMenuBar ? -1 : 1)
                    : a.DockedRow != b.DockedRow ? a.DockedRow.CompareTo(b.DockedRow) : a.DockedColumn.CompareTo(b.DockedColumn));
                foreach (var tb in ordered)
                {
                    if (!tb.Visible) continue;
                    ToolStrip strip = tb.IsMainMenuBar ? new MenuStrip() : new ToolStrip();
                    strip.Name = tb.Key;
                    strip.Text = tb.Text;
                    strip.Tag = tb;
                    // With grips hidden and no drag handling, toolbars cannot be moved at run
                    // time, so LockToolbars has nothing to lock here. In the library, LockToolbars
                    // is what stops users from moving toolbars.
                    strip.GripStyle = ToolStripGripStyle.Hidden;
                    strip.Dock = DockStyle.Top;
                    strip.ShowItemToolTips = true;
                    strip.CanOverflow = true;
                    FillItems(strip.Items, tb.Tools, !tb.IsMainMenuBar, 0);
                    strips.Add(strip);
                }
                int height = 0;
                for (int i = strips.Count - 1; i >= 0; i--) { host.Controls.Add(strips[i]); height += strips[i].Height; }
                host.Height = height;
            }
            finally { host.ResumeLayout(true); }
            RefreshItems();
        }

        /// <summary>onToolbar: элементы лежат прямо на ToolStrip (не в меню и не на строке главного меню).</summary>
        void FillItems(ToolStripItemCollection target, ToolsCollection source, bool onToolbar, int depth)
        {
            foreach (var inst in source)
            {
                if (inst.InstanceProps.IsFirstInGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                var item = CreateItem(inst, onToolbar, depth);
                if (item != null) target.Add(item);
            }
        }

        ToolStripItem CreateItem(ToolBase inst, bool onToolbar, int depth)
        {
            ToolStripItem item;
            var root = inst.RootOrSelf;
            var popup = root as PopupMenuTool;
            if (root is MdiWindowListTool)
            {
                if (onToolbar)
                {
                    var dd = new ToolStripDropDownButton();
                    dd.DropDownItems.Add(new MdiListMarker((MdiWindowListTool)root));
                    dd.DropDownOpening += MdiOwnerOpening;
                    item = dd;
                }
                else return new MdiListMarker((MdiWindowListTool)root);
            }
            else if (popup != null)
            {
                ToolStripDropDownItem dd;
                if (!onToolbar) dd = new ToolStripMenuItem();
                else if (((PopupToolBase)root).DropDownArrowStyle == DropDownArrowStyle.Segmented
                         || ((PopupToolBase)root).DropDownArrowStyle == DropDownArrowStyle.None)
                {
                    // без стрелки щелчок по инструменту поднимает ToolClick (как у разделенного), меню — по узкой стрелке
                    var split = new ToolStripSplitButton();
                    split.ButtonClick += delegate { PerformToolClick(inst); };
                    dd = split;
                }
                else
                {
                    dd = new ToolStripDropDownButton();
                }
                if (depth < 16) FillItems(dd.DropDownItems, popup.Tools, false, depth + 1);
                foreach (ToolStripItem child in dd.DropDownItems)
                    if (child is MdiListMarker) { dd.DropDownOpening += MdiOwnerOpening; break; }
                item = dd;
            }
            else
            {
                item = onToolbar ? (ToolStripItem)new ToolStripButton() : new ToolStripMenuItem();
                item.Click += delegate { PerformToolClick(inst); };
            }
            item.Name = inst.Key;
            item.Tag = inst;
            items.Add(new KeyValuePair<ToolStripItem, ToolBase>(item, inst));
            return item;
        }

        /// <summary>Переносит SharedProps (подпись, картинку, доступность, отметку...) на все созданные элементы.</summary>
        internal void RefreshItems()
        {
            foreach (var pair in items)
            {
                var item = pair.Key;
                if (item.IsDisposed) continue;
                var inst = pair.Value;
                var p = inst.SharedProps;
                bool onToolbar = !(item.Owner is ToolStripDropDown) && !(item.Owner is MenuStrip);
                item.Text = p.Caption ?? inst.Key;
                item.ToolTipText = string.IsNullOrEmpty(p.ToolTipText) ? (p.Caption ?? inst.Key).Replace("&&", "\u0001").Replace("&", "").Replace("\u0001", "&") : p.ToolTipText;
                item.Enabled = p.Enabled;
                item.Available = p.Visible;
                var image = ResolveImage(p, !onToolbar);
                item.Image = image;
                item.ImageScaling = ToolStripItemImageScaling.SizeToFit;
                item.DisplayStyle = DisplayStyleFor(p.DisplayStyle, onToolbar, image != null);
                var mi = item as ToolStripMenuItem;
                if (mi != null)
                {
                    try { mi.ShortcutKeys = (Keys)p.Shortcut; } catch (InvalidEnumArgumentException) { }
                }
                var sb = inst.RootOrSelf as StateButtonTool;
                if (sb != null)
                {
                    if (mi != null) mi.Checked = p.Checked;
                    var b = item as ToolStripButton;
                    if (b != null) b.Checked = p.Checked;
                }
            }
        }

        Image ResolveImage(SharedProps p, bool onMenu)
        {
            var img = Appearance.ResolveImage(p.AppearancesSmall.GetImage(onMenu), imageListSmall ?? imageListLarge);
            if (img == null) img = Appearance.ResolveImage(p.AppearancesLarge.GetImage(onMenu), imageListLarge ?? imageListSmall);
            return img;
        }

        static ToolStripItemDisplayStyle DisplayStyleFor(ToolDisplayStyle style, bool onToolbar, bool hasImage)
        {
            if (!hasImage) return ToolStripItemDisplayStyle.Text;
            switch (style)
            {
                case ToolDisplayStyle.TextOnlyAlways: return ToolStripItemDisplayStyle.Text;
                case ToolDisplayStyle.ImageOnlyOnToolbars: return onToolbar ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
                case ToolDisplayStyle.TextOnlyInMenus: return onToolbar ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
                default: return ToolStripItemDisplayStyle.ImageAndText;
            }
        }

        // ---------------------------------------------------------------- список окон MDI

        /// <summary>Невидимая метка места, где при открытии меню вставляется список окон.</summary>
        sealed class MdiListMarker : ToolStripSeparator
        {
            public readonly MdiWindowListTool Tool;
            public MdiListMarker(MdiWindowListTool tool) { Tool = tool; Available = false; }
        }

        const string GeneratedTag = "\u0001mdi";

        void MdiOwnerOpening(object sender, EventArgs e)
        {
            var owner = (ToolStripDropDownItem)sender;
            var list = owner.DropDownItems;
            for (int i = list.Count - 1; i >= 0; i--)
                if (GeneratedTag.Equals(list[i].Tag)) { var it = list[i]; list.RemoveAt(i); it.Dispose(); }
            for (int i = 0; i < list.Count; i++)
            {
                var marker = list[i] as MdiListMarker;
                if (marker == null) continue;
                var generated = BuildMdiItems(marker.Tool);
                for (int j = 0; j < generated.Count; j++) list.Insert(i + 1 + j, generated[j]);
                i += generated.Count;
            }
        }

        Form MdiParentForm()
        {
            var f = container as Form;
            if (f == null) return null;
            if (f.IsMdiContainer) return f;
            return f.MdiParent;
        }

        List<ToolStripItem> BuildMdiItems(MdiWindowListTool tool)
        {
            var result = new List<ToolStripItem>();
            var mdi = MdiParentForm();
            if (mdi == null) return result;
            var c = Resources.Customizer;
            Action<string, string, EventHandler> cmd = (name, def, h) =>
            {
                var mi = new ToolStripMenuItem(c.Get(name, def));
                mi.Click += h;
                mi.Tag = GeneratedTag;
                result.Add(mi);
            };
            var children = new List<Form>();
            foreach (var ch in mdi.MdiChildren) if (ch.Visible) children.Add(ch);
            bool any = children.Count > 0;
            cmd("MdiCommandCascade", "&Cascade", delegate { mdi.LayoutMdi(MdiLayout.Cascade); });
            cmd("MdiCommandTileHorizontal", "Tile &Horizontal", delegate { mdi.LayoutMdi(MdiLayout.TileHorizontal); });
            cmd("MdiCommandTileVertical", "Tile &Vertical", delegate { mdi.LayoutMdi(MdiLayout.TileVertical); });
            cmd("MdiCommandArrangeIcons", "&Arrange Icons", delegate { mdi.LayoutMdi(MdiLayout.ArrangeIcons); });
            cmd("MdiCommandMinimizeWindows", "&Minimize", delegate { foreach (var f in mdi.MdiChildren) f.WindowState = FormWindowState.Minimized; });
            cmd("MdiCommandCloseWindows", "C&lose All", delegate { foreach (var f in mdi.MdiChildren) f.Close(); });
            foreach (var it in result) it.Enabled = any;
            if (!any) return result;
            result.Add(new ToolStripSeparator { Tag = GeneratedTag });
            int max = tool.MaxItemsToDisplay > 0 ? tool.MaxItemsToDisplay : int.MaxValue;
            ToolStripMenuItem more = null;
            for (int i = 0; i < children.Count; i++)
            {
                var form = children[i];
                var mi = new ToolStripMenuItem((i < 9 ? "&" + (i + 1) + " " : "") + form.Text.Replace("&", "&&"));
                mi.Checked = tool.DisplayCheckmark && form == mdi.ActiveMdiChild;
                mi.Click += delegate { if (form.WindowState == FormWindowState.Minimized) form.WindowState = FormWindowState.Normal; form.Activate(); };
                mi.Tag = GeneratedTag;
                if (i < max) result.Add(mi);
                else
                {
                    if (more == null) { more = new ToolStripMenuItem(tool.MoreItemsText ?? "...") { Tag = GeneratedTag }; result.Add(more); }
                    mi.Tag = null;
                    more.DropDownItems.Add(mi);
                }
            }
            return result;
        }
    }
}
