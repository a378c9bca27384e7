using System.Threading.Tasks;

namespace CymeMex.Services;

/// <summary>
/// In-app updates. A seam so the UI drives updates without referencing Velopack.
/// </summary>
public interface IUpdates
{
    /// <summary>The installed version.</summary>
    string CurrentVersion { get; }

    /// <summary>Finds, downloads, and stages the newest release.</summary>
    Task<UpdateCheck> CheckAndDownloadAsync();

    /// <summary>Restarts into the staged update. Meaningful only after <see cref="CheckAndDownloadAsync"/>
    /// returned <see cref="UpdateOutcome.Ready"/>.</summary>
    void ApplyAndRestart();
}
