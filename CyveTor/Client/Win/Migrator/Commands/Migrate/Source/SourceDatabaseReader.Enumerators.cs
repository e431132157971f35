/*
 * Streams records from a SQL Server Compact database through three enumerators, each acting as
 * both the sequence and its own cursor, and maps every fetched row to a SourceServer,
 * SourceServerDocument or SourceTimelineShare. The first MoveNext creates a disposable through
 * DisposableFactory, opens a connection for the owning SourceDatabaseReader and starts a
 * parameterless query. Later calls only advance the rows. The state field records how far setup
 * got, so the Dispose helpers can step it back as each resource is released. GetEnumerator returns
 * the instance itself once, on its creating thread, and a fresh enumerator otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		internal sealed partial class ServerEnumerator : IEnumerable<SourceServer>, IEnumerable, IEnumerator<SourceServer>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Works as a state machine on the state field. 0 runs setup, StateCodec.dax(4) resumes
			/// after a yielded row, and any other value returns false at once, so calling again
			/// after the end or after disposal does nothing.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				// Set just before each normal return, so it stays false only when an exception
				// escapes the body.
				bool handled = false;
				try
				{
					int currentState = state;
					SourceDatabaseReader reader = Reader;
					if (currentState == 0)
					{
						// State is updated between each acquisition, so an exception part-way
						// through setup leaves a value showing which of command, connection and
						// rows already exist.
						state = -1;
						command = DisposableFactory.dun(StringResources.dau(10028), null);
						state = StateCodec.dax(21);
						// The token is passed by ref, so this call may change it before it reaches
						// ConnectionFactory.
						TokenResetter.dpx(ref cancelToken);
						connection = ConnectionFactory.gng(reader, cancelToken);
						state = StateCodec.dax(33);
						string sql = StringResources.dau(10004);
						// The query takes no parameters; the result is kept as a row enumerator
						// and read lazily, one row per MoveNext.
						rows = QueryEnumerator.gpm(CommandFactory.gpk(connection, sql, Array.Empty<KeyValuePair<string, object>>()));
						state = StateCodec.dax(32);
					}
					else if (currentState == StateCodec.dax(4))
					{
						// Resuming after a yielded row only restores the running state; the
						// connection and rows from setup are reused.
						state = StateCodec.dax(32);
					}
					else
					{
						handled = true;
						return false;
					}

					if (EnumeratorExtensions.dxt(rows))
					{
						object[] row = RowReader.gpo(rows);
						SourceServer server = SharedInstanceHolder061.hac();
						// Each column index goes through StateCodec.dax. ColumnReader.gpq is used
						// where a value is required, and NullableReader.gps with a null default
						// where the column may be empty.
						SharedInstanceHolder062.hae(server, ColumnReader.gpq(row[StateCodec.dax(0)]));
						SharedInstanceHolder063.hag(server, NullableReader.gps(row[StateCodec.dax(4)], null));
						SharedInstanceHolder064.hai(server, NullableReader.gps(row[StateCodec.dax(3)], null));
						SharedInstanceHolder065.hak(server, NullableReader.gps(row[StateCodec.dax(6)], null));
						SharedInstanceHolder066.ham(server, DateValueReader.gsc(row[StateCodec.dax(15)]));
						// The read value is cast straight to ApproveServerTagsType, so an integer
						// with no matching member is still stored.
						SharedInstanceHolder067.hao(server, (ApproveServerTagsType)ColumnReader.gpq(row[StateCodec.dax(14)]));
						current = server;
						// Recording this state is what makes the next MoveNext take the resume
						// branch instead of returning false.
						state = StateCodec.dax(4);
						handled = true;
						return true;
					}

					// Once the rows run out, three release calls run and rows, connection and
					// command are nulled in that order, so a later Dispose finds nothing left to
					// free.
					SharedInstanceHolder058.gzw(this);
					rows = null;
					SharedInstanceHolder059.gzy(this);
					connection = null;
					SharedInstanceHolder060.haa(this);
					command = null;
					handled = true;
					return false;
				}
				finally
				{
					// Only on the exception path is the instance passed to
					// SharedInstanceHolder068.haq.
					if (!handled)
					{
						SharedInstanceHolder068.haq(this);
					}
				}
			}

			/// <summary>
			/// Each helper checks for null before releasing, so it is harmless when setup failed
			/// before the resource existed.
			/// </summary>
			private void DisposeCommand()
			{
				state = -1;
				if (command != null)
				{
					ResourceDisposer.dqj(command);
				}
			}

			private void DisposeConnection()
			{
				// Steps state back to the value MoveNext sets right after the command exists,
				// meaning only the command is still held.
				state = StateCodec.dax(21);
				if (connection != null)
				{
					ResourceDisposer.dqj(connection);
				}
			}

			private void DisposeRows()
			{
				// Steps state back to the value MoveNext sets right after the connection opens,
				// before the query runs.
				state = StateCodec.dax(33);
				if (rows != null)
				{
					ResourceDisposer.dqj(rows);
				}
			}

			SourceServer IEnumerator<SourceServer>.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				// Enumeration cannot restart; a second pass needs a new enumerator from
				// GetEnumerator.
				throw EnumerationErrors.dpt();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			IEnumerator<SourceServer> IEnumerable<SourceServer>.GetEnumerator()
			{
				ServerEnumerator enumerator;
				// The instance is reused only if it is still in its initial state and on the
				// thread that built it. Otherwise a second foreach or another thread would share
				// one cursor.
				if (state == StateCodec.dax(10) && css == ThreadIdProvider.dpp())
				{
					state = StateCodec.dax(0);
					enumerator = this;
				}
				else
				{
					enumerator = SourceServerEnumeratorFactory.gos(StateCodec.dax(0));
					enumerator.Reader = Reader;
				}
				// The cancel token requested on the sequence is copied into the enumerator on both
				// paths, so the copy MoveNext passes on matches the request.
				enumerator.cancelToken = csv;
				return enumerator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				// The non-generic form is routed through SharedInstanceHolder069.has, not the
				// generic method directly.
				return SharedInstanceHolder069.has(this);
			}
		}

		/// <summary>
		/// Follows the same setup, resume and teardown pattern as ServerEnumerator. The one
		/// difference is that each row carries a JSON payload.
		/// </summary>
		internal sealed class SourceServerDocumentEnumerator : IEnumerable<SourceServerDocument>, IEnumerable, IEnumerator<SourceServerDocument>, IDisposable, IEnumerator
		{
			private int state;

			private SourceServerDocument current;

			/// <summary>
			/// The constructing thread, compared in GetEnumerator to decide whether this instance
			/// may act as its own enumerator.
			/// </summary>
			private int threadId;

			public SourceDatabaseReader reader;

			private CancellationToken cancelToken;

			/// <summary>
			/// Set by the creator of the sequence; it reaches cancelToken only through
			/// GetEnumerator.
			/// </summary>
			public CancellationToken RequestedCancelToken;

			private IDisposable command;

			private SqlCeConnection connection;

			private IEnumerator<object[]> rows;

			[DebuggerHidden]
			public SourceServerDocumentEnumerator(int state)
			{
				// The thread id is taken at construction, so reuse is tied to the thread that
				// built the sequence, not to the one that first enumerates.
				this.state = state;
				threadId = ThreadIdProvider.dpp();
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				int currentState = state;
				// The unsigned subtraction turns any state below StateCodec.dax(32) into a huge
				// value, so one comparison tests a range. The state left after a yielded row is
				// let through separately.
				if ((uint)(currentState - StateCodec.dax(32)) > (uint)StateCodec.dax(3) && currentState != StateCodec.dax(4))
				{
					return;
				}
				// The nested try/finally blocks ensure the outer release calls still run if an
				// inner one throws.
				try
				{
					if ((uint)(currentState - StateCodec.dax(32)) > (uint)StateCodec.dax(4) && currentState != StateCodec.dax(4))
					{
						return;
					}
					try
					{
						// The innermost release runs only when the query has started, meaning rows
						// exist.
						if (currentState != StateCodec.dax(32) && currentState != StateCodec.dax(4))
						{
							return;
						}
						SharedInstanceHolder070.hau(this);
					}
					finally
					{
						SharedInstanceHolder071.haw(this);
					}
				}
				finally
				{
					SharedInstanceHolder072.hay(this);
				}
			}

			bool IEnumerator.MoveNext()
			{
				bool handled = false;
				try
				{
					int currentState = state;
					SourceDatabaseReader sourceDatabaseReader = reader;
					if (currentState == 0)
					{
						state = -1;
						command = DisposableFactory.dun(StringResources.dau(10164), null);
						state = StateCodec.dax(21);
						TokenResetter.dpx(ref cancelToken);
						connection = ConnectionFactory.gng(sourceDatabaseReader, cancelToken);
						state = StateCodec.dax(33);
						string sql = StringResources.dau(10132);
						rows = QueryEnumerator.gpm(CommandFactory.gpk(connection, sql, Array.Empty<KeyValuePair<string, object>>()));
						state = StateCodec.dax(32);
					}
					else if (currentState == StateCodec.dax(4))
					{
						state = StateCodec.dax(32);
					}
					else
					{
						handled = true;
						return false;
					}

					if (EnumeratorExtensions.dxt(rows))
					{
						object[] row = RowReader.gpo(rows);
						// A column's value goes through ij.dkd and is then deserialized with the
						// shared settings from JsonSettings.drb.
						SourceServerDocument sourceServerDocument = JsonConvert.DeserializeObject<SourceServerDocument>(ij.dkd(row[StateCodec.dax(0)]), JsonSettings.drb());
						// Another column is applied to the deserialized object afterwards, so that
						// value comes from the table, not from the JSON.
						SharedInstanceHolder073.hba(sourceServerDocument, ColumnReader.gpq(row[StateCodec.dax(4)]));
						current = sourceServerDocument;
						state = StateCodec.dax(4);
						handled = true;
						return true;
					}

					SharedInstanceHolder070.hau(this);
					rows = null;
					SharedInstanceHolder071.haw(this);
					connection = null;
					SharedInstanceHolder072.hay(this);
					command = null;
					handled = true;
					return false;
				}
				finally
				{
					if (!handled)
					{
						SharedInstanceHolder074.hbc(this);
					}
				}
			}

			/// <summary>
			/// Like the helpers above, it rolls state back to the value recorded before the
			/// released resource was acquired.
			/// </summary>
			private void DisposeCommand()
			{
				state = -1;
				if (command != null)
				{
					ResourceDisposer.dqj(command);
				}
			}

			private void DisposeConnection()
			{
				state = StateCodec.dax(21);
				if (connection != null)
				{
					ResourceDisposer.dqj(connection);
				}
			}

			private void DisposeRows()
			{
				state = StateCodec.dax(33);
				if (rows != null)
				{
					ResourceDisposer.dqj(rows);
				}
			}

			SourceServerDocument IEnumerator<SourceServerDocument>.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw EnumerationErrors.dpt();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			IEnumerator<SourceServerDocument> IEnumerable<SourceServerDocument>.GetEnumerator()
			{
				SourceServerDocumentEnumerator enumerator;
				if (state == StateCodec.dax(10) && threadId == ThreadIdProvider.dpp())
				{
					state = StateCodec.dax(0);
					enumerator = this;
				}
				else
				{
					enumerator = SourceServerDocumentEnumeratorFactory.gou(StateCodec.dax(0));
					enumerator.reader = reader;
				}
				// Assigned after the reuse choice, so a freshly made enumerator also gets the
				// requested token.
				enumerator.cancelToken = RequestedCancelToken;
				return enumerator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return SharedInstanceHolder075.hbe(this);
			}
		}

		internal sealed partial class SourceTimelineShareEnumerator : IEnumerable<SourceTimelineShare>, IEnumerable, IEnumerator<SourceTimelineShare>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Same state encoding as the other enumerators, including -1 and the values set in
			/// MoveNext and the release helpers.
			/// </summary>
			private int state;

			private SourceTimelineShare current;

			private int initialThreadId;

			public SourceDatabaseReader Reader;

			private CancellationToken cancelToken;

			public CancellationToken RequestedCancelToken;

			private IDisposable command;

			private SqlCeConnection connection;

			/// <summary>
			/// Holds the open query's rows between MoveNext calls and is nulled once they are used
			/// up.
			/// </summary>
			private IEnumerator<object[]> rowEnumerator;

			[DebuggerHidden]
			public SourceTimelineShareEnumerator(int state)
			{
				this.state = state;
				initialThreadId = ThreadIdProvider.dpp();
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				// The same range test as SourceServerDocumentEnumerator.Dispose decides how many
				// of the three release calls run.
				int currentState = state;
				if ((uint)(currentState - StateCodec.dax(32)) > (uint)StateCodec.dax(3) && currentState != StateCodec.dax(4))
				{
					return;
				}
				try
				{
					if ((uint)(currentState - StateCodec.dax(32)) > (uint)StateCodec.dax(4) && currentState != StateCodec.dax(4))
					{
						return;
					}
					try
					{
						if (currentState != StateCodec.dax(32) && currentState != StateCodec.dax(4))
						{
							return;
						}
						SharedInstanceHolder076.hbg(this);
					}
					finally
					{
						SharedInstanceHolder077.hbi(this);
					}
				}
				finally
				{
					SharedInstanceHolder078.hbk(this);
				}
			}

			bool IEnumerator.MoveNext()
			{
				bool handled = false;
				try
				{
					int currentState = state;
					SourceDatabaseReader sourceDatabaseReader = Reader;
					if (currentState == 0)
					{
						// The setup sequence matches the other enumerators, with its own resource
						// strings for the disposable and the query.
						state = -1;
						command = DisposableFactory.dun(StringResources.dau(10185), null);
						state = StateCodec.dax(21);
						TokenResetter.dpx(ref cancelToken);
						connection = ConnectionFactory.gng(sourceDatabaseReader, cancelToken);
						state = StateCodec.dax(33);
						string sql = StringResources.dau(9264);
						rowEnumerator = QueryEnumerator.gpm(CommandFactory.gpk(connection, sql, Array.Empty<KeyValuePair<string, object>>()));
						state = StateCodec.dax(32);
					}
					else if (currentState == StateCodec.dax(4))
					{
						state = StateCodec.dax(32);
					}
					else
					{
						handled = true;
						return false;
					}

					if (EnumeratorExtensions.dxt(rowEnumerator))
					{
						object[] row = RowReader.gpo(rowEnumerator);
						SourceTimelineShare share = SharedInstanceHolder079.hbm();
						// Three columns are read as required values and two as nullable values
						// defaulting to null.
						SharedInstanceHolder080.hbo(share, ColumnReader.gpq(row[StateCodec.dax(0)]));
						SharedInstanceHolder081.hbq(share, ColumnReader.gpq(row[StateCodec.dax(4)]));
						SharedInstanceHolder082.hbs(share, ColumnReader.gpq(row[StateCodec.dax(3)]));
						SharedInstanceHolder083.hbu(share, NullableReader.gps(row[StateCodec.dax(6)], null));
						SharedInstanceHolder084.hbw(share, NullableReader.gps(row[StateCodec.dax(15)], null));
						current = share;
						state = StateCodec.dax(4);
						handled = true;
						return true;
					}

					SharedInstanceHolder076.hbg(this);
					rowEnumerator = null;
					SharedInstanceHolder077.hbi(this);
					connection = null;
					SharedInstanceHolder078.hbk(this);
					command = null;
					handled = true;
					return false;
				}
				finally
				{
					if (!handled)
					{
						SharedInstanceHolder085.hby(this);
					}
				}
			}

			private void DisposeCommand()
			{
				// Setting -1 marks the enumerator finished, so any later MoveNext returns false.
				state = -1;
				if (command != null)
				{
					ResourceDisposer.dqj(command);
				}
			}
		}
	}
}
