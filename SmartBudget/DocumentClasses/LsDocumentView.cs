using System;
using System.Drawing;
using System.Windows.Forms;

using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.Controls;
using LanvoNo.SmartBudget.Classes;

namespace LanvoNo.SmartBudget.DocumentClasses
{
	/// <summary>
	/// Представление документа "Лицевой счет".
	/// </summary>
	internal class LsDocumentView : DocumentView
	{
		#region Поля

		private ControlButton   m_button;

		#endregion

		#region Сообщения

		/// <summary>
		/// Возникает при выполнении действия, связанного с документом.
		/// </summary>
		public event EventHandler DocumentAction;

		#endregion

		#region Методы

		/// <summary>
		/// Выполняет инициализацию представления.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Находит кнопку среди элементов управления представления
		/// и регистрирует обработчик ее действия.
		/// </para>
		/// </remarks>
		public override void Init()
		{
			base.Init();

			// Only the first ControlButton found is used. Later buttons get no handler.
			foreach (IControl c in m_controls)
			{
				if (c is ControlButton)
				{
					m_button = (ControlButton)c;

					break;
				}
			}

			// A view without a button never raises DocumentAction.
			if (m_button != null)
			{
				m_button.ButtonAction += new EventHandler(button_OnButtonAction);
			}
		}

		/// <summary>
		/// Выполняет действие, связанное с кнопкой.
		/// </summary>
		private void button_OnButtonAction(object sender, EventArgs e)
		{
			// Skips raising while nobody has subscribed.
			if (DocumentAction != null)
			{
				DocumentAction(sender, e);
			}
		}

		/// <summary>
		/// Получает точку привязки, от которой растет форма выбор основания.
		/// </summary>
		/// <returns>Пара координат - точка привязки.</returns>
		public Point GetAnchorPoint()
		{
			int x = 0;
			int y = 0;

			// Without a button the anchor is (0, 0). Otherwise it is the button's bottom-left
			// corner, so the form opens just below it.
			if (m_button != null)
			{
				Rectangle rect = m_button.GetBounds();
				x = rect.Left;
				y = rect.Bottom;
			}

			return new Point(x, y);
		}

		#endregion
	}
}
