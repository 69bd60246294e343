/*
 * Puts a WinForms notification-area icon into the WPF app, with Open, status and Exit menu items.
 * The menu text and the Exit item follow the monitoring state, updated on the UI thread on each
 * StateChanged event and once at construction. Exiting is refused while monitoring runs, both by
 * disabling the item and by a check in TryExit.
 */
using System.Linq;
using Ixvilix.Core.Monitoring;

namespace Ixvilix.App;

public sealed class TrayIconManager : System.IDisposable
{
    private readonly System.Windows.Forms.NotifyIcon _notifyIcon;
    private readonly AppMonitoringService _monitoringService;
    private readonly System.Windows.Forms.ToolStripMenuItem _statusItem;
    private readonly System.Windows.Forms.ToolStripMenuItem _exitItem;

    public TrayIconManager(AppMonitoringService monitoringService)
    {
        _monitoringService = monitoringService;

        var contextMenu = new System.Windows.Forms.ContextMenuStrip();
        var openItem = new System.Windows.Forms.ToolStripMenuItem("Open Ixvilix", null, (_, _) => ShowMainWindow());
        // The item is disabled so it serves only as a status label.
        _statusItem = new System.Windows.Forms.ToolStripMenuItem { Enabled = false };
        _exitItem = new System.Windows.Forms.ToolStripMenuItem("Exit", null, (_, _) => TryExit());

        contextMenu.Items.Add(openItem);
        contextMenu.Items.Add(_statusItem);
        contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
        contextMenu.Items.Add(_exitItem);

        _notifyIcon = new System.Windows.Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Shield,
            Visible = true,
            Text = "Ixvilix",
            ContextMenuStrip = contextMenu,
        };
        _notifyIcon.DoubleClick += (_, _) => ShowMainWindow();

        _monitoringService.StateChanged += () =>
            System.Windows.Application.Current.Dispatcher.Invoke(UpdateMenuState);
        UpdateMenuState();
    }

    private void UpdateMenuState()
    {
        bool active = _monitoringService.IsRunning;
        _statusItem.Text = active ? "Ixvilix is Active" : "Ixvilix is Inactive";
        _exitItem.Enabled = !active;
        _notifyIcon.Text = active ? "Ixvilix — Active" : "Ixvilix — Inactive";
    }

    private static void ShowMainWindow()
    {
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            // A closed MainWindow is only hidden, so the existing instance is reused; a new one is
            // made only if none exists.
            var existing = System.Windows.Application.Current.Windows
                .OfType<MainWindow>().FirstOrDefault();
            var window = existing ?? new MainWindow();
            window.Show();
            // Restores the window if it was minimized before bringing it forward.
            window.WindowState = System.Windows.WindowState.Normal;
            window.Activate();
        });
    }

    private void TryExit()
    {
        // The running state is checked here as well as through the disabled menu item.
        if (_monitoringService.IsRunning)
        {
            System.Windows.MessageBox.Show(
                "Ixvilix is active. Tap your Ixvilix tag (in PC mode) on your phone to stop monitoring before exiting.",
                "Ixvilix",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
            return;
        }
        System.Windows.Application.Current.Shutdown();
    }

    public void Dispose()
    {
        // Hiding the icon first removes it from the notification area before the object is
        // disposed.
        _notifyIcon.Visible = false;
        _notifyIcon.Dispose();
    }
}
