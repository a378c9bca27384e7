namespace CymeMex.Services;

/// <summary>The outcome of an update check, collapsed to what the page and Help menu display.</summary>
public enum UpdateOutcome
{
    /// <summary>The running build isn't a Velopack install — a dev or portable run.</summary>
    NotInstalled,

    /// <summary>No newer version exists.</summary>
    UpToDate,

    /// <summary>A newer version downloaded; a restart applies it.</summary>
    Ready,

    /// <summary>The check itself couldn't run.</summary>
    Failed,
}
