// Замена Microsoft.Office.Interop.Word (автоматизация Word): открытие документа из файла.
// Документ — сам файл на диске; показ приложения — отметка в журнале с именами открытых документов.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>Приложение Word</summary>
    public class Application
    {
        private readonly Documents m_documents = new Documents();
        private bool m_visible;

        public Documents Documents { get { return m_documents; } }

        public bool Visible
        {
            get { return m_visible; }
            // Only stores the flag, unlike Word, which shows its window.
            set { m_visible = value; }
        }
    }

    /// <summary>Документы приложения</summary>
    public class Documents : List<Document>
    {
        /// <summary>
        /// Unlike Word, the file is never read and every argument but fileName is ignored.
        /// </summary>
        public Document Open(ref object fileName, ref object confirmConversions, ref object readOnly, ref object addToRecentFiles,
                             ref object passwordDocument, ref object passwordTemplate, ref object revert,
                             ref object writePasswordDocument, ref object writePasswordTemplate, ref object format,
                             ref object encoding, ref object visible, ref object openAndRepair, ref object documentDirection,
                             ref object noEncodingDialog, ref object xmlTransform)
        {
            string path = Convert.ToString(fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException("Файл не найден", path);
            var doc = new Document(Path.GetFullPath(path));
            Add(doc);
            Trace.WriteLine("Word: " + doc.FullName);
            return doc;
        }
    }

    /// <summary>Документ</summary>
    public class Document
    {
        internal Document(string fullName) { FullName = fullName; }

        public string FullName { get; private set; }
    }
}
