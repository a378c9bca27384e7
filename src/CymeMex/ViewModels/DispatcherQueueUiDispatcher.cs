/*
 * Implements IUiDispatcher by queueing each action on a WinUI DispatcherQueue; TryEnqueue's false
 * result is ignored.
 */
using Microsoft.UI.Dispatching;

namespace CymeMex.ViewModels;

public sealed class DispatcherQueueUiDispatcher : IUiDispatcher
{
    private readonly DispatcherQueue queue;

    public DispatcherQueueUiDispatcher(DispatcherQueue queue) => this.queue = queue;

    public void Post(Action action) => queue.TryEnqueue(() => action());
}
