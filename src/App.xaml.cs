/*
 * The application: the signed-in user that the windows bind and the service calls read, where the
 * settings are kept, and the sync folder's lock and scan.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using Garlerel.Model;

namespace Garlerel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Garlerel\\";
        public static readonly string SettingsPath = AppDataPath + "Settings.xml";

        public static User.User CurrentUser { get; set; }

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
