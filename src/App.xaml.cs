/*
 * The application: the signed-in user that the windows bind and the service calls read, where the
 * settings are kept, and the sync folder's lock and scan. It runs once for each user: on start it
 * writes the default settings on a first run, signs in with the stored user or through the setup
 * wizard, registers this machine, saves the user and puts its icon in the tray until Exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Garlerel.API;
using Garlerel.Model;
using Garlerel.Utility;
using Garlerel.Windows;
using Garlerel.Windows.XP;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Shell;

namespace Garlerel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        public static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Garlerel\\";
        public static readonly string SettingsPath = AppDataPath + "Settings.xml";

        public static User.User CurrentUser { get; set; }

        private static TaskbarIcon _trayIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (!SingleInstance.InitializeAsFirstInstance("Garlerel", this, e.Args))
            {
                Shutdown();
                return;
            }

            // First run: MainWindow's Loaded writes the default settings file.
            if (!File.Exists(SettingsPath))
            {
                MainWindow firstRun = new MainWindow();
                firstRun.Loaded += delegate { firstRun.Close(); };
                firstRun.ShowDialog();
            }

            CurrentUser = new User.User();
            XElement storedUser = XElement.Load(SettingsPath).Element("User");
            if (storedUser != null)
            {
                CurrentUser.Username = (string)storedUser.Element("Username");
                CurrentUser.Password = Crypto.DecryptString((string)storedUser.Element("Password"), "Garlerel");
            }

            if (storedUser == null || Calls.GetUserInfo() != LoginUserResult.Success)
            {
                if (!ShowWizard("WelcomePage.xaml"))
                {
                    Shutdown();
                    return;
                }
                storedUser = XElement.Load(SettingsPath).Elements("User").FirstOrDefault(user => (string)user.Element("Username") == CurrentUser.Username);
            }

            if (storedUser != null)
            {
                CurrentUser.MachineID = (string)storedUser.Element("MachineID");
                CurrentUser.RootAlbum = (string)storedUser.Element("RootAlbum");
                CurrentUser.DropTargetAction = (string)storedUser.Element("DropTargetAction");
                CurrentUser.ShowNotifications = (bool)storedUser.Element("ShowNotifications");
            }

            // Registers this machine, and its root album, under a name that no other machine of
            // the user's has.
            while (string.IsNullOrEmpty(CurrentUser.MachineID))
            {
                AddMachineResult result = Calls.AddMachine(CurrentUser.Machine);
                if (result == AddMachineResult.ConnectionFailed)
                {
                    MessageBox.Show(
                        "Please check your internet connection and try again " +
                        "in a few moments.", "Connection failed.",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown();
                    return;
                }
                if (result == AddMachineResult.MachineExists && !ShowWizard("MachinePage.xaml"))
                {
                    Shutdown();
                    return;
                }
            }

            if (string.IsNullOrEmpty(CurrentUser.Folder))
                CurrentUser.Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Garlerel");
            User.User.Save(AppDataPath);

            ContextMenu menu = new ContextMenu();
            menu.Items.Add(TrayMenuItem("Drop target", ShowDropTarget));
            menu.Items.Add(TrayMenuItem("Options", () => new OptionsWindow().Show()));
            menu.Items.Add(TrayMenuItem("Exit", Shutdown));
            _trayIcon = new TaskbarIcon { Icon = System.Drawing.SystemIcons.Application, ToolTipText = "Garlerel", ContextMenu = menu };
            _trayIcon.ForceCreate(false);
        }

        /// <summary>
        /// A later launch's arguments arrive here, off the UI thread: they open the drop target.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            Dispatcher.BeginInvoke(new Action(ShowDropTarget));
            return true;
        }

        /// <summary>
        /// Runs the setup wizard from page; true when it ends with a signed-in user.
        /// </summary>
        private static bool ShowWizard(string page)
        {
            Uri pageUri = new Uri("/Garlerel;component/Windows/UserSetupPages/" + page, UriKind.Relative);
            return new UserSetupWindow(pageUri).ShowDialog() == true;
        }

        private static MenuItem TrayMenuItem(string header, Action click)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Click += delegate { click(); };
            return item;
        }

        /// <summary>
        /// The glass drop target from Windows Vista on, where GlassWindow's dwmapi exists.
        /// </summary>
        private static void ShowDropTarget()
        {
            Window dropTarget = Environment.OSVersion.Version.Major >= 6 ? (Window)new DropTarget() : new DropTargetXP();
            dropTarget.Show();
        }

        /// <summary>
        /// Denies everyone the right to delete the folder itself; what it holds stays free to change.
        /// </summary>
        public static void LockFolder(string folder)
        {
            DirectorySecurity security = Directory.GetAccessControl(folder);
            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.Delete, AccessControlType.Deny));
            Directory.SetAccessControl(folder, security);
        }

        public static bool DoesFolderExist()
        {
            return Directory.Exists(CurrentUser.Folder);
        }

        /// <summary>
        /// Queues an Add for every folder and file under folder. Ordinal order puts each folder
        /// before what it holds.
        /// </summary>
        public static void ScanDirectory(string folder)
        {
            foreach (string path in Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories).OrderBy(entry => entry, StringComparer.Ordinal))
            {
                new UploadQueueItem(path, RelativePath(path), ActionToPerform.Add, Directory.Exists(path)).Save();
            }
        }

        /// <summary>
        /// The path below CurrentUser.Folder.
        /// </summary>
        private static string RelativePath(string path)
        {
            return path.Substring(CurrentUser.Folder.Length).TrimStart('\\');
        }
    }
}
