// Stand-in for Ookii.Dialogs.Wpf: only the credential dialog the desktop app calls. It asks for a
// user name and password in a plain window; stored credentials are kept for the application's
// lifetime.
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Ookii.Dialogs.Wpf
{
    public class CredentialDialog : IDisposable
    {
        private static readonly Dictionary<string, NetworkCredential> Store = new Dictionary<string, NetworkCredential>(StringComparer.OrdinalIgnoreCase);

        public bool ShowSaveCheckBox { get; set; }
        public string Target { get; set; }
        public string MainInstruction { get; set; }
        public bool ShowUIForSavedCredentials { get; set; }
        public bool UseApplicationInstanceCredentialCache { get; set; }
        public string WindowTitle { get; set; }
        public string Content { get; set; }
        public bool IsSaveChecked { get; set; }
        public NetworkCredential Credentials { get; private set; }

        public static void StoreCredential(string target, NetworkCredential credential)
        {
            lock (Store) Store[target] = credential;
        }

        public static NetworkCredential RetrieveCredential(string target)
        {
            lock (Store) return Store.TryGetValue(target, out NetworkCredential credential) ? credential : null;
        }

        /// <summary>Keeps the credentials entered under Target for this run.</summary>
        public void ConfirmCredentials(bool confirm)
        {
            // This stores the credentials even when IsSaveChecked is false. Ookii saves them only
            // when the user has ticked the save box.
            if (confirm) StoreCredential(Target, Credentials);
        }

        public bool ShowDialog()
        {
            // This always shows the window and never reads the stored credentials. Ookii returns
            // saved credentials without prompting unless ShowUIForSavedCredentials is set.
            var user = new TextBox();
            var password = new PasswordBox();
            var save = new CheckBox { Content = "Remember my credentials", Visibility = ShowSaveCheckBox ? Visibility.Visible : Visibility.Collapsed };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80 };
            var panel = new StackPanel { Margin = new Thickness(10) };
            foreach (UIElement element in new UIElement[] { new TextBlock { Text = MainInstruction }, new TextBlock { Text = Content }, new Label { Content = "User name" }, user, new Label { Content = "Password" }, password, save, ok })
                panel.Children.Add(element);
            var window = new Window { Title = WindowTitle, Content = panel, SizeToContent = SizeToContent.WidthAndHeight };
            ok.Click += (s, e) => window.DialogResult = true;
            if (window.ShowDialog() != true) return false;
            Credentials = new NetworkCredential(user.Text, password.SecurePassword);
            IsSaveChecked = save.IsChecked == true;
            return true;
        }

        public void Dispose()
        {
        }
    }
}
