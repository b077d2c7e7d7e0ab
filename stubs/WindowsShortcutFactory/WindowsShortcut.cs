// Stand-in for the WindowsShortcutFactory package (not served here). It holds only the members
// 001's App uses: Path, Description, WorkingDirectory, Save(path) and Dispose. On Windows it writes
// a real .lnk file through the shell's ShellLink COM object (IShellLinkW + IPersistFile).
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace WindowsShortcutFactory
{
    /// <summary>
    /// A Windows shell shortcut (.lnk). Set the properties, then call <see cref="Save"/>.
    /// </summary>
    public sealed class WindowsShortcut : IDisposable
    {
        private IShellLinkW _link;

        /// <summary>Target the shortcut starts.</summary>
        public string Path { get; set; }

        /// <summary>Comment shown as the shortcut's tooltip.</summary>
        public string Description { get; set; }

        /// <summary>Folder the target starts in.</summary>
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Writes the shortcut file at <paramref name="path"/>, overwriting an existing one.
        /// </summary>
        public void Save(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("Shell shortcuts can only be written on Windows.");
            if (_link == null)
                _link = (IShellLinkW)new ShellLink();

            Check(_link.SetPath(Path ?? string.Empty));
            Check(_link.SetDescription(Description ?? string.Empty));
            Check(_link.SetWorkingDirectory(WorkingDirectory ?? string.Empty));
            ((IPersistFile)_link).Save(path, true);
        }

        public void Dispose()
        {
            if (_link != null && OperatingSystem.IsWindows())
                Marshal.ReleaseComObject(_link);
            _link = null;
        }

        private static void Check(int hresult)
        {
            if (hresult < 0)
                Marshal.ThrowExceptionForHR(hresult);
        }

        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        private class ShellLink
        {
        }

        // Vtable order of the shell's IShellLinkW; only SetDescription, SetWorkingDirectory and
        // SetPath are called, the others hold their slots.
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            [PreserveSig] int GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
            [PreserveSig] int GetIDList(out IntPtr ppidl);
            [PreserveSig] int SetIDList(IntPtr pidl);
            [PreserveSig] int GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
            [PreserveSig] int SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            [PreserveSig] int GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
            [PreserveSig] int SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            [PreserveSig] int GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
            [PreserveSig] int SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            [PreserveSig] int GetHotkey(out short pwHotkey);
            [PreserveSig] int SetHotkey(short wHotkey);
            [PreserveSig] int GetShowCmd(out int piShowCmd);
            [PreserveSig] int SetShowCmd(int iShowCmd);
            [PreserveSig] int GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
            [PreserveSig] int SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            [PreserveSig] int SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
            [PreserveSig] int Resolve(IntPtr hwnd, uint fFlags);
            [PreserveSig] int SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }
    }
}
