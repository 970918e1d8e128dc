/*
 * Wraps MessageBox.Show and returns a local enum whose members reuse the MessageBoxResult values,
 * so the cast in Show keeps the button that was clicked.
 */
using System.Windows;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    public static class MessageBoxWPF
    {
        public enum MessageBoxResultWPF
        {
            None = MessageBoxResult.None,
            OK = MessageBoxResult.OK,
            Cancel = MessageBoxResult.Cancel,
            Yes = MessageBoxResult.Yes,
            No = MessageBoxResult.No
        }

        public static MessageBoxResultWPF Show(string messageBoxText)
        {
            // The one-argument form shows only an OK button, with an empty caption.
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResultWPF Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return (MessageBoxResultWPF)MessageBox.Show(messageBoxText, caption, button);
        }
    }
}
