/*
 * Carries one experiment between the importers and the data engine, with a major application type
 * and a subtype that Transformer maps onto Experiment.
 */
using System;

namespace Pegasus.Common.Contracts.BaseDefinitions
{
    public class ExperimentDetails
    {
        public Guid ExperimentId { get; set; }
        public string ExperimentName { get; set; }
        public DateTime FirstMeasurementTime { get; set; }
        public DateTime LastMeasurementTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string ApplicationMajorType { get; set; }
        public string ApplicationType { get; set; }
    }
}
