/*
 * Test stand-in for the members of the program's App (src/App.xaml.cs, a WPF Application) that
 * Calls and User use: the signed-in user and the settings file, here under a temporary folder.
 * LockFolder does nothing: the program's sets a Windows ACL.
 */
using System.IO;

namespace Garlerel
{
    public static class App
    {
        public static readonly string AppDataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
        public static readonly string SettingsPath = AppDataPath + "Settings.xml";

        public static User.User CurrentUser { get; set; }

        public static void LockFolder(string folder)
        {
        }
    }
}
