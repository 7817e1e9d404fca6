// Заглушка криптопровайдера (stubs/XCrypt, общий файл; его же компилирует stubs/KSCrypto): хранилище ключей и
// подпись PKCS#7 вместо хранилища сертификатов Windows и криптопровайдера (КриптоПро), с которыми работали
// XCrypt10.ocx и COM-класс KSCrypto.CDigSigClass.
//
// Ключи лежат в каталоге SB_CRYPTO_DIR (по умолчанию ~/.smartbudget/crypto): для сертификата с именем N —
// N.key (закрытый ключ RSA 2048, PEM), N.crt (самоподписанный X.509, PEM), N.pfx (то же для .NET/Mono; PKCS#12
// с паролем "smartbudget" и алгоритмами SHA1-3DES, которые читает Mono). Сертификат создаётся командой openssl
// при первом обращении к имени. Идентификатор сертификата (CertID) — его имя (CN); можно передать и отпечаток.
// Имя по умолчанию (пустой CertID, «выбор сертификата») — SB_CRYPTO_CERT или "SmartBudget".
// Файл revoked.txt в том же каталоге — список отозванных сертификатов (серийные номера или отпечатки, по строке).
// Подпись — стандартный CMS/PKCS#7 SignedData (SHA-256, RSA), отсоединённая для текста и файлов (CPGetSignature,
// CalcURL) и присоединённая для автономных файлов .p7s (CDigSigClass.SignFile); проверяет её тот же класс.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SmartBudget.CryptoStub
{
    /// <summary>
    /// Хранилище ключей и операции подписи/проверки заглушек криптопровайдера.
    /// </summary>
    internal static class KeyStore
    {
        /// <summary>Пароль файлов .pfx хранилища</summary>
        internal const string PfxPassword = "smartbudget";

        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, X509Certificate2> s_cache = new Dictionary<string, X509Certificate2>();

        /// <summary>Каталог хранилища</summary>
        internal static string Directory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("SB_CRYPTO_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    var home = Environment.GetEnvironmentVariable("HOME");
                    if (string.IsNullOrEmpty(home))
                        home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    dir = Path.Combine(Path.Combine(home, ".smartbudget"), "crypto");
                }
                return dir;
            }
        }

        /// <summary>Имя сертификата по умолчанию</summary>
        internal static string DefaultName
        {
            get
            {
                var name = Environment.GetEnvironmentVariable("SB_CRYPTO_CERT");
                return string.IsNullOrEmpty(name) ? "SmartBudget" : name;
            }
        }

        /// <summary>
        /// Сертификат с закрытым ключом по имени (CN) или отпечатку; создаётся, если его нет (только по имени).
        /// </summary>
        internal static X509Certificate2 GetCertificate(string certId)
        {
            var id = string.IsNullOrEmpty(certId) ? DefaultName : certId.Trim();
            lock (s_lock)
            {
                X509Certificate2 cert;
                if (s_cache.TryGetValue(id, out cert))
                    return cert;

                cert = FindByThumbprint(id);
                if (cert == null)
                {
                    var pfx = Path.Combine(Directory, FileName(id) + ".pfx");
                    if (!File.Exists(pfx))
                        Create(id);
                    cert = new X509Certificate2(pfx, PfxPassword, X509KeyStorageFlags.Exportable);
                }
                s_cache[id] = cert;
                return cert;
            }
        }

        /// <summary>Поиск среди созданных сертификатов по отпечатку</summary>
        private static X509Certificate2 FindByThumbprint(string id)
        {
            var hex = id.Replace(" ", "").ToUpperInvariant();
            if (hex.Length != 40 || !System.IO.Directory.Exists(Directory))
                return null;
            foreach (var file in System.IO.Directory.GetFiles(Directory, "*.pfx"))
            {
                var c = new X509Certificate2(file, PfxPassword, X509KeyStorageFlags.Exportable);
                if (string.Equals(c.Thumbprint, hex, StringComparison.OrdinalIgnoreCase))
                    return c;
            }
            return null;
        }

        /// <summary>Имя файла для имени сертификата</summary>
        private static string FileName(string id)
        {
            var sb = new StringBuilder();
            foreach (var ch in id)
                sb.Append(char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' || ch == '.' ? ch : '_');
            return sb.ToString();
        }

        /// <summary>
        /// Создание ключа RSA и самоподписанного сертификата командой openssl.
        /// </summary>
        private static void Create(string id)
        {
            var dir = Directory;
            System.IO.Directory.CreateDirectory(dir);
            var baseName = Path.Combine(dir, FileName(id));
            var tmp = baseName + "." + Guid.NewGuid().ToString("N");
            var cn = id.Replace("/", " ").Replace("=", " ");
            RunOpenssl(string.Format(
                "req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -utf8 -keyout \"{0}.key\" -out \"{0}.crt\" " +
                "-subj \"/CN={1}/O=SmartBudget (заглушка криптопровайдера)\"", tmp, cn));
            RunOpenssl(string.Format(
                "pkcs12 -export -inkey \"{0}.key\" -in \"{0}.crt\" -out \"{0}.pfx\" -passout pass:{1} " +
                "-certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", tmp, PfxPassword));
            // Переименование готовых файлов: параллельный процесс увидит либо всё, либо ничего
            foreach (var ext in new[] { ".key", ".crt", ".pfx" })
            {
                if (File.Exists(baseName + ext))
                    File.Delete(tmp + ext);
                else
                    File.Move(tmp + ext, baseName + ext);
            }
        }

        private static void RunOpenssl(string args)
        {
            var psi = new ProcessStartInfo("openssl", args)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEnd();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new CryptographicException("Не удалось создать сертификат (openssl " + args.Split(' ')[0] + "): " + err.Trim());
            }
        }

        /// <summary>
        /// Подпись данных: CMS SignedData, SHA-256; detached — без содержимого.
        /// </summary>
        internal static byte[] Sign(byte[] content, string certId, bool detached)
        {
            var cert = GetCertificate(certId);
            var cms = new SignedCms(new ContentInfo(content), detached);
            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, cert);
            signer.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"); // SHA-256
            signer.IncludeOption = X509IncludeOption.EndCertOnly;
            signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.Now));
            cms.ComputeSignature(signer, true);
            return cms.Encode();
        }

        /// <summary>
        /// Проверка подписи. content — содержимое для отсоединённой подписи (null — присоединённая).
        /// mode: 0 — только математика подписи; 1 — и срок действия сертификата; 2 — и список отозванных (revoked.txt).
        /// Возвращает содержимое, подписанное подписью; при ошибке бросает CryptographicException с понятным текстом.
        /// </summary>
        internal static byte[] Verify(byte[] signature, byte[] content, int mode, out X509Certificate2 signerCert)
        {
            signerCert = null;
            var cms = content == null ? new SignedCms() : new SignedCms(new ContentInfo(content), true);
            try
            {
                cms.Decode(signature);
            }
            catch (Exception e)
            {
                throw new CryptographicException("Данные не являются подписью PKCS#7: " + e.Message);
            }
            if (cms.SignerInfos.Count == 0)
                throw new CryptographicException("В сообщении нет подписей.");
            try
            {
                cms.CheckSignature(true);
            }
            catch (Exception e)
            {
                throw new CryptographicException("Подпись неверна: " + e.Message);
            }

            signerCert = cms.SignerInfos[0].Certificate;
            if (signerCert == null)
                throw new CryptographicException("В подписи нет сертификата подписавшего.");
            if (mode >= 1)
            {
                var now = DateTime.Now;
                if (now < signerCert.NotBefore || now > signerCert.NotAfter)
                    throw new CryptographicException(string.Format("Сертификат {0} недействителен: срок действия с {1} по {2}.",
                        signerCert.Subject, signerCert.NotBefore, signerCert.NotAfter));
            }
            if (mode >= 2 && IsRevoked(signerCert, ReadRevokedList()))
                throw new CryptographicException(string.Format("Сертификат {0} (серийный номер {1}) отозван.",
                    signerCert.Subject, signerCert.SerialNumber));
            return cms.ContentInfo.Content;
        }

        /// <summary>Список отозванных сертификатов из revoked.txt хранилища</summary>
        internal static string[] ReadRevokedList()
        {
            var file = Path.Combine(Directory, "revoked.txt");
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        /// <summary>Есть ли сертификат в списке (серийный номер или отпечаток)</summary>
        internal static bool IsRevoked(X509Certificate2 cert, IEnumerable<string> list)
        {
            foreach (var line in list)
            {
                var s = line.Trim().Replace(" ", "");
                if (s.Length == 0)
                    continue;
                if (string.Equals(s, cert.SerialNumber, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(s, cert.Thumbprint, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>Подпись в файле или строке: DER, base64 или PEM</summary>
        internal static byte[] DecodeSignatureText(string text)
        {
            var s = text.Trim();
            if (s.StartsWith("-----BEGIN"))
            {
                var lines = new StringBuilder();
                foreach (var line in s.Split('\n'))
                    if (!line.StartsWith("-----"))
                        lines.Append(line.Trim());
                s = lines.ToString();
            }
            return Convert.FromBase64String(s);
        }

        /// <summary>Содержимое файла подписи: DER как есть, иначе base64/PEM</summary>
        internal static byte[] ReadSignatureFile(string path)
        {
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length > 0 && bytes[0] == 0x30)
                return bytes;
            return DecodeSignatureText(Encoding.ASCII.GetString(bytes));
        }

        /// <summary>Путь к файлу из URL file:///путь (или просто пути)</summary>
        internal static string PathFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("Не задан адрес файла.");
            var s = url.Trim();
            if (s.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring(5);
                while (s.StartsWith("//"))
                    s = s.Substring(1);
                // file:///C:/... — путь Windows; file:////tmp/x и file:///tmp/x — путь Unix
                if (s.Length > 2 && s[0] == '/' && s[2] == ':')
                    s = s.Substring(1);
                s = Uri.UnescapeDataString(s);
            }
            return s;
        }
    }
}
