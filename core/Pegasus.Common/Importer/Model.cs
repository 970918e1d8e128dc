using System;

namespace NanoDropOne.Client.Core.Domain.Importer.Model
{
    /// <summary>One row of a viewer database's Experiment table.</summary>
    public class SqlExperimentId
    {
        public Guid ExperimentId { get; set; }
    }

    /// <summary>One measurement of a viewer database joined with its experiment.</summary>
    public class SqlExperimentDetails
    {
        public Guid ExperimentId { get; set; }
        public string ExperimentName { get; set; }
        public string AppType { get; set; }
        public string AppSubType { get; set; }
        public Guid MeasurementId { get; set; }
        public string SampleName { get; set; }
        public string MeasurementType { get; set; }
        public DateTime MeasurementTime { get; set; }
    }
}
