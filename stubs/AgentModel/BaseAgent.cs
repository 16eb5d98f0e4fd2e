// Stand-in for the application's AgentModel library: an agent that handles its messages by type,
// one at a time and in arrival order. Send only queues, so a handler may send to Self; an
// exception from a handler goes to the error agent.
using System.Threading.Channels;
using AgentModel.Contract;

namespace AgentModel;

public abstract class BaseAgent : IAgent<object>
{
    private readonly Dictionary<Type, Func<object, Task>> _handlers = new();
    private readonly Channel<object> _queue = Channel.CreateUnbounded<object>();
    private readonly IAgent<Exception> _errorHandler;

    protected BaseAgent(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    {
        _errorHandler = errorHandler;
        _ = Task.Run(ProcessMessages);
    }

    protected IAgent<object> Self => this;

    public Task Send(object message)
    {
        _queue.Writer.TryWrite(message);
        return Task.CompletedTask;
    }

    protected void RegisterHandler<T>(Func<T, Task> handler) => _handlers[typeof(T)] = message => handler((T)message);

    private async Task ProcessMessages()
    {
        await foreach (var message in _queue.Reader.ReadAllAsync())
        {
            try
            {
                await (_handlers.TryGetValue(message.GetType(), out var handler)
                    ? handler(message)
                    : throw new InvalidOperationException($"{GetType().Name} has no handler for {message.GetType()}."));
            }
            catch (Exception exception)
            {
                await _errorHandler.Send(exception);
            }
        }
    }
}
