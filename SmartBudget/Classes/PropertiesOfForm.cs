/*
 * Reads a form's size limits and scroll setting from an XML attribute string and keeps them
 * consistent with each other. InitFromString collects name/value pairs from the form section into
 * a dictionary. It then parses the known keys into sizes and clamps them so that the minimum is
 * never negative, the maximum is never below the minimum, and the size lies between the two. A
 * maximum of 0 means no upper bound.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Collections.Specialized;

using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Classes
{
	public class PropertiesOfForm
	{
		/// <summary>
		/// Each starts as an empty Size (0×0) and is only updated by InitFromString.
		/// </summary>
		private Size m_size;
		private Size m_minSize;
		private Size m_maxSize;
		private bool m_scrollable;

		public Size Size
		{
			get { return m_size; }
		}

		public Size MinSize
		{
			get { return m_minSize; }
		}

		public Size MaxSize
		{
			get { return m_maxSize; }
		}

		public bool Scrollable
		{
			get { return this.m_scrollable; }
		}

		public PropertiesOfForm()
		{
			this.m_size = new Size();
			this.m_maxSize = new Size();
			this.m_minSize = new Size();
		}

		/// <summary>
		/// Инициализирует поля текущего объекта значениями из xml структуры атрибутов
		/// </summary>
		/// <param name="attributes"></param>
		public void InitFromString(string attributes)
		{
			if (Misc.IsStringEmpty(attributes))
			{
				return;
			}
			XmlDocument docAttributes = new XmlDocument();
			docAttributes.LoadXml(attributes);
			StringDictionary formAttributes = new StringDictionary();
			
			// Only the first top-level "attr" element and the first "form" element inside it are
			// read; both break statements leave after that first match. Each child of the form
			// element supplies a name attribute and its inner text, and a repeated name keeps the
			// last text.
			foreach (XmlNode node in docAttributes.ChildNodes)
			{
				if (!node.Name.ToLower().Equals("attr", StringComparison.InvariantCultureIgnoreCase))
				{
					continue;
				}
				foreach (XmlNode childNode in node.ChildNodes)
				{
					if (!childNode.Name.ToLower().Equals("form", StringComparison.InvariantCultureIgnoreCase))
					{
						continue;
					}
					foreach (XmlNode subNode in childNode.ChildNodes)
					{
						// A child element without a name attribute fails here with a null
						// reference.
						string attributeName = subNode.Attributes["name"].Value.Trim();
						if (formAttributes.ContainsKey(attributeName))
						{
							formAttributes[attributeName] = subNode.InnerText;
						}
						else
						{
							formAttributes.Add(attributeName, subNode.InnerText);
						}
					}
					break;
				}
				break;
			}
			// StringDictionary keys are case-insensitive, so "Height" matches "height". A value
			// that fails to parse leaves tmp at 0, which sets that dimension to 0.
			int tmp;
			if (formAttributes.ContainsKey("height"))
			{
				int.TryParse(formAttributes["height"], out tmp );
				this.m_size.Height = tmp;
			}
			if (formAttributes.ContainsKey("width"))
			{
				int.TryParse(formAttributes["width"], out tmp);
				m_size.Width = tmp;
			}
			if (formAttributes.ContainsKey("minheight"))
			{
				int.TryParse(formAttributes["minheight"], out tmp);
				m_minSize.Height = tmp;
			}
			if (formAttributes.ContainsKey("minwidth"))
			{
				int.TryParse(formAttributes["minwidth"], out tmp);
				m_minSize.Width = tmp;
			}
			if (formAttributes.ContainsKey("maxheight"))
			{
				int.TryParse(formAttributes["maxheight"], out tmp);
				m_maxSize.Height = tmp;
			}
			if (formAttributes.ContainsKey("maxwidth"))
			{
				int.TryParse(formAttributes["maxwidth"], out tmp);
				m_maxSize.Width = tmp;
			}
			// The order of these steps matters. Example: minheight 300, maxheight 200, height 500
			// gives a maximum raised to 300, and then the size capped from 500 to 300.
			if (m_minSize.Height < 0)
			{
				m_minSize.Height = 0;
			}
			if (m_minSize.Width < 0)
			{
				m_minSize.Width = 0;
			}
			if (m_maxSize.Height != 0 && m_maxSize.Height < m_minSize.Height)
			{
				m_maxSize.Height = m_minSize.Height;
			}
			if (m_maxSize.Width != 0 && m_maxSize.Width < m_minSize.Width)
			{
				m_maxSize.Width = m_minSize.Width;
			}
			if (m_size.Height < m_minSize.Height)
			{
				m_size.Height = m_minSize.Height;
			}
			if (m_size.Width < m_minSize.Width)
			{
				m_size.Width = m_minSize.Width;
			}
			if (m_maxSize.Height != 0 && m_size.Height > m_maxSize.Height)
			{
				m_size.Height = m_maxSize.Height;
			}
			if (m_maxSize.Width != 0 && m_size.Width > m_maxSize.Width)
			{
				m_size.Width = m_maxSize.Width;
			}
			// Only the word "yes" in any letter case turns scrolling on; when the key is missing
			// the earlier value stays.
			if (formAttributes.ContainsKey("scrollbars"))
			{
				this.m_scrollable = formAttributes["scrollbars"].Equals("yes", StringComparison.InvariantCultureIgnoreCase);
			}
		}
	}
}
