/*
 * Stand-in for Hardcodet's TaskbarIcon, which no registry serves: the tray icon of the served
 * package H.NotifyIcon.Wpf, under the namespace that Garlerel's files use.
 */
namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
    }
}
