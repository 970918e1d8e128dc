/*
 * Code-behind for a WPF experiment list that keeps the grid's collection view, each experiment's
 * IsSelected flag and the view model's command states in step with the controls. Filter text or
 * selector changes refresh the grid's default view. The view model reloads the first page on
 * Enter, on backspacing away the last character, or on losing keyboard focus. lastLoadTime, set by
 * the key handler, skips the focus-loss reload for two seconds after a key-triggered load.
 */
using Pegasus.Client.Core.ViewObjects;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Pegasus.Client.Modules.HistoricalData
{
    /// <summary>
    /// Interaction logic for ExperimentListView.xaml
    /// </summary>
    public partial class ExperimentListView : UserControl
    {
        public ExperimentListView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Starts at DateTime.MinValue, so the first focus loss always reloads.
        /// </summary>
        DateTime lastLoadTime;
        #region Filter string

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh re-applies the default view's filtering and sorting to the current items
            // without replacing the source.
            CollectionViewSource.GetDefaultView(DayExperiments.ItemsSource).Refresh();
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //reload the experiments
            if (DayExperiments != null)
                CollectionViewSource.GetDefaultView(DayExperiments.ItemsSource).Refresh();
        }

        #endregion

        //We need to update the list when the selection in DataGrid changed.
        //In most scenarios, the Experiment Item has the Selected State in ViewObject, 
        //so we only need to update the selection state in the related experiment.
    
        private void DayExperiments_OnSelectionChanged(object sender,SelectionChangedEventArgs e)
        {
            foreach (Experiment experiment in DayExperiments.ItemsSource)
            {
                // Items missing from SelectedItems are set back to false, so deselection is
                // mirrored as well as selection.
                experiment.IsSelected = DayExperiments.SelectedItems.Contains(experiment);
            }
            //Button ui should react on the changes.
            ExperimentListViewModel vm = DataContext as ExperimentListViewModel;
            // These commands depend on IsSelected, so they are re-queried only after every flag
            // has been updated.
            vm?.ExportExperimentsCommand.RaiseCanExecuteChanged();
            vm?.DeleteExperimentCommand.RaiseCanExecuteChanged();
            vm?.ManageTagsCommand.RaiseCanExecuteChanged();
        }

        #region Filter button

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var cm = (sender as Button)?.ContextMenu;
            if (cm != null)
            {
                // Anchors the menu to the clicked button; Handled stops the click from bubbling
                // further.
                cm.PlacementTarget = sender as Button;
                cm.IsOpen = true;
            }
            e.Handled = true;
        }

        #endregion

        #region Select all functions

        private void SelectAll_OnClick(object sender, RoutedEventArgs e)
        {
            DayExperiments.SelectAll();
        }

        #endregion

        /// <summary>
        /// 文本框按键，预览按键（优先级更高），回车或清空时读实验
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                LoadExperiment();
                lastLoadTime = DateTime.Now;
            }

            var text = sender as TextBox;


            // Preview runs before the key edits the text, so a length of 1 on Backspace means the
            // box is about to become empty; FilterString is cleared before the reload.
            if (e.Key == Key.Back && text.Text.Length == 1)
            {
                var expViewModel = this.DataContext as ExperimentListViewModel;
                if (expViewModel != null) expViewModel.FilterString = string.Empty;
                LoadExperiment();
                lastLoadTime = DateTime.Now;
            }
        }

        /// <summary>
        /// 读取实验
        /// </summary>
        private void LoadExperiment()
        {
            (DataContext as ExperimentListViewModel)?.ReloadFirstPageExperiments();
        }
        /// <summary>
        /// 丢失键盘焦点时读取实验
        /// </summary>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Example: a key load at 10:00:00 and focus lost at 10:00:01 gives 09:59:59 <
            // 10:00:00, so it returns; focus lost at 10:00:03 reloads.
            if (DateTime.Now.Subtract(TimeSpan.FromSeconds(2)) < lastLoadTime)
            {
                return;
            }
            LoadExperiment();
        }
        private void ComboBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Manually setting the placement because it crashes when bound to ItemHeight
            var combo = sender as ComboBox;
            (combo.Template.FindName("PART_Popup", combo) as Popup).Placement = PlacementMode.Top;
        }
    }
}
