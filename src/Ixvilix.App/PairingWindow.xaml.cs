/*
 * Displays the stored pairing secret, or a placeholder when it is null or empty, and shows the new
 * value each time a fresh one is generated.
 */
namespace Ixvilix.App;

public partial class PairingWindow : System.Windows.Window
{
    public PairingWindow()
    {
        InitializeComponent();
        RefreshCode();
    }

    private void RefreshCode()
    {
        string secret = App.SettingsStore.Current.PairingSecret;
        CodeText.Text = string.IsNullOrEmpty(secret) ? "— not paired yet —" : secret;
    }

    private void GenerateCode_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        CodeText.Text = App.SettingsStore.RegeneratePairingSecret();
    }
}
