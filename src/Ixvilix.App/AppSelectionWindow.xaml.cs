/*
 * Lists every catalog app as a checkable item whose check state mirrors BlockedAppStore, and
 * writes each change straight to the store. Editing is allowed only if monitoring was not running
 * when the window opened; that flag is read once and is not refreshed.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ixvilix.Core.Apps;

namespace Ixvilix.App;

public sealed class AppSelectionItem : System.ComponentModel.INotifyPropertyChanged
{
    private bool _isSelected;

    public required string DisplayName { get; init; }
    public required string Identifier { get; init; }

    public bool IsSelected
    {
        get => _isSelected;
        // PropertyChanged is raised only on a real change, so Select All or Unselect All writes to
        // the store just for the items whose state flips.
        set
        {
            if (_isSelected == value) return;
            _isSelected = value;
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
}

public partial class AppSelectionWindow : System.Windows.Window
{
    public ObservableCollection<AppSelectionItem> Apps { get; } = [];
    private readonly bool _isEditable;

    public AppSelectionWindow()
    {
        InitializeComponent();
        _isEditable = !App.MonitoringService.IsRunning;

        var blocked = App.BlockedAppStore.All;
        foreach (InstalledApp app in App.AppCatalog.Apps)
        {
            // IsSelected is set here, before the handler below is attached, so the initial state
            // is not written back to the store.
            var item = new AppSelectionItem
            {
                DisplayName = app.DisplayName,
                Identifier = app.Identifier,
                IsSelected = blocked.Contains(app.Identifier),
            };
            item.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName != nameof(AppSelectionItem.IsSelected)) return;
                if (item.IsSelected) App.BlockedAppStore.Add(item.Identifier);
                else App.BlockedAppStore.Remove(item.Identifier);
            };
            Apps.Add(item);
        }

        AppList.ItemsSource = Apps;
        AppList.IsEnabled = _isEditable;
        NotEditableNotice.Visibility = _isEditable
            ? System.Windows.Visibility.Collapsed
            : System.Windows.Visibility.Visible;
    }

    private void SelectAll_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The guard keeps the buttons from changing the store while the list is locked.
        if (!_isEditable) return;
        foreach (AppSelectionItem item in Apps) item.IsSelected = true;
    }

    private void UnselectAll_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!_isEditable) return;
        foreach (AppSelectionItem item in Apps) item.IsSelected = false;
    }
}
