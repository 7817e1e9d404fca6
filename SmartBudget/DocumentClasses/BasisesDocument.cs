using System.Data;

using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.DocumentClasses
{
	/// <summary>
	/// Документ, представляющий следующий бюджетный документ или сведения, инициирующие его создание.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Содержит информацию о том, как, каким образом, в результате каких распоряжения введенные данные
	/// преобразуются в параметры для создания следующего документа.
	/// </para>
	/// </remarks>
	public class BasisesDocument : Document
	{
		#region Конструкторы

		/// <summary>
		/// Создает новый экземпляр класса.
		/// </summary>
		/// <param name="schema"><see cref="BasisesSchema"/>, описывающий документ.</param>
		public BasisesDocument(BasisesSchema schema)
			: base(schema, "0", null)
		{			
		}

		#endregion

		#region Открытые методы

		/// <summary>
		/// Загружает данные рабочих областей с основаниями из таблицы.
		/// </summary>
		/// <param name="table">Таблица, содержащая данные об основаниях.</param>
		public void LoadBasisValues(DataTable table)
		{
			// Copying keeps the dataset-level settings of the document values and leaves
			// m_documentValues untouched. Its tables are then dropped so that only the given table
			// remains.
			m_loadedValues = m_documentValues.Copy();
			m_loadedValues.Tables.Clear();
			// Add throws if the table already belongs to another DataSet.
			m_loadedValues.Tables.Add(table);
		}

		#endregion
	}
}
