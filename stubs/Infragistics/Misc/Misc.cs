// Замена Infragistics Misc, UltraWinEditors, UltraWinToolTip, Shared и Printing (stubs/Infragistics):
// UltraButton (кнопка формы, IButtonControl), UltraLabel, UltraTextEditor (TextBox), UltraToolTipManager
// (подсказки через System.Windows.Forms.ToolTip); Shared и Printing — по одному типу для строк using.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;

namespace Infragistics.Win.Misc
{
    public class UltraButton : Button
    {
        public UltraButton() { UseVisualStyleBackColor = true; }
        public UIElementButtonStyle ButtonStyle { get; set; }
        /// <summary>Цвет фона кнопки.</summary>
        public Color BackColorInternal
        {
            get { return BackColor; }
            set { if (!value.IsEmpty) { BackColor = value; UseVisualStyleBackColor = false; } }
        }
    }

    public class UltraLabel : Label
    {
        public UltraLabel() { }
    }
}

namespace Infragistics.Win.UltraWinEditors
{
    public class UltraTextEditor : TextBox, ISupportInitialize
    {
        public UltraTextEditor() { }
        public EmbeddableElementDisplayStyle DisplayStyle { get; set; }
        /// <summary>Полосы прокрутки многострочного редактора.</summary>
        public ScrollBars Scrollbars { get { return ScrollBars; } set { ScrollBars = value; } }
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace Infragistics.Win.UltraWinToolTip
{
    /// <summary>Менеджер подсказок: настройки переносятся на System.Windows.Forms.ToolTip.</summary>
    public class UltraToolTipManager : Component
    {
        readonly ToolTip toolTip = new ToolTip();
        ToolTipImage image;
        string title;

        public UltraToolTipManager() { }
        public UltraToolTipManager(IContainer container) : this() { if (container != null) container.Add(this); }

        public int AutoPopDelay { get { return toolTip.AutoPopDelay; } set { toolTip.AutoPopDelay = value; } }
        public int InitialDelay { get { return toolTip.InitialDelay; } set { toolTip.InitialDelay = value; } }
        public Control ContainingControl { get; set; }
        public string ToolTipTitle { get { return title; } set { title = value; toolTip.ToolTipTitle = value ?? string.Empty; } }
        public ToolTipImage ToolTipImage
        {
            get { return image; }
            set
            {
                image = value;
                toolTip.ToolTipIcon = value == ToolTipImage.Info ? ToolTipIcon.Info : value == ToolTipImage.Warning ? ToolTipIcon.Warning
                    : value == ToolTipImage.Error ? ToolTipIcon.Error : ToolTipIcon.None;
            }
        }
        /// <summary>Внутренняя подсказка SWF (для кода, который назначает подсказки элементам).</summary>
        internal ToolTip ToolTip { get { return toolTip; } }

        protected override void Dispose(bool disposing)
        {
            if (disposing) toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace Infragistics.Shared
{
    /// <summary>Базовый класс вложенных объектов (нужен, чтобы существовало пространство имён).</summary>
    public abstract class SubObjectBase
    {
        public object Tag { get; set; }
    }
}

namespace Infragistics.Win.Printing
{
    /// <summary>Документ печати (нужен, чтобы существовало пространство имён).</summary>
    public class UltraPrintDocument : System.Drawing.Printing.PrintDocument
    {
    }
}
