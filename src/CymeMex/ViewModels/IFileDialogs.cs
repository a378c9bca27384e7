using System.Threading.Tasks;

namespace CymeMex.ViewModels;

/// <summary>File picking, abstracted so view-models can be driven without a window.</summary>
public interface IFileDialogs
{
    /// <summary>Pick a file to open; null if cancelled.</summary>
    Task<string?> PickOpenAsync();

    /// <summary>Pick where to save; null if cancelled.</summary>
    Task<string?> PickSaveAsync(string suggestedName);
}
