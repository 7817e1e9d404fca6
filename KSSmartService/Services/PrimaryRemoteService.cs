using System.Net;

namespace LanvoNo.SmartBudget.Services
{
    /// <summary>
    /// Удалённое хранилище файлов первичных документов.
    /// Выключено, пока в web.config не задан адрес PrimaryRemoteServiceUrl.
    /// </summary>
    public static class PrimaryRemoteService
    {
        private static string ServiceUrl
        {
            get { return Utils.GetConfigSettingValue("PrimaryRemoteServiceUrl"); }
        }

        public static bool UseRemoteService
        {
            // The service counts as enabled only when the setting holds a non-empty value.
            get { return !string.IsNullOrEmpty(ServiceUrl); }
        }

        /// <summary>Получить файл из хранилища</summary>
        public static byte[] GetFile(string fileName)
        {
            // One trailing slash of the base address is dropped before joining. For example,
            // "store/" and "a.pdf" give "store/a.pdf".
            using (var client = new WebClient())
                return client.DownloadData(ServiceUrl.TrimEnd('/') + "/" + fileName);
        }

        /// <summary>Положить файл в хранилище; возвращает адрес файла</summary>
        public static string UploadFile(string fileName, byte[] bytes)
        {
            string url = ServiceUrl.TrimEnd('/') + "/" + fileName;
            // Uses a PUT. The address is returned only after the upload completes; WebClient
            // errors propagate to the caller.
            using (var client = new WebClient())
                client.UploadData(url, "PUT", bytes);
            return url;
        }
    }
}
