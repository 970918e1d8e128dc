/*
 * Puts experiments into the data engine from three sources. DataViewerImporter folds one
 * experiment's measurement rows into an ExperimentDetails and a MeasurementTO list. SqlImporter
 * runs a data file's SQL into an in-memory SQLite database, reads the first experiment back
 * through SqliteHelper and passes the rows to DataViewerImporter. NedImporter parses the JSON
 * after a file's first line. No checksum is checked here; Validater holds those checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using NanoDropOne.Client.Core.Domain.Importer.Model;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using SQLite;
using SQLitePCL;

namespace NanoDropOne.Client.Core.Domain.Importer
{
    public interface IImporter
    {
        bool Import(List<SqlExperimentDetails> experimentDetails);
    }

    /// <summary>Imports one experiment read from a viewer database, given as its measurement rows.</summary>
    public class DataViewerImporter : IImporter
    {
        private readonly IDataEngineClient _dataEngineClient;

        public DataViewerImporter(IDataEngineClient dataEngineClient)
        {
            _dataEngineClient = dataEngineClient;
        }

        public bool Import(List<SqlExperimentDetails> experimentDetails)
        {
            // Min and Max throw InvalidOperationException on an empty list, so an experiment
            // without measurements fails here. Rows timed 300, 100 and 200 ticks give first 100
            // and last 300, which also become the start and end.
            var first = experimentDetails.Min(m => m.MeasurementTime);
            var last = experimentDetails.Max(m => m.MeasurementTime);
            var experiment = new ExperimentDetails
            {
                ExperimentId = experimentDetails[0].ExperimentId,
                ExperimentName = experimentDetails[0].ExperimentName,
                FirstMeasurementTime = first,
                LastMeasurementTime = last,
                StartTime = first,
                EndTime = last,
                ApplicationMajorType = experimentDetails[0].AppType,
                ApplicationType = experimentDetails[0].AppSubType
            };
            var measurements = experimentDetails.Select(m => new MeasurementTO
            {
                MeasurementId = m.MeasurementId,
                ExperimentId = m.ExperimentId,
                SampleName = m.SampleName,
                MeasurementType = m.MeasurementType,
                MeasurementTime = m.MeasurementTime
            }).ToList();
            // The engine replies Guid.Empty for a refused experiment, which becomes false.
            return _dataEngineClient.ImportExperiment(experiment, measurements) != Guid.Empty;
        }
    }

    /// <summary>
    /// Imports an instrument data file: SQL text that creates and fills the viewer database tables for one
    /// experiment, run into an in-memory database.
    /// </summary>
    public class SqlImporter
    {
        private readonly IDataEngineClient _dataEngineClient;

        public SqlImporter(IDataEngineClient dataEngineClient)
        {
            _dataEngineClient = dataEngineClient;
        }

        public Guid Import(string path)
        {
            using (var connection = new SQLiteConnection(":memory:", true))
            {
                // sqlite3_exec runs every statement of the file text. On failure the SQLite error
                // text becomes the exception message, and the using block still disposes the
                // connection.
                if (raw.sqlite3_exec(connection.Handle, File.ReadAllText(path), out var error) != raw.SQLITE_OK)
                {
                    throw new InvalidDataException(error);
                }
                // Only the first experiment is imported; if there are no Experiment rows, the [0]
                // index throws ArgumentOutOfRangeException.
                var experimentId = SqliteHelper.GetExperimentIdList(connection)[0].ExperimentId;
                var measurements = SqliteHelper.GetSqlExperimentDetailsByExperimentId(connection, experimentId);
                return new DataViewerImporter(_dataEngineClient).Import(measurements) ? experimentId : Guid.Empty;
            }
        }
    }

    /// <summary>
    /// Imports an export file: after its hash line, the JSON {"Experiment": ExperimentDetails, "Measurements": [MeasurementTO]}.
    /// </summary>
    public class NedImporter
    {
        private readonly IDataEngineClient _dataEngineClient;

        public NedImporter(IDataEngineClient dataEngineClient)
        {
            _dataEngineClient = dataEngineClient;
        }

        public Guid Import(string path)
        {
            var text = File.ReadAllText(path);
            // The JSON starts after the first '\n'. With no newline, IndexOf gives -1, so the
            // whole text is parsed. Property names must match exactly, because no serializer
            // options are given.
            var content = JsonSerializer.Deserialize<NedContent>(text.Substring(text.IndexOf('\n') + 1));
            return _dataEngineClient.ImportExperiment(content.Experiment, content.Measurements);
        }

        private class NedContent
        {
            public ExperimentDetails Experiment { get; set; }
            public List<MeasurementTO> Measurements { get; set; }
        }
    }
}
