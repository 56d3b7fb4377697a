/*
 * First page of the setup wizard. Each button sends the hosting frame to the next page by pack
 * URI: NewUserPage for sign-up or ExistingUserPage for login. The page therefore only works while
 * hosted in a navigation container.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Garlerel.Windows.UserSetupPages
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page
    {
        public WelcomePage()
        {
            InitializeComponent();
        }

        private void newUserButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(
                new Uri("/Garlerel;component/Windows/UserSetupPages/NewUserPage.xaml", UriKind.Relative));
        }

        private void existingUserButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(
                new Uri("/Garlerel;component/Windows/UserSetupPages/ExistingUserPage.xaml", UriKind.Relative));
        }

    }
}
