/*
 * Static helpers for serializing objects to XML and back through files or streams, converting
 * string lists to and from a pipe-joined string, and reading file bytes. Two obsolete wrappers
 * forward to BytesFromFile and IOWrapper.SafeFileDelete.
 */
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;

namespace TorvoVan
{
    public static class Utils
    {
        public static string ConvertListOfStringToXMLSafeString(List<string> pList)
        {
            string retList = string.Empty;

            if (pList == null)
            {
                return retList;
            }

            foreach (string str in pList)
            {
                // Every item is followed by a pipe, so ["a","b"] becomes "a|b|" and an empty or
                // null list gives an empty string. Items that contain a pipe cannot be told apart
                // when read back.
                retList += str + "|";
            }

            return retList;
        }

        public static List<string> ConvertXMLSafeStringToListOfString(string pXMLString)
        {
            // RemoveEmptyEntries drops the trailing empty piece and any empty items, so "a||b|"
            // gives ["a","b"]; a null argument throws.
            string[] arrStr = pXMLString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> retList = new List<string>();

            if (arrStr != null && arrStr.Length > 0)
            {
                retList.AddRange(arrStr);
            }

            return retList;
        }

        [Obsolete("Use BytesFromFile")]
        public static byte[] FileToByteArray(string path)
        {
            return BytesFromFile(path);
        }

        public static byte[] BytesFromFile(string path)
        {
            return File.ReadAllBytes(path);
        }

        [Obsolete("use IOWrapper.SafeFileDelete")]
        public static bool SafeFileDelete(string filePath)
        {
            return IOWrapper.SafeFileDelete(filePath);
        }

        public static void SaveXml<T>(string fileName, T objectToSave)
        {
            // FileMode.Create replaces any existing file with the serialized output.
            using (FileStream fStream = new FileStream(fileName, FileMode.Create))
            {
                if (fStream != null)
                {
                    XmlSerializer xmlSer = new XmlSerializer(typeof(T));
                    xmlSer.Serialize(fStream, objectToSave);
                    fStream.Flush();
                    fStream.Close();
                }
            }
        }

        public static void SaveXml<T>(string fileName, T objectToSave, Encoding encoding)
        {
            XmlSerializer xmlSer = new XmlSerializer(typeof(T));

            // The XML is first built in memory with the requested encoding, so the file is created
            // only after serialization has succeeded.
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter xmlWriter = new XmlTextWriter(stream, encoding);
                xmlSer.Serialize(xmlWriter, objectToSave);

                byte[] byteStream = stream.ToArray();
                using (FileStream fStream = new FileStream(fileName, FileMode.Create))
                {
                    if (fStream != null)
                    {
                        fStream.Write(byteStream, 0, byteStream.Length);
                    }
                }
            }
        }

        public static T LoadXml<T>(string fileName)
            where T : class, new()
        {
            T obj = null;

            XmlSerializer xmlSer = new XmlSerializer(typeof(T));

            using (FileStream fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                if (fStream != null)
                {
                    // An empty file returns null instead of producing a deserialization error.
                    if (fStream.Length > 0)
                    {
                        obj = xmlSer.Deserialize(fStream) as T;
                    }

                    fStream.Close();
                }
            }

            return obj;
        }

        public static T LoadXml<T>(Stream stream)
            where T : class, new()
        {
            T obj = null;

            XmlSerializer xmlSer = new XmlSerializer(typeof(T));

            // This overload disposes the caller's stream and rewinds it to position 0 first, so
            // the stream must be seekable.
            using (stream)
            {
                if (stream != null)
                {
                    stream.Position = 0;
                    obj = xmlSer.Deserialize(stream) as T;

                    stream.Close();
                }
            }

            return obj;
        }

        public static T LoadXml<T>(string fileName, Encoding encoding)
            where T : class, new()
        {
            // Byte order marks in the file take precedence over the given encoding. The
            // StreamReader overload below does the parsing, and this using disposes the reader.
            using (StreamReader xmlStream = new StreamReader(fileName, encoding, true))
            {
                return LoadXml<T>(xmlStream);
            }
        }

        public static T LoadXml<T>(StreamReader streamReader)
            where T : class, new()
        {
            XmlSerializer xmlSer = new XmlSerializer(typeof(T));

            // The reader is not disposed here; ownership stays with the caller.
            return xmlSer.Deserialize(streamReader) as T;
        }
    }
}
