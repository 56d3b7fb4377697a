/*
 * Drop window for machines without glass effects. Files and folders dropped on its rectangle are
 * copied or moved into App.CurrentUser.Folder, as App.CurrentUser.DropTargetAction says. Each path
 * is handled on its own, and any failure is swallowed, so one bad item neither stops the rest nor
 * shows an error. The buttons open the gallery folder and the siteLogin resource address through
 * the shell.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using Hardcodet.Wpf.TaskbarNotification.Interop;

using Garlerel;

namespace Garlerel.Windows.XP
{
    /// <summary>
    /// Interaction logic for DropTargetXP.xaml
    /// </summary>
    public partial class DropTargetXP : Window
    {
        public DropTargetXP()
        {
            InitializeComponent();

            // HACK
            Hardcodet.Wpf.TaskbarNotification.Interop.Point taskbarPoint = TrayInfo.GetTrayLocation();
            // The XAML makes the window 300 pixels square, so an offset of 330 leaves a 30-pixel
            // gap left of and above the tray point.
            Left = taskbarPoint.X - 330;
            Top = taskbarPoint.Y - 330;

            DragIsOver = false;
        }

        private bool DragIsOver { get; set; }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starting a folder path through the shell opens it in Explorer. The existence
                // check and the empty catch keep a missing folder silent.
                if (App.DoesFolderExist())
                {
                    Process.Start(App.CurrentUser.Folder);
                }
            }
            catch (Exception)
            {
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // FindResource throws when siteLogin is not found, and the empty catch absorbs
                // that.
                Process.Start(this.FindResource("siteLogin").ToString());
            }
            catch (Exception) { }
        }

        private void rectDropTarget_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                foreach (string file in files)
                {
                    // Only the last path segment is kept, so C:\Pics\a.jpg with gallery folder G
                    // becomes G\a.jpg.
                    string destination = Path.Combine(App.CurrentUser.Folder, Path.GetFileName(file));

                    if (File.Exists(file))
                    {
                        // It's a file.

                        try
                        {
                            // Any value other than Copy, including null, moves the file. File.Copy
                            // and File.Move throw when the destination exists, so that item is
                            // left as it is.
                            if (App.CurrentUser.DropTargetAction == "Copy")
                                File.Copy(file, destination);
                            else
                                File.Move(file, destination);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // It's a folder.

                        string updatedDestination = Directory.GetParent(destination).ToString();

                        // If the folder we are trying to copy or move has the same
                        // parent/destination, then there is no point doing it.

                        if (file != updatedDestination && file != destination)
                        {
                            // With gallery G, dropping G gives destination G\G, whose parent G
                            // equals file. Dropping G\Trip gives destination G\Trip. Both are
                            // skipped before this point.
                            try
                            {
                                if (App.CurrentUser.DropTargetAction == "Copy")
                                {
                                    DirectoryInfo source = new DirectoryInfo(file);
                                    DirectoryInfo target = new DirectoryInfo(destination);
                                    CopyAll(source, target);
                                }
                                else
                                {
                                    Directory.Move(file, destination);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Copies depth-first. Files at this level go first and overwrite same-named files, unlike
        /// the single-file drop. Then each subfolder is created under target and copied in turn.
        /// </summary>
        private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        private void rectDropTarget_DragEnter(object sender, DragEventArgs e)
        {
        }

        private void rectDropTarget_DragLeave(object sender, DragEventArgs e)
        {
        }
    }
}
