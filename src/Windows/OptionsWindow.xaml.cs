/*
 * Backs the options window. It edits settings on App.CurrentUser and calls User.Save right after
 * each change, so nothing waits for the window to close. Start-at-logon is stored as a "garlerel"
 * value under the current user's Run registry key, holding the executable path. Choosing a sync
 * folder starts watching it, saves the user and can trigger a full scan. On load the window sets
 * up glass or a fallback background, binds the tab control to the current user, sets the radio
 * buttons and checkbox from the saved values, and requests storage statistics.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Dialogs;
using Garlerel.API;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Forms;
using Garlerel.Utility;

namespace Garlerel.Windows {
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : GlassWindow {
        public OptionsWindow() {
            InitializeComponent();
            // The box is checked only when the Run value exists and is not empty, because a
            // missing value reads back as string.Empty.
            systemStart.IsChecked = !regStartupKey.GetValue("garlerel", string.Empty).Equals(string.Empty);
        }

        private void GlassWindow_AeroGlassCompositionChanged(object sender, AeroGlassCompositionChangedEvenArgs e) {
            if (e.GlassAvailable) {
                this.InvalidateVisual();
            } else {
                //glass is not available.  Set the Background property to something so it doesn't look like a mess.
                this.Background = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// Closing needs no extra save, because every setting below is saved when it changes.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void button1_Click(object sender, RoutedEventArgs e) {
            try {
                // Opens the link stored in the "siteLogin" resource with the shell's default
                // handler; any failure is ignored.
                System.Diagnostics.Process.Start(this.FindResource("siteLogin").ToString());
            } catch (Exception) { }
        }

        private void systemStart_Click(object sender, RoutedEventArgs e) {
            try {
                if (systemStart.IsChecked.Value) {
                    // Stores the running assembly's location so the same executable starts at
                    // logon.
                    regStartupKey.SetValue("garlerel", System.Reflection.Assembly.GetExecutingAssembly().Location);
                } else {
                    // Passing false means no exception is thrown when the value is already absent.
                    regStartupKey.DeleteValue("garlerel", false);
                }
            } catch (System.Security.SecurityException) {
                System.Windows.MessageBox.Show("The current user does not have access to the registry.");
            }

        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e) {

            var dialog = new CommonOpenFileDialog {
                IsFolderPicker = true,
                Title = "Select a folder to sync with Garlerel",
                InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures)
            };

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok) {
                // The folder is stored before WatchFolder and the save, so both use the new path;
                // the scan prompt comes last and defaults to Yes.
                App.CurrentUser.Folder = dialog.FileName;
                App.WatchFolder();
                Garlerel.User.User.Save(App.AppDataPath);

                MessageBoxResult result = System.Windows.MessageBox.Show(
                    "Would you like Garlerel to scan this folder and sync all current photos?",
                    "Scan folder?",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes
                );
                if (result == MessageBoxResult.Yes) {
                    App.ScanDirectory(App.CurrentUser.Folder);
                }
            }
        }

        /// <summary>
        /// The key is opened writable once for the class and is ready before the constructor reads
        /// it.
        /// </summary>
        private static readonly Microsoft.Win32.RegistryKey regStartupKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // The handler is attached on load, so later composition changes switch between
            // redrawing and a white background.
            this.AeroGlassCompositionChanged += new AeroGlassCompositionChangedEvent(GlassWindow_AeroGlassCompositionChanged);
            if (this.AeroGlassCompositionEnabled) {
                this.SetAeroGlassTransparency();
            } else {
                this.Background = Brushes.Teal;
            }

            this.tabControl1.DataContext = App.CurrentUser;

            // Any value other than "Copy", including null, selects Move. Setting IsChecked here
            // raises the Checked handler, which saves the same value back.
            if (App.CurrentUser.DropTargetAction == "Copy") {
                copyRadio.IsChecked = true;
            } else {
                moveRadio.IsChecked = true;

            }

            // Unlike the radio buttons, this only responds to Click, so setting it here does not
            // trigger a save.
            if (App.CurrentUser.ShowNotifications == false) {
                notifyCheckBox.IsChecked = false;
            } else {
                notifyCheckBox.IsChecked = true;
            }

            // Called on every load, so the statistics are requested each time the window opens.
            Calls.GetStorageStats();
        }

        private void moveRadio_Checked(object sender, RoutedEventArgs e) {
            // Also runs when Window_Loaded checks this radio, not only when the user clicks it.
            App.CurrentUser.DropTargetAction = "Move";
            User.User.Save(App.AppDataPath);
        }

        private void copyRadio_Checked(object sender, RoutedEventArgs e) {
            App.CurrentUser.DropTargetAction = "Copy";
            User.User.Save(App.AppDataPath);
        }

        private void notifyCheckBox_Click(object sender, RoutedEventArgs e) {
            // Copies the box state to the user setting and saves it at once.
            if(notifyCheckBox.IsChecked.Value == true) {
                App.CurrentUser.ShowNotifications = true;
            } else {
                App.CurrentUser.ShowNotifications = false;
            }
            Garlerel.User.User.Save(App.AppDataPath);
        }

    }

}
