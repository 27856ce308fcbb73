// Stand-in for the GeneXus .NET runtime and SQL Server, which can't be had here: data stores and
// cursors, with SQLite doing the database work.
using System;
using GeneXus.Application;
using GeneXus.Data;
using Microsoft.Data.Sqlite;

namespace GeneXus.Data
{
	public interface IGxDataStore
	{
		SqliteConnection Connection { get; }
		void Close( );
	}
}

namespace GeneXus.Data.NTier.ADO
{
	/// <summary>A connection that opens on first use.</summary>
	public class GxDataStore : IGxDataStore
	{
		private readonly string connectionString;
		private SqliteConnection connection;

		public GxDataStore( string connectionString )
		{
			this.connectionString = connectionString;
		}

		public SqliteConnection Connection
		{
			get
			{
				if (connection == null)
				{
					connection = new SqliteConnection(connectionString);
					connection.Open();
				}
				return connection;
			}
		}

		public void Close( )
		{
			connection?.Dispose();
			connection = null;
		}
	}
}

namespace GeneXus.Data.NTier
{
	[Flags]
	public enum GxErrorMask
	{
		GX_NOMASK = 0,
		GX_MASKLOOPLOCK = 1
	}

	public interface IFieldGetter
	{
		long getLong( int n );
		string getVarchar( int n );
	}

	public interface IFieldSetter
	{
		void SetParameter( int n, long value );
		void SetParameter( int n, string value );
	}

	public interface IDataStoreHelper
	{
		ICursor[] getCursors( );
		void getResults( int cursor, IFieldGetter rslt, Object[] buf );
		void setParameters( int cursor, IFieldSetter stmt, Object[] parms );
	}

	public abstract class DataStoreHelperBase
	{
	}

	public interface IDataStoreProvider
	{
		void execute( int cursor, Object[] parms );
		void readNext( int cursor );
		int getStatus( int cursor );
		void close( int cursor );
	}

	/// <summary>Keeps the name, the SQL and the parameters ({name, type, length, decimals}) of a cursor.</summary>
	public class CursorDef
	{
		public readonly string Name;
		public readonly string Sql;
		public readonly Object[] Parameters;

		/// <summary>
		/// The fetch size, timeout, error mask and other flags are taken and dropped, so nothing in
		/// this stub acts on them, unlike the GeneXus runtime, whose cursors use them when they
		/// run.
		/// </summary>
		public CursorDef( string name, string sql, bool generic, GxErrorMask errorMask, bool hasNested, IDataStoreHelper parent, Object[] parameters, int fetchSize, int timeout, bool blobs, bool forFirst )
		{
			Name = name;
			Sql = sql;
			Parameters = parameters;
		}
	}

	public interface ICursor
	{
		CursorDef Definition { get; }
	}

	public abstract class Cursor : ICursor
	{
		public CursorDef Definition { get; }
		internal SqliteDataReader reader;
		internal int status;

		protected Cursor( CursorDef def )
		{
			Definition = def;
		}
	}

	public class ForEachCursor : Cursor
	{
		public ForEachCursor( CursorDef def ) : base(def)
		{
		}
	}

	/// <summary>Binds a command's parameters by ordinal and reads a row's columns, both from 1.</summary>
	internal class SqliteFields : IFieldGetter, IFieldSetter
	{
		private readonly SqliteCommand command;
		private readonly SqliteDataReader reader;

		internal SqliteFields( SqliteCommand command, SqliteDataReader reader )
		{
			this.command = command;
			this.reader = reader;
		}

		public long getLong( int n ) => Convert.ToInt64(reader.GetValue(n - 1));
		public string getVarchar( int n ) => Convert.ToString(reader.GetValue(n - 1));
		public void SetParameter( int n, long value ) => command.Parameters[n - 1].Value = value;
		public void SetParameter( int n, string value ) => command.Parameters[n - 1].Value = value;
	}

	/// <summary>Runs a helper's cursors on the context's Default data store, a row at a time.</summary>
	public class DataStoreProvider : IDataStoreProvider
	{
		private readonly IGxContext context;
		private readonly IDataStoreHelper helper;
		private readonly Object[][] buffers;
		private readonly ICursor[] cursors;

		public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
		{
			this.context = context;
			this.helper = helper;
			this.buffers = buffers;
			cursors = helper.getCursors();
		}

		public void execute( int cursor, Object[] parms )
		{
			close(cursor);
			CursorDef def = cursors[cursor].Definition;
			SqliteCommand command = context.GetDataStore("Default").Connection.CreateCommand();
			// SQLite reads the [names] and @parameters as they are, but has no table hints.
			command.CommandText = def.Sql.Replace(" WITH (NOLOCK)", "");
			foreach (Object[] parameter in def.Parameters) command.Parameters.Add(new SqliteParameter((string)parameter[0], DBNull.Value));
			helper.setParameters(cursor, new SqliteFields(command, null), parms);
			((Cursor)cursors[cursor]).reader = command.ExecuteReader();
			readNext(cursor);
		}

		public void readNext( int cursor )
		{
			Cursor current = (Cursor)cursors[cursor];
			current.status = current.reader.Read() ? 0 : 101;
			if (current.status == 0) helper.getResults(cursor, new SqliteFields(null, current.reader), buffers[cursor]);
		}

		public int getStatus( int cursor ) => ((Cursor)cursors[cursor]).status;

		public void close( int cursor )
		{
			Cursor current = (Cursor)cursors[cursor];
			current.reader?.Dispose();
			current.reader = null;
		}
	}
}
