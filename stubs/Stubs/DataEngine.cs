// Stand-in for the data engine and the signature engine, servers of the host program that this module only
// talks to: an in-memory store of experiments, answering on the shared event aggregator on the caller's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;

namespace Pegasus.Stubs
{
    public class InMemoryDataEngine : IDataEngineClient
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Dictionary<Guid, (ExperimentDetails Experiment, List<MeasurementTO> Measurements)> _store =
            new Dictionary<Guid, (ExperimentDetails Experiment, List<MeasurementTO> Measurements)>();

        public InMemoryDataEngine(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void QueryExperimentList(string filter, string applicationType, DateTime fromDate, int offset, int count)
        {
            List<ExperimentDetails> matches;
            lock (_store)
            {
                matches = _store.Values.Select(e => e.Experiment)
                    .Where(e => (e.ExperimentName ?? string.Empty).ToLower().Contains(filter))
                    .Where(e => applicationType == string.Empty || e.ApplicationMajorType == applicationType || e.ApplicationType == applicationType)
                    .Where(e => e.LastMeasurementTime >= fromDate)
                    .OrderByDescending(e => e.LastMeasurementTime)
                    .ToList();
            }
            Publish<IExperimentsQueryEvent>(new Reply { ExperimentList = matches.Skip(offset).Take(count).ToList(), TotalCount = matches.Count });
        }

        public void DeleteExperiments(List<Guid> experimentIds)
        {
            lock (_store) experimentIds.ForEach(id => _store.Remove(id));
            Publish<IExperimentsDeleteEvent>(new Reply { IsDone = true });
        }

        public Guid ImportExperiment(ExperimentDetails experiment, List<MeasurementTO> measurements)
        {
            bool exists;
            lock (_store)
            {
                exists = !_store.TryAdd(experiment.ExperimentId, (experiment, measurements));
            }
            Publish<IExperimentExistsEvent>(new Reply { ExperimentExists = exists });
            if (exists) return Guid.Empty;
            Publish<IExperimentImportEvent>(new Reply());
            Publish<IMeasurementImportEvent>(new Reply());
            return experiment.ExperimentId;
        }

        private void Publish<TMessage>(TMessage message) => _eventAggregator.GetEvent<PubSubEvent<TMessage>>().Publish(message);

        private class Reply : IExperimentsQueryEvent, IExperimentsDeleteEvent, IExperimentExistsEvent, IExperimentImportEvent, IMeasurementImportEvent
        {
            public List<ExperimentDetails> ExperimentList { get; set; }
            public int TotalCount { get; set; }
            public bool IsDone { get; set; }
            public bool ExperimentExists { get; set; }
        }
    }

    /// <summary>Signs when there are experiments and a user name; the reason is answered as given.</summary>
    public class SignatureEngine : ISignatureEngineClient
    {
        private readonly IEventAggregator _eventAggregator;

        public SignatureEngine(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void SignExperiments(List<Guid> experimentIds, string userName, string reason)
        {
            var reply = new SignedReply { IsSucceeded = experimentIds.Count > 0 && !string.IsNullOrEmpty(userName), Reason = reason };
            _eventAggregator.GetEvent<PubSubEvent<IExperimentsSignedEvent>>().Publish(reply);
        }

        private class SignedReply : IExperimentsSignedEvent
        {
            public bool IsSucceeded { get; set; }
            public string Reason { get; set; }
        }
    }
}
