/*
 * Builds SQLite databases, checksummed .sql scripts and hash-headed .ned JSON files in a temporary
 * folder, runs them through the three importers into an in-memory data engine, and reads the
 * stored experiments back through the event aggregator. The engine and the tests share one
 * aggregator, so the engine's reply to a query and its duplicate reports reach handlers the tests
 * subscribe. xUnit builds a new instance for each test, so every test starts with an empty engine,
 * a fresh aggregator and its own folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using NanoDropOne.Client.Core.Domain.Importer;
using NanoDropOne.Client.Core.Domain.Importer.Model;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Stubs;
using Prism.Events;
using SQLite;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>The import jobs, from their files through their importers into the data engine and back out of its query reply.</summary>
    public class ImportTests
    {
        /// <summary>
        /// Two statements, each ending in a newline, which CreateTables splits on; the same text
        /// also begins each .sql file and makes up the whole unsigned file. MeasurementTime holds
        /// DateTime ticks.
        /// </summary>
        private const string Schema =
            "CREATE TABLE Experiment(ExperimentId TEXT, ExperimentName TEXT, AppType TEXT, AppSubType TEXT);\n" +
            "CREATE TABLE Measurement(MeasurementId TEXT, ExperimentId TEXT, SampleName TEXT, MeasurementType TEXT, MeasurementTime INTEGER);\n";

        /// <summary>
        /// Five minutes apart, and always written with Last ahead of First, so passing checks on
        /// First and Last show that the importers take the earliest and latest times rather than
        /// the order of the rows.
        /// </summary>
        private static readonly DateTime First = new DateTime(2026, 3, 1, 9, 0, 0);
        private static readonly DateTime Last = new DateTime(2026, 3, 1, 9, 5, 0);

        private readonly EventAggregator _events = new EventAggregator();
        private readonly InMemoryDataEngine _engine;
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public ImportTests()
        {
            // Given the test's aggregator, so whatever the engine publishes reaches the handlers
            // subscribed in Query and in the duplicate test.
            _engine = new InMemoryDataEngine(_events);
        }

        [Fact]
        public void ViewerDatabaseImportsEveryExperiment()
        {
            var path = Path.Combine(_folder, "viewer.db");
            var nucleic = Guid.NewGuid();
            var protein = Guid.NewGuid();
            // Written and closed here, before the importer's reads open the file again on a second
            // connection.
            using (var connection = new SQLiteConnection(path, true))
            {
                CreateTables(connection);
                connection.Execute("INSERT INTO Experiment VALUES (?, ?, ?, ?)", nucleic.ToString(), "DNA run", "NucleicAcid", "dsDNA");
                connection.Execute("INSERT INTO Experiment VALUES (?, ?, ?, ?)", protein.ToString(), "Protein run", "ProteinA280", "Bsa");
                // The DNA experiment gets two measurements, Last before First; the protein
                // experiment gets one, at First.
                foreach (var (id, time) in new[] { (nucleic, Last), (nucleic, First), (protein, First) })
                {
                    connection.Execute("INSERT INTO Measurement VALUES (?, ?, ?, ?, ?)", Guid.NewGuid().ToString(), id.ToString(), "S", "Sample", time.Ticks);
                }
            }

            var importer = new DataViewerImporter(_engine);
            using (var connection = new SQLiteConnection(path, true))
            {
                // Each experiment's detail rows are imported on their own, and every import must
                // report success.
                foreach (var experimentId in SqliteHelper.GetExperimentIdList(connection))
                {
                    Assert.True(importer.Import(SqliteHelper.GetSqlExperimentDetailsByExperimentId(connection, experimentId.ExperimentId)));
                }
            }

            var experiments = Query();
            Assert.Equal(new[] { "DNA run", "Protein run" }, experiments.Select(e => e.ExperimentName));
            AssertImported(experiments[0], nucleic);
            // The Experiment table's AppType and AppSubType come back as ApplicationMajorType and
            // ApplicationType.
            Assert.Equal(("ProteinA280", "Bsa"), (experiments[1].ApplicationMajorType, experiments[1].ApplicationType));
        }

        [Fact]
        public void SqlFileImportsItsExperiment()
        {
            var id = Guid.NewGuid();
            var path = WriteSqlFile(id);

            // The checksum is checked before the import, which returns the id of the experiment it
            // stored.
            Assert.True(Validater.IsSQLChecksumValid(path));
            Assert.Equal(id, new SqlImporter(_engine).Import(path));

            AssertImported(Query().Single(), id);
        }

        [Fact]
        public void NedFileImportsItsExperiment()
        {
            var id = Guid.NewGuid();
            var path = WriteNedFile(id);

            Assert.True(Validater.ValidateDataHash(path));
            Assert.Equal(id, new NedImporter(_engine).Import(path));

            AssertImported(Query().Single(), id);
        }

        [Fact]
        public void ChangedOrMissingHashLinesFailValidation()
        {
            var ned = WriteNedFile(Guid.NewGuid());
            // Changing one letter after the hash was computed must make the stored hash stop
            // matching; the unsigned file has no checksum line at all.
            File.WriteAllText(ned, File.ReadAllText(ned).Replace("DNA run", "DNA rum"));
            var sql = WriteSqlFile(Guid.NewGuid());
            File.WriteAllText(sql, File.ReadAllText(sql).Replace("DNA run", "DNA rum"));
            var unsigned = Path.Combine(_folder, "unsigned.sql");
            File.WriteAllText(unsigned, Schema);

            Assert.False(Validater.ValidateDataHash(ned));
            Assert.False(Validater.IsSQLChecksumValid(sql));
            Assert.False(Validater.IsSQLChecksumValid(unsigned));
        }

        [Fact]
        public void AnExperimentAlreadyStoredIsRefused()
        {
            var stored = Guid.NewGuid();
            var sql = WriteSqlFile(stored);
            var ned = WriteNedFile(Guid.NewGuid());
            var exists = new List<bool>();
            // Collects each ExperimentExists flag in publish order. Traced: first SQL import
            // false, repeat true, first NED import false, repeat true, the viewer row with the
            // stored id true, five flags in all.
            _events.GetEvent<PubSubEvent<IExperimentExistsEvent>>().Subscribe(e => exists.Add(e.ExperimentExists));

            Assert.Equal(stored, new SqlImporter(_engine).Import(sql));
            Assert.Equal(Guid.Empty, new SqlImporter(_engine).Import(sql));
            Assert.NotEqual(Guid.Empty, new NedImporter(_engine).Import(ned));
            Assert.Equal(Guid.Empty, new NedImporter(_engine).Import(ned));
            // Only the id matches the stored experiment, and the name differs, so the refusal
            // rests on the id.
            var row = new SqlExperimentDetails { ExperimentId = stored, ExperimentName = "Again", MeasurementTime = First };
            Assert.False(new DataViewerImporter(_engine).Import(new List<SqlExperimentDetails> { row }));

            Assert.Equal(new[] { false, true, false, true, true }, exists);
            // Only the first SQL import and the first NED import were stored.
            Assert.Equal(2, Query().Count);
        }

        [Fact]
        public void AnExperimentWithoutMeasurementsHasNoDetailRows()
        {
            var id = Guid.NewGuid();
            // An in-memory database, so no file is written.
            using var connection = new SQLiteConnection(":memory:", true);
            CreateTables(connection);
            connection.Execute("INSERT INTO Experiment VALUES (?, ?, ?, ?)", id.ToString(), "Empty", "UVVis", "UVVis");

            // The experiment is listed even though it has no measurements, yet it yields no detail
            // rows.
            Assert.Single(SqliteHelper.GetExperimentIdList(connection));
            Assert.Empty(SqliteHelper.GetSqlExperimentDetailsByExperimentId(connection, id));
        }

        private List<ExperimentDetails> Query()
        {
            IExperimentsQueryEvent reply = null;
            // Publish runs handlers on the caller's thread, so reply is set before
            // QueryExperimentList returns, provided the engine publishes its reply during that
            // call.
            _events.GetEvent<PubSubEvent<IExperimentsQueryEvent>>().Subscribe(r => reply = r);
            _engine.QueryExperimentList(string.Empty, string.Empty, DateTime.MinValue, 0, 10);
            return reply.ExperimentList;
        }

        private static void CreateTables(SQLiteConnection connection)
        {
            // RemoveEmptyEntries drops the empty piece after the final newline, and each statement
            // is executed on its own.
            foreach (var statement in Schema.Split('\n', StringSplitOptions.RemoveEmptyEntries)) connection.Execute(statement);
        }

        private static void AssertImported(ExperimentDetails experiment, Guid id)
        {
            Assert.Equal((id, "DNA run", "NucleicAcid", "dsDNA"), (experiment.ExperimentId, experiment.ExperimentName, experiment.ApplicationMajorType, experiment.ApplicationType));
            // First and start must both be First, and last and end must both be Last.
            Assert.Equal((First, Last, First, Last), (experiment.FirstMeasurementTime, experiment.LastMeasurementTime, experiment.StartTime, experiment.EndTime));
        }

        private string WriteSqlFile(Guid id)
        {
            // A sample at Last ahead of a blank at First, so the first-time and last-time checks
            // see rows out of order.
            var body = Schema +
                $"INSERT INTO Experiment VALUES ('{id}', 'DNA run', 'NucleicAcid', 'dsDNA');\n" +
                $"INSERT INTO Measurement VALUES ('{Guid.NewGuid()}', '{id}', 'S1', 'Sample', {Last.Ticks});\n" +
                $"INSERT INTO Measurement VALUES ('{Guid.NewGuid()}', '{id}', 'B', 'Blank', {First.Ticks});\n";
            var path = Path.Combine(_folder, id + ".sql");
            // The checksum line is the hex SHA-256 of everything above it, so editing any earlier
            // line breaks validation.
            File.WriteAllText(path, body + "-- checksum: " + Sha256(body) + "\n");
            return path;
        }

        private string WriteNedFile(Guid id)
        {
            // The experiment's four times are written into the JSON itself, and there is one
            // measurement, at Last.
            var content = JsonSerializer.Serialize(new
            {
                Experiment = new ExperimentDetails
                {
                    ExperimentId = id, ExperimentName = "DNA run", ApplicationMajorType = "NucleicAcid", ApplicationType = "dsDNA",
                    FirstMeasurementTime = First, LastMeasurementTime = Last, StartTime = First, EndTime = Last
                },
                Measurements = new[] { new MeasurementTO { MeasurementId = Guid.NewGuid(), ExperimentId = id, SampleName = "S1", MeasurementType = "Sample", MeasurementTime = Last } }
            });
            var path = Path.Combine(_folder, id + ".ned");
            // The hash covers only the JSON after the first line, not the hash line itself.
            File.WriteAllText(path, Sha256(content) + "\n" + content);
            return path;
        }

        /// <summary>
        /// SHA-256 of the UTF-8 bytes as 64 uppercase hex characters.
        /// </summary>
        private static string Sha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }
}
