/*
 * Reads and writes objects as XML with XmlSerializer; Load needs the target type and throws
 * FileNotFoundException when the file is absent, while Save overwrites any existing file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Configuration
{
public class ConfigHelper
{

	public static object Load(string xmlfile, Type datatype)
	{

		object returnObject = null;
		XmlSerializer xser = new XmlSerializer(datatype);
		if (File.Exists(xmlfile))
		{
			XmlTextReader xtr = 
				new XmlTextReader(xmlfile);
			// With no resolver, the reader does not fetch external DTDs or entities that the file
			// refers to.
			xtr.XmlResolver = null;
			try
			{
				returnObject= xser.Deserialize(xtr);
			}
			finally
			{
				xtr.Close();
			}
		}
		else
			throw new FileNotFoundException(xmlfile);
		return returnObject;
	}

	public static void Save(string xmlfile, object data)
	{
		XmlSerializer xser = 
			new XmlSerializer(data.GetType());
		XmlTextWriter xtw = new XmlTextWriter(xmlfile,System.Text.Encoding.UTF8);
		xtw.Formatting = System.Xml.Formatting.Indented;
		// The serializer is built from the runtime type of data, so Load must be given that same
		// type to read the file back.
		xser.Serialize(xtw, data);
		xtw.Close();
	}

	public ConfigHelper()
	{
	}
}
}
