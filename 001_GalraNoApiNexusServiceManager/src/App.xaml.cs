/*
 * Runs the service manager as a WPF application that installs itself. On first run it asks for an
 * install folder and stores it in the installed settings. When it runs from any other folder and
 * no debugger is attached, it copies its own folder there, queues a relaunch of the copied
 * executable and shuts down. The relaunched copy receives the old folder as its first argument and
 * deletes matching subfolders there and beside itself. A named mutex then allows a single instance
 * before the shortcut, main window and first page are set up. OnExit saves settings and starts the
 * queued relaunch, and unhandled exceptions are reported to a message box, the event log and the
 * logger.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using WindowsShortcutFactory;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.MessageBox;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using GalraNo.Api.Nexus.ServiceManager.Views;
using StructureMap;

namespace GalraNo.Api.Nexus.ServiceManager;

public partial class App
{
    /// <summary>
    /// Name of the named mutex used to detect another running instance of the application.
    /// </summary>
    private const string AppId = "0e0e1a66-59a3-45fd-b839-0697733ad82d";
    /// <summary>
    /// Static so the mutex handle stays open for the whole process; while it is open, a later
    /// instance opening the same name gets createdNew as false even though ownership was released.
    /// </summary>
    private static Mutex _mutex;
    private IContainer _container;
    private ILogger _logger;

    /// <summary>
    /// Used to bring an already running instance to the front before this one shuts down.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

    /// <summary>
    /// Holds the relaunch of the installed copy. Its StartInfo is filled only on the copy path, and
    /// OnExit starts it only when Arguments is not blank.
    /// </summary>
    readonly Process _process = new();

    public App()
    {
        // Both handlers go to CatchUnhandledException; hooking them in the constructor also covers
        // exceptions thrown during OnStartup.
        DispatcherUnhandledException += App_DispatcherUnhandledException;

        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Shown with neither auto-close nor topmost, so the exit paths below close it themselves
        // with a one-second fade.
        SplashScreen splash = new("Common/Resources/SplashScreen.jpg");
        splash.Show(false, false);

        // The container is built first because the logger and the settings factory both come from
        // it.
        _container = Bootstrapper.Init();
        _logger = _container.GetInstance<ILogger>();
        var settingsFactory = _container.GetInstance<ISettingsFactory>();

        var installedSettings = settingsFactory.GetOrCreateSetting<IInstalledSettings>();

        var installHelper = new InstallInfoProvider(settingsFactory);

        // First-run branch: no installation directory has been stored yet.
        if (!installedSettings.IsInstalled)
        {
            var programDataDirectory = new DirectoryInfo(@"C:\ProgramData\GalraNo\ServiceManager");
            try
            {
                if (!Directory.Exists(@"C:\ProgramData\GalraNo\ServiceManager"))
                {
                    Directory.CreateDirectory(@"C:\ProgramData\GalraNo\ServiceManager");
                }

                // Listing the files probes read access. Only UnauthorizedAccessException is
                // caught, and it shuts the app down before the folder dialog opens.
                programDataDirectory.GetFiles();
            }
            catch (UnauthorizedAccessException ex)
            {
                InstallerMessageBox.ShowMessage(
                    $"Could not access the location {@"C:\ProgramData\GalraNo\ServiceManager"}.{Environment.NewLine}" +
                    $"Please ensure you have access to the directory.{Environment.NewLine}" +
                    $"Exception:{ex}",
                    @"Error while trying to start the application");
                Current.Shutdown();
                return;
            }

            using (var folderPicker = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The default folder is created first so the dialog can open on it.
                if (!Directory.Exists(installHelper.DefaultApplicationPath()))
                {
                    Directory.CreateDirectory(installHelper.DefaultApplicationPath());
                }

                folderPicker.SelectedPath = installHelper.DefaultApplicationPath();
                folderPicker.Description = $"Select where to extract the {installHelper.ApplicationName()}";

                // If the dialog is cancelled or returns a blank path, nothing is stored and
                // IsInstalled stays false, so the next start asks again.
                if (folderPicker.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderPicker.SelectedPath))
                {
                    // The application name is appended to the chosen folder, e.g. picking D:\Tools
                    // makes the install directory D:\Tools followed by a subfolder with that name.
                    folderPicker.SelectedPath = Path.Combine(folderPicker.SelectedPath, installHelper.ApplicationName());

                    installedSettings.IsInstalled = true;
                    installedSettings.InstallationDirectory = folderPicker.SelectedPath;

                    settingsFactory.StoreSettingInstance(installedSettings);
                    installHelper.ApplicationPath = folderPicker.SelectedPath;
                }
            }
        }
        else
        {
            // Later starts take the install path from the stored settings instead of asking.
            installHelper.ApplicationPath = installedSettings.InstallationDirectory;
        }

        var currentDirectory = new DirectoryInfo(Assembly.GetEntryAssembly().Location).Parent;

        // The running folder is compared with the install path as strings. With a debugger
        // attached, the copy and relaunch are skipped.
        if (currentDirectory.FullName != installHelper.FullApplicationPath() && !Debugger.IsAttached)
        {
            try
            {
                _logger.Debug("Copying files to installation directory...");
                this.MoveToInstallationDirectory(installHelper);
                _logger.Debug("Finished copying files to installation directory.");
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // The mutex separates a copy failure while another instance is running from any
                // other copy failure.
                _mutex = new Mutex(true, AppId, out var createdNew);
                if (createdNew)
                {
                    _mutex.ReleaseMutex();
                }
                if (!createdNew)
                {
                    var thisProcess = Process.GetCurrentProcess();
                    var thisProcessName = thisProcess.ProcessName;
                    // A message is shown once for each other process with the same name, and the
                    // app then shuts down.
                    foreach (var process in Process.GetProcesses().Where(x => x.ProcessName == thisProcessName))
                    {
                        if (process.Id != Process.GetCurrentProcess().Id)
                        {
                            _logger.Error("Another instance of the API Suite Service Manager detected. Shutting down.");
                            InstallerMessageBox.ShowMessage(
                                $"We've detected that the version of the GalraNo API Suite Manager you are trying to run is already installed on this system. If you are experiencing problems and would like reinstall the software please close all instances of the GalraNo API Suite Manager and try again. Otherwise please run the application through the desktop shortcut or the executable in the installed directory: {installHelper.FullApplicationPath()}.",
                                @"Error while trying to start the application");
                        }
                    }
                    splash.Close(TimeSpan.FromSeconds(1));
                    Current.Shutdown();
                    return;
                }
                // No other instance holds the mutex, so the exception itself is shown and the app
                // shuts down without a relaunch.
                InstallerMessageBox.ShowMessage(
                    $"Could not copy the files to the location {installHelper.FullApplicationPath()}.{Environment.NewLine}" +
                    $"Please ensure the directory is not being used before starting the application. {Environment.NewLine}" +
                    $"Also please close any other instances of the API Suite Service Manager before proceeding.{Environment.NewLine}" +
                    $"Exception:{ex}",
                    @"Error while trying to start the application");
                splash.Close(TimeSpan.FromSeconds(1));
                Current.Shutdown();
                return;
            }

            // Quoting the old folder keeps a path with spaces as one argument, which the copy
            // reads as e.Args[0]. The executable name comes from the running process so the same
            // file is started.
            var startInfo = new ProcessStartInfo
            {
                Arguments = $"\"{currentDirectory.FullName}\"",
                FileName = $"\"{Path.Combine(installHelper.FullApplicationPath(), Path.GetFileName(Environment.ProcessPath))}\"",
                WorkingDirectory = installHelper.FullApplicationPath()
            };

            splash.Close(TimeSpan.FromSeconds(1));
            // The relaunch is only queued here. OnExit starts it after settings are saved and the
            // container is disposed.
            _process.StartInfo = startInfo;
            Current.Shutdown();
            return;
        }

        // Relaunch cleanup: the first argument is the folder this copy was started from.
        if (e.Args.Any() && e.Args[0] != null)
        {
            _logger.Debug($"Directory to delete:{e.Args[0]}");
            _logger.Debug($"Executing directory:{Assembly.GetEntryAssembly().Location}");
            // Nothing is deleted when the argument is the installation folder itself.
            if (e.Args[0] != installHelper.FullApplicationPath())
            {
                var dirInfo = new DirectoryInfo(e.Args[0]);

                // Only subfolders whose names contain the application name are removed. Each
                // failure is logged and the loop continues.
                foreach (var directory in dirInfo.GetDirectories())
                {
                    try
                    {
                        if (directory.Name.Contains(installHelper.ApplicationName()))
                        {
                            directory.Delete(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }
            }
        }

        // This runs on every normal start, not only after a relaunch. It deletes sibling folders
        // of the running folder whose names contain the application name, except the installation
        // folder.
        foreach (var directory in currentDirectory.Parent.GetDirectories())
        {
            try
            {
                if (directory.Name.Contains(installHelper.ApplicationName()) &&
                    directory.FullName != installHelper.FullApplicationPath())
                {
                    directory.Delete(true);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        // The first instance creates and owns the mutex, then releases ownership at once. The open
        // static handle keeps the name alive, so a later start gets mutexCreatedNew as false.
        _mutex = new Mutex(true, AppId, out var mutexCreatedNew);
        if (mutexCreatedNew)
        {
            _mutex.ReleaseMutex();
        }
        if (!mutexCreatedNew)
        {
            var thisProcess = Process.GetCurrentProcess();
            var thisProcessName = thisProcess.ProcessName;
            foreach (var process in Process.GetProcesses().Where(x => x.ProcessName == thisProcessName))
            {
                // The first other process with the same name is brought forward and this instance
                // shuts down.
                if (process.Id != Process.GetCurrentProcess().Id)
                {
                    SwitchToThisWindow(process.MainWindowHandle, true);
                    _logger.Error("Another instance of the API Suite Service Manager detected. Shutting down.");
                    splash.Close(TimeSpan.FromSeconds(1));
                    Current.Shutdown();
                    return;
                }
            }
        }

        // The desktop shortcut is written again on every start that reaches this point.
        this.CreateShortcut(installHelper);

        MainWindow = (Window)_container.GetInstance<IMainWindow>();

        // Prerequisites is the first page pushed onto the navigation history.
        _container.GetInstance<INavigationProvider>().Load<Prerequisites>();
        splash.Close(TimeSpan.FromSeconds(1));
        // ShowDialog blocks OnStartup until the main window closes.
        MainWindow.ShowDialog();
    }

    private void CreateShortcut(InstallInfoProvider installHelper)
    {
        // The common desktop folder makes the shortcut visible to every user of the machine.
        var shortcutLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "API Suite Service Manager.lnk");
        using (WindowsShortcut shortcut = new()
        {
            Path = Path.Combine(installHelper.FullApplicationPath(), Path.GetFileName(Environment.ProcessPath)),
            Description = "API Suite Service Manager"
        })
        {
            // The shortcut's working directory is the running folder, which equals the
            // installation folder here unless a debugger skipped the copy step.
            var parentDirectory = new DirectoryInfo(Assembly.GetEntryAssembly().Location).Parent;
            if (parentDirectory != null)
            {
                shortcut.WorkingDirectory = parentDirectory.FullName;
            }
            shortcut.Save(shortcutLocation);
        }
    }

    private void MoveToInstallationDirectory(InstallInfoProvider installHelper)
    {
        // Everything in the running executable's folder is copied into the installation folder; if
        // that folder has no parent, nothing is copied.
        var parentDirectory = new DirectoryInfo(Assembly.GetEntryAssembly().Location).Parent;
        if (parentDirectory != null)
        {
            var destinationFolder = installHelper.FullApplicationPath();
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }
            CopyDir(parentDirectory.FullName, destinationFolder);
        }
    }
    /// <summary>
    /// Recursive copy that overwrites existing files. Each level creates its destination first, so
    /// empty subfolders are reproduced too. IO errors are not caught and reach the handler in
    /// OnStartup.
    /// </summary>
    private void CopyDir(string sourceFolder, string destFolder)
    {
        if (!Directory.Exists(destFolder))
            Directory.CreateDirectory(destFolder);
        var files = Directory.GetFiles(sourceFolder);
        foreach (var file in files)
        {
            var name = Path.GetFileName(file);
            var dest = Path.Combine(destFolder, name);
            _logger.Debug($"Copying {file} to {dest}...");
            System.IO.File.Copy(file, dest, true);
        }
        var folders = Directory.GetDirectories(sourceFolder);
        foreach (var folder in folders)
        {
            var name = Path.GetFileName(folder);
            var dest = Path.Combine(destFolder, name);
            CopyDir(folder, dest);
        }
    }

    /// <summary>
    /// OnExit handler
    /// </summary>
    /// <param name="e"></param>
    protected override void OnExit(ExitEventArgs e)
    {
        base.OnExit(e);

        // Settings are saved before the container that owns the factory is disposed. The null
        // checks cover an exit before Bootstrapper.Init returned.
        _container?.GetInstance<ISettingsFactory>().SaveSettings();
        _container?.Dispose();
        _container = null;

        // Set only on the copy path, where the quoted old folder makes Arguments non-blank.
        if (!string.IsNullOrWhiteSpace(_process.StartInfo.Arguments))
        {
            _process.Start();
        }

        // Environment.Exit ends the process even if foreground threads are still running.
        Environment.Exit(Environment.ExitCode);
    }
    /// <summary>
    /// UI Unhandled exceptions
    /// </summary>
    private void App_DispatcherUnhandledException(object sender,
        System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        CatchUnhandledException(e.Exception);
    }

    /// <summary>
    /// Unhandled exceptions
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject need not be an Exception; in that case null is passed, which the
        // null-conditional accesses below allow for.
        CatchUnhandledException(e.ExceptionObject as Exception);
    }

    private void CatchUnhandledException(Exception e)
    {
        // The dispatcher event is not marked handled here, so the exception still ends the app
        // after it is reported.
        MessageBox.Show(
            $"API Suite Service Manager is shutting down due to a fatal exception." + Environment.NewLine
            + Environment.NewLine +
            $"Details: {e?.Message}");
        // The event log source is registered the first time it is needed, under the Application
        // log.
        if (!EventLog.SourceExists(@"GalraNo.Api.Nexus.ServiceManager"))
        {
            EventLog.CreateEventSource(@"GalraNo.Api.Nexus.ServiceManager", "Application");
        }
        string source = @"GalraNo.Api.Nexus.ServiceManager";
        EventLog.WriteEntry(source,
            $"GalraNo.Api.Nexus.ServiceManager is shutting down due to a fatal exception." + Environment.NewLine +
            Environment.NewLine + $"Message: {e?.Message}" + Environment.NewLine + Environment.NewLine +
            $"Stack Trace: {e?.StackTrace}",
            EventLogEntryType.Error);
        // _logger is null when the exception happens before the container supplied it.
        _logger?.Error("Shutting down due to a fatal exception.", e);
    }
}
