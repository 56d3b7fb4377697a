/*
 * Tray drop window with Aero glass. Dropped files and folders are copied or moved into
 * App.CurrentUser.Folder, as DropTargetAction says. Each item is handled on its own, and failures
 * are swallowed. On load the window applies glass or a solid background, and it makes that choice
 * again whenever composition is switched on or off. The buttons open the gallery folder and the
 * siteLogin resource address.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Windows.Media;
using Hardcodet.Wpf.TaskbarNotification.Interop;

using Microsoft.WindowsAPICodePack.Shell;

namespace Garlerel.Windows
{
    /// <summary>
    /// Interaction logic for DropTarget.xaml
    /// </summary>
    public partial class DropTarget : GlassWindow
    {
        public DropTarget()
        {
            InitializeComponent();

            // HACK
            Hardcodet.Wpf.TaskbarNotification.Interop.Point taskbarPoint = TrayInfo.GetTrayLocation();
            // The XAML makes the window 300 pixels square, so subtracting 330 puts it 30 pixels
            // left of and above the tray point.
            Left = taskbarPoint.X - 330;
            Top = taskbarPoint.Y - 330;

            DragIsOver = false;
        }

        private bool DragIsOver { get; set; }


        private void GlassWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached before the first check, so a composition change after load
            // still restyles the window.
            AeroGlassCompositionChanged += GlassWindow_AeroGlassCompositionChanged;

            // If Aero is available, use AeroGlass.
            if (AeroGlassCompositionEnabled)
            {
                // Extends glass over the client area. The semi-transparent rectangle brush in the
                // XAML lets the glass show through.
                SetAeroGlassTransparency();
            }
            else // use default opaque theme color
            {
                Background = Brushes.Teal;
            }
        }

        private void GlassWindow_AeroGlassCompositionChanged(object sender, AeroGlassCompositionChangedEvenArgs e)
        {
            if (e.GlassAvailable)
            {
                SetAeroGlassTransparency();
                // Forces a redraw so the newly applied glass appears at once.
                InvalidateVisual();
            }
            else
            {
                // Losing glass at runtime falls back to white, while starting without glass uses
                // teal.
                Background = Brushes.White;
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starting a folder path through the shell opens Explorer. A missing folder or a
                // launch failure stays silent.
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
                Process.Start(this.FindResource("siteLogin").ToString());
            }
            catch (Exception){}
        }

        private void rectDropTarget_Drop(object sender, DragEventArgs e)
        {
            
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                foreach (string file in files)
                {
                    // Only the file or folder name is kept, so C:\Pics\a.jpg with gallery folder G
                    // becomes G\a.jpg.
                    string destination = Path.Combine(App.CurrentUser.Folder, Path.GetFileName(file));

                    if (File.Exists(file))
                    {
                        // It's a file.

                        try
                        {
                            // Any action other than Copy moves the file. Both calls throw if the
                            // destination exists, and the catch then skips the item.
                            if (App.CurrentUser.DropTargetAction == "Copy")
                                File.Copy(file, destination);
                            else
                                File.Move(file, destination);
                        }
                        catch (Exception){}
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
                            catch (Exception){}
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Copies recursively. Files at this level go first and overwrite existing ones. Then each
        /// subfolder is created under target and copied.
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
