// Stand-in for the Jet OLE DB provider (System.Data.OleDb over Microsoft.JET.OLEDB.4.0), which
// this machine does not have. Only the members that LocalTermbaseUpdate calls; the SQL is handed on to
// SQLite through Mono.Data.Sqlite, so the MTMaster "database" here is an SQLite file.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// A connection to the database file named by the "data source" of an OLE DB connection string.
	/// </summary>
	public class OleDbConnection : IDisposable
	{
		private readonly string _DataSource;

		internal SqliteConnection Connection { get; private set; }

		/// <summary>
		/// Takes a connection string such as "Provider=...;data source=C:\MTMaster.mdb".
		/// </summary>
		public OleDbConnection(string connectionString)
		{
			foreach (string part in connectionString.Split(';'))
			{
				int equals = part.IndexOf('=');
				if (equals > 0 && part.Substring(0, equals).Trim().Equals("data source", StringComparison.OrdinalIgnoreCase))
					_DataSource = part.Substring(equals + 1).Trim();
			}
		}

		/// <summary>
		/// Opens the file; like Jet, fails when it does not exist rather than creating it.
		/// </summary>
		public void Open()
		{
			if (!File.Exists(_DataSource))
				throw new FileNotFoundException("Could not find file '" + _DataSource + "'.", _DataSource);
			Connection = new SqliteConnection("Data Source=" + _DataSource + ";Read Only=True");
			Connection.Open();
		}

		/// <summary>
		/// Closes the file.
		/// </summary>
		public void Close()
		{
			if (Connection != null)
				Connection.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}

	/// <summary>
	/// An SQL statement run on an open connection.
	/// </summary>
	public class OleDbCommand
	{
		public OleDbConnection Connection { get; set; }

		public string CommandText { get; set; }

		/// <summary>
		/// Runs the statement and returns its rows.
		/// </summary>
		public OleDbDataReader ExecuteReader()
		{
			SqliteCommand command = Connection.Connection.CreateCommand();
			command.CommandText = CommandText;
			return new OleDbDataReader(command.ExecuteReader());
		}
	}

	/// <summary>
	/// Forward-only reader over the rows of a query.
	/// </summary>
	public class OleDbDataReader : IDisposable
	{
		private readonly SqliteDataReader _Reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			_Reader = reader;
		}

		public bool Read()
		{
			return _Reader.Read();
		}

		public string GetString(int ordinal)
		{
			return _Reader.GetString(ordinal);
		}

		public bool IsDBNull(int ordinal)
		{
			return _Reader.IsDBNull(ordinal);
		}

		public void Close()
		{
			_Reader.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
