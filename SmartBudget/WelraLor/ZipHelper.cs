/*
 * Compresses and extracts files and directory trees as zip archives through SharpZipLib, and
 * compresses byte arrays in memory with Deflater and Inflater streams. The archive methods other
 * than UnZip check their arguments first. They catch failures, show them in a Windows Forms
 * message box and report them through a return value (false, 0 or -1) instead of throwing.
 * ZipDirectory walks a folder through the recursive AddZippedDirToStream. UnZipToDirectory
 * reverses it and uses IsInsideDirectory to reject any entry whose path resolves outside the
 * target folder. Compress and Decompress form a pair used by Misc for serialized objects.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Core;

using ICSharpCode.SharpZipLib.Checksums;

using System.Windows.Forms;

namespace LanvoNo.SmartBudget.WelraLor
{
    public sealed class ZipHelper
    {
        /// <summary>
        /// Private constructor: all members are static, so no instances are made.
        /// </summary>
        private ZipHelper()
        {
        }

        #region Static

        /// <summary>
        /// Возвращает контрольную сумму для несжатого файла
        /// </summary>
        /// <returns></returns>
        public static long GetUnZippedCRC32(string inputFileName)
        {
            // Reads the whole file into memory and returns its CRC-32 as a long, in the range 0 to
            // 4294967295. A null, blank or absent name returns 0 without a message. I/O, security
            // and access errors show a message box and also end in 0, while other exception types
            // propagate.
            try
            {
                if (inputFileName == null || inputFileName.Trim() == string.Empty
                                            || !File.Exists(inputFileName)) return 0;

                FileStream inputFileStream = File.OpenRead(inputFileName);

                if (inputFileStream == null) return 0;

                byte[] inputFileBytes = new byte[inputFileStream.Length];
                inputFileStream.Read(inputFileBytes, 0, inputFileBytes.Length);
                inputFileStream.Close();

                Crc32 crc = new Crc32();
                // Reset then a single Update over the full buffer, so Value is the checksum of
                // exactly the bytes read.
                crc.Reset();
                crc.Update(inputFileBytes);
                return crc.Value;

            }
            catch (System.IO.IOException ioex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Ошибка открытия файла {0} \r\n {1} ", inputFileName, ioex.Message));
            }
            catch (System.Security.SecurityException secex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Ошибка открытия файла {0} \r\n {1} ", inputFileName, secex.Message));
            }
            catch (System.UnauthorizedAccessException uaex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Ошибка открытия файла {0} \r\n {1} ", inputFileName, uaex.Message));
            }

            return 0;
        }


        /// <summary>
        /// True when path, after full resolution, equals baseDir or lies below it. Both sides get
        /// one trailing separator so a sibling with a shared prefix fails: base C:\out becomes
        /// C:\out\, and C:\outer\x becomes C:\outer\x\, which does not start with it. C:\out\..\x
        /// resolves to C:\x\ and is rejected too. Case is ignored.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Добавляет ссылку на новую директорию из DirPath в поток, 
        /// добавляет ссылки на все файлы в записываемую директорию,
        /// потом рекурсивно вызывает себя для каждой директории в текущей
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="dirPath"></param>
        /// <param name="zipOutputStream"></param>
        private static void AddZippedDirToStream(string basePath, string dirPath, ZipOutputStream zipOutputStream)
        {
            // Entry names are cut from paths by basePath's length, so dirPath must start with it;
            // ZipDirectory passes the same folder for both on the first call.
            if (!(dirPath.StartsWith(basePath)))
            {
                throw new ArgumentException("Путь к сжимаемому каталогу должен быть в basePath", "dirPath");
            }

            //имя директории без корневой
            string zippedDir = dirPath.Substring(basePath.Length);

            ZipEntry zipEntry;
            // At the top level dirPath equals basePath, the relative part is empty and no
            // directory entry is written. Deeper down, basePath C:\data and dirPath C:\data\sub
            // give the zero-size entry sub\, whose trailing separator marks it as a directory.
            if (!string.IsNullOrEmpty(zippedDir.Trim()))
            {
                //добавляем ссылку на "корневую" директорию
                zipEntry = new ZipEntry(string.Format("{0}{1}", zippedDir.Trim(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar));
                // Entries carry the time of zipping, not the folder's or file's own timestamp.
                zipEntry.DateTime = System.DateTime.Now;
                zipEntry.Size = 0;
                zipOutputStream.PutNextEntry(zipEntry);
            }

            //вначале добавляем все директории
            string[] childDirectories = Directory.GetDirectories(dirPath);
            // Subfolders are recursed into before this folder's files are added, so nested content
            // precedes the files beside it in the archive.
            foreach (string dir in childDirectories)
            {
              AddZippedDirToStream(basePath, dir, zipOutputStream);
            }

            //затем добавляем все файлы
            string[] files = Directory.GetFiles(dirPath);
            foreach (string file in files)
            {
                FileStream inputFileStream = File.OpenRead(file);
                try
                {
                    // Each file is read into memory whole and written as a single entry.
                    byte[] inputFileBytes = new byte[inputFileStream.Length];
                    inputFileStream.Read(inputFileBytes, 0, inputFileBytes.Length);

                    //получаем имя файла, относительно пути
                    string entryName = file.Substring(basePath.Length);

                    // The name is the path relative to basePath without its leading separator:
                    // C:\data\sub\a.txt under C:\data becomes sub\a.txt.
                    zipEntry = new ZipEntry(entryName.Trim(Path.DirectorySeparatorChar));
                    zipEntry.DateTime = System.DateTime.Now;
                    // Size is taken from the stream before it is closed on the next line.
                    zipEntry.Size = inputFileStream.Length;
                    inputFileStream.Close();

                    zipOutputStream.PutNextEntry(zipEntry);

                    zipOutputStream.Write(inputFileBytes, 0, inputFileBytes.Length);
                }
                finally
                {
                    // Runs even when reading or writing throws, releasing the file handle; the
                    // exception still travels up to ZipDirectory's catch.
                    if (inputFileStream != null)
                        inputFileStream.Dispose();
            }
        }
        }


        /// <summary>
        /// Упаковывает все доступные файлы из указанной директории
        /// </summary>
        /// <param name="dirPath">Полный путь к директории</param>
        /// <param name="zipFileName">Полный путь к создаваемому zip-файлу</param>
        /// <param name="password">Пароль</param>
        /// <returns></returns>
        public static bool ZipDirectory(string dirPath, string zipFileName, string password)
        {
            // Returns false for a blank folder or zip name or a missing folder, and after any
            // exception, which is shown in a message box. Returns true only when every entry was
            // written and the archive finished.
            try
            {
                if (dirPath == null || dirPath.Trim() == string.Empty
                    || !Directory.Exists(dirPath)
                    || zipFileName == null || zipFileName.Trim() == string.Empty) return false;

                // File.Create overwrites an existing archive; the using block disposes the zip
                // stream and its file even on failure.
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zipFileName)))
                {
                    // A password is applied only when it has non-space characters; null or blank
                    // leaves the archive unencrypted.
                    if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(password.Trim()))
                    zipOutputStream.Password = password;

                    // Level 6 on SharpZipLib's 0 to 9 scale, between speed and size.
                    zipOutputStream.SetLevel(6);

                    // The folder is both base and start, so entry names are relative to it and the
                    // folder itself gets no entry.
                    AddZippedDirToStream(dirPath, dirPath, zipOutputStream);

                    // Finish writes the archive's central directory, which readers need to list
                    // the entries.
                    zipOutputStream.Finish();
                    zipOutputStream.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Ошибка сжатия каталога {0}, {1}  \r\n {2} ", dirPath, zipFileName, ex.Message));
                return false;
            }
        }


        /// <summary>
        /// Распаковка всех файлов из архива
        /// </summary>
        /// <param name="zipFileName">Полный путь к архиву</param>
        /// <param name="dirPath">Путь к директории, в которую будем распаковывать</param>
        /// <param name="password">Пароль</param>
        /// <returns>True в случае успеха, иначе - false</returns>
        public static bool UnZipToDirectory(string zipFileName, string dirPath, string password)
        {
            // Returns false without a message for blank arguments or a missing archive. Past this
            // point any failure, including an entry that points outside dirPath, shows a message
            // box and returns false. Files extracted before the failing entry stay on disk.
            if (dirPath == null || dirPath.Trim() == string.Empty
                    || zipFileName == null || zipFileName.Trim() == string.Empty
                    || !File.Exists(zipFileName)) return false;
            
            try
            {
            using (ZipInputStream zInStream = new ZipInputStream(File.OpenRead(zipFileName)))
            {
                // Same rule as ZipDirectory: only a password with non-space characters is applied,
                // and it has to match the one used when zipping.
                if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(password.Trim()))
                    zInStream.Password = password;
                    
                //создаем корневую директорию
                if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);

                ZipEntry zipEntry;
                string path;
                string filePath;
                FileStream outStream;
                int bufferSize;
                byte[] buffer;

                 
                    //проходим по всем элементам архива
                    while ((zipEntry = zInStream.GetNextEntry()) != null)
                    {
                        //если имя элемента заканчивается на разделитель директорий, 
                    //значит ссылка указывает на директорию
                        if (zipEntry.IsDirectory)
                        {
                        //создаем директорию
                        path = string.Format("{0}{1}{2}", dirPath.TrimEnd(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar, zipEntry.Name.Trim(Path.DirectorySeparatorChar));
                        // Directory names are trimmed of separators and appended to the target. A
                        // name such as ..\..\x resolves above dirPath and aborts the whole
                        // extraction.
                        if (!IsInsideDirectory(dirPath.TrimEnd(Path.DirectorySeparatorChar), path))
                            throw new InvalidDataException(string.Format("Элемент архива {0} указывает за пределы каталога распаковки", zipEntry.Name));
                        if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                    }
                        else
                        {
                        // The file entry's name is appended as stored; the check below rejects it
                        // if it resolves outside dirPath.
                        filePath = string.Format("{0}{1}{2}", dirPath.TrimEnd(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar, zipEntry.Name);
                        if (!IsInsideDirectory(dirPath.TrimEnd(Path.DirectorySeparatorChar), filePath))
                            throw new InvalidDataException(string.Format("Элемент архива {0} указывает за пределы каталога распаковки", zipEntry.Name));

                        //на всякий случай создаем директорию, в которую будем распаковывать
                        if (!Directory.Exists(Path.GetDirectoryName(filePath))) Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                        //extract the file
                        using (outStream = File.Create(filePath))
                        {
                                // Copies in 2048-byte chunks; Read returns 0 at the end of the
                                // current entry, ending the loop before GetNextEntry moves on.
                                bufferSize = 2048;
                                buffer = new byte[bufferSize];

                                while (true)
                                {
                        bufferSize = zInStream.Read(buffer, 0, buffer.Length);
                                    if (bufferSize <= 0) break;

                                    outStream.Write(buffer, 0, bufferSize);
                                }

                                outStream.Close();
                            }
                        }
                    }
                }

                return true;
                    }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Ошибка распаковки файла {0}, {1}  \r\n {2} ", zipFileName, dirPath, ex.Message));
                return false;
            }
                    }

        /// <summary>
        /// Zip one file
        /// </summary>
        /// <param name="inputFileName">The file to be zipped</param>
        /// <param name="zipFileName"> Where the output file should go (include .zip)</param>
        /// <returns>Контрольная сумма для несжатого файла</returns>
        public static long Zip(string inputFileName, string zipFileName)
        {
            // -1 is returned for invalid arguments and after an I/O, security or access error;
            // otherwise the result is the input's CRC-32, which is also stored in the entry.
            long result = -1;

            try
            {
                if (inputFileName == null || inputFileName.Trim() == string.Empty
                                        || !File.Exists(inputFileName)
                                        || zipFileName == null || zipFileName.Trim() == string.Empty) return result;

                // The archive is created, overwriting any existing file, before the input is
                // opened.
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zipFileName)))
                {


                    zipOutputStream.SetLevel(6);

                    using (FileStream inputFileStream = File.OpenRead(inputFileName))
                    {
                        if (inputFileStream == null) return result;

                byte[] inputFileBytes = new byte[inputFileStream.Length];
                        inputFileStream.Read(inputFileBytes, 0, inputFileBytes.Length);

                // Only the file name is stored, without its folder, so extraction places it
                // directly in the target.
                ZipEntry zipEntry = new ZipEntry(Path.GetFileName(inputFileName));
                zipEntry.DateTime = System.DateTime.Now;
                zipEntry.Size = inputFileStream.Length;
                        inputFileStream.Close();


                // The checksum is computed over the same bytes that are written, so the stored CRC
                // and the return value agree.
                Crc32 crc = new Crc32();
                crc.Reset();
                crc.Update(inputFileBytes);
                        zipEntry.Crc = crc.Value;

                        result = crc.Value;

                zipOutputStream.PutNextEntry(zipEntry);

                zipOutputStream.Write(inputFileBytes, 0, inputFileBytes.Length);
                    }

                    // Finish completes the archive before the using block disposes the stream.
                    zipOutputStream.Finish();
                    zipOutputStream.Close();
            }
        }
            catch (System.IO.IOException ioex)
            {
                // Exception types other than these three are not caught and reach the caller.
                System.Windows.Forms.MessageBox.Show(string.Format("Ошибка работы с файлами {0}, {1}  \r\n {2} ", inputFileName, zipFileName, ioex.Message));
            }
            catch (System.Security.SecurityException secex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Ошибка работы с файлами {0}, {1}  \r\n {2} ", inputFileName, zipFileName, secex.Message));
            }
            catch (System.UnauthorizedAccessException uaex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Ошибка работы с файлами {0}, {1}  \r\n {2} ", inputFileName, zipFileName, uaex.Message));
            }

            return result;
        }


        /// <summary>
        /// UnZip one file
        /// </summary>
        /// <param name="zipFileName">The file to be unzipped</param>
        /// <param name="outputFileName">Where the output file should go (never include the .zip since you don't know if it was .jpg.zip or .dll.zip unless you parse again)</param>
        public static void UnZip(string zipFileName, string outputFileName)
        {
            // Returns nothing and catches nothing: invalid arguments return silently, and errors
            // while reading propagate to the caller. No password is set on the input stream.
            if (zipFileName == null || zipFileName.Trim() == string.Empty
                                    || !File.Exists(zipFileName)
                                    || outputFileName == null || outputFileName.Trim() == string.Empty) return;

            using (ZipInputStream zInStream = new ZipInputStream(File.OpenRead(zipFileName)))
            {

                while (zInStream.GetNextEntry() != null)
                {

                    // A trailing lowercase .zip is cut off: report.pdf.zip becomes report.pdf,
                    // while REPORT.ZIP stays as it is because the comparison is ordinal.
                    string outputPath = outputFileName.EndsWith(".zip", StringComparison.Ordinal)
                        ? outputFileName.Substring(0, outputFileName.Length - ".zip".Length)
                        : outputFileName;
                    using (FileStream outStream = File.Create(outputPath))
                    {
                        int bufferSize = 2048;
                        byte[] buffer = new byte[bufferSize];

                        while (true)
                        {
                            // Same chunked copy as UnZipToDirectory; a Read of 0 marks the end of
                            // the current entry.
                            bufferSize = zInStream.Read(buffer, 0, buffer.Length);
                            if (bufferSize <= 0) break;

                            outStream.Write(buffer, 0, bufferSize);
                        }

                        outStream.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Compression using the maximum Level 
        /// </summary>
        /// <param name="sourceStream">Входная последовательность байт</param>
        /// <returns>Выходной массив байт, сжатый с максимальным уровнем</returns>
        public static byte[] Compress(MemoryStream sourceStream)
        {
            // Null gives null; ToArray copies the whole buffer whatever the stream's position.
            if (sourceStream == null) return null;
            return Compress(sourceStream.ToArray());
        }

        /// <summary>
        /// Compression using maximun level
        /// </summary>
        /// <param name="bytes">Входная последовательность байт</param>
        /// <returns>Выходной массив байт, сжатый с максимальным уровнем</returns>
        public static byte[] Compress(byte[] bytes)
        {
            MemoryStream memoryStream = new MemoryStream();
            // BEST_COMPRESSION is level 9; the Deflater writes a zlib-wrapped deflate stream, the
            // format InflaterInputStream in Decompress reads.
            Stream stream = new DeflaterOutputStream(memoryStream, new Deflater(Deflater.BEST_COMPRESSION));
            stream.Write(bytes, 0, bytes.Length);
            // Closing finishes the deflate stream and flushes its final block; the bytes in
            // memoryStream are complete only after this. ToArray still works on a closed
            // MemoryStream.
            stream.Close();
            return memoryStream.ToArray();
        }

        
        /// <summary>
        /// Распаковка данных, сжатых методом Compress
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] Decompress(byte[] bytes)
        {
            // Null is rejected explicitly; bytes not produced by Compress fail inside the inflater
            // while reading.
            if (bytes == null)
                throw new ArgumentNullException("bytes",
                    "Невозможно распаковать null");

            Stream stream = new InflaterInputStream(new MemoryStream(bytes));
            MemoryStream memoryStream = new MemoryStream();
            int writeCount = 0;

            byte[] writeData = new byte[4096];

            // Inflated output is read in 4096-byte blocks until Read returns 0, so the result can
            // be many times larger than the input.
            while(true)
            {
                int size = stream.Read(writeData, 0, 4096);
                if (size <= 0) break;
                writeCount += size;
                memoryStream.Write(writeData, 0, size);
            }

            stream.Close();
            return memoryStream.ToArray();
        }

        #endregion
    }
}
