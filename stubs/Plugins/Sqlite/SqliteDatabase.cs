// Stand-in for SQLiteUnityKit's SqliteDatabase (its DataTable, DataRow and SqliteException are in src/):
// the database lives in the caches folder, copied from StreamingAssets the first time, and is run
// through Microsoft.Data.Sqlite. Integer values come back as int when they fit.
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

public class SqliteDatabase
{
	string connectionString;

	public SqliteDatabase(string dbName)
	{
		string path = Path.Combine(Application.persistentDataPath, dbName);
		string shipped = Path.Combine(Application.streamingAssetsPath, dbName);
		if (!File.Exists(path) && File.Exists(shipped))
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Copy(shipped, path);
		}
		SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
		builder.DataSource = path;
		builder.Pooling = false;
		connectionString = builder.ToString();
	}

	public DataTable ExecuteQuery(string query)
	{
		DataTable table = new DataTable();
		Run(query, delegate(SqliteCommand command)
		{
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				for (int i = 0; i < reader.FieldCount; i++)
					table.Columns.Add(reader.GetName(i));
				while (reader.Read())
				{
					object[] values = new object[reader.FieldCount];
					for (int i = 0; i < values.Length; i++)
					{
						object value = reader.GetValue(i);
						if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
							value = (int)(long)value;
						values[i] = value is DBNull ? null : value;
					}
					table.AddRow(values);
				}
			}
		});
		return table;
	}

	public void ExecuteNonQuery(string query)
	{
		Run(query, delegate(SqliteCommand command) { command.ExecuteNonQuery(); });
	}

	void Run(string query, Action<SqliteCommand> work)
	{
		try
		{
			using (SqliteConnection connection = new SqliteConnection(connectionString))
			{
				connection.Open();
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = query;
					work(command);
				}
			}
		}
		catch (Microsoft.Data.Sqlite.SqliteException e)
		{
			throw new SqliteException(e.Message);
		}
	}
}
