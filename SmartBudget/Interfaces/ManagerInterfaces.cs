using System;
using KSCommon.Services;

namespace LanvoNo.SmartBudget.Interfaces
{
    /// <summary>
    /// Объект, хранящий результат своей загрузки
    /// </summary>
    public interface ILoadResult
    {
        /// <summary>
        /// Результат последней загрузки
        /// </summary>
        ServerResult LoadResult { get; set; }
    }

    /// <summary>
    /// Объект, получаемый через веб-сервис
    /// </summary>
    public interface IGetable
    {
        /// <summary>
        /// Загрузка объекта через веб-сервис; D результата — данные для кэша
        /// </summary>
        ServerResult GetFromWebService(KSSmartService service);
    }

    /// <summary>
    /// Объект, сохраняемый через веб-сервис
    /// </summary>
    public interface ISetable
    {
        /// <summary>
        /// Сохранение объекта через веб-сервис
        /// </summary>
        ServerResult SaveToWebService();
    }

    /// <summary>
    /// Объект, которым управляет ObjectManager (загрузка из кэша пользователя или с сервера)
    /// </summary>
    public interface IManagableObject : ILoadResult
    {
        /// <summary>
        /// Типы для сериализации данных в кэш (первый — тип корня)
        /// </summary>
        Type[] GetSerializeTypes();

        /// <summary>
        /// Идентификатор (имя файла) объекта в кэше
        /// </summary>
        string GetSaveId();

        /// <summary>
        /// Восстановление объекта по данным из кэша; null при ошибке
        /// </summary>
        object LoadCached(object data);
    }

    /// <summary>
    /// Объект, кэширование которого можно отключить
    /// </summary>
    public interface ICacheable
    {
        /// <summary>
        /// This is set per instance, so caching can be turned off for one object without changing
        /// its type. ICacheable is separate from IManagableObject, so a managed object has this
        /// switch only if it also implements ICacheable.
        /// </summary>
        bool IsCacheable { get; set; }
    }
}
