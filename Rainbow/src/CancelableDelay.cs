/*
 * Runs an action once after a delay, unless cancelled first. PostPone starts the wait again from
 * now (with the same delay or a new one), whether the action is still waiting or has already run,
 * so an action can re-arm itself. Global namespace: the SDK, the shared core and the front-ends
 * all use this one class.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

public class CancelableDelay
{
    private readonly object sync = new object();
    private readonly Func<Task> action;
    private TimeSpan delay;
    private CancellationTokenSource pending;

    private CancelableDelay(Func<Task> action)
    {
        this.action = action;
    }

    public static CancelableDelay StartAfter(int milliseconds, Action action) => StartAfter(TimeSpan.FromMilliseconds(milliseconds), action);

    public static CancelableDelay StartAfter(int milliseconds, Func<Task> action) => StartAfter(TimeSpan.FromMilliseconds(milliseconds), action);

    public static CancelableDelay StartAfter(TimeSpan delay, Action action) => StartAfter(delay, () =>
    {
        action();
        return Task.CompletedTask;
    });

    public static CancelableDelay StartAfter(TimeSpan delay, Func<Task> action)
    {
        var cancelableDelay = new CancelableDelay(action);
        cancelableDelay.PostPone(delay);
        return cancelableDelay;
    }

    /// <summary>
    /// Waits the last delay again from now before running the action.
    /// </summary>
    public void PostPone() => PostPone(delay);

    /// <summary>
    /// Waits the given delay from now before running the action; a pending run is dropped.
    /// </summary>
    public void PostPone(TimeSpan newDelay)
    {
        CancellationTokenSource source = new CancellationTokenSource();
        lock (sync)
        {
            pending?.Cancel();
            pending = source;
            delay = newDelay < TimeSpan.Zero ? TimeSpan.Zero : newDelay;
        }
        Task.Delay(delay, source.Token).ContinueWith(_ => RunAsync(source), TaskScheduler.Default);
    }

    private async Task RunAsync(CancellationTokenSource source)
    {
        lock (sync)
        {
            if (pending != source || source.IsCancellationRequested)
                return;
            pending = null;
        }
        try
        {
            await action();
        }
        catch (Exception e)
        {
            Rainbow.LogFactory.CreateLogger<CancelableDelay>().LogWarning("[CancelableDelay] Exception:[{Exception}]", Rainbow.Util.SerializeException(e));
        }
    }

    /// <summary>
    /// Drops the pending run, if any.
    /// </summary>
    public void Cancel()
    {
        lock (sync)
        {
            pending?.Cancel();
            pending = null;
        }
    }

    /// <summary>
    /// True while a run is waiting for its delay.
    /// </summary>
    public bool IsRunning()
    {
        lock (sync)
        {
            return pending != null;
        }
    }
}
