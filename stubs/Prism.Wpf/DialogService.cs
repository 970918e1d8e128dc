// Stand-in for Prism's WPF dialog service (Prism is not served here). The named dialogs belong to other parts
// of the host program; each is shown as one plain window with its name, its parameters, OK and Cancel.
// "SignDialog" (the electronic signature) also asks for a user name.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Services.Dialogs
{
    public class DialogService : IDialogService
    {
        public void ShowDialog(string name, DialogParameters parameters, Action<IDialogResult> callback)
        {
            var panel = new StackPanel { Margin = new Thickness(10), MinWidth = 300 };
            panel.Children.Add(new TextBlock { Text = name, FontWeight = FontWeights.Bold });
            var answer = new DialogParameters();
            foreach (var parameter in parameters ?? new DialogParameters())
            {
                answer.Add(parameter.Key, parameter.Value);
                panel.Children.Add(new TextBlock { Text = $"{parameter.Key}: {Describe(parameter.Value)}" });
            }

            var isSignDialog = name == "SignDialog";
            var userName = new TextBox();
            if (isSignDialog)
            {
                panel.Children.Add(new TextBlock { Text = "User name" });
                panel.Children.Add(userName);
            }

            var window = new Window { Title = name, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, Owner = Application.Current.MainWindow };
            var ok = new Button { Content = "OK", IsDefault = true };
            ok.Click += (sender, e) => window.DialogResult = true;
            panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Children = { ok, new Button { Content = "Cancel", IsCancel = true } } });

            var accepted = window.ShowDialog() == true;
            if (accepted && isSignDialog)
            {
                parameters.TryGetValue("Reason", out string reason);
                answer.Add("VerifyResult", true);
                answer.Add("Username", userName.Text);
                answer.Add("ReasonString", reason);
            }
            callback?.Invoke(new DialogResult(accepted ? ButtonResult.OK : ButtonResult.Cancel, answer));
        }

        private static object Describe(object value)
        {
            return value is ICollection items ? $"{items.Count} item(s)" : value?.GetType().GetProperty("Name")?.GetValue(value) ?? value;
        }
    }
}
