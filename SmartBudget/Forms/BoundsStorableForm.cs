/*
 * Lets a derived form keep its position, size and window state between runs in one XML file,
 * bounds.config under Mapper.BasePath, with one form element per key. LoadBounds and SaveBounds
 * both read the whole file through LoadDocument and locate the element whose key attribute matches
 * through FindNode; SaveBounds then writes the whole file back. The key defaults to the form's
 * type name, so all instances of one form type share an entry unless a key is passed. Errors
 * inside either method's try block are logged and not rethrown.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.Service;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Форма, запоминающая свое положение и размер (файл Mapper.BasePath/bounds.config).
    /// </summary>
    public class BoundsStorableForm : Form
    {
        #region Константы

        private const string BoundsFileName = "bounds.config";
        private const string RootName = "bounds";
        private const string FormNode = "form";

        #endregion

        #region Загрузка положения

        /// <summary>
        /// Восстановить положение формы (ключ — имя типа формы)
        /// </summary>
        protected void LoadBounds()
        {
            LoadBounds(GetType().Name);
        }

        /// <summary>
        /// Восстановить положение формы по ключу
        /// </summary>
        /// <param name="key">Ключ формы</param>
        protected void LoadBounds(string key)
        {
            try
            {
                XmlDocument document = LoadDocument();
                XmlElement node = FindNode(document, key);
                if (node == null)
                    return;

                // GetAttribute returns an empty string for a missing attribute, so a missing or
                // non-numeric value makes int.Parse throw. That is caught below and the form keeps
                // its default placement.
                var bounds = new Rectangle(int.Parse(node.GetAttribute("x")), int.Parse(node.GetAttribute("y")),
                                           int.Parse(node.GetAttribute("width")), int.Parse(node.GetAttribute("height")));
                if (bounds.Width <= 0 || bounds.Height <= 0)
                    return;

                // A top-level form is restored only if its rectangle touches the primary screen's
                // working area; for example, one saved at x=3000 beyond a 1920-wide primary screen
                // is skipped. MDI children skip this test.
                if (!IsMdiChild && !Screen.PrimaryScreen.WorkingArea.IntersectsWith(bounds))
                    return;

                // Without Manual, a start position such as CenterParent would replace the restored
                // Bounds when the form is shown.
                StartPosition = FormStartPosition.Manual;
                Bounds = bounds;
                // Bounds are set first so they become the normal-state rectangle. A form saved as
                // normal but currently maximized is put back to normal.
                if (node.GetAttribute("state") == FormWindowState.Maximized.ToString())
                    WindowState = FormWindowState.Maximized;
                else if (WindowState == FormWindowState.Maximized)
                    WindowState = FormWindowState.Normal;
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка восстановления положения формы [{0}]", key), ex);
            }
        }

        #endregion

        #region Сохранение положения

        /// <summary>
        /// Запомнить положение формы (ключ — имя типа формы)
        /// </summary>
        protected void SaveBounds()
        {
            SaveBounds(GetType().Name);
        }

        /// <summary>
        /// Запомнить положение формы по ключу
        /// </summary>
        /// <param name="key">Ключ формы</param>
        protected void SaveBounds(string key)
        {
            try
            {
                // A minimized window reports placeholder bounds, so nothing is written and the
                // previous entry is kept.
                if (WindowState == FormWindowState.Minimized)
                    return;

                XmlDocument document = LoadDocument();
                XmlElement node = FindNode(document, key);
                if (node == null)
                {
                    // The first save for a key appends a new form element under the root.
                    node = document.CreateElement(FormNode);
                    node.SetAttribute("key", key);
                    document.DocumentElement.AppendChild(node);
                }

                // When the form is maximized, RestoreBounds holds the normal rectangle, so the
                // stored size is the one to return to. The state attribute records the
                // maximization separately.
                Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                node.SetAttribute("x", bounds.X.ToString());
                node.SetAttribute("y", bounds.Y.ToString());
                node.SetAttribute("width", bounds.Width.ToString());
                node.SetAttribute("height", bounds.Height.ToString());
                node.SetAttribute("state", WindowState.ToString());

                // Creates the directory on first use; the call does nothing when it already
                // exists.
                Directory.CreateDirectory(Mapper.BasePath);
                document.Save(BoundsPath);
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка сохранения положения формы [{0}]", key), ex);
            }
        }

        #endregion

        #region Файл положений

        private static string BoundsPath
        {
            get { return Path.Combine(Mapper.BasePath, BoundsFileName); }
        }

        private static XmlDocument LoadDocument()
        {
            var document = new XmlDocument();
            if (File.Exists(BoundsPath))
                document.Load(BoundsPath);
            // When the file is absent the document has no root, so an empty bounds root is added.
            // This keeps DocumentElement non-null for FindNode and for SaveBounds' AppendChild.
            if (document.DocumentElement == null)
                document.AppendChild(document.CreateElement(RootName));
            return document;
        }

        private static XmlElement FindNode(XmlDocument document, string key)
        {
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                var element = node as XmlElement;
                // Comments and whitespace nodes are skipped. If the file holds duplicate keys, the
                // first matching element wins.
                if (element != null && element.GetAttribute("key") == key)
                    return element;
            }
            return null;
        }

        #endregion
    }
}
