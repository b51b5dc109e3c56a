/*
 * Static helpers that write objects to XML files and read them back with an XmlSerializer, which
 * is built anew for the type on each call. Loaders accept a path, a stream, a StreamReader with a
 * chosen encoding, or a string. LoadPropertyFromFile rethrows any read failure as an exception
 * that names the file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace MiraTix.CALTETIA.Common
{
	public static class utils
	{
		public static void SaveXml<T>(string fileName, T objectToSave)
		{
			// FileMode.Create truncates and replaces any existing file at this path.
			using (var fs = new FileStream(fileName, FileMode.Create))
			{
				var serializer = new XmlSerializer(typeof(T));
				serializer.Serialize(fs, objectToSave);
				fs.Flush();
				fs.Close();
			}
		}

		public static void SaveXml<T>(string fileName, T objectToSave, Encoding encoding)
		{
			var serializer = new XmlSerializer(typeof(T));
			using (var msOut = new MemoryStream())
			{
				var xmlTextWriter = new XmlTextWriter(msOut, encoding);
				serializer.Serialize(xmlTextWriter, objectToSave);
				// GetBuffer can return more bytes than were written, so only msOut.Length bytes go
				// to the file.
				var fileContent = msOut.GetBuffer();

				using (var fs = new FileStream(fileName, FileMode.Create))
				{
					fs.Write(fileContent, 0, (int)msOut.Length);
				}
			}
		}

		public static T LoadXml<T>(string fileName) where T : class, new()
		{
			var objectToLoad = default(T);
			var serializer = new XmlSerializer(typeof(T));
			using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				// An empty file returns null instead of failing in the deserializer.
				if (fs.Length > 0)
				{
					objectToLoad = (T)serializer.Deserialize(fs);
				}
				fs.Close();
			}
			return objectToLoad;
		}

		public static T LoadXml<T>(Stream stream) where T : class, new()
		{
			var objectToLoad = default(T);
			var serializer = new XmlSerializer(typeof(T));
			// The using disposes the caller's stream. A null stream returns null.
			using (stream)
			{
				if (stream != null)
				{
					// Rewinding means the whole stream is read whatever its current position, so
					// the stream must be seekable.
					stream.Position = 0;
					objectToLoad = (T)serializer.Deserialize(stream);
				}
				if (stream != null) stream.Close();
			}
			return objectToLoad;
		}

		public static T LoadXml<T>(string fileName, Encoding encoding) where T : class, new()
		{
			// Passing true lets a byte-order mark in the file override the given encoding.
			using (var reader = new StreamReader(fileName, encoding, true))
			{
				return LoadXml<T>(reader);
			}
		}

		/// <summary>
		/// This overload leaves the reader open, so its owner must dispose it.
		/// </summary>
		public static T LoadXml<T>(StreamReader streamReader) where T : class, new()
		{
			var serializer = new XmlSerializer(typeof(T));
			return (T)serializer.Deserialize(streamReader);
		}

		public static T LoadXmlFromString<T>(string xmlContent) where T : class, new()
		{
			var serializer = new XmlSerializer(typeof(T));

			using (var stringReader = new StringReader(xmlContent))
			{
				return (T)serializer.Deserialize(stringReader);
			}
		}

		public static Property LoadPropertyFromFile(string filename)
		{
			var fileInfo = new FileInfo(filename);

			Property property;

			TextReader textReader = null;
			try
			{
				var serializer = new XmlSerializer(typeof(Property));
				// FullName resolves a relative path against the current directory.
				textReader = new StreamReader(fileInfo.FullName);

				property = (Property) serializer.Deserialize(textReader);
				textReader.Close();
			}
			catch (Exception ex)
			{
				if (textReader != null) textReader.Close();
				// Only the caught exception's message is carried into the new one, so its type and
				// stack trace are lost.
				throw new Exception(
					string.Format("An error occured while attempting to read the file '{0}'.\nThe file format May be invalid or corrupt.\nDetailed Message:\n{1}",
				              fileInfo, ex.Message));
			}
			finally
			{
				if (textReader != null) textReader.Close();
			}
			return property;
		}
	}
}
