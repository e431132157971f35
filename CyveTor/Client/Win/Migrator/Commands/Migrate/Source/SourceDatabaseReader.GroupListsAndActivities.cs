/*
 * Reads group lists and activities through a database connection as lazily enumerated sequences,
 * so no query runs until a caller starts enumerating. ReadGroupLists first loads the membership
 * rows for the given ids into a dictionary keyed by group id. It then streams the group rows and
 * attaches each group's member ids. ReadActivities streams the rows for one filter id and closes a
 * scope object once the first row arrives. Both methods check the cancellation token before
 * querying and again for each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		public IEnumerable<SourceGroupList> ReadGroupLists(CancellationToken cancellationToken, int[] ids)
		{
			string membersQuery = MessageFormatter.Format(StringResources.Get(11679),
				string.Join(StringResources.Get(15166), ids), StringResources.Get(11284));
			cancellationToken.ThrowIfCancellationRequested();

			using (DisposableFactory.Create(StringResources.Get(11723), null))
			using (var sqlCeConnection = ConnectionFactory.Open(this, cancellationToken))
			{
				// Memberships are loaded in full before the group rows are read, so each group row
				// can get its member ids from this dictionary without another query.
				Dictionary<int, int[]> memberIdsPerGroup = CommandFactory.ExecuteRows(sqlCeConnection, membersQuery)
					.Select(ColumnSelectors.Instance.ReadMembership)
					.GroupBy(ColumnSelectors.Instance.GroupIdOf)
					.ToDictionary(ColumnSelectors.Instance.KeyOf, ColumnSelectors.Instance.MemberIdsOf);

				cancellationToken.ThrowIfCancellationRequested();
				string groupsQuery = MessageFormatter.Format(StringResources.Get(10806),
					string.Join(StringResources.Get(15166), ids), StringResources.Get(11284));

				foreach (object[] row in CommandFactory.ExecuteRows(sqlCeConnection, groupsQuery))
				{
					cancellationToken.ThrowIfCancellationRequested();
					// The group id in the first column is read again here as the key into the
					// membership dictionary.
					yield return new SourceGroupList(ColumnReader.ReadInt(row[0]),
						DateValueReader.Read(row[1]),
						DateColumnReader.Read(row[2]),
						MemberIdLookup.Get(memberIdsPerGroup, ColumnReader.ReadInt(row[0])));
				}
			}
		}

		public IEnumerable<SourceActivity> ReadActivities(CancellationToken cancellationToken, int filterId)
		{
			cancellationToken.ThrowIfCancellationRequested();
			string query = QueryText.Concat(StringResources.Get(10821),
				TextFormatter.Format(StringResources.Get(10957), filterId));

			using (var sqlCeConnection = ConnectionFactory.Open(this, cancellationToken))
			{
				// The scope is created before the query runs and is disposed when the first row
				// arrives, so it covers the wait for that row. The finally block disposes it if no
				// row comes or if enumeration stops early.
				IDisposable firstRowScope = DisposableFactory.Create(StringResources.Get(10851), null);
				try
				{
					foreach (object[] row in CommandFactory.ExecuteRows(sqlCeConnection, query))
					{
						firstRowScope?.Dispose();
						// Clearing the reference after disposal keeps the finally block from
						// disposing the scope a second time.
						firstRowScope = null;

						cancellationToken.ThrowIfCancellationRequested();
						yield return new SourceActivity(ColumnReader.ReadInt(row[0]),
							NullableReader.Read(row[1], null),
							DateColumnReader.Read(row[2]),
							DateColumnReader.Read(row[StateCodec.Decode(6)]),
							ValuePair.Create(ValueReader.Read(row[StateCodec.Decode(15)]),
								ValueReader.Read(row[StateCodec.Decode(14)])),
							ValuePair.Create(ValueReader.Read(row[StateCodec.Decode(16)]),
								ValueReader.Read(row[StateCodec.Decode(12)])),
							NullableReader.Read(row[StateCodec.Decode(34)], null));
					}
				}
				finally
				{
					firstRowScope?.Dispose();
				}
			}
		}
	}
}
