/*
 * Stand-in for the Windows API Code Pack's GlassWindow, which no registry serves: a Window that
 * extends Aero glass over its whole client area through dwmapi and raises AeroGlassCompositionChanged
 * when the desktop turns composition on or off. Only the members that Garlerel calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public delegate void AeroGlassCompositionChangedEvent(object sender, AeroGlassCompositionChangedEvenArgs e);

    public class AeroGlassCompositionChangedEvenArgs : EventArgs
    {
        internal AeroGlassCompositionChangedEvenArgs(bool glassAvailable)
        {
            GlassAvailable = glassAvailable;
        }

        public bool GlassAvailable { get; private set; }
    }

    public class GlassWindow : Window
    {
        private const int WM_DWMCOMPOSITIONCHANGED = 0x031E;

        [StructLayout(LayoutKind.Sequential)]
        private struct Margins
        {
            public int Left, Right, Top, Bottom;
        }

        [DllImport("dwmapi.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DwmIsCompositionEnabled();

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref Margins margins);

        public event AeroGlassCompositionChangedEvent AeroGlassCompositionChanged;

        public bool AeroGlassCompositionEnabled
        {
            get { return DwmIsCompositionEnabled(); }
        }

        /// <summary>
        /// Makes the window's background transparent and extends the glass frame over all of it.
        /// </summary>
        public void SetAeroGlassTransparency()
        {
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            Background = Brushes.Transparent;
            source.CompositionTarget.BackgroundColor = Colors.Transparent;

            // Margins of -1 make the frame cover the whole client area.
            Margins margins = new Margins { Left = -1, Right = -1, Top = -1, Bottom = -1 };
            DwmExtendFrameIntoClientArea(source.Handle, ref margins);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DWMCOMPOSITIONCHANGED && AeroGlassCompositionChanged != null)
                AeroGlassCompositionChanged(this, new AeroGlassCompositionChangedEvenArgs(AeroGlassCompositionEnabled));
            return IntPtr.Zero;
        }
    }
}
