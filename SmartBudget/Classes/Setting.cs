namespace LanvoNo.SmartBudget.Classes
{
	/// <summary>
	/// Immutable: fields are readonly and set only in the constructor.
	/// </summary>
	public class Setting
	{
		public string Code
		{
			get { return m_code; }
		}

		public string Name
		{
			get { return m_name; }
		}

		public string Value
		{
			get { return m_value; }
		}

		/// <summary>
		/// Arguments are stored as given, without null or empty checks.
		/// </summary>
		public Setting(string code, string name, string value)
		{
			m_code = code;
			m_name = name;
			m_value = value;
		}

		/// <summary>
		/// Ключ настройки
		/// </summary>
		private readonly string m_code;
		/// <summary>
		/// Наименование настройки
		/// </summary>
		private readonly string m_name;
		/// <summary>
		/// Значение настройки
		/// </summary>
		private readonly string m_value;
	}
}
