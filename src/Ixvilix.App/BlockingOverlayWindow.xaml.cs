/*
 * Displays the blocked app's name and icon in a window that refuses to close unless its controller
 * calls ForceClose. The Go Home button shows the desktop and then tells the controller, which
 * closes all overlays.
 */
using Ixvilix.Core.Apps;

namespace Ixvilix.App;

public partial class BlockingOverlayWindow : System.Windows.Window
{
    private readonly System.Action _onGoHome;
    private bool _allowClose;

    public BlockingOverlayWindow(string displayName, InstalledApp? app, System.Action onGoHome)
    {
        InitializeComponent();
        _onGoHome = onGoHome;
        AppNameText.Text = displayName;
        AppIconImage.Source = ResolveIcon(app);
    }

    public void ForceClose()
    {
        _allowClose = true;
        Close();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Any close not started by ForceClose, such as Alt+F4, is cancelled.
        if (!_allowClose)
        {
            e.Cancel = true;
            return;
        }
        base.OnClosing(e);
    }

    private void GoHomeButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        GoToDesktop();
        _onGoHome();
    }

    private static void GoToDesktop()
    {
        try
        {
            // The shell COM object is bound late through dynamic; if the ProgID is not registered,
            // nothing happens.
            var shellType = System.Type.GetTypeFromProgID("Shell.Application");
            if (shellType is null) return;
            dynamic shell = System.Activator.CreateInstance(shellType)!;
            shell.ToggleDesktop();
        }
        catch
        {
            // Best-effort only.
        }
    }

    private static System.Windows.Media.Imaging.BitmapSource? ResolveIcon(InstalledApp? app)
    {
        if (app?.IconPath is null) return null;
        try
        {
            // For packaged apps, IconPath is loaded as an image URI. OnLoad reads the file fully
            // during EndInit, and Freeze makes the bitmap read-only.
            if (app.Kind == AppKind.Packaged)
            {
                var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmap.UriSource = new System.Uri(app.IconPath);
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }

            // For other apps, the icon associated with the file at IconPath is extracted and
            // converted to a WPF bitmap.
            using var icon = System.Drawing.Icon.ExtractAssociatedIcon(app.IconPath);
            return icon is null
                ? null
                : System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }
        catch
        {
            // Any load failure just leaves the overlay without an icon.
            return null;
        }
    }
}
