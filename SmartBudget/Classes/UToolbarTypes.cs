namespace LanvoNo.SmartBudget.Classes
{
	/// <summary>
	/// Тип тулбара
	/// </summary>
	public enum UToolbarType
	{
		/// <summary>
		/// Элемент является главным меню
		/// </summary>
		MainMenu,
		/// <summary>
		/// Элемент является тулбаром
		/// </summary>
		ToolBar
	}

	/// <summary>
	/// Тип элемента
	/// </summary>
	public enum UToolsType
	{
		/// <summary>
		/// Кнопка
		/// </summary>
		Button,
		/// <summary>
		/// Выпадающий список
		/// </summary>
		ToolbarPopup,
		/// <summary>
		/// Выпадающее меню
		/// </summary>
		MenuPopup,
		/// <summary>
		/// Список окон
		/// </summary>
		MDIWindowList,
		/// <summary>
		/// Кнопка с состояниями
		/// </summary>
		StateButton
	}
}
