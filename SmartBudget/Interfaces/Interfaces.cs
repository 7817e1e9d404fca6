using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolTip;

namespace LanvoNo.SmartBudget.Interfaces
{
	/// <summary>
	/// Shared by the cell events. When several handlers are attached, invoking the event returns
	/// only the last handler's bool.
	/// </summary>
	public delegate bool ColumnHandler(IDataCoordinates coord, object value);

	/// <summary>
	/// Интерфейс, который дает объект, подписавшийся на события объекта, который реализует этот интерфейс.
	/// Реализующий этот интерфейс класс может вызывать события из этого интерфейса.
	/// </summary>
	public interface IBaseEvents
	{
		/// <summary>
		/// The coordinates identify the cell (alias, field, row), and the value is the one being
		/// passed through.
		/// </summary>
		event ColumnHandler CallDictionary;
		event ColumnHandler Validate;
		event ColumnHandler Changed;
	}

	/// <summary>
	/// Интерфейс, который реализует возможность вызывать события IBaseEvents.
	/// </summary>
	public interface IBaseEventsProvider : IBaseEvents
	{
		/// <summary>
		/// Each On* method raises the matching IBaseEvents event.
		/// </summary>
		bool OnCallDictionary(IDataCoordinates coord, object value);
		
		bool OnValidate(IDataCoordinates coord, object value);
		
		bool OnChanged(IDataCoordinates coord, object value);

	}
	
	/// <summary>
	/// Описывает системную дату.
	/// </summary>
	public interface IDateProvider
	{
		DateTime GetDate();
	}

	/// <summary>
	/// Интерфейс провайдера словарей
	/// </summary>
	public interface IDictionaryContainer
	{
		/// <summary>
		/// The IDictionary here is this namespace's own interface. Inside the namespace it takes
		/// precedence over System.Collections.IDictionary from the using directive.
		/// </summary>
		IDictionary GetDictionary(IDataCoordinates coord);
	}

	/// <summary>
	/// Описывает отображение объекта.
	/// </summary>
	public interface IDrawable
	{
		void Draw(Control container);
		
		/// <summary>
		/// This overload takes an Infragistics tooltip manager so the control can attach its
		/// tooltips to it.
		/// </summary>
		void Draw(Control container, UltraToolTipManager uttm);
	}

	/// <summary>
	/// Макрокоманда, состоящая из нескольких макроопераций
	/// </summary>
	public interface IMacroCommand
	{
		event ColumnHandler StatusCalculated;
		/// <summary>
		/// IMacroOperation has the same Execute signature, so a command can pass identical
		/// arguments to each of its operations.
		/// </summary>
		bool Execute(IDataCoordinates coord, bool validate, object value);
	}

	/// <summary>
	/// Макроопреация, которая может быть выполнена над объектом.
	/// </summary>
	public interface IMacroOperation
	{
		bool Execute(IDataCoordinates coord, bool validate, object value);
	}

	/// <summary>
	/// Интерфейс контрола с многострочной формой ввода
	/// </summary>
	public interface IMultiRow
	{
		/// <summary>
		/// Добавить строку
		/// </summary>
		/// <param name="coords">Координаты позиции, вокруг которой надо добавить новую строку</param>
		/// <returns>В случае успешного добавления true</returns>
		bool AddRow(IDataCoordinates coords);
        
		/// <summary>
		/// Удалить строку
		/// </summary>
		/// <param name="coords">Координаты позиции, в которой искать удаляемую строку</param>
		/// <returns>В случае успешного удаления true</returns>
		bool DeleteRow(IDataCoordinates coords);
	}

	public interface IBudgetClassification
	{
		/// <summary>
		/// Получить значение реляционного поля
		/// </summary>
		/// <param name="fieldName">Имя реляционного поля</param>
		/// <param name="calledRow">Строка-источник данных для возвращаемого значения</param>
		string GetRelationFieldValue(string fieldName, DataRow calledRow);
	}

	/// <summary>
	/// Поведенческий интерфейс визуального элемента ввода (контрола, вкладки или группового контрола).
	/// </summary>
	public interface IControlView : IBaseEvents, IDrawable
	{
		/// <summary>
		/// Позиция левого края контрола
		/// </summary>
		int Left { get; set; }

		/// <summary>
		/// Позиция верхнего края контрола
		/// </summary>
		int Top { get; set; }

		/// <summary>
		/// Доступен ли контрол для редактирования
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Находится ли контрол в фокусе
		/// </summary>
		bool IsActive { get; }

		/// <summary>
		/// Представляет метод, который обрабатывает событие Paint Windows-елемента.
		/// </summary>
		event PaintEventHandler Paint;

		/// <summary>
		/// Получить надпись, отображаемую контролом
		/// </summary>
		string GetText();

		/// <summary>
		/// Задать значение поля для отображения в контроле
		/// </summary>
		/// <param name="coord">Координаты, для которых задается значение</param>
		/// <param name="value">Значение</param>
		/// <returns>true - в случае успешного выполнения, false - в противном случае</returns>
		bool SetValue(IDataCoordinates coord, Object value);

		/// <summary>
		/// Область, занимаемая контролом
		/// </summary>
		Rectangle GetBounds();

		/// <summary>
		/// Обновить состояние объекта, отобразив изменения данных
		/// </summary>
		bool Update();

		/// <summary>
		/// Установить у контрола атрибуты
		/// </summary>
		void SetReflectedControlAttribs(StringDictionary attributesDictionary);

		void BindAnchors(bool withExtend);
	}

	/// <summary>
	/// Координаты ячейки справочника
	/// </summary>
	public interface IDataCoordinates
	{
		/// <summary>
		/// Псевдоним таблицы данных
		/// </summary>
		string Alias { get; }

		/// <summary>
		/// Поле столбца данных
		/// </summary>
		string Field { get; set; }

		/// <summary>
		/// Имеет ли текущий объект нулевые значения
		/// </summary>
		bool IsEmpty();

		/// <summary>
		/// Метод создает новый объект, дублирующий значения данного,
		/// но с новым именем поля
		/// </summary>
		/// <param name="newAlias">Новый псевдоним</param>
		/// <param name="newField">Новое имя поля</param>
		IDataCoordinates SmartCopy(string newAlias, string newField);

		/// <summary>
		/// Номер строки таблицы (у одиночной таблицы — 0)
		/// </summary>
		int GetRowNum();
	}

	/// <summary>
	/// Интерфейс словаря
	/// </summary>
	public interface IDictionary
	{
		bool MarkerEnabled { get; set; }

		bool Filtered { get; set; }

		string CustomFilter { get; set; }

		/// <summary>
		/// Коллекция значений выбранных строк
		/// </summary>
		string[] Values { get; set; }

		/// <summary>
		/// Многомерная коллекция значений выбранных строк
		/// </summary>
		string[][] MultiValues { get; }

		/// <summary>
		/// Коллекция идентификаторов выбранных строк связей
		/// </summary>
		string[] SelectedLinks { get; set; }

		/// <summary>
		/// Метод, предназначенный для расширения возможностей словаря через наследование.
		/// Вызывается перед показом словаря пользователю.
		/// </summary>
		bool Prepare();

		/// <summary>
		/// Метод показа словаря
		/// </summary>
		bool Show();

		/// <summary>
		/// Возвращает коллекцию полей, отображаемых справочником
		/// </summary>
		string GetColumnsFields();

		/// <summary>
		/// Информация о максимальной длине текстового поля
		/// </summary>
		/// <param name="field">Имя поля</param>
		int GetMaxLength(string field);
	}

	/// <summary>
	/// Has the same GetMaxLength signature as IDictionary, but neither interface inherits from the
	/// other. A class implementing both can satisfy both with one method.
	/// </summary>
	public interface IFieldsSchema
	{
		/// <summary>
		/// Получить информацию о максимальной длине текстового поля
		/// </summary>
		/// <param name="field">Имя поля</param>
		int GetMaxLength(string field);
	}

	/// <summary>
	/// Описывает способ сохранения состояний в файлы.
	/// </summary>
	public interface ILayout
	{
		/// <summary>
		/// Возвращает имя папки в которой сохраняется текущая конфигурация.
		/// </summary>
		string GetObjFolder();

		string GetSaveCode();
	}

	/// <summary>
	/// Интерфейс контрола с многострочной формой ввода
	/// </summary>
	public interface IMultiRowControl : IMultiRow
	{
		/// <summary>
		/// Добавить строку перед текущей
		/// </summary>
		bool AddRow();

		/// <summary>
		/// Получить координаты активной ячейки
		/// </summary>
		IDataCoordinates GetActiveCellCoord();
	}

	public interface IParser
	{
		string SqlScriptCreate { get; }
        
		string SqlScriptInsert { get; }

		/// <summary>
		/// Заменяем запрещенные символы в тексте
		/// </summary>
		void ReplaceForbiddenSymbols();

		/// <summary>
		/// Восстанавливаем символы конца строки
		/// </summary>
		void RestoreLineEnds();
	}
}
