namespace CymeMex.ViewModels;

/// <summary>
/// The kind of edit a map produces.
/// </summary>
public enum EditKind
{
    /// <summary>A single device channel copies one universe channel directly.</summary>
    OneToOne,

    /// <summary>
    /// Not described here; its behaviour is defined where the map is applied.
    /// </summary>
    Input,

    /// <summary>A single device channel outputs a constant level.</summary>
    Fixed,

    Digital,
}
