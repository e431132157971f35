using Microsoft.Data.Sqlite;

namespace Shared.Storage.Sqlite
{
	/// <summary>
	/// Connections are not pooled, so a database file is free to be moved or replaced as soon as
	/// its connection is closed.
	/// </summary>
	public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
	{
		public string Create(string databasePath, string password)
		{
			var builder = new SqliteConnectionStringBuilder
			{
				DataSource = databasePath,
				Pooling = false
			};
			if (!string.IsNullOrEmpty(password))
			{
				builder.Password = password;
			}

			return builder.ToString();
		}
	}
}
