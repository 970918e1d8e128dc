using System;
using System.Collections.Generic;
using NanoDropOne.Client.Core.Domain.Importer.Model;
using SQLite;

namespace NanoDropOne.Client.Core.Domain.Importer
{
    /// <summary>
    /// Reads a viewer database: tables Experiment(ExperimentId, ExperimentName, AppType, AppSubType) and
    /// Measurement(MeasurementId, ExperimentId, SampleName, MeasurementType, MeasurementTime), ids as text
    /// and times as ticks.
    /// </summary>
    public static class SqliteHelper
    {
        public static List<SqlExperimentId> GetExperimentIdList(SQLiteConnection connection)
        {
            return connection.Query<SqlExperimentId>("SELECT ExperimentId FROM Experiment");
        }

        /// <summary>One row per measurement of the experiment; empty when it has none.</summary>
        public static List<SqlExperimentDetails> GetSqlExperimentDetailsByExperimentId(SQLiteConnection connection, Guid experimentId)
        {
            return connection.Query<SqlExperimentDetails>(
                "SELECT e.ExperimentId, e.ExperimentName, e.AppType, e.AppSubType, m.MeasurementId, m.SampleName, m.MeasurementType, m.MeasurementTime " +
                "FROM Experiment e JOIN Measurement m ON m.ExperimentId = e.ExperimentId WHERE e.ExperimentId = ? ORDER BY m.MeasurementTime",
                experimentId.ToString());
        }
    }
}
