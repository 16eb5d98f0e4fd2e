// Stand-in for the application's FunctionalProgramming library: Task helpers and the extension
// methods on plain values and sequences that the call sites use.
namespace FunctionalProgramming;

public static class TaskEx
{
    public static Task<T> AsTask<T>(this T value) => Task.FromResult(value);

    /// <summary>Disposes the resource once the task that uses it has ended.</summary>
    public static async Task<T> Using<TResource, T>(this TResource resource, Func<TResource, Task<T>> use)
        where TResource : IDisposable
    {
        using (resource) return await use(resource);
    }

    public static async Task Using<TResource>(this TResource resource, Func<TResource, Task> use)
        where TResource : IDisposable
    {
        using (resource) await use(resource);
    }

    /// <summary>Runs one of the two functions on the value, if there is one.</summary>
    public static async Task IfElse<T>(this Task<Option<T>> option, Func<T, bool> predicate,
        Func<T, Task> whenTrue, Func<T, Task> whenFalse) =>
        await (await option).Tap(value => predicate(value) ? whenTrue(value) : whenFalse(value));

    public static Task Ignore(this Task task) => task;

    /// <summary>Runs the action on each item, one after another.</summary>
    public static async Task ForEach<T>(this IEnumerable<T> items, Func<T, Task> action)
    {
        foreach (var item in items) await action(item);
    }

    public static FList<T> ToFList<T>(this IEnumerable<T> items) => FList.CreateRange(items);

    public static Option<T> AsOption<T>(this T? value) => new(value!);

    /// <summary>The value as the given type, or nothing when it is not of that type.</summary>
    public static Option<TResult> AsOption<TResult>(this object? value) =>
        value is TResult result ? new(result) : default;
}
