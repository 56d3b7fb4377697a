/*
 * Login step of the setup wizard. The Save command is enabled only when both fields are filled and
 * valid. The credential check then runs on a BackgroundWorker so the page stays responsive. Its
 * result is kept in a field and handled on completion: the dialog closes, the wizard moves on to
 * MachinePage, or a message is shown. Go back returns to the welcome page.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace Garlerel.Windows.UserSetupPages
{
    /// <summary>
    /// Interaction logic for ExistingUserPage.xaml
    /// </summary>
    public partial class ExistingUserPage : Page
    {
        private readonly BackgroundWorker _backgroundWorker;
        private API.LoginUserResult _loginUserResult;

        public ExistingUserPage()
        {
            InitializeComponent();
            // The worker is declared in the page resources, which exist only after
            // InitializeComponent, so this lookup must come after that call.
            _backgroundWorker = (BackgroundWorker)FindResource("backgroundWorker");
        }

        private void existingUserPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The details grid takes the shared App.CurrentUser object as its data context, and
            // DoWork later reads that object.
            gridUserDetails.DataContext = App.CurrentUser;
            usernameTextbox.Focus();
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A PasswordBox can't be bound, so the password reaches the user here.
            App.CurrentUser.BoundPassword = passwordBox.Password;
        }

        private void goBackButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(
                new Uri("/Garlerel;component/Windows/UserSetupPages/WelcomePage.xaml", UriKind.Relative));
        }

        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = true;

            // The login button and the Enter key stay disabled while either field is empty or
            // shows a validation error.
            if (usernameTextbox.Text == string.Empty || passwordBox.Password == string.Empty)
            {
                canExecute = false;
            }
            else if (Validation.GetHasError(usernameTextbox) || Validation.GetHasError(passwordBox))
            {
                canExecute = false;
            }
            else
            {
                e.CanExecute = true;
            }

            e.CanExecute = canExecute;
        }

        private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // RunWorkerAsync throws when the worker is already busy, and disabling the button
            // keeps a second click from calling it.
            loginButton.IsEnabled = false;
            loginButton.Content = "Connecting...";
            _backgroundWorker.RunWorkerAsync();
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on a worker thread. BoundPassword is copied into Password before the
            // lookup starts.
            App.CurrentUser.Password = App.CurrentUser.BoundPassword;
            // The result is stored in a field, not in e.Result. RunWorkerCompleted reads it after
            // this method returns, unless it threw.
            _loginUserResult = API.Calls.GetUserInfo();
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            loginButton.IsEnabled = true;
            loginButton.Content = "Login";

            switch (e.Error == null ? _loginUserResult : API.LoginUserResult.ConnectionFailed)
            {
                case API.LoginUserResult.Success:
                    if (App.CurrentUser.IsValid)
                    {
                        Window window = Window.GetWindow(this);
                        // Setting DialogResult closes the window that hosts the wizard. That
                        // window must have been opened with ShowDialog.
                        window.DialogResult = true;
                    }
                    else
                    {
                        NavigationService.Navigate(
                            new Uri("/Garlerel;component/Windows/UserSetupPages/MachinePage.xaml", UriKind.Relative));
                    }
                    break;
                case API.LoginUserResult.NoMatch:
                    // Only the password is cleared, so the user can retype it without entering the
                    // username again.
                    passwordBox.Clear();
                    passwordBox.Focus();
                    MessageBox.Show(
                        "Invalid username and/or password combination.  Please try again.",
                        "Login failed.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    break;
                case API.LoginUserResult.ConnectionFailed:
                    MessageBox.Show(
                        "Please check your internet connection and try again " +
                        "in a few moments.", "Connection failed.",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                default:
                    MessageBox.Show(
                        "An unknown error has occured.", "Error.",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://photoshare.example/users/forgot");
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so a failed browser launch still
                // propagates.
                throw;
            }
        }
    }
}
