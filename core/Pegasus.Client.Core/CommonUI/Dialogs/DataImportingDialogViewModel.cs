/*
 * Holds the import progress that the progress window binds to: the counts, a message and state
 * flags, each raising change notification through SetProperty. Close raises RequestClose on the UI
 * thread, where ShowImportingDialogAsync has hooked it to the window's Close, so the view model
 * can end the window without holding a reference to it.
 */
using System;
using Pegasus.Client.Core.Infrastructure;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>The progress of an import, updated from the importing thread.</summary>
    public class DataImportingDialogViewModel : BindableBase
    {
        private int _total;
        private int _completed;
        private bool _showImportLog;
        private bool _isFinished;
        private string _message;

        public DataImportingDialogViewModel(IDialogService dialogService)
        {
        }

        /// <summary>Raised on the UI thread when the window is to close.</summary>
        public event Action RequestClose;

        public int Total
        {
            get { return _total; }
            set { SetProperty(ref _total, value); }
        }

        public int Completed
        {
            get { return _completed; }
            set { SetProperty(ref _completed, value); }
        }

        public DelegateCommand CancelImportCommand { get; set; }

        /// <summary>The folder the import report is written to.</summary>
        public string FolderPath { get; set; }

        public bool ShowImportLog
        {
            get { return _showImportLog; }
            set { SetProperty(ref _showImportLog, value); }
        }

        public bool IsFinished
        {
            get { return _isFinished; }
            set { SetProperty(ref _isFinished, value); }
        }

        public string Message
        {
            get { return _message; }
            // The setter is private, so outside code changes the message only through SetMessage.
            private set { SetProperty(ref _message, value); }
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void Close()
        {
            // Dispatcher.Invoke waits, so Close returns only after the handlers have run on the UI
            // thread; with nothing subscribed, ?. makes it do nothing.
            Extensions.RunOnUI(() => RequestClose?.Invoke());
        }
    }
}
