// Stand-in for the application's AgentModel library: a thread-safe trigger that succeeds once
// after a number of signals, or fails once on the first error signal; nothing follows either.
namespace AgentModel;

public sealed class Trigger
{
    private readonly Func<Task> _onSuccess;
    private readonly Func<Task> _onError;
    private int _remaining;
    private int _completed;

    private Trigger(int count, Func<Task> onSuccess, Func<Task> onError)
    {
        _remaining = count;
        _onSuccess = onSuccess;
        _onError = onError;
    }

    /// <summary>A count of 0 succeeds at once.</summary>
    public static Trigger CreateByCount(int count, Func<Task> onSuccess, Func<Task> onError)
    {
        var trigger = new Trigger(count, onSuccess, onError);
        if (count <= 0) _ = trigger.Complete(onSuccess);
        return trigger;
    }

    public Task Signal() => Interlocked.Decrement(ref _remaining) == 0 ? Complete(_onSuccess) : Task.CompletedTask;

    public Task SignalError() => Complete(_onError);

    private Task Complete(Func<Task> callback) =>
        Interlocked.Exchange(ref _completed, 1) == 0 ? callback() : Task.CompletedTask;
}
