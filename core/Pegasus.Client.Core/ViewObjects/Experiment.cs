/*
 * Turns the engine's ExperimentDetails into the Experiment objects that list views bind to. Only
 * IsSelected and IsEnabled raise change notification. The other properties are plain and are set
 * once by Transformer, so changing them later does not refresh a bound view.
 */
using System;
using Pegasus.Common.Contracts.BaseDefinitions;
using Prism.Mvvm;

namespace Pegasus.Client.Core.ViewObjects
{
    public class Experiment : BindableBase
    {
        private bool _isSelected;
        private bool _isEnabled;

        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime FirstMeasurementTime { get; set; }
        public DateTime LastMeasurementTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>The application's major type.</summary>
        public string ApplicationType { get; set; }
        public string ApplicationSubType { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }
    }

    public static class Transformer
    {
        public static Experiment CreateExperimentFrom(ExperimentDetails experimentDetails)
        {
            // The names cross here: the engine's ApplicationMajorType becomes ApplicationType, and
            // its ApplicationType becomes ApplicationSubType. IsSelected and IsEnabled start
            // false.
            return new Experiment
            {
                Id = experimentDetails.ExperimentId,
                Name = experimentDetails.ExperimentName,
                FirstMeasurementTime = experimentDetails.FirstMeasurementTime,
                LastMeasurementTime = experimentDetails.LastMeasurementTime,
                StartTime = experimentDetails.StartTime,
                EndTime = experimentDetails.EndTime,
                ApplicationType = experimentDetails.ApplicationMajorType,
                ApplicationSubType = experimentDetails.ApplicationType
            };
        }
    }
}
