using System.Collections.Concurrent;
using System.Diagnostics;

namespace Mmo.Tests;

/// <summary>
/// Plays the WPF dispatcher: GameClient posts its events here and the test thread runs them,
/// so GameController is only ever touched from one thread, as in MainWindow.
/// </summary>
public sealed class UiThread : SynchronizationContext
{
    private readonly ConcurrentQueue<(SendOrPostCallback Callback, object? State)> _queue = new();

    public override void Post(SendOrPostCallback d, object? state) => _queue.Enqueue((d, state));

    /// <summary>Runs posted work until <paramref name="done"/> holds; <paramref name="eachRound"/> plays a frame.</summary>
    public void WaitUntil(Func<bool> done, Action? eachRound = null, int timeoutMs = 5000)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("condition not reached");
            eachRound?.Invoke();
            while (_queue.TryDequeue(out var item)) item.Callback(item.State);
            Thread.Sleep(5);
        }
    }

    /// <summary>Connects as MainWindow does, with this context current like the UI thread's.</summary>
    public void Run(Func<Task> start)
    {
        var previous = Current;
        SetSynchronizationContext(this);
        try
        {
            var task = start();
            WaitUntil(() => task.IsCompleted);
            task.GetAwaiter().GetResult();
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
}
