/*
 * Opens the client's dialogs by name through the Prism dialog service, packing a title or message
 * into DialogParameters where the caller passes plain strings. The import progress window is
 * handled differently: it is built directly, owned by the main window, shown without blocking, and
 * bound to the view model that the import updates.
 */
using System;
using System.Windows;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.Infrastructure.Services
{
    public static class DialogServiceExtensions
    {
        public static void ShowSignDialog(this IDialogService dialogService, DialogParameters parameters, Action<IDialogResult> callback)
        {
            dialogService.ShowDialog("SignDialog", parameters, callback);
        }

        public static void ShowNotification(this IDialogService dialogService, string title, string message)
        {
            dialogService.ShowDialog("NotificationDialog", new DialogParameters { { "Title", title }, { "Message", message } }, null);
        }

        public static void ShowManageTagsDialog(this IDialogService dialogService, DialogParameters parameters)
        {
            dialogService.ShowDialog("ManageTagsDialog", parameters, null);
        }

        public static void ShowLoadDataViewerDatabaseConfirmation(this IDialogService dialogService, string message)
        {
            dialogService.ShowDialog("LoadDataViewerDatabaseConfirmation", new DialogParameters { { "Message", message } }, null);
        }

        /// <summary>Shows the import progress window without waiting for it; callable from any thread.</summary>
        public static void ShowImportingDialogAsync(this IDialogService dialogService, DataImportingDialogViewModel viewModel)
        {
            Extensions.RunOnUI(() =>
            {
                var window = new DataImportingDialog { DataContext = viewModel, Owner = Application.Current.MainWindow };
                // Hooking the window's Close here is what lets DataImportingDialogViewModel.Close
                // shut it; showing the same view model twice adds a second handler.
                viewModel.RequestClose += window.Close;
                window.Show();
            });
        }
    }
}
