/*
 * Declares a DocumentDatabase subtype that adds no members, passing the SQL provider, document
 * database and connection info straight to its base.
 */
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Databases.Sql.Timelines
{
	public class TimelineDocumentDatabase : DocumentDatabase
	{
		public TimelineDocumentDatabase(ISqlDatabaseProvider databaseProvider, SqlDocumentDatabase documentDatabase, SqlConnectionInfo connectionInfo)
			: base(databaseProvider, documentDatabase, connectionInfo)
		{
		}
	}
}
