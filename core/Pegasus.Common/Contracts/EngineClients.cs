using System;
using System.Collections.Generic;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// The data engine. Replies arrive as PubSubEvent messages on the shared event aggregator.
    /// </summary>
    public interface IDataEngineClient
    {
        /// <summary>Replies with IExperimentsQueryEvent.</summary>
        void QueryExperimentList(string filter, string applicationType, DateTime fromDate, int offset, int count);

        /// <summary>Replies with IExperimentsDeleteEvent.</summary>
        void DeleteExperiments(List<Guid> experimentIds);

        /// <summary>Stores one experiment with its measurements; Guid.Empty when the engine refuses it.</summary>
        Guid ImportExperiment(ExperimentDetails experiment, List<MeasurementTO> measurements);
    }

    /// <summary>The signature engine; replies with IExperimentsSignedEvent.</summary>
    public interface ISignatureEngineClient
    {
        void SignExperiments(List<Guid> experimentIds, string userName, string reason);
    }
}
