// Stand-in for the application's MessageBus library: an in-process bus that delivers a message to
// every subscriber of its type.
namespace MessageBus;

public interface IMessageBus
{
    Task Send(object message);
}

public sealed class InProcessMessageBus : IMessageBus
{
    private readonly List<(Type Type, Func<object, Task> Handler)> _subscribers = [];

    public void Subscribe<T>(Func<T, Task> handler)
    {
        lock (_subscribers) _subscribers.Add((typeof(T), message => handler((T)message)));
    }

    public Task Send(object message)
    {
        Func<object, Task>[] handlers;
        lock (_subscribers)
            handlers = _subscribers.Where(subscriber => subscriber.Type.IsInstanceOfType(message))
                .Select(subscriber => subscriber.Handler).ToArray();
        return Task.WhenAll(handlers.Select(handler => handler(message)));
    }
}
