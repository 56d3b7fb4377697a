/*
 * Stand-in for Hardcodet's Interop.TrayInfo, which no registry serves: hands on to the served
 * package H.NotifyIcon's TrayInfo for where the tray lies on the screen.
 */
namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    public struct Point
    {
        public int X;
        public int Y;
    }

    public static class TrayInfo
    {
        public static Point GetTrayLocation()
        {
            System.Drawing.Point location = H.NotifyIcon.Core.TrayInfo.GetTrayLocation();
            return new Point { X = location.X, Y = location.Y };
        }
    }
}
