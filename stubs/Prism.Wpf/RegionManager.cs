// Stand-in for Prism's WPF region manager (Prism is not served here): a region is a ContentControl by name.
// Navigation shows the view registered with RegisterForNavigation, with its view model as DataContext; a name
// that nobody registered here (a view of another module of the host program) shows a placeholder with Back.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public class RegionManager : IRegionManager
    {
        private readonly Container _container;
        private readonly Dictionary<string, ContentRegion> _regions = new Dictionary<string, ContentRegion>();

        public RegionManager(Container container)
        {
            _container = container;
        }

        public void AddRegion(string regionName, ContentControl control)
        {
            _regions[regionName] = new ContentRegion(control);
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            var region = _regions[regionName];
            // Prism asks a current view or view model that implements IConfirmNavigationRequest
            // before leaving it. This stub calls OnNavigatedFrom at once, so nothing can cancel
            // the navigation.
            var context = new NavigationContext(region, navigationParameters ?? new NavigationParameters());
            ((region.Control.Content as FrameworkElement)?.DataContext as INavigationAware)?.OnNavigatedFrom(context);

            if (!region.Views.TryGetValue(source, out var view) || !(view.DataContext is INavigationAware target && target.IsNavigationTarget(context)))
            {
                if (_container.Navigation.TryGetValue(source, out var registration))
                {
                    view = (FrameworkElement)_container.Resolve(registration.View);
                    view.DataContext = _container.Resolve(registration.ViewModel);
                    region.Views[source] = view;
                }
                else
                {
                    // A name that nobody registered gets a placeholder here, whereas Prism reports
                    // the navigation as failed through its result callback.
                    view = CreatePlaceholder(regionName, region, source, context.Parameters);
                }
            }

            region.Source = source;
            region.Control.Content = view;
            (view.DataContext as INavigationAware)?.OnNavigatedTo(context);
        }

        private FrameworkElement CreatePlaceholder(string regionName, ContentRegion region, string source, NavigationParameters parameters)
        {
            parameters.TryGetValue("LoadedExperiment", out object experiment);
            var returnTo = region.Source;
            var experimentName = new TextBlock();
            experimentName.SetBinding(TextBlock.TextProperty, "Name");
            var back = new Button { Content = "Back", HorizontalAlignment = HorizontalAlignment.Left };
            back.Click += (sender, e) =>
            {
                region.Context = true;
                RequestNavigate(regionName, returnTo, null);
            };
            return new StackPanel
            {
                Margin = new Thickness(10),
                DataContext = experiment,
                Children = { new TextBlock { Text = source + " (a view of another module)" }, experimentName, back }
            };
        }

        private class ContentRegion : IRegion, IRegionNavigationService
        {
            public ContentRegion(ContentControl control)
            {
                Control = control;
            }

            public ContentControl Control { get; }

            public Dictionary<string, FrameworkElement> Views { get; } = new Dictionary<string, FrameworkElement>();

            public string Source { get; set; }

            public object Context { get; set; }

            public IRegion Region => this;
        }
    }
}
