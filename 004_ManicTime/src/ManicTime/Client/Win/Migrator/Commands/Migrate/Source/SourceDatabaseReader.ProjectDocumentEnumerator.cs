/*
 * Streams the rows of the FreshBooksDailyTimeEntryPerProject table from the source database as
 * documents, one per MoveNext call. Each row's first column is parsed as JSON, and the Date and
 * ProjectId columns are then written onto the result. The object serves as both the sequence and
 * its cursor, and the state field records how far setup has got. That tells Dispose which of the
 * operation scope, the connection and the row reader to release, in reverse order. Owner and
 * CancelToken must be set before GetEnumerator is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        internal sealed partial class ProjectDocumentEnumerator :
            IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument>,
            IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument>
        {
            /// <summary>
            /// -2 is a fresh sequence, 0 is ready to start, -1 is running or finished, -3 means the
            /// scope is open, -4 adds the connection, -5 adds the row reader, and 1 means a
            /// document was just returned.
            /// </summary>
            private int state;
            private SourceFreshBooksDailyTimeEntryPerProjectDocument current;
            /// <summary>
            /// Lets GetEnumerator hand back this same instance only on the thread that created it.
            /// </summary>
            private readonly int initialThreadId;
            /// <summary>
            /// The cursor's own copy of CancelToken, taken in GetEnumerator.
            /// </summary>
            private System.Threading.CancellationToken cancelToken;
            public System.Threading.CancellationToken CancelToken;
            public SourceDatabaseReader Owner;
            private IDisposable disposable;
            private System.Data.SqlServerCe.SqlCeConnection connection;
            private IEnumerator<object[]> rows;

            public ProjectDocumentEnumerator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            void IDisposable.Dispose()
            {
                // For example, at -4 the row check fails and the connection and then the scope are
                // released. At -5 or 1 the rows, connection and scope are all released. Other
                // states hold nothing to release.
                if (state == -3 || state == -4 || state == -5 || state == 1)
                {
                    if (state == -5 || state == 1)
                        ReleaseRows();
                    if (state <= -4 || state == 1)
                        ReleaseConnection();
                    ReleaseDisposable();
                }
            }

            bool IEnumerator.MoveNext()
            {
                bool completed = false;
                try
                {
                    switch (state)
                    {
                        case 0:
                            // Setting -1 before any work means an exception thrown here makes
                            // Dispose release nothing.
                            state = -1;
                            cancelToken.ThrowIfCancellationRequested();
                            disposable = OperationScope.Start(ResourceStrings.LookupString(32145), null);
                            state = -3;
                            // Each state change follows a successful acquisition, so a failure at
                            // any step releases only what was already opened.
                            connection = Owner.OpenConnection(cancelToken);
                            state = -4;
                            string sql = "select ObjectString, Date, ProjectId from FreshBooksDailyTimeEntryPerProject";
                            rows = connection.Query(sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
                            state = -5;
                            break;
                        case 1:
                            // Resuming after a returned document puts the state back to "rows
                            // open" until the next row is read.
                            state = -5;
                            break;
                        default:
                            // Once finished, or while running, further calls just return false.
                            completed = true;
                            return false;
                    }

                    if (rows.MoveNext())
                    {
                        object[] row = rows.Current;
                        var document = JsonConvert.DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(
                            Convert.ToString(row[0]), Json.Settings);
                        // Column values overwrite any Date or ProjectId that came from the JSON.
                        document.Date = Convert.ToString(row[1]);
                        document.ProjectId = Convert.ToString(row[2]);
                        current = document;
                        state = 1;
                        completed = true;
                        return true;
                    }

                    // When the rows run out, resources are released in reverse order, leaving the
                    // state at -1.
                    ReleaseRows();
                    rows = null;
                    ReleaseConnection();
                    connection = null;
                    ReleaseDisposable();
                    disposable = null;
                    completed = true;
                    return false;
                }
                finally
                {
                    // Only an exception reaches this point with completed still false, and then
                    // whatever was acquired is disposed.
                    if (!completed)
                        ((IDisposable)this).Dispose();
                }
            }

            private void ReleaseDisposable()
            {
                // Each Release helper first sets the state one level lower, so a repeated Dispose
                // skips what is already released.
                state = -1;
                if (disposable != null)
                    disposable.Dispose();
            }

            private void ReleaseConnection()
            {
                state = -3;
                if (connection != null)
                    connection.Dispose();
            }

            private void ReleaseRows()
            {
                state = -4;
                if (rows != null)
                    rows.Dispose();
            }

            SourceFreshBooksDailyTimeEntryPerProjectDocument IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument>.Current
            {
                get { return current; }
            }

            void IEnumerator.Reset()
            {
                // To enumerate again, call GetEnumerator for a new cursor instead.
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                get { return current; }
            }

            IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument> IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument>.GetEnumerator()
            {
                ProjectDocumentEnumerator enumerator;
                // A second call, or a call from another thread, gets a new instance that shares
                // Owner.
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new ProjectDocumentEnumerator(0);
                    enumerator.Owner = Owner;
                }
                // The token is copied here, so later changes to CancelToken do not affect a cursor
                // that has already been handed out.
                enumerator.cancelToken = CancelToken;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument>)this).GetEnumerator();
            }
        }
    }
}
