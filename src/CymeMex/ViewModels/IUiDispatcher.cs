using System;

namespace CymeMex.ViewModels;

/// <summary>Runs an action on the UI thread. Abstracted so view-models don't depend on a
/// concrete dispatcher.</summary>
public interface IUiDispatcher
{
    /// <summary>
    /// May be called from any thread; the action runs later on the UI thread.
    /// </summary>
    void Post(Action action);
}
