/*
 * Saves objects as XML to files, strings and streams with XmlSerializer, and reads them back as T.
 * Every path ends in WriteToStream, WriteToStreamAsStatement or ReadFromStream. The plain writers
 * build the serializer from the object's runtime type, while the AsStatement writers and the
 * reader use the declared T.
 */
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace Galdetix.Helpers
{
    public static class XmlSerializeHelper
    {
        #region save and load

        /// <summary>
        /// File.Create replaces an existing file, and the using block closes it even when
        /// serialization throws.
        /// </summary>
        public static void SaveToFile(object o, string fileName)
        {
            using (Stream stream = File.Create(fileName))
            {
                WriteToStream(o, stream);
            }
        }

        public static void SaveToFileAsStatement<T>(T o, string fileName)
        {
            using (Stream stream = File.Create(fileName))
            {
                WriteToStreamAsStatement<T>(o, stream);
            }
        }

        /// <summary>
        /// 读取XML文件，反序列化
        /// </summary>
        public static T LoadFromFile<T>(string fileName)
        {
            using (Stream stream = File.OpenRead(fileName))
            {
                return ReadFromStream<T>(stream);
            }
        }

        #endregion

        #region serialize and deserialize

        public static string Serialize(object o)
        {
            // XmlSerializer writes UTF-8, so strings are decoded and encoded as UTF-8 both ways.
            Encoding encoding = Encoding.UTF8;
            using (MemoryStream ms = new MemoryStream())
            {
                WriteToStream(o, ms);
                // GetBuffer returns the stream's whole internal buffer, which can be longer than
                // what was written, so only ms.Length bytes are decoded.
                return encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        public static string SerializeAsStatement<T>(T o)
        {
            Encoding encoding = Encoding.UTF8;
            using (MemoryStream ms = new MemoryStream())
            {
                WriteToStreamAsStatement(o, ms);
                return encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        public static T Deserialize<T>(string s)
        {
            Encoding encoding = Encoding.UTF8;
            using (MemoryStream ms = new MemoryStream(encoding.GetBytes(s)))
            {
                ms.Seek(0, SeekOrigin.Begin);
                return ReadFromStream<T>(ms);
            }
        }

        #endregion

        #region stream

        public static void WriteToStream(object o, Stream s)
        {
            // A null o throws here at o.GetType() before any XML is written.
            XmlSerializer xs = new XmlSerializer(o.GetType());
            xs.Serialize(s, o);
        }

        public static void WriteToStreamAsStatement<T>(T o, Stream s)
        {
            // With the declared T, an object of a subclass is serialized through T's serializer
            // rather than one built for its own type.
            XmlSerializer xs = new XmlSerializer(typeof(T));
            xs.Serialize(s, o);
        }

        public static T ReadFromStream<T>(Stream s)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            return (T)xs.Deserialize(s);
        }

        #endregion
    }
}
