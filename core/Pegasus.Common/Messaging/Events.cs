/*
 * These are the shapes of the replies that the data and signature engines publish on the event
 * aggregator, and listeners tell them apart by interface type. IExperimentImportEvent and
 * IMeasurementImportEvent carry no data, so only their arrival matters.
 */
using System.Collections.Generic;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Client.Core.Messaging
{
    public interface IExperimentsQueryEvent
    {
        List<ExperimentDetails> ExperimentList { get; }
        int TotalCount { get; }
    }

    public interface IExperimentsDeleteEvent
    {
        bool IsDone { get; }
    }

    public interface IExperimentExistsEvent
    {
        bool ExperimentExists { get; }
    }

    public interface IExperimentImportEvent
    {
    }

    public interface IMeasurementImportEvent
    {
    }

    public interface IMeasurementQueryEvent
    {
        List<MeasurementTO> MeasurementResults { get; }
    }

    public interface IExperimentsSignedEvent
    {
        bool IsSucceeded { get; }
        string Reason { get; }
    }
}
