// Stand-in for Jet's OLE DB provider (System.Data.OleDb), which exists only on Windows. It keeps the
// members that the library calls and hands the SQL on to SQLite through Microsoft.Data.Sqlite.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal SqliteConnection Connection;
		public string ConnectionString { get; set; } = "";

		// Opens the existing file named by Data Source; throws when there is none, as Jet does.
		public void Open()
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = ConnectionString;
			string file = builder.TryGetValue("Data Source", out object value) ? value.ToString() : "";
			if (!File.Exists(file))
			{
				throw new InvalidOperationException("Could not find file '" + file + "'.");
			}
			SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
			sqlite.DataSource = file;
			sqlite.Mode = SqliteOpenMode.ReadWrite;
			sqlite.Pooling = false;
			Connection = new SqliteConnection(sqlite.ToString());
			Connection.Open();
		}

		public void Close()
		{
			if (Connection != null)
			{
				Connection.Close();
			}
		}

		public OleDbCommand CreateCommand()
		{
			OleDbCommand command = new OleDbCommand();
			command.Connection = this;
			return command;
		}
	}

	public class OleDbCommand
	{
		// Jet widens a text column this way; a SQLite column already holds text of any length.
		static readonly Regex AlterColumn = new Regex(@"^\s*ALTER\s+TABLE\s+\S+\s+ALTER\s+COLUMN\s", RegexOptions.IgnoreCase);

		internal OleDbConnection Connection;
		public string CommandText { get; set; } = "";
		public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

		public int ExecuteNonQuery()
		{
			if (AlterColumn.IsMatch(CommandText))
			{
				return 0;
			}
			using (SqliteCommand command = Prepare())
			{
				return command.ExecuteNonQuery();
			}
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(Prepare().ExecuteReader());
		}

		// Binds each ? outside quoted literals and [names] to the parameters in the order they were added.
		internal SqliteCommand Prepare()
		{
			SqliteCommand command = Connection.Connection.CreateCommand();
			StringBuilder sql = new StringBuilder();
			char closing = '\0';
			foreach (char c in CommandText)
			{
				if (closing != '\0')
				{
					if (c == closing) closing = '\0';
				}
				else if (c == '\'' || c == '"')
				{
					closing = c;
				}
				else if (c == '[')
				{
					closing = ']';
				}
				else if (c == '?')
				{
					string name = "$p" + command.Parameters.Count;
					command.Parameters.AddWithValue(name, Parameters.Items[command.Parameters.Count].Value ?? DBNull.Value);
					sql.Append(name);
					continue;
				}
				sql.Append(c);
			}
			command.CommandText = sql.ToString();
			return command;
		}
	}

	// Jet binds parameters by position, so the name goes unused.
	public class OleDbParameter
	{
		public object Value;

		public OleDbParameter(string name, object value)
		{
			Value = value;
		}
	}

	public class OleDbParameterCollection
	{
		internal List<OleDbParameter> Items = new List<OleDbParameter>();

		public OleDbParameter Add(OleDbParameter parameter)
		{
			Items.Add(parameter);
			return parameter;
		}

		public OleDbParameter AddWithValue(string name, object value)
		{
			return Add(new OleDbParameter(name, value));
		}

		public void Clear()
		{
			Items.Clear();
		}
	}

	public class OleDbDataReader
	{
		readonly SqliteDataReader reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public void Close()
		{
			reader.Dispose();
		}

		public bool IsDBNull(int ordinal)
		{
			return reader.IsDBNull(ordinal);
		}

		// Names match regardless of case; NULL reads as DBNull.
		public object this[string name]
		{
			get
			{
				for (int i = 0; i < reader.FieldCount; i++)
				{
					if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
					{
						return reader.GetValue(i);
					}
				}
				throw new IndexOutOfRangeException(name);
			}
		}

		public string GetString(int ordinal)
		{
			return reader.GetString(ordinal);
		}

		public int GetInt32(int ordinal)
		{
			return reader.GetInt32(ordinal);
		}
	}

	public class OleDbDataAdapter
	{
		public OleDbCommand SelectCommand { get; set; }

		// Creates the table when it is missing and appends the rows; a new column takes the type of
		// the values that come back (double when integers and reals mix, string otherwise).
		public int Fill(DataSet dataSet, string srcTable)
		{
			DataTable table = dataSet.Tables.Contains(srcTable) ? dataSet.Tables[srcTable] : dataSet.Tables.Add(srcTable);
			List<object[]> rows = new List<object[]>();
			using (SqliteCommand command = SelectCommand.Prepare())
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					object[] values = new object[reader.FieldCount];
					reader.GetValues(values);
					rows.Add(values);
				}
				DataColumn[] columns = new DataColumn[reader.FieldCount];
				for (int i = 0; i < columns.Length; i++)
				{
					string name = reader.GetName(i);
					columns[i] = table.Columns.Contains(name) ? table.Columns[name] : table.Columns.Add(name, ColumnType(rows, i));
				}
				foreach (object[] values in rows)
				{
					DataRow row = table.NewRow();
					for (int i = 0; i < columns.Length; i++)
					{
						row[columns[i]] = values[i];
					}
					table.Rows.Add(row);
				}
			}
			return rows.Count;
		}

		static Type ColumnType(List<object[]> rows, int ordinal)
		{
			Type type = null;
			foreach (object[] values in rows)
			{
				if (values[ordinal] is DBNull) continue;
				Type next = values[ordinal].GetType();
				if (type == null || type == next)
				{
					type = next;
				}
				else if ((type == typeof(long) || type == typeof(double)) && (next == typeof(long) || next == typeof(double)))
				{
					type = typeof(double);
				}
				else
				{
					return typeof(string);
				}
			}
			return type ?? typeof(string);
		}
	}
}
