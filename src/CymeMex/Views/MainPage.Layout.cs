using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.Extensions.Logging;
using Uno.UI.Xaml;
using CymeMex.Device;

namespace CymeMex.Views;

public sealed partial class MainPage : Page
{
    /// <summary>The parts built in code that carry x:Bind bindings, applied when the page loads.</summary>
    private DependencyObject[] xBound = [];

    /// <summary>
    /// Puts the page together: the markup's tree (the Input / Mapped / Output grid that shows with
    /// the monitor, the mapping list and the edit form) and every part the builders make, each in
    /// the row and column its own builder gives. Runs once, after InitializeComponent.
    /// </summary>
    private void BuildTree()
    {
        // Must run first. The header controls it creates are read below, for example
        // RefreshButton.Style and ProblemBar.ActionButton, and would still be null otherwise.
        InitializeHeader();
        var parts = new PageParts(this);
        var root = (Grid)Content;
        var monitorView = (Grid)MappingList.Parent;
        // The form is read by index before Clear empties root.Children. It is the markup root's
        // second child, so reordering the markup breaks this cast.
        var form = (ScrollViewer)root.Children[1];
        // An element can have only one parent. Clearing detaches the markup's children so they can
        // be placed under the new grids.
        root.Children.Clear();
        // MappingList moves into the mapping view below, so it has to leave the monitor grid
        // first.
        monitorView.Children.Remove(MappingList);
        ApplyPageBackground(this);

        // Header: the device (or the no-device text), the chooser and the commands; the version
        // and the update button on the right.
        var info = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Opacity = 0.6 };
        ApplyInfoText(info);
        var update = new Button();
        ApplyUpdateButton(update);
        // Shares RefreshButton's style, which InitializeHeader has already applied.
        var about = new Button { Content = "About", Style = RefreshButton.Style };
        WireHeaderButtons(IdentifyButton, SettingsButton, FirmwareButton, about);
        // Each item shows its Title. nameof keeps this path in step if the property is renamed.
        DeviceChooser.DisplayMemberPath = nameof(ViewModels.DeviceViewModel.Title);
        IdentifyButton.Content = "Identify";
        SettingsButton.Content = "Settings";
        FirmwareButton.Content = "Firmware";
        RefreshButton.Content = "Refresh";
        AllowAccessButton.Content = "Allow access";
        ProblemBar.ActionButton.Content = "Clear";
        var header = new Grid { Padding = new Thickness(12, 8, 12, 4), ColumnSpacing = 8 };
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(Stack(Orientation.Vertical,
            Stack(Orientation.Horizontal, NoDeviceText, DeviceDetailText, DeviceChooser),
            Stack(Orientation.Horizontal, IdentifyButton, SettingsButton, FirmwareButton, RefreshButton, AllowAccessButton, about, info)));
        header.Children.Add(update);
        // Adds an Auto row at index 1 for the notification bars, and the markup's rows from index
        // 1 on move down by one. The header sets no row, so it stays in row 0.
        root.RowDefinitions.Insert(1, new RowDefinition { Height = GridLength.Auto });
        root.Children.Add(header);

        // Notification bars.
        var stopTest = new Button { Content = "Stop test" };
        stopTest.Click += OnStopTest;
        var bootDrive = CreateBootDriveInfoBar();
        bootDrive.ActionButton.Content = "Install firmware";
        var firmwareUpdate = CreateFirmwareUpdateInfoBar();
        firmwareUpdate.ActionButton.Content = "Update firmware";
        var activation = CreateActivationInfoBar();
        activation.ActionButton.Content = "Activate online";
        var testActive = CreateTestActiveInfoBar();
        testActive.Message = "A test is running: the output sends the test levels.";
        // Replaces the action button that CreateTestActiveInfoBar made, so its click goes to
        // OnStopTest.
        testActive.ActionButton = stopTest;
        // The bars stack top to bottom in this order, with ProblemBar first.
        var bars = Stack(Orientation.Vertical, ProblemBar, bootDrive, firmwareUpdate, activation, testActive);
        bars.Margin = new Thickness(12, 0, 12, 0);
        Grid.SetRow(bars, 1);
        root.Children.Add(bars);

        // The device's views: the tabs and the test button above, the monitor or the mapping
        // below, the test pane on the right.
        var deviceViews = new Grid { Padding = new Thickness(12, 4, 12, 12), ColumnSpacing = 12, RowSpacing = 8 };
        deviceViews.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        deviceViews.RowDefinitions.Add(new RowDefinition());
        deviceViews.ColumnDefinitions.Add(new ColumnDefinition());
        deviceViews.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        ApplyDeviceViews(deviceViews);
        var monitorTab = CreateMonitorViewToggle();
        monitorTab.Content = "Monitor";
        var mappingTab = CreateMappingViewToggle();
        mappingTab.Content = "Mapping";
        var notice = CreateMonitorNoticeText();
        notice.VerticalAlignment = VerticalAlignment.Center;
        deviceViews.Children.Add(Stack(Orientation.Horizontal, monitorTab, mappingTab, notice));
        // IsParsing is set before every Apply call, because each Apply ends with CreationComplete,
        // as the parser ends an element's creation.
        parts.ApplyOpenTestButton(new Button { Content = "Test", IsParsing = true });
        deviceViews.Children.Add(OpenTestButton);
        root.Children.Add(deviceViews);

        // Monitor: input levels, digital inputs and outputs, output levels (flashed by a press
        // while testing). A column scrolls sideways, so its texts wrap at the width of a grid.
        parts.ApplyInputTitle(new TextBlock { Text = "Port A", IsParsing = true });
        // MaxWidth gives the wrap a limit. Inside a sideways-scrolling cell the text would
        // otherwise widen without end.
        parts.ApplyInputDetailText(new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 480, IsParsing = true });
        // 16 levels to a row; 512 levels would fill 32 rows.
        parts.ApplyInputLevelsGrid(new DmxLevelGrid { Columns = 16, IsParsing = true });
        parts.ApplyOutputTitle(new TextBlock { Text = "Port B", IsParsing = true });
        parts.ApplyOutputDetailText(new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 480, IsParsing = true });
        parts.ApplyOutputLevelsGrid(new DmxLevelGrid { Columns = 16, IsParsing = true });
        parts.ApplyInput2Text(new TextBlock { TextWrapping = TextWrapping.Wrap, IsParsing = true });
        var inputsLabel = CreateFieldLabel();
        inputsLabel.Text = "Digital inputs";
        parts.ApplyDigital3Indicator(new() { IsParsing = true });
        parts.ApplyDigital4Indicator(new() { IsParsing = true });
        // The first two dots come from CreateDigital1Indicator and CreateDigital2Indicator rather
        // than from parts, and they are not in xBound. Parsing marks the panel because
        // ApplyDigitalInputsPanel calls CreationComplete on it.
        parts.ApplyDigitalInputsPanel(Parsing(Stack(Orientation.Vertical, inputsLabel, Stack(Orientation.Horizontal, Dot(CreateDigital1Indicator()), Dot(CreateDigital2Indicator()), Dot(Digital3Indicator), Dot(Digital4Indicator)))));
        parts.ApplyDigitalOutputsLabel(new TextBlock { IsParsing = true });
        parts.ApplyDigitalOut1Indicator(new() { IsParsing = true });
        parts.ApplyDigitalOut2Indicator(new() { IsParsing = true });
        parts.ApplyDigitalOut3Indicator(new() { IsParsing = true });
        parts.ApplyDigitalOut4Indicator(new() { IsParsing = true });
        parts.ApplyDigitalOutputsPanel(Parsing(Stack(Orientation.Vertical, DigitalOutputsLabel, Stack(Orientation.Horizontal, Dot(DigitalOut1Indicator), Dot(DigitalOut2Indicator), Dot(DigitalOut3Indicator), Dot(DigitalOut4Indicator)))));
        // Row 1 under the markup's Input / Mapped / Output headings, in the same columns.
        var levels = new Grid { ColumnSpacing = 12 };
        Grid.SetRow(levels, 1);
        // Star widths 3:1:3. For example, 700 wide less two gaps of 12 leaves 676, split into
        // about 290, 97 and 290.
        foreach (var width in new[] { 3, 1, 3 })
            levels.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Star) });
        levels.Children.Add(Cell(Stack(Orientation.Vertical, InputTitle, InputDetailText, InputLevelsGrid), 0));
        levels.Children.Add(Cell(Stack(Orientation.Vertical, Input2Text, DigitalInputsPanel, DigitalOutputsPanel), 1));
        levels.Children.Add(Cell(Stack(Orientation.Vertical, OutputTitle, OutputDetailText, OutputLevelsGrid), 2));
        monitorView.Children.Add(levels);
        // The monitor grid now holds the levels row and no longer the mapping list.
        deviceViews.Children.Add(monitorView);

        // Mapping: the file and save commands above the list, the edit form beside it.
        var mappingView = new Grid { ColumnSpacing = 12, RowSpacing = 8 };
        mappingView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        mappingView.RowDefinitions.Add(new RowDefinition());
        mappingView.ColumnDefinitions.Add(new ColumnDefinition());
        // The edit form column is fixed at 300, and the list takes the rest.
        mappingView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
        ApplyMappingView(mappingView);
        var selectAll = new Button { Content = "Select all" };
        SetUpSelectPortsButton(selectAll);
        var selectNone = new Button { Content = "Select none", Style = selectAll.Style };
        var resetAll = new Button { Content = "Reset all…", Style = selectAll.Style };
        SetUpLoadFileButton(new Button { Content = "Load file…" });
        SetUpSaveFileButton(new Button { Content = "Save file…" });
        // Extended lets several channels be picked at once for the selection commands and Apply to
        // selection.
        MappingList.SelectionMode = ListViewSelectionMode.Extended;
        WireMappingPane(MappingList, selectAll, selectNone, resetAll, LoadFileButton, SaveFileButton);
        var revert = new Button { Content = "Revert" };
        SetUpRevertButton(revert);
        var save = new Button { Content = "Save to device" };
        SetUpSaveButton(save);
        // The unsaved text goes under the commands, where it has the width to wrap.
        var unsaved = new TextBlock { TextWrapping = TextWrapping.Wrap };
        SetUpUnsavedText(unsaved);
        mappingView.Children.Add(Stack(Orientation.Vertical, Stack(Orientation.Horizontal, selectAll, selectNone, resetAll, LoadFileButton, SaveFileButton, revert, save), unsaved));
        mappingView.Children.Add(MappingList);
        var apply = new Button { Content = "Apply to selection" };
        SetUpApplyButton(apply);
        var patchTitle = new TextBlock { Text = "Patch and offset" };
        SetUpSectionTitle(patchTitle);
        var patchStart = new NumberBox { Minimum = 1, Maximum = 512 };
        SetUpPatchStartBox(patchStart);
        var patch = new Button { Content = "Patch" };
        SetUpPatchButton(patch);
        // 511 is the furthest one channel can move within 1 to 512, since 512 − 1 = 511, in either
        // direction.
        var offsetAmount = new NumberBox { Minimum = -511, Maximum = 511 };
        SetUpOffsetAmountBox(offsetAmount);
        var offset = new Button { Content = "Offset" };
        SetUpOffsetButton(offset);
        var resetSelection = new Button { Content = "Reset selection to 1:1" };
        SetUpResetSelectionButton(resetSelection);
        var card = new Border
        {
            Child = Stack(Orientation.Vertical, patchTitle, Stack(Orientation.Horizontal, patchStart, patch),
                Stack(Orientation.Horizontal, offsetAmount, offset), resetSelection),
        };
        SetUpCard(card);
        var message = new TextBlock { TextWrapping = TextWrapping.Wrap };
        SetUpMessageText(message);
        // The markup's form must hold a StackPanel or this cast throws. The new parts go after the
        // children it already has.
        var formPanel = (StackPanel)form.Content;
        formPanel.Spacing = 8;
        foreach (var part in new UIElement[] { apply, card, message })
            formPanel.Children.Add(part);
        // Column 1 across both rows puts the form beside the commands and the list together.
        Grid.SetColumn(form, 1);
        Grid.SetRowSpan(form, 2);
        mappingView.Children.Add(form);
        deviceViews.Children.Add(mappingView);

        // Test pane: pattern, range, level, sine speed and length, digital outputs, start/stop.
        parts.ApplySectionTitle(new TextBlock { Text = "Test", IsParsing = true });
        parts.ApplyCloseTestButton(new Button { Content = "Close", IsParsing = true });
        parts.ApplyPatternButtons(new RadioButtons { IsParsing = true });
        // A style keyed by type reaches every RadioButton inside PatternButtons without being set
        // on each one.
        PatternButtons.Resources[typeof(RadioButton)] = parts.BuildRadioButtonStyle(this);
        parts.ApplyFromChannelBox(new NumberBox { Minimum = 1, Maximum = 512, IsParsing = true });
        parts.ApplyToChannelBox(new NumberBox { Minimum = 1, Maximum = 512, IsParsing = true });
        // 0 to 255: one byte per channel level.
        parts.ApplyLevelSlider(new Slider { Minimum = 0, Maximum = 255, IsParsing = true });
        parts.ApplyLevelText(new TextBlock { VerticalAlignment = VerticalAlignment.Center, IsParsing = true });
        // 0.1 to 5 in steps of 0.1 gives 50 positions.
        ConfigureSineSpeedSlider(new Slider { Minimum = 0.1, Maximum = 5, StepFrequency = 0.1 });
        ConfigureSineSpeedTextBlock(new TextBlock { VerticalAlignment = VerticalAlignment.Center });
        ConfigureSineLengthNumberBox(new NumberBox { Minimum = 2, Maximum = 512 });
        ConfigureSineOptionsPanel(Stack(Orientation.Vertical,
            Row(Field("Speed"), SineSpeedSlider, SineSpeedText), Row(Field("Length"), SineLengthBox)));
        ConfigureDigitalOut1ToggleButton(new ToggleButton { Content = "1" });
        ConfigureDigitalOut2ToggleButton(new ToggleButton { Content = "2" });
        ConfigureDigitalOut3ToggleButton(new ToggleButton { Content = "3" });
        ConfigureDigitalOut4ToggleButton(new ToggleButton { Content = "4" });
        ConfigureTestButton(new Button());
        ConfigureMessageTextBlock(new TextBlock { TextWrapping = TextWrapping.Wrap });
        ConfigureSteadyMessageTextBlock(new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "The output holds the test levels until the test stops." });
        ConfigureTestingPaneRegion(new Border
        {
            Width = 300,
            // Scrolls, so the message at its foot stays in reach in a low window.
            Child = new ScrollViewer { Content = Stack(Orientation.Vertical,
                Stack(Orientation.Horizontal, TestTitle, CloseTestButton), PatternButtons,
                Row(Field("Channels"), FromChannelBox, Field("to", 2), ToChannelBox),
                Row(Field("Level"), LevelSlider, LevelText), SineOptionsPanel,
                Stack(Orientation.Horizontal, Field("Digital outputs"), DigitalOut1Toggle, DigitalOut2Toggle, DigitalOut3Toggle, DigitalOut4Toggle),
                StartStopButton, TestMessageText, SteadyMessageText) },
        });
        // Spans both rows so the pane runs beside the tabs as well as the views.
        Grid.SetRowSpan(TestPane, 2);
        deviceViews.Children.Add(TestPane);

        // Every element built here that carries an x:Bind binding must be listed, or Page_Loaded
        // never applies its bindings. Elements with no binding, such as the titles, are left out.
        xBound =
        [
            DeviceDetailText, NoDeviceText, DeviceChooser, IdentifyButton, SettingsButton, FirmwareButton, AllowAccessButton, ProblemBar,
            Digital3Indicator, Digital4Indicator, DigitalInputsPanel, DigitalOutputsLabel, DigitalOut1Indicator, DigitalOut2Indicator, DigitalOut3Indicator, DigitalOut4Indicator,
            DigitalOutputsPanel, InputDetailText, InputLevelsGrid, OutputDetailText, OutputLevelsGrid, Input2Text, OpenTestButton, CloseTestButton,
            FromChannelBox, ToChannelBox, LevelSlider, LevelText, PatternButtons, info, update, mappingView, deviceViews,
        ];
    }

    /// <summary>The builders complete an element as the XAML parser would, so it starts in parsing.</summary>
    private static T Parsing<T>(T element) where T : FrameworkElement
    {
        element.IsParsing = true;
        return element;
    }

    private static StackPanel Stack(Orientation orientation, params UIElement[] children)
    {
        var panel = new StackPanel { Orientation = orientation, Spacing = 8 };
        foreach (var child in children)
            panel.Children.Add(child);
        return panel;
    }

    /// <summary>A row of a label and its controls, each in the column its builder gives; sliders take the rest.</summary>
    private static Grid Row(params FrameworkElement[] children)
    {
        var grid = new Grid { ColumnSpacing = 8 };
        foreach (var child in children)
        {
            // One column per child, in order. Row does not set Grid.Column, so a child that
            // carries no column of its own lands in column 0 over the first. Sliders take the star
            // width, everything else Auto.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = child is Slider ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            grid.Children.Add(child);
        }
        return grid;
    }

    private TextBlock Field(string text, int column = 0)
    {
        var label = CreateFieldLabel();
        label.Text = text;
        // Defaults to column 0. A label between two controls, like "to", passes its own column.
        Grid.SetColumn(label, column);
        label.VerticalAlignment = VerticalAlignment.Center;
        return label;
    }

    private static UIElement Dot(Microsoft.UI.Xaml.Shapes.Ellipse dot)
    {
        dot.Width = dot.Height = 12;
        dot.VerticalAlignment = VerticalAlignment.Center;
        return dot;
    }

    /// <summary>A monitor column, scrolling when the window is smaller than its grid.</summary>
    private static ScrollViewer Cell(StackPanel content, int column)
    {
        // Scrolls sideways only when the content is wider than the column.
        var cell = new ScrollViewer { Content = content, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollMode = ScrollMode.Auto };
        Grid.SetColumn(cell, column);
        return cell;
    }

    /// <summary>The x:Bind bindings built in code read their values now, as the generator's do.</summary>
    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs on every Loaded, so the bindings are applied again if the page is loaded again.
        foreach (var part in xBound)
            part.ApplyXBind();
    }

    private void EditButton_Click(object sender, RoutedEventArgs e)
    {
        // With no selected device, apply is null and the click does nothing. CanExecute is checked
        // so a disabled command never runs.
        var apply = ViewModel.SelectedDevice?.Editor.ApplyCommand;
        if (apply?.CanExecute(null) == true)
            apply.Execute(null);
    }
    private void OnSettings(object sender, RoutedEventArgs e) => ShowSettingsDialog();
    private void OnFirmware(object sender, RoutedEventArgs e) => UpdateDevice();
    private void OnBootDriveFirmware(object sender, RoutedEventArgs e) => ShowFirmwareDialog();
    private void OnAbout(object sender, RoutedEventArgs e) => ShowAboutDialog();
    private void OnResetAll(object sender, RoutedEventArgs e) => ResetAllChannels();

    /// <summary>
    /// Scans the ports now rather than at the watcher's next round. A failed scan is logged, as
    /// the watcher's own loop does, since an exception here would end the app.
    /// </summary>
    private async void RefreshDevices_Click(object sender, RoutedEventArgs e)
    {
        // This is async void, so no caller can catch an exception leaving it.
        try
        {
            await ViewModel.Watcher.ScanAsync();
        }
        catch (Exception ex)
        {
            AppLog.For<MainPage>().LogWarning(ex, "Device scan failed");
        }
    }

    private void RemapperClearErrors_Click(object sender, RoutedEventArgs e) => ViewModel.Problem = null;
}
