// Stand-in for the application's FunctionalProgramming library: an immutable singly linked list.
using System.Collections;

namespace FunctionalProgramming;

public sealed class FList<T> : IEnumerable<T>
{
    private readonly T _head;
    private readonly FList<T>? _tail;

    private FList(T head, FList<T>? tail)
    {
        _head = head;
        _tail = tail;
    }

    public static FList<T> Empty { get; } = new(default!, null);

    public bool IsEmpty => _tail is null;

    public T Head => IsEmpty ? throw new InvalidOperationException("The list is empty.") : _head;

    public FList<T> Tail => _tail ?? throw new InvalidOperationException("The list is empty.");

    public FList<T> AddFirst(T item) => new(item, this);

    /// <summary>Puts the items, in their order, before this list's items.</summary>
    public FList<T> AddRangeFirst(IEnumerable<T> items) =>
        items.Reverse().Aggregate(this, (list, item) => list.AddFirst(item));

    public FList<T> Where(Func<T, bool> predicate) => FList.CreateRange(Enumerable.Where(this, predicate));

    public IEnumerator<T> GetEnumerator()
    {
        for (var list = this; !list.IsEmpty; list = list._tail!)
            yield return list._head;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class FList
{
    public static FList<T> CreateRange<T>(IEnumerable<T> items) => FList<T>.Empty.AddRangeFirst(items);
}
