// The start: does the host program's part for the historical-data module and no more.
using System;
using System.Windows;
using System.Windows.Controls;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Modules.HistoricalData;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Stubs;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using SecurityInterfaces;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // The Application is created first because the dispatcher helpers and the dialogs
            // reach it through Application.Current.
            var application = new Application();
            var container = new Container();
            var eventAggregator = new EventAggregator();
            var regionManager = new RegionManager(container);
            // Everything the module resolves is registered before RegisterTypes runs. Both engines
            // publish on this one event aggregator, so their replies reach the module's
            // subscribers.
            container.RegisterInstance<IEventAggregator>(eventAggregator);
            container.RegisterInstance<IDispatcherService>(new DispatcherService());
            container.RegisterInstance<IDataEngineClient>(new InMemoryDataEngine(eventAggregator));
            container.RegisterInstance<ISignatureEngineClient>(new SignatureEngine(eventAggregator));
            container.RegisterInstance<IRegionManager>(regionManager);
            container.RegisterInstance<IDialogService>(new DialogService());
            GlobalSettings.SecurityService = new NoSecurityService();
            GlobalSettings.HasNoSecurity = true;

            // Types are registered before OnInitialized, and both calls use the same container.
            var module = new HistoricalDataModule();
            module.RegisterTypes(container);
            module.OnInitialized(container);

            var contentRegion = new ContentControl();
            var window = new Window { Title = "Historical data", Content = contentRegion, Width = 1100, Height = 700 };
            // The region must be added before it is navigated to by name; the view shown is the
            // one the module registered for ExperimentListView.
            regionManager.AddRegion("ContentRegion", contentRegion);
            regionManager.RequestNavigate("ContentRegion", nameof(ExperimentListView), null);
            // Run shows the window; as the first window created, it becomes MainWindow, which the
            // dialogs take as their owner.
            application.Run(window);
        }
    }
}
