using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Локальный справочник: записи, введенные пользователем, в файле local\DICTIONARIES\&lt;код&gt;_local.xml.
    /// Менеджер кэша при загрузке пакета дополняет им существующий справочник.
    /// </summary>
    [XmlRoot("dictionary")]
    public class LocalDictionary
    {
        /// <summary>
        /// Not serialized. Only LoadLocalDictionary sets it, so Save needs a dictionary that was
        /// loaded from a file.
        /// </summary>
        private string m_path;

        /// <summary>
        /// Each record is stored as a &lt;record code=".." name=".."/&gt; element.
        /// </summary>
        [XmlElement("record")]
        public LocalDictionaryRecords Records = new LocalDictionaryRecords();

        /// <summary>
        /// Загрузить справочник из файла
        /// </summary>
        public static LocalDictionary LoadLocalDictionary(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var dictionary = (LocalDictionary) new XmlSerializer(typeof (LocalDictionary)).Deserialize(stream);
                dictionary.m_path = path;
                return dictionary;
            }
        }

        /// <summary>
        /// Сохранить справочник в файл, из которого он загружен
        /// </summary>
        public void Save()
        {
            // File.Create replaces the whole file.
            using (var stream = File.Create(m_path))
            {
                new XmlSerializer(typeof (LocalDictionary)).Serialize(stream, this);
            }
        }
    }

    /// <summary>
    /// Записи локального справочника
    /// </summary>
    public class LocalDictionaryRecords : List<LocalDictionaryRecord>
    {
        public bool HasRecord(LocalDictionaryRecord record)
        {
            // A duplicate needs both the same code and the same name, compared with case. The same
            // code with another name counts as a new record.
            return Exists(r => r.Code == record.Code && r.Name == record.Name);
        }
    }

    /// <summary>
    /// Запись локального справочника: код и наименование
    /// </summary>
    public class LocalDictionaryRecord
    {
        [XmlAttribute("code")]
        public string Code;

        [XmlAttribute("name")]
        public string Name;
    }
}
