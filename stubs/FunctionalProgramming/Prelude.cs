// Stand-in for the application's FunctionalProgramming library (not served by any registry):
// Unit, the constructors of Option and Result, and TryCatch, which turns a throw into a failed Result.
namespace FunctionalProgramming;

public readonly struct Unit
{
    public static Unit Default => default;
}

/// <summary>The value that converts to an empty Option of any type.</summary>
public readonly struct NoneOption;

public static class Prelude
{
    public static NoneOption None => default;

    public static Option<T> Some<T>(T value) => new(value);

    public static Option<Unit> Some() => new(Unit.Default);

    public static Result<T> Ok<T>(T value) => new(value);

    /// <summary>The error itself; it converts to a failed Result of any type.</summary>
    public static Exception Failure(Exception error) => error;

    public static Result<Unit> TryCatch(Action action)
    {
        try
        {
            action();
            return Unit.Default;
        }
        catch (Exception exception)
        {
            return exception;
        }
    }

    public static Result<T> TryCatch<T>(Func<T> func)
    {
        try
        {
            return func();
        }
        catch (Exception exception)
        {
            return exception;
        }
    }

    public static async Task<Result<T>> TryCatch<T>(Func<Task<Result<T>>> func, CancellationToken token)
    {
        try
        {
            token.ThrowIfCancellationRequested();
            return await func();
        }
        catch (Exception exception)
        {
            return exception;
        }
    }
}
