// Заглушка XCrypt10.ocx (stubs/XCrypt): ActiveX-компонент криптозащиты, который клиент вызывает через P/Invoke
// ([DllImport("XCrypt10.ocx")] в FormCrypto.cs и FormTransferDocumets.cs): CPGetSignature, SelectCertificate, CalcURL.
// Этот класс — управляемая часть заглушки (сборка XCrypt10Lib.dll); родной файл XCrypt10.ocx (native/xcrypt10.c,
// разделяемая библиотека ELF) экспортирует те же функции и передаёт вызовы сюда через встраиваемый API Mono.
// Обе сборки кладутся рядом с SmartBudget.exe. Подпись настоящая: CMS/PKCS#7 (KeyStore.cs), ключ и самоподписанный
// сертификат хранилища заглушки; VerifySignature/VerifyURL проверяют её (их у XCrypt10.ocx не вызывают — для проверок).
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SmartBudget.CryptoStub;

namespace XCrypt10Lib
{
    /// <summary>
    /// Функции XCrypt10.ocx. Строки — UTF-8 (так их передаёт маршалер Mono), подписи — base64 DER PKCS#7.
    /// Ошибка: пустой результат (null), как у оригинала; текст ошибки — LastError и stderr.
    /// </summary>
    public static class XCrypt
    {
        /// <summary>Кодировка подписываемого текста документа</summary>
        public static readonly Encoding TextEncoding = new UTF8Encoding(false);

        /// <summary>Текст последней ошибки</summary>
        public static string LastError { get; private set; }

        /// <summary>
        /// Отсоединённая подпись текста документа сертификатом Password (идентификатор ключа, CertID).
        /// Provider — тип криптопровайдера из настроек; заглушка всегда подписывает RSA/SHA-256.
        /// </summary>
        public static string CPGetSignature(string Data, string Password, int Provider)
        {
            try
            {
                LastError = null;
                var sig = KeyStore.Sign(TextEncoding.GetBytes(Data ?? ""), Password, true);
                return Convert.ToBase64String(sig);
            }
            catch (Exception e)
            {
                return Fail("CPGetSignature", e);
            }
        }

        /// <summary>
        /// Выбор сертификата. Оригинал показывает окно выбора; заглушка берёт SignerName, а пустое — сертификат
        /// по умолчанию (создаёт его при первом обращении). Возвращает идентификатор (CN) сертификата.
        /// </summary>
        public static string SelectCertificate(string SignerName)
        {
            try
            {
                LastError = null;
                var cert = KeyStore.GetCertificate(SignerName);
                return string.IsNullOrEmpty(SignerName) ? cert.GetNameInfo(X509NameType.SimpleName, false) : SignerName;
            }
            catch (Exception e)
            {
                return Fail("SelectCertificate", e);
            }
        }

        /// <summary>
        /// Отсоединённая подпись файла по адресу file:///путь сертификатом signerName.
        /// </summary>
        public static string CalcURL(string url, string signerName)
        {
            try
            {
                LastError = null;
                var path = KeyStore.PathFromUrl(url);
                var sig = KeyStore.Sign(File.ReadAllBytes(path), signerName, true);
                return Convert.ToBase64String(sig);
            }
            catch (Exception e)
            {
                return Fail("CalcURL", e);
            }
        }

        /// <summary>
        /// Проверка подписи текста (не функция XCrypt10.ocx). Возвращает имя подписавшего или бросает исключение.
        /// </summary>
        public static string VerifySignature(string Data, string signature, int mode)
        {
            X509Certificate2 cert;
            KeyStore.Verify(KeyStore.DecodeSignatureText(signature), TextEncoding.GetBytes(Data ?? ""), mode, out cert);
            return cert.GetNameInfo(X509NameType.SimpleName, false);
        }

        /// <summary>
        /// Проверка подписи файла (не функция XCrypt10.ocx). Возвращает имя подписавшего или бросает исключение.
        /// </summary>
        public static string VerifyURL(string url, string signature, int mode)
        {
            X509Certificate2 cert;
            KeyStore.Verify(KeyStore.DecodeSignatureText(signature), File.ReadAllBytes(KeyStore.PathFromUrl(url)), mode, out cert);
            return cert.GetNameInfo(X509NameType.SimpleName, false);
        }

        private static string Fail(string function, Exception e)
        {
            LastError = e.Message;
            Console.Error.WriteLine("XCrypt10 (заглушка): {0}: {1}", function, e.Message);
            return null;
        }
    }
}
