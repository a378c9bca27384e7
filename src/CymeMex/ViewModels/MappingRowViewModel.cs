/*
 * Wraps one channel's mapping entry as a bindable row, recomputing its display text and emphasis
 * from the entry through MappingText.
 */
namespace CymeMex.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CymeMex.Device.Mappings;

public sealed partial class MappingRowViewModel : ObservableObject
{
    public MappingRowViewModel(int channel, MappingEntry entry)
    {
        Channel = channel;
        // Zero-padded to three digits, e.g. channel 7 becomes "007".
        ChannelText = channel.ToString("000");
        Entry = entry;
    }

    public int Channel { get; }
    public string ChannelText { get; }

    /// <summary>
    /// Replacing the entry notifies the four derived properties, which have no stored values of
    /// their own.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SourceText), nameof(KindText), nameof(IsOneToOne), nameof(Emphasis))]
    private MappingEntry entry;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ModifiedMark))]
    private bool isModified;

    [ObservableProperty]
    private bool isSelected;

    public bool IsOneToOne => Entry.IsOneToOne(Channel);
    public string SourceText => MappingText.Describe(Entry, Channel);
    public string KindText => MappingText.Kind(Entry, Channel);
    public string ModifiedMark => IsModified ? "●" : "";
    /// <summary>
    /// 1:1 rows get 0.55, all others 1.0.
    /// </summary>
    public double Emphasis => IsOneToOne ? 0.55 : 1.0;
}
