/*
 * Declares the shell's icon overlay identifier COM interface and imports SHChangeNotify from
 * shell32. PreserveSig makes each method return its HRESULT as an Int32 instead of throwing.
 * SHChangeNotify tells the shell that items changed so it can redraw them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garlerel
{
    [ComImport]
    [ComVisible(false)]
    [Guid("0C6C4200-C589-11D0-999A-00C04FD655E1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellIconOverlayIdentifier
    {

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 IsMemberOf([MarshalAs(UnmanagedType.LPWStr)] string path, uint attributes);

        /// <summary>
        /// The shell passes a raw buffer and its size; the implementer writes the icon file path
        /// there and returns the icon index and flags.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 GetPriority(out int priority);
    }




    public static class ShellInterop
    {
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(Int32 eventID, UInt32 flags, IntPtr item1, IntPtr item2);
    }
}
