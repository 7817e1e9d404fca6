/*
 * Converts objects to and from XML with XmlSerializer, either in memory or through a file on disk.
 * Each call builds a new serializer, from the object's runtime type when writing and from the
 * requested type when reading, so reading needs the type that was written. The in-memory pair
 * backs the compression helpers: SerializeAndCompress passes Serialize's bytes to
 * ZipHelper.Compress, and UnPackData passes ZipHelper.Decompress output to the byte-array
 * Deserialize. The file overloads wrap I/O, security and access errors in a plain Exception
 * carrying the path and the original text; other exceptions, such as those from XmlSerializer
 * itself, pass through unchanged.
 */
using System;
using System.Xml.Serialization;

using System.Windows.Forms;

using System.IO;


namespace LanvoNo.SmartBudget.WelraLor
{
    public class ObjectSerializer
    {
        /// <summary>
        /// Line of dashes placed between the path and the original error text in the wrapped
        /// messages of the file overloads.
        /// </summary>
        private static readonly string SPLITTER = "----------------------------------------------------";

        /// <summary>
        /// Сериализация объекта, последовательность проверена на возможность десериализации в объект типа serializedObject.GetType() (полное совпадение)
        /// </summary>
        /// <param name="serializedObject"></param>
        public static MemoryStream Serialize(object serializedObject)
        {
            // Null is rejected up front because the serializer is built from GetType(), which
            // cannot be called on null.
            if (serializedObject == null)
                throw new ArgumentNullException("serializedObject",
                        "Сериализации неинициализированных объектов запрещена.");
            
            using (MemoryStream serializeStream = new MemoryStream())
            {
                // Built from the runtime type rather than the declared one, so a derived object is
                // written with its own root and members; reading it back needs that same type.
                XmlSerializer szrObj = new XmlSerializer(serializedObject.GetType());
                serializeStream.Position = 0;
                
                //объект сериализуется в поток
                szrObj.Serialize(serializeStream, serializedObject);
                serializeStream.Position = 0;
                // The inner stream is disposed when the using block ends, so its bytes are copied
                // into a fresh MemoryStream; the returned stream starts at position 0 and belongs
                // to the caller.
                return new MemoryStream(serializeStream.ToArray());
            }
        }


        /// <summary>
        /// Метод для десериализации в объект типа objecttype потока sourceBuffer, содержащего xml-сериализации объекта
        /// </summary>
        /// <param name="sourceBuffer">Поток с сериализованным объектом</param>
        /// <param name="objectType">Тип объекта для создания</param>
        /// <returns></returns>
        public static object Deserialize(byte[] sourceBuffer, System.Type objectType)
        {
            // A null or zero-length buffer, or a null type, throws a plain Exception rather than
            // an argument exception.
            if (sourceBuffer == null || sourceBuffer.Length == 0
                || objectType == null)
                throw new Exception("Десериализации неинициализированного объекта запрещена, либо не задан тип объекта");
            
            object retObj;

            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(sourceBuffer, 0, sourceBuffer.Length);
                // After Write the position sits at the end of the buffer; this relies on the
                // stream overload rewinding it before reading.
                retObj = Deserialize(ms, objectType);
            }

            return retObj;

        }


        /// <summary>
        /// Метод для десериализации в объект типа objecttype потока deserializerStream, содержащего xml-сериализации объекта
        /// </summary>
        /// <param name="deserializerStream">Поток с сериализованным объектом</param>
        /// <param name="objectType">Тип объекта для создания</param>
        /// <returns></returns>
        public static object Deserialize(MemoryStream deserializerStream, System.Type objectType)
        {
            if (deserializerStream == null)
                throw new Exception("Десериализации неинициализированных потоков запрещена.");
            
            // The serializer is built for the requested type, so XML written for another root type
            // fails to deserialize here.
            XmlSerializer szrObj = new XmlSerializer(objectType);
            
            // Rewinding is required: a stream that was just written, as in the byte-array
            // overload, would otherwise be read from its end.
            deserializerStream.Position = 0;
            object retObj = szrObj.Deserialize(deserializerStream);
            // Reset again so the caller can read the same stream from the start once more.
            deserializerStream.Position = 0;
                                                
            return retObj;

        }

        /// <summary>
        /// Writes the object as XML to objectPath, overwriting any existing file. A null or empty
        /// path and a null object throw argument exceptions before the disk is touched.
        /// </summary>
        public static void Serialize(string objectPath, object serializedObject )
        {
            if (string.IsNullOrEmpty(objectPath) )
                throw new ArgumentException("Неверный путь.", "objectPath");
            
            if(serializedObject == null )
                throw new ArgumentNullException("serializedObject",
                    "Сериализации неинициализированных объектов запрещена.");

            try
            {
                // GetDirectoryName gives an empty string for a bare name such as "a.xml", in which
                // case the current directory is used and nothing is created; otherwise missing
                // parent folders are created first.
                string objectDir = Path.GetDirectoryName(objectPath);

                if (!string.IsNullOrEmpty(objectDir) && !Directory.Exists(objectDir))
                    Directory.CreateDirectory(objectDir);
                
                using (FileStream serializeStream = File.Create(objectPath))
                {
                    XmlSerializer szrObj = new XmlSerializer(serializedObject.GetType());
                    szrObj.Serialize(serializeStream, serializedObject);

                    serializeStream.Close();
                }
            }
            catch (System.IO.IOException ioex)
            {
                // Message layout: object text, newline, path, newline, dash line, newline,
                // original message; the caught exception is kept as InnerException.
                throw new Exception(
                    string.Format( "Ошибка при сериализации объекта {0}{4}Путь: {1}{4}{3}{4} {2}"
                    , serializedObject
                    , objectPath
                    , ioex.Message
                    , SPLITTER
                    , System.Environment.NewLine
                    ), ioex);
            }
            catch (System.Security.SecurityException secex)
            {
                // Same layout and inner exception as the I/O case, for a denied security
                // permission.
                throw new Exception(
                    String.Format( "Ошибка при сериализации объекта {0}{4}Путь: {1}{4}{3}{4} {2}"
                    , serializedObject
                    , objectPath
                    , secex.Message
                    , SPLITTER
                    , System.Environment.NewLine
                    ), secex);
            }
            catch (System.UnauthorizedAccessException uaex)
            {
                throw new Exception(
                	  String.Format( "Ошибка при сериализации объекта {0}{4}Путь: {1}{4}{3}{4} {2}"
                    , serializedObject
                    , objectPath
                    , uaex.Message
                    , SPLITTER
                    , System.Environment.NewLine
                    ), uaex);
            }


            
        }

        /// <summary>
        /// Метод для десериализации из файла на диске.
        /// </summary>
        /// <param name="objectPath">Путь для файла</param>
        /// <returns></returns>
        public static object Deserialize(string objectPath, System.Type objectType )
        {
            // A null, empty or absent path throws a plain Exception naming the path; a file that
            // disappears after this check surfaces from OpenRead as an IOException and is wrapped
            // below.
            if (objectPath == null || objectPath == string.Empty
                || !File.Exists( objectPath ))
                throw new Exception(string.Format( "Ошибка при десериализации объекта. Файл [\"{0}\"] не найден.", objectPath ));

            try
            {
                using (FileStream deserializeStream = File.OpenRead(objectPath))
                {
                    XmlSerializer szrObj = new XmlSerializer(objectType);
                    // The result is typed object; the caller has to cast it to objectType.
                    object retObj = szrObj.Deserialize(deserializeStream);
                    deserializeStream.Close();
                    return retObj;
                }
            }
            catch (System.IO.IOException ioex)
            {
                // Same wrapping as when writing, without the object text: path, dash line and
                // original message, separated by newlines.
                throw new Exception(
                    String.Format( "Ошибка при десериализации объекта. {3} Путь: {0}{3}{2}{3} {1}"
                    , objectPath
                    , ioex.Message
                    , SPLITTER
                    , System.Environment.NewLine), ioex);
            }
            catch (System.Security.SecurityException secex)
            {
                throw new Exception(
                	  String.Format( "Ошибка при десериализации объекта. {3} Путь: {0}{3}{2}{3} {1}"
                    , objectPath
                    , secex.Message
                    , SPLITTER
                    , System.Environment.NewLine), secex);
            }
            catch (System.UnauthorizedAccessException uaex)
            {
                throw new Exception(
                	  String.Format( "Ошибка при десериализации объекта. {3} Путь: {0}{3}{2}{3} {1}"
                    , objectPath
                    , uaex.Message
                    , SPLITTER
                    , System.Environment.NewLine), uaex);
            }

        }

    }
}
