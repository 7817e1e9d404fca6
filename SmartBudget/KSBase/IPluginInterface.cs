namespace LanvoNo.SmartBudget.KSBase
{
	/// <summary>
	/// Делегат метода для разрешения пользовательских аргументов
	/// </summary>
	/// <param name="arg">название аргумента</param>
	/// <param name="pressedToolKey">ключ нажатого инструмента</param>
	/// <param name="args">значения дополнительных пользовательских аргументов</param>
	public delegate object ArgumentResolverHandler(string arg, string pressedToolKey, string[] args);

	/// <summary>
	/// Делегат завершения асинхронных методов
	/// </summary>
	public delegate void AsyncCompletedHandler(object sender, OperationResult result);

	/// <summary>
	/// Интерфейс, определяющий поведение плагина
	/// </summary>
	public interface IPluginInterface
	{
		/// <summary>
		/// Запуск метода плагина
		/// </summary>
		/// <param name="callParameters">парамеры, переданные в метод.</param>
		/// <returns>возвращаемый плагином объект</returns>
		object Execute(object[] callParameters);
	}

	/// <summary>
	/// Статус выполнения операции
	/// </summary>
	public enum OperationResult
	{
		/// <summary>
		/// Неизвестный статус операции
		/// </summary>
		None,
		/// <summary>
		/// Операция была отменена пользователем или системой
		/// </summary>
		Canceled,
		/// <summary>
		/// Операция выполнилась с ошибкой
		/// </summary>
		Error,
		/// <summary>
		/// Операция выполнилась
		/// </summary>
		Success,
		/// <summary>
		/// Complete and Cancel share the values of Success and Canceled, so either name compares
		/// equal. A switch cannot have case labels for both names of one value.
		/// </summary>
		Complete = Success,
		Cancel = Canceled
	}
}
