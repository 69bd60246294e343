/*
 * Shows whether monitoring is active and the count of blocked attempts, refreshing whenever the
 * monitoring service reports a state change, and opens the app-selection and pairing dialogs.
 */
namespace Ixvilix.App;

public partial class MainWindow : System.Windows.Window
{
    public MainWindow()
    {
        InitializeComponent();
        App.MonitoringService.StateChanged += OnMonitoringStateChanged;
        RefreshStatus();
    }

    private void OnMonitoringStateChanged()
    {
        Dispatcher.Invoke(RefreshStatus);
    }

    private void RefreshStatus()
    {
        bool isActive = App.MonitoringService.IsRunning;
        int attempts = App.SettingsStore.Current.BlockedAppAttempts;

        StatusTitleText.Text = isActive ? "Ixvilix is Active" : "Ixvilix is Inactive";
        // With 1 attempt the text reads "1 blocked attempt this session"; with 3 it reads "3
        // blocked attempts this session".
        StatusSubtitleText.Text = !isActive
            ? "Tap your Ixvilix tag in PC mode on your phone to start"
            : attempts > 0
                ? $"{attempts} blocked attempt{(attempts != 1 ? "s" : "")} this session"
                : "Selected apps are blocked";

        // App selection is locked while monitoring runs.
        ChooseAppsButton.IsEnabled = !isActive;
    }

    private void ChooseAppsButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var window = new AppSelectionWindow { Owner = this };
        window.ShowDialog();
    }

    private void PairPhoneButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var window = new PairingWindow { Owner = this };
        window.ShowDialog();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Closing only hides the window, so this instance stays in the application's window list,
        // where the tray icon finds it and shows it again.
        e.Cancel = true;
        Hide();
    }
}
