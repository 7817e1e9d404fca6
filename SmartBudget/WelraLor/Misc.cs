using System;
using System.IO;
using System.Security.Cryptography;

namespace LanvoNo.SmartBudget.WelraLor
{
    /// <summary>
    /// Класс с различными вспомогательными функциями
    /// </summary>
    public class Misc
    {
        /// <summary>
        /// Проверяет две строки на равенство
        /// </summary>
        /// <param name="stringA"></param>
        /// <param name="stringB"></param>
        /// <returns></returns>
        public static bool IsStringsEqual(object stringA, object stringB)
        {
            // Null on either side gives false, so two nulls are not equal. Values are compared
            // through ToString, trimmed and lowercased, so " Abc" equals "abc " and 5 equals "5".
            if (stringA == null)
                return false;
            else
                if (stringB == null)
                    return false;
                else
                    if (stringA.ToString().Trim().ToLower() == stringB.ToString().Trim().ToLower())
                        return true;
                    else
                        return false;
        }

        /// <summary>
        /// Возвращает значение, указывающее пустая ли строка или пробельный символ
        /// </summary>
        /// <param name="stringA">Объект для проверки, преобразуется к строке</param>
        /// <returns>Возвращает истина, если строка пустая или пробельная и ложь в остальных случаях</returns>
        public static bool IsStringEmpty(object stringA)
        {
            // Null counts as empty, and so does a string of only whitespace.
            if (stringA == null || (stringA.ToString().Trim() == string.Empty))
                return true;
            else
                return false;

        }

        /// <summary>
        /// Функция возвращает hash код файла
        /// </summary>
        /// <param name="fileName">Имя файла для рассчета</param>
        /// <returns>Массив байт, содержащий хэш код</returns>
        public static byte[] GetHashFromFile(string fileName)
        {
            FileInfo info = new FileInfo( fileName );
            // A missing file gives null, which HashEq never treats as equal.
            if(!info.Exists) return null;
              
            Stream sw = (new StreamReader(fileName)).BaseStream;
            // Uses the platform's default hash algorithm, so only hashes made by this method
            // should be compared.
            HashAlgorithm alg = HashAlgorithm.Create();
            byte[] retByte =alg.ComputeHash(sw);
            sw.Close();
            return retByte;
        }

        /// <summary>
        /// Сравнивает два hash-кода
        /// </summary>
        /// <param name="hash1">Первый hash-код</param>
        /// <param name="hash2">Второй hash-код</param>
        /// <returns>True если hash-коды одинаковы, иначе False</returns>
        public static bool HashEq(byte [] hash1 , byte [] hash2 )
        {
            // Null on either side gives false, even when both are null.
            if( hash1 == null || hash2 == null ) return false;
            if (hash1.Length != hash2.Length) return false;
            for (int i = 0; i < hash1.Length; i++ )
            {
                if (hash1[i] != hash2[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Сериализует и сжимает переданный объект
        /// </summary>
        public static byte[] SerializeAndCompress(object serializableObject)
        {
            if (serializableObject == null) return null;

            // Serializes, then compresses. UnPackData undoes these steps in reverse order, so the
            // two methods must change together.
            return ZipHelper.Compress(ObjectSerializer.Serialize(serializableObject).ToArray());
        }

      
        /// <summary>
        /// Распаковывает переданные данные в объект определенного типа
        /// </summary>
        public static T UnPackData<T>(byte[] packedData)
        {
            // T must be the serialized type. Decompression comes before deserialization, the
            // reverse of SerializeAndCompress.
            return (T)ObjectSerializer.Deserialize(ZipHelper.Decompress(packedData), typeof(T));
        }

   }
}
