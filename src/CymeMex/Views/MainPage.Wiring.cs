/*
 * Builds the mapping list's row template in code and attaches the page's event handlers to
 * toolbar, notification, tab, monitor and mapping controls passed in by the caller. The template
 * creates its visuals once per row container and fills them from a MappingRowViewModel each time
 * the container's data context changes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using CymeMex.ViewModels;

namespace CymeMex.Views;

public sealed partial class MainPage : Page
{
    /// <summary>
    /// Row template of the mapping list: a selection bar and a selection
    /// background, followed by the channel, kind, source and modified-mark
    /// texts. The row's emphasis drives the opacity of the whole row.
    /// </summary>
    private static DataTemplate CreateMappingItemTemplate() => new DataTemplate(() =>
    {
        // With the `as` cast, a resource that is not a Brush leaves accent null, and both
        // selection borders then have no background.
        var accent = Application.Current.Resources["SystemControlHighlightAccentBrush"] as Brush;

        var selectionBar = new Border { Width = 4, Background = accent };
        // The same accent brush at 0.2 opacity gives a faint tint behind the whole row, while the
        // 4-wide bar gives a solid edge.
        var selectionBackground = new Border { Background = accent, Opacity = 0.2 };
        var channel = new TextBlock();
        var kind = new TextBlock();
        var source = new TextBlock();
        var modified = new TextBlock();

        var root = new Grid();
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Only the source column stretches; the other columns size to their text, so long sources
        // take the leftover width.
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Spanning all five columns lets the background cover the full row; the bar stays in
        // column 0 by default.
        Grid.SetColumnSpan(selectionBackground, 5);
        Grid.SetColumn(channel, 1);
        Grid.SetColumn(kind, 2);
        Grid.SetColumn(source, 3);
        Grid.SetColumn(modified, 4);

        // The background is added first so it draws beneath the bar and the texts.
        root.Children.Add(selectionBackground);
        root.Children.Add(selectionBar);
        root.Children.Add(channel);
        root.Children.Add(kind);
        root.Children.Add(source);
        root.Children.Add(modified);

        // Values are copied here rather than bound, so the row shows the view model as it was when
        // the data context was set.
        root.DataContextChanged += (_, args) =>
        {
            // Any other value, including null, returns early and leaves the previous contents
            // untouched.
            if (args.NewValue is not MappingRowViewModel row) return;
            var selectedVisibility = row.IsSelected ? Visibility.Visible : Visibility.Collapsed;
            selectionBar.Visibility = selectedVisibility;
            selectionBackground.Visibility = selectedVisibility;
            channel.Text = row.ChannelText;
            kind.Text = row.KindText;
            source.Text = row.SourceText;
            modified.Text = row.ModifiedMark;
            // Emphasis is used directly as opacity, so 0.5 draws the whole row, bar included, half
            // transparent.
            root.Opacity = row.Emphasis;
        };

        return root;
    });

    /// Header toolbar buttons.
    private void WireHeaderButtons(Button identify, Button settings, Button firmware, Button about)
    {
        identify.Click += OnIdentify;
        settings.Click += OnSettings;
        firmware.Click += OnFirmware;
        about.Click += OnAbout;
    }

    /// Action buttons of the four notification bars.
    private void WireNotificationActions(Button bootDriveFirmware, Button firmwareUpdate, Button activate, Button stopTest)
    {
        bootDriveFirmware.Click += OnBootDriveFirmware;
        // The firmware update action reuses the header's firmware handler.
        firmwareUpdate.Click += OnFirmware;
        activate.Click += OnActivate;
        stopTest.Click += OnStopTest;
    }

    /// Monitor / Mapping tab toggles.
    private void WireTabButtons(ToggleButton monitor, ToggleButton mapping)
    {
        monitor.Click += OnShowMonitor;
        mapping.Click += OnShowMapping;
    }

    /// Channel level grid of the monitor tab.
    private void WireMonitorLevels(DmxLevelGrid levels)
    {
        levels.ChannelPressed += OnChannelPressed;
        levels.ChannelReleased += OnChannelReleased;
    }

    /// Mapping list, selection and reset buttons, and the file buttons of the mapping tab.
    private void WireMappingPane(ListView mappings, Button selectAll, Button selectNone, Button resetAll, Button loadFile, Button saveFile)
    {
        mappings.ItemTemplate = MappingRowTemplate;
        mappings.SelectionChanged += OnMappingSelectionChanged;
        selectAll.Click += OnSelectAll;
        selectNone.Click += OnSelectNone;
        resetAll.Click += OnResetAll;
        loadFile.Click += OnLoadFile;
        saveFile.Click += OnSaveFile;
    }
}
