/*
 * Last wizard step. Focuses the machine-name box and selects its text so typing replaces it, and
 * the save button closes the hosting dialog with a true result.
 */
using System.Windows;

namespace Garlerel.Windows.UserSetupPages
{
    /// <summary>
    /// Interaction logic for MachinePage.xaml
    /// </summary>
    public partial class MachinePage
    {
        public MachinePage()
        {
            InitializeComponent();
        }

        private void machinePage_Loaded(object sender, RoutedEventArgs e)
        {
            machineNameTextBox.Focus();
            machineNameTextBox.SelectAll();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            window.DialogResult = true;
        }
    }
}
