namespace CymeMex.Device.Protocol
{
    /// <summary>One of the device's settings, as reported by the device.</summary>
    /// <remarks>
    /// The device holds no state about these and never decides anything with them; they are
    /// recorded so they survive a restart, reported so a client can display and validate them,
    /// and nothing more. Interpretation belongs to the client — the firmware rejects a value
    /// outside its range and stores the egress type as the number it is told.
    /// </remarks>
    public sealed record SettingDescriptor(
        byte Id,
        SettingType Type,
        uint Min,
        uint Max,
        uint Default,
        string Name)
    {
        /// <summary>The wire width of the value, in bytes.</summary>
        public int Size => SettingCodec.Size(Type);

        /// <summary>Whether <paramref name="value"/> lies within this setting's declared range.</summary>
        public bool IsValid(uint value) => value >= Min && value <= Max;
    }
}
