/*
 * Turns field descriptions of a document schema into display elements, picked by their ClassName.
 * GRID_COLUMN_CLASS descriptions become grid columns that remember their position in the
 * description list. BUTTON_CLASS descriptions become WinForms buttons, sized from the XML in
 * Attributes and placed on the container. Any other class name yields no element. A button's Click
 * is forwarded as the ButtonAction event of the wrapping ControlButton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.Controls
{
    /// <summary>
    /// Элементы отображения документа по описаниям полей схемы (CLASS_NAME): колонки гридов и кнопки
    /// </summary>
    public class ControlsCollection : IEnumerable<IControl>
    {
        private readonly List<IControl> m_controls = new List<IControl>();

        /// <param name="container">Контейнер элементов (может быть null)</param>
        /// <param name="controlsList">Описания элементов</param>
        public ControlsCollection(Control container, IEnumerable<ColumnDescription> controlsList)
        {
            // The counter advances for every description, including skipped and button ones. For
            // example, with a button first and a grid column second, the column gets order 1, not
            // 0.
            int order = 0;
            foreach (ColumnDescription definition in controlsList)
            {
                // Comparison ignores case. ClassName is "" rather than null when the source column
                // is missing, because ColumnDescription.Read returns "".
                if (definition.ClassName.Equals("GRID_COLUMN_CLASS", StringComparison.OrdinalIgnoreCase))
                    m_controls.Add(new ControlGridColumn(definition, order));
                else if (definition.ClassName.Equals("BUTTON_CLASS", StringComparison.OrdinalIgnoreCase))
                    m_controls.Add(new ControlButton(definition, container));
                order++;
            }
        }

        /// <summary>
        /// Elements come out in the order of their descriptions.
        /// </summary>
        public IEnumerator<IControl> GetEnumerator()
        {
            return m_controls.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Колонка грида документа
    /// </summary>
    public class ControlGridColumn : IControl
    {
        public ControlGridColumn(ColumnDescription definition, int order)
        {
            Definition = definition;
            Order = order;
        }

        public ColumnDescription Definition { get; private set; }

        /// <summary>
        /// Место колонки среди элементов схемы
        /// </summary>
        public int Order { get; private set; }
    }

    /// <summary>
    /// Кнопка формы документа; ATTRIBUTES задают место (left, top, width, height)
    /// </summary>
    public class ControlButton : IControl
    {
        private readonly Button m_button = new Button();

        public event EventHandler ButtonAction;

        public ControlButton(ColumnDescription definition, Control container)
        {
            m_button.Text = definition.Title;
            m_button.Bounds = ReadBounds(definition.Attributes);
            // Subscribers receive the ControlButton as sender, not the inner Button. With no
            // subscribers a click does nothing.
            m_button.Click += delegate { if (ButtonAction != null) ButtonAction(this, EventArgs.Empty); };
            // With a null container the button is still created and its bounds can be read, but it
            // is not shown anywhere.
            if (container != null)
                container.Controls.Add(m_button);
        }

        public Rectangle GetBounds()
        {
            return m_button.Bounds;
        }

        private static Rectangle ReadBounds(string attributes)
        {
            // Defaults used when Attributes is empty or lacks a property: position 0,0 and size
            // 100×22.
            var values = new Dictionary<string, int> { { "left", 0 }, { "top", 0 }, { "width", 100 }, { "height", 22 } };
            if (!string.IsNullOrEmpty(attributes))
            {
                var doc = new XmlDocument();
                // Attributes must be well-formed XML. Otherwise LoadXml throws and the button is
                // not constructed.
                doc.LoadXml(attributes);
                // For example, <Attr><Ctrl><prop name="left">30</prop><prop
                // name="width">x</prop></Ctrl></Attr> gives left 30. The width text does not
                // parse, so width stays 100, and the result is (30, 0, 100, 22).
                foreach (XmlElement prop in doc.SelectNodes("/Attr/Ctrl/prop"))
                {
                    int n;
                    // Names are matched case-sensitively against the four keys. Unknown names and
                    // non-integer texts are ignored.
                    if (values.ContainsKey(prop.GetAttribute("name")) && int.TryParse(prop.InnerText, out n))
                        values[prop.GetAttribute("name")] = n;
                }
            }
            return new Rectangle(values["left"], values["top"], values["width"], values["height"]);
        }
    }
}
