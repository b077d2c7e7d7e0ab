/*
 * Declares user32 and kernel32 entry points used for window messaging and native memory, plus two
 * message constants.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace GalraNo.Api.Nexus.ServiceManager.Helpers;

public static class Win32Helper
{
    [DllImport("user32.dll")]
    public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

    [DllImport("user32.dll")]
    public static extern bool ReleaseCapture();

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern void ZeroMemory(IntPtr handle, int length);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern IntPtr LocalFree(IntPtr handle);

    /// <summary>
    /// Sending WM_NCLBUTTONDOWN with HT_CAPTION as wParam after ReleaseCapture makes Windows treat
    /// a click as one on the title bar, which starts a window drag.
    /// </summary>
    public static int WM_NCLBUTTONDOWN { get { return 0xA1; } }
    public static int HT_CAPTION { get { return 0x2; } }
}
