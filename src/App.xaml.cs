/*
 * The application: the signed-in user that the windows bind and the service calls read, where the
 * settings are kept, and the sync folder's lock and scan. It runs once for each user: on start it
 * writes the default settings on a first run, signs in with the stored user or through the setup
 * wizard, registers this machine, saves the user and puts its icon in the tray until Exit. From
 * then on each change in the sync folder is queued in UploadQueue.xml and sent to the service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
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
        private static readonly string QueuePath = AppDataPath + "UploadQueue.xml";

        // Guards UploadQueue.xml; QueueChanged wakes the thread that sends the queue.
        private static readonly object QueueLock = new object();
        private static readonly AutoResetEvent QueueChanged = new AutoResetEvent(true);
        private static FileSystemWatcher _watcher;
        private static TaskbarIcon _trayIcon;

        public static User.User CurrentUser { get; set; }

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
                storedUser = Calls.CurrentUserElement(XElement.Load(SettingsPath));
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

            WatchFolder();
            new Thread(SendQueue) { IsBackground = true }.Start();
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
                QueueChange(path, ActionToPerform.Add);
            }
        }

        /// <summary>
        /// Watches CurrentUser.Folder, subfolders included, and queues each file or folder that is
        /// created, renamed or deleted there.
        /// </summary>
        public static void WatchFolder()
        {
            if (_watcher != null)
                _watcher.Dispose();

            _watcher = new FileSystemWatcher(CurrentUser.Folder) { IncludeSubdirectories = true };
            _watcher.Created += (sender, e) =>
            {
                // A folder moved in raises no event for what it holds: that is queued after it.
                QueueChange(e.FullPath, ActionToPerform.Add);
                if (Directory.Exists(e.FullPath))
                    ScanDirectory(e.FullPath);
            };
            _watcher.Deleted += (sender, e) => QueueChange(e.FullPath, ActionToPerform.Delete);
            _watcher.Renamed += (sender, e) => QueueChange(e.FullPath, ActionToPerform.Rename, RelativePath(e.OldFullPath));
            _watcher.EnableRaisingEvents = true;
        }

        private static void QueueChange(string path, ActionToPerform action, string relativeOldPath = null)
        {
            // A deleted path can't be asked what it was: Send asks the settings file.
            bool isAlbum = Directory.Exists(path);
            lock (QueueLock)
                new UploadQueueItem(path, RelativePath(path), action, isAlbum, relativeOldPath).Save();
            QueueChanged.Set();
        }

        /// <summary>
        /// Sends the queue one item at a time, in order, whenever it changes. A sent item leaves
        /// the queue; one whose call could not connect stays for the next pass; one whose path the
        /// settings don't hold fails, and is dropped; an Add whose path they hold was sent before,
        /// and is dropped with no call.
        /// </summary>
        private static void SendQueue()
        {
            while (QueueChanged.WaitOne())
            {
                int index = 0;
                while (true)
                {
                    UploadQueueItem item;
                    lock (QueueLock)
                    {
                        XElement queued = File.Exists(QueuePath) ? XElement.Load(QueuePath).Elements("UploadQueueItem").ElementAtOrDefault(index) : null;
                        if (queued == null)
                            break;
                        item = new UploadQueueItem((string)queued.Element("FullPath"), (string)queued.Element("RelativePath"),
                            (string)queued.Element("ActionToPerform"), (string)queued.Element("IsAlbum"), (string)queued.Element("RelativeOldPath"));
                    }

                    Enum result;
                    try
                    {
                        result = Send(item);
                    }
                    catch (Exception)
                    {
                        result = null;
                    }

                    if (result != null && result.ToString() == "ConnectionFailed")
                    {
                        index++;
                        continue;
                    }

                    lock (QueueLock)
                    {
                        XElement queue = XElement.Load(QueuePath);
                        queue.Elements("UploadQueueItem").ElementAt(index).Remove();
                        queue.Save(QueuePath);
                    }

                    if (result != null && CurrentUser.ShowNotifications)
                        Current.Dispatcher.BeginInvoke(new Action(() =>
                            _trayIcon.ShowNotification("Garlerel", item.ActionToPerform + " " + item.RelativePath + ": " + result)));
                }
            }
        }

        /// <summary>
        /// Mirrors one queued change to the service with the call for its kind.
        /// </summary>
        private static Enum Send(UploadQueueItem item)
        {
            string folder = Path.GetDirectoryName(item.FullPath);
            string oldPath = Path.Combine(CurrentUser.Folder, item.RelativeOldPath ?? string.Empty);

            switch (item.ActionToPerform)
            {
                case ActionToPerform.Add:
                    if (Calls.CurrentUserElement(XElement.Load(SettingsPath)).Descendants().Any(entry => (string)entry.Attribute("path") == item.FullPath))
                        return null;
                    if (item.IsAlbum)
                        return Calls.AddAlbum(item.Name, item.FullPath, AlbumId(folder));
                    return Calls.AddImage(AlbumId(folder), item.FullPath);
                case ActionToPerform.Rename:
                    if (item.IsAlbum)
                        return Calls.RenameAlbum(item.Name, oldPath);
                    return Calls.RenameImage(item.Name, oldPath);
                default:
                    if (AlbumId(item.FullPath) != null)
                        return Calls.DeleteAlbum(item.FullPath);
                    return Calls.DeleteImage(item.FullPath);
            }
        }

        /// <summary>
        /// The service's id for folder's album: RootAlbum for CurrentUser.Folder itself, else the
        /// id that AddAlbum stored in the settings file. It is null for a folder not added yet: the
        /// service refuses that call, and the item stays for the next pass.
        /// </summary>
        private static string AlbumId(string folder)
        {
            if (folder == CurrentUser.Folder)
                return CurrentUser.RootAlbum;

            return Calls.CurrentUserElement(XElement.Load(SettingsPath)).Element("Albums").Elements("Album")
                .Where(album => (string)album.Attribute("path") == folder)
                .Select(album => (string)album.Attribute("id")).FirstOrDefault();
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
