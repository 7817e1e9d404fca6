// Замена Infragistics.Win (stubs/Infragistics): общие типы оформления (Appearance, FontData, перечисления),
// которыми пользуются все элементы управления замены. Appearance хранит значения и сообщает об изменениях,
// Image имеет тип object: Bitmap/Icon или строковый ключ в ImageList владельца.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win
{
    public enum DefaultableBoolean { Default, True, False }
    public enum GradientStyle { Default, None, Vertical, Horizontal, BackwardDiagonal, ForwardDiagonal, Elliptical, Rectangular, Circular, VerticalBump, HorizontalBump, GlassTop20, GlassTop37, GlassTop50 }
    public enum GradientAlignment { Default, Element, Form, Container, Client }
    public enum UIElementBorderStyle { Default, None, Solid, Dotted, Dashed, Inset, Raised, InsetSoft, RaisedSoft, Etched, Rounded1, Rounded4, TwoColor, WindowsVista }
    public enum UIElementButtonStyle { Default, Flat, Button, Button3D, Borderless, PopupBorderless, Popup3D, PopupSoft, ButtonSoft, WindowsXPCommandButton, Office2003ToolbarButton, Office2007RibbonButton, Office2007ScrollbarButton, VisualStudio, ScenicRibbonButton, FlatBorderless }
    public enum TextTrimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
    public enum HeaderStyle { Default, Standard, WindowsXPCommand, XPThemed, WindowsVista }
    public enum HAlign { Default, Left, Center, Right }
    public enum VAlign { Default, Top, Middle, Bottom }
    public enum ToolTipImage { Default, None, Info, Warning, Error, Custom }
    public enum EmbeddableElementDisplayStyle { Default, Standard, Office2000, OfficeXP, Office2003, VisualStudio2005, Office2007, WindowsVista, ScenicRibbon }
    public enum Alpha { Default, UseAlphaLevel, Opaque, Transparent }

    /// <summary>Шрифт оформления: хранит настройки дизайнера и умеет собрать из них Font.</summary>
    public class FontData
    {
        public string Name { get; set; }
        public float SizeInPoints { get; set; }
        public DefaultableBoolean Bold { get; set; }
        public DefaultableBoolean Italic { get; set; }
        public DefaultableBoolean Underline { get; set; }
        public string BoldAsString
        {
            get { return Bold.ToString(); }
            set { Bold = ParseBool(value); }
        }
        public string ItalicAsString
        {
            get { return Italic.ToString(); }
            set { Italic = ParseBool(value); }
        }
        static DefaultableBoolean ParseBool(string s)
        {
            DefaultableBoolean b;
            return Enum.TryParse(s, true, out b) ? b : DefaultableBoolean.Default;
        }
        internal bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Name) && SizeInPoints <= 0 && Bold == DefaultableBoolean.Default && Italic == DefaultableBoolean.Default && Underline == DefaultableBoolean.Default; }
        }
        /// <summary>Шрифт на основе базового с учётом заданных настроек (null, если ничего не задано).</summary>
        internal Font CreateFont(Font baseFont)
        {
            if (IsEmpty || baseFont == null) return null;
            FontStyle st = baseFont.Style;
            if (Bold == DefaultableBoolean.True) st |= FontStyle.Bold; else if (Bold == DefaultableBoolean.False) st &= ~FontStyle.Bold;
            if (Italic == DefaultableBoolean.True) st |= FontStyle.Italic; else if (Italic == DefaultableBoolean.False) st &= ~FontStyle.Italic;
            if (Underline == DefaultableBoolean.True) st |= FontStyle.Underline; else if (Underline == DefaultableBoolean.False) st &= ~FontStyle.Underline;
            try { return new Font(string.IsNullOrEmpty(Name) ? baseFont.FontFamily.Name : Name, SizeInPoints > 0 ? SizeInPoints : baseFont.SizeInPoints, st); }
            catch (ArgumentException) { return null; }
        }
    }

    /// <summary>Оформление элемента. Image: Image/Icon или ключ (string) в ImageList владельца.</summary>
    public class Appearance
    {
        object image;
        Color backColor = Color.Empty, foreColor = Color.Empty;
        HAlign textHAlign;
        readonly FontData fontData = new FontData();

        public Appearance() { }
        public Appearance(string key) { Key = key; }

        public string Key { get; set; }
        public object Tag { get; set; }
        /// <summary>Возникает при изменении свойств, влияющих на вид (Image, цвета, выравнивание).</summary>
        internal event EventHandler Changed;
        void OnChanged() { var h = Changed; if (h != null) h(this, EventArgs.Empty); }

        public object Image { get { return image; } set { image = value; OnChanged(); } }
        public Color BackColor { get { return backColor; } set { backColor = value; OnChanged(); } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; OnChanged(); } }
        public HAlign TextHAlign { get { return textHAlign; } set { textHAlign = value; OnChanged(); } }
        public string TextHAlignAsString
        {
            get { return textHAlign.ToString(); }
            set { HAlign a; TextHAlign = Enum.TryParse(value, true, out a) ? a : HAlign.Default; }
        }
        public VAlign TextVAlign { get; set; }
        public HAlign ImageHAlign { get; set; }
        public VAlign ImageVAlign { get; set; }
        public FontData FontData { get { return fontData; } }

        // Настройки дизайнера, на вид замены не влияют.
        public Color BackColor2 { get; set; }
        public Color BackColorDisabled { get; set; }
        public Color ForeColorDisabled { get; set; }
        public Color BorderColor { get; set; }
        public Color BorderColor3DBase { get; set; }
        /// <summary>
        /// Gradient settings are stored here but never drawn, whereas Infragistics paints the
        /// background from BackColor to BackColor2 in this style.
        /// </summary>
        public GradientStyle BackGradientStyle { get; set; }
        public GradientAlignment BackGradientAlignment { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public Alpha ThemedElementAlpha { get; set; }
        public Alpha ImageBackgroundAlpha { get; set; }
        public object ImageBackground { get; set; }

        internal bool HasBackColor { get { return !backColor.IsEmpty; } }
        internal bool HasForeColor { get { return !foreColor.IsEmpty; } }

        /// <summary>Картинка оформления; строковый ключ или индекс ищется в imageList.</summary>
        internal Image GetImage(ImageList imageList)
        {
            return ResolveImage(image, imageList);
        }

        internal static Image ResolveImage(object value, ImageList imageList)
        {
            if (value == null) return null;
            var img = value as Image;
            if (img != null) return img;
            var ico = value as Icon;
            if (ico != null) return ico.ToBitmap();
            if (imageList == null) return null;
            var key = value as string;
            if (key != null) return imageList.Images.ContainsKey(key) ? imageList.Images[key] : null;
            if (value is int)
            {
                int i = (int)value;
                return i >= 0 && i < imageList.Images.Count ? imageList.Images[i] : null;
            }
            return null;
        }
    }
}
