// Stand-in for the GeneXus .NET runtime and SQL Server, which can't be had here: the context of a
// run, its settings file, its data stores and its delimited-file reader and writer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data;
using GeneXus.Data.NTier.ADO;

namespace GeneXus.Configuration
{
	public static class Config
	{
		/// <summary>Set from "\config:FILE"; unset, client.exe.config beside the program is read.</summary>
		public static string ConfigFileName;
	}
}

namespace GeneXus.Data.NTier
{
	public static class DataStoreUtil
	{
		/// <summary>Puts each connection string of the settings file on the context as a data store.</summary>
		public static void LoadDataStores( IGxContext context )
		{
			string file = Config.ConfigFileName ?? Path.Combine(AppContext.BaseDirectory, "client.exe.config");
			foreach (XElement add in XDocument.Load(file).Descendants("connectionStrings").Elements("add"))
			{
				context.DataStores[(string)add.Attribute("name")] = new GxDataStore((string)add.Attribute("connectionString"));
			}
		}
	}
}

namespace GeneXus.Application
{
	public interface IGxContext
	{
		IDictionary<string, IGxDataStore> DataStores { get; }
		short Gx_err { get; set; }
		LocalUtil localUtil { get; }
		FileIO FileIOInstance { get; }
		IGxDataStore GetDataStore( string name );
		void CloseConnections( );
		void SetSubmitInitialConfig( IGxContext other );
		void SetDefaultTheme( string name );
		int FileExists( string path );
	}

	public class GxContext : IGxContext
	{
		public IDictionary<string, IGxDataStore> DataStores { get; } = new Dictionary<string, IGxDataStore>();
		public short Gx_err { get; set; }
		public LocalUtil localUtil { get; } = new LocalUtil();
		public FileIO FileIOInstance { get; } = new FileIO();

		public IGxDataStore GetDataStore( string name ) => DataStores[name];

		public void CloseConnections( )
		{
			foreach (IGxDataStore store in DataStores.Values) store.Close();
		}

		/// <summary>A submitted copy works on the data stores of the context that submitted it.</summary>
		public void SetSubmitInitialConfig( IGxContext other )
		{
			foreach (KeyValuePair<string, IGxDataStore> store in other.DataStores) DataStores[store.Key] = store.Value;
		}

		/// <summary>A theme styles web pages; a command-line program has none.</summary>
		public void SetDefaultTheme( string name )
		{
		}

		public int FileExists( string path ) => File.Exists(path) ? 1 : 0;
	}

	public class LocalUtil
	{
		/// <summary>Day, month, four-digit year and 24-hour time, as "dd/MM/yyyy HH:mm:ss" for the
		/// separators "/", ":" and " ".</summary>
		public string TToC( DateTime dt, int dateLength, int timeLength, int ampm, int dateFormat, string dateSeparator, string timeSeparator, string separator )
		{
			return string.Format("{0:00}{1}{2:00}{1}{3:0000}{4}{5:00}{6}{7:00}{6}{8:00}", dt.Day, dateSeparator, dt.Month, dt.Year, separator, dt.Hour, timeSeparator, dt.Minute, dt.Second);
		}
	}

	/// <summary>Reads one delimited text file and writes another, a line and a field at a time.</summary>
	public class FileIO
	{
		private StreamReader reader;
		private string readDelimiter;
		private string line;
		private int position;
		private StreamWriter writer;

		private static Encoding GetEncoding( string name ) => name == "ANSI" ? Encoding.Latin1 : Encoding.UTF8;

		public int dfropen( string path, int recordLength, string fieldDelimiter, string stringDelimiter, string encoding )
		{
			try
			{
				reader = new StreamReader(path, GetEncoding(encoding));
				readDelimiter = fieldDelimiter;
				return 0;
			}
			catch (Exception)
			{
				reader = null;
				return -1;
			}
		}

		public int dfrnext( )
		{
			line = reader?.ReadLine();
			position = 0;
			return line == null ? 1 : 0;
		}

		/// <summary>The next field of the line, up to the field delimiter, at most length characters.</summary>
		public int dfrgtxt( out string text, int length )
		{
			int end = line.IndexOf(readDelimiter, position, StringComparison.Ordinal);
			if (end < 0) end = line.Length;
			text = line.Substring(position, Math.Min(end - position, length));
			position = Math.Min(end + readDelimiter.Length, line.Length);
			return 0;
		}

		public int dfrclose( )
		{
			reader?.Dispose();
			reader = null;
			return 0;
		}

		/// <summary>Opens the file for writing; append 1 adds to its end. A file not there is created.
		/// Every line written here is one field, so no delimiter is needed.</summary>
		public int dfwopen( string path, string fieldDelimiter, string stringDelimiter, int append, string encoding )
		{
			try
			{
				writer = new StreamWriter(path, append == 1, GetEncoding(encoding));
				return 0;
			}
			catch (Exception)
			{
				writer = null;
				return -1;
			}
		}

		/// <summary>Writes the text; length 0 writes all of it.</summary>
		public int dfwptxt( string text, int length )
		{
			if (writer == null) return -1;
			writer.Write(length > 0 && text.Length > length ? text.Substring(0, length) : text);
			return 0;
		}

		public int dfwnext( )
		{
			if (writer == null) return -1;
			writer.WriteLine();
			return 0;
		}

		public int dfwclose( )
		{
			writer?.Dispose();
			writer = null;
			return 0;
		}
	}
}
