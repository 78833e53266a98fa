/*
 * TxtFile wraps whole-file text reading, overwriting and line appending. BinFile saves and loads a
 * single object graph with BinaryFormatter, and the same type has to be expected on reading.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Configuration
{
	/// <summary>
	/// 文本文档的读写操作类
	/// </summary>
	public class TxtFile
	{
		/// <summary>
		/// 输入文本文档文件名，返回文本文档内容
		/// </summary>
		public static string Read(string file)
		{
			// OpenText decodes as UTF-8 and returns the whole content in one string.
			StreamReader sr = File.OpenText(file);
			string s = sr.ReadToEnd();
			sr.Close();
			return s;
		}
		/// <summary>
		/// 输入文本文档文件名，将文本内容写入文档。
		/// </summary>
		public static void Write(string file, string text)
		{
			// CreateText creates the file or truncates an existing one, so earlier content is
			// lost.
			StreamWriter sw = File.CreateText(file);
			sw.Write(text);
			sw.Close();
		}

		public static void Append(string file, string text)
		{
			StreamWriter sw = File.AppendText(file);
			// AppendText creates the file if absent; WriteLine adds a line terminator after the
			// text.
			sw.WriteLine(text);
			sw.Close();
		}

	}

	/// <summary>
	/// 二进制文件读写操作
	/// </summary>
	public class BinFile
	{
		public static object Read(string datafile)
		{
			if( File.Exists(datafile))
			{
				IFormatter bf = new BinaryFormatter();

				Stream fs = new FileStream(datafile,
					FileMode.Open,FileAccess.Read,FileShare.Read);
				// A file of zero or one byte is treated as holding nothing and yields null instead
				// of a deserialization error.
				if( fs == null || fs.Length <= 1)
				{
					fs.Close();
					return null;
				}
				else
				{
					try
					{
						return bf.Deserialize(fs);
					}
					finally
					{
						fs.Close();
					}
				}
			}
			else
				throw new FileNotFoundException(datafile);
		}

		public static void Write(string datafile, object obj)
		{
			IFormatter bf = new BinaryFormatter();
			// FileMode.Create truncates an existing file, and FileShare.None blocks other opens
			// until Close.
			Stream fs = new FileStream(datafile,
				FileMode.Create,FileAccess.Write,FileShare.None);

			try
			{
				// Every type reachable from obj must be marked Serializable, as GameConfig, Map
				// and MapCollection are.
				bf.Serialize(fs, obj);
			}
			finally
			{
				fs.Close();
			}
		}

	}
}
