/*
 * Carries one measurement to the data engine; ExperimentId ties it to its experiment, and
 * NedImporter fills it from JSON by property name.
 */
using System;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    public class MeasurementTO
    {
        public Guid MeasurementId { get; set; }
        public Guid ExperimentId { get; set; }
        public string SampleName { get; set; }
        /// <summary>"Sample" or "Blank".</summary>
        public string MeasurementType { get; set; }
        public DateTime MeasurementTime { get; set; }
    }
}
