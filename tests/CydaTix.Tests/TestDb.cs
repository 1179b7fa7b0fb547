/*
 * Builds throwaway SQLite database files for the tests and reads them back. Create runs
 * schema.sql, sample.sql and the caller's rows in one batch, so those rows can update or delete
 * sample rows. Execute and Rows each open their own unpooled connection, which releases the file
 * when the using block ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CydaTix;
using Microsoft.Data.Sqlite;

namespace CydaTix.Tests
{
	// A fresh database file from src/schema.sql, the example's product and report R1, and a test's own rows.
	static class TestDb
	{
		public static string Create(string rows)
		{
			// A GUID in the name keeps every call's file separate.
			string file = Path.Combine(Path.GetTempPath(), "cydatix-" + Guid.NewGuid().ToString("N") + ".db");
			Execute(file, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"))
				+ File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.sql")) + rows);
			return file;
		}

		public static CSumJet Connect(string file)
		{
			CSumJet jet = new CSumJet();
			// Throws rather than return an unconnected CSumJet.
			if (jet.ConnectToDb("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file) != 1)
			{
				throw new InvalidOperationException("ConnectToDb failed");
			}
			return jet;
		}

		public static void Execute(string file, string sql)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
			{
				connection.Open();
				SqliteCommand command = connection.CreateCommand();
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
		}

		// Each row as its values joined by '|', NULL as "".
		public static List<string> Rows(string file, string sql)
		{
			List<string> rows = new List<string>();
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
			{
				connection.Open();
				SqliteCommand command = connection.CreateCommand();
				command.CommandText = sql;
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						string[] values = new string[reader.FieldCount];
						for (int i = 0; i < values.Length; i++)
						{
							// Invariant culture keeps the decimal point as '.', so 7.3 compares as
							// "7.3"; NULL becomes "".
							values[i] = Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
						}
						rows.Add(string.Join("|", values));
					}
				}
			}
			return rows;
		}
	}
}
