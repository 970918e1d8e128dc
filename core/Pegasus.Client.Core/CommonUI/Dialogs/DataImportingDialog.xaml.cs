/*
 * Code-behind of the import progress window: it loads its XAML and closes the window when the
 * close button is clicked.
 */
using System.Windows;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    public partial class DataImportingDialog : Window
    {
        public DataImportingDialog()
        {
            InitializeComponent();
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
