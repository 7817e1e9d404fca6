/*
 * Loads objects that report their outcome through LoadResult, either from the user's XML cache on
 * disk or from the web service, and writes fresh server data back to the cache. A caller gets an
 * instance from PrepareManager, which returns null when the client is offline and nothing is
 * cached. The caller then calls Load, LoadWithProgress or LoadAsync. All three run LoadData, and
 * the last two hand the outcome to the Loaded event. The static State is shared by every instance:
 * only Connected counts as online, so Disconnected and Stand both limit loading to the cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using KSCommon.Services;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Service
{
    #region Делегаты и перечисления

    /// <summary>
    /// Окончание загрузки объекта
    /// </summary>
    /// <param name="managedObject">Загруженный объект</param>
    /// <param name="data">Данные объекта</param>
    public delegate void LoadedHandler(ILoadResult managedObject, object data);

    /// <summary>
    /// Смена режима работы клиента
    /// </summary>
    public delegate void StateChangedHandler();

    /// <summary>
    /// Режим работы клиента
    /// </summary>
    public enum ManagerState
    {
        /// <summary>
        /// Соединенный: есть связь с сервером приложений и БД
        /// </summary>
        Connected,

        /// <summary>
        /// Отсоединенный: работа с кэшем пользователя
        /// </summary>
        Disconnected,

        /// <summary>
        /// Автономный
        /// </summary>
        Stand
    }

    #endregion

    /// <summary>
    /// Загрузка объектов из кэша пользователя или с сервера через веб-сервис, запись кэша.
    /// </summary>
    public class ObjectManager
    {
        #region Статические поля

        /// <summary>
        /// Starts as Stand, so IsOnline is false and only cached objects load until something sets
        /// State to Connected.
        /// </summary>
        private static ManagerState m_state = ManagerState.Stand;

        /// <summary>
        /// Смена режима работы
        /// </summary>
        public static event StateChangedHandler StateChanged;

        #endregion

        #region Поля

        /// <summary>
        /// Every outcome, success or failure, is written to this object's LoadResult, which Load
        /// and Loaded handlers read to tell them apart.
        /// </summary>
        private readonly ILoadResult m_object;
        /// <summary>
        /// When true and online, LoadData skips the cache; offline it has no effect and the cache
        /// is still used.
        /// </summary>
        private bool m_forceDownload;

        /// <summary>
        /// Окончание загрузки объекта
        /// </summary>
        public event LoadedHandler Loaded;

        #endregion

        #region Конструктор

        /// <summary>
        /// Private so that instances come only from PrepareManager, after its null and offline
        /// checks.
        /// </summary>
        private ObjectManager(ILoadResult managedObject)
        {
            m_object = managedObject;
        }

        #endregion

        #region Статические свойства

        /// <summary>
        /// Режим работы клиента
        /// </summary>
        public static ManagerState State
        {
            get { return m_state; }
            set
            {
                // Assigning the current value does nothing, so handlers fire only on a real
                // change.
                if (m_state == value)
                    return;
                m_state = value;
                ClientLogger.Debug(string.Format("Режим работы клиента: {0}", value));
                if (StateChanged == null)
                    return;
                // GetInvocationList returns a copy of the handler array, so unsubscribing inside
                // the loop does not disturb the iteration. Handlers bound to static methods have a
                // null Target and are always called.
                foreach (StateChangedHandler handler in StateChanged.GetInvocationList())
                {
                    // Закрытые формы (например, главное окно после выхода из комплекса) больше не оповещаем
                    var control = handler.Target as Control;
                    if (control != null && (control.IsDisposed || control.Disposing))
                    {
                        StateChanged -= handler;
                        continue;
                    }
                    // Handlers run synchronously on the thread that set State, in subscription
                    // order; an exception from one stops the rest and reaches the setter's caller.
                    handler();
                }
            }
        }

        /// <summary>
        /// Есть соединение с сервером
        /// </summary>
        public static bool IsOnline
        {
            get { return m_state == ManagerState.Connected; }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Загружать с сервера, даже если объект есть в кэше
        /// </summary>
        public bool ForceDownload
        {
            get { return m_forceDownload; }
            set { m_forceDownload = value; }
        }

        #endregion

        #region Подготовка

        /// <summary>
        /// Подготовка загрузки объекта. Возвращает null, если загрузка невозможна.
        /// </summary>
        /// <param name="managedObject">Загружаемый объект</param>
        public static ObjectManager PrepareManager(ILoadResult managedObject)
        {
            // Null input is logged and yields null without touching any LoadResult.
            if (managedObject == null)
            {
                ClientLogger.Error("Не задан объект для загрузки");
                return null;
            }

            var cached = managedObject as IManagableObject;
            // Offline, only an IManagableObject with an existing cache file can proceed; online,
            // every non-null object gets a manager. This check ignores ForceDownload and
            // ICacheable. The failure is stored on the object so the caller can see why null came
            // back.
            if (!IsOnline && (cached == null || !IsCached(cached)))
            {
                ClientLogger.Debug(string.Format("Объект [{0}] отсутствует в кэше, соединения с сервером нет",
                                                 cached != null ? cached.GetSaveId() : managedObject.GetType().Name));
                managedObject.LoadResult = ServiceWrapper.GetResultObject(null, false,
                                                                          "Данные отсутствуют в кэше, а соединение с сервером не установлено.",
                                                                          "Объект отсутствует в кэше");
                return null;
            }
            return new ObjectManager(managedObject);
        }

        #endregion

        #region Загрузка

        /// <summary>
        /// Синхронная загрузка объекта. Возвращает данные или null при ошибке.
        /// </summary>
        public object Load()
        {
            object data = LoadData();
            // Data is passed on only when the stored result reports success, so a failed result
            // hides whatever LoadData returned.
            return m_object.LoadResult != null && m_object.LoadResult.S ? data : null;
        }

        /// <summary>
        /// Синхронная загрузка с курсором ожидания и событием Loaded
        /// </summary>
        public void LoadWithProgress()
        {
            // The previous cursor is restored in finally even when LoadData throws; in that case
            // OnLoaded is not reached and the exception goes to the caller.
            Cursor current = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            object data;
            try
            {
                data = LoadData();
            }
            finally
            {
                Cursor.Current = current;
            }
            // Loaded fires even when data is null; handlers tell success from failure by the
            // object's LoadResult.
            OnLoaded(data);
        }

        /// <summary>
        /// Асинхронная загрузка; по окончании в потоке интерфейса вызывается Loaded
        /// </summary>
        public void LoadAsync()
        {
            // LoadData runs on a thread pool thread; RunWorkerCompleted is raised through the
            // synchronization context of the thread that called RunWorkerAsync, which is the UI
            // thread when started from a form.
            var worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e) { e.Result = LoadData(); };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                                             {
                                                 // Reading e.Result when e.Error is set throws, so
                                                 // the error branch returns before reaching it; the
                                                 // exception becomes a failed LoadResult before
                                                 // Loaded fires with null.
                                                 if (e.Error != null)
                                                 {
                                                     ClientLogger.Error("Ошибка загрузки объекта", e.Error);
                                                     m_object.LoadResult = ServiceWrapper.GetResultObject(null, e.Error);
                                                     OnLoaded(null);
                                                     return;
                                                 }
                                                 OnLoaded(e.Result);
                                             };
            worker.RunWorkerAsync();
        }

        private void OnLoaded(object data)
        {
            // With no subscribers the loaded data is simply dropped.
            if (Loaded == null)
                return;
            // Handler exceptions are logged and shown in a message box, so they reach neither
            // LoadWithProgress's caller nor the BackgroundWorker completion callback.
            try
            {
                Loaded(m_object, data);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка обработки загруженного объекта", ex);
                MessageBox.Show(string.Format("Ошибка обработки загруженных данных. {0}", ex.Message), "Ошибка",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Загрузка: из кэша, если объект там есть и загрузка не принудительная, иначе через веб-сервис
        /// с записью в кэш.
        /// </summary>
        private object LoadData()
        {
            var managable = m_object as IManagableObject;
            // An object takes part in caching only if it implements IManagableObject and, when it
            // also implements ICacheable, its IsCacheable is true; this one flag governs both
            // reading and writing the cache.
            bool cacheable = managable != null && (!(m_object is ICacheable) || ((ICacheable)m_object).IsCacheable);

            // The cache is read when the object is cacheable and has a file, and either the load
            // is not forced or the client is offline. Example: ForceDownload true while Connected
            // goes straight to the server; ForceDownload true while Disconnected still reads the
            // cache.
            if (managable != null && cacheable && (!m_forceDownload || !IsOnline) && IsCached(managable))
            {
                object cached = LoadCached(managable);
                // A null from the cache (unreadable file, or data rejected by the object's
                // LoadCached) falls through to the server when online; offline it is returned with
                // the failure result LoadCached already stored.
                if (cached != null || !IsOnline)
                    return cached;
            }

            // Offline with no usable cache entry, the failure is recorded and no service call is
            // attempted.
            if (!IsOnline)
            {
                m_object.LoadResult = ServiceWrapper.GetResultObject(null, false,
                                                                     "Соединение с сервером не установлено.",
                                                                     "Загрузка с сервера в отсоединенном режиме");
                return null;
            }

            // Only objects implementing IGetable supply the service call that fetches them.
            var getable = m_object as IGetable;
            if (getable == null)
            {
                m_object.LoadResult = ServiceWrapper.GetResultObject(null, false, "Объект не загружается с сервера.",
                                                                     m_object.GetType().FullName);
                return null;
            }

            ServerResult result;
            try
            {
                // A failed connection result is itself stored as LoadResult, so its message
                // reaches the caller unchanged.
                ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!service.S)
                {
                    m_object.LoadResult = service;
                    return null;
                }
                result = getable.GetFromWebService(service.Service);
            }
            catch (Exception ex)
            {
                // Exceptions from connecting or from the object's own service call become a failed
                // result rather than escaping LoadData.
                ClientLogger.Error(string.Format("Ошибка загрузки объекта [{0}] через веб-сервис", m_object.GetType().Name), ex);
                result = ServiceWrapper.GetResultObject(null, ex);
            }

            // A null from GetFromWebService is turned into a failure, so callers never find a null
            // LoadResult after a server attempt.
            if (result == null)
                result = ServiceWrapper.GetResultObject(null, false, "Сервер не вернул данные.", "");
            m_object.LoadResult = result;
            if (!result.S)
                return null;

            // Only a ServerQueryResult carries data in D; any other successful result type yields
            // null data, which is then neither cached nor returned.
            var queryResult = result as ServerQueryResult;
            object data = queryResult != null ? queryResult.D : null;
            // Fresh server data overwrites the cache file for cacheable objects; SaveCached logs
            // and swallows its own failures, so a write error does not fail the load.
            if (cacheable && data != null)
                SaveCached(managable, data);
            return data;
        }

        #endregion

        #region Кэш

        /// <summary>
        /// Есть ли объект в кэше пользователя
        /// </summary>
        public static bool IsCached(IManagableObject managedObject)
        {
            // Null counts as not cached; otherwise only the file's existence at the computed path
            // is checked, not whether it can be read.
            return managedObject != null && File.Exists(GetCachePath(managedObject));
        }

        /// <summary>
        /// Загрузка объекта из кэша пользователя
        /// </summary>
        public static object LoadCached(IManagableObject managedObject)
        {
            return LoadCached(managedObject, GetCachePath(managedObject));
        }

        /// <summary>
        /// Загрузка объекта из указанного файла кэша
        /// </summary>
        public static object LoadCached(IManagableObject managedObject, string filePath)
        {
            try
            {
                object data;
                // Any failure while opening or deserializing the file, or inside the object's own
                // LoadCached, lands in the catch, which records a failed LoadResult and returns
                // null.
                using (var stream = File.OpenRead(filePath))
                {
                    data = CreateSerializer(managedObject).Deserialize(stream);
                }
                // The object turns the deserialized value into its own state and returns what the
                // caller should get; a null return is recorded as a failed read even without an
                // exception.
                object result = managedObject.LoadCached(data);
                managedObject.LoadResult = ServiceWrapper.GetResultObject(result, result != null,
                                                                          result != null ? "" : "Ошибка чтения данных из кэша.",
                                                                          filePath);
                ClientLogger.Debug(string.Format("Объект загружен из кэша [{0}]", filePath));
                return result;
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка загрузки объекта из кэша [{0}]", filePath), ex);
                managedObject.LoadResult = ServiceWrapper.GetResultObject(null, false, "Ошибка чтения данных из кэша.",
                                                                          ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Удаление объекта из кэша пользователя
        /// </summary>
        public static bool DeleteFromCache(IManagableObject managedObject)
        {
            try
            {
                // A missing file counts as success; false means only that computing the path or
                // deleting threw.
                string path = GetCachePath(managedObject);
                if (File.Exists(path))
                    File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка удаления объекта из кэша", ex);
                return false;
            }
        }

        public static void SaveCached(IManagableObject managedObject, object data)
        {
            string path = GetCachePath(managedObject);
            try
            {
                // Needed because save ids can map to nested folders such as Toolbars/toolbar_CODE
                // that may not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // FileMode.Create truncates an existing file, so each save replaces the previous
                // entry entirely.
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    // The runtime type of data is the fallback root type for objects that declare
                    // no serialize types.
                    CreateSerializer(managedObject, data.GetType()).Serialize(stream, data);
                }
                ClientLogger.Debug(string.Format("Объект записан в кэш [{0}]", path));
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка записи объекта в кэш [{0}]", path), ex);
            }
        }

        private static XmlSerializer CreateSerializer(IManagableObject managedObject)
        {
            return CreateSerializer(managedObject, null);
        }

        /// <summary>
        /// The first declared type is the XML root, and the rest are registered as extra known
        /// types. Example: PersonalAccount declares {string[]}, giving a serializer rooted at
        /// string[] with no extra types. With no declared types the root is dataType, or object on
        /// the read path, which passes null.
        /// </summary>
        private static XmlSerializer CreateSerializer(IManagableObject managedObject, Type dataType)
        {
            Type[] types = managedObject.GetSerializeTypes();
            if (types == null || types.Length == 0)
                return new XmlSerializer(dataType ?? typeof(object));
            var extra = new List<Type>(types);
            extra.RemoveAt(0);
            return new XmlSerializer(types[0], extra.ToArray());
        }

        /// <summary>
        /// Путь к файлу объекта в кэше пользователя. Идентификатор может содержать подкаталог;
        /// иначе раздел выбирается по виду идентификатора.
        /// </summary>
        private static string GetCachePath(IManagableObject managedObject)
        {
            // The save id alone decides the file. Ids containing a slash or backslash skip the
            // prefix and suffix rules below and are placed as given under the user cache folder.
            string id = managedObject.GetSaveId();
            string folder = Mapper.UserCachePath;
            if (id.IndexOf('/') < 0 && id.IndexOf('\\') < 0)
            {
                // The first matching rule wins; '_primlist' is tested before '_list' because such
                // ids also end in '_list'. Example: 'toolbar_edit_DOC#12' drops the 13-character
                // 'toolbar_edit_' prefix, keeps 'DOC' before '#', and lands in
                // Toolbars/toolbar_DOC as toolbar_edit_DOC#12.xml. 'toolbar_navigator#' drops 8
                // characters and lands in Toolbars/toolbar_navigator. A '#' after the first
                // character sends other ids to LocalDocsPath.
                if (id.StartsWith("schema_"))
                    folder = Mapper.SchemesPath;
                else if (id.StartsWith("toolbar_"))
                    folder = Path.Combine(Path.Combine(folder, "Toolbars"),
                                          "toolbar_" + id.Substring(id.StartsWith("toolbar_edit_") ? 13 : 8).Split('#')[0]);
                else if (id.EndsWith("_primlist"))
                    folder = Path.Combine(folder, "PrimDoclists");
                else if (id.EndsWith("_list"))
                    folder = Path.Combine(folder, "Doclists");
                else if (id.IndexOf('#') > 0)
                    folder = Mapper.LocalDocsPath;
            }
            // Both separator styles become the platform separator, so subfolder ids work with
            // either slash.
            id = id.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            // '.xml' is appended only when the id has no extension; an id whose last segment
            // contains a dot keeps its name as is, while 'defaultPA' becomes defaultPA.xml.
            return Path.Combine(folder, Path.HasExtension(id) ? id : id + ".xml");
        }

        #endregion
    }
}
