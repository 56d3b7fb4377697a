/*
 * Sign-up step of the setup wizard. The Save command is enabled only when every field is filled
 * and valid and the two passwords are the same. The account is then added on a BackgroundWorker,
 * and on success the wizard moves on to MachinePage; otherwise a message says why. Go back returns
 * to the welcome page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace Garlerel.Windows.UserSetupPages
{
    /// <summary>
    /// Interaction logic for NewUserPage.xaml
    /// </summary>
    public partial class NewUserPage : Page
    {
        /// <summary>
        /// Taken from the page's resources in the constructor. DoWork stores the service's answer
        /// in _addUserResult, and RunWorkerCompleted reads it back after the worker has finished.
        /// </summary>
        private readonly BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Holds a meaningful value only when the worker ended without an exception. An exception
        /// in AddUser leaves whatever an earlier attempt stored, so RunWorkerCompleted reads this
        /// only when e.Error is null.
        /// </summary>
        private API.AddUserResult _addUserResult;

        public NewUserPage()
        {
            InitializeComponent();
            _backgroundWorker = (BackgroundWorker)FindResource("backgroundWorker");
        }

        private void newUserPage_Loaded(object sender, RoutedEventArgs e)
        {
            gridUserDetails.DataContext = App.CurrentUser;
            usernameTextbox.Focus();
        }

        /// <summary>
        /// Both boxes are copied on every change, whichever box raised it. That keeps BoundPassword
        /// and BoundConfirmPassword current for the equality test in SaveCommandBinding_CanExecute.
        /// </summary>
        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A PasswordBox can't be bound, so the passwords reach the user here.
            App.CurrentUser.BoundPassword = passwordBox.Password;
            App.CurrentUser.BoundConfirmPassword = confirmPasswordBox.Password;
        }

        private void goBackButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(
                new Uri("/Garlerel;component/Windows/UserSetupPages/WelcomePage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// The confirm box is never tested for being empty on its own: the password must be
        /// non-empty, and the confirm box must equal it. For example, "abc" against an empty
        /// confirm box fails the equality test, so Save stays disabled. Validation.GetHasError
        /// reports the errors of the text boxes' bindings.
        /// </summary>
        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = usernameTextbox.Text != string.Empty && emailTextbox.Text != string.Empty &&
                passwordBox.Password != string.Empty &&
                !Validation.GetHasError(usernameTextbox) && !Validation.GetHasError(emailTextbox) &&
                App.CurrentUser.BoundPassword == App.CurrentUser.BoundConfirmPassword;
        }

        private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Disabling the button keeps a second click from calling RunWorkerAsync while the
            // worker is busy, which would throw InvalidOperationException.
            signUpButton.IsEnabled = false;
            signUpButton.Content = "Connecting...";
            _backgroundWorker.RunWorkerAsync();
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and touches no controls, only CurrentUser's fields. It
            // sends BoundPassword because Password is set only after the service accepts the
            // account.
            _addUserResult = API.Calls.AddUser(App.CurrentUser.Username, App.CurrentUser.Email, App.CurrentUser.BoundPassword);
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The button is restored before the outcome is examined, so the user can retry after
            // any failure.
            signUpButton.IsEnabled = true;
            signUpButton.Content = "Sign up";

            // An exception thrown inside AddUser arrives here as e.Error and is reported as a
            // connection failure.
            switch (e.Error == null ? _addUserResult : API.AddUserResult.ConnectionFailed)
            {
                case API.AddUserResult.Success:
                    // Password takes the new value only on success, so a refused sign-up leaves it
                    // as it was.
                    App.CurrentUser.Password = App.CurrentUser.BoundPassword;
                    NavigationService.Navigate(
                        new Uri("/Garlerel;component/Windows/UserSetupPages/MachinePage.xaml", UriKind.Relative));
                    break;
                case API.AddUserResult.UserExists:
                    usernameTextbox.Focus();
                    MessageBox.Show(
                        "This username is already taken.  Please choose another.",
                        "Sign up failed.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    break;
                case API.AddUserResult.EmailUsed:
                    emailTextbox.Focus();
                    MessageBox.Show(
                        "This email address has already been used.  Please sign in or use another.",
                        "Sign up failed.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    break;
                case API.AddUserResult.ConnectionFailed:
                    MessageBox.Show(
                        "Please check your internet connection and try again " +
                        "in a few moments.", "Connection failed.",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }
    }
}
