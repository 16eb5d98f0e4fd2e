// Stand-in for the application's FunctionalProgramming library: an optional value. A null value
// is no value.
namespace FunctionalProgramming;

public readonly struct Option<T>
{
    private readonly T _value;
    private readonly bool _isSome;

    internal Option(T value)
    {
        _value = value;
        _isSome = value is not null;
    }

    public static implicit operator Option<T>(T value) => new(value);

    public static implicit operator Option<T>(NoneOption _) => default;

    public Option<T> Where(Func<T, bool> predicate) => _isSome && predicate(_value) ? this : default;

    public Option<TResult> Map<TResult>(Func<T, TResult> map) => _isSome ? new(map(_value)) : default;

    public Option<TResult> Bind<TResult>(Func<T, Option<TResult>> bind) => _isSome ? bind(_value) : default;

    public Option<T> Tap(Action<T> action)
    {
        if (_isSome) action(_value);
        return this;
    }

    /// <summary>Returns the task the action starts; a completed one when there is no value.</summary>
    public Task Tap(Func<T, Task> action) => _isSome ? action(_value) : Task.CompletedTask;

    public TResult Match<TResult>(Func<T, TResult> some, Func<TResult> none) => _isSome ? some(_value) : none();

    public T GetOrElse(T other) => _isSome ? _value : other;

    public T GetOrElse(Func<T> other) => _isSome ? _value : other();

    public Result<T> ToResult(Func<Exception> error) => _isSome ? new Result<T>(_value) : new Result<T>(error());

    public T Unwrap() => _isSome ? _value : throw new InvalidOperationException("The option holds no value.");
}
