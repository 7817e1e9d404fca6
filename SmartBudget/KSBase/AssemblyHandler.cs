/*
 * Loads plugin classes and embedded images from assemblies in the application folder. A plugin
 * call string "name.Class" picks the file name.dll or name.exe and the type
 * LanvoNo.SmartBudget.Plugins.Class, which is created through its parameterless constructor. Icons
 * are searched first in KSResources.dll, then in the plugin's own assembly files, by matching the
 * end of the manifest resource names. Most failures are logged and end in null or in a built-in
 * warning image rather than an exception.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;

using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.KSBase
{
	public sealed class AssemblyHandler
	{
		private AssemblyHandler()
		{
		}

		/// <summary>
		/// Получает ссылку на интерфейс плагина для вызова его метода. Параметр callString имеет
		/// вид имя.Алгоритм. Плагин ищется в файле имя.dll или имя.exe в папке приложения.
		/// </summary>
		/// <param name="callString"></param>
		/// <returns></returns>
        public static IPluginInterface GetPluginInterface(string callString)
		{
			if (Misc.IsStringEmpty(callString))
			{
				ClientLogger.Error("Пустая строка вызова плагина");
				return null;
			}
			if (callString.IndexOf('.') == -1)
			{
				ClientLogger.Error(string.Format("Неверная строка вызова плагина. {0}", callString));
				return null;
			}
			// Only the first two parts are used. "Reports.Print" looks for Reports.dll and
			// Reports.exe in the startup folder and for the class Print.
			string[] arguments = callString.Split(new char[] {'.'});
			IPluginInterface plugin = null;
			try
			{
				if (File.Exists(string.Format("{0}{1}{2}.dll", Application.StartupPath, Path.DirectorySeparatorChar, arguments[0])))
				{
					plugin = GetPluginInterface(string.Format("{0}{1}{2}.dll", Application.StartupPath, Path.DirectorySeparatorChar, arguments[0]), arguments[1]);
				}
				// When both files exist, the plugin found in the .exe replaces the one from the
				// .dll.
				if (File.Exists(string.Format("{0}{1}{2}.exe", Application.StartupPath, Path.DirectorySeparatorChar, arguments[0])))
				{
					plugin = GetPluginInterface(string.Format("{0}{1}{2}.exe", Application.StartupPath, Path.DirectorySeparatorChar, arguments[0]), arguments[1]);
				}
			}
			catch (Exception x)
			{
				ClientLogger.Error("Ошибка при загрузки плагина", x);
			}
			return plugin;
		}

		/// <summary>
		/// Возвращает интерфейс, реализующий двух точечную строку.
		/// </summary>
		/// <param name="pluginFile">Файл в котором находится экземпляр класса плагина</param>
		/// <param name="pluginName">Название класса экземпляра плагина</param>
		/// <returns></returns>
        public static IPluginInterface GetPluginInterface(string pluginFile, string pluginName)
		{
			if (!File.Exists(pluginFile))
			{
				ClientLogger.Error(string.Format("Не удалось найти файл плагина {0}.", pluginFile));
				return null;
			}
			Assembly assembly;
			try
			{
				assembly = Assembly.LoadFrom(pluginFile);
			}
			catch (Exception x)
			{
				ClientLogger.Error(string.Format("Не удалось загрузить файл плагина {0}", pluginFile), x);
				return null;
			}
			if (assembly == null)
			{
				return null;
			}
			Type pluginType;
			try
			{
				// The type is looked up ignoring case. Passing false for throwOnError gives null
				// instead of an exception when the type is missing.
				pluginType = assembly.GetType("LanvoNo.SmartBudget.Plugins." + pluginName, false, true);
			}
			catch (Exception x)
			{
				ClientLogger.Error(string.Format("Не удалось получить интерфейс плагина {0}", pluginName), x);
				return null;
			}
			if (pluginType == null)
			{
				ClientLogger.Error(string.Format("Не удалось получить интерфейс плагина {0} в {1}.", pluginName, pluginFile));
				return null;
			}
            // The as-cast gives null for a type that does not implement IPluginInterface, and that
            // case is logged below. A type without a public parameterless constructor throws here
            // instead.
            IPluginInterface plugin = Activator.CreateInstance(pluginType) as IPluginInterface;
			if (plugin == null)
			{
				ClientLogger.Error(string.Format("Не удалось привести плагин {0} в {1} к базовому типу", pluginName, pluginFile));
				return null;
			}
			return plugin;
		}

		/// <summary>
		/// Возвращает иконку инструмента
		/// </summary>
		/// <param name="scriptToExecute"></param>
		/// <param name="toolIcon"></param>
		/// <returns></returns>
		public static Image GetToolIcon(string scriptToExecute, string toolIcon)
		{
			if (Misc.IsStringEmpty(scriptToExecute) || Misc.IsStringEmpty(toolIcon))
			{
				ClientLogger.Warn(string.Format("Невозможно получить иконку кнопки. Не задан плагин для выполнения или код картинки. [{0}, {1}]", scriptToExecute, toolIcon));
				return GetDefaultImage();
			}
			string plugin;
			Utils.ExtractPluginArguments(scriptToExecute, out plugin);
			if (plugin == null)
			{
				ClientLogger.Error(string.Format("Не заданы атрибуты вызова плагина {0}", scriptToExecute));
				return GetDefaultImage();
			}
			string[] callStrings = plugin.Split(new char[] {'.'});
			if (callStrings.Length == 1)
			{
				// A call string without a dot is looked up in the assembly that called
				// GetToolIcon.
				Image defaultImg = GetIconFromAssembly(Assembly.GetCallingAssembly(), toolIcon);
				if (defaultImg == null)
				{
					return GetDefaultImage();
				}
				return defaultImg;
			}
			if (callStrings.Length != 2)
			{
				ClientLogger.Error(string.Format("Неверный формат строки вызова плагина {0}", plugin));
				return GetDefaultImage();
			}
			string plugAssembly = callStrings[0];
			Image img = GetIconFromAssembly(string.Format("{0}{1}KSResources.dll", Application.StartupPath, Path.DirectorySeparatorChar), toolIcon);
			if (img != null)
			{
				return img;
			}
			img = GetIconFromAssembly(string.Format("{0}{1}{2}.dll", Application.StartupPath, Path.DirectorySeparatorChar, plugAssembly), toolIcon);
			if (img != null)
			{
				return img;
			}
			img = GetIconFromAssembly(string.Format("{0}{1}{2}.exe", Application.StartupPath, Path.DirectorySeparatorChar, plugAssembly), toolIcon);
			if (img != null)
			{
				return img;
			}
			ClientLogger.Error(string.Format("Не удалось найти иконку {0} для плагина {1}", toolIcon, scriptToExecute));
			return GetDefaultImage();

		}

		private static Image GetIconFromAssembly(string assemblyPath, string toolIcon)
		{
			if (!File.Exists(assemblyPath))
			{
				return null;
			}
			try
			{
				Assembly assembly = Assembly.LoadFrom(assemblyPath);
				return GetIconFromAssembly(assembly, toolIcon);
			}
			catch (Exception x)
			{
				ClientLogger.Error(string.Format("Ошибка при получении иконки {0} из {1}", toolIcon, assemblyPath), x);
				return null;
			}
		}

		/// <summary>
		/// A name without an extension is lowercased with the Russian culture and ".gif" is added.
		/// "Save" therefore matches any resource name ending in ".save.gif". A name that already
		/// has a dot is matched exactly as given. The first matching resource wins.
		/// </summary>
		private static Image GetIconFromAssembly(Assembly assembly, string iconName)
		{
			if (assembly == null || iconName == null || iconName.Trim() == string.Empty)
			{
				return null;
			}
			string[] manifestNames = assembly.GetManifestResourceNames();
			string iconToSearch = iconName;
			if (!iconToSearch.Contains("."))
			{
				iconToSearch = string.Format("{0}.gif", iconToSearch.ToLower(new CultureInfo("ru-RU")));
			}
			foreach (string manifestName in manifestNames)
			{
				if (manifestName.EndsWith(string.Format(".{0}", iconToSearch)))
				{
					return Image.FromStream(assembly.GetManifestResourceStream(manifestName));
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike GetIconFromAssembly, this adds no extension and returns the warning image instead
		/// of null when nothing matches.
		/// </summary>
		public static Image GetImageFromAssembly(Assembly assembly, string imageName)
		{
			if (assembly == null || string.IsNullOrEmpty(imageName))
			{
				ClientLogger.Error("Не инициализирована сборка или название картинки которую необходимо получить");
				return GetDefaultImage();
			}
			foreach (string manifestName in assembly.GetManifestResourceNames())
			{
				if (manifestName.EndsWith(string.Format(".{0}", imageName)))
				{
					return Image.FromStream(assembly.GetManifestResourceStream(manifestName));
				}
			}
			ClientLogger.Error(string.Format("Запрашиваемая картинка [{0}] в сборке [{1}] не найдена", imageName, assembly.FullName));
			return GetDefaultImage();
		}
		
		private static Image GetDefaultImage()
		{
			// The fallback image embedded in this assembly, used by most lookup failures above.
			return Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(@"KSBase.images.toolbar.large.warning.png"), true);
		}

		/// <summary>
		/// Can return null. It tries KSResources.dll first, then the assembly that called GetImage.
		/// </summary>
		public static Image GetImage(string imageName)
		{
			Image returnImage = GetIconFromAssembly(string.Format("{0}{1}KSResources.dll", Application.StartupPath, Path.DirectorySeparatorChar), imageName);
			if (returnImage != null)
			{
				return returnImage;
			}
			return GetIconFromAssembly(Assembly.GetCallingAssembly(), imageName);
		}
	}
}
