// Replacement for SQLiteUnityKit's SqliteDatabase, handing on to Mono.Data.Sqlite (Mono's library,
// which needs the native libsqlite3). Each call opens the database file (creating the file, not its
// folder), runs one statement with the optional values bound to its ? placeholders in order, and
// closes it again. Errors are the library's own exceptions (Mono.Data.Sqlite.SqliteException).
using System;
using Mono.Data.Sqlite;

public class SqliteDatabase
{
	private string connectionString;

	public SqliteDatabase(string dbPath)
	{
		connectionString = "Data Source=" + dbPath + ";Version=3";
		// Opening once here creates the file when it is missing.
		using (SqliteConnection connection = new SqliteConnection(connectionString)) {
			connection.Open();
		}
	}

	/// <summary>
	/// Returns the first result set: Columns holds the column names in order and Rows one DataRow per
	/// row. A statement without a result (DDL) gives an empty table.
	/// </summary>
	public DataTable ExecuteQuery(string query, params object[] args)
	{
		DataTable table = new DataTable();
		using (SqliteConnection connection = new SqliteConnection(connectionString)) {
			connection.Open();
			using (SqliteCommand command = CreateCommand(connection, query, args))
			using (SqliteDataReader reader = command.ExecuteReader()) {
				for (int i = 0; i < reader.FieldCount; i++)
					table.Columns.Add(reader.GetName(i));
				while (reader.Read()) {
					object[] values = new object[reader.FieldCount];
					for (int i = 0; i < reader.FieldCount; i++)
						values[i] = ReadCell(reader, i);
					table.AddRow(values);
				}
			}
		}
		return table;
	}

	public void ExecuteNonQuery(string query, params object[] args)
	{
		using (SqliteConnection connection = new SqliteConnection(connectionString)) {
			connection.Open();
			using (SqliteCommand command = CreateCommand(connection, query, args)) {
				command.ExecuteNonQuery();
			}
		}
	}

	private static SqliteCommand CreateCommand(SqliteConnection connection, string query, object[] args)
	{
		SqliteCommand command = connection.CreateCommand();
		command.CommandText = query;
		if (args != null) {
			foreach (object arg in args) {
				SqliteParameter parameter = command.CreateParameter();
				parameter.Value = arg ?? DBNull.Value;
				command.Parameters.Add(parameter);
			}
		}
		return command;
	}

	/// <summary>
	/// Gives the cell as it is stored: integer as long, real as double, text as string, NULL as null.
	/// GetValue would convert it to the column's declared type (int to Int32, which overflows; real to
	/// Single), so the typed getters are used instead: each refuses, with InvalidCastException, a value
	/// stored as another kind.
	/// </summary>
	private static object ReadCell(SqliteDataReader reader, int i)
	{
		if (reader.IsDBNull(i))
			return null;
		// A column whose declared type gives SQLite's text affinity keeps every value as text.
		string declared = reader.GetDataTypeName(i).ToUpperInvariant();
		bool textColumn = !declared.Contains("INT") &&
			(declared.Contains("CHAR") || declared.Contains("CLOB") || declared.Contains("TEXT"));
		if (!textColumn) {
			try {
				return reader.GetInt64(i);
			} catch (InvalidCastException) {
			}
			try {
				return reader.GetDouble(i);
			} catch (InvalidCastException) {
			}
		}
		return reader.GetString(i);
	}
}
