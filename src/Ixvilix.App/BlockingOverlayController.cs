/*
 * Shows a full-screen BlockingOverlayWindow on every monitor whenever the monitoring service
 * reports a blocked app, and closes them all when the user chooses to go home. The overlay list
 * and the identifier are touched only inside Dispatcher.Invoke, so the event callbacks act on the
 * UI thread.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvilix.Core.Apps;
using Ixvilix.Core.Monitoring;

namespace Ixvilix.App;

public sealed class BlockingOverlayController
{
    private readonly AppCatalog _appCatalog;
    private readonly List<BlockingOverlayWindow> _activeOverlays = new();
    /// <summary>
    /// Holds the identifier the open overlays belong to, or null when none are shown.
    /// </summary>
    private string? _currentMatchedIdentifier;

    public BlockingOverlayController(AppMonitoringService monitoringService, AppCatalog appCatalog)
    {
        _appCatalog = appCatalog;
        monitoringService.BlockedAppDetected += OnBlockedAppDetected;
    }

    private void OnBlockedAppDetected(string matchedIdentifier)
    {
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            // A repeat detection of the same app brings the existing overlays forward instead of
            // rebuilding them; a different app replaces them.
            if (_currentMatchedIdentifier == matchedIdentifier && _activeOverlays.Count > 0)
            {
                foreach (BlockingOverlayWindow overlay in _activeOverlays) overlay.Activate();
                return;
            }

            CloseOverlays();
            _currentMatchedIdentifier = matchedIdentifier;
            ShowOverlays(matchedIdentifier);
        });
    }

    private void ShowOverlays(string matchedIdentifier)
    {
        InstalledApp? app = _appCatalog.Apps.FirstOrDefault(a =>
            string.Equals(a.Identifier, matchedIdentifier, System.StringComparison.OrdinalIgnoreCase));
        // Catalog identifiers are matched case-insensitively. With no match, the name falls back
        // to the file name, so C:\Tools\game.exe becomes game.
        string displayName = app?.DisplayName
            ?? System.IO.Path.GetFileNameWithoutExtension(matchedIdentifier);

        foreach (var screen in System.Windows.Forms.Screen.AllScreens)
        {
            var window = new BlockingOverlayWindow(displayName, app, OnGoHomeRequested);
            // Screen bounds are in physical pixels, while WPF places windows in device-independent
            // units. A window not shown yet reports the system DPI, which this process uses for both.
            System.Windows.DpiScale dpi = System.Windows.Media.VisualTreeHelper.GetDpi(window);
            // For example, a screen 2880 pixels wide at a DpiScaleX of 1.5 gives a window width of
            // 1920 units.
            window.Left = screen.Bounds.Left / dpi.DpiScaleX;
            window.Top = screen.Bounds.Top / dpi.DpiScaleY;
            window.Width = screen.Bounds.Width / dpi.DpiScaleX;
            window.Height = screen.Bounds.Height / dpi.DpiScaleY;
            window.Show();
            window.Activate();
            _activeOverlays.Add(window);
        }
    }

    private void OnGoHomeRequested()
    {
        System.Windows.Application.Current.Dispatcher.Invoke(CloseOverlays);
    }

    private void CloseOverlays()
    {
        foreach (BlockingOverlayWindow overlay in _activeOverlays) overlay.ForceClose();
        _activeOverlays.Clear();
        // Clearing the identifier makes the next detection of the same app open fresh overlays.
        _currentMatchedIdentifier = null;
    }
}
