namespace CymeMex.Device.Protocol;

/// <summary>Which port a snapshot (command 138) reads; the byte the request carries.</summary>
public enum SnapshotSource : byte
{
    Input = 0,
    /// <summary>The input as the mapping turned it, before the output stage.</summary>
    Mapped = 1,
    /// <summary>The strand output.</summary>
    Output2 = 2,
}

/// <summary>A setting's value type, as the descriptor gives it.</summary>
public enum SettingType : byte
{
    Byte = 0,
    Bool = 1,
    UInt16 = 2,
    UInt32 = 3,
}

/// <summary>The status byte of a settings write (command 146).</summary>
public enum SetSettingsStatus : byte
{
    Ok = 0,
    UnknownSetting = 1,
    OutOfRange = 2,
    Malformed = 3,
}

/// <summary>The outcome of the device's licence check; the default means it has none.</summary>
public enum DeviceLicenseState : byte
{
    None = 0,
    Checking = 1,
    Valid = 2,
    /// <summary>No licence record is stored.</summary>
    NotActivated = 3,
    /// <summary>A record is stored but its signature does not hold.</summary>
    Invalid = 4,
}
