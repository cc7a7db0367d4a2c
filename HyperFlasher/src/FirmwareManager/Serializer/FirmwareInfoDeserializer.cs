/*
 * Reads a FirmwareInfo from the XML file at the given path using XmlSerializer, and returns null
 * when no file exists there, so callers must handle a null result.
 */
using System.IO;
using System.Xml.Serialization;
using HyperFlasher.FirmwareManager.Model;

namespace HyperFlasher.FirmwareManager.Serializer
{
	internal class FirmwareInfoDeserializer
	{
		public FirmwareInfo Deserialize(string path)
		{
			if (File.Exists(path))
			{
				using (var reader = new StreamReader(path))
				{
					var xmlSerializer = new XmlSerializer(typeof(FirmwareInfo));
					return xmlSerializer.Deserialize(reader) as FirmwareInfo;
				}
			}
			else
			{
				return null;
			}
		}
	}
}
