/*
 * Prism module that registers ExperimentListView with ExperimentListViewModel for navigation;
 * OnInitialized does nothing further.
 */
using Prism.Ioc;
using Prism.Modularity;

namespace Pegasus.Client.Modules.HistoricalData
{
	public class HistoricalDataModule : IModule
	{
		public void OnInitialized(IContainerProvider containerProvider)
		{
		}

		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
			containerRegistry.RegisterForNavigation<ExperimentListView, ExperimentListViewModel>();
		}
	}
}
