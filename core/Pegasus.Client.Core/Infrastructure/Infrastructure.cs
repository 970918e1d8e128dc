/*
 * Shared client helpers used by view models and dialogs. RunOnUI blocks its caller until the UI
 * thread has run the action, while DispatcherService.BeginInvoke queues the action and returns at
 * once. Both reach the dispatcher through Application.Current, so the WPF Application must already
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Pegasus.Client.Core.Resources.Localization;
using SecurityInterfaces;

namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>Set by the host program at start.</summary>
    public static class GlobalSettings
    {
        public static ISecurityService SecurityService { get; set; }

        public static bool HasNoSecurity { get; set; }
    }

    public static class Helper
    {
        /// <summary>
        /// Known codes map to the Strings display names, and any other code comes back unchanged:
        /// "Kinetics" gives "Kinetics" and null gives null.
        /// </summary>
        public static string GetApplicationDisplayName(string applicationType)
        {
            switch (applicationType)
            {
                case "UVVis": return Strings.UVVis;
                case "Customs": return Strings.Customs;
                case "DiagnosticsIntensityCheck": return Strings.DiagnosticsIntensityCheck;
                case "DiagnosticsCamera": return Strings.DiagnosticsCamera;
                case "DiagnosticsPV": return Strings.DiagnosticsPV;
                case "NucleicAcid": return Strings.NucleicAcid;
                case "ProteinA280": return Strings.ProteinA280;
                case "ProteinA205": return Strings.ProteinA205;
                case "ProteinsAndLabels": return Strings.ProteinsAndLabels;
                case "Colorimetrics": return Strings.Colorimetrics;
                case "MicroArray": return Strings.MicroArray;
                default: return applicationType;
            }
        }
    }

    public static class Extensions
    {
        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void RunOnUI(Action action)
        {
            // Called on the UI thread itself, this runs the action straight away.
            Application.Current.Dispatcher.Invoke(action);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Items are added one at a time, so a bound view gets one CollectionChanged
            // notification for each item.
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }

    public interface IDispatcherService
    {
        void BeginInvoke(Action action);
    }

    /// <summary>Queues actions on the UI thread's dispatcher.</summary>
    public class DispatcherService : IDispatcherService
    {
        public void BeginInvoke(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
