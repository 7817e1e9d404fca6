using System;
using System.Windows.Forms;

using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.Classes;

namespace LanvoNo.SmartBudget.DocumentClasses
{
	/// <summary>
	/// Представляет контроллер документа "Лицевой счет".
	/// </summary>
	internal class LsDocumentController : DocumentController
	{
		#region Поля

		private LsDocument m_lsModel;
		private LsDocumentView m_lsView;

		#endregion

		#region Методы

		/// <summary>
		/// Выполняет инициализацию контроллера.
		/// </summary>
		public override void Init()
		{
			base.Init();

			// These casts assume this controller is paired only with LsDocument and
			// LsDocumentView. Any other model or view throws InvalidCastException here.
			m_lsModel = (LsDocument)m_model;
			m_lsView = (LsDocumentView)m_view;

			m_lsView.DocumentAction += new EventHandler(view_OnDocumentAction);
		}

		/// <summary>
		/// Вызывает действие документа.
		/// </summary>
		private void view_OnDocumentAction(object sender, EventArgs e)
		{
			m_lsModel.OnAction();
		}

		#endregion
	}
}
