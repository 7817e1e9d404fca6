// Замена Infragistics UltraWinStatusBar (stubs/Infragistics): UltraStatusBar на настоящем StatusStrip.
// Панели по ключу (Panels["key"].Text, IndexOf, Appearance.Image) — надписи ToolStripStatusLabel,
// панели прогресса (Style = Progress/ProgressBar) — полоса с подписью ProgressBarInfo.Label; изменения видны сразу.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinStatusBar
{
    public enum PanelSizingMode { Default, Fixed, Automatic, Adjustable, Spring }
    public enum PanelStyle { Default, Text, AutoStatusText, Progress, ProgressBar, Button, StateButton, Date, Time, KeyState, MDIList, Marquee, ControlContainer }
    public enum ViewStyle { Default, Standard, Office2003, Office2007, VisualStudio2005, Vista }

    /// <summary>Настройки полосы прогресса панели.</summary>
    public class ProgressBarInfo
    {
        int minimum, maximum = 100, value;
        string label;
        internal event EventHandler Changed;
        void OnChanged() { var h = Changed; if (h != null) h(this, EventArgs.Empty); }
        public int Minimum { get { return minimum; } set { minimum = value; OnChanged(); } }
        public int Maximum { get { return maximum; } set { maximum = value; OnChanged(); } }
        public int Value { get { return value; } set { this.value = value; OnChanged(); } }
        /// <summary>Подпись на полосе; "[Formatted]" и "[Percent]" заменяются процентом выполнения.</summary>
        public string Label { get { return label; } set { label = value; OnChanged(); } }
        public int SegmentWidth { get; set; }
        internal int Percent
        {
            get
            {
                int range = maximum - minimum;
                if (range <= 0) return 0;
                return Math.Max(0, Math.Min(100, (int)((long)(value - minimum) * 100 / range)));
            }
        }
    }

    /// <summary>Полоса прогресса с надписью поверх (ToolStripProgressBar надпись не показывает).</summary>
    sealed class LabeledProgress : Control
    {
        readonly ProgressBarInfo info;
        public LabeledProgress(ProgressBarInfo info)
        {
            this.info = info;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            info.Changed += delegate { Invalidate(); };
            Height = 16;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            var r = new Rectangle(0, 0, Width - 1, Height - 1);
            g.Clear(SystemColors.Window);
            int w = r.Width * info.Percent / 100;
            using (var b = new SolidBrush(Color.FromArgb(120, 190, 120))) g.FillRectangle(b, 1, 1, Math.Max(0, w - 1), r.Height - 1);
            g.DrawRectangle(SystemPens.ControlDark, r);
            string text = info.Label ?? string.Empty;
            text = text.Replace("[Formatted]", info.Percent + "%").Replace("[Percent]", info.Percent.ToString());
            TextRenderer.DrawText(g, text, Font, r, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    public class UltraStatusPanel
    {
        readonly ProgressBarInfo progress = new ProgressBarInfo();
        Appearance appearance;
        string text, toolTipText, key;
        PanelStyle style;
        PanelSizingMode sizingMode;
        int width = 100;
        bool visible = true, enabled = true;
        internal UltraStatusBar Owner;
        internal ToolStripItem Item;

        public UltraStatusPanel() { }

        public string Key { get { return key; } set { key = value; } }
        public string Text { get { return text; } set { text = value; Update(); } }
        public string ToolTipText { get { return toolTipText; } set { toolTipText = value; Update(); } }
        public PanelStyle Style { get { return style; } set { style = value; Rebuild(); } }
        public PanelSizingMode SizingMode { get { return sizingMode; } set { sizingMode = value; Update(); } }
        public int Width { get { return width; } set { width = value; Update(); } }
        public bool Visible { get { return visible; } set { visible = value; Update(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Update(); } }
        public ProgressBarInfo ProgressBarInfo { get { return progress; } }
        public Appearance Appearance
        {
            get { if (appearance == null) Appearance = new Appearance(); return appearance; }
            set
            {
                if (appearance != null) appearance.Changed -= AppearanceChanged;
                appearance = value ?? new Appearance();
                appearance.Changed += AppearanceChanged;
                Update();
            }
        }
        void AppearanceChanged(object s, EventArgs e) { Update(); }
        public object Tag { get; set; }
        public int Index { get { return Owner != null ? Owner.Panels.IndexOf(this) : -1; } }
        /// <summary>
        /// Stored only, since Update never reads it, so panel text is not wrapped whatever the
        /// value. In Infragistics this setting controls wrapping of panel text.
        /// </summary>
        public DefaultableBoolean WrapText { get; set; }

        /// <summary>
        /// Only Progress and ProgressBar get a different item. Every other style, Date and Time
        /// included, becomes a plain label showing Text. Infragistics instead fills Date and Time
        /// panels with the current date or time itself.
        /// </summary>
        internal bool IsProgress { get { return style == PanelStyle.Progress || style == PanelStyle.ProgressBar; } }

        void Rebuild() { if (Owner != null) Owner.RebuildItems(); }

        /// <summary>Переносит свойства панели на элемент StatusStrip.</summary>
        internal void Update()
        {
            var item = Item;
            if (item == null || item.IsDisposed) return;
            item.ToolTipText = toolTipText;
            item.Available = visible;
            item.Enabled = enabled;
            var label = item as ToolStripStatusLabel;
            bool auto = sizingMode == PanelSizingMode.Automatic;
            bool spring = sizingMode == PanelSizingMode.Spring;
            if (label != null)
            {
                label.Text = text;
                label.Spring = spring;
                label.AutoSize = auto || spring;
                if (!label.AutoSize) label.Width = width;
                label.TextAlign = ContentAlignment.MiddleLeft;
                label.ImageAlign = ContentAlignment.MiddleLeft;
                label.BorderSides = ToolStripStatusLabelBorderSides.Right;
                var img = appearance != null ? Appearance.ResolveImage(appearance.Image, null) : null;
                label.Image = img;
                label.DisplayStyle = img != null ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Text;
                if (appearance != null && appearance.HasForeColor) label.ForeColor = appearance.ForeColor;
            }
            else
            {
                item.AutoSize = false;
                item.Width = width;
            }
        }
    }

    public class StatusPanelsCollection : IEnumerable<UltraStatusPanel>
    {
        readonly UltraStatusBar owner;
        readonly List<UltraStatusPanel> list = new List<UltraStatusPanel>();
        internal StatusPanelsCollection(UltraStatusBar owner) { this.owner = owner; }

        public int Count { get { return list.Count; } }
        public UltraStatusPanel this[int index] { get { return list[index]; } }
        /// <summary>Панель по ключу или null.</summary>
        public UltraStatusPanel this[string key] { get { int i = IndexOf(key); return i < 0 ? null : list[i]; } }
        public int IndexOf(string key)
        {
            for (int i = 0; i < list.Count; i++)
                if (string.Equals(list[i].Key, key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public int IndexOf(UltraStatusPanel panel) { return list.IndexOf(panel); }
        public bool Exists(string key) { return IndexOf(key) >= 0; }
        public UltraStatusPanel Add(string key) { var p = new UltraStatusPanel { Key = key }; Add(p); return p; }
        public UltraStatusPanel Add(string key, PanelStyle style) { var p = new UltraStatusPanel { Key = key, Style = style }; Add(p); return p; }
        public int Add(UltraStatusPanel panel)
        {
            list.Add(panel);
            panel.Owner = owner;
            owner.RebuildItems();
            return list.Count - 1;
        }
        public void AddRange(UltraStatusPanel[] panels)
        {
            foreach (var p in panels) { list.Add(p); p.Owner = owner; }
            owner.RebuildItems();
        }
        public void Remove(UltraStatusPanel panel)
        {
            if (list.Remove(panel)) { panel.Owner = null; panel.Item = null; owner.RebuildItems(); }
        }
        public void Clear()
        {
            foreach (var p in list) { p.Owner = null; p.Item = null; }
            list.Clear();
            owner.RebuildItems();
        }
        public IEnumerator<UltraStatusPanel> GetEnumerator() { return new List<UltraStatusPanel>(list).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Строка состояния (по умолчанию прижата к низу); без панелей показывает Text.</summary>
    public class UltraStatusBar : StatusStrip
    {
        readonly StatusPanelsCollection panels;
        readonly ToolStripStatusLabel textLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };

        /// <summary>
        /// This stub is a plain StatusStrip that turns each panel into a ToolStrip item and docks
        /// to the bottom here. Infragistics draws its own panels on its own control base instead,
        /// so that base's members are not available on this class.
        /// </summary>
        public UltraStatusBar()
        {
            panels = new StatusPanelsCollection(this);
            Dock = DockStyle.Bottom;
            SizingGrip = false;
            ShowItemToolTips = true;
            RebuildItems();
        }

        public StatusPanelsCollection Panels { get { return panels; } }
        /// <summary>
        /// Stored only, since nothing here reads it, so the bar keeps the StatusStrip look for
        /// every value. In Infragistics the view style changes how the bar is drawn.
        /// </summary>
        public ViewStyle ViewStyle { get; set; }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; textLabel.Text = value; }
        }

        internal void RebuildItems()
        {
            SuspendLayout();
            foreach (ToolStripItem it in new ArrayList(Items)) if (it != textLabel) it.Dispose();
            Items.Clear();
            if (panels.Count == 0) Items.Add(textLabel);
            foreach (var p in panels)
            {
                if (p.IsProgress)
                {
                    var host = new ToolStripControlHost(new LabeledProgress(p.ProgressBarInfo)) { AutoSize = false };
                    host.Margin = new Padding(2, 3, 2, 2);
                    p.Item = host;
                }
                else p.Item = new ToolStripStatusLabel();
                p.Item.Name = p.Key;
                Items.Add(p.Item);
                p.Update();
            }
            ResumeLayout(true);
        }
    }
}
