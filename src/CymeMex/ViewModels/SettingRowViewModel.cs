using CommunityToolkit.Mvvm.ComponentModel;
using CymeMex.Device.Protocol;

namespace CymeMex.ViewModels;

/// <summary>
/// Una fila de ajustes: la propiedad con su rango y su valor.
/// </summary>
public sealed partial class SettingRowViewModel : ObservableObject
{
    public SettingRowViewModel(SettingDescriptor descriptor, uint value)
    {
        Descriptor = descriptor;
        Original = value;
        Value = value;
    }

    public SettingDescriptor Descriptor { get; }

    public string Name => Descriptor.Name;

    public bool IsBool => Descriptor.Type == SettingType.Bool;

    public bool IsNumber => !IsBool;

    public double Minimum => Descriptor.Min;

    public double Maximum => Descriptor.Max;

    public string RangeText => IsBool
        ? ""
        : $"{Descriptor.Min}-{Descriptor.Max}, default {Descriptor.Default}";

    /// <summary>El valor con el que se abrió la página: lo que el dispositivo tenía.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsChanged))]
    public partial uint Original { get; set; }

    /// <summary>
    /// Changing Value refreshes both editor views and the changed flag, whichever editor set it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(NumberValue), nameof(BoolValue), nameof(IsChanged))]
    public partial uint Value { get; set; }

    /// <summary>Entrada numérica: redondeada y dentro del rango.</summary>
    public double NumberValue
    {
        get => Value;
        set
        {
            // NaN, as from a cleared number box, is ignored and keeps the previous value.
            if (!double.IsNaN(value))
                Value = (uint)Math.Clamp(Math.Round(value), Descriptor.Min, Descriptor.Max);
        }
    }

    public bool BoolValue
    {
        // Any nonzero value reads as true; writing back stores exactly 1 or 0.
        get => Value != 0;
        set => Value = value ? 1u : 0u;
    }

    /// <summary>
    /// Compares against the value the row was opened with; resetting Original after a save clears
    /// the flag at once.
    /// </summary>
    public bool IsChanged => Value != Original;
}
