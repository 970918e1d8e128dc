/*
 * Drives a paged, filtered list of stored experiments and the actions around it: delete, export,
 * tag management, opening an experiment in its measurement view, and importing data from exported
 * files or from a viewer SQLite database. Queries go out through the data engine client and come
 * back as aggregator events. Each reload subscribes a one-shot handler that fills the list on the
 * dispatcher, recomputes the page count and then unsubscribes itself. Changing the filter, the
 * page size or the time range resets to page 1 and reloads, but only once the first result has
 * arrived. Imports run on a background task that reports into a progress dialog, writes a
 * tab-separated report when any item fails, audits start, cancel and finish, and may ask for a
 * signature over the imported experiment ids.
 */
using Microsoft.Win32;
using NanoDropOne.Client.Core.Domain.Importer;
using NanoDropOne.Client.Core.Domain.Importer.Model;
using NServiceKit.Text;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Events;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Microsoft.Extensions.Logging;
using SecurityInterfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pegasus.Client.Modules.HistoricalData
{
    using System.IO;

    /// <summary>
    /// Registered as a navigation target that is always reused (IsNavigationTarget returns true),
    /// so one instance keeps its filters, page and selection across visits; OnNavigatedTo decides
    /// whether the search text and page are reset.
    /// </summary>
    public class ExperimentListViewModel : BindableBase, INavigationAware
    {
        private readonly IDispatcherService _dispatcherService;
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataEngineClient _dataEngineClient;
        private readonly IDialogService _dialogService;
        private readonly ISignatureEngineClient _signatureEngineClient;

        /// <summary>
        /// Backing flag for IsImporting. It is written from the import background tasks as well as
        /// from the dispatcher continuations that run after them.
        /// </summary>
        private bool _isImporting;
        /// <summary>
        /// Holds only the rows of the current page, not the whole result set;
        /// PopulateDaysOfExperiments clears and refills it with each query result, and the command
        /// CanExecute checks all read IsSelected from it.
        /// </summary>
        private ObservableCollection<Experiment> _experiments = new ObservableCollection<Experiment>();
        /// <summary>
        /// Mirrors Experiments: PopulateDaysOfExperiments clears it and adds the same page of
        /// experiments right after filling Experiments.
        /// </summary>
        private ObservableCollection<Experiment> _filterExperiments = new ObservableCollection<Experiment>();
        /// <summary>
        /// Recreated at the start of each import. CancelImport cancels whichever source is current,
        /// and both import loops check it only between items, so an item already being imported is
        /// finished first.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private readonly ILogger _logger;

        /// <summary>
        /// Set by InitializeLogFolder. It is handed to the progress dialog as FolderPath and used
        /// by WriteLogResultsToFile as the folder for failure reports. If folder setup throws, it
        /// keeps whatever value was assigned before the exception.
        /// </summary>
        private string importLogFolder = string.Empty;
        /// <summary>
        /// Every measurement-import handler below sets mreMeasurements. Because it is a
        /// ManualResetEvent, it stays signalled until something calls Reset.
        /// HandleMeasurementQueryEvent appends its results to lstRequestedMeasurements.
        /// </summary>
        private bool? ExperimentExists;
        private List<MeasurementTO> lstRequestedMeasurements = new List<MeasurementTO>();
        private ManualResetEvent mreMeasurements = new ManualResetEvent(false);

        /// <summary>
        /// Public backing field of SelectedExperimentItem. Writing it directly bypasses the setter,
        /// so neither the MenuDisplayed update nor the change notification happens.
        /// </summary>
        public Experiment _selectedExperimentItem;
        public ObservableCollection<Experiment> Experiments
        {
            get { return _experiments; }
            set
            {
                SetProperty(ref _experiments, value);
            }
        }

        public ObservableCollection<Experiment> FilterExperiments
        {
            get { return _filterExperiments; }
            set
            {
                SetProperty(ref _filterExperiments, value);
            }
        }

        public bool IsImporting
        {
            get { return _isImporting; }
            set
            {
                // Raises PropertyChanged only on a real change, so the repeated false assignments
                // at the end of an import notify at most once.
                if (value != _isImporting)
                {
                    _isImporting = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool AllowDelExperiment
        {
            // Queries the security service on every read. No change notification is raised for
            // this property, so a binding sees a new permission only when it reads the property
            // again.
            get
            {
                return GlobalSettings.SecurityService.IsAccessAllowed("DeleteExperiment");
            }
        }

        /// <summary>
        /// Recomputed from TimeFilter and the current clock on every read, so two reads a moment
        /// apart can differ slightly.
        /// </summary>
        public DateTime FilterDate => GetFilterDate();
        public DelegateCommand ExportExperimentsCommand { get; }
        public DelegateCommand ImportExperimentsCommand { get; }
        public DelegateCommand LoadDataStoreCommand { get; }
        public DelegateCommand SelectAllCommand { get; }
        public DelegateCommand FirstPageCommand { get; set; }
        public DelegateCommand PreviousPageCommand { get; set; }
        public DelegateCommand NextPageCommand { get; set; }
        public DelegateCommand LastPageCommand { get; set; }

        public DelegateCommand SearchCommand { get; set; }

        /// <summary>
        /// Bound to ImportDone, which clears the status text and hides the done indicator left
        /// behind by a finished or cancelled import.
        /// </summary>
        public DelegateCommand ImportDoneCommnad { get; set; }

        /// <summary>
        /// Stays true until the first query result is handled. While it is true, the TimeFilter,
        /// ApplicationFilter and PageSizeFilter setters store their value but skip the reload, so
        /// the initial binding of those selectors does not fire queries before navigation does.
        /// </summary>
        private bool IsFirstLoad = true;

        public ExperimentListViewModel(IEventAggregator eventAggregator,
            IDispatcherService dispatcherService,
            IDataEngineClient dataEngineClient,
            IRegionManager regionManager,
            IDialogService dialogService,
            ISignatureEngineClient signatureEngineClient
            )
        {
            _dispatcherService = dispatcherService;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _dataEngineClient = dataEngineClient;
            _dialogService = dialogService;
            _signatureEngineClient = signatureEngineClient;
            _logger = CommonLogger.GetCurrent(this.GetType());

            // The CanExecute predicates for delete, tags, export and select-all are only
            // re-evaluated when RaiseCanExecuteChanged is called. In this class that happens for
            // export, delete and tags after each query result.
            this.ExperimentDoubleClickCommand = new DelegateCommand(OnExperimentDoubleClicked);
            this.DeleteExperimentCommand = new DelegateCommand(DeleteExperiment, AllowDelete);
            this.ManageTagsCommand = new DelegateCommand(ManageTags, AllowManageTags);
            this.ExportExperimentsCommand = new DelegateCommand(ExportExperiment, AllowExport);
            this.LoadDataStoreCommand = new DelegateCommand(LoadDataStore, AllowImport);
            this.ImportExperimentsCommand = new DelegateCommand(ImportExperiment, AllowImport);
            this.SelectAllCommand = new DelegateCommand(SelectAll, AllowSelectAll);

            this.FirstPageCommand = new DelegateCommand(FirstPageAction);
            this.PreviousPageCommand = new DelegateCommand(PreviousPageAction);
            this.NextPageCommand = new DelegateCommand(NextPageAction);
            this.LastPageCommand = new DelegateCommand(LastPageAction);

            this.SearchCommand = new DelegateCommand(SearchKeyWord);

            this.ImportDoneCommnad = new DelegateCommand(ImportDone);

            // Order matters here. DicApplicationType must be filled before any query maps
            // ApplicationFilter. FilterString must be non-null because ReloadExperiments calls
            // ToLower on it. InitPagingParam sets PageSize to 10 so that the first offset and page
            // count are not computed with the default of 0.
            InitializeApplicationData();

            FilterExperiments = new ObservableCollection<Experiment>();

            FilterString = string.Empty;

            InitPagingParam();

            // Resolves and creates the report folder once per instance. Both import paths rely on
            // it when they write a failure report.
            InitializeLogFolder();
        }

        private void ImportDone()
        {
            // Resets only the status display. It does not touch IsImporting or the token source.
            ImportStatus = string.Empty;
            ShowDone = false;
        }

        #region Paging

        private void InitPagingParam()
        {
            // With PageSize 10 and one page, QueryOffSet starts at 0 until a result sets the real
            // TotalPage.
            PageSize = 10;
            this.CurrentPage = 1;
            TotalPage = 1;
        }

        private void SearchKeyWord()
        {
            // The FilterString setter only resets the page. Running the query here is what makes
            // typing in the search box not query on every keystroke.
            CurrentPage = 1;
            ReloadExperiments();
        }

        private void FirstPageAction()
        {
            CurrentPage = 1;
            ReloadExperiments();
        }

        private void PreviousPageAction()
        {
            // Already on the first page, so nothing is queried.
            if (this.CurrentPage == 1)
            {
                return;
            }

            this.CurrentPage--;
            ReloadExperiments();
        }

        private void NextPageAction()
        {
            // Stays put when already on or past the last page. For example, with TotalPage 3 and
            // CurrentPage 3, the method returns without a query.
            if (this.CurrentPage >= TotalPage)
            {
                return;
            }

            this.CurrentPage++;
            ReloadExperiments();
        }

        private void LastPageAction()
        {
            // Same guard as NextPageAction. Otherwise it jumps straight to TotalPage, so with 5
            // pages from page 2 the next query uses offset (5-1)*PageSize.
            if (this.CurrentPage >= TotalPage)
            {
                return;
            }

            this.CurrentPage = TotalPage;
            ReloadExperiments();
        }
        #endregion

        #region Handle Events
        /// <summary>
        /// LoadDataStore calls this before each experiment and UnSubscribeMeasurements on every
        /// exit from that experiment's iteration, so the four handlers are attached only while one
        /// experiment is being imported.
        /// </summary>
        private void SubscribeMeasurements()
        {
            _eventAggregator.GetEvent<PubSubEvent<IMeasurementQueryEvent>>().Subscribe(HandleMeasurementQueryEvent);
            _eventAggregator.GetEvent<PubSubEvent<IExperimentExistsEvent>>().Subscribe(HandleExperimentExistsEvent);
            _eventAggregator.GetEvent<PubSubEvent<IExperimentImportEvent>>().Subscribe(HandleExperimentImportEvent);
            _eventAggregator.GetEvent<PubSubEvent<IMeasurementImportEvent>>().Subscribe(HandleMeasurementImportEvent);
        }

        private void UnSubscribeMeasurements()
        {
            _eventAggregator.GetEvent<PubSubEvent<IMeasurementQueryEvent>>().Unsubscribe(HandleMeasurementQueryEvent);
            _eventAggregator.GetEvent<PubSubEvent<IExperimentExistsEvent>>().Unsubscribe(HandleExperimentExistsEvent);
            _eventAggregator.GetEvent<PubSubEvent<IExperimentImportEvent>>().Unsubscribe(HandleExperimentImportEvent);
            _eventAggregator.GetEvent<PubSubEvent<IMeasurementImportEvent>>().Unsubscribe(HandleMeasurementImportEvent);
        }

        /// <summary>
        /// One-shot handler that pairs with the Subscribe in ReloadExperiments. It marshals the
        /// list update onto the dispatcher and then detaches itself, so each query result is
        /// consumed once.
        /// </summary>
        private void HandleExperimentsQueryEvent(IExperimentsQueryEvent experimentsQueryEvent)
        {
            _dispatcherService.BeginInvoke(() =>
            {
                PopulateDaysOfExperiments(experimentsQueryEvent);
            });

            _eventAggregator.GetEvent<PubSubEvent<IExperimentsQueryEvent>>().Unsubscribe(HandleExperimentsQueryEvent);
        }
        #endregion

        /// <summary>
        /// Maps the display text shown in the application selector to the type key sent to the data
        /// engine. The "all applications" entry maps to an empty string, and the Colorimetrics
        /// display name maps to "ProteinBCA". Dictionary.Add throws if two display names come out
        /// identical.
        /// </summary>
        public Dictionary<string, string> DicApplicationType = new Dictionary<string, string>();
        private void InitializeApplicationData()
        {
            this.ApplicationFilterOptions = new ObservableCollection<string>();

            DicApplicationType.Add(Strings.allApplications, string.Empty);
            DicApplicationType.Add(Helper.GetApplicationDisplayName("UVVis"), "UVVis");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("Customs"), "Customs");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("DiagnosticsIntensityCheck"), "DiagnosticsIntensityCheck");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("DiagnosticsCamera"), "DiagnosticsCamera");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("DiagnosticsPV"), "DiagnosticsPV");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("NucleicAcid"), "NucleicAcid");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("ProteinA280"), "ProteinA280");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("ProteinA205"), "ProteinA205");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("ProteinsAndLabels"), "ProteinsAndLabels");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("Colorimetrics"), "ProteinBCA");
            DicApplicationType.Add(Helper.GetApplicationDisplayName("MicroArray"), "MicroArray");

            // The selector shows the keys in insertion order, with the all-applications entry
            // first.
            ApplicationFilterOptions.AddRange(DicApplicationType.Keys);
        }

        /// <summary>
        /// Turns one query result into the visible page and the page count. It runs on the
        /// dispatcher via HandleExperimentsQueryEvent.
        /// </summary>
        private void PopulateDaysOfExperiments(IExperimentsQueryEvent experimentsQueryEvent)
        {
            var experimentsDetailsList = experimentsQueryEvent.ExperimentList;

            // Clear out the current days collection
            this.Experiments.Clear();

            // From here on, the filter setters reload immediately.
            IsFirstLoad = false;

            // Create the list of experiments
            var exps = new List<Experiment>();

            foreach (var experimentDetails in experimentsDetailsList)
            {
                // A result may carry several rows for the same experiment; only the first row for
                // each ExperimentId becomes an Experiment.
                if (exps.All(x => x.Id != experimentDetails.ExperimentId))
                {
                    exps.Add(Transformer.CreateExperimentFrom(experimentDetails));
                }
            }

            // Sets IsEnabled before the items are added, so bound rows appear with their final
            // enabled state.
            CheckExperimentsAreEnabled(exps);

            this.Experiments.AddRange(exps);
            this.FilterExperiments.Clear();
            this.FilterExperiments.AddRange(exps);
            // Enable/disable tools

            this.ExportExperimentsCommand.RaiseCanExecuteChanged();
            this.DeleteExperimentCommand.RaiseCanExecuteChanged();
            this.ManageTagsCommand.RaiseCanExecuteChanged();
            // Ceiling division of TotalCount by PageSize. With PageSize 10, a count of 25 gives
            // 2+1 = 3 pages, a count of 20 gives 2, and a count of 0 gives 0, which is raised to 1
            // so the pager never shows zero pages.
            if (experimentsQueryEvent.TotalCount % PageSize == 0)
            {
                TotalPage = experimentsQueryEvent.TotalCount / PageSize;
                if (TotalPage == 0)
                {
                    TotalPage = 1;
                }
            }
            else
            {
                TotalPage = (experimentsQueryEvent.TotalCount / PageSize) + 1;
            }

            // If the result set shrank (after a delete or a narrower filter), the current page can
            // lie beyond the last page; it falls back to the first page, which is queried again.
            if (CurrentPage > TotalPage)
            {
                CurrentPage = 1;
                ReloadExperiments();
            }
        }

        /// <summary>
        /// An experiment whose application type or subtype appears among the selector's type keys
        /// is enabled. Kinetics, OD600 and ChemometricMethod subtypes are then forced off whatever
        /// the first check decided. Experiments matching neither rule keep the IsEnabled they were
        /// created with.
        /// </summary>
        private void CheckExperimentsAreEnabled(List<Experiment> experiments)
        {
            foreach (var experiment in experiments)
            {
                if (DicApplicationType.Values.Contains(experiment.ApplicationSubType) ||
                    DicApplicationType.Values.Contains(experiment.ApplicationType))
                {
                    experiment.IsEnabled = true;
                }
                // Equals is called on ApplicationSubType, so this step needs a non-null subtype on
                // every experiment.
                if (experiment.ApplicationSubType.Equals(ApplicationViewName.Kinetics.ToString()) ||
                    experiment.ApplicationSubType.Equals(ApplicationViewName.OD600.ToString()) ||
                    experiment.ApplicationSubType.Equals(ApplicationViewName.ChemometricMethod.ToString())
                   )
                {
                    experiment.IsEnabled =false;
                }
            }
        }

        public Experiment SelectedExperimentItem
        {
            get { return _selectedExperimentItem; }
            // Also toggles MenuDisplayed, which is true exactly when an item is selected.
            set
            {
                _selectedExperimentItem = value;

                if (value == null)
                {
                    this.MenuDisplayed = false;
                }
                else
                {
                    this.MenuDisplayed = true;
                }
                RaisePropertyChanged("SelectedExperimentItem");
            }
        }

        public bool _menuDisplayed = true;
        public bool MenuDisplayed
        {
            get { return _menuDisplayed; }
            set
            {
                _menuDisplayed = value;
                RaisePropertyChanged("MenuDisplayed");
            }
        }

        private bool _showDone;
        public bool ShowDone
        {
            get { return _showDone; }
            set
            {
                _showDone = value;
                RaisePropertyChanged("ShowDone");
            }
        }

        private string _filterString;
        public string FilterString
        {
            get { return _filterString; }
            // Any new search text moves back to page 1 without querying. The query runs when
            // SearchCommand runs or another reload happens.
            set
            {
                CurrentPage = 1;
                _filterString = value;
                RaisePropertyChanged("FilterString");
            }
        }

        private int _currentPage;
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // Equal values are ignored, so no PropertyChanged is raised for them.
                if (_currentPage == value) return;
                _currentPage = value;
                RaisePropertyChanged("CurrentPage");
            }
        }

        /// <summary>
        /// Set to 10 at start and then only through PageSizeFilter. Both QueryOffSet and the
        /// TotalPage calculation depend on it.
        /// </summary>
        private int PageSize { get; set; }

        private int _totalPage;
        public int TotalPage
        {
            get { return _totalPage; }
            set
            {
                if (_totalPage == value) return;
                _totalPage = value;
                RaisePropertyChanged("TotalPage");
            }
        }

        private ComboBoxItem _timeFilter;
        public ComboBoxItem TimeFilter
        {
            get
            {
                return _timeFilter;
            }
            // Stores the new time range and, once loaded, restarts at page 1 with a new query.
            // GetFilterDate reads the item's Content text to choose the range.
            set
            {
                _timeFilter = value;
                RaisePropertyChanged("TimeFilter");

                if (!IsFirstLoad)
                {
                    CurrentPage = 1;
                    ReloadExperiments();
                }
            }
        }
        private ComboBoxItem _pageSizeFilter;
        public ComboBoxItem PageSizeFilter
        {
            get
            {
                return _pageSizeFilter;
            }
            // The item's Content text must parse as an integer, because int.Parse is applied to
            // it. The field is stored every time, but the change notification, the new PageSize
            // and the reload only happen when the parsed size differs from the current one.
            set
            {
                _pageSizeFilter = value;
                int tempSizeFilter = int.Parse(value.Content.ToString());
                if (PageSize != tempSizeFilter)
                {
                    RaisePropertyChanged("PageSizeFilter");
                    PageSize = tempSizeFilter;
                    if (!IsFirstLoad)
                    {
                        CurrentPage = 1;
                        ReloadExperiments();
                    }
                }
            }
        }

        private ObservableCollection<string> _applicationFilterOptions;
        public ObservableCollection<string> ApplicationFilterOptions
        {
            get
            {
                return _applicationFilterOptions;
            }
            set
            {
                _applicationFilterOptions = value;
                RaisePropertyChanged("ApplicationFilterOptions");
            }
        }
        private string _applicationFilter;
        public string ApplicationFilter
        {
            get
            {
                return _applicationFilter;
            }
            // Holds the display text from the selector. ReloadExperiments translates it through
            // DicApplicationType, and any text not in the dictionary is queried as an empty type.
            set
            {
                _applicationFilter = value;
                RaisePropertyChanged("ApplicationFilter");

                if (!IsFirstLoad)
                {
                    CurrentPage = 1;
                    ReloadExperiments();
                }
            }
        }

        private string _importStatus;

        /// <summary>
        /// Free-text status shown in the list view. The import tasks write it from the background
        /// thread as well.
        /// </summary>
        public string ImportStatus
        {
            get { return _importStatus; }
            set
            {
                _importStatus = value;
                RaisePropertyChanged("ImportStatus");
            }
        }

        private int QueryOffSet
        {
            get
            {
                // Zero-based row offset of the current page. For example, page 3 with PageSize 10
                // gives (3-1)*10 = 20.
                return (this.CurrentPage - 1) * this.PageSize;
            }
        }

        #region Delete experiments
        public DelegateCommand DeleteExperimentCommand { get; }
        private List<Experiment> deletedExperiments;

        /// <summary>
        /// Deletes every checked experiment on the current page after an OK/Cancel confirmation.
        /// The list refresh and the audit entries come later, from HandleExperimentsDeleteEvent.
        /// </summary>
        private void DeleteExperiment()
        {
            var result = MessageBoxWPF.Show(Strings.ExperimentDeleteConfirmation, "", MessageBoxButton.OKCancel);

            if (result == MessageBoxWPF.MessageBoxResultWPF.OK)
            {
                var experimentsToDelete = new List<Experiment>();
                // Kept in a field because the delete-result handler writes one audit entry per
                // experiment from it after the engine replies.
                deletedExperiments = new List<Experiment>();
                foreach (var experiment in Experiments)
                {
                    if (experiment.IsSelected)
                    {
                        experimentsToDelete.Add(experiment);
                        deletedExperiments.Add(experiment);
                    }
                }

                // The handler is attached before the delete request so that a reply raised during
                // the call is not missed.
                _eventAggregator.GetEvent<PubSubEvent<IExperimentsDeleteEvent>>().Subscribe(HandleExperimentsDeleteEvent);
                _dataEngineClient.DeleteExperiments(experimentsToDelete.Select(e => e.Id).ToList());

                while (experimentsToDelete.Count > 0)
                {
                    experimentsToDelete.RemoveAt(0);
                }
                // Page 1 is set before the reply arrives, so the reload triggered by the handler
                // queries the first page.
                CurrentPage = 1;
                SelectedExperimentItem = null;
            }
        }

        /// <summary>
        /// Reloads the list on the dispatcher regardless of outcome, audits each deleted experiment
        /// only when the message reports IsDone, and detaches itself so each delete request is
        /// handled once.
        /// </summary>
        private void HandleExperimentsDeleteEvent(IExperimentsDeleteEvent message)
        {
            _dispatcherService.BeginInvoke(ReloadExperiments);
            if (message.IsDone)
            {
                foreach (Experiment experiment in deletedExperiments)
                {
                    var eventString = "Experiment \"" + experiment.Name + "\" was deleted.";
                    List<string> details = new List<string> { eventString, string.Empty, experiment.Name };
                    string description = "Experiment \"" + experiment.Name + "\" was deleted.";
                    GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Data_Import_Export, AuditEventCategory.Review, AuditEventSeverity.Informational, details, description, Guid.NewGuid(), nameof(Experiment));
                }
            }

            _eventAggregator.GetEvent<PubSubEvent<IExperimentsDeleteEvent>>().Unsubscribe(HandleExperimentsDeleteEvent);
        }

        /// <summary>
        /// Requires both the DeleteExperiment permission and at least one checked experiment on the
        /// current page.
        /// </summary>
        private bool AllowDelete()
        {
            if (!GlobalSettings.SecurityService.IsAccessAllowed("DeleteExperiment")) return false;
            return Experiments.Any(exp => exp.IsSelected == true);
        }
        #endregion

        #region Handle Event
        private void HandleExperimentExistsEvent(IExperimentExistsEvent experimentExistsEvent)
        {
            // Stores the reported existence flag and signals the waiting side through
            // mreMeasurements.
            ExperimentExists = experimentExistsEvent.ExperimentExists;
            mreMeasurements.Set();
        }

        private void HandleExperimentImportEvent(IExperimentImportEvent experimentImportEvent)
        {
            mreMeasurements.Set();
        }

        private void HandleMeasurementImportEvent(IMeasurementImportEvent measurementImportEvent)
        {
            mreMeasurements.Set();
        }

        private void HandleMeasurementQueryEvent(IMeasurementQueryEvent measurementQueryEvent)
        {
            var measurements = measurementQueryEvent.MeasurementResults;
            lstRequestedMeasurements.AddRange(measurements);

            // Tell the thread we got results
            mreMeasurements.Set();
        }

        #endregion
        #region Export Data

        /// <summary>
        /// Builds ExperimentDetails for each checked experiment on the current page and hands them
        /// to the export dialog. The dialog opens even if none are checked, because only
        /// AllowExport guards the command.
        /// </summary>
        private void ExportExperiment()
        {
            var selectedExperiments = new List<ExperimentDetails>();
            foreach (var experiment in Experiments)
            {
                if (experiment.IsSelected)
                {
                    // The view object's ApplicationType becomes ApplicationMajorType, and its
                    // ApplicationSubType becomes the transfer object's ApplicationType.
                    selectedExperiments.Add(new ExperimentDetails
                    {
                        ExperimentId = experiment.Id,
                        ExperimentName = experiment.Name,
                        FirstMeasurementTime = experiment.FirstMeasurementTime,
                        LastMeasurementTime = experiment.LastMeasurementTime,
                        StartTime = experiment.StartTime,
                        EndTime = experiment.EndTime,
                        ApplicationMajorType = experiment.ApplicationType,
                        ApplicationType = experiment.ApplicationSubType
                    });
                }
            }
            var parameters = new DialogParameters { { "ExperimentDetails", selectedExperiments } };
            _dialogService.ShowDialog("ExportDataDialog", parameters, null);
        }

        private bool AllowExport()
        {
            return Experiments.Any(exp => exp.IsSelected == true);
        }
        #endregion

        #region Manage Tags
        public DelegateCommand ManageTagsCommand { get; }

        private void ManageTags()
        {
            // Passes SelectedExperimentItem rather than the checked item. AllowManageTags only
            // ensures that exactly one experiment is checked.
            var parameters = new DialogParameters { { "Experiment", this.SelectedExperimentItem } };
            _dialogService.ShowManageTagsDialog(parameters);
        }

        private bool AllowManageTags()
        {
            var exps = this.Experiments;
            if (exps == null) return false;
            // Returns true only when exactly one experiment is checked. Zero or several disable
            // the command.
            var count = exps.Count(exp => exp.IsSelected == true);
            return count == 1;
        }
        #endregion

        #region Select All
        private bool AllowSelectAll()
        {
            return Experiments != null && Experiments.Count > 0;
        }

        private void SelectAll()
        {
            // Checks only the experiments on the current page, because Experiments holds one page.
            foreach (var item in this.Experiments)
            {
                item.IsSelected = true;
            }
            RaisePropertyChanged("SelectAll");
        }

        #endregion

        #region Load NanoDrop One Viewer database
        /// <summary>
        /// Imports experiments from a viewer SQLite database in two stages. The chosen file is
        /// first opened to count its experiments and reject empty or unreadable files. A
        /// timestamped copy is then read on a background task, importing one experiment at a time.
        /// </summary>
        private void LoadDataStore()
        {
            bool? result;
            var openFileDialog = new OpenFileDialog();
            var filter = Strings.NanoDropOneViewerDatabaseDbDb;
            openFileDialog.Filter = filter;
            openFileDialog.Multiselect = false;
            openFileDialog.InitialDirectory = SystemConstants.NanoDropOneDataViewerDataStore;
            result = openFileDialog.ShowDialog();
            if (result != true)
            {
                return;
            }

            var dataStorePath = openFileDialog.FileName;
            int experimentCount = 0;
            try
            {
                using (var sqliteConnection = new SQLiteConnection(dataStorePath, true))
                {
                    // A count of zero stops with a message. Any exception while opening or reading
                    // the file is treated as an invalid database.
                    List<SqlExperimentId> experimentIdList = SqliteHelper.GetExperimentIdList(sqliteConnection);
                    experimentCount = experimentIdList.Count;
                    _logger.LogInformation($"LoadDataStore: {dataStorePath} has valid {experimentCount} experiments");
                    if (experimentCount <= 0)
                    {
                        _dialogService.ShowLoadDataViewerDatabaseConfirmation(Strings.NoAvailableDataInNanoDropOneViewerDatabase);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogInformation($"load nanodrop database {dataStorePath} failed, exception is {e.Message}");
                _dialogService.ShowLoadDataViewerDatabaseConfirmation(Strings.InvalidNanoDropOneViewerDatabase);
                return;
            }

            // String.Replace substitutes every ".db" in the chosen file name, so "run.db" becomes
            // "run" followed by the timestamp and "_tmp.db" inside the temporary data folder.
            var sqliteFullPath = Path.Combine(SystemConstants.NanoDropOneDataStoreTmpPath, openFileDialog.SafeFileName.Replace(".db", $"{DateTime.Now:yyyyMMddhhmmss}_tmp.db"));
            _logger.LogInformation($"LoadDataStore {sqliteFullPath}");

            _tokenSource = new CancellationTokenSource();
            // No token is passed to this Task.Run, so cancellation is only seen through the
            // IsCancellationRequested check inside the loop.
            Task.Run((() =>
            {
                var eventString = $"Start importing db Files " + dataStorePath + $". ";
                List<string> details = new List<string> { eventString, string.Empty, "Files" };
                string description = $@" Start importing db Files " + dataStorePath + $".";
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Data_Import_Export, AuditEventCategory.Import, AuditEventSeverity.Informational, details, description, Guid.NewGuid(), "Import");

                IsImporting = true;

                // If copying fails, the import reads the selected file directly instead of the
                // copy.
                if (!CopyDataStore(dataStorePath, sqliteFullPath))
                {
                    sqliteFullPath = dataStorePath;
                }

                // Total starts from the count taken during validation and is replaced below with
                // the count read from the file actually imported.
                var dialogViewModel = new DataImportingDialogViewModel(_dialogService)
                {
                    Total = experimentCount,
                    Completed = 0,
                    CancelImportCommand = new DelegateCommand(CancelImport),
                    FolderPath = this.importLogFolder,
                    ShowImportLog = false
                };

                _dialogService.ShowImportingDialogAsync(dialogViewModel);
                this.ImportStatus = Strings.DataTransferInProgress;
                int successfulExperiment = 0;
                var resultLines = new List<String>();
                resultLines.Add("ExperimentName\tStatus");

                IImporter importer = new DataViewerImporter(_dataEngineClient);
                using (var sqliteConnection = new SQLiteConnection(sqliteFullPath, true))
                {
                    // The experiment ids are read again from the file that is being imported,
                    // which may be the copy.
                    var experimentIdList = SqliteHelper.GetExperimentIdList(sqliteConnection);
                    var totalExperimentNumber = experimentIdList.Count;
                    dialogViewModel.Total = totalExperimentNumber;
                    List<string> lstErrorMessages = new List<string>();

                    var isSuccessfulImport = true;
                    var errorMsg = string.Empty;
                    string experimentName = string.Empty;
                    string experimentType = string.Empty;
                    foreach (var experimentId in experimentIdList)
                    {
                        // Cancellation is checked once per experiment. On cancel, the dialog
                        // closes and the event is audited; the continuation below still runs
                        // because it has no token.
                        if (_tokenSource.IsCancellationRequested)
                        {
                            dialogViewModel.Close();
                            IsImporting = false;
                            eventString = $"Cancelled importing db Files " + dataStorePath + $".";
                            details = new List<string> { eventString, string.Empty, "File " + dataStorePath };
                            description = $"Cancelled importing db Files " + dataStorePath + $".";
                            GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Data_Import_Export, AuditEventCategory.Import, AuditEventSeverity.Informational, details, description, Guid.NewGuid(), "Import");
                            return;
                        }

                        SubscribeMeasurements();
                        try
                        {
                            var measurementsToImport =
                                SqliteHelper.GetSqlExperimentDetailsByExperimentId(sqliteConnection, experimentId.ExperimentId);
                            var experimentIdText = experimentId.ExperimentId.ToString();

                            // The first row supplies the experiment name and subtype. A missing
                            // name becomes "NO NAME OF" followed by the subtype, so every report
                            // line has a label.
                            if (measurementsToImport != null && measurementsToImport.Count > 0)
                            {
                                experimentName = measurementsToImport[0].ExperimentName;
                                experimentType = measurementsToImport[0].AppSubType;
                                if (string.IsNullOrEmpty(experimentName))
                                {
                                    experimentName = "NO NAME OF " + experimentType;
                                }
                            }
                            else
                            {
                                // Skipped experiments are removed from both the remaining count
                                // and the dialog total. The report line records why, and the
                                // measurement handlers are detached before moving on.
                                totalExperimentNumber -= 1;
                                dialogViewModel.Total -= 1;
                                resultLines.Add($"{experimentIdText}\t ignored because retrieve experiment details failed");
                                UnSubscribeMeasurements();
                                continue;
                            }

                            // Chemometric method experiments are not imported at all.
                            if (experimentType == "ChemometricMethod")
                            {
                                totalExperimentNumber -= 1;
                                dialogViewModel.Total -= 1;
                                resultLines.Add($"{experimentName}\t ignored because it's {experimentType}");
                                UnSubscribeMeasurements();
                                continue;
                            }

                            // An experiment with no row whose MeasurementType is "Sample" is
                            // skipped as having nothing to import.
                            if (!measurementsToImport.Any(m => m.MeasurementType == "Sample"))
                            {
                                totalExperimentNumber -= 1;
                                dialogViewModel.Total -= 1;
                                resultLines.Add($"{experimentName}\t ignored because it doesn't have any sample");
                                UnSubscribeMeasurements();
                                continue;
                            }

                            isSuccessfulImport = importer.Import(measurementsToImport);
                            _logger.LogInformation(
                                $"LoadDataStore: Import No.{totalExperimentNumber} Experiment {experimentIdText} results is {isSuccessfulImport}");
                        }
                        catch (Exception e)
                        {
                            // An exception during this experiment's import marks only that
                            // experiment as failed; the loop continues with the next one.
                            isSuccessfulImport = false;
                            errorMsg = e.Message;
                            lstErrorMessages.Add(e.Message);
                            _logger.LogInformation($"LoadDataStore: load {e.Message} end");
                        }
                        UnSubscribeMeasurements();
                        // The remaining count reaches zero after the last imported or failed
                        // experiment. For example, 5 ids with 1 skipped gives a Total of 4, and
                        // the dialog is marked finished after the 4th is processed.
                        totalExperimentNumber -= 1;
                        dialogViewModel.Completed += 1;
                        if (totalExperimentNumber <= 0)
                        {
                            dialogViewModel.IsFinished = true;
                            IsImporting = false;
                            this.ImportStatus = Strings.ImportSuccessful;
                        }

                        // isSuccessfulImport comes from this iteration's import or its catch,
                        // because every skip path uses continue before reaching this point.
                        if (isSuccessfulImport)
                        {
                            resultLines.Add($"{experimentName}\tSuccess");
                            successfulExperiment++;
                        }
                        else
                        {
                            resultLines.Add($"{experimentName}\tFailure");
                        }

                    }

                    experimentIdList.Clear();
                    _logger.LogInformation($"LoadDataStore: load {sqliteFullPath} end");
                }
                // Produces text such as "( Successful 3/4, Failed 1 )" after the localized success
                // prefix. Skipped experiments appear in neither number because they were taken out
                // of Total.
                var resultString = Strings.ImportSuccessful + string.Format("( {0} {1}/{2}, {3} {4} )", Strings.Successful, successfulExperiment, dialogViewModel.Total, Strings.strFailed, dialogViewModel.Total - successfulExperiment);
                dialogViewModel.SetMessage(resultString);
                // The tab-separated report is written, and offered in the dialog, only when at
                // least one counted experiment failed.
                if (successfulExperiment != dialogViewModel.Total)
                {
                    WriteLogResultsToFile(resultLines);
                    dialogViewModel.ShowImportLog = true;
                }
                this.ImportStatus = dialogViewModel.Message;
                ShowDone = true;
                dialogViewModel.IsFinished = true;
            }), this._tokenSource.Token).ContinueWith((task =>
            {
                // Runs after the task however it ended, including after a cancel. It clears
                // IsImporting, audits the finish, pauses half a second on the dispatcher thread,
                // and then queries with the current time filter.
                _dispatcherService.BeginInvoke((() =>
                {
                    IsImporting = false;
                    var eventString = $"Finish importing db Files " + dataStorePath + $".";
                    List<string> details = new List<string> { eventString, string.Empty, "Files" };
                    string description = $@"Finish importing db Files " + dataStorePath + $".";
                    GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Data_Import_Export, AuditEventCategory.Import, AuditEventSeverity.Informational, details, description, Guid.NewGuid(), "Import");
                    Thread.Sleep(500);
                    ReloadExperiments(this.FilterDate);
                }));
            }));
        }

        /// <summary>
        /// Copies the selected database into the temporary folder and returns false on any
        /// exception, so the caller falls back to the original file.
        /// </summary>
        private bool CopyDataStore(string dataStorePath, string sqliteFullPath)
        {
            try
            {
                // The folder is taken as the text before the last '/'. If the path has no '/',
                // LastIndexOf returns -1, Remove throws, and the method returns false.
                var destination = sqliteFullPath.Remove(sqliteFullPath.LastIndexOf('/'));

                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }

                // An older copy with the same name is deleted, so after this step the file never
                // exists and File.Copy always runs.
                if (File.Exists(sqliteFullPath))
                {
                    File.Delete(sqliteFullPath);
                }

                // Check if the file exists
                if (!File.Exists(sqliteFullPath))
                {
                    File.Copy(dataStorePath, sqliteFullPath);
                }

                // Every other file in the temporary folder is deleted, leaving only the copy just
                // made.
                var files = Directory.GetFiles(destination);
                // Delete extra files
                foreach (var file in files)
                {
                    if (Path.GetFullPath(file) != Path.GetFullPath(sqliteFullPath))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Copy DataStore {dataStorePath} to {sqliteFullPath} failed: {e.Message}");
                return false;
            }

            return true;
        }
        #endregion

        #region Import Data
        /// <summary>
        /// Imports the selected .ned or .sql files one by one. When the security policy forbids
        /// instrument data files, the dialog offers .ned only and a .sql file is not imported. A
        /// file with any other extension is counted as a failure with an empty error.
        /// </summary>
        private void ImportExperiment()
        {
            var openFileDialog = new OpenFileDialog();
            string filter = string.Format(Strings.OFDFilter, ".ned;*.sql");
            // The policy is only consulted when security is active. When it applies, the file
            // filter offers .ned only, and .sql files picked anyway fail the extension test below.
            var preventInstrumentDataFile = !GlobalSettings.HasNoSecurity && GlobalSettings.SecurityService.GetBooleanPolicyValue("options PreventImportOfInstrumentDataFile");
            if (preventInstrumentDataFile)
            {
                filter = string.Format(Strings.OFDFilter, ".ned");
            }
            openFileDialog.Filter = filter;
            openFileDialog.Multiselect = true;

            bool? result = openFileDialog.ShowDialog();
            if (result != true)
            {
                return;
            }

            var lstFileNames = openFileDialog.FileNames.ToList();

            var isSuccessfulImport = false;
            // A fresh token source for this import. Both the task and its continuation take its
            // token.
            _tokenSource = new CancellationTokenSource();

            IsImporting = true;
            this.ImportStatus = Strings.DataTransferInProgress;

            // The dialog counts selected files, so Total equals the number of files chosen.
            var viewModel = new DataImportingDialogViewModel(this._dialogService)
            {
                Total = lstFileNames.Count,
                Completed = 0,
                CancelImportCommand = new DelegateCommand(CancelImport),
                FolderPath = this.importLogFolder,
                ShowImportLog = false
            };

            //// Open the importing dialog
            _dialogService.ShowImportingDialogAsync(viewModel);

            var resultLines = new List<string>();
            resultLines.Add("FileName\tStatus\tError"); // Adding the first line

            string errorMsg = string.Empty;
            int successfulFileCount = 0;
            // Reset for each import. It collects the ids of experiments imported successfully so
            // that ShowSignDialogAndReturn can sign exactly those.
            _importedExperimentIds = new List<Guid>();

            Task.Run((() =>
            {
                var eventString = $"Start importing Files.";
                List<string> details = new List<string> { eventString, string.Empty, "Files" };
                string description = $@"Start importing Files.";
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Data_Import_Export, AuditEventCategory.Import, AuditEventSeverity.Informational, details, description, Guid.NewGuid(), "Import");
                foreach (var fileName in lstFileNames)
                {
                    // On cancel, the dialog closes and the signature prompt opens for the
                    // experiments imported so far. Because the token is now cancelled, the
                    // continuation below is cancelled instead of run, so this branch does its own
                    // signing and auditing.
                    if (_tokenSource.IsCancellationRequested)
                    {
                        viewModel.Close();
                        IsImporting = false;
                        ShowSignDialogAndReturn();
                        eventString = $"Cancelled importing Files.";
                        details = new List<string> { eventString, string.Empty, "Files" };
                        description = $@"Cancelled importing Files.";
                        GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Data_Import_Export, AuditEventCategory.Import, AuditEventSeverity.Informational, details, description, Guid.NewGuid(), "Import");
                        return;
                    }

                    isSuccessfulImport = false;
                    errorMsg = string.Empty;
                    try
                    {
                        // The extension test ignores case, so ".NED" and ".Sql" are accepted.
                        if (fileName.ToLowerInvariant().EndsWith(".ned"))
                        {
                            // The file must pass its hash check before it is imported. A failed
                            // check records a corrupt-file error naming the file.
                            if (Validater.ValidateDataHash(fileName))
                            {
                                var importer = new NedImporter(_dataEngineClient);
                                var experimentId = importer.Import(fileName);
                                // An importer that returns Guid.Empty counts as a failure with an
                                // empty error text.
                                if (experimentId != Guid.Empty)
                                {
                                    _importedExperimentIds.Add(experimentId);
                                    isSuccessfulImport = true;
                                }
                            }
                            else
                            {
                                errorMsg = string.Format(Strings.DataImportCorrupt, fileName);
                                isSuccessfulImport = false;
                            }
                            
                        }
                        else if (fileName.ToLowerInvariant().EndsWith(".sql") && !preventInstrumentDataFile)
                        {
                            // A .sql file must pass its checksum test, otherwise an invalid-file
                            // error naming the file is recorded.
                            if (Validater.IsSQLChecksumValid(fileName))
                            {
                                var importer = new SqlImporter(_dataEngineClient);
                                var experimentId = importer.Import(fileName);
                                if (experimentId != Guid.Empty)
                                {
                                    _importedExperimentIds.Add(experimentId);
                                    isSuccessfulImport = true;
                                }
                            }
                            else
                            {
                                errorMsg = string.Format(Strings.InvalidNanoDropSQLFile, fileName);
                                isSuccessfulImport = false;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from validation or import fails only this file, and its
                        // message goes into the report line.
                        isSuccessfulImport = false;
                        errorMsg = e.Message;
                        _logger.LogInformation($"Import sql file {fileName} failed {e.Message} ");
                    }

                    _logger.LogInformation($"Import sql file {fileName} end");
                    // Completed advances for every file, whether it succeeded or failed.
                    viewModel.Completed += 1;

                    var file = Path.GetFileNameWithoutExtension(fileName);
                    if (isSuccessfulImport)
                    {
                        successfulFileCount++;
                        resultLines.Add(file + "\tSuccess");
                    }
                    else
                    {
                        resultLines.Add(file + "\tFailure" + "\t" + errorMsg);
                    }
                }

                // Marks the import finished and builds the same "( Successful x/y, Failed z )"
                // summary as the database import. The report is written only when some file
                // failed.
                this.IsImporting = false;
                viewModel.IsFinished = true;
                var resultString = Strings.ImportSuccessful + string.Format("( {0} {1}/{2}, {3} {4} )", Strings.Successful, successfulFileCount, viewModel.Total, Strings.strFailed, viewModel.Total - successfulFileCount);
                viewModel.SetMessage(resultString);
                if (successfulFileCount != viewModel.Total)
                {
                    WriteLogResultsToFile(resultLines);
                    viewModel.ShowImportLog = true;
                }
                this.ImportStatus = viewModel.Message;
                this.ShowDone = true;
            }), _tokenSource.Token).ContinueWith((task =>
             {
                 // Runs on the dispatcher only when the import was not cancelled. It audits the
                 // finish, asks for a signature if security is active and the ForceSignImporting
                 // policy is set, then pauses half a second and reloads.
                 _dispatcherService.BeginInvoke((() =>
                {
                    var eventString = $" Finish importing Files.";
                    List<string> details = new List<string> { eventString, string.Empty, "Files" };
                    string description = $@" Finish importing Files.";
                    GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Data_Import_Export, AuditEventCategory.Import, AuditEventSeverity.Informational, details, description, Guid.NewGuid(), "Import");
                     if (!GlobalSettings.HasNoSecurity && GlobalSettings.SecurityService.GetBooleanPolicyValue("options ForceSignImporting")) ShowSignDialogAndReturn();
                     Thread.Sleep(500);
                     ReloadExperiments(this.FilterDate);
                 }));
             }), _tokenSource.Token);
        }

        /// <summary>
        /// Filled during ImportExperiment and read later by the sign dialog callback, so it must
        /// not be replaced while a signature is pending.
        /// </summary>
        private List<Guid> _importedExperimentIds;

        /// <summary>
        /// Opens the sign dialog on the UI thread. Only a result carrying VerifyResult set to true
        /// leads to signing. A cancelled dialog is audited, and any other unverified outcome
        /// returns silently.
        /// </summary>
        private void ShowSignDialogAndReturn()
        {
            Extensions.RunOnUI( () =>
            {
                _dialogService.ShowSignDialog(new DialogParameters { { "Reason", "Import" } }, delegate (IDialogResult result)
                {
                    if (!result.Parameters.TryGetValue("VerifyResult", out bool verifyResult) || !verifyResult)
                    {
                        if (result.Result == ButtonResult.Cancel)
                        {
                            var eventString = $"The signature for imported experiments is cancelled.";
                            List<string> details = new List<string> { eventString, "", "" };
                            GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Data_Import_Export, AuditEventCategory.Signature, AuditEventSeverity.Informational, details, "", Guid.NewGuid(), "Signature");
                        }
                        return;
                    }

                    result.Parameters.TryGetValue("ReasonString", out string ReasonString);
                    result.Parameters.TryGetValue("Username", out string Username);
                    // The signed-event handler is attached before the request and detaches itself
                    // in its finally block, so each signing request is handled once.
                    _eventAggregator.GetEvent<PubSubEvent<IExperimentsSignedEvent>>().Subscribe(HandleExperimentsSignedEvent);
                    _signatureEngineClient.SignExperiments(_importedExperimentIds, Username, ReasonString);
                });
            } );
        }

        /// <summary>
        /// Reports the signing result to the user and the audit trail. A failed result only shows a
        /// message box, a success shows a notification and writes an audit entry, and an exception
        /// while doing so is audited as a signature failure.
        /// </summary>
        private void HandleExperimentsSignedEvent(IExperimentsSignedEvent message)
        {
            try
            {
                if (!message.IsSucceeded)
                {
                    Extensions.RunOnUI(() =>
                    {
                        MessageBoxWPF.Show("Sign failed.");
                    });
                    return;
                }

                Extensions.RunOnUI(() =>
                {
                    _dialogService.ShowNotification(Strings.VerifySignedMethod, Strings.SuccessfullySignedExperiment);
                });

                var eventString = $"The imported experiments were signed";
                List<string> details = new List<string> { eventString, message.Reason, "" };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Data_Import_Export, AuditEventCategory.Signature, AuditEventSeverity.Informational, details, "", Guid.NewGuid(), "Signature");
            }
            catch (Exception)
            {
                var eventString = $"Signature for the imported experiments was failed";
                List<string> details = new List<string> { eventString, message.Reason, "" };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.NDOV2_AuditTrail_Electronic_Signature_Failure, AuditEventCategory.Signature, AuditEventSeverity.Informational, details, "", Guid.NewGuid(), "Signature");
            }
            finally
            {
                _eventAggregator.GetEvent<PubSubEvent<IExperimentsSignedEvent>>().Unsubscribe(HandleExperimentsSignedEvent);
            }
        }

        /// <summary>
        /// Answering No leaves the import running. The cancellation message is logged in either
        /// case.
        /// </summary>
        private void CancelImport()
        {
            var result = MessageBoxWPF.Show(Strings.CancelImportConfirmation, string.Empty, MessageBoxButton.YesNo);
            if (result == MessageBoxWPF.MessageBoxResultWPF.Yes)
            {
                // Only signals the token; the running import loop stops at its next check between
                // items.
                this._tokenSource.Cancel();
                this.ImportStatus = Strings.ImportCancelled;
                ShowDone = true;
            }
            _logger.LogInformation(Strings.ImportCancelled);
        }

        #endregion

        #region Reload
        /// <summary>
        /// Public entry point that restarts at page 1 and queries with the current filters.
        /// </summary>
        public void ReloadFirstPageExperiments()
        {
            CurrentPage = 1;
            ReloadExperiments();
        }

        /// <summary>
        /// Attaches the one-shot result handler and then sends the query with the lower-cased
        /// search text, the mapped application type, the time range from TimeFilter and the current
        /// page window.
        /// </summary>
        private void ReloadExperiments()
        {
            _eventAggregator.GetEvent<PubSubEvent<IExperimentsQueryEvent>>().Subscribe(HandleExperimentsQueryEvent);
            var filterDate = GetFilterDate();
            string applicationType = string.Empty;
            if (ApplicationFilter != null && DicApplicationType.ContainsKey(ApplicationFilter))
            {
                applicationType = DicApplicationType[ApplicationFilter];
            }
            _dataEngineClient.QueryExperimentList(FilterString.ToLower(), applicationType, filterDate, this.QueryOffSet, this.PageSize);
        }

        /// <summary>
        /// Same query as the overload above, except that the caller supplies the cut-off date.
        /// </summary>
        private void ReloadExperiments(DateTime filterDate)
        {
            _eventAggregator.GetEvent<PubSubEvent<IExperimentsQueryEvent>>().Subscribe(HandleExperimentsQueryEvent);
            string applicationType = string.Empty;
            if (ApplicationFilter != null && DicApplicationType.ContainsKey(ApplicationFilter))
            {
                applicationType = DicApplicationType[ApplicationFilter];
            }
            _dataEngineClient.QueryExperimentList(FilterString.ToLower(), applicationType, filterDate, this.QueryOffSet, this.PageSize);
        }

        /// <summary>
        /// Maps the selected time range text to a cut-off date. Last week, month, six months and
        /// year subtract 7, 30, 180 and 365 days from now, All time uses DateTime.MinValue, and a
        /// null selection or unrecognised text falls back to 7 days.
        /// </summary>
        private DateTime GetFilterDate()
        {
            var filterDate = DateTime.Now.Subtract(TimeSpan.FromDays(7));
            if (TimeFilter == null)
            {
                return filterDate;
            }
            else if (TimeFilter.Content.ToString() == Strings.lastWeek)
            {
                filterDate = DateTime.Now.Subtract(TimeSpan.FromDays(7));

            }
            else if (TimeFilter.Content.ToString() == Strings.lastMonth)
            {
                filterDate = DateTime.Now.Subtract(TimeSpan.FromDays(30));

            }
            else if (TimeFilter.Content.ToString() == Strings.lastSixMonths)
            {
                filterDate = DateTime.Now.Subtract(TimeSpan.FromDays(180));

            }
            else if (TimeFilter.Content.ToString() == Strings.lastYear)
            {
                filterDate = DateTime.Now.Subtract(TimeSpan.FromDays(365));

            }
            else if (TimeFilter.Content.ToString() == Strings.AllTime)
            {
                filterDate = DateTime.MinValue;

            }
            return filterDate;
        }

        #endregion

        #region Navigation

        private bool AllowImport()
        {
            // Import is always allowed at the command level. The policy checks happen inside
            // ImportExperiment.
            return true;
        }

        public DelegateCommand ExperimentDoubleClickCommand { get; }
        private void OnExperimentDoubleClicked()
        {
            var experiment = this.SelectedExperimentItem;

            // Routes by ApplicationSubType to the matching measurement view. A null selection or
            // an unlisted subtype matches no case, so nothing happens.
            switch (experiment?.ApplicationSubType)
            {
                case "UVVis":
                    NavigateTo(ApplicationViewName.UvVisMeasureView.ToString(), experiment);
                    break;

                case "CustomMethodWithStandards":
                case "CustomMethodWithFormula":
                case "CustomMethodWithAdvancedStdCurve":
                    NavigateTo(ApplicationViewName.CustomRunView.ToString(), experiment);
                    break;

                case "DiagnosticsCamera":
                    NavigateTo(ApplicationViewName.PedestalImageCheckView.ToString(), experiment);
                    break;

                case "DiagnosticsIntensityCheck":
                    NavigateTo(ApplicationViewName.IntensityCheckView.ToString(), experiment);
                    break;

                case "DiagnosticsPV":
                    NavigateTo(ApplicationViewName.PerformanceVerificationRunView.ToString(), experiment);
                    break;

                case "dsDNA":
                case "ssDNA":
                case "RNA":
                case "oDNA":
                case "oRNA":
                case "CustomNucleic":
                    NavigateTo(ApplicationViewName.NucleicAcidMeasureView.ToString(), experiment);
                    break;

                case "Abs":
                case "Bsa":
                case "LgG":
                case "Lysozyme":
                case "OtherProteinE1":
                case "OtherProteinEmw":
                    // These protein subtypes are shared by two applications, so the major type
                    // picks the view. Any other major type leaves the double-click without effect.
                    if (experiment?.ApplicationType == "ProteinA280")
                        NavigateTo(ApplicationViewName.ProteinA280MeasureView.ToString(), experiment);
                    else if (experiment?.ApplicationType == "ProteinsAndLabels")
                        NavigateTo(ApplicationViewName.ProteinsAndLabelsMeasureView.ToString(), experiment);
                    break;

                case "ProteinA205MethodScopes":
                case "ProteinA205Method31":
                case "ProteinA205MethodOther":
                    NavigateTo(ApplicationViewName.ProteinA205MeasureView.ToString(), experiment);
                    break;

                // Both spellings of the subtype open the same view.
                case "Microarray":
                case "MicroArray":
                    NavigateTo(ApplicationViewName.MicroArrayMeasureView.ToString(), experiment);
                    break;

                case "ProteinsAndLabels":
                    NavigateTo(ApplicationViewName.ProteinsAndLabelsMeasureView.ToString(), experiment);
                    break;

                case "ProteinBCA":
                case "ProteinBradford":
                case "ProteinLowry":
                case "ProteinPierce660nm":
                    NavigateTo(ApplicationViewName.ColorimetricsMeasureView.ToString(), experiment);
                    break;
            }
        }

        /// <summary>
        /// Builds the report folder under the machine-wide application data folder and creates it
        /// if absent. A failure is only logged, and reports written later may then fail in turn.
        /// </summary>
        private void InitializeLogFolder()
        {
            try
            {
                this.importLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                this.importLogFolder = Path.Combine(this.importLogFolder, "Brimerel Scientific\\NanoDrop One\\Logs\\ImportReport");
                if (!Directory.Exists(this.importLogFolder))
                {
                    Directory.CreateDirectory(this.importLogFolder);
                }
            }
            catch (Exception e)
            {
                this._logger.LogError("Create the ImportReport folder failed:" + e.Message);
            }
        }

        protected void WriteLogResultsToFile(List<String> resultLines)
        {
            // A null or empty list writes nothing. In practice the header line means both callers
            // pass at least one line.
            if (resultLines == null || !resultLines.Any())
            {
                return;
            }

            try
            {
                // The name carries the date and a 24-hour time to the second, so two reports in
                // the same second share a name and the second write replaces the first.
                var fullLogName = string.Format("ImportReportResult_{0:yyyy-MM-dd HHmmss}.tsv", DateTime.Now);

                var logPath = Path.Combine(this.importLogFolder, fullLogName);
                // Lines are joined with CRLF and written as UTF-8, which gives a tab-separated
                // file whose first line is the header row.
                var log = resultLines.Join("\r\n");
                File.WriteAllText(logPath, log, System.Text.Encoding.UTF8);
            }
            catch (Exception exception)
            {
                this._logger.LogError("Import report logs failed:" + exception.Message);
            }
        }

        private void NavigateTo(string viewName, Experiment experiment)
        {
            // The target view receives the experiment, a "History" marker and the subtype name.
            // Every view is requested in the "ContentRegion" region.
            var parameters = new NavigationParameters
            {
                { "LoadedExperiment", experiment },
                { "History", "History" },
                { "ApplicationTypeName", experiment.ApplicationSubType }
            };

            this._regionManager.RequestNavigate("ContentRegion", viewName, parameters);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A bool left in the region context is consumed by setting it back to null, and the
            // list reloads with the current search and page kept. Any other context clears the
            // search text and returns to page 1 before reloading.
            if (navigationContext.NavigationService.Region.Context is bool)
            {
                navigationContext.NavigationService.Region.Context = null;
                ReloadExperiments();
            }
            else
            {
                this.FilterString = string.Empty;
                this.CurrentPage = 1;
                ReloadExperiments();
            }

            // Announces that the experiment list is now the active application view.
            this._eventAggregator.GetEvent<ApplicationChangeEvent>().Publish(ApplicationViewName.ExperimentList);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Clearing the selection also hides the menu. The reload sends a new query even though
            // the view is being left.
            SelectedExperimentItem = null;
            ReloadExperiments();
        }
        #endregion
    }
}
