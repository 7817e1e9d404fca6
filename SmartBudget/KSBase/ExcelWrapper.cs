/*
 * Opens a report-generator workbook in Excel, fills cells of its first worksheet from a parameters
 * file and runs the workbook's MakeReport macro, all inside the constructor. The static OpenFile
 * attaches to a running Excel instance or starts a new one and opens the workbook. The constructor
 * then takes the active workbook, writes the parameters, shows Excel and runs the macro. Any
 * exception in these steps is logged and not passed to the caller, so the constructor still
 * returns an object when a step fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace LanvoNo.SmartBudget.KSBase
{
	/// <summary>
	/// Обертка для приложения Excel
	/// </summary>
	public class ExcelWrapper
	{
		public ExcelWrapper(string repmaker, string ini)
		{
			try
			{
				// OpenFile throws for an empty path or a missing file, and the catch below only
				// logs those exceptions. The message box further down is therefore reached only
				// when Excel itself failed to open an existing file.
				Microsoft.Office.Interop.Excel.Application excelApp = OpenFile(repmaker);
				
				objMissing = System.Reflection.Missing.Value;

				if (excelApp == null)
				{
					MessageBox.Show("Файл-генератор отчетов не найден. Он должен находиться по следующему пути:" + repmaker);
					ClientLogger.Error("Файл-генератор отчетов не найден. Он должен находиться по следующему пути:" + repmaker);
					return;
				}

				// Relies on the workbook that OpenFile just opened being the active one.
				objWB = excelApp.ActiveWorkbook;

				// Обращение к Активной рабочей книге на активном листе
				objSheets = objWB.Worksheets;
				objWS = (Microsoft.Office.Interop.Excel.Worksheet)objSheets.get_Item(1);

				if (System.IO.File.Exists(ini))
				{
					using (StreamReader sr = File.OpenText(ini))
					{
						string str;
						while((str = sr.ReadLine())!=null)
						{
							// Each line other than the section header is read as address=value.
							// For example, "B2=100" writes "100" into cell B2 of the first sheet.
							// A line with no '=' throws, the catch logs it and the macro is not
							// run.
							if (str.IndexOf("[Cells]") == -1)
							{
								// Передача активной ячейки в переменную
								objRngOld = objWS.get_Range(str.Split('=')[0], objMissing);
								objRngOld.Value2 = str.Split('=')[1];
							}
						}
						sr.Close();
					}
				}
				else
				{
					MessageBox.Show("Не найден файл параметров отчета. Проверьте права на запись его по следующему пути:" + ini);
					ClientLogger.Error("Не найден файл параметров отчета. Путь:" + ini);
				}

				// Показать Excel
				excelApp.Visible = true;
				// Запускаем макрос по текущей настройке
				excelApp.Run("MakeReport", System.Type.Missing, System.Type.Missing,System.Type.Missing, System.Type.Missing,
					System.Type.Missing, System.Type.Missing, System.Type.Missing,	System.Type.Missing, System.Type.Missing, 
					System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,	System.Type.Missing, 
					System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,	System.Type.Missing, 
					System.Type.Missing, System.Type.Missing, System.Type.Missing,	System.Type.Missing, System.Type.Missing, 
					System.Type.Missing, System.Type.Missing, System.Type.Missing,	System.Type.Missing, System.Type.Missing);        
			}
			catch(Exception ex)
			{ 
				ClientLogger.Error("Ошибка во время генерации отчетов в Excel", ex);
			}
		}

		/// <summary>
		/// Открыть файл в Excel
		/// </summary>
		/// <param name="fileName">путь к файлу, который необходимо открыть</param>
		/// <returns>Ссылка на экземпляр приложения Excel</returns>
		public static Microsoft.Office.Interop.Excel.Application OpenFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName", "Не задано имя файла, открываемого в Excel");
			}


			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException("Файл, который необходимо открыть в Excel не найден", fileName);
			}

			ClientLogger.Debug(string.Format("Открываем файл {0} в Excel", fileName));

			try
			{
				Microsoft.Office.Interop.Excel.Application excelApp;
				try
				{
					// Reuses an Excel instance that is already running; when none is registered,
					// the call throws and the catch starts a new one.
					object obj = System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application");
					if (obj == null)
					{
						excelApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
					}
					else
					{
						excelApp = (Microsoft.Office.Interop.Excel.Application)obj;
					}
				}
				catch
				{
					excelApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
				}

				excelApp.Visible = true;

				excelApp.Workbooks.Open(fileName, Type.Missing, Type.Missing, Type.Missing, 
					Type.Missing, Type.Missing, Type.Missing, Type.Missing, 
					Type.Missing, Type.Missing, Type.Missing, Type.Missing, 
					Type.Missing, Type.Missing, Type.Missing);
				return excelApp;
			}
			catch (Exception e)
			{
				ClientLogger.Error("Ошибка при попытке открыть файл в Excel", e);
				MessageBox.Show("Не удалось открыть файл в Excel", "Внимание", 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// Returning null instead of rethrowing lets the constructor show its own message
				// and stop before touching the workbook.
				return null;
			}
		}

		// Доступ к объектам Excel
		private readonly Microsoft.Office.Interop.Excel.Range objRngOld;		
		private readonly object objMissing;
		
		// Объекты Excel
		private readonly Microsoft.Office.Interop.Excel.Workbook objWB;		// Активная рабочая книга
		private readonly Microsoft.Office.Interop.Excel.Sheets objSheets;	// Листы активной книги
		private readonly Microsoft.Office.Interop.Excel.Worksheet objWS;
	}
}
