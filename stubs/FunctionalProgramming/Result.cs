// Stand-in for the application's FunctionalProgramming library: a value or the Exception that
// took its place, with the synchronous and Task-based combinators the call sites use.
namespace FunctionalProgramming;

public readonly struct Result<T>
{
    private readonly T _value;
    private readonly Exception? _error;

    public Result(T value)
    {
        _value = value;
        _error = null;
    }

    public Result(Exception error)
    {
        _value = default!;
        _error = error;
    }

    public bool IsFailure => _error is not null;

    public static implicit operator Result<T>(T value) => new(value);

    public static implicit operator Result<T>(Exception error) => new(error);

    public Result<TResult> Bind<TResult>(Func<T, Result<TResult>> bind) => _error ?? bind(_value);

    public async Task<Result<TResult>> Bind<TResult>(Func<T, Task<Result<TResult>>> bind, CancellationToken token) =>
        _error ?? (token.IsCancellationRequested ? new OperationCanceledException(token) : await bind(_value));

    public Result<TResult> Map<TResult>(Func<T, TResult> map) => _error ?? new Result<TResult>(map(_value));

    public Result<T> Tap(Action<T> action)
    {
        if (_error is null) action(_value);
        return this;
    }

    public Result<T> Ensure(Func<T, bool> predicate, Func<Exception> error) =>
        _error is null && !predicate(_value) ? error() : this;

    public TResult Match<TResult>(Func<T, TResult> success, Func<Exception, TResult> failure) =>
        _error is null ? success(_value) : failure(_error);

    public Task MatchError(Func<Exception, Task> failure) => _error is null ? Task.CompletedTask : failure(_error);

    /// <summary>Runs the action whatever the outcome, then returns this result.</summary>
    public async Task<Result<T>> Finally(Func<Task> action)
    {
        await action();
        return this;
    }

    public Result<TResult> Select<TResult>(Func<T, TResult> map) => Map(map);

    public Result<TResult> SelectMany<TNext, TResult>(Func<T, Result<TNext>> bind, Func<T, TNext, TResult> project)
        => Bind(first => bind(first).Map(second => project(first, second)));
}

public static class ResultExtensions
{
    public static async Task<Result<TResult>> Bind<T, TResult>(this Task<Result<T>> result,
        Func<T, Task<Result<TResult>>> bind, CancellationToken token) => await (await result).Bind(bind, token);

    public static async Task<Result<TResult>> Map<T, TResult>(this Task<Result<T>> result, Func<T, TResult> map,
        CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        return (await result).Map(map);
    }

    public static async Task Match<T>(this Task<Result<T>> result, Func<T, Task> success,
        Func<Exception, Task> failure, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        await (await result).Match(success, failure);
    }

    /// <summary>All the values, or the first failure.</summary>
    public static Result<IEnumerable<T>> Sequence<T>(this IEnumerable<Result<T>> results)
    {
        var values = new List<T>();
        foreach (var result in results)
        {
            var failure = result.Match(value => { values.Add(value); return (Exception?)null; }, error => error);
            if (failure is not null) return failure;
        }

        return values;
    }
}
