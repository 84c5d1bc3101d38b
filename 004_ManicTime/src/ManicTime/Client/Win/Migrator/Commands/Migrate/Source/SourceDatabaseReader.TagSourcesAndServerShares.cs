/*
 * Streams tag-source display documents, tag-source cache documents and server-share rows out of
 * the source SQL Server CE database, each as a lazy sequence. Each method opens its own connection
 * and maps each row by column position. It yields one object per row, so the connection stays open
 * until the caller finishes or disposes the enumeration.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Newtonsoft.Json;


namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceTagSourceInstanceDocument> ReadSourceTagSourceInstancesDocuments(
            CancellationToken ct = default)
        {
            // Because the method is an iterator, this check and the connection only run on the
            // first MoveNext, not when the method is called.
            ct.ThrowIfCancellationRequested();
            using (var cnn = OpenConnection(ct))
                foreach (var row in cnn.Query("SELECT * FROM TagSourceInstanceDisplayOptionsDocument"))
                {
                    var document =
                        JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>(
                            Convert.ToString(row[0], null), Json.Settings);
                    // Column 0 holds the JSON body and column 1 the owning instance id, which is
                    // not part of the JSON and is set afterwards.
                    document.SourceInstanceId = Convert.ToInt32(row[1]);
                    yield return document;
                }
        }

        public IEnumerable<SourceTagSourceInstanceCacheDocument>
            ReadSourceTagSourceInstancesCacheDocuments(CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            using (var cnn = OpenConnection(ct))
                foreach (var row in cnn.Query("SELECT * FROM TagSourceInstanceCacheDocument"))
                {
                    var cacheDocument =
                        JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheDocument>(
                            Convert.ToString(row[0]), Json.Settings);
                    cacheDocument.SourceInstanceId = Convert.ToInt32(row[1]);
                    yield return cacheDocument;
                }
        }

        public IEnumerable<SourceServer> ReadServerTimestamps(CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            using (var cnn = OpenConnection(ct))
                foreach (var row in cnn.Query("SELECT * FROM ServerShare"))
                {
                    // Columns map by position; column 5 is skipped, and the integer in column 6 is
                    // cast to the enum without checking that it names a defined value.
                    yield return new SourceServer
                    {
                        ServerId = Convert.ToInt32(row[0]),
                        Name = Convert.ToString(row[1], null),
                        Host = Convert.ToString(row[2], null),
                        Key = Convert.ToString(row[3], null),
                        VersionDB = Convert.ToDateTime(row[4]),
                        ApproveServerTagsType = (ApproveServerTagsType) Convert.ToInt32(row[6])
                    };
                }
        }
    }
}
