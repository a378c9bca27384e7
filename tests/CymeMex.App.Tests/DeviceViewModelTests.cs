using CommunityToolkit.Mvvm.Input;
using CymeMex.Device;
using CymeMex.Device.Activation;
using CymeMex.Device.Mappings;
using CymeMex.Device.Test;
using CymeMex.Device.Transport;
using CymeMex.Stubs;
using CymeMex.ViewModels;

namespace CymeMex.App.Tests;

/// <summary>The jobs on one device, through its view models over a connected device stand-in.</summary>
public sealed class DeviceViewModelTests : StandInTest
{
    /// <summary>
    /// Assigned in InitializeAsync; the null! only quiets the nullability check until then.
    /// </summary>
    private DeviceStandIn standIn = null!;
    private RemapperDevice device = null!;
    private DeviceViewModel vm = null!;

    private MappingEditorViewModel Editor => vm.Editor;

    public override async Task InitializeAsync()
    {
        standIn = StandIn().Start();
        device = await RemapperDevice.ConnectAsync(SerialTransport.Open(standIn.Link));
        vm = new DeviceViewModel(device, Ui);
        await vm.InitializeAsync();
    }

    public override Task DisposeAsync()
    {
        vm.Dispose();
        device.Dispose();
        standIn.Dispose();
        return base.DisposeAsync();
    }

    /// <summary>
    /// Channels count from 1 and Rows from 0, so Select(100, 3) picks the rows of outputs 100, 101
    /// and 102.
    /// </summary>
    private void Select(int first, int count) => Editor.SetSelection(Editor.Rows.Skip(first - 1).Take(count));

    [Theory]
    [InlineData("input", 3)]
    [InlineData("fixed", 20)]
    [InlineData("digital", 3)]
    [InlineData("patch", 3)]
    [InlineData("offset", 20)]
    [InlineData("reset", 3)]
    [InlineData("reset all", 20)]
    public async Task Each_edit_goes_live_on_the_device_with_its_marks_and_the_form_follows_the_row(string edit, int count)
    {
        var outputs = Enumerable.Range(100, count).ToList();
        Select(100, count);
        IAsyncRelayCommand command = Editor.ApplyCommand;
        // As a Func<int, MappingEntry>, MappingEntry.Input maps output c to input c, the
        // one-to-one entry that both resets must restore.
        Func<int, MappingEntry> expected = MappingEntry.Input;
        // A reset needs something to undo, so the selection is first made fixed and applied before
        // the reset command runs.
        if (edit.StartsWith("reset"))
        {
            Editor.EditKind = EditKind.Fixed;
            await Editor.ApplyCommand.ExecuteAsync(null);
            command = edit == "reset" ? Editor.ResetSelectionCommand : Editor.ResetAllCommand;
        }
        switch (edit)
        {
            case "input":
                (Editor.EditKind, Editor.InputChannel) = (EditKind.Input, 7);
                expected = _ => MappingEntry.Input(7);
                break;
            case "fixed":
                (Editor.EditKind, Editor.Level) = (EditKind.Fixed, 77);
                expected = _ => MappingEntry.Fixed(77);
                break;
            case "digital":
                (Editor.EditKind, Editor.DigitalInputIndex, Editor.Level, Editor.Inverted) = (EditKind.Digital, 1, 200, true);
                expected = _ => MappingEntry.Digital(2, 200, inverted: true);
                break;
            case "patch":
                (Editor.PatchStart, command) = (1, Editor.PatchCommand);
                // Patch from input 1 over outputs 100-102 gives output 100 input 1 and output 102
                // input 3.
                expected = c => MappingEntry.Input(c - 99);
                break;
            case "offset":
                (Editor.OffsetAmount, command) = (5, Editor.OffsetCommand);
                // Offset +5 puts output 100 on input 105.
                expected = c => MappingEntry.Input(c + 5);
                break;
        }
        await command.ExecuteAsync(null);

        // The expected mapping is one-to-one except the selected outputs, so a write to any other
        // output also fails SameAs; Editor.Message is shown if it does.
        var want = Mapping.OneToOne();
        outputs.ForEach(c => want.Set(c, expected(c)));
        var live = await device.ReadMappingAsync();
        Assert.True(live.SameAs(want), Editor.Message);
        // A reset returns the outputs to the saved one-to-one mapping, so nothing is left unsaved
        // or marked as modified.
        var changed = !edit.StartsWith("reset");
        Assert.Equal(changed, Editor.IsUnsaved);
        Assert.All(outputs, c => Assert.Equal(changed, Editor.Rows[c - 1].IsModified));
        // Selecting another row and then coming back reloads the form from the rows, and it must
        // match what the device now holds.
        Select(1, 1);
        Select(100, count);
        Assert.Equal(live[100], Editor.FormEntry(100));
    }

    /// <summary>
    /// Both fields are set in every case, and each command reads only its own: patch from 511 over
    /// three outputs needs input 513, and offset +500 moves output 100 to 600, both past 512.
    /// </summary>
    [Theory]
    [InlineData("patch", "Patch: inputs 511-513 are not all within 1-512")]
    [InlineData("offset", "Offset: offset +500 puts output 100 on input 600, outside 1-512")]
    [InlineData("apply", "Apply: nothing to change.")]
    public async Task An_edit_that_does_not_fit_says_so_and_changes_nothing(string edit, string message)
    {
        Select(100, 3);
        (Editor.PatchStart, Editor.OffsetAmount) = (511, 500);
        await (edit switch { "patch" => Editor.PatchCommand, "offset" => Editor.OffsetCommand, _ => Editor.ApplyCommand }).ExecuteAsync(null);
        Assert.Equal(message, Editor.Message);
        // The device's mapping is still one-to-one, so a refused edit writes nothing, not even
        // part of the selection.
        Assert.True((await device.ReadMappingAsync()).SameAs(Mapping.OneToOne()));
        Assert.False(Editor.IsUnsaved);
    }

    [Fact]
    public async Task Save_keeps_the_mapping_on_the_device_and_revert_returns_to_it()
    {
        Select(1, 1);
        (Editor.EditKind, Editor.Level) = (EditKind.Fixed, 10);
        await Editor.ApplyCommand.ExecuteAsync(null);
        await Editor.SaveCommand.ExecuteAsync(null);
        Assert.Equal("Saved to the device.", Editor.Message);
        Assert.False(Editor.IsUnsaved);
        Assert.False(Editor.Rows[0].IsModified);
        Assert.False((await device.GetStatusAsync()).MappingUnsaved);

        Editor.Level = 20;
        await Editor.ApplyCommand.ExecuteAsync(null);
        Assert.True(Editor.IsUnsaved);
        // Revert loads the saved Fixed(10) back onto the device and into the editor, dropping the
        // applied 20.
        await Editor.RevertCommand.ExecuteAsync(null);
        Assert.Equal(MappingEntry.Fixed(10), (await device.ReadMappingAsync())[1]);
        Assert.Equal(MappingEntry.Fixed(10), Editor.Rows[0].Entry);
        Assert.False(Editor.IsUnsaved);
    }

    /// <summary>
    /// Returns the same path for open and save, so a save and a later load round-trip one file.
    /// </summary>
    private sealed class Files(string path) : IFileDialogs
    {
        public Task<string?> PickOpenAsync() => Task.FromResult<string?>(path);

        public Task<string?> PickSaveAsync(string suggestedName) => Task.FromResult<string?>(path);
    }

    [Fact]
    public async Task The_mapping_is_saved_to_a_file_and_loaded_back_onto_the_device()
    {
        var files = new Files(Path.Combine(Root, "mapping.yaml"));
        Select(5, 1);
        (Editor.EditKind, Editor.Level) = (EditKind.Fixed, 33);
        await Editor.ApplyCommand.ExecuteAsync(null);
        await vm.SaveToFileAsync(files);
        Assert.Equal("Saved the mapping to mapping.yaml.", Editor.Message);

        // Reset all makes output 5 one-to-one again, so the load changes exactly one channel.
        await Editor.ResetAllCommand.ExecuteAsync(null);
        await vm.LoadFromFileAsync(files);
        Assert.Equal("Load mapping.yaml: 1 channel changed (live, not saved yet).", Editor.Message);
        Assert.Equal(MappingEntry.Fixed(33), (await device.ReadMappingAsync())[5]);
    }

    /// <summary>
    /// In the first file only output 3 changes: output 0 is out of range, output 1 falls back to
    /// one-to-one, which it already was, and output 2 also stays unchanged.
    /// </summary>
    [Theory]
    [InlineData("configVersion: '2.0'\noutput:\n  0: input-1\n  1: bogus\n  2: fixed-999\n  3: fixed-9\n",
        "Load bad.yaml: 1 channel changed (live, not saved yet). The file is config version 2.0; this app knows 1.0. "
        + "Output channel 0 is not 1-512 and was skipped. Output channel 1: \"bogus\" is not a valid mapping, set to 1:1. (and 1 more)")]
    [InlineData("configVersion: '1.0'\n", "Could not read bad.yaml: not a mapping file: it has no output channels")]
    public async Task A_file_with_bad_values_loads_with_its_warnings_and_an_unreadable_one_changes_nothing(string yaml, string message)
    {
        var path = Path.Combine(Root, "bad.yaml");
        File.WriteAllText(path, yaml);
        await vm.LoadFromFileAsync(new Files(path));
        Assert.Equal(message, Editor.Message);
        // A loaded file sets output 3 to Fixed(9); a file that cannot be read leaves it on input
        // 3.
        var loaded = message.StartsWith("Load");
        Assert.Equal(loaded ? MappingEntry.Fixed(9) : MappingEntry.Input(3), (await device.ReadMappingAsync())[3]);
    }

    [Theory]
    [InlineData(false, false, "Activate the Re-Mapper to test it")]
    [InlineData(true, false, "The Re-Mapper refused the test")]
    [InlineData(true, true, "Could not start the test")]
    public async Task A_test_is_refused_while_not_activated_and_the_pane_says_so(bool shownAsActivated, bool unplugged, string message)
    {
        // Shown as activated (a stale status), picking a pattern tries the test and the device refuses it.
        var test = vm.Test;
        test.TogglePaneCommand.Execute(null);
        test.IsLicensed = shownAsActivated;
        if (unplugged) standIn.Dispose();
        test.PatternIndex = 0;
        // Picking a pattern sets off the start attempt, so the test waits for the pane's message
        // to appear.
        await Until(() => test.Message.StartsWith(message));
        // Not shown as activated, Start is not offered and the pick only selects.
        Assert.Equal(shownAsActivated, test.StartStopCommand.CanExecute(null));
        // After a refused start the selection is cleared, which is why the index becomes -1 and
        // the pattern null.
        Assert.Equal(shownAsActivated ? -1 : 0, test.PatternIndex);
        // The pattern follows its selection: a refused start leaves none to run unseen.
        Assert.Equal(shownAsActivated ? null : TestPattern.All, test.Pattern);
        Assert.False(test.IsTesting);
        if (!unplugged) Assert.False((await device.GetStatusAsync()).TestActive);
    }

    [Fact]
    public async Task Settings_are_applied_saved_and_reset_to_defaults_on_the_device()
    {
        var settings = new SettingsViewModel(device);
        await settings.LoadAsync();
        var rate = settings.Rows[0];
        rate.NumberValue = 30;
        await settings.ApplyCommand.ExecuteAsync(null);
        Assert.StartsWith("Applied.", settings.Message);
        Assert.Equal(30u, (await device.GetSettingValuesAsync())[rate.Descriptor.Id]);
        Assert.True((await device.GetStatusAsync()).SettingsUnsaved);

        await settings.SaveCommand.ExecuteAsync(null);
        Assert.Equal("Saved to the device.", settings.Message);
        Assert.False((await device.GetStatusAsync()).SettingsUnsaved);

        await settings.DefaultsCommand.ExecuteAsync(null);
        Assert.Equal(rate.Descriptor.Default, rate.Value);
        Assert.False(rate.IsChanged);
        Assert.Equal(rate.Descriptor.Default, (await device.GetSettingValuesAsync())[rate.Descriptor.Id]);
    }

    [Theory]
    [InlineData(true, "The device refused Output frame rate: OutOfRange. Nothing was changed.")]
    [InlineData(false, "The device refused setting 1: OutOfRange. Nothing was saved.")]
    public async Task A_refused_setting_is_named_and_nothing_is_changed(bool apply, string message)
    {
        var settings = new SettingsViewModel(device);
        await settings.LoadAsync();
        settings.Rows[1].Value = 100;
        settings.Rows[0].Value = settings.Rows[0].Descriptor.Max + 1;
        await (apply ? settings.ApplyCommand : settings.SaveCommand).ExecuteAsync(null);
        Assert.Equal(message, settings.Message);
        // Row 1 still shows as changed, since the refused request left it unapplied.
        Assert.True(settings.Rows[1].IsChanged);
        Assert.Equal(settings.Rows[1].Descriptor.Default, (await device.GetSettingValuesAsync())[settings.Rows[1].Descriptor.Id]);
    }

    [Theory]
    [InlineData(true, true, "Activation failed: no licence is issued for device ")]
    [InlineData(false, false, "Check the internet connection")]
    public async Task Activation_failure_is_shown_polling_goes_on_as_before_and_the_device_stays_not_activated(bool serverUp, bool polling, string shown)
    {
        var server = ActivationServer.Start();
        if (!serverUp) server.Dispose();
        using (server)
        {
            if (polling) vm.StartPolling();
            await vm.ActivateAsync(new ActivationClient(new HttpClient(), server.BaseUrl));
        }
        Assert.Contains(shown, vm.ActivationText);
        Assert.Contains(standIn.Serial, vm.ActivationText);
        // The failure leaves polling in the state it had before: on only when it was started.
        Assert.Equal(polling, vm.IsPolling);
        Assert.False(vm.IsLicensed);
        Assert.False((await device.RefreshIdentityAsync()).IsLicensed);
    }

    [Fact]
    public async Task Monitor_shows_the_frames_as_read_and_a_notice_when_the_device_stops_answering()
    {
        var sample = await vm.PollOnceAsync(CancellationToken.None);
        vm.ApplySample(sample);
        var monitor = vm.Monitor;
        Assert.Equal(sample.Input.Channels, monitor.InputLevels);
        Assert.Matches(@"^512 channels · 25 frames/s · receiving · frame #\d", monitor.InputDetail);
        Assert.Equal("512 channels · 25 frames/s · not sending now (the last frame sent) · not activated: nothing leaves the port", monitor.OutputDetail);
        Assert.True(monitor.InputLive);
        Assert.False(monitor.OutputLive);
        Assert.Equal(sample.Status.DigitalInput(1), monitor.Digital1);
        Assert.False(monitor.HasNotice);

        // A failed sample has no parts, only its error text: the monitor shows the notice and
        // keeps the last levels it had.
        vm.ApplySample(new MonitorSample(null!, null!, null!, "no reply"));
        Assert.Equal("The device is not answering: no reply", monitor.Notice);
        Assert.False(monitor.InputLive);
        Assert.Equal(sample.Input.Channels, monitor.InputLevels);
    }
}
