// Stand-in for Prism's navigation and dialog types (Prism is not served here); the WPF region manager
// and dialog service that use them are in stubs/Prism.Wpf.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Common
{
    public class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        /// <summary>
        /// Only a value that already is a T matches; Prism's TryGetValue also converts values, such
        /// as strings to numbers or enums.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key == key && entry.Value is T typed)
                {
                    value = typed;
                    return true;
                }
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Regions
{
    using Prism.Common;

    public class NavigationParameters : ParametersBase
    {
    }

    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    public interface IRegion
    {
        object Context { get; set; }
    }

    public interface IRegionNavigationService
    {
        IRegion Region { get; }
    }

    /// <summary>
    /// Carries no target Uri; Prism's NavigationContext is built with one and exposes it.
    /// </summary>
    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, NavigationParameters parameters)
        {
            NavigationService = navigationService;
            Parameters = parameters;
        }

        public IRegionNavigationService NavigationService { get; }

        public NavigationParameters Parameters { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }
}

namespace Prism.Services.Dialogs
{
    using Prism.Common;

    public class DialogParameters : ParametersBase
    {
    }

    public enum ButtonResult
    {
        None,
        OK,
        Cancel
    }

    public interface IDialogResult
    {
        DialogParameters Parameters { get; }
        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result, DialogParameters parameters)
        {
            Result = result;
            Parameters = parameters;
        }

        public DialogParameters Parameters { get; }

        public ButtonResult Result { get; }
    }

    public interface IDialogService
    {
        void ShowDialog(string name, DialogParameters parameters, Action<IDialogResult> callback);
    }
}
