/*
 * Builds the shared stores and services once at startup, publishes them through static properties
 * that the windows read, and tears them down on exit. Construction follows dependencies: the
 * settings and blocked-app stores come first, then the monitoring service, the Bluetooth host that
 * is handed it, and the app catalog. The catalog is filled before the overlay controller and tray
 * icon are created, and monitoring starts only after both have subscribed to its events.
 */
using Ixvilix.Core.Apps;
using Ixvilix.Core.Bluetooth;
using Ixvilix.Core.Data;
using Ixvilix.Core.Monitoring;
using Ixvilix.Core.Startup;

namespace Ixvilix.App;

public partial class App : System.Windows.Application
{
    private TrayIconManager? _trayIconManager;
    private BlockingOverlayController? _overlayController;

    /// <summary>
    /// These are set in OnStartup, so reading any of them before it runs yields null.
    /// </summary>
    public static SettingsStore SettingsStore { get; private set; } = null!;
    public static BlockedAppStore BlockedAppStore { get; private set; } = null!;
    public static AppMonitoringService MonitoringService { get; private set; } = null!;
    public static RfcommHost BluetoothHost { get; private set; } = null!;
    public static AppCatalog AppCatalog { get; private set; } = null!;

    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        base.OnStartup(e);

        DispatcherUnhandledException += static (_, args) =>
        {
            System.Windows.MessageBox.Show(
                $"Ixvilix hit an unexpected error and may not work correctly:\n\n{args.Exception}",
                "Ixvilix — Unexpected Error",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
            // Marking the exception handled keeps the app running after the message box instead of
            // letting it terminate.
            args.Handled = true;
        };

        string ownExecutableName = System.Diagnostics.Process.GetCurrentProcess().MainModule?.ModuleName
            ?? "Ixvilix.App.exe";

        SettingsStore = new SettingsStore();
        BlockedAppStore = new BlockedAppStore();
        MonitoringService = new AppMonitoringService(BlockedAppStore, SettingsStore, ownExecutableName);
        BluetoothHost = new RfcommHost(SettingsStore, MonitoringService);
        AppCatalog = new AppCatalog(ownExecutableName, AppPaths.IconCacheDirectory);

        // Startup blocks until the catalog is loaded. Running the refresh on a thread-pool task
        // means its awaits do not need the blocked UI thread in order to resume.
        System.Threading.Tasks.Task.Run(() => AppCatalog.RefreshAsync())
            .GetAwaiter().GetResult();

        _overlayController = new BlockingOverlayController(MonitoringService, AppCatalog);
        _trayIconManager = new TrayIconManager(MonitoringService);

        string executablePath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName
            ?? System.Environment.ProcessPath
            ?? string.Empty;
        StartupManager.Enable(executablePath);

        // A Bluetooth failure is swallowed so the rest of the app still starts.
        try { BluetoothHost.Start(); }
        catch (System.Exception) { }

        // Monitoring resumes only if the saved settings say it was active.
        if (SettingsStore.Current.MonitoringActive)
            MonitoringService.Start();

        bool startMinimized = System.Linq.Enumerable.Contains(e.Args, "--minimized");
        if (!startMinimized)
            new MainWindow().Show();
    }

    protected override void OnExit(System.Windows.ExitEventArgs e)
    {
        BluetoothHost.Dispose();
        MonitoringService.Dispose();
        _trayIconManager?.Dispose();
        base.OnExit(e);
    }
}
