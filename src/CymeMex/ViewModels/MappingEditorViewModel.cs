/*
 * Keeps a working copy of the device's channel mapping and a snapshot of the mapping last read or
 * saved, and drives both a table of per-channel rows and an edit form. Choosing rows loads the
 * form from the lowest selected channel. Each edit command runs an operation on a clone of the
 * working copy, writes only the changed channels to the device, then adopts the clone and
 * refreshes the rows. Every device call goes through RunAsync, which drops calls made while
 * another is running and turns failures into Message. The unsaved flag prefers the device's own
 * report and falls back to comparing against the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeMex.Device;
using CymeMex.Device.Mappings;
using CymeMex.Device.Protocol;
using CymeMex.Device.Transport;
using Microsoft.Extensions.Logging;

namespace CymeMex.ViewModels;

/// The mapping editor: the whole table plus a form that edits the selected outputs.
/// Edits go live on the device at once; saving makes them survive power off.
public sealed partial class MappingEditorViewModel : ObservableObject
{
    /// Up to this many changed channels are written one command each; beyond it the
    /// whole mapping is written at once.
    private const int SingleWriteLimit = 16;

    private readonly ILogger log = AppLog.For<MappingEditorViewModel>();
    private readonly RemapperDevice device;

    /// <summary>
    /// Working copy, meant to match what the device is running live; it starts as one-to-one until
    /// LoadAsync replaces it.
    /// </summary>
    private Mapping mapping = Mapping.OneToOne();
    /// <summary>
    /// Snapshot from the last read, save or revert; rows compare against it to set IsModified, and
    /// UpdateUnsaved compares the whole mapping against it.
    /// </summary>
    private Mapping saved = Mapping.OneToOne();
    /// <summary>
    /// Kept sorted by channel, so the first entry is always the lowest selected output.
    /// </summary>
    private IReadOnlyList<MappingRowViewModel> selection = [];

    /// <summary>
    /// One row per channel, built once in the constructor and never reordered, so channel N is
    /// always at index N-1.
    /// </summary>
    public ObservableCollection<MappingRowViewModel> Rows { get; } = [];

    /// <summary>
    /// Hands out a clone rather than the field itself.
    /// </summary>
    public Mapping Mapping => mapping.Clone();

    /// True while a read or write is in flight - toolbar buttons grey out.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsIdle))]
    [NotifyCanExecuteChangedFor(nameof(ApplyCommand))]
    [NotifyCanExecuteChangedFor(nameof(PatchCommand))]
    [NotifyCanExecuteChangedFor(nameof(OffsetCommand))]
    [NotifyCanExecuteChangedFor(nameof(ResetSelectionCommand))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyCanExecuteChangedFor(nameof(RevertCommand))]
    public partial bool IsBusy { get; private set; }

    /// <summary>
    /// Serves as CanExecute for Save and Revert; NotifyPropertyChangedFor on IsBusy raises its
    /// change.
    /// </summary>
    public bool IsIdle => !IsBusy;

    [ObservableProperty]
    public partial bool IsLoaded { get; private set; }

    /// The device's own report, when known - the authority.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsUnsaved), nameof(UnsavedText))]
    public partial bool? DeviceUnsaved { get; private set; }

    /// Our own comparison against the mapping we read or last saved.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsUnsaved), nameof(UnsavedText))]
    public partial bool LocalUnsaved { get; private set; }

    /// <summary>
    /// A known device report wins even against our own comparison: DeviceUnsaved false with
    /// LocalUnsaved true shows as saved. Only null falls back to the local result.
    /// </summary>
    public bool IsUnsaved => DeviceUnsaved ?? LocalUnsaved;

    public string UnsavedText => IsUnsaved
        ? "Unsaved changes: live on the output now, but lost at power off until you save them to the device."
        : "Saved: the device starts with this mapping.";

    [ObservableProperty]
    public partial string Message { get; private set; } = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectionText), nameof(HasSelection))]
    [NotifyCanExecuteChangedFor(nameof(ApplyCommand))]
    [NotifyCanExecuteChangedFor(nameof(PatchCommand))]
    [NotifyCanExecuteChangedFor(nameof(OffsetCommand))]
    [NotifyCanExecuteChangedFor(nameof(ResetSelectionCommand))]
    public partial int SelectedCount { get; private set; }

    public bool HasSelection => SelectedCount > 0;

    public string SelectionText => selection.Count switch
    {
        0 => "Select output channels in the list (Shift or Ctrl for several).",
        1 => $"Output {selection[0].Channel}: {selection[0].SourceText}",
        _ => $"{selection.Count} outputs selected ({DescribeRanges(selection.Select(r => r.Channel))})",
    };

    // The form. Which fields apply depends on the edit kind.

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsInputKind), nameof(IsFixedKind), nameof(IsDigitalKind), nameof(IsLevelKind), nameof(EditKindIndex))]
    public partial EditKind EditKind { get; set; } = EditKind.Input;

    // The edit kind as an index, for a selector's two-way binding.
    public int EditKindIndex
    {
        get => (int)EditKind;
        // Clamping lets an out-of-range selector index land on the nearest kind; 7 becomes 3 and
        // -1 becomes 0.
        set => EditKind = (EditKind)Math.Clamp(value, 0, 3);
    }

    public bool IsInputKind => EditKind == EditKind.Input;
    public bool IsFixedKind => EditKind == EditKind.Fixed;
    public bool IsDigitalKind => EditKind == EditKind.Digital;
    public bool IsLevelKind => EditKind is EditKind.Fixed or EditKind.Digital;

    /// The 1-based input channel of Input +.
    [ObservableProperty]
    public partial double InputChannel { get; set; } = 1;

    /// The level of Fixed and of the Digital active state (0-255).
    [ObservableProperty]
    public partial double Level { get; set; } = 255;

    /// The latest live input: the form's level for a copied input is taken from it.
    private byte[] latestInput = [];

    /// <summary>
    /// Snapshots without a frame are ignored, so the previous frame stays in use rather than being
    /// cleared.
    /// </summary>
    public void ApplyInput(FrameSnapshot? input)
    {
        if (input is { HasFrame: true })
        {
            latestInput = input.Channels;
        }
    }

    /// <summary>
    /// Converts a 1-based channel to an array index and returns 0 outside the received frame;
    /// before any frame arrives, every channel reads 0.
    /// </summary>
    private byte InputLevel(int channel) =>
        channel is >= 1 && channel <= latestInput.Length ? latestInput[channel - 1] : (byte)0;

    /// Digital: which input, as a 0-based index (inputs 1-4).
    [ObservableProperty]
    public partial int DigitalInputIndex { get; set; }

    /// Digital: active while that input is low.
    [ObservableProperty]
    public partial bool Inverted { get; set; }

    /// Patch: the input the first selected output copies; the rest follow in order.
    [ObservableProperty]
    public partial double PatchStart { get; set; } = 1;

    /// Copy + Offset: the shift in channels, negative to shift back.
    [ObservableProperty]
    public partial double OffsetAmount { get; set; }

    public MappingEditorViewModel(RemapperDevice device)
    {
        this.device = device;
        // Until a read completes, every row shows each output copying its own input.
        for (int channel = 1; channel <= Mapping.Channels; channel++)
        {
            Rows.Add(new MappingRowViewModel(channel, MappingEntry.Input(channel)));
        }
    }

    /// Reads the stored mapping and fills the table.
    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        // If another operation is running, RunAsync returns at once and nothing is read. On
        // failure IsLoaded stays false.
        await RunAsync(async () =>
        {
            mapping = await device.ReadMappingAsync(cancellationToken);
            saved = mapping.Clone();
            RefreshRows(Enumerable.Range(1, Mapping.Channels));
            IsLoaded = true;
        }, "Reading the mapping");
    }

    /// Shows a message from elsewhere in the app.
    public void ReportMessage(string message) => Message = message;

    /// Takes the device's own report of unsaved changes, when the connection has it.
    public void ApplyDeviceUnsaved(bool? unsaved) => DeviceUnsaved = unsaved;

    /// <summary>
    /// Clears the flags of the old selection before flagging the new one, so rows that were dropped
    /// are unmarked. An empty selection leaves the form as it was.
    /// </summary>
    public void SetSelection(IEnumerable<MappingRowViewModel> rows)
    {
        foreach (MappingRowViewModel row in selection)
        {
            row.IsSelected = false;
        }

        selection = [.. rows.OrderBy(r => r.Channel)];
        foreach (MappingRowViewModel row in selection)
        {
            row.IsSelected = true;
        }

        SelectedCount = selection.Count;
        // SelectionText depends on the list, not only on the count, so it is raised here as well;
        // switching between two selections of the same size does not change SelectedCount and
        // would not refresh it.
        OnPropertyChanged(nameof(SelectionText));

        if (selection.Count > 0)
        {
            LoadForm(selection[0]);
        }
    }

    /// <summary>
    /// Builds a new list on each access, in ascending channel order.
    /// </summary>
    public IReadOnlyList<int> SelectedChannels => [.. selection.Select(r => r.Channel)];

    /// The entry the form currently describes.
    public MappingEntry FormEntry(int channel) => EditKind switch
    {
        EditKind.OneToOne => MappingEntry.Input(channel),
        EditKind.Input => MappingEntry.Input(Clamp(InputChannel, 1, Mapping.Channels)),
        EditKind.Fixed => MappingEntry.Fixed((byte)Clamp(Level, 0, 255)),
        _ => MappingEntry.Digital(Math.Clamp(DigitalInputIndex, 0, 3) + 1, (byte)Clamp(Level, 0, 255), Inverted),
    };

    /// <summary>
    /// Only channels whose Set call returns true are listed, so entries that already match the form
    /// cause no device write. With the OneToOne kind, each channel gets its own input.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private Task ApplyAsync() => EditAsync("Apply", mapping =>
    {
        var changed = new List<int>();
        foreach (int channel in SelectedChannels)
        {
            if (mapping.Set(channel, FormEntry(channel)))
            {
                changed.Add(channel);
            }
        }

        return changed;
    });

    /// <summary>
    /// The int cast truncates the start: 3.7 becomes 3. An ArgumentOutOfRangeException from the
    /// operation becomes a message in EditAsync.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private Task PatchAsync() => EditAsync("Patch", mapping =>
        MappingOperations.Patch(mapping, SelectedChannels, (int)PatchStart));

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private Task OffsetAsync() => EditAsync("Offset", mapping =>
        MappingOperations.Offset(mapping, SelectedChannels, (int)OffsetAmount));

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private Task ResetSelectionAsync() => EditAsync("Reset to 1:1", mapping =>
        MappingOperations.Reset(mapping, SelectedChannels));

    /// <summary>
    /// This command has no CanExecute, so it stays enabled with no selection and while busy;
    /// RunAsync then drops it.
    /// </summary>
    [RelayCommand]
    private Task ResetAllAsync() => EditAsync("Reset all to 1:1", mapping =>
        MappingOperations.Reset(mapping, Enumerable.Range(1, Mapping.Channels)));

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private Task SaveAsync() => RunAsync(async () =>
    {
        await device.SaveMappingAsync();
        // With the snapshot equal to the working copy, LocalUnsaved becomes false and no row stays
        // marked.
        saved = mapping.Clone();
        // An unknown device report stays unknown, while a known one is set to saved until the
        // device reports again.
        DeviceUnsaved = DeviceUnsaved is null ? null : false;
        UpdateUnsaved();
        Message = "Saved to the device.";
    }, "Saving");

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private Task RevertAsync() => RunAsync(async () =>
    {
        await device.RevertMappingAsync();
        // The device restores its stored mapping, so it is read back to learn what is now live.
        mapping = await device.ReadMappingAsync();
        saved = mapping.Clone();
        DeviceUnsaved = DeviceUnsaved is null ? null : false;
        RefreshRows(Enumerable.Range(1, Mapping.Channels));
        Message = "Reverted to the mapping saved on the device.";
    }, "Reverting");

    /// Replaces the whole mapping and syncs the device.
    public Task ReplaceAsync(Mapping replacement, string what) => EditAsync(what,
        mapping =>
        {
            var changed = new List<int>();
            // Compares every channel. For example, if 20 channels differ, 20 exceeds
            // SingleWriteLimit and EditAsync writes the whole mapping in one command.
            for (int channel = 1; channel <= Mapping.Channels; channel++)
            {
                if (mapping.Set(channel, replacement[channel]))
                {
                    changed.Add(channel);
                }
            }

            return changed;
        });

    private bool CanEdit() => IsIdle && HasSelection;

    /// Makes an edit live, syncing every changed channel to the device - one command
    /// each, or the whole mapping when many change. A failed write is logged, the
    /// mapping re-read and the error passed on.
    private Task EditAsync(string what, Func<Mapping, IReadOnlyList<int>> operation) => RunAsync(
        async () =>
        {
            // The edit runs on a clone, so the field keeps matching the device until every write
            // has succeeded.
            Mapping working = mapping.Clone();
            IReadOnlyList<int> changed;
            try
            {
                changed = operation(working);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Cuts the " (Parameter '...')" suffix that .NET appends to ArgumentException
                // messages, so "Out of range (Parameter 'start')" shows as "Out of range". Nothing
                // is sent to the device.
                Message = what + ": " + ex.Message.Split(" (Parameter", StringSplitOptions.None)[0];
                return;
            }

            if (changed.Count == 0)
            {
                Message = what + ": nothing to change.";
                return;
            }

            try
            {
                // With 16 changes there are 16 single writes; with 17 there is one whole-mapping
                // write.
                if (changed.Count <= SingleWriteLimit)
                {
                    foreach (int channel in changed)
                    {
                        await device.WriteMappingEntryAsync(channel, working[channel]);
                    }
                }
                else
                {
                    await device.WriteMappingAsync(working);
                }
            }
            catch (Exception ex) when (ex is TimeoutException or DeviceProtocolException)
            {
                log.LogWarning(ex, "{What} failed, re-reading the mapping", what);
                mapping = await device.ReadMappingAsync();
                RefreshRows(Enumerable.Range(1, Mapping.Channels));
                throw;
            }

            // The clone is adopted only after all writes succeed.
            mapping = working;
            // Only the changed rows get new entries, but UpdateUnsaved recomputes IsModified for
            // all rows and the overall flag.
            RefreshRows(changed);
            Message = $"{what}: {changed.Count} channel{(changed.Count == 1 ? "" : "s")} changed (live, not saved yet).";
            // With one output selected the text shows that row's SourceText, which the edit may
            // have changed.
            OnPropertyChanged(nameof(SelectionText));
        }, what);

    private async Task RunAsync(Func<Task> work, string what)
    {
        // A call made while busy is dropped without any message, not queued.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await work();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            log.LogWarning(ex, "{What} failed", what);
            Message = $"{what} failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void RefreshRows(IEnumerable<int> channels)
    {
        foreach (int channel in channels)
        {
            // Assumes channel is within 1..Mapping.Channels.
            MappingRowViewModel row = Rows[channel - 1];
            row.Entry = mapping[channel];
            row.IsModified = row.Entry != saved[channel];
        }

        UpdateUnsaved();
    }

    private void UpdateUnsaved()
    {
        foreach (MappingRowViewModel row in Rows)
        {
            row.IsModified = row.Entry != saved[row.Channel];
        }

        // The overall flag compares whole mappings, so undoing an edit by hand clears it again.
        LocalUnsaved = !mapping.SameAs(saved);
    }

    /// Shows the selected channel's current mapping in the form.
    private void LoadForm(MappingRowViewModel row)
    {
        MappingEntry entry = row.Entry;
        switch (entry.Kind)
        {
            case MappingKind.Input:
                // An input copying its own channel shows as the OneToOne kind. Level previews the
                // live level of whichever input is copied.
                if (entry.IsOneToOne(row.Channel))
                {
                    EditKind = EditKind.OneToOne;
                    InputChannel = row.Channel;
                    Level = InputLevel(row.Channel);
                }
                else
                {
                    EditKind = EditKind.Input;
                    InputChannel = entry.InputChannel;
                    Level = InputLevel(entry.InputChannel);
                }

                break;
            case MappingKind.Fixed:
                EditKind = EditKind.Fixed;
                Level = entry.Level;
                break;
            case MappingKind.DigitalInput:
                EditKind = EditKind.Digital;
                Level = entry.Level;
                DigitalInputIndex = entry.DigitalInput - 1;
                Inverted = entry.Inverted;
                break;
        }

        // Patch defaults to the current source for an input entry, otherwise to the output's own
        // channel.
        PatchStart = entry.Kind == MappingKind.Input ? entry.InputChannel : row.Channel;
    }

    /// <summary>
    /// Rounds, then clamps; NaN gives min. Math.Round rounds halves to even, so 2.5 becomes 2, and
    /// 0.4 with min 1 becomes 1.
    /// </summary>
    private static int Clamp(double value, int min, int max) =>
        double.IsNaN(value) ? min : Math.Clamp((int)Math.Round(value), min, max);

    /// "1-3, 47, 100-512" from a set of channels.
    public static string DescribeRanges(IEnumerable<int> channels)
    {
        var ranges = new List<string>();
        int? first = null;
        int last = 0;

        // Duplicates are dropped and channels sorted, so {3, 1, 2, 2, 47} gives "1-3, 47". No
        // channels gives an empty string.
        foreach (int channel in channels.Distinct().Order())
        {
            if (first is null)
            {
                first = last = channel;
            }
            else if (channel == last + 1)
            {
                last = channel;
            }
            else
            {
                // A gap closes the current run, and the next channel starts a new one.
                ranges.Add(first == last ? $"{first}" : $"{first}-{last}");
                first = last = channel;
            }
        }

        // Adds the last run, which the loop never closes.
        if (first is not null)
        {
            ranges.Add(first == last ? $"{first}" : $"{first}-{last}");
        }

        return string.Join(", ", ranges);
    }
}
