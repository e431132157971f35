/*
 * Streams migration source records out of a SQL Server Compact database, with one table or join
 * per method. Each method is an iterator, so its body does not run until the first MoveNext; that
 * body opens its own connection through CreateConnection, does any cancellation check and starts
 * the query. The connection and the reader enumerator stay open until enumeration ends or the
 * caller disposes the enumerator. The two instance readers deserialize the JsonData column into a
 * document and then set its Id from the row's Id column. The shortcut reader builds each object
 * from the joined columns and deserializes only its JsonData part.
 */
using System;
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.DataLimitTimelineSyncState;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.FileSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.GitIssue;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.GitIssueCache;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.JiraIssue;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.LogFile;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.MessageTemplate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Misc;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Notification;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.OnlineSyncTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.OnlineSyncTagGroup;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.OnlineSyncTrack;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PeriodAverage;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PeriodAverageSyncState;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Assemblies.IncludePath;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ServerKeyValue;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.SettingsKeyValue;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagHierarchy;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagTree;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TemporaryCollections;
using System.Data.SqlServerCe;
using System.Runtime.CompilerServices;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using Newtonsoft.Json;
using Shared.Serialization;
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Yields one cache document per row of the tag source instance cache table, in whatever
        /// order the query returns them, since the query has no ORDER BY.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> ReadTagSourceInstanceCacheDocuments(CancellationToken cancelToken)
        {
            using IDisposable scope = DisposableFactory.Create(nameof(ReadTagSourceInstanceCacheDocuments), null);
            using SqlCeConnection sqlCeConnection = CreateConnection(cancelToken);
            // Checked once, after the connection is created and before the query runs; rows
            // yielded later are not checked again here.
            cancelToken.ThrowIfCancellationRequested();
            using IEnumerator<object[]> enumerator = sqlCeConnection.ReadRecords("\r\n                SELECT [Id], [Type], [JsonData]\r\n                FROM [TimeLineManager.TaggingModule.TagRepository.TagSourceInstanceCache]", Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
            // Breaking out of a foreach early disposes this iterator, which disposes the
            // enumerator, then the connection, then the scope.
            while (enumerator.MoveNext())
            {
                object[] current = enumerator.Current;
                // The direct cast throws InvalidCastException when JsonData is not a string,
                // including a DBNull value. JSON text of null makes the result null, and the Id
                // assignment below then throws NullReferenceException.
                SourceTagSourceInstanceCacheDocument document = JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheDocument>((string)current[2], SharedJsonSerializerSettings.TypedJson);
                // Id comes from the row and overwrites any Id the JSON set, so the table key wins
                // over the payload.
                document.Id = (string)current[0];
                yield return document;
            }
        }

        /// <summary>
        /// Follows the same flow as the cache reader, against the tag source instance table.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> ReadTagSourceInstanceDocuments(CancellationToken cancelToken)
        {
            using IDisposable scope = DisposableFactory.Create(nameof(ReadTagSourceInstanceDocuments), null);
            using SqlCeConnection sqlCeConnection = CreateConnection(cancelToken);
            cancelToken.ThrowIfCancellationRequested();
            using IEnumerator<object[]> enumerator = sqlCeConnection.ReadRecords("\r\n                SELECT [Id], [Type], [JsonData]\r\n                FROM [TimeLineManager.TaggingModule.TagRepository.TagSourceInstance]", Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
            while (enumerator.MoveNext())
            {
                object[] current = enumerator.Current;
                // Unlike the cache reader, "as" turns a non-string JsonData, such as DBNull, into
                // null here instead of throwing a cast exception.
                SourceTagSourceInstanceDocument document = JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>(current[2] as string, SharedJsonSerializerSettings.TypedJson);
                document.Id = (string)current[0];
                yield return document;
            }
        }

        /// <summary>
        /// Returns one shortcut per joined row. The inner join drops shortcut rows whose TagId
        /// matches no tag entity, and a tag with three shortcuts yields three items that share its
        /// Id. This reader takes no scope and has no cancellation check of its own; the token is
        /// only passed to CreateConnection.
        /// </summary>
        public IEnumerable<SourceTagShortcut> ReadTagShortcuts(CancellationToken cancelToken)
        {
            using SqlCeConnection sqlCeConnection = CreateConnection(cancelToken);
            using IEnumerator<object[]> enumerator = sqlCeConnection.ReadRecords("\r\n                SELECT t.[Id], a.[InstanceId], a.[Type], a.[Index], a.[Shortcut], a.[JsonData]\r\n                FROM [TimeLineManager.TaggingModule.TagRepository.TagEntity] t\r\n                INNER JOIN [TimeLineManager.TaggingModule.TagRepository.TagShortcutCollection] a\r\n                ON t.[Id] = a.[TagId]", Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Column positions follow the SELECT list: 0 is the tag Id, 1 to 4 come from the
                // shortcut row, and 5 is the shortcut's JsonData.
                object[] current = enumerator.Current;
                // The text columns are cast to string and Index is unboxed as int, so a column whose
                // stored type differs from the cast throws InvalidCastException for that row.
                yield return new SourceTagShortcut
                {
                    Id = (string)current[0],
                    InstanceId = (string)current[1],
                    Type = (string)current[2],
                    Index = (int)current[3],
                    Shortcut = (string)current[4],
                    JsonData = JsonConvert.DeserializeObject<SourceTagShortcutDocument>((string)current[5], SharedJsonSerializerSettings.TypedJson)!
                };
            }
        }
    }
}
