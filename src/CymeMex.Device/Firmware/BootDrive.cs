namespace CymeMex.Device.Firmware;

/// <summary>A mounted boot drive: its folder and the Board-ID from its <c>INFO_UF2.TXT</c>.</summary>
public sealed record BootDrive(string Path, string BoardId);
