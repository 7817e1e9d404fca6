// Заглушка COM-класса KSCrypto.CDigSigClass (stubs/KSCrypto; сборка взаимодействия Interop.KSCrypto.dll), которым
// клиент подписывает и проверяет автономные файлы (PluginFunctions.cs: SignOfflineDoc, CheckOfflineDocSign, VerifyFile).
// Члены — только вызываемые: конструктор, SelectCertificate, SignFile, VerifyFile, GetLastError. Ошибки, как у
// COM-объекта, — COMException, текст — GetLastError(). Подпись настоящая: присоединённая CMS/PKCS#7 (SHA-256, RSA)
// ключом и самоподписанным сертификатом хранилища заглушки (../XCrypt/KeyStore.cs, каталог SB_CRYPTO_DIR).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using SmartBudget.CryptoStub;

namespace KSCrypto
{
    /// <summary>
    /// Подпись файлов: файл F подписывается в F.p7s (присоединённая подпись, DER); каждый следующий уровень
    /// подписи оборачивает предыдущий (F.p7s.p7s). VerifyFile проверяет внешний уровень и снимает его.
    /// </summary>
    [ComVisible(true)]
    public class CDigSigClass
    {
        /// <summary>HRESULT E_FAIL</summary>
        private const int E_FAIL = unchecked((int)0x80004005);

        private string m_lastError = "";

        public CDigSigClass()
        {
        }

        /// <summary>
        /// Выбор сертификата по идентификатору (имени CN или отпечатку; пустой — сертификат по умолчанию,
        /// создаётся при первом обращении). Возвращает отпечаток сертификата — его принимает SignFile.
        /// </summary>
        public virtual string SelectCertificate(string certId)
        {
            try
            {
                m_lastError = "";
                return KeyStore.GetCertificate(certId).Thumbprint;
            }
            catch (Exception e)
            {
                throw Fail("Сертификат «" + certId + "» не найден: " + e.Message, e);
            }
        }

        /// <summary>
        /// Подписывает файл path сертификатом cert (отпечаток из SelectCertificate или имя) в файл path + ".p7s".
        /// Исходный файл не трогает.
        /// </summary>
        public virtual void SignFile(string path, string cert)
        {
            try
            {
                m_lastError = "";
                if (!File.Exists(path))
                    throw new FileNotFoundException("Файл не найден: " + path);
                var signed = KeyStore.Sign(File.ReadAllBytes(path), cert, false);
                File.WriteAllBytes(path + ".p7s", signed);
            }
            catch (COMException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw Fail("Ошибка подписи файла " + path + ": " + e.Message, e);
            }
        }

        /// <summary>
        /// Проверяет присоединённую подпись файла path и снимает её: содержимое записывается в файл без ".p7s"
        /// (для имени без ".p7s" — в path + ".data"), файл подписи удаляется.
        /// mode: 0 — только подпись; 1 — и срок действия сертификата; 2 — и список отозванных (revoked.txt хранилища).
        /// </summary>
        public virtual void VerifyFile(string path, int mode)
        {
            try
            {
                m_lastError = "";
                if (!File.Exists(path))
                    throw new FileNotFoundException("Файл не найден: " + path);
                X509Certificate2 signer;
                var content = KeyStore.Verify(KeyStore.ReadSignatureFile(path), null, mode, out signer);
                var target = path.EndsWith(".p7s", StringComparison.OrdinalIgnoreCase)
                    ? path.Substring(0, path.Length - ".p7s".Length)
                    : path + ".data";
                File.WriteAllBytes(target, content);
                File.Delete(path);
            }
            catch (COMException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw Fail(e.Message, e);
            }
        }

        /// <summary>Текст последней ошибки</summary>
        public virtual string GetLastError()
        {
            return m_lastError;
        }

        private COMException Fail(string message, Exception inner)
        {
            m_lastError = message;
            return new COMException(message, E_FAIL);
        }
    }
}
